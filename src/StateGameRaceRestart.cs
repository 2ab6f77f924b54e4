/*
 * Rebuilds the race as a live run and creates the skier here unless the track is parallel, then
 * goes back to racing. Outside training, an invalid credit or a finished race opens a new game
 * instead.
 */
using UnityEngine;

public class StateGameRaceRestart : State
{
	#region UnityMagic implementation

	public override void OnEnter()
	{
		base.OnEnter();
		
		ModeGameRace modeGameRace = GetProperty< ModeGameRace >();

		modeGameRace.SetupRace();
		modeGameRace.SetReplay( false );
		
		if ( !modeGameRace.CurrentTrackTypeIsParallel )
			modeGameRace.CreateSkier();
		
		modeGameRace.RaceInfo.CommitPending();

		StartRace();
	}

	#endregion

	#region RaceRestart implementation

	private void StartRace()
	{
		ModeGameRace modeGameRace = GetProperty<ModeGameRace>();
		
		if ( !modeGameRace.IsTraining )
		{
			if ( !modeGameRace.IsCreditValid || modeGameRace.RaceInfo.isFinished )
			{
				SetDesiredState< StateGameRaceNewGame >();
				return;
			}
		}
		
		SetDesiredState< StateGameRaceRacing >();		
	}	
	
	#endregion
}
