using App.Core;
using UnityEngine;

/// <summary>The application: the state at the top of the control tree that the game's application classes derive from.</summary>
public abstract class MagicApplication : State
{
	private GUISkin guiSkin;

	/// <summary>The running application: the application state of the control tree.</summary>
	public static MagicApplication ae()
	{
		return Get<MagicApplication>();
	}

	/// <summary>The skin that the application's GUI draws with (the engine's skin unless one is set).</summary>
	public GUISkin GuiSkin
	{
		get { return guiSkin ?? GUI.skin; }
		set { guiSkin = value; }
	}

	/// <summary>A fatal error: it is logged and the application stops.</summary>
	public static void F(string message)
	{
		Global.LogError("FATAL: " + message, null);
		Application.Quit();
	}
}
