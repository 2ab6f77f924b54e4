/// <summary>The base of the debug menu state: a modal screen over the game whose contents show or hide together,
/// and which the back key steps back through (GoBack) until it closes.</summary>
public abstract class StateDebugMenu : State
{
	/// <summary>Shows or hides the menu's whole layout.</summary>
	public virtual void Show(bool show = true)
	{
		// Before a layout is loaded there is nothing to show or hide.
		if (RootControl != null)
		{
			RootControl.Visible = show;
		}
	}

	/// <summary>The back key: the menu goes back one step; here, with nothing left to step back, it closes.</summary>
	public virtual void GoBack()
	{
		LeaveState();
	}

	/// <summary>
	/// The request is always reported as handled, so each back key press runs GoBack.
	/// </summary>
	public override void HandleBackRequest(ref bool back)
	{
		GoBack();
		back = true;
	}
}
