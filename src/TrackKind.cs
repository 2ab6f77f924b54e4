/// <summary>The kind of a track (XmlGameTrackSetting.Type): a normal run or a parallel race of two skiers.</summary>
public enum TrackKind
{
	DEFAULT,
	PARALLEL
}
