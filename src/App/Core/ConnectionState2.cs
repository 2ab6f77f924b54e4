using UnityEngine;

namespace App.Core
{
	/// <summary>The player's input as the game reads it: whether the screen was pressed, whether a key went down.
	/// A check run simulates input here (SimulatedKeyPress): a simulated key or screen press reads as one press
	/// the next time the game asks, beside the device's own input.</summary>
	public static class ConnectionState2
	{
		private static KeyCode simulatedKey = KeyCode.None;
		private static bool simulatedPress;

		/// <summary>True while a debugger is attached to the game (the developer's test-data shortcuts).</summary>
		public static bool IsDebugger()
		{
			return System.Diagnostics.Debugger.IsAttached;
		}

		/// <summary>True on the frame the mouse button (or a finger on a touch screen) went down, or once for a
		/// simulated press of the screen.</summary>
		public static bool WasPressed()
		{
			if (simulatedPress)
			{
				// Consumed on the first read, so only one caller sees the simulated press.
				simulatedPress = false;
				return true;
			}
			return Input.GetMouseButtonDown(0);
		}

		/// <summary>True on the frame the key went down, or once for a simulated press of that key.</summary>
		public static bool GetKeyDown(KeyCode key)
		{
			if (simulatedKey == key && key != KeyCode.None)
			{
				// Consumed like the screen press; a different key falls through to the device.
				simulatedKey = KeyCode.None;
				return true;
			}
			return Input.GetKeyDown(key);
		}

		/// <summary>Simulates a press of the screen (held for the given seconds, which the caller waits out).</summary>
		public static void A(float duration)
		{
			// The duration is not stored. Any positive value gives one press, and zero or less
			// clears a pending one.
			simulatedPress = duration > 0f;
		}

		/// <summary>Simulates a press of the key.</summary>
		public static void b(KeyCode key)
		{
			// Replaces any pending key; KeyCode.None cancels it.
			simulatedKey = key;
		}

		/// <summary>True while the mouse button (a finger on a touch screen) is held, or once for a simulated press.</summary>
		public static bool CheckMouse()
		{
			// WasPressed runs first, so it uses up a simulated press even while the button is
			// held.
			return WasPressed() || Input.GetMouseButton(0);
		}

		/// <summary>True while any key or the mouse button is held.</summary>
		public static bool CheckButtonAny()
		{
			return Input.anyKey || Input.GetMouseButton(0);
		}

		/// <summary>True while the device has network access (the finished duel waits to go online otherwise).</summary>
		public static bool IsConnected()
		{
			return Application.internetReachability != NetworkReachability.NotReachable;
		}
	}
}
