using ProtoBuf;
using System.Xml.Serialization;

/// <summary>The settings of one track of an edition (XmlAppSectionTracks): how the track is had (Access: Default,
/// Bonus, Premium or EarlyAccess), whether it runs in the race calendar or as an extra (tournament) track, and the
/// championship stage that it belongs to (0: none).</summary>
[ProtoContract]
[XmlType("TrackSetting")]
public class XmlTrackSetting
{
	[ProtoMember(1)]
	[XmlAttribute]
	public string Name;

	/// <summary>
	/// Starts as "Default", so a setting without an Access value counts as a default track.
	/// </summary>
	[ProtoMember(2)]
	[XmlAttribute]
	public string Access = "Default";

	[ProtoMember(3)]
	[XmlAttribute]
	public bool RaceCalendar;

	[ProtoMember(4)]
	[XmlAttribute]
	public bool Extra;

	[ProtoMember(5)]
	[XmlAttribute]
	public int Championship;

	/// <summary>
	/// Exact, case-sensitive matches; any other Access value makes all four checks false.
	/// </summary>
	public bool IsDefault() { return Access == "Default"; }

	public bool IsBonus() { return Access == "Bonus"; }

	public bool IsPremium() { return Access == "Premium"; }

	public bool IsEarlyAccess() { return Access == "EarlyAccess"; }

	public bool IsRaceCalendarTrack() { return RaceCalendar; }

	public bool IsExtraTrack() { return Extra; }

	/// <summary>The string id of the track's championship stage (its name comes from the string table).</summary>
	public string GetChampionshipStagePostfix()
	{
		// Championship 3 gives "CHAMPIONSHIP_STAGE_3"; 0 gives "CHAMPIONSHIP_STAGE_0".
		return "CHAMPIONSHIP_STAGE_" + Championship;
	}
}
