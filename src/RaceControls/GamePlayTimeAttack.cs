/*
 * Runs a countdown race. Start loads the track's bonus times from the mini-mode config and seeds
 * the remaining time with the first one, and UpdateClock counts remaining time down and elapsed
 * time up. TryPassTimeFlag records a split at each checkpoint and adds that checkpoint's bonus,
 * scaled down by laps done and by how long the checkpoint took. When the remaining time runs out,
 * the final time is stored and compared with the best result, and the mode is failed and stopped.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace RaceControls
{
	public class TimeAttackMode : MiniModeBase
	{
		private readonly List<float> bonusTimes = new List<float>();
		
		/// <summary>
		/// Counts down from 240 between checkpoints and is reset to 240 at each one; its share of
		/// 240 scales the bonus, so a checkpoint reached 60 units after the last gives a factor of
		/// 0.75, and beyond 240 units the factor turns negative.
		/// </summary>
		private float checkpointTimer = 240f;
		
		private float elapsedTime;
		
		private float remainingTime;
		
		private int lapCount;

		private float displayTimer;
		
		private int lastCountdownSecond = -1;
		
		protected string trackName;

		private float penaltyFactor;
		
		public TimeAttackMode(string trackName)
		{
			this.trackName = trackName;
		}
		
		public override MiniModeBase.ModeSnapshot CreateStateSnapshot()
		{
			return new TimeAttackMode.TimeAttackState();
		}

		public override MiniModeBase.ResultKind GetResultKind()
		{
			return MiniModeBase.ResultKind.None;
		}

		/// <summary>
		/// Takes the highest Points among the course's active results, or 0 when there are none,
		/// which UpdateClock treats as nothing to compare with.
		/// </summary>
		protected override void ComputeBestTime()
		{
			this.bestFinishTime = 0;
			foreach (Achievements2.GhostData.Ghost ghost in this.course.activeResults)
			{
				if (ghost.Entry.Points > this.bestFinishTime)
				{
					this.bestFinishTime = ghost.Entry.Points;
				}
			}
		}

		protected override void Start()
		{
			base.Start();
			XmlGameMiniModes xmlGameMiniModes = global::App.Configuration.AppConfig2.GetSection<XmlGameMiniModes>();
			if (xmlGameMiniModes == null)
			{
				global::App.Core.Global.LogError("GamePlayTimeAttack: could not load XmlGameMiniModes", null);
				return;
			}
			foreach (XmlGameMiniModes.TimeAttackInfo info in xmlGameMiniModes.TimeAttack)
			{
				if (info.TrackName.Equals(this.trackName, StringComparison.InvariantCultureIgnoreCase))
				{
					foreach (XmlGameMiniModes.TimeAttackItem item in info.TimeAttackItems)
					{
						this.bonusTimes.Add(item.BonusTime);
					}
					break;
				}
			}
			// With no bonus times, remainingTime stays 0, so the first UpdateClock ends the run.
			if (this.bonusTimes.Count <= 0)
			{
				global::App.Core.Global.LogWarning("GamePlayTimeAttack: no bonus times found for " + this.trackName, null);
				return;
			}
			this.remainingTime = this.bonusTimes[0];
			this.penaltyFactor = xmlGameMiniModes.TimeAttackPenaltyFactor;
		}

		public override bool CheckFlagCounts()
		{
			return true;
		}
		
		protected override bool TryPassTimeFlag()
		{
			float flagTime = this.flagTimes[this.NextTimeIndex2];
			if (this.game.GetTrackPosition() >= flagTime)
			{
				// Share of this frame's movement that lay before the flag, scaled by the clock
				// step and added to the clock time; clock 12.5 and an overshoot of 0.01 give a
				// split of 12510 ms.
				float fraction = (flagTime - this.game.GetPreviousTrackPosition()) / (this.game.GetTrackPosition() - this.game.GetPreviousTrackPosition());
				float overshoot = this.clock.GetUnitScale() * fraction;
				float clockTime = this.clock.GetElapsedTime();
				int splitTime = (int)((clockTime + overshoot) * 1000f);
				this.game.Session.CurrentRound().checkPointTimes.Add(splitTime);
				this.NextTimeIndex2++;
				this.checkpointTimer -= overshoot;
				float factor = (float)((double)this.checkpointTimer / 240.0);
				this.checkpointTimer = 240f;
				global::App.Core.Global.LogCategoryMessage(LogCat.GAMEPLAY, "CurrentCheckpiont: " + this.NextTimeIndex2);
				// There must be one bonus time more than flags: index 0 seeds the countdown and
				// index i+1 rewards flag i. This keeps the lookup below in range, since
				// NextTimeIndex2 is at most the flag count here.
				if (this.flagTimes.Count != this.bonusTimes.Count - 1)
				{
					global::App.Core.Global.LogError(string.Concat(new string[]
					{
						"Checkpoints.Count != mBonusTimes.Count-1: ",
						"CP: ",
						this.flagTimes.Count.ToString(),
						", BT: ",
						this.bonusTimes.Count.ToString()
					}), null);
					return false;
				}
				// Each finished lap cuts the bonus by penaltyFactor; a base of 10, two laps, a
				// factor of 0.1 and a timer factor of 0.75 give 10 × 0.8 × 0.75 = 6.
				float bonus = this.bonusTimes[this.NextTimeIndex2] * (1f - (float)this.lapCount * this.penaltyFactor) * factor;
				global::App.Core.Global.LogCategoryInfo(LogCat.GAMEPLAY, string.Concat(new object[]
				{
					"checkpoint: ",
					this.NextTimeIndex2,
					", remaining time = ",
					this.remainingTime,
					", got time bonus ",
					bonus
				}), null);
				this.displayTimer = 4f;
				global::App.Core.Global.LogCategoryInfo(LogCat.GAMEPLAY, "remaining time was: " + this.remainingTime, null);
				this.remainingTime += bonus;
				bool lapCompleted = false;
				// Passing the last flag completes a lap: flag, marker and window indices return to
				// 0, and the lap count that drives the penalty rises.
				if (this.NextTimeIndex2 >= this.flagTimes.Count)
				{
					lapCompleted = true;
					this.game.PlaceAndAnimate(10f, false);
					this.NextTimeIndex2 = 0;
					this.NextFlagIndex2 = 0;
					this.flagWindowStart = 0;
					this.NextMarkerIndex = 0;
					this.lapCount++;
				}
				this.events.Add(new StateEvent
				{
					Value = bonus,
					Flagged = lapCompleted
				});
				return true;
			}
			return false;
		}
		
		protected override void TryAddMarker()
		{
		}
		
		protected override void UpdateClock()
		{
			float dt = this.clock.GetUnitScale();
			this.checkpointTimer -= dt;
			this.elapsedTime += dt;
			if (this.displayTimer > 0f)
			{
				this.displayTimer -= dt;
			}
			if (this.remainingTime > 0f)
			{
				this.remainingTime -= dt;
			}
			// In the last five seconds the display timer is held at 5, and the countdown is logged
			// once per change of whole second, rounded up, so 4.2 logs as 5.
			if (this.remainingTime <= 5f)
			{
				int seconds = (int)Mathf.Ceil(this.remainingTime);
				if (seconds != this.lastCountdownSecond)
				{
					global::App.Core.Global.LogCategoryInfo(LogCat.GAMEPLAY, string.Concat(new object[]
					{
						"remaining time: ",
						this.remainingTime,
						", seconds: ",
						seconds
					}), null);
				}
				this.lastCountdownSecond = seconds;
				this.displayTimer = 5f;
			}
			this.clockValue = this.remainingTime;
			if (this.remainingTime <= 0f)
			{
				this.displayTimer = 10f;
				// remainingTime is at or below zero here, so adding it removes the last step's
				// overrun; elapsed 90.3 and remaining -0.02 give 90280 ms.
				this.game.Session.CurrentRound().finalTime = (int)((this.elapsedTime + this.remainingTime) * 1000.0);
				global::App.Core.Global.LogCategoryInfo(LogCat.GAMEPLAY, "finaltime = " + (int)((this.elapsedTime + this.remainingTime) * 1000.0), null);
				int difference = this.game.Session.CurrentRound().finalTime - this.bestFinishTime;
				// Since the best time is the highest result, finishResult is 1 when there is none
				// or this run reaches at least that value.
				if (this.bestFinishTime == 0 || difference >= 0)
				{
					this.finishResult = 1;
				}
				else
				{
					this.finishResult = 0;
				}
				this.events.Add(new PauseEvent());
				this.ClearBonuses();
				this.SetFailed(true);
				this.SetStopped(true);
			}
		}

		/// <summary>
		/// Holds only the per-run counters; the bonus list, penalty factor and track name come from
		/// Start and are not captured.
		/// </summary>
		public class TimeAttackState : MiniModeBase.ModeSnapshot
		{
			private float elapsedTime;

			private float checkpointTimer;

			private float remainingTime;

			private int lastCountdownSecond;

			private int lapCount;
			
			private float displayTimer;
			
			public TimeAttackState()
			{
			}
			
			public override void ApplyTo(MiniModeBase mode)
			{
				base.ApplyTo(mode);
				if (mode is TimeAttackMode)
				{
					TimeAttackMode timeAttack = mode as TimeAttackMode;
					timeAttack.elapsedTime = this.elapsedTime;
					timeAttack.checkpointTimer = this.checkpointTimer;
					timeAttack.remainingTime = this.remainingTime;
					timeAttack.lastCountdownSecond = this.lastCountdownSecond;
					timeAttack.lapCount = this.lapCount;
					timeAttack.displayTimer = this.displayTimer;
				}
			}
			
			public override void CaptureFrom(MiniModeBase mode)
			{
				base.CaptureFrom(mode);
				if (mode is TimeAttackMode)
				{
					TimeAttackMode timeAttack = mode as TimeAttackMode;
					this.elapsedTime = timeAttack.elapsedTime;
					this.checkpointTimer = timeAttack.checkpointTimer;
					this.remainingTime = timeAttack.remainingTime;
					this.lastCountdownSecond = timeAttack.lastCountdownSecond;
					this.lapCount = timeAttack.lapCount;
					this.displayTimer = timeAttack.displayTimer;
				}
			}
		}
	}
}
