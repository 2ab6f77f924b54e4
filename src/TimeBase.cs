/// <summary>The clock of an ElapsedTimer: real time, or game time that stands still when the game is paused.</summary>
public enum TimeBase
{
	/// <summary>
	/// REALTIME is value 0, the default of an unset TimeBase field.
	/// </summary>
	REALTIME,
	GAMETIME
}
