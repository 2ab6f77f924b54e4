/*
 * Tracks states that own a menu bar and decides whose bar is visible. Register adds a state and
 * normally hides every registered bar before showing the new one. ShowLast drops a state and shows
 * the most recently added remaining one. ShowBar finds the canvas with id "CanvasMenuBar" under a
 * state's root control, sets its visibility and dispatches a MenuBarArgs event. Initialize must
 * run first, since it creates the list.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using Magic.Gui.Unity.Controls;
using UnityEngine;
using Canvas = Magic.Gui.Unity.Controls.Canvas;
using App.Core;

#endregion

public class MenuBarManager : State
{
	public class MenuBarArgs
	{
		public bool IsVisible;
	}

	private List<State> _barStates;

	public List<State> BarStates { get { return _barStates; } }

	public override void Initialize()
	{
		base.Initialize();
		_barStates = new List<State>();
	}

	public void HideAll()
	{
		Global.LogCategoryMessage(LogCat.STATE, "MenuBarManager hide all");
		foreach (var state in _barStates)
		{
			ShowBar(state, false);
		}
	}

	public void Register(State state)
	{
		Global.LogCategoryMessage(LogCat.STATE, "MenuBarManager registering: " + state.name);
		// A state that is neither LastMenuBar nor modal is disabled when it is flagged as disabled
		// by a modal state or when any registered state is modal. Any registered LastMenuBar state
		// disables every newcomer, even a modal one. A disabled state is still added, but its bar
		// is hidden and the other bars keep their visibility.
		var isDisabled = !(state.LastMenuBar || state.IsModal) && (state.IsDisabledByModalState || _barStates.Any(n => n.IsModal));
		isDisabled |= _barStates.Any(n => n.LastMenuBar);
		if (!isDisabled)
		{
			HideAll();
		}
		else
		{
			Global.LogCategoryMessage(LogCat.STATE, "MenuBarManager state " + state.name + " is disabled by modal state");
		}
		// A state registered again keeps its earlier place, so ShowLast may show a different state
		// than the one registered last.
		if (!_barStates.Contains(state))
		{
			Global.LogCategoryMessage(LogCat.STATE, "MenuBarManager adding state: " + state.name);
			_barStates.Add(state);
		}
		ShowBar(state, !isDisabled);
	}

	public void ShowLast(State state)
	{
		_barStates.Remove(state);
		Global.LogCategoryMessage(LogCat.STATE, "MenuBarManager show last");
		if (_barStates.Count > 0)
		{
			ShowBar(_barStates[_barStates.Count - 1], true);
		}
		else
		{
			Global.LogCategoryMessage(LogCat.STATE, "MenuBarManager no last state found");
		}
	}

	public void ShowBar(State state, bool visible)
	{
		Canvas menubar;
		// When the state, its root control or the canvas is missing, nothing happens and no event
		// is dispatched.
		if (GetStateMenuBar(state, out menubar))
		{
			Global.LogCategoryMessage(LogCat.STATE, "MenuBarManager show bar of state " + state.name + ": " + visible);
			menubar.Visible = visible;
			state.dispatchEvent(new MenuBarArgs { IsVisible = visible }, true, true);

			var stateWithMenubar = state as StateMenuBar;
			if (stateWithMenubar != null)
				stateWithMenubar.UpdateSocialMenu(visible);
		}
	}

	private bool GetStateMenuBar(State state, out Canvas menubar)
	{
		if (state != null && state.RootControl != null)
		{
			menubar = state.RootControl.GetControlById<Canvas>("CanvasMenuBar");
			return menubar != null;
		}
		menubar = null;
		return false;
	}

}
