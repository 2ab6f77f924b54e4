/*
 * On reaching the finished-duel screen of an unfinished duel, awards when Duel.amS is true and the
 * run's total duration is at least TriggerAtValue.
 */
using UnityEngine;
using Magic.Game.Common.User;

public class AchievementTriDog : AchievementTri
{
	public AchievementTriDog()
	{
	}
	
	public override void OnStateTransition(ControlNode anchor, ControlNode fscreen)
	{
		base.OnStateTransition(anchor, fscreen);
		if(!raceMode.IsDuel) return;
		if(raceMode.Duel.IsFinished) return;
		
		if(fscreen is StateGameRaceFinishedDuel && 
		   raceMode.Duel.amS && 
		   raceTick.Session.TotalDuration() >= triggerData.TriggerAtValue)
		{
			achievementManager.TriggerAchievement(triggerId, null);
		}
	}

}
