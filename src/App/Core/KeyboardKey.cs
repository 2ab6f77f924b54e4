/*
 * Key binding types that pair a Unity KeyCode with a pressed flag; each subclass only sets the key
 * in its constructor and starts released.
 */
using UnityEngine;

namespace App.Core
{
	public class KeyBindingBase 
	{
		public bool isDown = false;
		
		public KeyCode keyCode = KeyCode.None;
	}

	public class KeyCodeBinding : KeyBindingBase
	{
		public KeyCodeBinding( KeyCode key )
		{
			this.keyCode = key;
			this.isDown = false;
		}
	}

	public class KeyCodeOption : KeyBindingBase
	{
		public KeyCodeOption( KeyCode key )
		{
			this.keyCode = key;
			this.isDown = false;
		}
	}

	/// <summary>
	/// Fixed to the Escape key.
	/// </summary>
	public class EscapeKeyBinding : KeyBindingBase
	{
		public EscapeKeyBinding()
		{
			this.keyCode = KeyCode.Escape;
			this.isDown = false;
		}
	}
}
