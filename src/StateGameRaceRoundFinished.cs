/*
 * Shows the result of a finished round in a multi-round race and leads into the next round.
 * OnEnter fills red and blue player labels from the player's session and the HUD's ghost data.
 * UpdateOrdered keeps the content hidden until an input block ends, and the button then advances
 * the lap and returns to racing.
 */
using UnityEngine;
using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;
using App.Core;
using RaceControls;
using Skiing;

public class StateGameRaceRoundFinished : State
{
	#region PointUnityMagic Implementation
	
	public Button ButtonNextRound;
	public Label LabelTimeBlue;
	public Label LabelTimeRed;
	public Label LabelTimeDiffGreen;
	public Label LabelTimeDiffRed;
	public Label LabelPlayerBlue;
	public Label LabelPlayerRed;
	public Canvas CanvasContent;
	
	public override void OnEnter()
	{
		base.OnEnter();
		
		PushDialogState<Hud>().ChangeState( Hud.HudState.FINISHED );
		
		SetGui( GuiReader.LoadGui( this, "StateGameRaceRoundFinished", null ) );
		
		CanvasContent.Visible = false;
		
		mSpaceBlockTime = BLOCKSPACETIME;
		
		mSPaceKeyDown = false;

		ButtonNextRound.OnClick = ButtonClicked;
	
		ModeGameRace modeGameRace = GetProperty<ModeGameRace>();
		
		RaceGameData result = modeGameRace.RaceWorld.GetSkier().Session;
        RaceGameData enemy = State.GetProperty<Hud>().GhostData;
		
		int idx = result.currentRoundIndex;

		// Round player index 0 puts the player in the red slot and the ghost in blue; otherwise
		// they swap. Without ghost data, the ghost's name, time and differences stay empty.
		bool isPlayer = result.rounds[idx].PlayerIndex == 0;

		int timePlayer = result.rounds[idx].TimeMs;
		int timeEnemy = enemy != null ? enemy.rounds[idx].TimeMs : 0;
		// Player minus ghost: 61000 against 60000 gives 1000, shown in red; a negative difference
		// shows in green.
		int timeDiff = timePlayer - timeEnemy;
		
		LabelPlayerRed.SetCaption( isPlayer ? result.Info.PlayerName : enemy != null ? enemy.Info.PlayerName : string.Empty );
		LabelPlayerBlue.SetCaption( !isPlayer ? result.Info.PlayerName : enemy != null ? enemy.Info.PlayerName : string.Empty );
		
		LabelTimeRed.SetCaption( isPlayer ? ModeGameRace.FormatTime( timePlayer ) : timeEnemy > 0 ? ModeGameRace.FormatTime( timeEnemy ) : string.Empty );
		LabelTimeBlue.SetCaption( !isPlayer ? ModeGameRace.FormatTime( timePlayer ) : timeEnemy > 0 ? ModeGameRace.FormatTime( timeEnemy ) : string.Empty );
		
		LabelTimeDiffGreen.SetCaption( enemy != null ? ModeGameRace.FormatSignedTime( timeDiff ) : string.Empty );
		LabelTimeDiffRed.SetCaption( enemy != null ? ModeGameRace.FormatSignedTime( timeDiff ) : string.Empty );
		
		LabelTimeDiffGreen.Visible = enemy != null && timeDiff < 0;
		LabelTimeDiffRed.Visible = enemy != null && !LabelTimeDiffGreen.Visible;
	}
	
	#endregion
	
	#region MenuTimeUpdatePoint Implementation

	public override void OnBackPressed ( ref bool block )
	{
		if (IsGuiActionKeyBlocked)
		{
			IsGuiActionKeyBlocked = false;
		}
		else
		{
			base.OnBackPressed ( ref block );
		}
	}
	
	#endregion

	#region MenuTimeUpdate Implementation

	private const float BLOCKSPACETIME = 8.0f;
	
	private bool mSPaceKeyDown = false;

	private float mSpaceBlockTime = BLOCKSPACETIME;
	
	public override void UpdateOrdered()
	{
		base.UpdateOrdered();
		
		// The content appears after 8 seconds, or earlier on a press made after all buttons were
		// released. That press sets IsGuiActionKeyBlocked when the menu has an action button, and
		// OnBackPressed then clears that flag instead of going back once.
		if ( mSpaceBlockTime > 0.0f )
		{
			mSpaceBlockTime -= Time.deltaTime;
			
			// Wait till key is not pressed any more.
			if ( !ConnectionState2.CheckButtonAny() )
			{
				mSPaceKeyDown = true;
			}
			else
			{
				if ( mSPaceKeyDown == true )
				{
					if ( mSpaceBlockTime > 0.0f )
					{
						mSpaceBlockTime = 0.0f;
						IsGuiActionKeyBlocked = IsThereAnActionButtonInMenu ();
					}
				}
			}
			
			if ( mSpaceBlockTime <= 0.0f )
			{
				ShowContent();
			}
		}
	}
	
	#endregion
	
	#region MenuTimeUpdateothing
	
	private void ShowContent()
	{
		CanvasContent.Visible = true;
		
		GetProperty< Hud >().SetVisible( false );
	}
	#endregion
	
	#region MenuTimeUpdateRestartGame
	
	private void RestartGame()
	{
		ModeGameRace modeGameRace = GetProperty< ModeGameRace >();
		
		// AdvanceLap runs before the racing state is entered again.
		modeGameRace.AdvanceLap();
		
		SetDesiredState< StateGameRaceRacing >();
	}
	#endregion
	
	#region MenuTimeUpdateButton
	
	private void ButtonClicked( Button button )
	{
		RestartGame();	
	}
	#endregion
}
