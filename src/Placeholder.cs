/// <summary>
/// The notice that the GUI-hide setting (the dialog settings' GsGuiHide) may have changed: the HUD hides itself when
/// the setting is on and shows itself when it is off.
/// </summary>
public class Placeholder
{
	/// <summary>
	/// The text is a fixed label; the notice carries no value of the setting itself.
	/// </summary>
	public override string ToString()
	{
		return "gui hide setting notice";
	}
}
