/*
 * Records each distinct game mode in which a race was finished and awards when all modes have been
 * seen. Parallel tracks are stored under the key "MINIMODE_PARALLEL" instead of their game mode,
 * so they form one extra entry.
 */
using UnityEngine;
using System.Collections.Generic;
using RaceControls;
using Magic.Game.Common.User;
	
public class AchievementTriExplorer : AchievementTri
{
	int count;

	public AchievementTriExplorer()
	{
	}

	public override void Initialize(XmlAppTriggeredAchievement xml)
	{
		base.Initialize(xml);
		
		XmlGameEdition edition = (XmlGameEdition)State.Get<GameArgumentsBase>().Edition;
		// Target is the number of edition game modes, plus one when parallel mode is supported;
		// for example, five modes with parallel support give 6.
		count = edition.GetGameModes().Count + (edition.SupportsParallelMode() ? 1 : 0);
	}
	
	public override void OnRaceFinished(PauseEvent pauseEvent)
	{
		base.OnRaceFinished(pauseEvent);

		GameMode current = raceMode.CurrentGameMode;
		string gameMode = current.ToString();
		if(raceMode.CurrentTrackTypeIsParallel)
		{
			gameMode = "MINIMODE_PARALLEL";
		}
		KeyValuePair<string, int> pair = achievementManager.GetTriggeredProgressEntry(triggerId, gameMode);
		// A mode already recorded returns early, so only the first finish in each mode adds a key.
		if(pair.Value > 0)
		{
			return;
		}
		achievementManager.AddTriggeredProgressEntry(triggerId, new KeyValuePair<string, int>(gameMode, 1));
		
		Dictionary<string, int> dict = achievementManager.GetTriggeredProgressMap(triggerId);
		if(dict.Keys.Count == count)
		{
			achievementManager.TriggerAchievement(triggerId, null);
		}
	}
}
