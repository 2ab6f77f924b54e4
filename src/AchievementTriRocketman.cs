/*
 * In ROWDY mode, awards once per run when speed times 3.6, truncated to an integer, reaches
 * TriggerAtValue.
 */
using UnityEngine;
using Magic.Game.Common.User;

public class AchievementTriRocketman : AchievementTri 
{
	public AchievementTriRocketman()
	{
	}

	public override bool IsConditionMet()
	{
		if(!base.IsConditionMet()) return false;
		
		if(raceMode.CurrentGameMode == GameMode.MINIMODE_ROWDY && !hasTriggered)
		{
			// Truncation drops the fraction; for example, 27.9 × 3.6 = 100.44 gives 100.
			int speed = (int)Mathf.Abs(raceTick.GetSpeed() * 3.6f);
			
			if(speed >= triggerData.TriggerAtValue)
			{
				achievementManager.TriggerAchievement(triggerId, null);
				hasTriggered = true;
			}
		}
		return true;
	}
}
