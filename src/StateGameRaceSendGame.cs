/*
 * Runs the network exchange after a race finishes. A() queues the requests on the shared
 * StateNetworkTransfer, opens it and clears the credit and pending ghosts held by ModeGameRace.
 * The finished race time is submitted together with achievement sync, duel-invitation count and,
 * for qualifying and tournament races, ranking, a new game credit, ghosts and server time. When
 * the transfer reports back through OnChildChanged, each reply is looked up by type and copied
 * into ModeGameRace and the race-finished state. The flow then moves to that state, or back to the
 * start menu on failure.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

using Magic;
using Magic.Gui.Unity;
using Magic.Game.Common.User;

using App.Core;
using AppConfig;
using GameServerCalls;
using Networking;
using RaceControls;
using Achievements2;

public class StateGameRaceSendGame : State
{
	/// <summary>
	/// Any child other than a StateNetworkTransfer that finished without error falls through to the
	/// start-menu branch.
	/// </summary>
	public override void OnChildChanged(ControlNode n)
	{
		base.OnChildChanged(n);

		StateNetworkTransfer sntn = n as StateNetworkTransfer;

		if (sntn != null && !sntn.HadError)
		{
			ModeGameRace mgr = Get<ModeGameRace>();
			StateGameRaceFinished rf = Get<StateGameRaceFinished>();

			// let achievement manager parse result
			Get<AchievementManager>().OnNetworkTransferComplete(sntn);

			GetNumInvitationsRequest ga = sntn.FindCommand<GetNumInvitationsRequest>();

			// A popup is raised only when the server count exceeds the stored one. Storing the new
			// count stops the same invitations from raising it again.
			if (ga != null && ga.Count > Get<StateGameMenuFriendDuel>().NewChallenges)
			{
				Get<StateGameMenuFriendDuel>().NewChallenges = ga.Count;
				StateNotificationPopup.NotificationEntry npp = new StateNotificationPopup.NotificationEntry();
				npp.title = StringTable.Translate("StateNotificationPopup.LabelTitle.DuelInvitation");
				npp.description = StringTable.Translate("StateNotificationPopup.TextDesc.DuelInvitation");
				npp.description = npp.description.Replace("%c%", ga.Count.ToString());
				npp.iconPath = StringTable.Translate("StateNotificationPopup.IconPath.DuelInvitation");
				Get<StateNotificationPopup>().EnqueueEntry(npp);
			}

			GetServerTimeCommand gpa = sntn.FindCommand<GetServerTimeCommand>();
			if (gpa != null)
			{
				DateTime dtCur = DateTime.Now;
				// Milliseconds by which the local clock is ahead of the server: local 12:00:05
				// against server 12:00:00 gives 5000.
				long diffMSec = (dtCur.Ticks - gpa.ServerTime.Ticks) / TimeSpan.TicksPerMillisecond;
				Get<EconomyManager>().SetServerTimeDiff(diffMSec);
			}

			GetRankingCommand iqta = sntn.FindCommand<GetRankingCommand>();
			if (iqta != null)
			{
				rf.Ranking = iqta.Entries;
				rf.RankingInt = iqta.OtherEntries;
			}

			// For a private tournament, its entries replace both ranking lists, and both lists get
			// the same entries.
			GetPrivateTournamentCommand ita = sntn.FindCommand<GetPrivateTournamentCommand>();
			if (ita != null)
			{
				rf.Ranking = ita.Entries;
				rf.RankingInt = ita.Entries;
			}

			List<GhostData> ggas = sntn.FindCommands<GhostData>();
			// Each GhostData reply passes its ghosts to SetResults and overwrites
			// PlayerRankingInfo, so with several replies the last one's ranking info remains.
			foreach (GhostData gga in ggas)
			{
				mgr.RaceInfo.SetResults(gga.Ghosts);
				mgr.PlayerRankingInfo = gga.PlayerRankingInfo;
			}

			GetMultiGhostsCommand mgha = sntn.FindCommand<GetMultiGhostsCommand>();
			if (mgha != null)
			{
				// A multi-ghost reply sets pending ghosts and overwrites the player ranking info
				// set by the GhostData replies above.
				mgr.RaceInfo.SetPending(mgha.Ghosts);
				mgr.PlayerRankingInfo = mgha.Primary;
			}

			NewGameCommand imtta = sntn.FindCommand<NewGameCommand>();
			if (imtta != null)
			{
				mgr.SetCredit(imtta.GameId, imtta.Duration);
			}

			// This reply only exists for non-private races, because a private tournament submits
			// its time with SetPrivateTournamentBestTimeRequest instead. Both branches end in the
			// race-finished state.
			GameResultRequest itva = sntn.FindCommand<GameResultRequest>();
			if (itva != null)
			{
				rf.BonusCode = itva.Title;
				rf.QualifiedMessages = itva.Tags;
				rf.BestTimeMessage = itva.Comment;
				rf.QualifiedTournaments = itva.Splits;
				rf.StatusList = itva.Checkpoints;

				RaceSnapshot raceData = new RaceSnapshot()
				{
					TrackName = mgr.CurrentTrackName,
					GameMode = mgr.CurrentGameMode,
					RaceType = mgr.CurrentRaceType,
					TournamentId = mgr.CurrentTournamentId,
					Weather = mgr.CurrentWeather,
					TrackId = mgr.CurrentTrackId
				};
				// The race details are broadcast before the switch, while ModeGameRace still holds
				// the current track, mode and weather.
				ControlNode.Broadcast(raceData, true);
				SwitchToState(rf);
			}
			else
			{
				SwitchToState(rf);
			}
		}
		else
		{
			SwitchToState(Get<StateGameRaceStartMenu>());
		}
	}

	/// <summary>
	/// Requests are queued before the transfer opens. Credit and pending ghosts are then cleared,
	/// so only the replies handled in OnChildChanged can fill them again.
	/// </summary>
	public override void A()
	{
		base.A();

		ModeGameRace mgr = Get<ModeGameRace>();

		SendRaceRequests();

		Open<StateNetworkTransfer>();

		mgr.SetCredit(0, 0f);
		mgr.RaceInfo.SetPending((List<GhostData.Ghost>)null);
	}

	protected virtual void SendRaceRequests()
	{
		ModeGameRace mgr = Get<ModeGameRace>();

		Skiing.SkierRun raceInfo = mgr.RaceWorld.GetSkier();
		RaceGameData reply = raceInfo.Session;
		// A zero credit is only logged; the result is still sent with that credit.
		if (reply.Credit == 0)
			Global.LogError("Credit in race data is 0");

		GameResultRequest.GameResultData replay = new GameResultRequest.GameResultData();
		replay.Credit = reply.Credit;
		replay.Data = reply.CreateSerializedString();

		// add 1 hour for testing
		int DevServerTimeOffsetMs = mgr.CurrentGameMode != GameMode.MINIMODE_TIMEATTACK && Global.IsRuntimeFlagEnabled(FeatureFlags.AddServerTimeOffset) ? 3600 * 1000 : 0;
		replay.Time = reply.TotalFinalTime() + DevServerTimeOffsetMs;

		XmlGameEdition edition = (XmlGameEdition)Get<GameArgumentsBase>().Edition;
		XmlGameUserConfig config = (XmlGameUserConfig)Get<UserConfigManager>().Config;

		// Ranking type 1 when the edition defines any locations, otherwise 0.
		GetRankingCommand.RankingType tkm = (GetRankingCommand.RankingType)(edition.Locations.Length > 0 ? 1 : 0);

		ClientCommand achi = Get<AchievementManager>().CreateSendCommand();
		if (achi != null)
			Get<StateNetworkTransfer>().AddCommand(achi);

		List<ClientCommand> achiMulti = Get<AchievementManager>().CreateSyncCommands();
		if (achiMulti.Count > 0)
			Get<StateNetworkTransfer>().AddCommands(achiMulti);

		// query duel invitations
		Get<StateNetworkTransfer>().AddCommand(new GetNumInvitationsRequest(this));

		// submit ending time
		if (mgr.CurrentRaceType == RaceType.PRIVATETOURNAMENT)
			Get<StateNetworkTransfer>().AddCommand(new SetPrivateTournamentBestTimeRequest((State)null, replay, mgr.CurrentTournamentId));
		else
			Get<StateNetworkTransfer>().AddCommand(new GameResultRequest((State)null, replay));

		// get qualifying ranking, ghosts etc.
		if (mgr.CurrentRaceType == RaceType.QUALIFYING)
		{
			// Qualifying races address the server by track id, weather and game mode; tournament
			// races below address it by tournament id.
			Get<StateNetworkTransfer>().AddCommand(new GetRankingCommand((State)null, mgr.CurrentTrackId, (int)mgr.CurrentWeather, mgr.GetMaxPlayerCount(), mgr.CurrentGameMode, tkm));
			Get<StateNetworkTransfer>().AddCommand(new NewGameCommand((State)null, mgr.CurrentTrackId, (int)mgr.CurrentWeather, mgr.CurrentGameMode));

			// player vs ghost
			if (config.MultiGhost)
			{
				if (config.MultiModeManual)
				{
					// Manual multi-ghost mode requests one GhostData by name for each configured
					// ghost of the qualifying type; with none configured, no ghost request is
					// sent.
					List<XmlReplayGhost> manualGhosts = config.MultiGhosts.FindAll(delegate(XmlReplayGhost n) { return n.GhostType == ModeRace.GhostType.QUALIFYING;});
					foreach (XmlReplayGhost xrg in manualGhosts)
					{
						Get<StateNetworkTransfer>().AddCommand(new GhostData((State)null, GhostData.GhostModes.NAME, xrg.Name, mgr.CurrentTrackId, (int)mgr.CurrentWeather, mgr.CurrentGameMode));
					}
				}
				else
				{
					Get<StateNetworkTransfer>().AddCommand(new GetMultiGhostsCommand((State)null, mgr.CurrentTrackId, (int)mgr.CurrentWeather, mgr.MultiGhostHighRange, mgr.MultiGhostLowRange, mgr.MultiGhostCount, mgr.CurrentGameMode));
				}
			}
			else
			{
				Get<StateNetworkTransfer>().AddCommand(new GhostData((State)null, mgr.SingleGhostMode, mgr.SingleGhostModeParameter, mgr.CurrentTrackId, (int)mgr.CurrentWeather, mgr.CurrentGameMode));
			}

			Get<StateNetworkTransfer>().AddCommand(new GetServerTimeCommand((State) null));
		}
		else if (mgr.CurrentRaceType == RaceType.TOURNAMENT || mgr.CurrentRaceType == RaceType.PRIVATETOURNAMENT)
		{
			bool isPrivate = mgr.CurrentRaceType == RaceType.PRIVATETOURNAMENT;

			// get global ranking
			if (isPrivate)
				Get<StateNetworkTransfer>().AddCommand(new GetPrivateTournamentCommand((State)null, mgr.CurrentTournamentId, mgr.GetMaxPlayerCount()));
			else
				Get<StateNetworkTransfer>().AddCommand(new GetRankingCommand((State)null, mgr.CurrentTournamentId, mgr.GetMaxPlayerCount(), tkm));

			Get<StateNetworkTransfer>().AddCommand(new NewGameCommand((State)null, mgr.CurrentTournamentId, isPrivate));

			// player vs ghost
			if (config.MultiGhost)
			{
				if (config.MultiModeManual)
				{
					// The ghost type filter matches the tournament kind, so private and public
					// tournament ghost lists stay apart.
					ModeRace.GhostType gt = isPrivate ? ModeRace.GhostType.PRIVATETOURNAMENT : ModeRace.GhostType.TOURNAMENT;
					List<XmlReplayGhost> manualGhosts = config.MultiGhosts.FindAll(delegate(XmlReplayGhost n) { return n.GhostType == gt;});
					foreach (XmlReplayGhost xrg in manualGhosts)
					{
						Get<StateNetworkTransfer>().AddCommand(new GhostData((State)null, GhostData.GhostModes.NAME, xrg.Name, mgr.CurrentTournamentId, isPrivate));
					}
				}
				else
				{
					Get<StateNetworkTransfer>().AddCommand(new GetMultiGhostsCommand((State)null, mgr.CurrentTournamentId, isPrivate, mgr.MultiGhostHighRange, mgr.MultiGhostLowRange, mgr.MultiGhostCount));
				}
			}
			else
			{
				Get<StateNetworkTransfer>().AddCommand(new GhostData((State)null, mgr.SingleGhostMode, mgr.SingleGhostModeParameter, mgr.CurrentTournamentId, isPrivate));
			}

			Get<StateNetworkTransfer>().AddCommand(new GetServerTimeCommand((State)null));
		}
	}

	/// <summary>
	/// Race details sent by broadcast just before the race-finished state opens.
	/// </summary>
	public class RaceSnapshot
	{
		public string TrackName;
		public GameMode GameMode;
		public RaceType RaceType;
		public int TournamentId;
		public Weather Weather;
		public int TrackId;
	}
}
