/// <summary>The base of the log console state: the debug menu gets the console through State.Get and opens it
/// as its child unless it is already entered.</summary>
public class StateConsoleBase : State
{
	/// <summary>True while the console is open (active in the control tree).</summary>
	public bool IsEntered
	{
		// No separate flag is kept; the value always comes from IsActive.
		get { return IsActive(); }
	}
}
