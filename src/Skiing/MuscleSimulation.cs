using Achievements;

namespace Skiing
{
	// The give of the skier's body over his skis: the upper body lags behind the rig's accelerations on a
	// damped spring (an offset from the rig that springs back), so that the model leans into turns and sinks
	// on landings.
	public class MuscleSimulation
	{
		private const float Stiffness = 60f;
		private const float Damping = 12f;
		private const float MaxOffset = 0.25f;

		private MuscleState state;

		public struct MuscleState
		{
			public Vec3 Offset;
			public Vec3 OffsetVelocity;
		}

		public Vec3 Offset { get { return state.Offset; } }

		// the body rests on the rig again
		public void Reset()
		{
			state.Offset = Vec3.Zero;
			state.OffsetVelocity = Vec3.Zero;
		}

		// one step of dt under an acceleration of the rig: the body is pushed the other way and springs back
		public void Step(Vec3 acceleration, float dt)
		{
			// Unit mass. Velocity is updated first, and the offset then moves with the new
			// velocity (semi-implicit Euler).
			Vec3 force = acceleration * -1f - state.Offset * Stiffness - state.OffsetVelocity * Damping;
			state.OffsetVelocity += force * dt;
			state.Offset += state.OffsetVelocity * dt;
			float length = state.Offset.Magnitude();
			if (length > MaxOffset)
			{
				// Clamped back onto MaxOffset with the velocity dropped: length 0.5 is scaled by
				// 0.5 to 0.25.
				state.Offset = state.Offset * (MaxOffset / length);
				state.OffsetVelocity = Vec3.Zero;
			}
		}

		public MuscleState Capture()
		{
			return state;
		}

		public void Restore(MuscleState saved)
		{
			state = saved;
		}
	}
}
