/*
 * Drivetrain node that averages its outputs' speeds on the way back up. On the way down it scales
 * the source's torque and speed by Ratio2 and adds a Coupling share of that torque to each tyre
 * output.
 */
using UnityEngine;

namespace Http
{
	public class Differential : VehiclePhysics.PoweredNode
	{
		public float Ratio2 = 1f;
		public bool Engaged = false;
		public bool Locked = false;
		public float MaxAngle;

		public override float ComputeOutput(float timeStep)
		{
			float speed = 0f;
			int count = 0;
			for ( int i = 0; i < this.Outputs.Length; i++ )
			{
				VehiclePhysics.PoweredNode output = this.Outputs[i];
				if ( output != null )
				{
					speed += output.Speed;
					count++;
				}
			}
			// Only non-null outputs are counted, so a single connected tyre passes its speed
			// through unchanged.
			speed /= (float)count;
			this.Speed = speed;
			float result = speed / this.Ratio2;
			return result;
		}

		public override void Update(float timeStep)
		{
			// With Ratio2 = 2, a source torque of 100 becomes 50 and a source speed of 10 becomes
			// 20.
			this.Torque = this.Source.Torque / this.Ratio2;
			this.Speed = this.Source.Speed * this.Ratio2;
			for ( int i = 0; i < this.Outputs.Length; i++ )
			{
				VehiclePhysics.PoweredNode output = this.Outputs[i];
				if ( output != null )
				{
					VehiclePhysics.TyreModelBase tyre = output as VehiclePhysics.TyreModelBase;
					if ( tyre != null )
					{
						float share = this.Torque * tyre.Coupling;
						// Adds rather than assigns, so each tyre's Torque builds up across calls
						// until something else resets it; with Coupling 0.5 on both tyres, each
						// gets half.
						tyre.Torque += share;
					}
				}
			}
		}

		public float IsConnected()
		{
			// Multiplies by π/180, converting degrees to radians, and then by MaxAngle:
			// SteeringAngle 0.5 with MaxAngle 30 gives about 0.26.
			float result = this.GetVehicle().SteeringAngle * 0.017453292f * this.MaxAngle;
			return result;
		}

		public void ConnectOutputs(VehiclePhysics.TyreModelBase left, VehiclePhysics.TyreModelBase right)
		{
			this.ConnectOutput( 0, left );
			this.ConnectOutput( 1, right );
		}
	}

}
