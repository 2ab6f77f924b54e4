using System;
using UnityEngine;
using App.Core;
using RaceControls;
using Skiing;

// The race mode of the game: the race world (RacePhysicsManager), its skiers' ranks and the quality it is shown in.
public class ModeGameRace : ModeRace
{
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
			XmlGameUserConfig config = State.Get<UserConfigManager>().Config as XmlGameUserConfig;
			return config != null && config.GraphicsFx;
		}
	}

	public static string GetTrackUnityName(string track)
	{
		XmlAppTrack appTrack = State.Get<GameArgumentsBase>().Edition.GetTracks().Find(a => a.Name.Equals(track));
		if (appTrack != null && !string.IsNullOrEmpty(appTrack.UnityTrack))
		{
			return appTrack.UnityTrack;
		}
		return track;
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

	// --- members read by the controls and HUD ---
	/// <summary>The round of the race now (0: the first run, 1: the second run of a parallel race).</summary>
	public int GetRaceTick()
	{
		SkierRun skier = RaceWorld == null ? null : RaceWorld.GetLocalSkier();
		return skier == null || skier.Session == null ? 0 : skier.Session.currentRoundIndex;
	}
	// (end of members read by the controls and HUD)

	// --- read by the achievement triggers ---
	/// <summary>The friend duel this race is run for (null when the race is no duel).</summary>
	public GameServerCalls.FriendDuelData Duel;

	// --- members read by the race states ---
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
		ms = System.Math.Max(ms, 0);
		return string.Format("{0:00}:{1:00}.{2:000}", ms / 60000, (ms / 1000) % 60, ms % 1000);
	}

	/// <summary>A running race time (ms) to the tenth of a second: 01:02.3.</summary>
	public static string FormatShortTime(int ms)
	{
		ms = System.Math.Max(ms, 0);
		return string.Format("{0:00}:{1:00}.{2}", ms / 60000, (ms / 1000) % 60, (ms % 1000) / 100);
	}

	/// <summary>A time difference (ms) with its sign: +00:01.234, -00:00.500.</summary>
	public static string FormatSignedTime(int ms)
	{
		return (ms < 0 ? "-" : "+") + FormatTime(System.Math.Abs(ms));
	}
	// (end of members read by the race states)
}
