/*
 * Tyre coefficients with defaults, plus a force helper built on Achievements.MathUtil.
 */
namespace VehiclePhysics
{
	public class TireModel
	{
		public float LateralStiffness = 25943f;
		public float PeakSlip = 1f;
		public float PeakForce = 3000f;

		public float ShapeFactor = 1.2f;

		public float LongitudinalStiffness = 25943f;
		public float Curvature = 2.8f;
		public float Asymmetry = -0.2f;
		public float ForceScale = 1.5f;
		public float SlipThreshold = 0.00005f;
		public float ComputeForce(float value, float scale, float blend)
		{
			// Normalises value by scale, mixes it through MathUtil.b weighted by blend, then
			// rescales; scale must be nonzero.
			float ratio = value / scale;
			float result = scale * Achievements.MathUtil.b( ratio - blend * ( ratio - Achievements.MathUtil.b( ratio ) ) );
			return Achievements.MathUtil.g( result );
		}
	}
}
