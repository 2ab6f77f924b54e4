/*
 * Awards once per run for reaching a speed threshold, in ROWDY mode on mobile or EXTREMEICE mode
 * on other platforms.
 */
using UnityEngine;

public class AchievementTriFluxCapacitor : AchievementTri 
{
	public AchievementTriFluxCapacitor()
	{
	}

	public override bool IsConditionMet()
	{
		if(!base.IsConditionMet()) return false;
		
		bool triggerA = isMobile && raceMode.CurrentGameMode == Magic.Game.Common.User.GameMode.MINIMODE_ROWDY;
		bool triggerB = !isMobile && raceMode.CurrentGameMode == Magic.Game.Common.User.GameMode.MINIMODE_EXTREMEICE;
		
		if(triggerA || triggerB)
		{
			if(!hasTriggered)
			{
				// Absolute value, so moving backwards counts as well.
				float minSpeed = Mathf.Abs(raceTick.GetSpeed() * 3.6f);
				// Config stores the threshold scaled by 1000; for example, TriggerAtValue 90000
				// gives 90.
				float speedLimit = triggerData.TriggerAtValue * 0.001f;
				
				if(minSpeed >= speedLimit)
				{
					achievementManager.TriggerAchievement(triggerId, null);
					hasTriggered = true;
				}
			}
		}
		// Returns true whenever the base conditions hold, whether or not it awarded.
		return true;
	}

}
