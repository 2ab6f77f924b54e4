
public class StateGameOptions : State
{
	/// <summary>Saves the options that the screen changed (the mobile options save the user config).</summary>
	public virtual void SaveConfig()
	{
	}

	/// <summary>The options close (back on the screen that opened them): what they changed is saved.</summary>
	public override void OnExit()
	{
		// Saved before the base exit; if saving throws, base.OnExit never runs.
		SaveConfig();
		base.OnExit();
	}
}
