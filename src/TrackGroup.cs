/// <summary>The groups a track belongs to (XmlGameTrackSetting.Group, comma separated names); ALL asks for every track.</summary>
public enum TrackGroup
{
	DEFAULT,
	CHAMPIONSHIP,
	BONUS_DOWNHILL,
	MINIMODE,
	MINIMODE_PARALLEL,
	ALL
}
