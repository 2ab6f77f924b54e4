using RaceControls;

/// <summary>The race world as the duel states send it to the server: the race of the local player.</summary>
public class TargetableWorld
{
	public RaceGameData LocalPlayerResult;

	/// <summary>
	/// Stores the reference as given, without copying or checking for null.
	/// </summary>
	public TargetableWorld(RaceGameData localPlayerResult)
	{
		LocalPlayerResult = localPlayerResult;
	}
}
