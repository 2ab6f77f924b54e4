/*
 * At race end, when active results exist, checks each skier entry not marked updateRank. It awards
 * on the first whose current-round final time equals the player's.
 */
using UnityEngine;
using Skiing;
using RaceControls;

public class AchievementTriSynchronized : AchievementTri 
{

	public AchievementTriSynchronized()
	{
	}

	public override void OnRaceFinished(PauseEvent pauseEvent)
	{
		base.OnRaceFinished(pauseEvent);
		
		if(raceMode.RaceInfo.activeResults.Count == 0) return;
		
		for(int i = 0; i < raceMode.RaceInfo.SkierCount(); i++)
		{
			RaceInfo.SkierRank replicationInfo = raceMode.RaceInfo.GetSkier(i);
			if (replicationInfo.updateRank) continue;
			// A TimeAttackMode run with no rounds stops the whole check.
			if(((SkierBase)raceTick).GetData() is TimeAttackMode && raceTick.Session.rounds.Count < 1) return;
			RaceGameData replication = replicationInfo.race;
			
			int currentTime = replication.CurrentRound().finalTime;
			int runTime = raceTick.Session.CurrentRound().finalTime;
			
			// Both times must be positive, so two zero times never match.
			if(currentTime > 0 && runTime > 0 && currentTime == runTime)
			{
				achievementManager.TriggerAchievement(triggerId, null);
				return;
			}
		}
	}
}
