using App.Core;
using UnityEngine;

/// <summary>The application: the state at the top of the control tree that the game's application classes derive from.</summary>
public abstract class MagicApplication : State
{
	/// <summary>A fatal error: it is logged and the application stops.</summary>
	public static void F(string message)
	{
		Global.LogError("FATAL: " + message, null);
		Application.Quit();
	}
}
