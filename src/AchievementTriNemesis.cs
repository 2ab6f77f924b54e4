/*
 * Keeps a per-opponent win streak in the progress map. A win adds to the opponent's entry and
 * awards, passing the name, when the returned value equals TriggerAtValue. A loss removes that
 * opponent's progress, so the wins must be consecutive. Results come from friend-duel replays or
 * the finished-duel screen.
 */
using UnityEngine;
using System.Collections.Generic;
using Magic.Game.Common.User;

public class AchievementTriNemesis : AchievementTri
{
	public AchievementTriNemesis()
	{
	}
	
	public override void OnEvent(object o)
	{
		base.OnEvent(o);
		
		if(o is StateGameFriendDuel.ReplayState)
		{
			StateGameFriendDuel.ReplayState args = o as StateGameFriendDuel.ReplayState;
			bool isWinner = args.Replay.IsPlayer1Winner();
			// In replays, the opponent is the secondary player's ranking nickname.
			string player = args.Replay.Players.Secondary.Ranking.Nickname;
			UpdateConclusion(isWinner, player);
		}
	}
	
	public override void OnStateTransition(ControlNode anchor, ControlNode fscreen)
	{
		base.OnStateTransition(anchor, fscreen);
		if(!raceMode.IsDuel) return;
		if(raceMode.Duel.IsFinished) return;
		// Also requires that the finished-duel state holds a FriendDuelResult.
		if(fscreen is StateGameRaceFinishedDuel && raceMode.CurrentRaceType == RaceType.DUEL_FRIEND && State.Get<StateGameRaceFinishedDuel>().FriendDuelResult != null)
		{
			string player = raceMode.Duel.OpponentRecord.Nickname;
			// Duel.amS is passed as the win flag.
			UpdateConclusion(raceMode.Duel.amS, player);
		}
	}
	
	private void UpdateConclusion(bool isWinner, string name)
	{
		if(isWinner)
		{
			if(achievementManager.AddTriggeredProgressEntry(triggerId, new KeyValuePair<string, int>(name, 1)).Value == triggerData.TriggerAtValue)
			{
				achievementManager.TriggerAchievement(triggerId, name);
			}
		}
		else
		{
			achievementManager.RemoveTriggeredProgress(triggerId, name);
		}
	}
}
