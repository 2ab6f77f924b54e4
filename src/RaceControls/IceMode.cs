/*
 * Triples speedScale and lowers positive boost-map values by 0.25, passing the result with 0 to
 * MathUtil.b.
 */
using App.Core;
using Magic.Game.Common.User;

namespace RaceControls

{
	public class IceMode : MiniModeBase
	{
		public IceMode()
		{
			this.speedScale = 3f;
		}
		
		public override float GetBoostValue()
		{
			float num = base.GetBoostValue();
			if (num > 0f)
			{
				num = Achievements.MathUtil.b(0f, num - 0.25f);
			}
			return num;
		}
	}
}
