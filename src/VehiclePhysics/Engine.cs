/*
 * Drivetrain node that drives its outputs from an EngineCurve. Update turns throttle into torque,
 * advances AngularVelocity unless a blend is running, sets the output Torque and pushes down to
 * the outputs. ComputeOutput reads the speed coming back from the outputs and, during a shift
 * started by BeginShift, blends it in until BlendFactor reaches 1. Attach must succeed first,
 * because both paths read Curve.
 */
using UnityEngine;

namespace VehiclePhysics
{
	public class Engine : PoweredNode
	{
		public float BlendFactor = 0f;
		public EngineCurve Curve;
		public float AngularVelocity = 0f;
		private float overSpeedThreshold = 0f;
		private float overSpeedDuration = 0f;
		private bool overSpeed = false;
		public bool IsReversing = false;
		public bool IsLimited = false;
		public float Throttle = 0f;

		/// <summary>
		/// True while a shift started by BeginShift is in progress; Gearbox skips gear selection
		/// during that time.
		/// </summary>
		public bool IsConnected()
		{ return overSpeed; }

		public override float ComputeOutput(float timeStep)
		{
			float speed = 0f;
			int count = 0;
			if ( this.BlendFactor == 0f && !this.overSpeed )
			{
				this.AngularVelocity = Achievements.MathUtil.b( this.AngularVelocity, this.Curve.MinSpeed );
				return this.FromRpm( this.AngularVelocity );
			}
			for ( int i = 0; i < this.Outputs.Length; i++ )
			{
				PoweredNode output = Outputs[i];
				if ( output != null )
				{
					speed += output.ComputeOutput( timeStep );
					count++;
				}
			}
			speed /= count;
			float rpm = ToRpm( speed );
			if ( this.overSpeed )
			{
				float blend = this.BlendFactor;
				// Mixes the output-derived rpm with the held value: at BlendFactor 0.25, the
				// result is one quarter output and three quarters engine.
				rpm = rpm * blend + this.AngularVelocity * ( 1f - blend );
				if ( rpm > overSpeedThreshold || this.Throttle == 0f )
				{
					float rate = 40f;
					// The blend advances by timeStep * 40 / overSpeedDuration: with duration 2 and
					// timeStep 0.01 it adds 0.2 per call, so starting from 0 it ends the shift
					// after about five calls.
					float duration = this.overSpeedDuration / rate;
					blend += 1f / duration * timeStep;
					this.BlendFactor = blend;
					if ( blend >= 1f )
					{
						this.overSpeed = false;
					}
				}
			}
			this.Speed = speed;
			AngularVelocity = Achievements.MathUtil.b( rpm, this.Curve.MinSpeed );
			this.Speed = this.FromRpm( this.AngularVelocity );
			return speed;
		}

		public override bool Attach(VehicleBase vehicle)
		{
			bool attached = base.Attach( vehicle );
			if ( !attached )
			{
				return false;
			}
			this.Curve = vehicle.Specs.Powertrain;
			if ( this.Curve == null )
			{
				App.Core.Global.Fail( "Wheeled vehicle data has no engine part" );
				return false;
			}
			return true;
		}

		public override void Reset()
		{
			this.Throttle = 0f;
			this.BlendFactor = 0f;
			this.AngularVelocity = 0f;
			this.overSpeed = false;
			this.overSpeedThreshold = 0f;
			this.overSpeedDuration = 0f;
			this.IsReversing = false;
			this.IsLimited = false;
			base.Reset();
		}

		public override void Update( float timeStep )
		{
			float torque = 0f;
			float limit = 1f;
			if ( this.IsLimited )
			{
				limit = 0.9f;
			}
			// With IsLimited set, a MaxSpeed of 6000 cuts torque only once AngularVelocity passes
			// about 6667.
			if ( AngularVelocity * limit < Curve.MaxSpeed )
			{
				torque = this.GetTorque( AngularVelocity ) * this.Throttle;
			}
			float inverseDrive = 1f / Curve.FinalDrive;
			float inverseEfficiency = 1f / Curve.Efficiency;
			float inertia = this.Curve.Inertia;
			// Inertia acts as a fixed loss, and the change is not scaled by timeStep: torque 300,
			// Inertia 160, FinalDrive 4 and Efficiency 1 give +35 per Update, and no throttle
			// gives -40.
			float delta = ( torque - inertia ) * inverseDrive * inverseEfficiency;
			float newVelocity = AngularVelocity + delta;
			if ( this.overSpeed || this.IsReversing )
			{
				float limitedVelocity = AngularVelocity * limit;
				// While shifting or reversing, revs above ShiftUpSpeed under throttle are pinned
				// to ShiftUpSpeed.
				if ( limitedVelocity > Curve.ShiftUpSpeed && this.Throttle > 0f )
				{
					AngularVelocity = Curve.ShiftUpSpeed;
					newVelocity = Curve.ShiftUpSpeed;
				}
			}
			if ( newVelocity < AngularVelocity )
			{
				// Engine braking applies only above 5 km/h; below that, Torque keeps its previous
				// value. AngularVelocity 3000 with EngineBrake 0.08 gives -240.
				if ( Achievements.MathUtil.Abs( this.GetVehicle().SpeedKmh ) > 5f )
				{
					this.Torque = -AngularVelocity * Curve.EngineBrake;
				}
			}
			else
			{
				this.Torque = ( ( inertia > torque ) ? 1f : torque );
			}
			// During a blend, ComputeOutput sets AngularVelocity, so the value computed here is
			// dropped.
			if ( this.BlendFactor == 0f)
			{
				AngularVelocity = newVelocity;
				this.Speed = this.FromRpm( AngularVelocity );
			}
			base.Update( timeStep );
		}

		/// <summary>
		/// Clears the shift state set by BeginShift, as Reset also does.
		/// </summary>
		public void GetInverseRatio()
		{
			this.overSpeed = false;
			this.overSpeedThreshold = 0f;
			this.overSpeedDuration = 0f;
		}

		public float ToRpm(float angularSpeed)
		{
			float rpm = angularSpeed * 60f / 6.2831855f;
			return rpm;
		}

		public float GetTorque(float rpm)
		{
			if ( this.Curve != null )
			{
				float factor = 1f;
				if ( this.IsLimited )
				{
					// Limited mode reads the curve at 90% of the rpm and doubles the result, so
					// 5000 looks up 4500.
					rpm *= 0.9f;
					factor = 2f;
				}
				factor *= this.Curve.Interpolate( rpm );
				return factor;
			}
			return 0f;
		}

		public void BeginShift(float threshold, float duration)
		{
			this.overSpeed = true;
			this.overSpeedThreshold = threshold;
			this.overSpeedDuration = duration;
		}

		private float FromRpm(float rpm)
		{
			float angularSpeed = rpm * 6.2831855f / 60f;
			return angularSpeed;
		}
	}
}
