/*
 * Plain container of wheel and suspension parameters with default values; it has no behaviour of
 * its own.
 */
using System;

namespace Http
{
	public class WheelSettings
	{
		public float Stiffness = 6f;
		public float Travel = 0.3f;
		public float Damping = 0.1f;
		public float Bias = -0.2f;
		public Achievements.Vec3 Anchor = Achievements.Vec3.Zero;
		public Achievements.Vec3 Axis = Achievements.Vec3.Zero;
		public float Span = 1.8f;
	}
}
