using ProtoBuf;
using System.Xml.Serialization;

/// <summary>The settings of one track of an edition (XmlAppSectionTracks).</summary>
[ProtoContract]
[XmlType("TrackSetting")]
public class XmlTrackSetting
{
	[ProtoMember(1)]
	[XmlAttribute]
	public string Name;

	/// <summary>How the track is reached (calendar, bonus, premium, early access).</summary>
	[ProtoMember(2)]
	[XmlAttribute]
	public TrackAccess Access;

	/// <summary>A track of the race calendar (it opens with its qualifier).</summary>
	public bool IsDefault() { return Access == TrackAccess.DEFAULT; }

	/// <summary>The same: the track belongs to the race calendar.</summary>
	public bool IsRaceCalendarTrack() { return IsDefault(); }

	public bool IsBonus() { return Access == TrackAccess.BONUS; }

	public bool IsPremium() { return Access == TrackAccess.PREMIUM; }

	public bool IsEarlyAccess() { return Access == TrackAccess.EARLY_ACCESS; }

	/// <summary>A track outside the race calendar (bonus, premium, early access).</summary>
	public bool IsExtraTrack() { return !IsDefault(); }
}
