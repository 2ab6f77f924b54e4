/*
 * Replays an unchecked game's recorded race in a local physics world and reports whether it holds
 * up. BeginValidation parses the race data, sets a time limit, builds the world and starts the
 * race. UpdateRace steps the simulation fast, runs a second round on parallel tracks, and sets aQA
 * to gS.aQD when the skier stops or a crash, flag or time check fails. SubmitValidation repeats
 * the checks, then either sends a SetCheckedGameRequest through network transfer and moves apx on,
 * or takes the TestMode path. LoadTrack queues bundles, copies track settings into ModeGameRace
 * and hands loadingFinished to scene setup.
 */
using System;
using UnityEngine;
using Skiing;
using Achievements2;
using i;
using RaceControls;
using App.Core;
using Magic.Game.Common.User;

[ObfuscatorSkipTypeAttribute]
[ObfuscatorSkipPropertiesAttribute]
[ObfuscatorSkipFieldsAttribute]
public class ModeGameValidation : ModeValidation
{
	public RacePhysicsManager RaceWorld;
	/// <summary>
	/// Parsed from the unchecked game's Track string in BeginValidation; null when no data was set.
	/// </summary>
	protected RaceGameData mCurrentRaceData;
	/// <summary>
	/// Time limit in seconds that UpdateRace compares against simTime.
	/// </summary>
	protected float mFinalTime;
	private bool mParallelMode;
	/// <summary>
	/// Index of the round being simulated, either 0 or 1.
	/// </summary>
	private int mRound;

	/// <summary>
	/// Parallel tracks and ROWDY mode are exempt from the crash and missed-flag checks.
	/// </summary>
	protected bool CanCrashOrMissFlag
	{
		get
		{
			// True for parallel tracks or ROWDY mode.
			return mParallelMode || CurrentGameMode == GameMode.MINIMODE_ROWDY;
		}
	}

	public override void SubmitValidation()
	{
		Time.timeScale = 1;
		// apx indexes the entry in apY.UncheckedGames being validated; it advances only when a
		// request is sent.
		GetUncheckedGamesCommand.UncheckedGame current = this.apY.UncheckedGames[this.apx];
		bool racedatavalid = true;
		if (this.mCurrentRaceData == null)
		{
			Global.LogWarning("validation failed, racedata==null", null);
			racedatavalid = false;
		}
		else if (((SkierBase)this.RaceWorld.GetSpectatedSkier()).GetStatus() == SkierBase.SkierStatus.CRASHING && !CanCrashOrMissFlag)
		{
			Global.LogWarning("validation failed, nick=" + this.mCurrentRaceData.Info.Nickname + ", skier crashed", null);
			racedatavalid = false;
		}
		else if (this.RaceWorld.GetSpectatedSkier().GetData() && !CanCrashOrMissFlag)
		{
			Global.LogWarning("validation failed, nick=" + this.mCurrentRaceData.Info.Nickname + ", skier missed flag", null);
			racedatavalid = false;
		}
		else if (current.Id != this.mCurrentRaceData.TotalFinalTime())
		{
			Global.LogWarning(string.Concat(new object[]
			{
				"validation failed, nick=",
				this.mCurrentRaceData.Info.Nickname,
				", final time does not match (server time ",
				current.Id,
				", replay time ",
				this.mCurrentRaceData.TotalFinalTime()
			}), null);
			racedatavalid = false;
		}
		else if (this.RaceWorld.simTime > this.mCurrentRaceData.CurrentRound().finalTime)
		{
			Global.LogWarning("validation failed, nick=" + this.mCurrentRaceData.Info.Nickname + ", final time is wrong", null);
			racedatavalid = false;
		}
		
		// The score sent is 2 for a valid race and -1 for a failed one.
		int finalScore = 2;
		if (!racedatavalid)
		{
			Global.LogInfo("failed racedata: " + current.Track, null);
			finalScore = -1;
		}
		else
		{
			Global.LogInfo("validation succeeded, nick=" + this.mCurrentRaceData.Info.Nickname, null);
		}

		// && binds tighter than ||: TestMode always takes this branch, and otherwise only a failed
		// race with KeepDisqualified set does. Nothing is sent here and apx does not move.
		if (TestMode || finalScore < 0 && KeepDisqualified)
		{
			this.apZ = current.Quantity + 1;
			this.aQA = gS.aQC;
		}
		else
		{
			current.Checked = racedatavalid;
			SetCheckedGameRequest fw;
			// Tournament games are reported by tournament id; all others by track, weather and
			// game mode.
			if (CurrentTournamentId > -1)
			{
				fw = new SetCheckedGameRequest(this, CurrentTournamentId, current.GameName, finalScore, string.Empty, current.Level);
			}
			else
			{
				fw = new SetCheckedGameRequest(this, CurrentTrackId, (int)CurrentWeather, current.GameName, finalScore, string.Empty, current.Level, CurrentGameMode);
			}
			this.apx++;
			Global.LogInfo("4" + racedatavalid, null);
			
			StateNetworkTransfer sp_transfer = State.Get<StateNetworkTransfer>();
			sp_transfer.AddCommand(fw);
			// The request is queued before the transfer state opens, so the transfer sends it.
			this.Open<StateNetworkTransfer>();
		}
	}

	public override void CreateRaceWorld()
	{
		GameObject gameObject = GameObject.Find("Track");
		// flag is true for every build target except iPhone and Android.
		bool flag = Global.BuildTarget() != MagicBuildTarget.iPhone && Global.BuildTarget() != MagicBuildTarget.Android;
		this.RaceWorld = new RacePhysicsManager(GetUnityTrackName(), CurrentGameMode, flag);
		this.RaceWorld.InitializePhysics();
		this.RaceWorld.InitializeTrack(gameObject);
		string text = "Physic/CrashmapOverride/trackarea_" + GetUnityTrackName() + ".png";
		string text2 = "Physic/CrashmapOverride/trackarea_" + GetUnityTrackName() + "_race.png";
		
		Texture2D texture2D = null;
		// Tournament games try the "_race" crash map first and fall back to the plain one.
		if (CurrentTournamentId >= 0)
		{
			Global.LogCategoryInfo(LogCat.PHYSICS, "Try loading: " + text2, null);
			texture2D = (AssetBundleManager.LoadAssetForOwner(this, text2) as Texture2D);
		}
		if (texture2D == null)
		{
			Global.LogCategoryInfo(LogCat.PHYSICS, "Try loading: " + text, null);
			texture2D = (AssetBundleManager.LoadAssetForOwner(this, text) as Texture2D);
		}
		bool flag2 = texture2D != null;
		// The override applies only when a texture loaded and the world has a crash map.
		if (flag2 && this.RaceWorld.crashMap != null)
		{
			Global.LogCategoryInfo(LogCat.PHYSICS, "use override crashmap texture: " + texture2D.name, null);
			this.RaceWorld.crashMap.Bitmap = texture2D;
		}
		this.RaceWorld.Reset();
		this.RaceWorld.maxFrameDelta = 2f;
		// The skier is created from the parsed race data, which is why BeginValidation parses
		// before building the world.
		this.RaceWorld.CreateSkier(this.mCurrentRaceData, false);
		MuscleTestScript[] componentsInChildren = this.RaceWorld.GetSpectatedSkier().ModelBase.transform.GetComponentsInChildren<MuscleTestScript>();
		MuscleTestScript[] array = componentsInChildren;
		for (int i = 0; i < array.Length; i++)
		{
			MuscleTestScript muscleTestScript = array[i];
			muscleTestScript.ForceForceAnimation = true;
		}
		// Sets a 10-second physics step; the race world is advanced by UpdateRace instead.
		Time.fixedDeltaTime = 10f;
		this.RaceWorld.SetCameraHold(true);
	}

	public override void BeginValidation(GetUncheckedGamesCommand.UncheckedGame fq)
	{
		if (RaceGameData.TryParse(fq.Track, out this.mCurrentRaceData))
		{
			this.mRound = 0;
			// A 83500 ms total gives 84.5 s, one second of slack over the recorded time.
			this.mFinalTime = (float)this.mCurrentRaceData.TotalFinalTime() / 1000f + 1f;
			// Any world left from an earlier game is dropped before a new one is built.
			this.ResetRaceWorld();
			this.CreateRaceWorld();
			this.RaceWorld.StartRace();
			this.aQA = gS.aQc;
		}
		else
		{
			Global.LogError("could not parse racedata '" + fq.Track + "', disqualifying", null);
			this.aQA = gS.aQD;
		}
	}

	public override void Cleanup()
	{
		this.ResetRaceWorld();
		UnityEngine.Object.Destroy(GameObject.Find("Track"));
		base.Cleanup();
	}

	public string GetUnityTrackName()
	{
		// Looks up the edition track whose Name equals CurrentTrackName; its UnityTrack is used
		// when set, otherwise the track name itself.
		XmlAppTrack xmlAppTrack = State.Get<GameArgumentsBase>().Edition.GetTracks().Find(new Predicate<XmlAppTrack>(this.IsCurrentTrack));
		if (xmlAppTrack != null && !string.IsNullOrEmpty(xmlAppTrack.UnityTrack))
		{
			return xmlAppTrack.UnityTrack;
		}
		return CurrentTrackName;
	}

	public override void LoadTrack()
	{
		base.LoadTrack();
		Credit = 0;
		Global.LogCategoryInfo(LogCat.PHYSICS, "start loading track " + CurrentTrackName, null);
		string text = GetUnityTrackName();
		B(text, false);
		AddBundleToLoad("Physic" + text);
		
		GameObject sp_skierScene = GameObject.Find("SkierScene");
		// The Skier bundle is requested only when no SkierScene object exists yet.
		if (!sp_skierScene)
		{
			B("Skier", true);
		}
		if (CurrentGameMode == GameMode.MINIMODE_ARCADE)
		{
			B("Arcade", true);
		}
		AddBundleToLoad("PhysicCO");
		StateLoading sp_loading = State.Get<StateLoading>();
		// The loading state is attached only if it is not already active.
		if (!sp_loading.IsActive())
		{
			this.AddChild(sp_loading);
			sp_loading.RemoveParent = false;
		}

		this.mParallelMode = (State.Get<GameArgumentsBase>().Edition as XmlGameEdition).IsParallelTrack(CurrentTrackName);
		
		// Copies track, weather, mode and parallel flag to ModeGameRace, which the achievement
		// triggers read.
		ModeGameRace rr = State.Get<ModeGameRace>();
		rr.CurrentTrackName = CurrentTrackName;
		rr.CurrentTrackId = CurrentTrackId;
		rr.CurrentWeather = CurrentWeather;
		rr.CurrentGameMode = CurrentGameMode;
		rr.CurrentTrackTypeIsParallel = this.mParallelMode;

		this.InitScene("InitWorld", new InitWorldAction(loadingFinished));
	}
	
	protected override void SendLogin()
	{
		base.SendLogin();
		Global.LogInfo("sending login", null);
		StateNetworkTransfer sp_transfer = State.Get<StateNetworkTransfer>();
		sp_transfer.AddLoginCommand(AdminUser, Global.EncodeValue(AdminPass));
		this.Open<StateNetworkTransfer>();
	}

	public override void UpdateRace()
	{
		if (this.RaceWorld != null)
		{
			Time.timeScale = 99f;
			this.RaceWorld.Update();
			if (((SkierBase)this.RaceWorld.GetSpectatedSkier()).IsStopped())
			{
				// On a parallel track, the first stop moves on to round 1: the world is rebuilt
				// for the next round and the remaining checks are skipped this tick.
				if (this.mParallelMode && this.mRound < 1)
				{
					this.mRound++;
					this.mCurrentRaceData.currentRoundIndex++;
					this.CreateRaceWorld();
					this.RaceWorld.StartRace();
					return;
				}
				else
				{
					// Any other stop resets the round and sets aQA to gS.aQD, the same value the
					// failure checks below set.
					this.mRound = 0;
					this.aQA = gS.aQD;
				}
			}
			if (((SkierBase)this.RaceWorld.GetSpectatedSkier()).GetStatus() == SkierBase.SkierStatus.CRASHING && !CanCrashOrMissFlag)
			{
				this.aQA = gS.aQD;
			}
			if (this.RaceWorld.GetSpectatedSkier().GetData() && !CanCrashOrMissFlag)
			{
				this.aQA = gS.aQD;
			}
			// Uses the slack limit from BeginValidation.
			if (this.RaceWorld.simTime > this.mFinalTime)
			{
				this.aQA = gS.aQD;
			}
		}
	}

	protected void ResetRaceWorld()
	{
		if (this.RaceWorld != null)
		{
			// RestartRace is called before the reference is dropped, so the next CreateRaceWorld
			// starts fresh; a null world makes this a no-op.
			this.RaceWorld.RestartRace();
			this.RaceWorld = null;
		}
	}

	private bool loadingFinished()
	{
		AudioListener audioListener = Global.SetAudioListenerEnabled("Track", true);
		// A missing audio listener is only logged; loading still counts as finished.
		if (audioListener == null)
		{
			Global.LogError("EnableAudioListener: listener not found in Track.", null);
		}
		GameObject gameObject = GameObject.Find("Track");
		// Only a missing Track root makes loading fail.
		if (gameObject == null)
		{
			Global.LogError("track root is missing", null);
			return false;
		}
		GameObject gameObject2 = GameObject.Find("Weather");
		if (gameObject2 != null)
		{
			WeatherSwitcherBase componentInChildren = gameObject2.GetComponent<WeatherSwitcherBase>();
			if (componentInChildren != null)
			{
				componentInChildren.ApplyWeather(CurrentWeather, null, false);
			}
		}
		
		// Shadow blob casting is switched off for validation runs.
		GameObject gameObject4 = GameObject.Find("ShadowBlob");
		if (gameObject4 != null)
		{
			ShadowBlobCaster component = gameObject4.GetComponent<ShadowBlobCaster>();
			if (component != null)
			{
				component.enabled = false;
			}
		}
		return true;
	}

	private bool IsCurrentTrack(XmlAppTrack xmlAppTrack)
	{
		return xmlAppTrack.Name.Equals(CurrentTrackName);
	}
}
