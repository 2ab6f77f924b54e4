using Achievements;

namespace Skiing
{
    // The skier's rigid body (the rig that the skier controller moves): position and orientation, linear and
    // angular momentum, the force and torque gathered over a step, and the mass and inertia they act on.
    // The obfuscator left the fields and methods short names; what each holds is read off the controller.
    public class RigidBody
    {
        public Vec3 Lw;          // position
        public Matrix3 Lx;       // orientation: its columns are the body's side, up and forward
        public Matrix3 Lv;       // the inverse of the orientation (its transpose)
        public Matrix3 Ly;       // the inverse inertia in world space
        public Matrix3 LU;       // the inertia in body space
        public Matrix3 Lu;       // the inverse inertia in body space
        public Vec3 Lt;          // linear momentum
        public Vec3 LX;          // angular momentum
        public Vec3 LT;          // the force of this step
        public Vec3 LY;          // the torque of this step
        public float LW;         // mass
        public float LV;         // the inverse of the mass

        public RigidBody(Matrix3 inertia, float mass, Vec3 position, Matrix3 orientation)
        {
            this.LU = new Matrix3(inertia);
            this.Lu = inertia.Inverse();
            this.LW = mass;
            // mass must not be zero. In float, 1 / 0 gives Infinity and does not throw.
            this.LV = 1f / mass;
            this.Lw = position;
            this.Lt = Vec3.Zero;
            this.LX = Vec3.Zero;
            this.LT = Vec3.Zero;
            this.LY = Vec3.Zero;
            // Must come after Lu is set, because SetOrientation derives Ly from it.
            this.SetOrientation(new Matrix3(orientation));
        }

        public RigidBody(RigidBody other)
        {
            this.A(other);
        }

        // takes over the whole state of another body
        public void A(RigidBody other)
        {
            this.Lw = other.Lw;
            this.Lx = new Matrix3(other.Lx);
            this.Lv = new Matrix3(other.Lv);
            this.Ly = new Matrix3(other.Ly);
            this.LU = new Matrix3(other.LU);
            this.Lu = new Matrix3(other.Lu);
            this.Lt = other.Lt;
            this.LX = other.LX;
            this.LT = other.LT;
            this.LY = other.LY;
            this.LW = other.LW;
            this.LV = other.LV;
        }

        private void SetOrientation(Matrix3 orientation)
        {
            this.Lx = orientation;
            this.Lv = orientation.Transposed();
            // World inverse inertia is R * Iinv * R^T. It is refreshed only here, so setting Lx
            // directly leaves Lv and Ly stale.
            this.Ly = orientation * this.Lu * this.Lv;
        }

        // the linear velocity
        public Vec3 A()
        {
            return this.Lt * this.LV;
        }

        // sets the linear velocity
        public void c(Vec3 velocity)
        {
            // Example: mass 80 and velocity (2, 0, 0) give momentum (160, 0, 0).
            this.Lt = velocity * this.LW;
        }

        // sets the linear momentum
        public void C(Vec3 momentum)
        {
            this.Lt = momentum;
        }

        // adds a force to this step's
        public void A(Vec3 force)
        {
            this.LT += force;
        }

        // this step's force starts from the given one
        public void b(Vec3 force)
        {
            this.LT = force;
        }

        // the velocity of the body's point at offset from its centre
        public Vec3 B(Vec3 offset)
        {
            return this.A() + Vec3.Cross(this.Ly * this.LX, offset);
        }

        // how much an impulse of one along direction changes the velocity of the point at offset along it
        public float B(Vec3 offset, Vec3 direction)
        {
            Vec3 turn = Vec3.Cross(this.Ly * Vec3.Cross(offset, direction), offset);
            return this.LV + Vec3.a(direction, turn);
        }

        // an impulse at the point at offset from the centre
        public void a(Vec3 offset, Vec3 impulse)
        {
            this.Lt += impulse;
            this.LX += Vec3.Cross(offset, impulse);
        }

        // the step's force and torque change the momenta over dt
        public void A(float dt)
        {
            // LT and LY are not cleared here. b replaces LT, and nothing in this class resets LY.
            this.Lt += this.LT * dt;
            this.LX += this.LY * dt;
        }

        // the momenta move and turn the body over dt; the orientation is kept orthonormal
        public void a(float dt)
        {
            // Position uses the current momentum. If A(float) runs first, this step moves with the
            // updated velocity.
            this.Lw += this.A() * dt;
            Vec3 w = this.Ly * this.LX;
            // Skew matrix of w, so spin * v equals w x v.
            Matrix3 spin = new Matrix3(0f, -w.Z, w.Y, w.Z, 0f, -w.X, -w.Y, w.X, 0f);
            Matrix3 turned = this.Lx + spin * this.Lx * dt;
            // The first-order update drifts away from orthonormal. It must be corrected before
            // SetOrientation takes the transpose as the inverse.
            turned.Orthonormalize();
            this.SetOrientation(turned);
        }
    }
}
