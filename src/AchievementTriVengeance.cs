/*
 * Stores a "duelid" key for a finished friend duel when Duel.ams is set. Later, a friend-duel
 * replay won by player 1 whose slot matches a stored key adds one progress point, and the trigger
 * awards when that total equals TriggerAtValue.
 */
using UnityEngine;
using System.Collections.Generic;
using Magic.Game.Common.User;

public class AchievementTriVengeance : AchievementTri
{
	private const string kPrefix = "duelid";

	public AchievementTriVengeance()
	{
	}
	
	public override void OnEvent(object o)
	{
		base.OnEvent(o);

		if(o is StateGameFriendDuel.ReplayState)
		{
			StateGameFriendDuel.ReplayState args = o as StateGameFriendDuel.ReplayState;
			bool isWinner = args.Replay.IsPlayer1Winner();
			// The replay's Slot is looked up as the duel id.
			bool hasLost = HasLostDuel(args.Replay.Slot);
			if(isWinner && hasLost)
			{
				if(achievementManager.AddTriggeredProgress(triggerId, 1) == triggerData.TriggerAtValue)
				{
					achievementManager.TriggerAchievement(triggerId, null);
				}
			}
		}
	}

	private bool HasLostDuel(int duelID)
	{
		Dictionary<string, int> dict = achievementManager.GetTriggeredProgressMap(triggerId);
		// For example, duel id 42 gives the key "duelid42".
		string key = kPrefix + duelID;
		return dict.ContainsKey(key);
	}

	public override void OnStateTransition(ControlNode anchor, ControlNode fscreen)
	{
		base.OnStateTransition(anchor, fscreen);
		if(!raceMode.IsDuel) return;
		if(raceMode.Duel.IsFinished) return;

		if(fscreen is StateGameRaceFinishedDuel && 
		   raceMode.CurrentRaceType == RaceType.DUEL_FRIEND && 
		   raceMode.Duel.ams)
		{
			achievementManager.AddTriggeredProgressEntry(triggerId, new KeyValuePair<string, int>(kPrefix + raceMode.Duel.Id, 1));
		}
	}
}
