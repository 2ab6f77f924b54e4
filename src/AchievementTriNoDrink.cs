/*
 * In LASTDOWNSWING mode, awards at race end when CheckFlagCounts is true and the current round's
 * duration is 0.
 */
using UnityEngine;
using RaceControls;
using Skiing;
using Magic.Game.Common.User;

public class AchievementTriNoDrink : AchievementTri 
{
	public AchievementTriNoDrink()
	{
	}

	public override void OnRaceFinished(PauseEvent pauseEvent)
	{
		base.OnRaceFinished(pauseEvent);

		if(raceMode.CurrentGameMode == GameMode.MINIMODE_LASTDOWNSWING)
		{
			bool isWinner = ((SkierBase)raceTick).GetData().CheckFlagCounts();
			bool causedNoCollision = raceTick.Session.CurrentRound().duration == 0;
			
			if(isWinner && causedNoCollision)
			{
				achievementManager.TriggerAchievement(triggerId, null);
			}
		}
	}
}
