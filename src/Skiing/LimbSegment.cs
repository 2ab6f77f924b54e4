using Achievements;

namespace Skiing
{
	// One segment of a limb (a leg with its ski, or the body over the legs) hung on a rigid body of its own: the
	// pose that the animation asks of the segment in the frame of the rig it hangs on, and where the segment
	// sits on its body.
	public class LimbSegment
	{
		// a pose: an orientation and a position
		public class Pose
		{
			public Matrix3 kw;       // orientation: segment frame to the rig's frame
			public Vec3 ku;          // position in the rig's frame

			public Pose(Matrix3 orientation, Vec3 position)
			{
				this.kw = orientation;
				this.ku = position;
			}
		}

		public readonly RigidBody LG;    // the segment's body

		public Pose LI;                  // the pose asked of the segment, in the frame of the rig (the joint's body)

		public Matrix3 Lq;               // the segment's orientation on its body: segment frame to body frame

		public Vec3 LR;                  // the segment's origin on its body, in the body's frame

		public LimbSegment(RigidBody body, Matrix3 orientationOnBody, Vec3 positionOnBody)
		{
			this.LG = body;
			this.Lq = new Matrix3(orientationOnBody);
			this.LR = positionOnBody;
			// Until the animation sets it, the asked pose is the rig's own frame at its origin.
			this.LI = new Pose(Matrix3.Identity(), Vec3.Zero);
		}

		// the body's orientation in the world
		public Matrix3 LL
		{
			// Read from the body on each call, so it always follows the body's current state.
			get { return this.LG.Lx; }
		}

		// the body's position in the world
		public Vec3 Lk
		{
			get { return this.LG.Lw; }
		}
	}
}
