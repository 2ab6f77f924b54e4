/*
 * Fetches a ranking among the player's Facebook friends once StateFb has logged in. OnLoggedIn
 * asks the plugin for app friends. When the plugin replies, a friend ranking request is queued on
 * StateNetworkTransfer and the returned opponents become RankingFb. With no friends an empty list
 * is stored without a server call. OnSuccess or Fail reports the outcome.
 */
using System.Collections.Generic;
using System.Linq;
using App.Core;
using Magic.Game.Common.Profile;
using Magic.Game.Common.User;
using UnityEngine;

public class StateRaceFbRanking : StateFb
{
	/// <summary>
	/// A negative value means the race currently held by ModeRace is ranked. A caller can set this
	/// field, with CurrentWeather and CurrentGameMode, to rank a specific track; OnExit resets it
	/// to -1.
	/// </summary>
	public int CurrentTrackId = -1;
	
	public GameMode CurrentGameMode;
	public Weather CurrentWeather;

	public List<Achievements2.GetRankingCommand.RankingEntry> RankingFb = null;

	protected override void OnLoggedIn ()
	{
		RankingFb = null;

		Open<FbPluginManager> ().Call ("getAppFriends", new string[0]);
	}

	protected override string GetMessage ()
	{
		return StringTable.Translate ("StateRaceFbRanking.Message");		
	}
	
	///////////////////////////////////////////////////////////////////////////
	// <------------------------------- INIT --------------------------------->
	///////////////////////////////////////////////////////////////////////////

	public override void  OnExit ()
	{
		CurrentTrackId = -1;
		base.OnExit ();
	}

	///////////////////////////////////////////////////////////////////////////
	// <-------------------------------- EVENTS ------------------------------>
	///////////////////////////////////////////////////////////////////////////
	
	public override void OnControlNodeChanged (ControlNode n)
	{
		base.OnControlNodeChanged (n);
		
		FbPluginManager fbpm = n as FbPluginManager;

		if (fbpm != null && fbpm.HasReturnParams ()) {
			
			StateNetworkTransfer stnt = Get<StateNetworkTransfer> ();

			// The first return parameter names the plugin call being answered; any other call is
			// ignored here.
			switch (fbpm.ReturnParams [0]) {
			case "getAppFriends":
				if (fbpm.ReturnParams.Length > 1) {
					List<string> ids = fbpm.ReturnParams.ToList ();
					// The remaining entries are friend ids. Slot 0 is overwritten with the
					// player's own social id, so ["getAppFriends","a","b"] becomes [own
					// id,"a","b"].
					ids [0] = Get<ProfileManager> ().CurrentProfile.Player.SocialId;

					if (CurrentTrackId < 0) {
						ModeRace mr = Get<ModeRace> ();
						// A tournament race is ranked by tournament id, any other race by track,
						// weather and game mode.
						bool isCup = (mr.CurrentRaceType == RaceType.TOURNAMENT);
						stnt.AddCommand (isCup ?
								new GameServerCalls.UpdateFriendRankingRequest (mr.CurrentTournamentId, ids) :
								new GameServerCalls.UpdateFriendRankingRequest (mr.CurrentTrackId, (int)mr.CurrentWeather, mr.CurrentGameMode, ids));
					} else {
						stnt.AddCommand (new GameServerCalls.UpdateFriendRankingRequest (CurrentTrackId, (int)CurrentWeather, CurrentGameMode, ids));
					}

					RunChildState (stnt);
				} else {
					RankingFb = new List<Achievements2.GetRankingCommand.RankingEntry> ();
					
					OnSuccess ();
				}   
				break;

			default:
				break;
			}
		
		} else {

			StateNetworkTransfer stnt = n as StateNetworkTransfer;
			if (stnt != null) {
			
				if (!stnt.HadError) {
				
					GameServerCalls.UpdateFriendRankingRequest rfbp = stnt.FindCommand<GameServerCalls.UpdateFriendRankingRequest> ();
					if (rfbp != null && !rfbp.HasError ()) {

						RankingFb = rfbp.Opponents;
						OnSuccess ();
						return;
					}
				}

				// A transfer error, a missing command or a command error all end in Fail.
				Fail ();
			}
		}
	}
}
