// Stand-in for the rigid-body physics engine that the game embedded (namespaces Geometry and Results):
// a small working replacement written from the game's calls. This file: the rigid body (shape, pose,
// velocities, mass and inertia, accumulated force and torque, material) and its material.
// What the game's calls tell about the members it names differently (PhysicsBody, VehicleController):
// MoveTo(force) adds a force (SetTransformAndVelocity pairs it with AddTorque(offset x force));
// ApplyForce(inertia, mass, asInverse) sets the mass and the inertia tensor (the game passes the box
// inertia of its vehicle and its mass); SetRange(force, point) adds a force at a world point.
using System;
using Results;

namespace Geometry
{
    public class SurfaceMaterial
    {
        internal float KineticFriction = 0.3f;

        internal float StaticFriction = 0.6f;

        internal float Restitution = 0f;

        public void SetKineticFriction(float friction)
        {
            this.KineticFriction = friction;
        }

        public void SetStaticFriction(float friction)
        {
            this.StaticFriction = friction;
        }

        public void SetRestitution(float restitution)
        {
            this.Restitution = restitution;
        }
    }

    public class RigidBody
    {
        [Flags]
        public enum DampingType
        {
            None = 0,
            Angular = 1,
            Linear = 2
        }

        private readonly CollisionShapeBase shape;

        private readonly SurfaceMaterial material = new SurfaceMaterial();

        private Vector32 position;

        private Matrix4x42 orientation = Matrix4x42.Identity;

        private Vector32 linearVelocity;

        private Vector32 angularVelocity;

        private Vector32 force;

        private Vector32 torque;

        private float mass;

        private float inverseMass;

        private Matrix4x42 inverseInertia;

        private Matrix4x42 inverseInertiaWorld;

        private BoundingBox box;

        private bool isStatic;

        private bool isKinematic;

        private bool isActive = true;

        private bool isCollidable = true;

        private DampingType damping = DampingType.None;

        public RigidBody(CollisionShapeBase shape)
        {
            if (shape == null)
            {
                throw new ArgumentNullException("shape");
            }
            this.shape = shape;
            Vector32 centerOfMass;
            Matrix4x42 inertia;
            float volume = CollisionShapeBase.CalculateMassInertia(shape, out centerOfMass, out inertia);
            this.SetMassProperties(inertia, volume > 0f ? volume : 1f, false);
            this.Update();
        }

        internal DynamicsWorld World;

        public CollisionShapeBase GetShape() { return this.shape; }

        public SurfaceMaterial GetMaterial() { return this.material; }

        /// <summary>The box around the body in the world.</summary>
        public BoundingBox BoundingBox { get { return this.box; } }

        public BoundingBox GetBoundingBox() { return this.box; }

        public Vector32 GetPosition() { return this.position; }

        public void SetPosition(Vector32 value)
        {
            this.position = value;
            this.Update();
        }

        public Matrix4x42 GetOrientation() { return this.orientation; }

        public void SetOrientation(Matrix4x42 value)
        {
            this.orientation = value;
            this.Update();
        }

        public Vector32 GetLinearVelocity() { return this.linearVelocity; }

        public void SetLinearVelocity(Vector32 value)
        {
            if (this.isStatic)
            {
                return; // a static body keeps still
            }
            this.linearVelocity = value;
        }

        public Vector32 GetAngularVelocity() { return this.angularVelocity; }

        public void SetAngularVelocity(Vector32 value)
        {
            if (this.isStatic)
            {
                return; // a static body keeps still
            }
            this.angularVelocity = value;
        }

        public float GetMass() { return this.mass; }

        /// <summary>The factor that the game's only caller (VehicleController.Update) sets each step by the
        /// wheels' contact: 0 on the ground, 0.5 in the air, beside its damping. It cannot be the mass (0 is
        /// no mass, and the vehicle's mass and inertia are set once through ApplyForce), so the stand-in keeps
        /// it and the mass stays as set.</summary>
        public void SetMass(float value)
        {
            this.MassFactor = value;
        }

        public float MassFactor { get; private set; }

        /// <summary>Sets the inertia tensor (in the body's frame) and the mass; with asInverse both are given as their inverses.</summary>
        public void ApplyForce(Matrix4x42 inertia, float mass, bool asInverse)
        {
            this.SetMassProperties(inertia, mass, asInverse);
            this.Update();
        }

        private void SetMassProperties(Matrix4x42 inertia, float value, bool asInverse)
        {
            if (asInverse)
            {
                if (!(value > 0f))
                {
                    throw new ArgumentOutOfRangeException("mass", "RigidBody: the inverse mass must be above 0, not " + value);
                }
                this.inverseMass = value;
                this.mass = 1f / value;
                this.inverseInertia = inertia;
            }
            else
            {
                if (!(value > 0f))
                {
                    throw new ArgumentOutOfRangeException("mass", "RigidBody: the mass must be above 0, not " + value);
                }
                this.mass = value;
                this.inverseMass = 1f / value;
                this.inverseInertia = PhysicsMath.Inverse(inertia);
            }
        }

        /// <summary>Adds a force (applied at the centre) for the next step.</summary>
        public void MoveTo(Vector32 value)
        {
            this.force = this.force + value;
        }

        public void AddTorque(Vector32 value)
        {
            this.torque = this.torque + value;
        }

        /// <summary>Adds the force acting at the world point: the force and its torque about the centre.</summary>
        public void SetRange(Vector32 value, Vector32 point)
        {
            this.force = this.force + value;
            this.torque = this.torque + Vector32.Cross(point - this.position, value);
        }

        /// <summary>Replaces the force gathered for the next step.</summary>
        public void SetForce(Vector32 value)
        {
            this.force = value;
        }

        public bool IsStatic() { return this.isStatic; }

        /// <summary>A static body has no mass for the solver and does not move.</summary>
        public void SetStatic(bool value)
        {
            this.isStatic = value;
            if (value)
            {
                this.linearVelocity = Vector32.Zero;
                this.angularVelocity = Vector32.Zero;
            }
        }

        /// <summary>A kinematic body moves with its own velocity; forces, gravity and contacts do not change it.</summary>
        public void SetKinematic(bool value)
        {
            this.isKinematic = value;
        }

        public void SetActive(bool value)
        {
            this.isActive = value;
        }

        /// <summary>Sleeping: switched off, neither moved by the world nor waking others.</summary>
        public bool IsSleeping() { return !this.isActive; }

        /// <summary>The game sets it around its own ray casts (Wheel, SkierRun through PhysicTrackBuilder.SetGhost): true
        /// leaves the body out (a ghost) while it casts, false takes it back in.</summary>
        public void SetCollidable(bool value)
        {
            this.isCollidable = !value;
        }

        public void SetDampingType(DampingType value)
        {
            this.damping = value;
        }

        internal bool IsCollidable { get { return this.isCollidable; } }

        internal bool IsActive { get { return this.isActive; } }

        internal bool IsKinematic { get { return this.isKinematic; } }

        internal DampingType Damping { get { return this.damping; } }

        /// <summary>Moved by the solver: not static, not kinematic, awake.</summary>
        internal bool IsDynamic { get { return !this.isStatic && !this.isKinematic && this.isActive; } }

        internal float InverseMass { get { return this.IsDynamic ? this.inverseMass : 0f; } }

        internal Matrix4x42 InverseInertiaWorld { get { return this.IsDynamic ? this.inverseInertiaWorld : default(Matrix4x42); } }

        internal Vector32 Force { get { return this.force; } }

        internal Vector32 Torque { get { return this.torque; } }

        internal void ClearForces()
        {
            this.force = Vector32.Zero;
            this.torque = Vector32.Zero;
        }

        internal void ApplyImpulse(Vector32 impulse, Vector32 relativePoint)
        {
            if (!this.IsDynamic)
            {
                return;
            }
            this.linearVelocity = this.linearVelocity + impulse * this.inverseMass;
            this.angularVelocity = this.angularVelocity + PhysicsMath.Mul(Vector32.Cross(relativePoint, impulse), this.inverseInertiaWorld);
        }

        internal Vector32 VelocityAt(Vector32 relativePoint)
        {
            return this.linearVelocity + Vector32.Cross(this.angularVelocity, relativePoint);
        }

        internal void SetVelocities(Vector32 linear, Vector32 angular)
        {
            this.linearVelocity = linear;
            this.angularVelocity = angular;
        }

        internal void Integrate(float dt)
        {
            this.position = this.position + this.linearVelocity * dt;
            this.orientation = PhysicsMath.Rotate(this.orientation, this.angularVelocity, dt);
            this.Update();
        }

        // world inertia (row vectors: I_world = O^T I O) and the box in the world
        private void Update()
        {
            this.inverseInertiaWorld = PhysicsMath.Multiply(PhysicsMath.Multiply(Matrix4x42.Transpose(this.orientation), this.inverseInertia), this.orientation);
            BoundingBox local = this.shape.GetBoundingBox(ref this.orientation);
            this.box = new BoundingBox(local.Min + this.position, local.Max + this.position);
        }
    }
}
