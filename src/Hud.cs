/*
 * Drives the in-race heads-up display as a state machine. ChangeState switches which widgets are
 * shown for each race phase. UpdateOrdered counts down the starting, focus, checkpoint and message
 * timers each frame, returns to RACING when one runs out, and then refreshes the time, speed and
 * distance text. Comparison values come from a ghost record picked by FindComparisonRacer: the
 * other skier in a two-skier race, the fastest skier once anyone has finished, or the skier
 * nearest on track. Subclasses supply the widgets and the text setters, which are empty hooks
 * here. On parallel tracks the second run (race tick 1) adds the first round's final time.
 */
using Achievements2;
using App.Core;
using AppConfig;
using Magic.Game.Common.Profile;
using Magic.Game.Common.User;
using RaceControls;
using Skiing;
using UnityEngine;

/// <summary>
/// Times passed between methods are integer milliseconds. Timers are float seconds and are
/// decremented by frameDelta.
/// </summary>
public abstract class Hud : State {
	[ObfuscatorSkipType]
	public enum HudState {
		UNINITIALIZED = 0,
		BEFORE_STARTING = 1,
		STARTING = 2,
		RACING = 3,
		PRE_CHECKPOINT = 4,
		CHECKPOINT = 5,
		FOCUS = 6,
		FINISHED = 7
	}

	/// <summary>
	/// A toggleable HUD widget. Subclasses provide the concrete show/hide behaviour.
	/// </summary>
	public abstract class HudComponent {
		public abstract bool IsActive ();

		public abstract void SetActive (bool p);
	}

	/// <summary>
	/// Durations in seconds. The timers below are started with literal 3f values equal to the
	/// 3-second constants.
	/// </summary>
	protected const float FocusDuration = 3f;
	protected const float CheckpointDuration = 3f;
	protected const float PenaltyDuration = 2.5f;
	protected const float StartDuration = 3f;
	protected const float MessageDuration = 3f;

	/// <summary>
	/// Lets inputViewPanel keep updating while hudActive is false. ResetState clears it.
	/// </summary>
	public bool ForceInputViewUpdate;
	public Hud.HudState CurrentState;
	/// <summary>
	/// RaceInfo index of the skier with the shortest current-round final time, or -1.
	/// FindFastestGhosts sets it and secondNearestIndex.
	/// </summary>
	protected int nearestGhostIndex = -1;
	/// <summary>
	/// -1 turns off UpdateDistance. A passed penalty event sets it to a non-negative value, which
	/// turns distance updates on.
	/// </summary>
	protected int displayedDistance = -1;
	protected int secondNearestIndex = -1;
	public Hud.HudComponent HudGhost;
	public Hud.HudComponent HudOnlineTime;
	public Hud.HudComponent HudPlayer;
	public Hud.HudComponent HudSpeed;
	public Hud.HudComponent HudAdSpeed;
	public Hud.HudComponent HudMessage;
	private float messageTimer;
	/// <summary>
	/// True while no message is shown. UpdateCountdown only posts when this is true, and a time
	/// bonus sets it false so the bonus text is not overwritten.
	/// </summary>
	private bool messageHidden;
	/// <summary>
	/// Lap index of the ghost split that ShowCheckpointDelta compares against.
	/// </summary>
	private int preCheckpointIndex;
	/// <summary>
	/// Sticky flag: once any skier has finished it stays true until ResetState.
	/// </summary>
	private bool anySkierFinished;
	protected float checkpointTimer;
	/// <summary>
	/// Must be assigned before ChangeState to CHECKPOINT or PRE_CHECKPOINT, because both cases read
	/// it.
	/// </summary>
	private ScoreEvent lastCheckpoint;
	/// <summary>
	/// Zero while paused, which freezes every countdown.
	/// </summary>
	protected float frameDelta;
	protected float focusTimer;
	protected SkierRun currentRacer;
	protected string playerNickname;
	protected RaceGameData ghostRecord;
	protected GetRankingCommand.RankingEntry ghostStanding;
	protected string ghostNickname;
	protected GuiFadeController inputViewPanel;
	/// <summary>
	/// Set by ChangeState and cleared by HideAllHudObjects. It gates UpdateOrdered and the
	/// checkpoint and penalty handlers.
	/// </summary>
	protected bool hudActive;
	protected float penaltyTimer;
	protected ModeGameRace gameMode;
	private GameObject hudObject;
	private GameObject adsObject;
	protected float startingTimer;
	/// <summary>
	/// Receives the player's comparison value in RefreshRaceTimes. BeforeStartingTimePlayer exposes
	/// it.
	/// </summary>
	protected int startingTimeOffset;
	
	public RaceGameData GhostData { 
		get {
			return ghostRecord;
		} 
	}
	public GuiFadeController InputView {
		get {
			return inputViewPanel;
		}
	}
	
	public int BeforeStartingTimePlayer {
		get {
			return startingTimeOffset;
		}
	}
	
	protected Hud ()
	{
	}

	/// <summary>
	/// Called by Initialize after gameMode is fetched and inputViewPanel is cleared.
	/// Implementations must create the HudComponent widgets.
	/// </summary>
	public abstract void SetupHud ();
	
	public override void OnExit ()
	{
		HideAllHudObjects ();
		base.OnExit ();
	}
	
	/// <summary>
	/// ResetState runs first so FindComparisonRacer sees UNINITIALIZED and no finished skier. With
	/// more than two skiers it therefore takes the nearest-on-track branch. FindFastestGhosts then
	/// fills the fastest indices for later lookups.
	/// </summary>
	public override void Enter ()
	{
		base.Enter ();
		this.ResetState();
		// The input view is only processed in live races, not replays.
		if (!this.gameMode.IsReplay) {
			this.UpdateInputView();
		}
		currentRacer = this.gameMode.RaceWorld.GetPlayerSkier ();
		this.FindComparisonRacer(out this.ghostRecord, out this.ghostStanding);
		this.UpdateNicknames();
		this.FindFastestGhosts();
	}

	/// <summary>
	/// A Placeholder message shows or hides the HUD roots according to the dialog setting
	/// GsGuiHide.
	/// </summary>
	public override void HandleMessage (object p, ref bool q)
	{
		base.HandleMessage (p, ref q);
		if (p is Placeholder) {
			Global.LogCategoryInfo (LogCat.HUD, "received " + p, null);
			if (Global.DialogSettings ().GsGuiHide)
                this.HideHud ();
            else
                this.ShowHud ();
		}
	}

	/// <summary>
	/// A negative argument means use the default. p defaults to the player's time and q to the
	/// ghost's time (0 without a ghost), with totals for the second parallel run. When
	/// GetResultKind is 0, a smaller or equal player value counts as ahead: p=61000, q=62000 gives
	/// true. Otherwise a larger or equal value counts as ahead. Ties count as ahead in both cases.
	/// </summary>
	protected bool IsAhead (int p = -1, int q = -1)
	{
		if (p < 0) {
			p = this.currentRacer.Session.CurrentRound ().finalTime;
			if (this.IsSecondParallelPlayer ())
                p = currentRacer.Session.TotalFinalTime ();
        }
		
		if (q < 0) {
			q = 0;
			if (ghostRecord != null) {
				q = ghostRecord.CurrentRound ().finalTime;
				if (this.IsSecondParallelPlayer ())
                    q = ghostRecord.TotalFinalTime ();
            }
        }
		
		if (((SkierBase)this.currentRacer).GetData ().GetResultKind () == 0)
			return q >= p;
		return p >= q;
	}
	
	public override void UpdateOrdered()
	{
		base.UpdateOrdered ();
		// The input view updates before the hudActive check, so ForceInputViewUpdate can keep it
		// running while the HUD is hidden.
		if (inputViewPanel != null) {
			if (hudActive || ForceInputViewUpdate) {
				inputViewPanel.Update ();
			}
		}
		if (!hudActive || this.gameMode.RaceWorld == null) {
			return;
		}
		frameDelta = ((!this.gameMode.IsPaused) ? Time.deltaTime : 0f);
		// Each countdown returns to RACING when it crosses zero. Any state change other than FOCUS
		// also zeroes focusTimer.
		if (startingTimer > 0f) {
			startingTimer -= this.frameDelta;
			if (startingTimer <= 0f)
                this.ChangeState (Hud.HudState.RACING);
        }
		if (this.focusTimer > 0f) {
			this.focusTimer -= this.frameDelta;
			if (this.focusTimer <= 0f)
                this.ChangeState (Hud.HudState.RACING);
        }
		if (this.checkpointTimer > 0f) {
			this.checkpointTimer -= this.frameDelta;
			if (this.checkpointTimer <= 0f)
                this.ChangeState (Hud.HudState.RACING);
        }
		if (this.messageTimer > 0f) {
			this.messageTimer -= this.frameDelta;
			// The message widget is hidden once the timer drops below zero, which re-enables the
			// time-attack countdown.
			if (this.messageTimer < 0f) {
				this.HudMessage.SetActive (false);
                messageHidden = true;
            }
		}
		this.UpdateFinishedFlag ();
		this.UpdateRaceTime ();
		this.UpdatePreCheckpoint ();
        this.UpdateSpeed();
        this.UpdateDistance();
		// The countdown message only runs in the time-attack minimode.
		if (this.gameMode != null && this.gameMode.CurrentGameMode == GameMode.MINIMODE_TIMEATTACK)
			this.UpdateCountdown ();
	}
	
	/// <summary>
	/// ORs in the status of every skier, so a single finisher keeps the flag set.
	/// </summary>
	protected void UpdateFinishedFlag ()
	{
        foreach (SkierRun skier in this.gameMode.RaceWorld.GetSkiers ())
        {
            anySkierFinished |= ((SkierBase)skier).GetStatus () == SkierBase.SkierStatus.FINISHED;
        }
	}
	
	public virtual void OnRaceEvent (PedalInput p)
	{
	}

	public virtual void ReleaseHud ()
	{
		currentRacer = null;
		ghostRecord = null;
		Global.LogCategoryMessage (LogCat.HUD, "Destroying Hud");
		HudSpeed = null;
		HudPlayer = null;
		HudGhost = null;
		HudOnlineTime = null;
		HudMessage = null;
	}
	
	/// <summary>
	/// Parallel tracks use their own path. Otherwise the player's value is stored in
	/// startingTimeOffset and shown as the elapsed text, and the ghost's value is shown only when a
	/// ghost exists.
	/// </summary>
	public virtual void RefreshRaceTimes ()
	{
		if (this.gameMode.CurrentTrackTypeIsParallel) {
			this.RefreshParallelTimes ();
			return;
		}
		
		int p;
		this.GetComparisonTimes (out this.startingTimeOffset, out p);
		this.ShowCheckpointTime (this.startingTimeOffset);
		if (ghostRecord != null)
			this.ShowRaceTime (p);
	}
	
	/// <summary>
	/// Training compares current-round final times. If the ghost has a positive time and the same
	/// nickname as the player, the player's value is replaced by the ghost's. Replays give only p
	/// and leave q at 0. Other modes use ranking Points, which are 0 when the ranking or the ghost
	/// is missing.
	/// </summary>
	protected void GetComparisonTimes (out int p, out int q)
	{
		q = 0;
		if (this.gameMode.IsTraining) {
			p = this.currentRacer.Session.CurrentRound ().finalTime;
			if (ghostRecord != null) {
				q = ghostRecord.CurrentRound ().finalTime;
			}
			if (q > 0 && ghostRecord != null && ghostRecord.Info.Nickname.Equals (this.currentRacer.Session.Info.Nickname)) {
				p = q;
			}
		} else if (this.gameMode.IsReplay) {
			p = this.currentRacer.Session.CurrentRound ().finalTime;
		} else {
			GetRankingCommand.RankingEntry ranking = this.gameMode.RaceInfo.GetRankForSkier (this.gameMode.RaceWorld.GetCurrentSkierIndex ());
			p = ((ranking == null) ? 0 : ranking.Points);
			q = ((ghostRecord == null) ? 0 : ghostStanding.Points);
		}
	}
	
	/// <summary>
	/// On the first run (tick 0) the elapsed text is zeroed and the ghost's first-round time is
	/// shown. Later runs enter the checkpoint view with the player's total against the ghost's
	/// first-round time.
	/// </summary>
	protected virtual void RefreshParallelTimes ()
	{
		int p = 0;
		if (ghostRecord != null) {
			p = ghostRecord.rounds [0].finalTime;
		}
		if (this.gameMode.GetRaceTick () == 0) {
			this.ShowCheckpointTime (0);
			this.ShowRaceTime (p);
		} else {
			int num = currentRacer.Session.TotalFinalTime ();
			// Without a ghost p equals the player's total, but EnterCheckpoint writes no delta in
			// that case.
			p = num;
			if (ghostRecord != null) {
				p = ghostRecord.rounds [0].finalTime;
			}
			this.EnterCheckpoint (num, p);
		}
	}
	
	/// <summary>
	/// Delta is player minus ghost: 61500 - 60000 = +1500. A ghost time of 0 yields a delta of 0
	/// rather than the full player time.
	/// </summary>
	protected virtual void ShowGhostDelta ()
	{
		this.ShowCheckpointTime (this.currentRacer.Session.CurrentRound ().finalTime);
		if (ghostRecord != null) {
			int p = ghostRecord.CurrentRound ().finalTime;
			int num = (p != 0) ? (this.currentRacer.Session.CurrentRound ().finalTime - p) : 0;
			string s = ModeGameRace.FormatSignedTime (num);
			this.SetDeltaText (s);
		}
	}
	
	/// <summary>
	/// Later runs compare totals and have no zero guard.
	/// </summary>
	protected virtual void ShowParallelDelta ()
	{
		if (this.gameMode.GetRaceTick () == 0) {
			this.ShowGhostDelta ();
		} else {
			this.ShowCheckpointTime (this.currentRacer.Session.TotalFinalTime ());
			if (ghostRecord != null) {
				int p = ghostRecord.TotalFinalTime ();
				int num = this.currentRacer.Session.TotalFinalTime () - p;
				string s = ModeGameRace.FormatSignedTime (num);
				this.SetDeltaText (s);
			}
		}
	}
	
	/// <summary>
	/// A split index beyond the ghost's list leaves p at 0. FormatEmptyTime then shows dashes in
	/// PRE_CHECKPOINT. The second parallel run adds the ghost's first-round time to the split.
	/// </summary>
	protected virtual void ShowCheckpointDelta ()
	{
		if (ghostRecord != null) {
			int p = 0;
			if (this.preCheckpointIndex < ghostRecord.CurrentRound ().checkPointTimes.Count) {
				p = ghostRecord.CurrentRound ().checkPointTimes [this.preCheckpointIndex];
				if (this.IsSecondParallelPlayer ())
                    p += ghostRecord.rounds [0].finalTime;
            }
			this.ShowRaceTime (p);
		}
	}
	
	protected virtual void ShowGhostTime ()
	{
		if (ghostRecord != null) {
			this.ShowRaceTime (ghostRecord.CurrentRound ().finalTime);
		}
	}
	
	/// <summary>
	/// From the second run on, the ghost's total is shown instead of its current-round time.
	/// </summary>
	protected virtual void ShowStartingTime ()
	{
		if (ghostRecord != null) {
			int p = (this.gameMode.GetRaceTick () != 0) ? ghostRecord.TotalFinalTime () : ghostRecord.CurrentRound ().finalTime;
			this.ShowRaceTime (p);
		}
	}
	
	/// <summary>
	/// racerID is compared with skierId to skip the player. With one or no skiers, p stays null and
	/// q an empty entry. With two skiers, the other one is chosen. After a finish, the fastest is
	/// chosen, or the second fastest when the fastest is the player; indices are computed lazily if
	/// still -1. Before or during the start, the fastest index is used. Otherwise the nearest skier
	/// on track is used, and -1 leaves the ghost null.
	/// </summary>
	protected void FindComparisonRacer (out RaceGameData p, out GetRankingCommand.RankingEntry q)
	{
		p = null;
		q = new GetRankingCommand.RankingEntry ();
		int racerID = this.gameMode.RaceWorld.GetCurrentSkierIndex ();
		if (this.gameMode.RaceInfo.SkierCount () <= 1) {
			return;
		}
		if (this.gameMode.RaceInfo.SkierCount () == 2) {
			RaceInfo.SkierRank rank = this.gameMode.RaceInfo.GetSkier (1);
			if (rank.skierId == racerID) {
				rank = this.gameMode.RaceInfo.GetSkier (0);
			}
			p = rank.race;
			q = rank.result.Entry;
		} else if (this.anySkierFinished) {
			if (this.nearestGhostIndex == -1)
                this.FindFastestGhosts();
            RaceInfo.SkierRank nearest = this.gameMode.RaceInfo.GetSkier (this.nearestGhostIndex);
			if (nearest.skierId == racerID)
                nearest = this.gameMode.RaceInfo.GetSkier (secondNearestIndex);
            p = nearest.race;
			q = nearest.result.Entry;
		} else if (this.CurrentState == Hud.HudState.BEFORE_STARTING || this.CurrentState == Hud.HudState.STARTING) {
			RaceInfo.SkierRank leading = this.gameMode.RaceInfo.GetSkier (this.nearestGhostIndex);
			p = leading.race;
			q = leading.result.Entry;
		} else {
            int index = FindNearestRacerIndex();
			if (index >= 0) {
				RaceInfo.SkierRank closest = this.gameMode.RaceInfo.GetSkier (index);
				p = closest.race;
				q = closest.result.Entry;
			}
        }
	}
	
	public virtual void OnHudSuspend ()
	{
		HideAllHudObjects ();
	}
	
	/// <summary>
	/// A stopped skier forces FINISHED. The recursive call passes the guard because its target is
	/// FINISHED. hudActive is switched back on here, and the ghost widget is hidden so each Enter
	/// method can decide whether to show it.
	/// </summary>
	public virtual void ChangeState (Hud.HudState p)
	{
		if (((SkierBase)this.currentRacer).IsStopped() && p != Hud.HudState.FINISHED) {
			this.ChangeState (Hud.HudState.FINISHED);
			return;
		}
		Global.LogCategoryMessage (LogCat.HUD, "Changing to state: " + p);
		this.CurrentState = p;
		this.hudActive = true;
		if (this.ghostRecord != null) {
			this.HudGhost.SetActive (false);
		}
		if (CurrentState != Hud.HudState.FOCUS) {
			focusTimer = 0f;
		}
		switch (this.CurrentState) {
		case Hud.HudState.BEFORE_STARTING:
			this.EnterBeforeStarting ();
			break;
		case Hud.HudState.STARTING:
			this.EnterStarting ();
			break;
		case Hud.HudState.RACING:
			this.EnterRacing ();
			break;
		case Hud.HudState.CHECKPOINT:
			// The event's Rank is used as the player's time, and its Lap indexes the ghost's
			// split. The split stays 0 when out of range, which makes EnterCheckpoint show a zero
			// delta. The second parallel run adds each side's first-round final time.
			int q = 0;
			int r = this.lastCheckpoint.Rank;
			if (this.ghostRecord != null && this.lastCheckpoint.Lap < ghostRecord.CurrentRound ().checkPointTimes.Count) {
				q = ghostRecord.CurrentRound ().checkPointTimes [this.lastCheckpoint.Lap];
			}
			if (this.IsSecondParallelPlayer ()) {
				r += this.currentRacer.Session.rounds [0].finalTime;
				if (this.ghostRecord != null) {
					q += ghostRecord.rounds [0].finalTime;
				}
			}
			this.EnterCheckpoint (r, q);
			break;
		case Hud.HudState.PRE_CHECKPOINT:
			this.EnterPreCheckpoint (this.lastCheckpoint.Lap);
			break;
		case Hud.HudState.FOCUS:
			this.EnterFocus ();
			break;
		case Hud.HudState.FINISHED:
			this.EnterFinished ();
			break;
		}
	}
	
	/// <summary>
	/// Deactivates both root objects. ShowHud reactivates only the Hud root.
	/// </summary>
	public void HideHud ()
	{
		Global.LogCategoryInfo (LogCat.HUD, "Hiding Hud", null);
		GameObject hud = this.GetHudObject ();
		if (hud != null) {
			hud.SetActive (false);
		}
		GameObject hudAds = this.GetAdsObject ();
		if (hudAds != null) {
			hudAds.SetActive (false);
		}
	}
	
	/// <summary>
	/// Deactivates the children but leaves the roots active. Clearing hudActive stops per-frame
	/// updates until the next ChangeState.
	/// </summary>
	public virtual void HideAllHudObjects ()
	{
		Global.LogCategoryInfo (LogCat.HUD, "Hiding All Hud Objects", null);
		GameObject hud = this.GetHudObject ();
		if (hud != null) {
			for (int i = 0; i < hud.transform.childCount; i++) {
				hud.transform.GetChild (i).gameObject.SetActive (false);
			}
		}
		GameObject hudAds = this.GetAdsObject ();
		if (hudAds != null) {
			for (int i = 0; i < hudAds.transform.childCount; i++) {
				hudAds.transform.GetChild (i).gameObject.SetActive (false);
			}
		}
		hudActive = false;
	}
	
	public void UpdateInputView ()
	{
		if (inputViewPanel != null)
			inputViewPanel.ProcessFrame ();
	}
	
	public override void Initialize ()
	{
        Global.LogCategoryMessage(LogCat.HUD, "Init Hud");
		gameMode = State.Get<ModeGameRace> ();
		inputViewPanel = null;
		SetupHud ();
	}
	
	/// <summary>
	/// Race tick 1 on a parallel track is the second run.
	/// </summary>
	protected bool IsSecondParallelPlayer ()
	{
		return gameMode.CurrentTrackTypeIsParallel && gameMode.GetRaceTick() == 1;
	}
	
	public virtual void OnFinishEvent (ReplayEventInfo p)
	{
	}
	
	/// <summary>
	/// Ignored while the HUD is inactive. A valid event enters PRE_CHECKPOINT with no timer, so it
	/// stays until another state change. Otherwise CHECKPOINT lasts 3 s, and the timer is set after
	/// ChangeState.
	/// </summary>
	public void OnCheckpointReached (ScoreEvent p)
	{
		if (!this.hudActive) {
			return;
		}
		this.lastCheckpoint = p;
		if (p.IsValid) {
			this.ChangeState (Hud.HudState.PRE_CHECKPOINT);
		} else {
			this.ChangeState (Hud.HudState.CHECKPOINT);
			this.checkpointTimer = 3f;
		}
	}
	
	/// <summary>
	/// Rebuilds the HUD after resuming. p is the last passed time index and k the last marker
	/// index. A running start countdown restarts STARTING, which resets it to 3 s. If k is one
	/// ahead of p, the player is heading into a checkpoint. If k equals p, the remaining checkpoint
	/// display is computed: at clock 45.2 s with a 43000 ms split, the gap is 2.2 s, so CHECKPOINT
	/// runs 0.8 s. Otherwise FOCUS is shown.
	/// </summary>
	public void ResumeFromCheckpoint ()
	{
		currentRacer = gameMode.RaceWorld.GetPlayerSkier ();
		FindComparisonRacer (out this.ghostRecord, out this.ghostStanding);
		UpdateNicknames ();

		int p = ((SkierBase)currentRacer).GetData ().NextTimeIndex () - 1;
		int k = ((SkierBase)currentRacer).GetData ().NextMarkerIndex2 () - 1;

		if (startingTimer > 0f) {
			ChangeState (HudState.STARTING);
		} else if (k >= 0 && k == p + 1)
		{
			lastCheckpoint = new ScoreEvent (k, 0, true);
			ChangeState (HudState.PRE_CHECKPOINT);
		} else if (k >= 0 && k == p) {
			float num = Mathf.Max (gameMode.RaceWorld.GetClock ().GetElapsedTime (), 0f);
			float num2 = currentRacer.Session.CurrentRound ().checkPointTimes[p] * 0.001f;

			if (num - num2 < 3f) {
				lastCheckpoint = new ScoreEvent (p, currentRacer.Session.CurrentRound ().checkPointTimes [p], false);
				ChangeState (HudState.CHECKPOINT);
				checkpointTimer = 3f - (num - num2);
			} else {
				focusTimer = 3f;
				ChangeState (HudState.FOCUS);
			}
		} else {
			focusTimer = 3f;
			ChangeState (HudState.FOCUS);
		}
	}
	
	/// <summary>
	/// A passed event stores Time and zeroes penaltyTimer, so the next UpdateDistance replaces it
	/// with the live distance. A failed event arms 2.5 s, but that only counts down while
	/// displayedDistance is non-negative.
	/// </summary>
	public void OnPenaltyReceived (TimingEvent p)
	{
		if (!hudActive) {
			return;
		}
		if (p.Passed) {
			displayedDistance = (int)p.Time;
			penaltyTimer = 0f;
		} else {
			penaltyTimer = PenaltyDuration;
		}
	}
	
	/// <summary>
	/// The value is truncated, so 5.7 shows "+5 sec". Clearing messageHidden stops the countdown
	/// from replacing this text.
	/// </summary>
	public virtual void OnTimeBonusReceived (StateEvent p)
	{
		string text = ((int)p.Value).ToString ();
		ShowMessage ("+" + text + " sec");
		messageHidden = false;
	}

	public void Reset ()
	{
		ResetState ();
		Global.LogCategoryMessage (LogCat.HUD, "Resetting Hud");
		HideAllHudObjects ();
	}

	public void SetVisible (bool p)
	{
		HudPlayer.SetActive (p);
		HudGhost.SetActive (p);
	}
	
	protected virtual void SetDeltaTimeText (string p, bool q)
	{
	}
	
	/// <summary>
	/// Live duels blank the text before and during the start. STARTING and PRE_CHECKPOINT use the
	/// short format with a false flag; other states use the full format with a true flag.
	/// </summary>
	public virtual void ShowRaceTime (int p)
	{
		if (this.gameMode.IsDuel && !this.gameMode.IsReplay) {
			if (this.CurrentState == Hud.HudState.BEFORE_STARTING || this.CurrentState == Hud.HudState.STARTING) {
				this.SetDeltaTimeText (string.Empty, true);
				return;
			}
		}
		
		if (this.CurrentState == Hud.HudState.STARTING || this.CurrentState == Hud.HudState.PRE_CHECKPOINT) {
			string s = ModeGameRace.FormatShortTime (p);
			s = this.FormatEmptyTime (p, s);
			this.SetDeltaTimeText (s, false);
		} else {
			string s2 = ModeGameRace.FormatTime (p);
			s2 = this.FormatEmptyTime (p, s2);
			this.SetDeltaTimeText (s2, true);
		}
	}
	
	/// <summary>
	/// A zero time becomes a dash placeholder only in the two checkpoint states.
	/// </summary>
	private string FormatEmptyTime (int p, string q)
	{
		if (p == 0) {
			if (this.CurrentState == Hud.HudState.PRE_CHECKPOINT || this.CurrentState == Hud.HudState.CHECKPOINT) {
				return "--:--.---";
			}
		}
		return q;
	}
	
	protected virtual void SetDeltaText (string p)
	{
	}
	
	protected virtual void SetDistanceText (string p)
	{
	}
	
	protected virtual void SetSpeedText (string p)
	{
	}
	
	/// <summary>
	/// CHECKPOINT, FINISHED and BEFORE_STARTING get the full format. Running states get the short
	/// format.
	/// </summary>
	protected virtual void ShowCheckpointTime (int p)
	{
		if (this.CurrentState == Hud.HudState.CHECKPOINT || this.CurrentState == Hud.HudState.FINISHED || this.CurrentState == Hud.HudState.BEFORE_STARTING) {
			this.SetElapsedText (ModeGameRace.FormatTime (p), true);
		} else {
			this.SetElapsedText (ModeGameRace.FormatShortTime (p), false);
		}
	}
	
	protected virtual void SetElapsedText (string p, bool q)
	{
	}
	
	public virtual void OnStatusText (string p)
	{
	}
	
	protected virtual void SetOnlineTimeText (string p)
	{
	}
	
	/// <summary>
	/// Only arms the 3-second timer and shows the widget. Subclasses are expected to set the text.
	/// </summary>
	protected virtual void ShowMessage (string p)
	{
		this.messageTimer = 3f;
		this.HudMessage.SetActive (true);
	}
	
	public virtual void ShowHud ()
	{
		Global.LogCategoryMessage (LogCat.HUD, "Show Hud");
		GameObject hud = this.GetHudObject ();
		if (hud != null) {
			hud.SetActive (true);
		}
	}
	
	/// <summary>
	/// HideAllHudObjects clears hudActive, which ChangeState had just set. Per-frame updates
	/// therefore stay off in this state until the next state change.
	/// </summary>
	protected virtual void EnterBeforeStarting ()
	{
		this.HideAllHudObjects ();
		this.HudPlayer.SetActive (true);
		this.HudGhost.SetActive (ghostRecord != null);
		this.RefreshRaceTimes ();
	}
	
	/// <summary>
	/// Delta is p - q: 43500 against 42800 gives +700. A q of 0 shows a zero delta.
	/// </summary>
	protected virtual void EnterCheckpoint (int p, int q)
	{
		this.HudPlayer.SetActive (true);
		this.HudGhost.SetActive (ghostRecord != null);
		this.HudSpeed.SetActive (true);
		if (this.HudAdSpeed != null) {
			this.HudAdSpeed.SetActive (true);
		}
		if (ghostRecord != null) {
			int num = (q != 0) ? (p - q) : 0;
			string s = ModeGameRace.FormatSignedTime (num);
			this.SetDeltaText (s);
		}
		this.ShowCheckpointTime (p);
	}
	
	protected virtual void EnterFinished ()
	{
		this.HudPlayer.SetActive (true);
		this.HudGhost.SetActive (ghostRecord != null);
		this.HudSpeed.SetActive (false);
		if (this.HudAdSpeed != null) {
			this.HudAdSpeed.SetActive (false);
		}
		this.HudOnlineTime.SetActive (false);
		if (this.gameMode.CurrentTrackTypeIsParallel) {
			this.ShowParallelDelta ();
		} else {
			this.ShowGhostDelta ();
		}
	}
	
	/// <summary>
	/// focusTimer is set here after ChangeState has left it untouched for FOCUS. UpdateOrdered
	/// returns to RACING after 3 s.
	/// </summary>
	protected virtual void EnterFocus ()
	{
		this.HudPlayer.SetActive (true);
		this.HudGhost.SetActive (false);
		this.HudSpeed.SetActive (true);
		if (this.HudAdSpeed != null) {
			this.HudAdSpeed.SetActive (true);
		}
		focusTimer = 3f;
	}
	
	protected virtual void EnterPreCheckpoint (int p)
	{
		this.HudPlayer.SetActive (true);
		this.HudGhost.SetActive (this.ghostRecord != null);
		this.HudSpeed.SetActive (true);
		if (this.HudAdSpeed != null) {
			this.HudAdSpeed.SetActive (true);
		}
		// Stored before ShowCheckpointDelta reads it. UpdatePreCheckpoint keeps using it every
		// frame.
		this.preCheckpointIndex = p;
		this.ShowCheckpointDelta ();
	}
	
	protected virtual void EnterRacing ()
	{
		this.HudPlayer.SetActive (true);
		this.HudGhost.SetActive (false);
		this.HudSpeed.SetActive (true);
		if (this.HudAdSpeed != null) {
			this.HudAdSpeed.SetActive (true);
		}
	}
	
	/// <summary>
	/// The 3 s startingTimer moves the HUD to RACING once it expires in UpdateOrdered.
	/// </summary>
	protected virtual void EnterStarting ()
	{
		this.HudPlayer.SetActive (true);
		this.HudSpeed.SetActive (false);
		if (this.HudAdSpeed != null) {
			this.HudAdSpeed.SetActive (false);
		}
		this.HudGhost.SetActive (ghostRecord != null);
		if (this.gameMode.CurrentTrackTypeIsParallel) {
			this.ShowStartingTime ();
		} else {
			this.ShowGhostTime ();
		}
		this.startingTimer = 3f;
	}
	
	/// <summary>
	/// With more than two skiers the nearest rival can change, so the comparison is picked again
	/// every frame.
	/// </summary>
	protected virtual void UpdatePreCheckpoint ()
	{
		if (this.CurrentState == Hud.HudState.PRE_CHECKPOINT) {
			if (this.gameMode.RaceInfo.SkierCount () > 2) {
				this.FindComparisonRacer (out this.ghostRecord, out this.ghostStanding);
			}
			this.ShowCheckpointDelta ();
		}
	}

	/// <summary>
	/// Does nothing while displayedDistance is -1. During a penalty only values above 10 are
	/// written, and the display turns off when the penalty ends. Otherwise the value returned by
	/// ApplyQualitySettings is truncated and shown.
	/// </summary>
	protected virtual void UpdateDistance()
	{
		if (this.displayedDistance < 0)
		{
			return;
		}
		if (this.penaltyTimer > 0f)
		{
			this.penaltyTimer -= this.frameDelta;
			if (this.penaltyTimer <= 0f)
			{
				this.displayedDistance = -1;
			}
			else if (this.displayedDistance > 10)
			{
				string text = this.displayedDistance + " m";
				this.SetDistanceText(text);
			}
		}
		else
		{
			this.displayedDistance = (int)this.currentRacer.ApplyQualitySettings();
			this.SetDistanceText(this.displayedDistance + " m");
		}
	}
	
	/// <summary>
	/// Absolute speed times 3.6, truncated: 12.5 gives "45 km/h". Skipped while the speed widget is
	/// hidden.
	/// </summary>
	protected void UpdateSpeed ()
	{
		if (this.HudSpeed.IsActive ()) {
			int num = (int)Mathf.Abs (this.currentRacer.GetSpeed() * 3.6f);
			string s = num + " km/h";
			this.SetSpeedText (s);
		}
	}
	
	/// <summary>
	/// Only times up to 300 s are shown, as m:ss: 125.7 gives "2:05". Larger values leave the
	/// widget unchanged.
	/// </summary>
	public void ShowOnlineTime (float p)
	{
		if (p <= 300f) {
			int num = (int)p / 60;
			int num2 = (int)(p - (float)(num * 60));
			string s = num + ":" + num2.ToString ("00");
			this.HudOnlineTime.SetActive (true);
			this.SetOnlineTimeText (s);
		}
	}
	
	/// <summary>
	/// Shows the clock with one decimal while it is in [0, 5). ShowMessage does not clear
	/// messageHidden, so the value is re-posted every frame and the timer stays at 3 s.
	/// </summary>
	protected void UpdateCountdown ()
	{
		if (!this.messageHidden) {
			return;
		}
		float atime = ((SkierBase)this.currentRacer).GetData ().clockValue;
		if (this.CurrentState != HudState.STARTING && gameMode.RaceWorld.IsRaceStarted()
			&& 0f <= atime && atime < 5f) {
			this.ShowMessage(atime.ToString("0.0"));
		}
	}
	
	/// <summary>
	/// Frozen in FINISHED and CHECKPOINT so the split stays visible. Negative clocks clamp to 0. On
	/// the second parallel run the first-round time is added: 12.345 s plus 58000 ms gives 70345.
	/// </summary>
	protected void UpdateRaceTime ()
	{
		if (this.CurrentState != Hud.HudState.FINISHED && this.CurrentState != Hud.HudState.CHECKPOINT) {
			float atime = ((SkierBase)this.currentRacer).GetData ().clockValue;
			atime = Mathf.Max (atime, 0f);
			if (this.IsSecondParallelPlayer ()) {
				atime += currentRacer.Session.rounds [0].finalTime * 0.001f;
			}
			this.ShowCheckpointTime ((int)(atime * 1000f));
		}
	}
	
	/// <summary>
	/// Tracks the leader and runner-up by track position, then returns the runner-up if the player
	/// leads, otherwise the leader. The result is mapped to a RaceInfo index. For positions [0.4,
	/// 0.7, 0.5] with the player at 0.7, index 2 is chosen.
	/// </summary>
	private int FindNearestRacerIndex ()
	{
		float num = 0f;
		float num2 = 0f;
		int num3 = -1;
		int num4 = -1;
		for (int i = 0; i < this.gameMode.RaceWorld.GetSkiers ().Count; i++) {
			float avancePercentage = this.gameMode.RaceWorld.GetSkiers ()[i].GetTrackPosition();
			if (num3 < 0) {
				num = avancePercentage;
				num3 = 0;
			} else if (avancePercentage > num) {
				num4 = num3;
				num2 = num;
				num3 = i;
				num = avancePercentage;
			} else if (num4 < 0 || avancePercentage > num2) {
				num2 = avancePercentage;
				num4 = i;
			}
		}
		int index = (this.currentRacer.GetTrackPosition() == num) ? num4 : num3;
		if (index < 0) {
			return -1;
		}
		return this.gameMode.RaceInfo.FindSkierIndex (index);
	}
	
	/// <summary>
	/// The lookup result is cached only when found, so a missing object is searched for again and
	/// warned about on each call.
	/// </summary>
	protected GameObject GetAdsObject ()
	{
		if (this.adsObject != null) {
			return this.adsObject;
		}
		this.adsObject = GameObject.Find ("HudAds");
		if (this.adsObject == null) {
			Global.LogWarning ("game object Ads Hud not found", null);
		}
		return this.adsObject;
	}
	
	protected GameObject GetHudObject ()
	{
		if (this.hudObject != null) {
			return this.hudObject;
		}
		this.hudObject = GameObject.Find ("Hud");
		if (this.hudObject == null) {
			Global.LogWarning ("gameobject Hud not found", null);
		}
		return this.hudObject;
	}
	
	/// <summary>
	/// Picks the smallest and second-smallest current-round final times among entries with a race,
	/// with 0 meaning unset. For times 62000, 60000, 61000 the fastest is index 1 and the second is
	/// index 2.
	/// </summary>
	private void FindFastestGhosts ()
	{
		this.nearestGhostIndex = -1;
		this.secondNearestIndex = -1;
		int p = 0;
		int q = 0;
		int r = -1;
		int s = -1;
		for (int t = 0; t < this.gameMode.RaceInfo.SkierCount (); t++) {
			RaceInfo.SkierRank rank = this.gameMode.RaceInfo.GetSkier (t);
			if (rank.race != null) {
				int ccTime = rank.race.CurrentRound ().finalTime;
				if (p == 0 || ccTime < p) {
					q = p;
					s = r;
					p = ccTime;
					r = t;
				} else if (q == 0 || (ccTime > p && ccTime < q)) {
					q = ccTime;
					s = t;
				}
			}
		}
		if (r > -1) {
			this.nearestGhostIndex = r;
		}
		if (s > -1) {
			this.secondNearestIndex = s;
		}
	}
	
	/// <summary>
	/// Leaves the ghost indices alone. messageHidden starts true so the countdown may post.
	/// </summary>
	private void ResetState ()
	{
		this.CurrentState = Hud.HudState.UNINITIALIZED;
		this.focusTimer = 0f;
		this.penaltyTimer = 0f;
		this.checkpointTimer = 0f;
		this.startingTimer = 0f;
		this.displayedDistance = -1;
		this.anySkierFinished = false;
		this.ForceInputViewUpdate = false;
		this.messageHidden = true;
	}
	
	/// <summary>
	/// A default profile shows its translated nickname; otherwise the session nickname is used. A
	/// ghost named like the offline default profile is translated too.
	/// </summary>
	private void UpdateNicknames ()
	{
		Magic.Game.Common.Profile.XmlProfile currentProfile = State.Get<ProfileManager>().CurrentProfile;
		this.playerNickname = ((!currentProfile.IsDefaultProfile) ? this.currentRacer.Session.Info.Nickname : StringTable.Translate(currentProfile.Player.Nickname));
		this.ghostNickname = string.Empty;
		if (this.ghostRecord != null) {
			this.ghostNickname = ghostRecord.Info.Nickname;
			if (this.ghostNickname.Equals(State.Get<OfflineProfileManager>().DefaultProfile.Nickname))
			{
				this.ghostNickname = StringTable.Translate(this.ghostNickname);
			}
		}
	}
}
