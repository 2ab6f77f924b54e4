/// <summary>How a track of an edition is reached (XmlTrackSetting.Access): a track of the race calendar (it needs its
/// qualifier), a bonus track (always open), a premium or an early-access track (bought).</summary>
public enum TrackAccess
{
	/// <summary>
	/// DEFAULT is value 0, so an unset TrackAccess reads as a calendar track.
	/// </summary>
	DEFAULT,
	BONUS,
	PREMIUM,
	EARLY_ACCESS
}
