using System;
using UnityEngine;
using App.Core;
using RaceControls;
using Skiing;

// The race mode of the game: the race world (RacePhysicsManager), its skiers' ranks and the quality it is shown in.
public class ModeGameRace : ModeRace
{
	/// <summary>
	/// QualityLevel is this enum's index (HIGH 0, NORMAL 1, LOW 2), so reordering the members
	/// changes the level every caller sees.
	/// </summary>
	public enum GameQuality
	{
		HIGH,
		NORMAL,
		LOW
	}

	public RacePhysicsManager RaceWorld;
	public RaceInfo RaceInfo = new RaceInfo();
	public bool CurrentTrackTypeIsParallel;
	public GameQuality Quality = GameQuality.NORMAL;
	private bool mLoadingFailed;

	public int QualityLevel
	{
		get { return (int)Quality; }
	}

	public bool EnableSkierParticles
	{
		get
		{
			// Particles are off both when GraphicsFx is false and when the user config is not an
			// XmlGameUserConfig.
			XmlGameUserConfig config = State.Get<UserConfigManager>().Config as XmlGameUserConfig;
			return config != null && config.GraphicsFx;
		}
	}

	/// <summary>
	/// Maps an app track name to the scene that the edition lists for it. A track missing from the
	/// edition, or one with an empty UnityTrack, keeps its own name as the scene name. The name
	/// match is exact and case-sensitive.
	/// </summary>
	public static string GetTrackUnityName(string track)
	{
		XmlAppTrack appTrack = State.Get<GameArgumentsBase>().Edition.GetTracks().Find(a => a.Name.Equals(track));
		if (appTrack != null && !string.IsNullOrEmpty(appTrack.UnityTrack))
		{
			return appTrack.UnityTrack;
		}
		return track;
	}

	/// <summary>The race is entered from the menu (MagicGame.OpenPlayMode): the track, weather and mode that the user
	/// config names are loaded (the track's scene); a track that can't be loaded leaves the race for the mode menu.</summary>
	public override void Initialize()
	{
		base.Initialize();
		// Reset before the load starts: CheckLoadingFailure acts only once per entry, and a
		// failure on the last entry must not block this entry's start menu.
		mLoadingFailed = false;
		Magic.Game.Common.User.XmlUserConfig config = State.Get<UserConfigManager>().Config;
		CurrentTrackName = config.TrackName;
		CurrentTrackId = State.Get<GameArgumentsBase>().FindTrackIdByName(CurrentTrackName);
		CurrentWeather = (Magic.Game.Common.User.Weather)config.Weather;
		CurrentGameMode = config.GameMode;
		CurrentRaceType = (Magic.Game.Common.User.RaceType)config.RaceType;
		// the tournament that the track selection's Tournament started (starttournamentmode), else none: the ghost screen asks for the track's ghost
		CurrentTournamentId = CurrentRaceType == Magic.Game.Common.User.RaceType.TOURNAMENT ? config.TournamentId : -1;
		CurrentTrackTypeIsParallel = ((XmlGameEdition)State.Get<GameArgumentsBase>().Edition).IsParallelTrack(CurrentTrackName);  // as the loading screen reads it
		Global.LogCategoryInfo(LogCat.STATE, "ModeGameRace: loading track " + CurrentTrackName + ", weather " + CurrentWeather + ", mode " + CurrentGameMode, null);
		State.Get<AssetBundleManager>().LoadScene(this, GetTrackUnityName(CurrentTrackName), OnTrackSceneLoaded, CheckLoadingFailure, false);
	}

	/// <summary>The track's scene is loaded: its race world (physics, curves, flags, the scene's "Track" root) is
	/// built as the validator builds it, and the race's start menu (a duel's start screen for a duel, the replay of a
	/// finished duel that is watched) shows.</summary>
	private void OnTrackSceneLoaded()
	{
		// The race world is made even when the load has failed, because Cleanup restarts and drops
		// it however the load ended. Every step after InitializePhysics is skipped once
		// CheckLoadingFailure has run, so a failed load shows no start menu over the mode menu it
		// returned to.
		RaceWorld = new RacePhysicsManager(GetTrackUnityName(CurrentTrackName), CurrentGameMode);
		RaceWorld.InitializePhysics();
		if (!mLoadingFailed)
		{
			RaceWorld.InitializeTrack(GameObject.Find("Track"));
			GameObject weather = GameObject.Find("Weather");  // the track's weather switcher, as the validator applies it
			WeatherSwitcherBase switcher = weather != null ? weather.GetComponent<WeatherSwitcherBase>() : null;
			if (switcher != null)
			{
				switcher.ApplyWeather(CurrentWeather, null, false);
			}
			State.Get<Hud>().InitializeAgain();  // each loaded track's HUD finds its texts, while the scene shows them all
			State.Get<Hud>().InitializeNow();  // (the start menu's Controls hide the overlay's)
		}
		// LiveControls is made only while it is unset, and nothing here clears it, so a later
		// entry reuses the same controls.
		if (!mLoadingFailed && LiveControls == null)
		{
			LiveControls = CreateLiveControls();  // the start menu's Controls edit them before the run
		}
		// The order of the tests matters: a finished duel must not reach the branch that sets its
		// credit and opens its start screen.
		if (!mLoadingFailed && IsDuel && Duel != null && Duel.IsFinished)
		{
			ShowChild(State.Get<StateGameRaceStartDuelReplay>());
		}
		else if (!mLoadingFailed && IsDuel && Duel != null)
		{
			SetCredit(Duel.Level, Duel.Time);
			ShowChild(State.Get<StateGameRaceStartDuel>());
		}
		else if (!mLoadingFailed)
		{
			ShowChild(State.Get<StateGameRaceStartMenu>());
		}
	}

	/// <summary>
	/// Set by Cleanup so that the next activation loads the track again.
	/// </summary>
	private bool mLeft;
	private State mScreen;

	/// <summary>The race mode is left for the menu (GotoMode): the screens of this race leave with it, and the next
	/// entry loads the user config's track anew, as the first one did.</summary>
	public override void Cleanup()
	{
		base.Cleanup();
		if (RaceWorld != null)
		{
			RaceWorld.RestartRace();  // the race world's skiers leave with it (a replay left before its end), as the validator's do
			RaceWorld = null;
		}
		// Walks a copy, because RemoveChild changes ChildList during the loop.
		foreach (ControlNode child in ChildList.ToArray())
		{
			child.DeparentUnlessSelected();  // the screens opened over it (a surrendered duel's result) leave with it
			RemoveChild(child);
			child.InitializeAgain();  // the next race's entry initializes its screens anew, as the first one did
		}
		mLeft = true;
	}

	public override void OnActivateStateNode()
	{
		if (mLeft)
		{
			// Dropped before Initialize, so Initialize runs once per return to the mode.
			mLeft = false;
			Initialize();
		}
		base.OnActivateStateNode();
	}

	/// <summary>The race world runs every frame once its track is loaded (the skiers wait until the race starts); the player's controls feed it.</summary>
	public override void UpdateOrdered()
	{
		base.UpdateOrdered();
		State screen = GetCurrentState();
		// Each screen change is reported once. A change to no screen is still remembered, but it
		// is not reported.
		if (screen != mScreen)
		{
			mScreen = screen;
			if (screen != null)
			{
				State.Get<AchievementObserver>().OnStateChanged(this, screen);  // the achievements see the race's screens change (a finish screen)
			}
		}
		if (RaceWorld != null && RaceWorld.trackLoaded)
		{
			// the player's controls are recorded into his round at the step the race world runs next (the ghost replays them)
			SkierRun player = RaceWorld.GetPlayerSkier();
			// Controls are recorded only in a live run that has started: a replay already holds
			// its key events, and input before the start is not recorded.
			if (LiveControls != null && !IsReplay && player != null && RaceWorld.IsRaceStarted())
			{
				// Passed by ref, so the controls may replace the round's keyEvents itself and not
				// only add to it.
				LiveControls.Update(ref player.Session.CurrentRound().keyEvents, ((SkierBase)player).GetStateIndex());
			}
			RaceWorld.Update();
		}
	}

	public override void SetupRace()
	{
		if (RaceWorld != null)
		{
			RaceWorld.Reset();
		}
	}

	// the race world could not load its track: leave the race for the mode menu once
	public void CheckLoadingFailure()
	{
		if (mLoadingFailed)
		{
			return;
		}
		mLoadingFailed = true;
		Global.LogError("loading the race track " + CurrentTrackName + " failed", null);
		ReturnToModeMenu();
	}

	/// <summary>The player's controls of this race (made by CreateLiveControls when the race world is set up).</summary>
	public ControlInputBase LiveControls;

	public virtual ControlInputBase CreateLiveControls()
	{
		return null;
	}

	/// <summary>The race world has its track and skiers: the controls and HUD are joined to it.</summary>
	public virtual void OnRaceWorldReady()
	{
	}

	protected virtual void SetRacingLinesVisible(bool visible)
	{
	}

	/// <summary>The friend duel this race is run for (null when the race is no duel); its Level and Time are the duel
	/// game's credit and the seconds that it is valid (the duel's start screen surrenders when they run out).</summary>
	public GameServerCalls.FriendDuelData Duel;

	/// <summary>Starts the duel from within the race mode: the race is set up from the user config (which the duel
	/// screen has set to the duel's track, mode and weather) and the duel's start screen is shown.</summary>
	public void StartDuel(GameServerCalls.FriendDuelData duel)
	{
		Duel = duel;
		Magic.Game.Common.User.XmlUserConfig config = State.Get<UserConfigManager>().Config;
		CurrentRaceType = (Magic.Game.Common.User.RaceType)config.RaceType;
		CurrentGameMode = config.GameMode;
		CurrentWeather = (Magic.Game.Common.User.Weather)config.Weather;
		CurrentTrackName = config.TrackName;
		SetReplay(false);
		SetCredit(duel.Level, duel.Time);
		GotoState<StateGameRaceStartDuel>();
	}

	/// <summary>The kind of the race now (training, private tournament, duel).</summary>
	public bool IsTraining
	{
		get { return CurrentRaceType == Magic.Game.Common.User.RaceType.TRAINING; }
	}

	public bool IsPrivateTournament
	{
		get { return CurrentRaceType == Magic.Game.Common.User.RaceType.PRIVATETOURNAMENT; }
	}

	public bool IsDuel
	{
		get { return CurrentRaceType == Magic.Game.Common.User.RaceType.DUEL_PUBLIC || CurrentRaceType == Magic.Game.Common.User.RaceType.DUEL_FRIEND; }
	}

	/// <summary>The player's ranking entry that the server sent with the ghosts.</summary>
	public Achievements2.GetRankingCommand.RankingEntry PlayerRankingInfo;

	/// <summary>The ski that a private tournament makes every racer use (null: the player's own).</summary>
	public SkiSettings ForceSkiSettings;

	/// <summary>The single ghost that the race asks the server for, and its parameter (a name, a rank).</summary>
	public Achievements2.GhostData.GhostModes SingleGhostMode = Achievements2.GhostData.GhostModes.NEXT;
	public string SingleGhostModeParameter = string.Empty;

	/// <summary>A race time (ms) as minutes, seconds and milliseconds: 01:02.345.</summary>
	public static string FormatTime(int ms)
	{
		// Negative times show as 00:00.000. Example: 62345 ms gives 62345/60000 = 1 minute, 62 %
		// 60 = 2 seconds and 345 ms, so 01:02.345. Minutes are not capped: 6000000 ms shows
		// 100:00.000.
		ms = System.Math.Max(ms, 0);
		return string.Format("{0:00}:{1:00}.{2:000}", ms / 60000, (ms / 1000) % 60, ms % 1000);
	}

	/// <summary>A running race time (ms) to the tenth of a second: 01:02.3.</summary>
	public static string FormatShortTime(int ms)
	{
		ms = System.Math.Max(ms, 0);
		// The tenth is cut, not rounded: 62399 ms shows 01:02.3.
		return string.Format("{0:00}:{1:00}.{2}", ms / 60000, (ms / 1000) % 60, (ms % 1000) / 100);
	}

	/// <summary>A time difference (ms) with its sign: +00:01.234, -00:00.500.</summary>
	public static string FormatSignedTime(int ms)
	{
		// Zero shows as +00:00.000. Math.Abs throws an OverflowException for int.MinValue.
		return (ms < 0 ? "-" : "+") + FormatTime(System.Math.Abs(ms));
	}

	/// <summary>The beep of the start countdown (set in the scene; none: the race starts silent).</summary>
	public ScriptSoundGroup SoundScriptBeep;

	/// <summary>How many ranking entries the race asks the server for, and the multi ghost race's range of ranks
	/// above and below the player and its number of ghosts.</summary>
	public int MaxPlayerCount = 100;
	public int MultiGhostHighRange = 10;
	public int MultiGhostLowRange = 10;
	public int MultiGhostCount = 3;

	// the player's run (live or replayed), its ranking entry, the lane of the ghost in a parallel race,
	// and whether the next CreateSkier runs the next round of the same run
	private RaceGameData mRaceSession;
	private Achievements2.GetRankingCommand.RankingEntry mSessionRankInfo;
	/// <summary>
	/// Stays -1 until CycleGhostIndex is called, so the first round of a parallel race takes lane
	/// (-1 + 1 + 0) % n = 0.
	/// </summary>
	private int mGhostLane = -1;
	private bool mNextRound;
	private SkiSettings mPlayerSettings;
	private bool mGhostsVisible;

	public int GetMaxPlayerCount()
	{
		return MaxPlayerCount;
	}

	/// <summary>The round of the player's run now (0: the first; a parallel race has two).</summary>
	public int GetRaceTick()
	{
		return mRaceSession == null ? 0 : mRaceSession.currentRoundIndex;
	}

	/// <summary>The run that the next CreateSkier replays, and the ranking entry shown for it.</summary>
	public void SetRaceSession(RaceGameData session, Achievements2.GetRankingCommand.RankingEntry rankInfo)
	{
		mRaceSession = session;
		mSessionRankInfo = rankInfo;
		mNextRound = false;
	}

	/// <summary>A single ghost's run is replayed from the ghost menu: the race world is set up anew for it, and the
	/// race's screens (the start menu with its ghost menu) leave for the replay.</summary>
	public void HandleSinglePlayerArgs()
	{
		SetupRace();
		foreach (ControlNode child in ChildList)
		{
			child.DeparentUnlessSelected();  // the ghost menu closes (it saves its choices as it leaves): back from the replay the start menu shows alone
			RemoveChild(child);
		}
	}

	/// <summary>The player's ski for this track, weather and mode (from the profile at first).</summary>
	public SkiSettings GetRaceSettings()
	{
		// Settings are kept per track, weather and mode. A change in any of the three starts from
		// new SkiSettings and drops what ApplySettings set.
		if (mPlayerSettings == null || mPlayerSettings.Track != CurrentTrackName || mPlayerSettings.Weather != CurrentWeather || mPlayerSettings.Mode != CurrentGameMode)
		{
			mPlayerSettings = new SkiSettings(CurrentGameMode, CurrentTrackName, CurrentWeather);
		}
		return new SkiSettings(mPlayerSettings);
	}

	/// <summary>The player skis with these settings from now on (the live run and skier too).</summary>
	public void ApplySettings(SkiSettings settings)
	{
		mPlayerSettings = new SkiSettings(settings);
		// A replay keeps the settings it was recorded with; these ones apply from the next live
		// run.
		if (IsReplay)
		{
			return;
		}
		if (mRaceSession != null)
		{
			mRaceSession.SetTrack(settings);
		}
		if (RaceWorld != null && RaceWorld.GetPlayerSkier() != null)
		{
			RaceWorld.GetPlayerSkier().ApplyConfig(settings);
		}
	}

	/// <summary>The player changed the avatar: the run and the skiers wear it.</summary>
	public void RefreshPlayerSettings()
	{
		if (mRaceSession != null && !IsReplay)
		{
			mRaceSession.Physics = new Avatars.AvatarData(State.Get<ProfileManager>().CurrentProfile.Settings);
		}
		if (RaceWorld != null)
		{
			RaceWorld.ApplySkierVisuals();
		}
	}

	/// <summary>The ghost of a parallel race runs its first round on this lane: the player takes the next one.</summary>
	public void CycleGhostIndex(int ghostLane)
	{
		mGhostLane = ghostLane;
	}

	/// <summary>The player's skier and the ghosts' skiers of the active results are made in the race world for
	/// the round now (a new run unless a replay or the next round of a parallel race).</summary>
	public void CreateSkier()
	{
		if (RaceWorld == null)
		{
			return;
		}
		// A live race makes a new run, except for the next round of a parallel race, which keeps
		// its session and recorded rounds. A replay always uses the session given to
		// SetRaceSession.
		if (!IsReplay && (!mNextRound || mRaceSession == null))
		{
			mRaceSession = CreateRaceSession(IsPrivateTournament && ForceSkiSettings != null ? ForceSkiSettings : GetRaceSettings());
			mSessionRankInfo = PlayerRankingInfo;
		}
		mNextRound = false;
		RaceWorld.Reset();
		RaceInfo.ClearSkiers();
		int round = mRaceSession.currentRoundIndex;
		// Rounds are added until rounds[round] exists. On a parallel track with n lanes, round r
		// runs on lane (mGhostLane + 1 + r) % n. With 2 lanes and the ghost on lane 0, round 0 is
		// on lane 1 and round 1 on lane 0. With no lanes the modulo is skipped.
		while (mRaceSession.rounds.Count <= round)
		{
			RaceRoundData roundData = new RaceRoundData();
			int laneCount = RaceWorld.GetLaneCount();
			if (CurrentTrackTypeIsParallel && laneCount > 0)
			{
				roundData.laneIndex = (mGhostLane + 1 + round) % laneCount;
			}
			mRaceSession.rounds.Add(roundData);
		}
		int playerId = RaceWorld.CreateSkier(mRaceSession, false);
		// A negative id means no player skier was made, and then no ghosts are made either.
		if (playerId < 0)
		{
			return;
		}
		Achievements2.GhostData.Ghost player = new Achievements2.GhostData.Ghost();
		// With no ranking entry, the player shows with an empty one.
		player.Entry = mSessionRankInfo ?? new Achievements2.GetRankingCommand.RankingEntry();
		RaceInfo.AddSkier(player, playerId, true).race = mRaceSession;
		State.Get<AchievementObserver>().OnRaceTick(RaceWorld.GetPlayerSkier());  // the achievements watch the player's run
		foreach (Achievements2.GhostData.Ghost ghost in RaceInfo.activeResults)
		{
			RaceGameData ghostRace;
			// A ghost whose race string does not parse, or that has no rounds, is left out of the
			// race.
			if (!RaceGameData.TryParse(ghost.RaceString, out ghostRace) || ghostRace.rounds.Count == 0)
			{
				continue;
			}
			// A ghost with fewer rounds than the player runs its last round again: a one-round
			// ghost in round 1 replays round 0.
			ghostRace.currentRoundIndex = System.Math.Min(round, ghostRace.rounds.Count - 1);
			int ghostId = RaceWorld.CreateSkier(ghostRace, true);
			if (ghostId >= 0)
			{
				RaceInfo.AddSkier(ghost, ghostId, false).race.currentRoundIndex = ghostRace.currentRoundIndex;
			}
		}
	}

	/// <summary>The next round of a parallel race: the same run goes on, on the other lane.</summary>
	public void AdvanceLap()
	{
		if (mRaceSession != null)
		{
			mRaceSession.currentRoundIndex++;
			// The next CreateSkier reads this flag and keeps the session instead of making a new
			// one.
			mNextRound = true;
		}
	}

	/// <summary>The ghosts are shown or hidden.</summary>
	public void RefreshGhosts(bool visible)
	{
		// The setting is kept even without a race world; FinishRace applies it to the ghosts of
		// the next run.
		mGhostsVisible = visible;
		if (RaceWorld == null)
		{
			return;
		}
		foreach (SkierRun skier in RaceWorld.GetSkiers())
		{
			if (skier == RaceWorld.GetPlayerSkier())
			{
				continue;
			}
			if (visible)
			{
				skier.Show();
			}
			else
			{
				((SkierBase)skier).Hide();
			}
		}
		RaceWorld.RefreshGhostBlending();
	}

	/// <summary>The race's skiers are made: the player's controls are joined to the race world.</summary>
	public void FinishRace()
	{
		// Only live training on a non-parallel track rebuilds the skiers here. RaceWorld must be
		// set in that case, because it is used without a null test.
		if (IsTraining && !IsReplay && !CurrentTrackTypeIsParallel)
		{
			CreateSkier();  // the run's start has just set the kept training ghost into the results: it races in this run
			RefreshGhosts(mGhostsVisible);
			RaceWorld.EnableThirdPersonCamera(true);  // the new camera rig moves the camera as the run's start let the old one
		}
		State.Get<Hud>().InitializeNow();  // the HUD's first Initialize, when the run pushes it, would drop what is joined to it
		if (LiveControls == null)
		{
			LiveControls = CreateLiveControls();
		}
		// OnRaceWorldReady is skipped when CreateLiveControls returns nothing, as the base one
		// does.
		if (LiveControls != null)
		{
			OnRaceWorldReady();
		}
	}

	private RaceGameData CreateRaceSession(SkiSettings settings)
	{
		Magic.Game.Common.Profile.XmlProfile profile = State.Get<ProfileManager>().CurrentProfile;
		Achievements3.SystemInfo2 info = new Achievements3.SystemInfo2();
		info.Nickname = profile.Player.Nickname;
		// The run takes the credit in force at this moment, so a duel's SetCredit must come before
		// CreateSkier for the credit to count.
		return new RaceGameData(ToDataType(CurrentRaceType), Credit, info, new Avatars.AvatarData(profile.Settings), settings, CurrentGameMode);
	}
}
