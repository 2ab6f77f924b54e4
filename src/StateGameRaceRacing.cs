/*
 * Runs one race session, replays included, from its start sequence to its finish or abort. OnEnter
 * gets the mode, HUD and user config, posts tracking, loads a training ghost, applies economy
 * settings and sets up ghosts. Outside replays it also moves the camera along the StartCam
 * animation. UpdateOrdered waits until IsRaceActive allows StartRace, then each frame drains the
 * player's event queue, checks the online deadline and watches the player's status until
 * MarkFinished hands off to HandleFinish, which picks the next state. OnExit submits stats and
 * tracking while RaceMode is still set, then clears the per-race fields.
 */
using System.Collections.Generic;
using UnityEngine;
using Magic.Gui.Unity.Reader;
using Magic.Gui.Unity.Controls;
using Magic.Game.Common.User;
using App.Core;
using AppConfig;
using Achievements2;
using RaceControls;
using Skiing;

public class StateGameRaceRacing : State
{
	/// <summary>
	/// Cleared in OnExit; when set during a replay, OnEnter hides the replay ghosts.
	/// </summary>
	public bool IsSingleGhostReplay;

	protected XmlGameUserConfig UserConfig;
	protected GameObject SceneObject;
	/// <summary>
	/// Outcome sent as the reason of the finished event in OnExit. Disqualify or a final
	/// HandleFinish sets it, and OnExit clears it after each exit.
	/// </summary>
	private string reason;
	/// <summary>
	/// Deadline on the Global.RealtimeSeconds clock; ProcessTimeLimit ends the race once it passes.
	/// </summary>
	private float fTimeOnline;

	protected List< SkierRun > Racers = new List< SkierRun >();

	protected bool HasRivals;
	protected bool IsFinishHandled;
	/// <summary>
	/// Reduced by the unpaused frame time in the finish statuses, and MarkFinished runs once it is
	/// at or below zero; OnEnter and OnExit reset it to zero.
	/// </summary>
	protected float FinishCountdown;
	protected SkierRun PlayerRacer;
	private HUDFPS mHUDFPS;

	protected RaceRules RaceRules;
	protected Hud RaceHud;
	protected ModeGameRace RaceMode;
	private const string eventNameRACE = "race";
	private const string eventNameRACEECO = "race_eco";
	private const string eventNameRACEFINISHED = "race_finished";
	private const string eventNameREPLAY = "replay";
	private GameObject mCamMgr;
	private GameObject mStartCam;
	private bool mCursorLockAllowed;

	private Transform mCamParent;

	/// <summary>
	/// Player status from the last frame, so status changes are acted on once. OnEnter resets it to
	/// UNINITIALIZED, so the first status seen counts as a change.
	/// </summary>
	private SkierBase.SkierStatus uiLastStatus;
	
	/// <summary>
	/// Index into SpeedSteps, kept in range by ChangeSpeed.
	/// </summary>
	protected int SpeedIndex;
	protected List< float > SpeedSteps;
	
	public float TimeOnline {
		get {
			return fTimeOnline;
		}
		set {
			fTimeOnline = value;
		}
	}

	/// <summary>
	/// Assumes InitSpeedSteps has run, which OnEnter does first.
	/// </summary>
	protected float GetCurrentSpeed()
	{
		return SpeedSteps[SpeedIndex];
	}

	public override void OnChildChanged( ControlNode previous )
	{
		base.OnChildChanged( previous );
		// can't hide cursor on web, make sure we don't start again if we come here from the options submenu
		if ( previous is StateGameRaceResume && Global.CurrentMagicPlatform() != MagicPlatform.MOBILE ) {
			UnityEngine.Screen.showCursor = false;
		}
	
		// Runs on every child change, not only when coming back from the resume screen.
		LockCursor( true );
	}

	public override void OnEnter()
	{
		base.OnEnter();

		// Stays false until UpdateOrdered sees ConnectionState2.CheckMouse return false, so the
		// race can start only after that has happened once since entering.
		mCursorLockAllowed = false;
		// Must precede any ChangeSpeed call, which indexes SpeedSteps.
		InitSpeedSteps();

		UserConfig = ( XmlGameUserConfig ) GetProperty < UserConfigManager >().Config;
		RaceMode = GetProperty< ModeGameRace >();
		RaceHud = GetProperty< Hud >();
		FinishCountdown = 0.0f;
		// Ghost slot 0 decides whether a plain FINISHED status waits for the finish camera and
		// countdown.
		HasRivals = RaceMode.RaceWorld.Ghosts.GetSkier( 0 ) != null;

		Dictionary< string, string > parameters = UserConfig.GetTrackingParameters();

		// country
		XmlGameUserConfig userConfig = ( XmlGameUserConfig ) GetProperty < UserConfigManager >().Config;
		string country = GetProperty<StateCheckCountry>().Country;
		parameters.Add("country", country);
		parameters.Add("player", GetProperty<ProfileManager>().CurrentProfile.Player.Nickname);
		parameters.Add("racetimetotal", "" + userConfig.TotalRaceTime);
		parameters.Add("racetimesession", "" + GetProperty<Game>().SessionRaceTime );
		// A replay is timed under its own event name, and OnExit ends the same name.
		State.StartTimedEvent( RaceMode.IsReplay ? eventNameREPLAY : eventNameRACE, parameters );

		// The economy event is sent only for live races with an active EconomyManager, and
		// skilevel is always -1.
		if ( !RaceMode.IsReplay && ( ( ControlNode ) GetProperty<EconomyManager>() ).IsActive() )
		{
			parameters = new Dictionary< string, string >();
			parameters.Add("player", GetProperty<ProfileManager>().CurrentProfile.Player.Nickname);
			parameters.Add("country", country);
			parameters.Add("racetimetotal", "" + userConfig.TotalRaceTime);
			parameters.Add("racetimesession", "" + GetProperty<Game>().SessionRaceTime );
			parameters.Add("skilevel", "-1");
			parameters.Add("health", "" + GetProperty<EconomyManager>().GetAvailableHealth());
			parameters.Add("coins", "" + GetProperty<EconomyManager>().GetCoins());
			State.StartTimedEvent( eventNameRACEECO, parameters );
		}

		SetRaceRules( UserConfig.GameMode, ( RaceType ) UserConfig.RaceType, RaceMode.CurrentTrackTypeIsParallel );

		LockCursor( true );

		base.SetGui( GuiReader.LoadGui( this, "StateGameRaceRacing", GetGuiOverlays() ) );

		uiLastStatus = SkierBase.SkierStatus.UNINITIALIZED;

		RaceMode.SetTimeScale( 1.0f );
		RaceMode.SetPaused( false );

		// The deadline is the credit expiry capped at RaceTimeMax from now: now 100, RaceTimeMax
		// 300 and expiry 1000 give 400.
		fTimeOnline = RaceMode.CreditExpireTimestamp;
		float now = Global.RealtimeSeconds();
		if ( fTimeOnline > now + RaceMode.RaceTimeMax )
		{
			fTimeOnline = now + RaceMode.RaceTimeMax;
		}

		// Only at race tick 0 of a live training race: the results are cleared, then filled with a
		// single ghost built from the stored training ghost if its data parses. A missing or
		// unparsable ghost leaves the results empty.
		if ( RaceMode.IsTraining && !RaceMode.IsReplay && RaceMode.GetRaceTick() == 0 )
		{
			RaceMode.RaceInfo.SetResults( null );

			string trackName = RaceMode.CurrentTrackName;
			Weather weather = RaceMode.CurrentWeather;
			GameMode gameMode = RaceMode.CurrentGameMode;
			string ghostString = string.Empty;
			bool isOwnGhost;

			XmlGameOfflineProfile.GhostDataPair ghostPair = XmlGameOfflineProfile.GetTrainingGhostForRacing( trackName, weather, gameMode, out isOwnGhost );
			if ( ghostPair != null )
			{
				ghostString = ghostPair.Data;
			}

			if ( !string.IsNullOrEmpty( ghostString ) )
			{
				RaceGameData ghostRace;
				bool parsed = RaceGameData.TryParse( ghostString, out ghostRace );
				if ( parsed )
				{
					GhostData.Ghost ghost = new GhostData.Ghost();
					ghost.RaceString = ghostString;
					ghost.Ranking = new GetRankingCommand.RankingEntry();
					// The ranking points carry the ghost's total final time.
					ghost.Ranking.Points = ghostRace.TotalFinalTime();
					ghost.Ranking.Nickname = ghostRace.Info.PlayerName;
					ghost.Ranking.Flags = ghostRace.Info.Flags;
					ghost.IsOwnGhost = isOwnGhost;
					RaceMode.RaceInfo.SetResults( new List< GhostData.Ghost >() { ghost } );
				}
			}
		}

		// On parallel tracks the ghost index follows round 0's player index in the first result,
		// except in replays.
		if ( RaceMode.CurrentTrackTypeIsParallel && RaceMode.RaceInfo.activeResults.Count > 0 )
		{
			RaceGameData parallelRace;
			bool parsed = RaceGameData.TryParse( RaceMode.RaceInfo.activeResults[0].RaceString, out parallelRace );
			if ( parsed && !RaceMode.IsReplay )
			{
				RaceMode.CycleGhostIndex( parallelRace.rounds[0].PlayerIndex );
			}
		}

		if ( RaceMode.CurrentTrackTypeIsParallel )
		{
			RaceMode.CreateSkier();
		}

		RaceMode.RaceWorld.EnableThirdPersonCamera( true );

		EconomyManager economy = GetProperty<EconomyManager>();
		if ( ( ( ControlNode ) economy ).IsActive() && !RaceMode.IsReplay )
		{
			SkiSettings settings = RaceMode.GetRaceSettings();
			settings.Variant = GetProperty<EconomyManager>().GetNoCredits();
			Global.LogCategoryInfo( LogCat.IN_APP_PURCHASE, "5" + settings.Variant, null );
			RaceMode.ApplySettings( settings );
		}

		// Training uses only ShowGhost, while other races also show ghosts when MultiGhost is on.
		// Live races follow that setting, and replays show ghosts unless IsSingleGhostReplay is
		// set.
		bool showGhost = RaceMode.IsTraining ? UserConfig.ShowGhost : UserConfig.ShowGhost || UserConfig.MultiGhost;
		bool showLiveGhosts = !RaceMode.IsReplay && showGhost;
		bool showReplayGhosts = RaceMode.IsReplay && !IsSingleGhostReplay;
		RaceMode.RefreshGhosts( showLiveGhosts || showReplayGhosts );
		RaceMode.FinishRace();

		mCamMgr = RaceMode.RaceWorld.ThirdPersonCamera;

		if ( RaceMode.IsReplay )
		{
			RaceMode.RaceWorld.DelegateSetCamera( CameraRig.CameraType.CAM_REPLAY );
		}
		else
		{
			// The camera manager is reparented under StartCam with its local transform reset, so
			// it follows the intro animation. The old parent is kept for ResetStartCam, and the
			// third-person camera stays off until then.
			mStartCam = GameObject.Find( "StartCam" );
			if ( mStartCam != null )
			{
				mCamParent = mCamMgr.transform.parent;
				mCamMgr.transform.parent = mStartCam.transform;

				mCamMgr.transform.localPosition = Vector3.zero;
				mCamMgr.transform.localRotation = Quaternion.identity;
				mCamMgr.transform.localScale = Vector3.one;

				RaceMode.RaceWorld.EnableThirdPersonCamera( false );
				mStartCam.animation.Play();
			}
		}

		PlayerRacer = RaceMode.RaceWorld.GetSkier();

		// The HUD is pushed as a dialog in its pre-start state; StartRace later switches it to
		// STARTING.
		PushDialogState< Hud >().ChangeState( Hud.HudState.BEFORE_STARTING );

		if ( RaceMode.SoundScriptBeep != null )
		{
			RaceMode.SoundScriptBeep.StartPlayback();
		}

		GameObject fpsObject = GameObject.Find( "GUIFps" );
		if ( fpsObject != null )
		{
			mHUDFPS = fpsObject.GetComponent<HUDFPS>();
		}

		// Cleared last so MarkFinished can run once for this entry.
		IsFinishHandled = false;
	}

	public override void HandleMessage( object message, ref bool block )
	{
		base.HandleMessage( message, ref block );

		if ( message is EscapeKeyBinding )
		{
			block = !RaceMode.IsPaused;  // the key that pauses is taken here: the screen that it opens does not also hear it as its back
			TryPause();
		}
	}
	
	public override void OnExit()
	{
		base.OnExit();
		
		// Stats go first, while PlayerRacer and RaceMode are still set, because SubmitRaceStats
		// returns early without them.
		SubmitRaceStats();

		State.EndTimedEvent( RaceMode.IsReplay ? eventNameREPLAY : eventNameRACE );
		if ( !RaceMode.IsReplay )
		{
			Dictionary< string, string > parameters = UserConfig.GetTrackingParameters();
			
			// country
			XmlGameUserConfig userConfig = ( XmlGameUserConfig ) GetProperty < UserConfigManager >().Config;
			string country = GetProperty<StateCheckCountry>().Country;
			parameters.Add("country", country);
			parameters.Add("racetimetotal", "" + userConfig.TotalRaceTime);
			parameters.Add("racetimesession", "" + GetProperty<Game>().SessionRaceTime );
			
			// The reason is unset unless Disqualify or a final HandleFinish ran, so leaving for a
			// round summary also reports cancelled.
			if(string.IsNullOrEmpty(this.reason)){
				parameters.Add("reason", "cancelled");			
			}else{
				parameters.Add("reason", this.reason);	
			}
			
			if (( ( ControlNode ) GetProperty<EconomyManager> () ).IsActive()) {
				parameters.Add("skilevel", "-1"); //not available since game aborted
			}
			
			State.PostEvent( eventNameRACEFINISHED, parameters );
		}

		// The tilt camera is disabled on exit if the world and its camera still exist.
		if ( RaceMode.RaceWorld != null && RaceMode.RaceWorld.ThirdPersonCamera != null )
		{	
			MobileTiltCam mobileCam = RaceMode.RaceWorld.ThirdPersonCamera.GetComponentInChildren<MobileTiltCam>();
			if ( mobileCam != null)
			{
				mobileCam.Enabled = false;	
			}
		
			
		}
		RaceRules = null;
		IsSingleGhostReplay = false;
		FinishCountdown = 0.0f;
		this.reason = null;
		
		PlayerRacer = null;
		if ( RaceMode.SoundScriptBeep != null )
		{
			RaceMode.SoundScriptBeep.StopPlayback();
		}
		// Must run before RaceMode is cleared, since ResetStartCam uses RaceMode.RaceWorld.
		ResetStartCam();	
		GetProperty<Hud>().UpdateInputView();
		RaceMode = null;
	}

	public override void UpdateOrdered()
	{
		base.UpdateOrdered();
		
		if (( RaceMode == null ) || ( RaceMode.RaceWorld == null ))
		{
			// might occur in extreme cases when you pause the game while the game is loading already
			return;
		}
		
		// Latches the first time CheckMouse reports false after entering; IsRaceActive needs both
		// this latch and a true CheckMouse.
		if ( !mCursorLockAllowed && !ConnectionState2.CheckMouse() )
		{
			mCursorLockAllowed = true;
		}
		
		// Paused frames add no time to the finish countdown.
		float deltaTime = RaceMode.IsPaused ? 0.0f : Time.deltaTime;
		
		// While the world does not report Starting, the start camera is released when its
		// animation ends. The race then starts unless paused, or unless IsRaceActive is false
		// outside a replay, so replays start without input.
		if ( !RaceMode.RaceWorld.Starting() )
		{
			if ( mStartCam != null )
			{
				if ( mStartCam.animation.isPlaying == false )
				{
					ResetStartCam();
				}
			}
			
			if ( RaceMode.IsPaused || ( IsRaceActive() == false ) && RaceMode.IsReplay == false )
			{
				return;
			}
			
			ResetStartCam();
			StartRace();
		}
		
		ProcessRaceEvents();
		
		// Guards the steps below against a RaceMode that OnExit has cleared.
		if ( RaceMode == null )
			return;
		
		// This is not gated on IsPaused once the race has started, so the deadline keeps counting
		// during a pause.
		ProcessTimeLimit();
		
		if ( PlayerRacer != null )
		{
			SkierBase.SkierStatus uiCurrentStatus = ((SkierBase)PlayerRacer).GetStatus();
			bool statusChanged = uiLastStatus != uiCurrentStatus;
			
			// Camera changes happen only on the frame the status changes.
			switch ( uiCurrentStatus )
			{
			case SkierBase.SkierStatus.STARTING:
				
				if ( statusChanged && !RaceMode.IsReplay )
				{
					// The extreme minimode forces first person and suspends the HUD; other modes
					// follow the user's FirstPerson setting.
					if ( RaceMode.CurrentGameMode == GameMode.MINIMODE_EXTREME )
					{
						RaceMode.RaceWorld.DelegateSetCamera( CameraRig.CameraType.CAM_FIRST_PERSON );
						RaceHud.OnHudSuspend();
						RaceHud.ForceInputViewUpdate = true;
						
					}
					else
					{
						RaceMode.RaceWorld.DelegateSetCamera( UserConfig.FirstPerson ? CameraRig.CameraType.CAM_FIRST_PERSON : CameraRig.CameraType.CAM_THIRD_PERSON );
					}
				}
				break;
				
			case SkierBase.SkierStatus.FINISHED:
			case SkierBase.SkierStatus.FINISHANIMATION:
			case SkierBase.SkierStatus.FINISHEDCRASH:
				// With rivals, every finish status switches to the replay camera (third person if
				// there is no replay) and waits out FinishCountdown. Without rivals, a plain
				// FINISHED is handled at once, and only statuses at or after FINISHANIMATION in
				// the enum take the delayed path.
				if ( HasRivals || ( int )uiCurrentStatus >= (int)SkierBase.SkierStatus.FINISHANIMATION )
				{
					if ( statusChanged )
					{
						bool hasReplay = RaceMode.RaceWorld.DelegateSetCamera( CameraRig.CameraType.CAM_REPLAY );
						if (!hasReplay) {
							RaceMode.RaceWorld.DelegateSetCamera( CameraRig.CameraType.CAM_THIRD_PERSON );
						}
						RaceMode.SetTimeScale( 1.0f );
					}

					FinishCountdown -= deltaTime;
					
					// IsFinishHandled keeps HandleFinish to one call per entry.
					if ( FinishCountdown <= 0.0f && !IsFinishHandled )
					{
						MarkFinished();
					}

				}
				else
				{
					if ( !IsFinishHandled )
					{
						MarkFinished();
					}
				}
				
				break;
			}
			
			uiLastStatus = uiCurrentStatus;
		}
		
		// With the FPS diagnostics flag on, the player's track position is added to the FPS
		// display.
		if ( Global.IsRuntimeFlagEnabled( FeatureFlags.DIAG_FPS ) )
		{
			if ( mHUDFPS != null && RaceMode != null && RaceMode.RaceWorld != null )
			{
				float distRemaining = RaceMode.RaceWorld.GetSkier().GetTrackPosition();
                mHUDFPS.SetExtraInfo(string.Format("Dist: {0}\n", distRemaining));
			}
		}
	}

	protected virtual void SubmitRaceStats()
	{
		// Nothing is recorded for replays, before the start, or without a player and world.
		if (PlayerRacer == null || RaceMode == null || RaceMode.RaceWorld == null ||
		    ((SkierBase)PlayerRacer).GetStatus() == SkierBase.SkierStatus.BEFORE_START || RaceMode.IsReplay)
		{
			return;
		}

		RaceGameData ghostData = RaceMode.RaceWorld.GetCurrentSkier().Session;

		int trackId = RaceMode.CurrentTrackId;
		int tournamentId = RaceMode.CurrentTournamentId;

		// Private tournaments are recorded under tournament -1.
		if (RaceMode.IsPrivateTournament)
		{
			tournamentId = -1;
		}

		int weather = ( int ) RaceMode.CurrentWeather;
		RaceType raceType = RaceMode.CurrentRaceType;
		GameMode gameMode = RaceMode.CurrentGameMode;

		float distance = RaceMode.RaceWorld.GetPlayerPhysics().GetDistance();

		// A zero overall time falls back to distance times 1000, so a distance of 1.5 gives 1500.
		int raceTime = ghostData.OverallTime > 0 ? ghostData.OverallTime : (int)(distance * 1000f);
		int trackDistance = ghostData.TotalDistance();
		// crashes is recorded as 1 and trick as 0 for every race; flags is 1 only when AllFinished
		// reports true.
		int crashes = 1;
		int flags = ghostData.AllFinished() ? 1 : 0;

		int trick = 0;
		int duration = ghostData.TotalDuration();
		int topSpeed = ghostData.MaxTopSpeed();
		int jumpDistance = ghostData.MaxJumpDistance();

		State.GetProperty <  AdManagerIga >().GetIgaData().GetCurrentProfile().AddPlayerStats( trackId, tournamentId, weather, gameMode, raceType, raceTime, trackDistance, crashes, flags, trick, topSpeed, jumpDistance, duration );
		
		XmlGameUserConfig configData = ( XmlGameUserConfig ) GetProperty < UserConfigManager >().Config;
		// The same raceTime is added to the lifetime and session totals, which the tracking events
		// report, and the config is saved.
		configData.TotalRaceTime += raceTime;
		
		GetProperty< Game >().SessionRaceTime += raceTime;
		
		GetProperty<UserConfigManager>().Save();
	}

	protected virtual void ChangeSpeed(bool increaseIndex)
	{
		// Steps one place, then clamps to the list. At index 3 of four, an increase stays at 3 and
		// shows 4x; at index 0, a decrease stays at 0.5x.
		SpeedIndex = SpeedIndex + (increaseIndex ? 1 : -1);
		SpeedIndex = SpeedIndex < 0 ? 0 : SpeedIndex;
		SpeedIndex = SpeedIndex >= SpeedSteps.Count ? SpeedSteps.Count - 1 : SpeedIndex;
		
		// Tell HUD about change
		GetProperty< Hud >().OnStatusText(SpeedSteps[SpeedIndex] + "x");
		
		// Apply change
		RaceMode.SetTimeScale( SpeedSteps[SpeedIndex] );
	}

	protected virtual bool ShouldShowFinished()
	{
		return true;
	}
	
	public virtual void SetRaceRules( GameMode gameMode, RaceType raceType, bool parallelMode )
	{
		RaceRules = RaceRules.Create( gameMode, raceType, parallelMode, true );
	}
	
	protected virtual float GetTimeScale()
	{
		return 1.0f;
	}

	protected virtual List< string > GetGuiOverlays()
	{
		return new List< string >();
	}
	
	/// <summary>
	/// Records the tracking reason; an unknown reason keeps the previous one. Only when the parent
	/// is a State does it lock the player's data and switch to the disqualified screen with the
	/// reason.
	/// </summary>
	public void Disqualify( StateGameRaceDisqualified.DisqualifiedReason reason )
	{
		switch( reason )
		{
		case StateGameRaceDisqualified.DisqualifiedReason.REASON_CRASH:
			this.reason = "crashed";
			break;
		case StateGameRaceDisqualified.DisqualifiedReason.REASON_TIMEOUT:
			this.reason = "timeout";
			break;
		case StateGameRaceDisqualified.DisqualifiedReason.REASON_FLAGMISSED:
			this.reason = "flagmissed";
			break;
			default:
			Global.Placeholder();
			break;
		}
		
		State parent = Parent as State;
		
		if ( parent != null )
		{
			if ( RaceMode.RaceWorld.GetSkier() != null ) ((SkierBase)RaceMode.RaceWorld.GetSkier()).GetData().Lock();
			GetProperty < StateGameRaceDisqualified >().Reason = reason;
			SetDesiredState < StateGameRaceDisqualified >();
		}
	}

	protected virtual void HandleFinish()
	{
		// With the Raceresults flag on, any run counts as valid.
		bool valid = ((SkierBase)PlayerRacer).GetData().IsCompleted();
		
		if ( Global.IsRuntimeFlagEnabled( FeatureFlags.Raceresults ) )
		{
			valid = true;
		}

		// With two rounds, index 0 is below 1, so a valid run opens the round summary and the race
		// goes on. An invalid run falls through to the checks below.
		if ( ( PlayerRacer.Session.currentRoundIndex < ( RaceMode.RaceWorld.GetRoundCount() - 1 ) ) && valid )
		{
			SetDesiredState< StateGameRaceRoundFinished >();
			return;
		}
		
		reason = "finished";
		
		// The first skier not awaiting a rank update supplies the race data for the finished
		// screen; it is null when every skier awaits one.
		RaceGameData gd = null;
		for ( int i = 0; i < RaceMode.RaceInfo.SkierCount(); ++i )
		{
			RaceInfo.SkierRank result = RaceMode.RaceInfo.GetSkier( i );
			
			if ( result.updateRank ) {
				continue;
			}
			
			gd = result.race;
			break;
		}

		GetProperty < StateGameRaceFinished >().GhostDataTraining = gd;
		
		// Only live, non-training races are submitted, and these must pass the flag check or are
		// disqualified for a missed flag.
		bool saveResult = !RaceMode.IsTraining && !RaceMode.IsReplay;
		if ( saveResult && !valid )
		{
			Global.LogCategoryError( LogCat.PHYSICS, "flag check failed. flags: " + ((SkierBase)PlayerRacer).GetData().FlagIndexes.Count + " passed: " + ((SkierBase)PlayerRacer).GetData().CountFlagsPassed(), null );
			Disqualify( StateGameRaceDisqualified.DisqualifiedReason.REASON_FLAGMISSED );
			return;
		}

		// Training and replays skip submission and go to the duel or plain result screen;
		// ShouldShowFinished lets an override suppress the plain one.
		if (!saveResult) 
        {
			if(RaceMode.IsDuel) 
            {
                SetDesiredState<StateGameRaceFinishedDuel>();
            } 
            else if (ShouldShowFinished()) 
            {
                SetDesiredState< StateGameRaceFinished >();
            }
			
			return;
		}

        if (RaceMode.IsDuel)
	    {
	        SetDesiredState<StateGameRaceSendDuel>();
	    }
	    else
	    {
	        SetDesiredState<StateGameRaceSendGame>();
	    }
	}
	

	protected virtual void PauseRace()
	{
		// No pause once the player's status is FINISHED or later in the enum.
		if ( PlayerRacer != null && ((int)((SkierBase)PlayerRacer).GetStatus()) >= ( int )SkierBase.SkierStatus.FINISHED )
		{
			return;
		}
		
		LockCursor( false );
		
		// Pausing a duel replay jumps to the duel result instead of opening the pause dialog.
		if (RaceMode.IsDuel && RaceMode.IsReplay) {
			SetDesiredState<StateGameRaceDuelResult>();
		} else {
			PushDialogState< StateGameRacePaused >();
			
			if ( Global.CurrentMagicPlatform() != MagicPlatform.MOBILE )
			{
				UnityEngine.Screen.showCursor = true;
			}
		}
	}

	protected virtual void InitSpeedSteps()
	{
		// Time scale choices for ChangeSpeed; index 1 is normal speed.
		SpeedSteps = new List<float>(){0.5f,1.0f,2.0f,4.0f};
		
		// change to start speed
		SpeedIndex = 1;
	}

	protected void RestartRace()
	{
		SetDesiredState< StateGameRaceRestart >();
	}

	protected virtual void TryPause()
	{
		if (!RaceMode.IsPaused) {
			PauseRace();
		}
	}

	/// <summary>
	/// Pauses on application pause only while this state is active and the race is not already
	/// paused.
	/// </summary>
	public void OnApplicationPause()
	{
		if (!IsActive()) {
			return;
		}
		if ((RaceMode != null) && (!RaceMode.IsPaused))
		{
			PauseRace();
		}
	}

	protected void TriggerVibration()
	{
		if (UserConfig.Vibration)
		{
			AssetLoader.Vibrate();
		}
		
		// The crash is reported to RaceRules whether or not vibration is enabled.
		RaceRules.Crash();
	}
	
	protected void MarkFinished()
	{
		IsFinishHandled = true;
		HandleFinish();
	}
	
	protected void ApplyRaceEvent( CheckpointEvent raceEvent )
	{
		RaceRules.FlagMissed( raceEvent );
	}

	protected void ProcessRaceEvents()
	{
		// Drains the player's event queue oldest first. Each event is removed before it is
		// handled, so it is never handled twice, and the RaceMode check stops the loop once
		// RaceMode is cleared.
		SkierRun player = RaceMode.RaceWorld.GetSkier();

		while ( ((SkierBase)player).GetData().Events.Count > 0 && RaceMode != null )
		{
			RaceEventBase raceEvent = ((SkierBase)player).GetData().Events[0];
			
			((SkierBase)player).GetData().Events.RemoveAt( 0 );

			Global.LogCategoryMessage( LogCat.GAMEPLAY, "Event: " + raceEvent );
			
			// Every event reaches the achievement observer when it is active, then the first
			// branch whose type it matches.
			if ( GetProperty< AchievementObserver >().IsActive() )
				GetProperty< AchievementObserver >().OnGameEvent( raceEvent );
			
			if ( raceEvent is ScoreEvent )
			{
				GetProperty< Hud >().OnCheckpointReached( raceEvent as ScoreEvent );
			}
			else if ( raceEvent is CheckpointEvent )
			{
				ApplyRaceEvent( raceEvent as CheckpointEvent );
			}
			else if ( raceEvent is TimingEvent )
			{
				GetProperty< Hud >().OnPenaltyReceived( raceEvent as TimingEvent );
			}
			else if ( raceEvent is ResetEvent )
			{
				TriggerVibration();
			}
			else if ( raceEvent is ReplayEventInfo )
			{
				GetProperty< Hud >().OnFinishEvent( raceEvent as ReplayEventInfo );
			}
			else if ( raceEvent is StateEvent )
			{
				GetProperty< Hud >().OnTimeBonusReceived( raceEvent as StateEvent );
			}
		}
	}
	
	protected virtual bool IsRaceActive()
	{
		// Needs the latch from UpdateOrdered, a true CheckMouse and Escape not held.
		return mCursorLockAllowed && ConnectionState2.CheckMouse() && !Input.GetKey( KeyCode.Escape );
	}
	
	public virtual void StartRace()
	{
		if ( !RaceMode.IsReplay )
		{
			UserConfig.ShowControlHint = false;

			var mode = State.GetProperty<ModeGameRace>();
			// Private tournament restrictions update only when round 0 starts, not on later
			// rounds.
			if (mode.IsPrivateTournament && mode.RaceWorld.GetSkier().Session.currentRoundIndex == 0)
			{
				State.GetProperty<ProfileManager>().CurrentProfile.UpdatePtRestrictions(mode.CurrentTournamentId);
			}
		}
		GetProperty< Hud >().ChangeState( Hud.HudState.STARTING );
		RaceMode.RaceWorld.StartRace();
	}

	/// <summary>
	/// Undoes the reparenting from OnEnter and re-enables the third-person camera; clearing
	/// mStartCam makes later calls do nothing.
	/// </summary>
	protected void ResetStartCam()
	{
		if ( mStartCam != null )
		{
			mStartCam.animation.Stop();
			
			if ( mCamMgr.transform.parent != mCamParent )
			{
				mCamMgr.transform.parent = mCamParent;
				
				mCamMgr.transform.localPosition = Vector3.zero;
				mCamMgr.transform.localRotation = Quaternion.identity;
				mCamMgr.transform.localScale = Vector3.one;
			}
			RaceMode.RaceWorld.EnableThirdPersonCamera( true );
			mStartCam = null;
		}
	}
	
	private void ProcessTimeLimit()
	{
		if ( RaceMode.IsTraining || RaceMode.IsReplay )
		{
			return;		
		}
		
		// Negative time left ends the race, but only when the parent is a State: a duel becomes a
		// surrender, and other races become a timeout disqualification.
		float timeLeft = fTimeOnline - Global.RealtimeSeconds();
		
		if ( timeLeft < 0 )
		{
			State parent = Parent as State;
		
			if ( parent != null )
			{
				if (RaceMode.IsDuel) {
					SetDesiredState< StateGameRaceSurrenderDuel >();
				} else {
					GetProperty < StateGameRaceDisqualified >().Reason = StateGameRaceDisqualified.DisqualifiedReason.REASON_TIMEOUT;
					SetDesiredState< StateGameRaceDisqualified >();
				}
			}
		}
		else
		{
			State.GetProperty<Hud>().ShowOnlineTime(timeLeft);
		}
	}
}
