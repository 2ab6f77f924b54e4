/*
 * Counts Fast-speed replay flag events during a run. In ARCADE mode it awards at race end when
 * none occurred.
 */
using RaceControls;
using Magic.Game.Common.User;

public class AchievementTriNotImpressed : AchievementTri
{
	int numEyecandy;

	public AchievementTriNotImpressed()
	{
	}

	public override void OnFlagEvent(ReplayEventInfo replayEvent) 
	{
		base.OnFlagEvent (replayEvent);
		if(replayEvent.Mode == ReplayEventInfo.ReplaySpeedMode.Fast)
		{
			numEyecandy++;
		}
	}
	
	public override void Reset()
	{
		base.Reset();
		numEyecandy = 0;
	}

	public override void OnRaceFinished(PauseEvent pauseEvent)
	{
		base.OnRaceFinished(pauseEvent);

		if(raceMode.CurrentGameMode != GameMode.MINIMODE_ARCADE) 
		{
			return;
		}

		if(numEyecandy == 0)
		{
			achievementManager.TriggerAchievement(triggerId, null);
		}
		// Reached only in ARCADE mode; in other modes the count is kept until Reset.
		numEyecandy = 0;
	}
}
