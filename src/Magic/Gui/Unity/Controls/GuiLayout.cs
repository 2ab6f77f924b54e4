namespace Magic.Gui.Unity.Controls
{
	/// <summary>
	/// The root of the GUI class hierarchy: what is laid out on the screen (Control and every control derive from it)
	/// </summary>
	public abstract class GuiLayout
	{
		/// <summary>The layout's name: the id of its root control.</summary>
		public string GetName()
		{
			// Only a Control has an id; any other layout yields an empty name.
			Control control = this as Control;
			return control != null ? control.GetId() : string.Empty;
		}
	}
}
