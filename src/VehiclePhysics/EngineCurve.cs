/*
 * Engine torque curve held as parallel lists of rpm and torque points, plus limits and drivetrain
 * constants read by Engine and Gearbox. Interpolate uses FindSegment to bracket an rpm, then
 * blends linearly between the two points and holds the end values outside the range.
 */
using System;
using System.Collections.Generic;

namespace VehiclePhysics
{
	public class EngineCurve
	{
		public float MinSpeed = 500f;
		public List<float> RpmPoints = new List<float>();
		public List<float> TorquePoints = new List<float>();
		public float MaxSpeed = 6000f;
		public float ShiftUpSpeed = 4500f;
		public float Inertia = 160f;

		public float FinalDrive = 4f;
		public float Efficiency = 1f;

		public float EngineBrake = 0.08f;

		public float GetPeakRpm()
		{
			float peakTorque = 0f;
			float result = 0f;
			for ( int i = 0; i < this.RpmPoints.Count; i++ )
			{
				// The strict comparison keeps the first of equal peaks; the result stays 0 when no
				// torque is positive.
				if ( peakTorque < this.TorquePoints[i] )
				{
					peakTorque = this.TorquePoints[i];
					result = this.RpmPoints[i];
				}
			}
			return result;
		}

		public float Interpolate(float rpm)
		{
			int index, indexPlusOne;
			this.FindSegment( out index, out indexPlusOne, rpm );
			// Below the first point or above the last, both indices match and the end torque is
			// returned as is.
			if ( index == indexPlusOne )
			{
				return this.TorquePoints[index];
			}
			index = ( ( index >= this.RpmPoints.Count ) ? ( this.RpmPoints.Count - 1 ) : index );
			indexPlusOne = ( ( indexPlusOne >= this.RpmPoints.Count ) ? ( this.RpmPoints.Count - 1 ) : indexPlusOne );
			float lowRpm = this.RpmPoints[index];
			float highRpm = this.RpmPoints[indexPlusOne];
			float lowTorque = this.TorquePoints[index];
			float highTorque = this.TorquePoints[indexPlusOne];
			float t;
			if ( lowRpm == highRpm )
			{
				t = 0f;
			}
			else
			{
				// Points (1000, 200) and (3000, 300) at rpm 2000 give t = 0.5 and torque 250.
				t = (rpm - lowRpm) / (highRpm - lowRpm);
				t = Achievements.MathUtil.C( 1f, t );
				t = Achievements.MathUtil.b( 0f, t );
			}
			float result = lowTorque * (1f - t) + highTorque * t;
			return result;
		}

		public bool FindSegment(out int lower, out int upper, float rpm)
		{
			int i;
			int count;
			// Needs RpmPoints in ascending order and at least one point. An rpm equal to a point
			// moves past it, so 3000 in [1000, 3000, 5000] selects indices 1 and 2 with t = 0.
			for (count = this.RpmPoints.Count, i = 0; i < count; i++ )
			{
				if ( rpm < this.RpmPoints[i] )
				{
					break;
				}
			}
			if ( i == 0 )
			{
				lower = i;
				upper = i;
			}
			else if ( i >= count )
			{
				lower = count - 1;
				upper = count - 1;
			}
			else
			{
				lower = i - 1;
				upper = i;
			}
			return true;
		}
	}
}
