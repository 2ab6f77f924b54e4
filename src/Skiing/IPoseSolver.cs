using Achievements;

namespace Skiing
{
	// A pose joint between two rigid bodies: a frame fixed on the first body (kB, kA in that body's frame) and a
	// frame fixed on the second (kb, ka in its frame) are pulled onto each other. kc limits how far the joint
	// may pull within one step: along each axis of the first body's frame (0, 1, 2, in metres) and in turning
	// (3, in radians); float.MaxValue pulls all the way. Each SolveStep (iteration k of l) moves the bodies' poses
	// by a share of what is left; ApplyPose then hands the step's moves on to the bodies' momenta, so that their
	// velocities follow the pose (to be called once the bodies have moved over the step).
	public class IPoseSolver
	{
		public RigidBody Kx;             // the first body (the rig the limb hangs on)

		public RigidBody KY;             // the second body (the limb segment's)

		public bool KZ = true;           // whether the joint acts

		public bool kC;                  // whether the first body gives way too (by its share of the inverse masses)

		public float[] kc = new float[] { float.MaxValue, float.MaxValue, float.MaxValue, float.MaxValue };

		public Vec3 kB;                  // the joint's position on the first body, in its frame

		public Matrix3 kA = Matrix3.Identity();   // the joint's orientation on the first body

		public Vec3 kb;                  // the joint's position on the second body, in its frame

		public Matrix3 ka = Matrix3.Identity();   // the joint's orientation on the second body

		private readonly float[] pulled = new float[4];

		private Vec3 movedFirst;

		private Vec3 movedSecond;

		private Vec3 turnedFirst;

		private Vec3 turnedSecond;

		protected IPoseSolver()
		{
		}

		public IPoseSolver(RigidBody first, RigidBody second, Vec3 positionOnFirst, Vec3 positionOnSecond, bool firstGivesWay)
		{
			this.Kx = first;
			this.KY = second;
			this.kB = positionOnFirst;
			this.kb = positionOnSecond;
			this.kC = firstGivesWay;
		}

		public virtual void SolveStep(Http.PhysicsManager physics, int k, int l)
		{
			if (!this.KZ || this.Kx == null || this.KY == null)
			{
				return;
			}
			// The first iteration clears the amounts pulled and moved, so kc bounds the whole step
			// rather than each iteration.
			if (k <= 0)
			{
				for (int i = 0; i < 4; i++)
				{
					this.pulled[i] = 0f;
				}
				this.movedFirst = Vec3.Zero;
				this.movedSecond = Vec3.Zero;
				this.turnedFirst = Vec3.Zero;
				this.turnedSecond = Vec3.Zero;
			}
			// iteration k of l takes its share of what is left, the last one all of it
			float share = (l > k) ? 1f / (l - k) : 1f;
			// With l = 4 the shares are 1/4, 1/3, 1/2 and 1, so equal parts of the first error are
			// taken if nothing else moves. The turn runs first, so the move corrects the joint
			// points where the turn left them.
			this.SolveTurn(share);
			this.SolveMove(share);
		}

		public virtual void ApplyPose(Http.PhysicsManager physics)
		{
			if (!this.KZ || this.Kx == null || this.KY == null)
			{
				return;
			}
			// When the scale is not positive, the step's moves are dropped without changing any
			// momenta.
			float dt = physics.GetUnitScale();
			if (dt > 0f)
			{
				HandOn(this.KY, this.movedSecond, this.turnedSecond, dt);
				if (this.kC)
				{
					HandOn(this.Kx, this.movedFirst, this.turnedFirst, dt);
				}
			}
			// Cleared so that the next step hands on only its own moves.
			this.movedFirst = Vec3.Zero;
			this.movedSecond = Vec3.Zero;
			this.turnedFirst = Vec3.Zero;
			this.turnedSecond = Vec3.Zero;
		}

		// turns the second body's frame onto the first's
		private void SolveTurn(float share)
		{
			Matrix3 frameFirst = this.Kx.Lx * this.kA;
			Matrix3 frameSecond = this.KY.Lx * this.ka;
			Vec3 axis = Vec3.Zero;
			float cosSum = 0f;
			for (int i = 0; i < 3; i++)
			{
				Vec3 from = frameSecond.GetColumn(i);
				Vec3 to = frameFirst.GetColumn(i);
				axis += Vec3.Cross(from, to);
				cosSum += Vec3.a(from, to);
			}
			// the rotation from the second frame to the first: sum of crosses = 2 sin(angle) axis, sum of dots = 1 + 2 cos(angle)
			float sin = axis.Normalize() * 0.5f;
			// Below this the axis is too short to be a direction, so no turn is made.
			if (sin <= 1E-06f)
			{
				return;
			}
			float angle = MathUtil.A(sin, (cosSum - 1f) * 0.5f);
			// pulled[3] keeps the step's turn so far, so kc[3] bounds the sum over all iterations.
			float wanted = MathUtil.C(this.pulled[3] + angle * share, this.kc[3]);
			float turn = wanted - this.pulled[3];
			this.pulled[3] = wanted;
			// Each body turns by its share of the weights along the axis. With weights 1 and 3 the
			// second body turns 3/4 of the turn and the first 1/4 back.
			float weightFirst = this.kC ? Vec3.a(axis, this.Kx.Ly * axis) : 0f;
			float weightSecond = Vec3.a(axis, this.KY.Ly * axis);
			float total = weightFirst + weightSecond;
			if (turn <= 0f || total <= 0f)
			{
				return;
			}
			float turnSecond = turn * weightSecond / total;
			Turn(this.KY, axis, turnSecond);
			this.turnedSecond += axis * turnSecond;
			if (weightFirst > 0f)
			{
				float turnFirst = -turn * weightFirst / total;
				Turn(this.Kx, axis, turnFirst);
				this.turnedFirst += axis * turnFirst;
			}
		}

		// moves the second body's joint point onto the first's, along the axes of the first body's frame
		private void SolveMove(float share)
		{
			Matrix3 frameFirst = this.Kx.Lx * this.kA;
			Vec3 pointFirst = this.Kx.Lw + this.Kx.Lx * this.kB;
			Vec3 pointSecond = this.KY.Lw + this.KY.Lx * this.kb;
			Vec3 error = pointFirst - pointSecond;
			Vec3 pull = Vec3.Zero;
			for (int i = 0; i < 3; i++)
			{
				Vec3 axis = frameFirst.GetColumn(i);
				// Clamped per axis, and with its sign, to the range -kc[i]..kc[i].
				float wanted = MathUtil.A(this.pulled[i] + Vec3.a(error, axis) * share, -this.kc[i], this.kc[i]);
				pull += axis * (wanted - this.pulled[i]);
				this.pulled[i] = wanted;
			}
			// With LV of 1 on the first body and 3 on the second, the second moves 3/4 of the pull
			// and the first 1/4 the other way. A first body that does not give way weighs 0 and
			// stays put.
			float weightFirst = this.kC ? this.Kx.LV : 0f;
			float weightSecond = this.KY.LV;
			float total = weightFirst + weightSecond;
			if (total <= 0f)
			{
				return;
			}
			Vec3 moveSecond = pull * (weightSecond / total);
			this.KY.Lw += moveSecond;
			this.movedSecond += moveSecond;
			if (weightFirst > 0f)
			{
				Vec3 moveFirst = pull * (-weightFirst / total);
				this.Kx.Lw += moveFirst;
				this.movedFirst += moveFirst;
			}
		}

		// turns a body about a world axis through its centre
		private static void Turn(RigidBody body, Vec3 axis, float angle)
		{
			Matrix3 turned = Matrix3.FromAxisAngle(axis, angle) * body.Lx;
			// Orthonormalized so repeated turns do not skew the frame. Lv is set from the
			// transpose, and Ly is rebuilt from Lu in the new frame.
			turned.Orthonormalize();
			body.Lx = turned;
			body.Lv = turned.Transposed();
			body.Ly = turned * body.Lu * body.Lv;
		}

		// the step's move and turn of a body become part of its velocities
		private static void HandOn(RigidBody body, Vec3 moved, Vec3 turned, float dt)
		{
			// The move over dt is a velocity, scaled here by LW. A move of 0.02 over dt 0.01 gives
			// a velocity of 2.
			body.Lt += moved * (body.LW / dt);
			Matrix3 inertia = body.Lx * body.LU * body.Lv;
			body.LX += inertia * (turned / dt);
		}
	}
}
