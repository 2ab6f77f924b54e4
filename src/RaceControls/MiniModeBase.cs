/*
 * Holds the race logic the mini modes share: gate checks, timing checkpoints, crash tests against
 * flags and a crash map, rewind after a missed gate, and bonus values read from the round's key
 * events. Create picks the subclass from the GameMode. CreateWithCourse injects clock and course
 * and then calls Start, while SetGame must supply game before ResetState, Update or any check
 * runs. Update tests the next gate only when no rewind is pending, runs UpdateRewind only while
 * Running, and then copies the clock. Results leave as RaceEventBase entries queued in events, and
 * ModeSnapshot copies the mutable counters out and back.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using App.Core;
using Magic.Game.Common.User;

namespace RaceControls

{
	// Base Class for all gameplay classes
	public class MiniModeBase
	{
		public enum ModeState
		{
			Idle,
			Running
		}

		public enum ResultKind
		{
			None,
			Pending
		}

		/// <summary>
		/// bonusSnapshot holds speedPowerupTimer, wasItemsEnabled holds Stopped(),
		/// passedFlagIndexSnapshot holds NextFlagIndex2 and rewindTimeSnapshot holds
		/// rewindPosition. Dead, reversed, paused, items-enabled, boosting, progress and state are
		/// not captured.
		/// </summary>
		public class ModeSnapshot
		{
			public bool WasStarted;

			public int finishResultSnapshot;

			public bool wasItemsEnabled;

			public float bonusSnapshot;

			public float progressBonusSnapshot;

			public float extraBonusSnapshot;

			public float extraTimeSnapshot;

			public float resetBonusSnapshot;

			public float baseBonusSnapshot;

			public int passedFlags;

			protected int bestFinishTimeSnapshot;

			protected int nextTimeIndexSnapshot;

			protected int passedFlagIndexSnapshot;

			protected int flagWindowStartSnapshot;

			protected int nextMarkerIndexSnapshot;

			protected float rewindTimeSnapshot;

			protected float rewindTimerSnapshot;

			public ModeSnapshot()
			{
			}

			/// <summary>
			/// Writes back every captured value; ArcadeModeState calls this first and then restores
			/// its own fields.
			/// </summary>
			public virtual void ApplyTo(MiniModeBase t)
			{
				t.SetStarted(this.WasStarted);
				t.speedPowerupTimer = this.bonusSnapshot;
				t.progressBonus = this.progressBonusSnapshot;
				t.extraBonus = this.extraBonusSnapshot;
				t.extraTime = this.extraTimeSnapshot;
				t.resetBonus = this.resetBonusSnapshot;
				t.baseBonus = this.baseBonusSnapshot;
				t.finishResult = this.finishResultSnapshot;
				t.SetStopped(this.wasItemsEnabled);
				t.SetPassedFlagCount(this.passedFlags);
				t.bestFinishTime = this.bestFinishTimeSnapshot;
				t.NextTimeIndex2 = this.nextTimeIndexSnapshot;
				t.NextFlagIndex2 = this.passedFlagIndexSnapshot;
				t.flagWindowStart = this.flagWindowStartSnapshot;
				t.NextMarkerIndex = this.nextMarkerIndexSnapshot;
				t.rewindPosition = this.rewindTimeSnapshot;
				t.rewindTimer = this.rewindTimerSnapshot;
			}

			public virtual void CaptureFrom(MiniModeBase t)
			{
				this.WasStarted = t.Started();
				this.bonusSnapshot = t.speedPowerupTimer;
				this.progressBonusSnapshot = t.progressBonus;
				this.extraBonusSnapshot = t.extraBonus;
				this.extraTimeSnapshot = t.extraTime;
				this.resetBonusSnapshot = t.resetBonus;
				this.baseBonusSnapshot = t.baseBonus;
				this.finishResultSnapshot = t.finishResult;
				this.wasItemsEnabled = t.Stopped();
				this.passedFlags = t.PassedFlagCount();
				this.bestFinishTimeSnapshot = t.bestFinishTime;
				this.nextTimeIndexSnapshot = t.NextTimeIndex2;
				this.passedFlagIndexSnapshot = t.NextFlagIndex2;
				this.flagWindowStartSnapshot = t.flagWindowStart;
				this.nextMarkerIndexSnapshot = t.NextMarkerIndex;
				this.rewindTimeSnapshot = t.rewindPosition;
				this.rewindTimerSnapshot = t.rewindTimer;
			}
		}

		protected const int FlagLookahead = 10;
		
		protected const int FlagScale = 100;
		
		public bool AllowRewind;
		
		/// <summary>
		/// Track positions that GetTrackPosition() is compared with, read in order through
		/// NextTimeIndex2. Passing the last one ends the run.
		/// </summary>
		public System.Collections.Generic.List<float> flagTimes;
		
		public FeatureMap crashMap;
		
		/// <summary>
		/// 1 when the finish beat or tied the best ghost time, or when no best exists; otherwise 0.
		/// Set in TryPassTimeFlag.
		/// </summary>
		public int finishResult;
		
		public System.Collections.Generic.List<AppConfig.FinishCurve> trackSamples;
		
		/// <summary>
		/// Gates in track order; each gate's Width is compared with the track position to locate
		/// it.
		/// </summary>
		public System.Collections.Generic.List<GateCrossing> flags;
		
		public FeatureMap boostMap;
		
		/// <summary>
		/// Bonus values written by ReadBonusEvents; ClearBonuses zeroes all of them except
		/// extraBonus.
		/// </summary>
		public float speedPowerupTimer;
		
		public float progressBonus;
		
		public float extraBonus;
		
		public float extraTime;
		
		public float resetBonus;
		
		public float baseBonus;
		
		public float clockValue;
		
		/// <summary>
		/// Lowest ghost Points, or 0 when no ghost has an Entry; 0 makes any finish count as a win.
		/// </summary>
		protected int bestFinishTime;
		
		protected int NextTimeIndex2;
		
		/// <summary>
		/// Next gate in flags to test. A miss advances it and UpdateRewind steps it back one.
		/// </summary>
		protected int NextFlagIndex2;
		
		/// <summary>
		/// First of the two gates that CheckFlagWindowCrash tests.
		/// </summary>
		protected int flagWindowStart;
		
		/// <summary>
		/// Next flagTimes entry whose marker event is still due.
		/// </summary>
		protected int NextMarkerIndex;
		
		/// <summary>
		/// When true, CheckFlagWindowCrash returns false and UpdateFlags passes false to
		/// TestCrossing.
		/// </summary>
		protected bool flagsDisabled;
		private int reservedIndex;
		
		/// <summary>
		/// Makes ComputeBestTime run only on the first ResetState.
		/// </summary>
		protected bool initialized;
		
		/// <summary>
		/// Track position that the rewind returns to; rewindTimer is the countdown and is positive
		/// only while a rewind is pending.
		/// </summary>
		private float rewindPosition;
		
		private float rewindTimer;
		
		/// <summary>
		/// Set by Finish; it stops a pending rewind from calling BeginRace.
		/// </summary>
		protected bool finished;
		
		/// <summary>
		/// Set by CreateWithCourse before Start; it supplies elapsed time, step scale and raycasts.
		/// </summary>
		protected Http.PhysicsManager clock;
		
		protected RaceInfo course;
		
		protected Skiing.SkierRun game;
		
		protected MiniModeBase.ModeState state;
		
		private float progress;

		public float Progress()
		{
			return this.progress;
		}

		protected void SetProgress(float t)
		{
			this.progress = t;
		}

		public bool Started()
		{
			return this.started;
		}

		protected void SetStarted(bool t)
		{
			this.started = t;
		}

		public int NextTimeIndex()
		{
			return this.NextTimeIndex2;
		}

		/// <summary>
		/// Valid only while NextTimeIndex2 &lt; flagTimes.Count, that is, before the last time flag
		/// is passed.
		/// </summary>
		public float NextFlagTime()
		{
			return this.flagTimes[this.NextTimeIndex2];
		}

		public int NextFlagIndex()
		{
			return this.NextFlagIndex2;
		}

		public int NextMarkerIndex2()
		{
			return this.NextMarkerIndex;
		}

		public bool Failed()
		{
			return this.failed;
		}

		protected void SetFailed(bool t)
		{
			this.failed = t;
		}

		public bool Stopped()
		{
			return this.stopped;
		}

		protected void SetStopped(bool t)
		{
			this.stopped = t;
		}

		public bool Reversed()
		{
			return this.reversed;
		}

		protected void SetReversed(bool t)
		{
			this.reversed = t;
		}

		public bool Dead()
		{
			return this.dead;
		}

		protected void SetDead(bool t)
		{
			this.dead = t;
		}

		public bool Paused()
		{
			return this.paused;
		}

		protected void SetPaused(bool t)
		{
			this.paused = t;
		}

		public int PassedFlagCount()
		{
			return this.passedFlagCount;
		}

		protected void SetPassedFlagCount(int t)
		{
			this.passedFlagCount = t;
		}

		public bool ItemsEnabled()
		{
			return this.itemsEnabled;
		}

		protected void SetItemsEnabled(bool t)
		{
			this.itemsEnabled = t;
		}

		public MiniModeBase.ModeState State()
		{
			return this.state;
		}

		public void SetState(MiniModeBase.ModeState t)
		{
			this.SetStateValue(t);
		}

		/// <summary>
		/// In this class it is set true only by the crash paths (crash map, crash gate, disallowed
		/// rewind key) and by ApplyTo; ResetState clears it.
		/// </summary>
		private bool started;
		
		/// <summary>
		/// Outputs queued for the caller; this class only appends to it.
		/// </summary>
		public System.Collections.Generic.List<RaceEventBase> events = new System.Collections.Generic.List<RaceEventBase>();
		
		public float speedScale = 1f;
		
		public int lapCount = 1;
		
		/// <summary>
		/// Per-step ride values; ArcadeMode and GradualSpeedMode rewrite them from the track's
		/// SkiSettings.
		/// </summary>
		public SkiSettings rideSettings = new SkiSettings();
		
		public Achievements.Vec3 startPosition = Achievements.Vec3.Zero;
		
		/// <summary>
		/// Minimum crash-map alpha that counts as safe ground; RowdyMode lowers it to 0.4.
		/// </summary>
		protected float crashLimit = 1f;

		private bool failed;

		private bool stopped;

		private bool reversed;

		private bool dead;

		private bool paused;

		private int passedFlagCount;

		private bool itemsEnabled;

		private bool boosting;

		public bool Boosting()
		{
			return this.boosting;
		}

		protected void SetBoosting(bool t)
		{
			this.boosting = t;
		}

		public virtual bool CheckCrash()
		{
			return this.CheckFlagWindowCrash();
		}

		/// <summary>
		/// A crash is reported when the map has no feature at the point, or when its alpha is below
		/// crashLimit; with the default 1, alpha 0.9 crashes. Without a map there is never a crash.
		/// The log is skipped while game.IsStopped() is true, but the crash is still reported.
		/// </summary>
		public bool CheckCrashMap()
		{
			if (this.crashMap != null)
			{
				UnityEngine.Color color;
				bool flag = this.crashMap.GetFeature(this.game.ReapplyDress(), out color, false);
				if (!flag || !((float)color.a >= this.crashLimit))
				{
					if (!this.game.IsStopped())
					{
						Global.LogCategoryInfo(LogCat.PHYSICS, string.Concat(new object[]
						{
							"CrashMap value: ",
							(float)color.a,
							" limit: ",
							this.crashLimit,
							" worked: ",
							flag
						}), null);
					}
					this.SetStarted(true);
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// A dead skier with no pending rewind schedules one: target 20 behind the track position,
		/// timer 1, and NextFlagIndex2 stepped back so the missed gate is tested again. Dying at
		/// 320 rewinds to 300. With a step scale of 0.02, BeginRace runs 50 Updates later, unless
		/// Finish ran or TryGetRewind took the rewind. Dead stays set until ResetState.
		/// </summary>
		protected virtual void UpdateRewind()
		{
			if (this.Dead() && this.rewindTimer <= 0f)
			{
				this.rewindPosition = this.game.GetTrackPosition() - 20f;
				this.rewindTimer = 1f;
				this.NextFlagIndex2--;
			}
			if (this.rewindTimer > 0f)
			{
				float f = this.clock.GetUnitScale();
				this.rewindTimer -= f;
				if (this.rewindTimer <= 0f && !this.finished)
				{
					this.game.BeginRace(this.rewindPosition);
				}
			}
		}

		/// <summary>
		/// Unknown modes get a plain MiniModeBase. ArcadeMode receives the track name and curve,
		/// and TimeAttackMode receives the name.
		/// </summary>
		public static MiniModeBase Create(Magic.Game.Common.User.GameMode t, string u, AppConfig.FinishCurve v)
		{
			MiniModeBase bV;
			switch (t)
			{
			case Magic.Game.Common.User.GameMode.MINIMODE_ARCADE:
				bV = new ArcadeMode(u, v);
				break;
			case Magic.Game.Common.User.GameMode.MINIMODE_EXTREME:
				bV = new GradualSpeedMode();
				break;
			case Magic.Game.Common.User.GameMode.MINIMODE_EXTREMEICE:
				bV = new IceMode();
				break;
			case Magic.Game.Common.User.GameMode.MINIMODE_LASTDOWNSWING:
				bV = new RewindBehaviour();
				break;
			case Magic.Game.Common.User.GameMode.MINIMODE_ROWDY:
				bV = new RowdyMode();
				break;
			case Magic.Game.Common.User.GameMode.MINIMODE_TIMEATTACK:
				bV = new TimeAttackMode(u);
				break;
			default:
				bV = new MiniModeBase();
				break;
			}
			return bV;
		}

		/// <summary>
		/// Start runs after clock, course and flagsDisabled are set, because ArcadeMode.Start
		/// raycasts through clock; game is still unset at that point.
		/// </summary>
		public static MiniModeBase CreateWithCourse(Magic.Game.Common.User.GameMode t, Http.PhysicsManager u, RaceInfo v, bool w, string x, AppConfig.FinishCurve y)
		{
			MiniModeBase bV = MiniModeBase.Create(t, x, y);
			bV.clock = u;
			bV.course = v;
			bV.flagsDisabled = w;
			bV.Start();
			return bV;
		}

		public virtual MiniModeBase.ModeSnapshot CreateStateSnapshot()
		{
			return new MiniModeBase.ModeSnapshot();
		}

		public virtual MiniModeBase.ResultKind GetResultKind()
		{
			return MiniModeBase.ResultKind.Pending;
		}

		public void Finish()
		{
			this.finished = true;
		}

		public void OnRestart()
		{
		}

		public virtual void Cleanup()
		{
		}

		/// <summary>
		/// Clears the per-run flags, then applies every pending key event for the skier's current
		/// state index.
		/// </summary>
		public virtual void ResetState()
		{
			if (!this.initialized)
			{
				this.initialized = true;
				this.ComputeBestTime();
			}
			this.SetStarted(false);
			this.SetDead(false);
			this.SetReversed(false);
			this.SetPaused(false);
			this.SetStopped(false);
			this.SetItemsEnabled(false);
			this.SetBoosting(false);
			this.ReadBonusEvents();
		}

		/// <summary>
		/// Takes the minimum Points over ghosts with an Entry, using int.MaxValue as the not-found
		/// marker. For Points 61000 and 59500 the result is 59500; with no entries it stays 0.
		/// </summary>
		protected virtual void ComputeBestTime()
		{
			this.bestFinishTime = 0;
			int num = 2147483647;
			foreach (Achievements2.GhostData.Ghost current in this.course.activeResults)
			{
				if (current.Entry != null && current.Entry.Points < num)
				{
					num = current.Entry.Points;
				}
			}
			if (num < 2147483647)
			{
				this.bestFinishTime = num;
			}
		}

		/// <summary>
		/// Returns the lowest rounds[t].finalTime among ghosts whose RaceString parses, or 0 when
		/// none do. t is a round index, and each parsed ghost needs that round.
		/// </summary>
		protected virtual int GetBestTimeForFlag(int t)
		{
			int num = 2147483647;
			foreach (Achievements2.GhostData.Ghost current in this.course.activeResults)
			{
				RaceGameData bA;
				if (RaceGameData.TryParse(current.RaceString, out bA) && bA.rounds[t].finalTime < num)
				{
					num = bA.rounds[t].finalTime;
				}
			}
			if (num < 2147483647)
			{
				return num;
			}
			return 0;
		}

		/// <summary>
		/// Returns -1 when there is no boost map or no feature at the point; otherwise it returns
		/// the feature's alpha.
		/// </summary>
		public virtual float GetBoostValue()
		{
			if (this.boostMap == null)
			{
				return -1f;
			}
			UnityEngine.Color color;
			bool flag = this.boostMap.GetFeature(this.game.ReapplyDress(), out color, true);
			if (!flag)
			{
				return -1f;
			}
			return color.a;
		}

		/// <summary>
		/// Hands a pending rewind to the caller and zeroes the timer, so UpdateRewind will not call
		/// BeginRace for it. With nothing pending it returns false and both outputs are 0.
		/// </summary>
		public bool TryGetRewind(out float t, out float u)
		{
			t = 0f;
			u = 0f;
			if (this.rewindTimer > 0f)
			{
				t = this.rewindTimer;
				u = this.rewindPosition;
				this.rewindTimer = 0f;
				return true;
			}
			return false;
		}

		protected virtual void Start()
		{
		}

		/// <summary>
		/// RowdyMode overrides this to always pass.
		/// </summary>
		public virtual bool CheckFlagCounts()
		{
			Global.LogCategoryMessage(LogCat.GAMEPLAY, "flag pair count: " + this.flags.Count);
			Global.LogCategoryMessage(LogCat.GAMEPLAY, "passed flag count: " + this.PassedFlagCount());
			return this.flags.Count == this.PassedFlagCount();
		}

		/// <summary>
		/// Interpolates the crossing time. With the flag at 500, previous position 490 and current
		/// 510, the fraction is 0.5. Elapsed 12.0 and step scale 0.02 then give 12.01, stored as
		/// 12010 after multiplying by 1000 and truncating.
		/// </summary>
		protected virtual bool TryPassTimeFlag()
		{
			float num = this.flagTimes[this.NextTimeIndex2];
			if (!(this.game.GetTrackPosition() >= num))
			{
				return false;
			}
			float f = this.clock.GetElapsedTime();
			float num2 = (num - this.game.GetPreviousTrackPosition()) / (this.game.GetTrackPosition() - this.game.GetPreviousTrackPosition());
			float num3 = f + this.clock.GetUnitScale() * num2;
			int num4 = (int)(num3 * 1000f);
			ScoreEvent item = new ScoreEvent(this.NextTimeIndex2, num4, false);
			this.events.Add(item);
			this.game.Session.CurrentRound().checkPointTimes.Add(num4);
			this.NextTimeIndex2++;
			if (this.NextTimeIndex2 >= this.flagTimes.Count)
			{
				Global.LogCategoryMessage(LogCat.PHYSICS, "Finish, finaltime = " + num4);
				this.game.Session.CurrentRound().finalTime = num4;
				bool flag;
				// Before the last lap, the round time is compared with the best ghost time for the
				// same round. On the last or only lap, the session total is compared with
				// bestFinishTime and a PauseEvent is queued; a best of 60000 against a total of
				// 59000 gives 1000, a win.
				if (this.lapCount > 1 && (int)this.game.Session.currentRoundIndex < this.lapCount - 1)
				{
					int value = this.GetBestTimeForFlag(this.game.Session.currentRoundIndex);
					int value2 = value - this.game.Session.CurrentRound().finalTime;
					flag = (value == 0 || value2 >= 0);
				}
				else
				{
					int value = this.bestFinishTime - this.game.Session.TotalFinalTime();
					flag = (this.bestFinishTime == 0 || value >= 0);
					PauseEvent item2 = new PauseEvent();
					this.events.Add(item2);
				}
				this.finishResult = (flag ? 1 : 0);
				this.ClearBonuses();
				// From here on, Stopped makes UpdateProgress return at once.
				this.SetStopped(true);
			}
			return true;
		}

		/// <summary>
		/// Queues a marker ScoreEvent once the position is 100 before the flag at NextMarkerIndex,
		/// for example at 400 for a flag at 500. At most one is queued per call, and the event
		/// carries NextTimeIndex2.
		/// </summary>
		protected virtual void TryAddMarker()
		{
			if (this.NextMarkerIndex >= this.flagTimes.Count && this.NextMarkerIndex > this.NextTimeIndex2)
			{
				return;
			}
			float num = this.flagTimes[this.NextMarkerIndex] - 100f;
			if (this.game.GetTrackPosition() >= num)
			{
				ScoreEvent item = new ScoreEvent(this.NextTimeIndex2, 0, true);
				this.events.Add(item);
				this.NextMarkerIndex++;
			}
		}

		/// <summary>
		/// Drains every key event that ReadEvent yields for the current state index. Keys 0 to 5
		/// each set one bonus value, key 3 only when the aCa runtime flag is on. Key 255 marks a
		/// crash unless AllowRewind is set, and other keys are ignored.
		/// </summary>
		protected virtual void ReadBonusEvents()
		{
			int num;
			float num2;
			bool flag = this.game.Session.CurrentRound().keyEvents.ReadEvent(((Skiing.SkierBase)this.game).GetStateIndex(), out num, out num2);
			while (flag)
			{
				switch (num)
				{
				case 0:
					this.baseBonus = num2;
					break;
				case 1:
					this.extraTime = num2;
					break;
				case 2:
					this.progressBonus = num2;
					break;
				case 3:
					if (Global.IsRuntimeFlagEnabled(AppConfig.FeatureFlags.aCa))
					{
						this.extraBonus = num2;
					}
					break;
				case 4:
					this.resetBonus = num2;
					break;
				case 5:
					this.speedPowerupTimer = num2;
					break;
				case 255:
					if (!this.AllowRewind)
					{
						this.SetStarted(true);
						Global.LogError("Crash triggerd: found rewind char, but it is not allowed", null);
					}
					break;
				}
				flag = this.game.Session.CurrentRound().keyEvents.ReadEvent(((Skiing.SkierBase)this.game).GetStateIndex(), out num, out num2);
			}
		}

		protected virtual void ClearBonuses()
		{
			this.speedPowerupTimer = 0f;
			this.progressBonus = 0f;
			this.extraTime = 0f;
			this.resetBonus = 0f;
			this.baseBonus = 0f;
		}

		public virtual void SetActive(bool t)
		{
		}

		public void SetGame(Skiing.SkierRun t)
		{
			this.game = t;
		}

		/// <summary>
		/// Progress is 2 while Running and 0 otherwise.
		/// </summary>
		protected void SetStateValue(MiniModeBase.ModeState t)
		{
			this.state = t;
			this.SetProgress(0f);
			if (this.state == MiniModeBase.ModeState.Running)
			{
				this.SetProgress(2f);
			}
		}

		public virtual void Update()
		{
			if (this.rewindTimer <= 0f)
			{
				this.UpdateFlags();
			}
			if (this.State() == MiniModeBase.ModeState.Running)
			{
				this.UpdateRewind();
			}
			this.UpdateClock();
		}

		/// <summary>
		/// Searches with TrackSpline.A only near the current track position. The window reaches
		/// twice the distance between ReapplyDress() and StopShadow(), plus 1, each way. Both ends
		/// then pass through MathUtil.b with 0 and MathUtil.C with TrackSpline.b(); a distance of 3
		/// at position 100 gives 93 to 107 before those calls.
		/// </summary>
		public virtual float GetTrackProgress()
		{
			float num = (this.game.ReapplyDress() - this.game.StopShadow()).Magnitude();
			float num2 = 2f * num;
			float num3 = this.game.GetTrackPosition() - num2 - 1f;
			float num4 = this.game.GetTrackPosition() + num2 + 1f;
			num3 = Achievements.MathUtil.b(num3, 0f);
			num3 = Achievements.MathUtil.C(num3, this.game.TrackSpline.b());
			num4 = Achievements.MathUtil.b(num4, 0f);
			num4 = Achievements.MathUtil.C(num4, this.game.TrackSpline.b());
			float num5 = this.game.TrackSpline.A(this.game.ReapplyDress(), num3, num4, false);
			return num5;
		}

		/// <summary>
		/// The loop passes every time flag crossed in this step, so one long step can pass several.
		/// A TimingEvent is queued while IsActive2() when GetStateValue() is below 10 and
		/// ApplyQualitySettings() has reached 10. When not active, one is queued when
		/// GetStateIndex() holds and GetStateValue() is at least 10.
		/// </summary>
		public virtual void UpdateProgress()
		{
			if (this.Stopped())
			{
				return;
			}
			this.TryAddMarker();
			while (this.NextTimeIndex2 < this.flagTimes.Count && this.TryPassTimeFlag())
			{
			}
			if (this.game.IsActive2())
			{
				if (this.game.GetStateValue() < 10f && this.game.ApplyQualitySettings() >= 10f)
				{
					TimingEvent item = new TimingEvent(this.game.IsActive2(), this.game.ApplyQualitySettings());
					this.events.Add(item);
				}
			}
			else if (this.game.GetStateIndex() && this.game.GetStateValue() >= 10f)
			{
				TimingEvent item2 = new TimingEvent(this.game.IsActive2(), this.game.ApplyQualitySettings());
				this.events.Add(item2);
			}
		}

		protected virtual void UpdateClock()
		{
			this.clockValue = this.clock.GetElapsedTime();
		}

		public virtual void PostUpdate()
		{
		}

		/// <summary>
		/// Slides flagWindowStart to the gates around the track position, moving forward at most to
		/// Count-3, then tests the two gates there, for crashes only. With gate Widths 100, 200,
		/// 300 and 400, start 0 and position 250, the window moves to 1 and gates 1 and 2 are
		/// tested. At least two gates are needed.
		/// </summary>
		private bool CheckFlagWindowCrash()
		{
			if (this.flagsDisabled)
			{
				return false;
			}
			int num;
			for (num = this.flagWindowStart; num < this.flags.Count - 2 && this.flags[num + 1].Width < this.game.GetTrackPosition(); num++)
			{
			}
			while (num > 0 && this.flags[num].Width > this.game.GetTrackPosition())
			{
				num--;
			}
			this.flagWindowStart = num;
			for (int i = 0; i < 2; i++)
			{
				GateCrossing br = this.flags[this.flagWindowStart + i];
				GateCrossing.FlagPassed flagPassed;
				bool pause;
				if (br.TestCrossing(this.game, true, out flagPassed, out pause))
				{
					// Pause requests accumulate: once set, paused stays true until ResetState.
					this.SetPaused(this.Paused() || pause);
					switch (flagPassed)
					{
					case GateCrossing.FlagPassed.FLAG_CRASHED_LEFT:
					case GateCrossing.FlagPassed.FLAG_CRASHED_RIGHT:
						Global.LogCategoryInfo(LogCat.PHYSICS, "Skicrash: flag2: " + this.NextFlagIndex2 + " " + flagPassed, null);
						this.SetStarted(true);
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Tests only the gate at NextFlagIndex2. A pass advances the index and the passed count. A
		/// crash sets the crash flag and keeps the index. A miss while the skier is not stopped
		/// queues a CheckpointEvent, advances the index, marks the skier dead for UpdateRewind and
		/// records reversed for a left miss.
		/// </summary>
		private void UpdateFlags()
		{
			if (this.NextFlagIndex2 < this.flags.Count)
			{
				GateCrossing br = this.flags[this.NextFlagIndex2];
				GateCrossing.FlagPassed flagPassed;
				bool pause;
				if (br.TestCrossing(this.game, !this.flagsDisabled, out flagPassed, out pause))
				{
					this.SetPaused(this.Paused() || pause);
					switch (flagPassed)
					{
					case GateCrossing.FlagPassed.FLAG_PASSED:
						Global.LogCategoryInfo(LogCat.PHYSICS, "flag passed: " + this.NextFlagIndex2, null);
						this.NextFlagIndex2++;
						this.SetPassedFlagCount(this.PassedFlagCount() + 1);
						break;
					case GateCrossing.FlagPassed.FLAG_CRASHED_LEFT:
					case GateCrossing.FlagPassed.FLAG_CRASHED_RIGHT:
						Global.LogCategoryInfo(LogCat.PHYSICS, "Skicrash: flag" + this.NextFlagIndex2, null);
						this.SetStarted(true);
						break;
					case GateCrossing.FlagPassed.FLAG_MISSED_LEFT:
					case GateCrossing.FlagPassed.FLAG_MISSED_RIGHT:
						Global.LogCategoryInfo(LogCat.PHYSICS, string.Concat(new object[]
						{
							"flag missed: ",
							this.NextFlagIndex2,
							" ",
							flagPassed
						}), null);
						if (!((Skiing.SkierBase)this.game).IsStopped())
						{
							CheckpointEvent item = new CheckpointEvent(this.NextFlagIndex2, flagPassed == GateCrossing.FlagPassed.FLAG_MISSED_LEFT);
							this.events.Add(item);
							this.NextFlagIndex2++;
							this.SetDead(true);
							this.SetReversed(flagPassed == GateCrossing.FlagPassed.FLAG_MISSED_LEFT);
						}
						break;
					case GateCrossing.FlagPassed.FLAG_NOT_PASSED:
						break;
					}
				}
			}
		}

		/// <summary>The race events not handled yet, the flags of the track and how many were passed.</summary>
		public System.Collections.Generic.List<RaceEventBase> Events
		{
			get { return this.events; }
		}

		public System.Collections.Generic.List<GateCrossing> FlagIndexes
		{
			get { return this.flags; }
		}

		public int CountFlagsPassed()
		{
			return this.PassedFlagCount();
		}

		/// <summary>Every flag was passed: the run counts.</summary>
		public bool IsCompleted()
		{
			return this.CheckFlagCounts();
		}

		/// <summary>The run is over for good (disqualified): it stops running and is not rewound.</summary>
		public void Lock()
		{
			// SetStateValue also drops progress to 0.
			this.Finish();
			this.SetState(MiniModeBase.ModeState.Idle);
		}
	}
}
