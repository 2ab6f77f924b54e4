/*
 * Turns the game's state progress into an extra-time value. It then replays recorded key events
 * into the bonus fields, reading them 30% of the state value behind the current index, and adds
 * the rewind bonus on top. RewindState snapshots carry the rewind bonus, and applying one sets
 * restoreRequested so the next ReadBonusEvents seeks the event stream back before reading.
 */
namespace RaceControls
{
	public class RewindBehaviour : MiniModeBase
	{
		/// <summary>
		/// Set by RewindState.ApplyTo and cleared by the next ReadBonusEvents, which then seeks the
		/// round's key events back to the delayed index.
		/// </summary>
		public bool restoreRequested;
		protected float rewindBonus;
		
		public RewindBehaviour()
		{
		}
		
		public override MiniModeBase.ModeSnapshot CreateStateSnapshot()
		{
			return new RewindBehaviour.RewindState();
		}
		
		protected override void ClearBonuses()
		{
			base.ClearBonuses();
			this.rewindBonus = 0f;
		}
		
		protected override void ReadBonusEvents()
		{
			// Events are read 30% of the state value behind the current state index; a value of
			// 100 and an index of 250 give a delay of 30 and reads at index 220.
			int delay = (int)(((global::Skiing.SkierBase)this.game).GetStateValue() * 0.3f);
			float progress = ((global::Skiing.SkierBase)this.game).GetStateIndex() / ((global::Skiing.SkierBase)this.game).GetStateValue();
			float bonus = this.SineCurve(0.5f * (Achievements.MathUtil.g(progress) + Achievements.MathUtil.g(0.213f * progress)));
			bonus *= 0.3f;
			this.extraTime = bonus;
			if (this.restoreRequested)
			{
				this.restoreRequested = false;
				this.game.Session.CurrentRound().keyEvents.SeekEventBack(((global::Skiing.SkierBase)this.game).GetStateIndex() - delay);
			}
			int code;
			float value;
			bool hasEvent = this.game.Session.CurrentRound().keyEvents.ReadEvent(((global::Skiing.SkierBase)this.game).GetStateIndex() - delay, out code, out value);
			// Reads every event available at the delayed index; code 255 marks a rewind, codes 0
			// to 4 each set the bonus field they select, and other codes are ignored.
			while (hasEvent)
			{
				if (code != 255)
				{
					switch (code)
					{
					case 0:
						this.baseBonus = value;
						break;
					case 1:
						this.rewindBonus = value;
						break;
					case 2:
						this.progressBonus = value;
						break;
					case 3:
						if (global::App.Core.Global.IsRuntimeFlagEnabled(global::AppConfig.FeatureFlags.aCa))
						{
							this.extraBonus = value;
						}
						break;
					case 4:
						this.resetBonus = value;
						break;
					}
				}
				else
				{
					if (!this.AllowRewind)
					{
						this.SetStarted(true);
						global::App.Core.Global.LogError("Crash triggerd: found rewind char, but it is not allowed", null);
					}
				}
				hasEvent = this.game.Session.CurrentRound().keyEvents.ReadEvent(((global::Skiing.SkierBase)this.game).GetStateIndex() - delay, out code, out value);
			}
			this.extraTime += this.rewindBonus;
		}
		
		private float SineCurve(float t)
		{
			t = Achievements.MathUtil.A(t, -1f, 1f) * 3.14159274f * 0.5f;
			float result = Achievements.MathUtil.g(t);
			return result;
		}


		public class RewindState : MiniModeBase.ModeSnapshot
		{
			private float rewindBonus;
			
			public RewindState()
			{
			}
			
			public override void ApplyTo(MiniModeBase mode)
			{
				base.ApplyTo(mode);
				if (mode is RewindBehaviour)
				{
					RewindBehaviour rewind = mode as RewindBehaviour;
					rewind.rewindBonus = this.rewindBonus;
					rewind.restoreRequested = true;
				}
			}
			
			public override void CaptureFrom(MiniModeBase mode)
			{
				base.CaptureFrom(mode);
				if (mode is RewindBehaviour)
				{
					RewindBehaviour rewind = mode as RewindBehaviour;
					this.rewindBonus = rewind.rewindBonus;
				}
			}
		}
	}
}
