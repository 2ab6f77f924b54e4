/*
 * Counts distinct avatars that finished a race, keyed by each avatar's text form. It awards when
 * the number of distinct keys in the progress map reaches TriggerAtValue, and finishes without an
 * AvatarData are ignored.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Text;
using System;
using RaceControls;
using Avatars;

public class AchievementTriFabulous : AchievementTri
{
	public AchievementTriFabulous()
	{
	}
	
	public override void OnRaceFinished(PauseEvent pauseEvent)
	{
		base.OnRaceFinished(pauseEvent);
		
		AvatarData avatar = raceTick.Session.Physics as AvatarData;
		if(avatar == null)
		{
			return;
		}
		string wayPoint = avatar.ToString();
		// Base64 of the UTF-8 bytes makes any avatar text into a key made only of letters, digits,
		// '+', '/' and '='.
		wayPoint = Convert.ToBase64String(Encoding.UTF8.GetBytes(wayPoint));

		KeyValuePair<string, int> pair = achievementManager.GetTriggeredProgressEntry(triggerId, wayPoint);
		// Avatars already recorded return, so repeats never add keys.
		if(pair.Value > 0)
		{
			return;
		}
		achievementManager.AddTriggeredProgressEntry(triggerId, new KeyValuePair<string, int>(wayPoint, 1));
		
		Dictionary<string, int> dict = achievementManager.GetTriggeredProgressMap(triggerId);
		if(dict.Keys.Count == triggerData.TriggerAtValue)
		{
			achievementManager.TriggerAchievement(triggerId, null);
		}
	}
}
