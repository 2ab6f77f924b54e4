/*
 * Adds one progress point from two sources: a friend-duel replay state in which player 1 wins, or
 * the finished-duel screen of an unfinished duel with Duel.amS set. It awards when the total
 * returned by the manager equals TriggerAtValue exactly.
 */
using UnityEngine;

public class AchievementTriDuelWins : AchievementTri
{
	public AchievementTriDuelWins()
	{
	}

	public override void OnEvent(object o)
	{
		base.OnEvent(o);
		
		if(o is StateGameFriendDuel.ReplayState)
		{
			StateGameFriendDuel.ReplayState args = o as StateGameFriendDuel.ReplayState;
			// The && short-circuits, so a loss adds no progress.
			if(args.Replay.IsPlayer1Winner() && achievementManager.AddTriggeredProgress(triggerId, 1) == triggerData.TriggerAtValue)
			{
				achievementManager.TriggerAchievement(triggerId, null);
			}
		}
	}
	
	public override void OnStateTransition(ControlNode anchor, ControlNode fscreen)
	{
		base.OnStateTransition(anchor, fscreen);
		if(!raceMode.IsDuel) return;
		if(raceMode.Duel.IsFinished) return;

		if(fscreen is StateGameRaceFinishedDuel && raceMode.Duel.amS)
		{
			if(achievementManager.AddTriggeredProgress(triggerId, 1) == triggerData.TriggerAtValue)
			{
				achievementManager.TriggerAchievement(triggerId, null);
			}
		}
	}
}
