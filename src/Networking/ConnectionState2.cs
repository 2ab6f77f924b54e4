using UnityEngine;

namespace App.Core
{
	/// <summary>The player's input as the GUI transitions read it: whether the screen was pressed.</summary>
	public static class ConnectionState2
	{
		/// <summary>True on the frame the mouse button (or a finger on a touch screen) went down.</summary>
		public static bool WasPressed()
		{
			return Input.GetMouseButtonDown(0);
		}
	}
}
