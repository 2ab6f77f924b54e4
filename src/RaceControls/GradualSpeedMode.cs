/*
 * Varies ride speed over the run. ResetState nudges speedFactor and its upper bound on each call.
 * Update then scales the track's three ride values by speedFactor, weighting ThirdValue by 0.5,
 * SecondValue by 0.1 and FirstValue by 0.8.
 */
using App.Core;
using Magic.Game.Common.User;

namespace RaceControls

{
	public class GradualSpeedMode : MiniModeBase
	{
		private const float Variation = 0.1f;
		
		private int activeFrames;
		
		private float speedFactor = 1f;
		
		private float speedFactorLimit = 1f;
		
		public GradualSpeedMode()
		{
		}
		
		public override void ResetState()
		{
			base.ResetState();
			float num = this.game.EnableRagdoll();
			// The base step is 0.001, lowered by EnableRagdoll()*0.0002. When a run of N IsActive2
			// calls ends, it costs N*0.001 once, and N*0.0001 comes off the limit.
			float num2 = 0.001f - (float)num * 0.002f * 0.1f;
			if (this.game.IsActive2())
			{
				this.activeFrames++;
			}
			else if (this.activeFrames > 0)
			{
				float num3 = (float)this.activeFrames;
				num2 -= num3 * 0.001f;
				this.speedFactorLimit = Achievements.MathUtil.b(0.3f, this.speedFactorLimit - num3 * 0.0001f);
				this.activeFrames = 0;
			}
			this.speedFactorLimit = Achievements.MathUtil.b(0.3f, this.speedFactorLimit - (float)num * 1E-05f);
			this.speedFactor = Achievements.MathUtil.A(this.speedFactor + num2, 0f, this.speedFactorLimit);
		}
		
		public override void Update()
		{
			base.Update();
			float num = 0.5f;
			float num2 = 0.1f;
			float num3 = 0.8f;
			SkiSettings b = this.game.Session.GetTrack();
			// At speedFactor 0 the values are 50%, 90% and 20% of the track's; at 1 they are
			// unchanged.
			this.rideSettings.ThirdValue = (int)((float)b.ThirdValue * (1f - num + this.speedFactor * num));
			this.rideSettings.SecondValue = (int)((float)b.SecondValue * (1f - num2 + this.speedFactor * num2));
			this.rideSettings.FirstValue = (int)((float)b.FirstValue * (1f - num3 + this.speedFactor * num3));
			this.SetItemsEnabled(true);
		}
	}
}
