// Stand-in for the rigid-body physics engine that the game embedded (namespaces Geometry and Results):
// a small working replacement written from the game's calls. This file: the world. A step adds gravity
// (9.81 down) and the gathered forces to the velocities of the moving bodies, finds the contacts, solves
// them with sequential impulses (no sinking in, restitution, friction up to mu times the push, and a
// push out of any penetration deeper than the allowed one), damps the velocities of the bodies that ask
// for it (velocity *= 1 - factor * dt) and moves the bodies.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Results;

namespace Geometry
{
    public class ContactSettings
    {
        internal float AllowedPenetration = 0.01f;

        internal float BiasFactor = 0.2f;

        internal int Iterations = 12;

        public void SetAllowedPenetration(float penetration)
        {
            if (penetration < 0f)
            {
                throw new ArgumentOutOfRangeException("penetration", "SetAllowedPenetration: must not be below 0, not " + penetration);
            }
            this.AllowedPenetration = penetration;
        }
    }

    public class DynamicsWorld
    {
        private readonly CollisionSystem collisionSystem;

        private readonly List<RigidBody> bodies = new List<RigidBody>();

        private readonly ContactSettings contactSettings = new ContactSettings();

        private readonly Vector32 gravity = new Vector32(0f, -9.81f, 0f);

        private float angularDamping;

        private float linearDamping;

        public DynamicsWorld(CollisionSystem collisionSystem)
        {
            if (collisionSystem == null)
            {
                throw new ArgumentNullException("collisionSystem");
            }
            this.collisionSystem = collisionSystem;
        }

        public ContactSettings GetContactSettings()
        {
            return this.contactSettings;
        }

        public IEnumerable<RigidBody> GetBodies()
        {
            return new ReadOnlyCollection<RigidBody>(this.bodies);
        }

        public void AddBody(RigidBody body)
        {
            if (body == null)
            {
                throw new ArgumentNullException("body");
            }
            if (body.World != null)
            {
                throw new ArgumentException("DynamicsWorld.AddBody: the body is already in a world");
            }
            body.World = this;
            this.bodies.Add(body);
            this.collisionSystem.AddBody(body);
        }

        public bool RemoveBody(RigidBody body)
        {
            if (body == null || body.World != this)
            {
                return false;
            }
            body.World = null;
            this.collisionSystem.RemoveBody(body);
            return this.bodies.Remove(body);
        }

        public void Clear()
        {
            foreach (RigidBody body in this.bodies)
            {
                body.World = null;
            }
            this.bodies.Clear();
            this.collisionSystem.Clear();
        }

        /// <summary>The share of angular and linear velocity that a damped body loses per second.</summary>
        public void SetDampingFactors(float angular, float linear)
        {
            if (angular < 0f || linear < 0f)
            {
                throw new ArgumentOutOfRangeException(angular < 0f ? "angular" : "linear", "SetDampingFactors: must not be below 0");
            }
            this.angularDamping = angular;
            this.linearDamping = linear;
        }

        /// <summary>Advances the world by the time step (seconds); multithreaded runs the narrow phase on several threads.</summary>
        public void Step(float timestep, bool multithread)
        {
            if (!(timestep > 0f) || float.IsInfinity(timestep))
            {
                throw new ArgumentOutOfRangeException("timestep", "DynamicsWorld.Step: the time step must be above 0, not " + timestep);
            }
            float dt = timestep;
            foreach (RigidBody body in this.bodies)
            {
                if (body.IsDynamic)
                {
                    Vector32 linear = body.GetLinearVelocity() + (this.gravity + body.Force * body.InverseMass) * dt;
                    Vector32 angular = body.GetAngularVelocity() + PhysicsMath.Mul(body.Torque, body.InverseInertiaWorld) * dt;
                    body.SetVelocities(linear, angular);
                }
                body.ClearForces();
            }

            bool threads = this.collisionSystem.UseMultithreading;
            this.collisionSystem.UseMultithreading = threads && multithread;
            List<ContactPoint> contacts = this.collisionSystem.Detect();
            this.collisionSystem.UseMultithreading = threads;

            this.Prepare(contacts, dt);
            for (int i = 0; i < this.contactSettings.Iterations; i++)
            {
                foreach (ContactPoint contact in contacts)
                {
                    Solve(contact);
                }
            }

            foreach (RigidBody body in this.bodies)
            {
                if (body.IsStatic() || !body.IsActive)
                {
                    continue;
                }
                Vector32 linear = body.GetLinearVelocity();
                Vector32 angular = body.GetAngularVelocity();
                if ((body.Damping & RigidBody.DampingType.Linear) != 0)
                {
                    linear = linear * Math.Max(0f, 1f - this.linearDamping * dt);
                }
                if ((body.Damping & RigidBody.DampingType.Angular) != 0)
                {
                    angular = angular * Math.Max(0f, 1f - this.angularDamping * dt);
                }
                body.SetVelocities(linear, angular);
                body.Integrate(dt);
            }
        }

        private void Prepare(List<ContactPoint> contacts, float dt)
        {
            foreach (ContactPoint c in contacts)
            {
                RigidBody b1 = c.Body1, b2 = c.Body2;
                c.R1 = c.Point - b1.GetPosition();
                c.R2 = c.Point - b2.GetPosition();
                c.NormalMass = EffectiveMass(b1, b2, c.R1, c.R2, c.Normal);
                Vector32 relative = b1.VelocityAt(c.R1) - b2.VelocityAt(c.R2);
                float approach = Vector32.Dot(relative, c.Normal);
                float restitution = Math.Max(b1.GetMaterial().Restitution, b2.GetMaterial().Restitution);
                float bounce = approach < -1f ? -restitution * approach : 0f;
                float push = this.contactSettings.BiasFactor * Math.Max(0f, c.Penetration - this.contactSettings.AllowedPenetration) / dt;
                c.TargetVelocity = Math.Max(bounce, push);
                Vector32 tangent = relative - c.Normal * approach;
                bool sliding = tangent.Length() > 0.1f;
                c.Friction = sliding
                    ? (b1.GetMaterial().KineticFriction + b2.GetMaterial().KineticFriction) * 0.5f
                    : (b1.GetMaterial().StaticFriction + b2.GetMaterial().StaticFriction) * 0.5f;
                c.NormalImpulse = 0f;
                c.TangentImpulse = Vector32.Zero;
            }
        }

        private static float EffectiveMass(RigidBody b1, RigidBody b2, Vector32 r1, Vector32 r2, Vector32 direction)
        {
            Vector32 a1 = Vector32.Cross(PhysicsMath.Mul(Vector32.Cross(r1, direction), b1.InverseInertiaWorld), r1);
            Vector32 a2 = Vector32.Cross(PhysicsMath.Mul(Vector32.Cross(r2, direction), b2.InverseInertiaWorld), r2);
            float k = b1.InverseMass + b2.InverseMass + Vector32.Dot(a1 + a2, direction);
            return k > 1e-12f ? 1f / k : 0f;
        }

        private static void Solve(ContactPoint c)
        {
            RigidBody b1 = c.Body1, b2 = c.Body2;
            if (c.NormalMass <= 0f)
            {
                return;
            }
            // along the normal: never pulling, enough to stop the approach (and push out / bounce)
            Vector32 relative = b1.VelocityAt(c.R1) - b2.VelocityAt(c.R2);
            float normalSpeed = Vector32.Dot(relative, c.Normal);
            float impulse = (c.TargetVelocity - normalSpeed) * c.NormalMass;
            float total = Math.Max(0f, c.NormalImpulse + impulse);
            impulse = total - c.NormalImpulse;
            c.NormalImpulse = total;
            Vector32 p = c.Normal * impulse;
            b1.ApplyImpulse(p, c.R1);
            b2.ApplyImpulse(Vector32.Negate(p), c.R2);

            // across it: friction, at most mu times the push
            relative = b1.VelocityAt(c.R1) - b2.VelocityAt(c.R2);
            Vector32 tangentVelocity = relative - c.Normal * Vector32.Dot(relative, c.Normal);
            float speed = tangentVelocity.Length();
            if (speed < 1e-6f)
            {
                return;
            }
            Vector32 tangent = tangentVelocity * (1f / speed);
            float tangentMass = EffectiveMass(b1, b2, c.R1, c.R2, tangent);
            Vector32 newTotal = c.TangentImpulse - tangent * (speed * tangentMass);
            float limit = c.Friction * c.NormalImpulse;
            float length = newTotal.Length();
            if (length > limit)
            {
                newTotal = length > 0f ? newTotal * (limit / length) : Vector32.Zero;
            }
            Vector32 delta = newTotal - c.TangentImpulse;
            c.TangentImpulse = newTotal;
            b1.ApplyImpulse(delta, c.R1);
            b2.ApplyImpulse(Vector32.Negate(delta), c.R2);
        }
    }
}
