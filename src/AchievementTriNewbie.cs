/*
 * Awards on a crash outside ROWDY mode when NextFlagIndex is still 0.
 */
using UnityEngine;
using RaceControls;
using Skiing;
using Magic.Game.Common.User;

public class AchievementTriNewbie : AchievementTri 
{
	public AchievementTriNewbie()
	{
	}

	public override void OnCrashEvent(ResetEvent resetEvent)
	{
		base.OnCrashEvent(resetEvent);
		
		if(raceMode.CurrentGameMode == GameMode.MINIMODE_ROWDY) 
		{
			return;
		}

		if(((SkierBase)raceTick).GetData().NextFlagIndex() == 0)
		{
			achievementManager.TriggerAchievement(triggerId, null);
		}
	}
}
