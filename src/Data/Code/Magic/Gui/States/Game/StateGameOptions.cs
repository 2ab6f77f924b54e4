
public class StateGameOptions : State
{
	/// <summary>Saves the options that the screen changed (the mobile options save the user config).</summary>
	public virtual void SaveConfig()
	{
	}
}
