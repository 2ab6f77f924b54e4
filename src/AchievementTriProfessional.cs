/*
 * Adds one progress point for each race finished with a current-round duration of 0, and awards
 * once the total reaches TriggerAtValue. Crashes, non-zero durations and the disqualified screen
 * clear the progress.
 */
using UnityEngine;
using RaceControls;
using Magic.Game.Common.User;

public class AchievementTriProfessional : AchievementTri
{
	public AchievementTriProfessional()
	{
	}

	public override void OnCrashEvent(ResetEvent resetEvent)
	{
		base.OnCrashEvent(resetEvent);
		ProfessionalReset();

	}

	public override void OnRaceFinished(PauseEvent pauseEvent)
	{
		base.OnRaceFinished(pauseEvent);

		if(raceTick.Session.CurrentRound().duration == 0)
		{
			// Uses >=, so every further qualifying finish past the target awards again.
			if(achievementManager.AddTriggeredProgress(triggerId, 1) >= triggerData.TriggerAtValue)
			{
				achievementManager.TriggerAchievement(triggerId, null);
			}
		}
		else
		{
			ProfessionalReset();
		}
	}

	public override void OnStateTransition(ControlNode anchor, ControlNode fscreen)
	{
		base.OnStateTransition(anchor, fscreen);
		
		if(fscreen is StateGameRaceDisqualified)
		{
			ProfessionalReset();
		}
	}

	private void ProfessionalReset()
	{
		// Skips the clear when Initialize has not set the manager.
		if(achievementManager != null)
		{
			achievementManager.RemoveTriggeredProgress(triggerId, null);
		}
	}
}
