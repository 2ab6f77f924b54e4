using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;

/// <summary>The pause menu over the race (the racing state opens it as a dialog when the player pauses): the race
/// stands still while it is open; resume counts down back into the race (StateGameRaceResume), restart starts the
/// race anew, back leaves the race for the start menu.</summary>
public class StateGameRacePaused : StateGameMenuBar
{
	public Button ButtonResume;
	[OptionalField]
	public Button ButtonRestart;
	[OptionalField]
	public Button ButtonBack;

	public override void OnEnter()
	{
		base.OnEnter();

		// While paused the racing state neither starts the race nor runs the finish countdown.
		GetProperty<ModeGameRace>().SetPaused(true);

		GetProperty<MenuBarManager>().Register(this);
		SetGui(GuiReader.LoadGui(this, "StateGameRacePaused", null));

		ButtonResume.OnClick = OnButtonClicked;
		// The optional buttons are null when the layout leaves them out.
		if (ButtonRestart != null)
		{
			ButtonRestart.OnClick = OnButtonClicked;
		}
		if (ButtonBack != null)
		{
			ButtonBack.OnClick = OnButtonClicked;
		}
	}

	public override void OnExit()
	{
		// Pairs with the Register call in OnEnter.
		GetProperty<MenuBarManager>().ShowLast(this);
		base.OnExit();
	}

	public override void UpdateOrdered()
	{
		base.UpdateOrdered();
		CanvasContent.Visible = GetCurrentState() == null;  // a sub screen (the control settings, the shop) covers the buttons: they take no press
	}

	public override void OnBackPressed(ref bool block)
	{
		block = true;
		if (!CanReturnFromState())  // a sub screen over the menu (the control settings) closes first, as its own close does
		{
			OnButtonClicked(ButtonResume);
		}
	}

	protected virtual void OnButtonClicked(Button sender)
	{
		State race = Parent as State;
		// Resume opens its countdown as a child of this menu; restart and back act on the parent
		// race, so they do nothing without a State parent.
		if (sender == ButtonResume)
		{
			SetDesiredState<StateGameRaceResume>();
		}
		else if (sender == ButtonRestart && race != null)
		{
			race.SetDesiredState<StateGameRaceRestart>();
		}
		else if (sender == ButtonBack && race != null && !CanReturnFromState())  // over a sub screen (the control settings, the shop) it closes that, as the back key does
		{
			// Only the back path clears the pause here before leaving the race.
			GetProperty<ModeGameRace>().SetPaused(false);
			race.SetDesiredState<StateGameRaceStartMenu>();
		}
	}
}
