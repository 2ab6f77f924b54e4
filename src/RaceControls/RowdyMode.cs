/*
 * Turns off gate crash checks and flag counting, runs only the clock on Update, and lowers the
 * crash-map limit to 0.4.
 */
using App.Core;
using Magic.Game.Common.User;

namespace RaceControls

{
	// Rowdy
	public class RowdyMode : MiniModeBase
	{
		public RowdyMode()
		{
			this.crashLimit = 0.4f;
		}
		
		public override bool CheckCrash()
		{
			return false;
		}
		
		public override bool CheckFlagCounts()
		{
			return true;
		}
		
		public override void Update()
		{
			this.UpdateClock();
		}
		
		public override float GetTrackProgress()
		{
			return this.game.TrackSpline.a(this.game.ReapplyDress(), false);
		}
	}
}
