/*
 * Gear ratio table with mode and shift-state enums; Gearbox reads ratios by gear index.
 */
using System.Collections.Generic;

namespace VehiclePhysics
{
	public class Transmission
	{
		public enum GearMode
		{
			Neutral,
			Drive,
			Reverse
		}
		public enum ShiftState
		{
			Idle,
			Engaging,
			Engaged,
			Slipping,
			StaticFront
		}
		public float BaseRatio = 1f;
		public float EfficiencyLoss = 0.2388f;
		public List<float> GearRatios = new List<float>();
		public float ReverseRatio = 0.2857143f;
		public GearMode Mode = GearMode.Neutral;
		public float ReverseOffset = -0.34f;

		public ShiftState State;

		public int GetGearCount()
		{
			return this.GearRatios.Count;
		}

		/// <summary>
		/// Negative gears return ReverseOffset, gear 0 or an empty table returns 0 for neutral, and
		/// gear n reads GearRatios[n - 1], so gear 2 reads index 1.
		/// </summary>
		public float GetGearRatio(int gear)
		{
			if ( 0 > gear )
			{
				return this.ReverseOffset;
			}
			if ( this.GearRatios.Count == 0 || gear == 0 )
			{
				return 0f;
			}
			return this.GearRatios[gear - 1];
		}
	}
}
