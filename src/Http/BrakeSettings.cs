/*
 * Shared brake parameters read by Brake.ComputeTorque: FrontBias is the front share and MaxTorque
 * the scale.
 */
namespace Http
{
	public class BrakeSettings
	{
		public float FrontBias = 0.6f;
		public float MaxTorque = 4000f;
	}
}
