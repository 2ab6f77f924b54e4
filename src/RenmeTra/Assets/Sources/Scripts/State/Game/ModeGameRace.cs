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

	/// <summary>The duel this race is run for (public or friend duel; set by the duel menus).</summary>
	public GameServerCalls.FriendDuelData Duel;

	/// <summary>The player's own ranking entry in this race.</summary>
	public Achievements2.GetRankingCommand.RankingEntry PlayerRankingInfo;
}
