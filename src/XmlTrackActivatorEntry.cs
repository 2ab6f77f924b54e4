using System;
using System.Xml.Serialization;
using ProtoBuf;

/// <summary>One track of the competition calendar (the server's track activation): which track, weather and race class,
/// whether it is a qualifier, whether it is enabled and activated on this device, the qualification threshold (ms),
/// and when it is enabled, starts and ends (UTC, milliseconds since 1970, as the server's times are sent).</summary>
[ProtoContract]
[XmlType("TrackActivatorEntry")]
public class XmlTrackActivatorEntry
{
	/// <summary>
	/// Times are milliseconds after this UTC epoch; TimeStart 90000 is 1.5 minutes after it, then
	/// shown as local time.
	/// </summary>
	private static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

	/// <summary>
	/// The ProtoMember numbers are the binary field keys; renumbering or reusing one misreads data
	/// written before.
	/// </summary>
	[XmlAttribute]
	[ProtoMember(1)]
	public int Id;

	[XmlAttribute]
	[ProtoMember(2)]
	public int TrackId;

	[XmlAttribute]
	[ProtoMember(3)]
	public string Track;

	[XmlAttribute]
	[ProtoMember(4)]
	public int WeatherId;

	[XmlAttribute]
	[ProtoMember(5)]
	public int RaceClass;

	[XmlAttribute]
	[ProtoMember(6)]
	public bool IsQualifier;

	[XmlAttribute]
	[ProtoMember(7)]
	public bool IsEnabled;

	/// <summary>"true" once the track has been activated on this device.</summary>
	[XmlAttribute]
	[ProtoMember(8)]
	public string IsActivated;

	[XmlAttribute]
	[ProtoMember(9)]
	public int QualificationThreshold;

	[XmlAttribute]
	[ProtoMember(10)]
	public long TimeEnable;

	[XmlAttribute]
	[ProtoMember(11)]
	public long TimeStart;

	[XmlAttribute]
	[ProtoMember(12)]
	public long TimeEnd;

	[XmlIgnore]
	public DateTime LocalStartDate
	{
		get { return GetTimeStartDateTime(); }
	}

	[XmlIgnore]
	public DateTime LocalEndDate
	{
		get { return Epoch.AddMilliseconds(TimeEnd).ToLocalTime(); }
	}

	public DateTime GetTimeStartDateTime()
	{
		return Epoch.AddMilliseconds(TimeStart).ToLocalTime();
	}

	public DateTime GetTimeEnableDateTime()
	{
		return Epoch.AddMilliseconds(TimeEnable).ToLocalTime();
	}

	/// <summary>The seconds from now until the race starts.</summary>
	public double GetTimeProgressDuration()
	{
		// Negative once the start has passed; both sides are local times, so no zone offset enters
		// the difference.
		return GetTimeStartDateTime().Subtract(DateTime.Now).TotalSeconds;
	}
}
