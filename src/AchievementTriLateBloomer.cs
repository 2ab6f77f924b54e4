using RaceControls;
/// <summary>
/// Fires when we finish faster than a stored run while being strictly slower at every split before
/// the last.
/// </summary>
public class AchievementTriLateBloomer : AchievementTri 
{
	public AchievementTriLateBloomer()
	{
	}
	
	public override void OnRaceFinished(PauseEvent pauseEvent)
	{
		base.OnRaceFinished(pauseEvent);

		if(raceMode.RaceWorld.checkpointDistances.Count <= 1) return;
		if(raceMode.RaceInfo.activeResults.Count == 0) return; // only check if a replay of an older time exists in memory (if not handle it as a first)

		// Both runs need a time for every checkpoint, or indexing the splits below would run out
		// of range.
		if(raceTick.Session.CurrentRound().checkPointTimes.Count < raceMode.RaceWorld.checkpointDistances.Count) return;

		for(int i = 0; i < raceMode.RaceInfo.SkierCount(); i++)
		{
			RaceInfo.SkierRank replicationInfo = raceMode.RaceInfo.GetSkier(i);
			if (replicationInfo.updateRank) continue;
			RaceGameData replication = replicationInfo.race;
			
			// A skier failing any check ends the whole loop, so later skiers are not checked. Each
			// skier that passes triggers again.
			if(raceTick.Session.CurrentRound().finalTime >= replication.CurrentRound().finalTime) return;
			if(replication.CurrentRound().checkPointTimes.Count < raceMode.RaceWorld.checkpointDistances.Count) return;
			
			for(int j = 0; j < raceMode.RaceWorld.checkpointDistances.Count - 1; j++) // last split is total ergo > comparison is always true
			{
				if(raceTick.Session.CurrentRound().checkPointTimes[j] <= replication.CurrentRound().checkPointTimes[j]) return; // our splits need to be larger, meaning higher time
			}

			achievementManager.TriggerAchievement(triggerId, null);
		}
	}

}
