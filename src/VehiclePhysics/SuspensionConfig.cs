/*
 * Spring and damper values read by Wheel.Update; RestLength must be nonzero there.
 */
namespace VehiclePhysics
{
	public class SuspensionConfig
	{
		public float MaxForce;
		public float SpringStiffness = 49000f;
		public float CompressionDamping = 6000f;
		public float ReboundDamping = 6000f;
		public float RestLength = 0.45f;
	}
}
