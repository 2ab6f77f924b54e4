/*
 * Turns brake input into torque using attached BrakeSettings, split between front and rear by
 * FrontBias; without settings it returns zero.
 */
namespace Http
{
	public class Brake
	{
		private BrakeSettings settings;
		public bool IsFront = true;

		public float ComputeTorque(float input, float secondary)
		{
			if ( this.settings != null )
			{
				float bias = ( this.IsFront ? this.settings.FrontBias : ( 1f - this.settings.FrontBias ) );

                // With the defaults and full input, the front gives 4000 * 2 * 0.6 = 4800 and the
                // rear 3200, together twice MaxTorque.
                float torque = this.settings.MaxTorque * 2f * bias * input;
                return torque;
            }
		    return 0f;
		}

		public bool Detach()
		{
			this.settings = null;
			return true;
		}

		public bool Attach(BrakeSettings brakeSettings)
		{
			this.settings = brakeSettings;
			return true;
		}
	}
}
