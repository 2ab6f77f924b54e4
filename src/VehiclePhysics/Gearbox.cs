/*
 * Gearbox node between an Engine source and its outputs. Update first runs automatic gear
 * selection, then passes the source's torque and speed through the current ratio from
 * Transmission; ComputeOutput applies the ratio the other way to the speed returned by the
 * outputs. Gear selection also drives the engine's clutch blend and reverse flag. Attach must
 * succeed first, because every ratio lookup goes through the Transmission it stores.
 */
namespace VehiclePhysics
{
	public class Gearbox : PoweredNode
	{
		private const float ShiftTimerDuration = 1.5f;
		private const float ClutchDelay = 0.1f;
		private Transmission transmission;
		public int GearIndex = 0;
		public bool AutoShift = true;
		private float clutchTimer = 0f;
		private float shiftTimer = 0f;

		public override float ComputeOutput(float timeStep)
		{
			// Neutral passes the source's speed straight back.
			if ( GearIndex == 0 )
			{
				return this.Source.Speed;
			}
			float speed = 0f;
			int count = 0;
			for ( int i = 0; i < this.Outputs.Length; i++ )
			{
				PoweredNode output = this.Outputs[i];
				if ( output != null )
				{
					speed += output.ComputeOutput( timeStep );
					count++;
				}
			}
			speed /= (float)count;
			this.Speed = speed;
			float ratio = transmission.GetGearRatio( GearIndex );
			float result = speed / ratio;
			return result;
		}

		public override bool Attach(VehicleBase vehicle)
		{
			if ( base.Attach( vehicle ) )
			{
				transmission = this.GetVehicle().Specs.Driveline;
			    // Attach fails when the vehicle specs have no Driveline.
			    return (transmission != null) ? true : false;
			}
			return false;
		}

		public override void Reset()
		{
			GearIndex = 0;
			clutchTimer = 0;
			shiftTimer = 0;
		}

		public override void Update(float timeStep)
		{
			if(Source == null)
			{
				return;
			}
			if ( this.AutoShift )
			{
				this.UpdateAutoShift(timeStep);
			}
			float ratio = transmission.GetGearRatio( GearIndex );
			if ( ratio != 0f )
			{
				// Reverse uses the negative ReverseOffset, so torque and speed change sign; in
				// neutral only Torque is cleared, and Speed keeps its last value.
				this.Torque = this.Source.Torque / ratio;
				this.Speed = this.Source.Speed * ratio;
			}
			else
			{
				this.Torque = 0f;
			}
			base.Update( timeStep );
		}

		private void SelectGear(int gear)
		{
			GearIndex = gear;
			// Selecting a gear starts the clutch delay that UpdateAutoShift counts down.
			clutchTimer = ClutchDelay;
			shiftTimer = ShiftTimerDuration;
		}

		private float GetGearTorque(int gear)
		{
			float ratio = transmission.GetGearRatio( gear );
			if ( ratio == 0f )
			{
				return 0f;
			}
			if ( Source == null || !(Source is Engine) )
			{
				return 0f;
			}
			Engine engine = Source as Engine;
			// Converts this node's speed back to the engine side through the candidate gear's
			// ratio, then reads the torque the engine would give at that rpm.
			float engineSpeed = this.Speed / ratio;
			float result = engine.GetTorque( engine.ToRpm( engineSpeed ) );
			return result;
		}

		private float GetGearFrictionTorque(int gear)
		{
			float friction = 0f;

			float ratio = transmission.GetGearRatio( gear );
			if ( ratio == 0f )
			{
				return 0f;
			}
			float result = this.Torque * friction / ratio;
			return result;
		}

		private void UpdateAutoShift(float timeStep)
		{
			if ( Source == null || !( Source is Engine ) )
			{
				return;
			}
			var engine = Source as Engine;
			EngineCurve curve = engine.Curve;
			if ( curve == null )
			{
				return;
			}
			if ( this.GearIndex < 0 )
			{
				engine.IsReversing = true;
				return;
			}
			engine.IsReversing = false;
			if ( 0f < this.clutchTimer )
			{
				// Holds the engine decoupled for ClutchDelay, then reconnects it with BlendFactor
				// 1; at timeStep 0.02 this takes about five calls.
				engine.BlendFactor = 0f;
				this.clutchTimer -= timeStep;
				if ( this.clutchTimer <= 0f )
				{
					engine.BlendFactor = 1f;
				}
			}
			if ( engine.IsConnected() )
			{
				return;
			}
			if ( this.shiftTimer > 0f )
			{
				this.shiftTimer -= timeStep;
			}
			// Pulling away from neutral with throttle selects first gear and ends the call.
			if ( engine.Throttle > 0f && this.GearIndex == 0 )
			{
				this.SelectGear( 1 );
				return;
			}
			bool shiftedUp = false;
			bool repeatUp;
			do
			{
				repeatUp = false;
				if ( this.GearIndex < this.transmission.GetGearCount() && engine.Throttle > 0f && this.Torque > 0f )
				{
					int currentGear = this.GearIndex;
					int nextGear = currentGear + 1;
					float nextTorque = this.GetGearTorque( nextGear );
					float currentTorque = this.GetGearTorque( currentGear );
					float nextSpeed = this.Speed / this.transmission.GetGearRatio( nextGear );
					float nextRpm = engine.ToRpm( nextSpeed );
					// Both torques are divided once more by their own ratio before they are
					// compared.
					nextTorque /= this.transmission.GetGearRatio( nextGear );
					currentTorque /= this.transmission.GetGearRatio( currentGear );
					// Shifts up at most one gear per call, and only when the next gear keeps the
					// rpm at or above MinSpeed.
					if ( nextTorque > currentTorque && nextRpm >= curve.MinSpeed )
					{
						this.GearIndex = nextGear;
						shiftedUp = true;
						this.shiftTimer = 1.5f;
					}
				}
			}
			while ( repeatUp );
			if ( !shiftedUp )
			{
				bool repeatDown;
				do
				{
					repeatDown = false;
					if ( this.GearIndex > 1 )
					{
						int currentGear = this.GearIndex;
						int previousGear = currentGear - 1;
						float previousTorque = this.GetGearTorque( previousGear );
						float currentTorque = this.GetGearTorque( currentGear );
						float previousSpeed = this.Speed / this.transmission.GetGearRatio( previousGear );
						float previousRpm = engine.ToRpm( previousSpeed );
						previousTorque /= this.transmission.GetGearRatio( previousGear );
						currentTorque /= this.transmission.GetGearRatio( currentGear );
						// Downshifts can repeat within one call while the lower gear compares
						// better and its rpm stays at or below ShiftUpSpeed; they stop at first
						// gear.
						if ( previousTorque > currentTorque && previousRpm <= curve.ShiftUpSpeed )
						{
							this.GearIndex = previousGear;
							repeatDown = true;
							this.shiftTimer = 0.75f;
						}
					}
				}
				while ( repeatDown );
			}
		}
	}
}
