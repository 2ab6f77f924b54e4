/*
 * Counts distinct opponent nicknames from non-rematch friend duels in an unfinished duel at the
 * finished-duel screen. Awards when the number of distinct names in the progress map reaches
 * TriggerAtValue.
 */
using UnityEngine;
using System.Collections.Generic;
using Magic.Game.Common.User;

public class AchievementTriBattlesome : AchievementTri
{
	public AchievementTriBattlesome()
	{
	}

	public override void OnStateTransition(ControlNode anchor, ControlNode fscreen)
	{
		base.OnStateTransition(anchor, fscreen);
		if(!raceMode.IsDuel) return;
		if(raceMode.Duel.IsFinished) return;
		if(fscreen is StateGameRaceFinishedDuel && 
		   raceMode.CurrentRaceType == RaceType.DUEL_FRIEND && 
		   !raceMode.Duel.IsRematch)
		{
			string player = raceMode.Duel.OpponentRecord.Nickname;
			Dictionary<string, int> dict = achievementManager.GetTriggeredProgressMap(triggerId);
			
			// An opponent already in the map returns before anything is added, so each nickname
			// counts once.
			if(dict.ContainsKey(player))
			{
				return;
			}
			
			achievementManager.AddTriggeredProgressEntry(triggerId, new KeyValuePair<string, int>(player, 1));
			if(dict.Keys.Count == triggerData.TriggerAtValue)
			{
				achievementManager.TriggerAchievement(triggerId, null);
			}
		}
	}
}
