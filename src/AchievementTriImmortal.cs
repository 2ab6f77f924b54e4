/*
 * Records each distinct combination of tournament, track, weather and game mode seen in
 * qualifying, tournament or private-tournament race snapshots. It awards when the number of
 * distinct keys equals the number of activated tracks cached at Initialize.
 */
using System.Collections.Generic;
using System.Linq;
using System;
using Magic.Game.Common.User;

public class AchievementTriImmortal : AchievementTri
{
	List<XmlTrackActivatorEntry> mTracks;

	public AchievementTriImmortal()
	{
	}
	
	public override void Initialize(XmlAppTriggeredAchievement xml)
	{
		base.Initialize(xml);
		// cache list of  activated tracks
		XmlGameUserConfig globalUserConfig = (XmlGameUserConfig)State.Get<UserConfigManager>().Config;
		// Counted once at Initialize; tracks activated later do not change the target.
		mTracks = globalUserConfig.TrackActivation.GetDecoded().Tracks.ToList();
	}

	public override void OnEvent(object o)
	{
		base.OnEvent(o);
		
		if(o is StateGameRaceSendGame.RaceSnapshot)
		{
			StateGameRaceSendGame.RaceSnapshot args = o as StateGameRaceSendGame.RaceSnapshot;
			
			int position = args.TournamentId < 0 ? 0 : args.TournamentId;
			string raceData = position + "." + args.TrackId + "." +
							  (int)args.Weather + "." + (int)args.GameMode;
					
			if(args.RaceType == RaceType.QUALIFYING || args.RaceType == RaceType.TOURNAMENT || args.RaceType == RaceType.PRIVATETOURNAMENT)
			{
				KeyValuePair<string, int> pair = achievementManager.GetTriggeredProgressEntry(triggerId, raceData);
				// Combinations already recorded return early.
				if(pair.Value > 0)
				{
					return;
				}
				
				achievementManager.AddTriggeredProgressEntry(triggerId, new KeyValuePair<string, int>(raceData, 1));
				
				Dictionary<string, int> dict = achievementManager.GetTriggeredProgressMap(triggerId);
				if(dict.Keys.Count == mTracks.Count)
				{
					achievementManager.TriggerAchievement(triggerId, null);
				}
			}
		}
	}
}
