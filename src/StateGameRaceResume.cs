/*
 * Shows a three-second countdown before a paused race resumes, then unpauses the mode and pops
 * itself; replays skip the countdown. Back, by key or button, returns to the pause screen, and
 * OnExit shows the menu bar again.
 */
using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;
using App.Core;

public class StateGameRaceResume : StateGameMenuBar
{
	
	public Canvas CanvasResume;
	public Label LabelResumeCountdown;
	public Button ButtonBack;

	private const int COUNTDOWN_TIME = 3;

	protected int CountdownValue;
	protected float CountdownEndTime;

	public override void OnExit()
	{
		GetProperty<MenuBarManager>().ShowLast( this );
		Timer.DeactivateImmediately();
		base.OnExit();
	}

	public override void OnEnter()
	{
		base.OnEnter();
		
		if (GetProperty<ModeGameRace>().IsReplay ) {
			RemoveMenu();
			return;
		}

		GetProperty<MenuBarManager>().Register( this );
		SetGui( GuiReader.LoadGui( this, "StateGameRaceResume", null ) );
		
		ButtonBack.OnClick = ButtonClickBack;
		
		StartCountdown();
		
	}

	public override void OnBackPressed(ref bool block)
	{
		block = true;
		
		SetDesiredState< StateGameRacePaused >();
	}

	public void StartCountdown()
	{
		// The label starts at 3 and drops with the whole seconds left, rounded up.
		CountdownEndTime = Global.AppTimeSeconds() + COUNTDOWN_TIME;
		CountdownValue = COUNTDOWN_TIME;
		
		if ( LabelResumeCountdown != null )
		{
			LabelResumeCountdown.SetCaption( CountdownValue.ToString() );
		}
	}
	
	public override void UpdateOrdered()
	{
		base.UpdateOrdered();
		
		if (CountdownEndTime - Global.AppTimeSeconds() > 0)
		{
			// Rounding up: 2.4 seconds left gives 3, and 0.1 gives 1. The caption changes only
			// when the value drops.
			int countDown = (int)(CountdownEndTime - Global.AppTimeSeconds()) + 1;
			if (countDown < CountdownValue)
			{
				CountdownValue = countDown;
				LabelResumeCountdown.SetCaption( CountdownValue.ToString() );	
			}
			
		} 
		else 
		{
			RemoveMenu();
		}
		
	}

	private void RemoveMenu()
	{
		State.GetProperty<ModeGameRace>().SetPaused( false );
		
		PopDialogState();
	}
	
	private void ButtonClickBack( Button button )
	{
		SetDesiredState< StateGameRacePaused >();
	}
}
