/*
 * Concrete body that forwards each BodyBase operation to an engine RigidBody, converting vectors
 * and rotations through TypeConverter. The constructor finishes compound and triangle-grid shapes
 * that are still unbuilt, then creates the engine body. If no engine shape results, NativeBody
 * stays null and each method does nothing or returns a zero value. The body is only created here;
 * PhysicsWorld.AddObject is what puts it into the engine world.
 */
using UnityEngine;

namespace Http
{
    public class PhysicsBody : BodyBase
    {
        public Geometry.RigidBody NativeBody;
        /// <summary>
        /// Engine world handed in by PhysicsWorld.CreateObject; only ApplyImpulse uses it.
        /// </summary>
        private Geometry.DynamicsWorld world;

        public PhysicsBody(Shape shape, bool isFrozen, Geometry.DynamicsWorld nativeWorld, bool isStatic) : base(shape, isFrozen, isStatic)
        {
            this.world = nativeWorld;
            // A shape that is not a collider gets no engine body and no error log.
            if (shape is ColliderShape)
            {
                ColliderShape colliderShape = shape as ColliderShape;
                // Compound and grid shapes are built here only while NativeShape is still null, so
                // a shape shared by several bodies is built by the first body that uses it.
                if (colliderShape is CompoundShape)
                {
                    CompoundShape compoundShape = colliderShape as CompoundShape;
                    if (compoundShape.NativeShape == null)
                    {
                        compoundShape.Build();
                    }
                }
                if (colliderShape is TriangleMeshGridShape)
                {
                    TriangleMeshGridShape gridShape = colliderShape as TriangleMeshGridShape;
                    if (gridShape.NativeShape == null)
                    {
                        gridShape.Build();
                    }
                }
                if (colliderShape.NativeShape != null)
                {
                    Geometry.RigidBody body = new Geometry.RigidBody(colliderShape.NativeShape);
                    // Frozen, which includes every static body, maps to a static engine body.
                    body.SetStatic(this.IsFrozen());
                    body.SetDampingType(Geometry.RigidBody.DampingType.None);
                    this.NativeBody = body;
                    // Friction from the group applies only if a group is already assigned;
                    // SetGroup also writes it later.
                    if (this.GetGroup() != null)
                    {
                        this.NativeBody.GetMaterial().SetKineticFriction(this.GetGroup().Margin);
                        return;
                    }
                    return;
                }
                // Reached when the shape produced no engine shape, for example an empty compound
                // or a hull built from an empty mesh; NativeBody stays null.
                App.Core.Global.LogError("jShape.mShape is null", null);
            }
        }

        public override void Enable()
        {
            if (this.NativeBody != null)
            {
                this.NativeBody.SetActive(true);
            }
        }

        public override void Disable()
        {
            if (this.NativeBody != null)
            {
                this.NativeBody.SetActive(false);
            }
        }

        public override void MoveTo(Achievements.Vec3 position)
        {
            if (this.NativeBody != null)
            {
                this.NativeBody.MoveTo(TypeConverter.ToInternalVector(position));
            }
        }

        /// <summary>
        /// Adds a torque equal to offset crossed with velocity, where offset runs from the current
        /// engine position to the target position. An offset of (1,0,0) and a velocity of (0,1,0)
        /// give a torque of (0,0,1).
        /// </summary>
        public override void SetTransformAndVelocity(Achievements.Vec3 position, Achievements.Vec3 velocity)
        {
            if (this.NativeBody != null)
            {
                Geometry.Vector32 target = TypeConverter.ToInternalVector(position);
                Geometry.Vector32 offset = target - this.NativeBody.GetPosition();
                this.MoveTo(velocity);
                this.NativeBody.AddTorque(Geometry.Vector32.Cross(offset, TypeConverter.ToInternalVector(velocity)));
            }
        }

        public override void SetRange(Achievements.Vec3 first, Achievements.Vec3 second)
        {
            if (this.NativeBody != null)
            {
                this.NativeBody.SetRange(TypeConverter.ToInternalVector(first), TypeConverter.ToInternalVector(second));
            }
        }

        public override Achievements.Vec3 GetAngularVelocity()
        {
            if (this.NativeBody != null)
            {
                return TypeConverter.FromInternalVector(this.NativeBody.GetAngularVelocity());
            }
            return Achievements.Vec3.Zero;
        }

        public override float GetMass()
        {
            if (this.NativeBody != null)
            {
                return this.NativeBody.GetMass();
            }
            return 0f;
        }

        /// <summary>
        /// The velocity of a world-space point is the linear velocity plus angular velocity crossed
        /// with (point minus center). With ω (0,0,1) and a point offset of (1,0,0), this adds
        /// (0,1,0).
        /// </summary>
        public override Achievements.Vec3 GetPointVelocity(Achievements.Vec3 point)
        {
            if (this.NativeBody != null)
            {
                Achievements.Vec3 relativePoint = point - TypeConverter.FromInternalVector(this.NativeBody.GetPosition());
                Achievements.Vec3 linearVelocity = TypeConverter.FromInternalVector(this.NativeBody.GetLinearVelocity());
                Achievements.Vec3 angularVelocity = TypeConverter.FromInternalVector(this.NativeBody.GetAngularVelocity());
                return linearVelocity + Achievements.Vec3.Cross(angularVelocity, relativePoint);
            }
            return Achievements.Vec3.Zero;
        }

        protected override Achievements.Vec3 GetPosition()
        {
            if (this.NativeBody != null)
            {
                return TypeConverter.FromInternalVector(this.NativeBody.GetPosition());
            }
            return Achievements.Vec3.Zero;
        }

        protected override Achievements.Quat GetRotation()
        {
            if (this.NativeBody != null)
            {
                return TypeConverter.MatrixToQuaternion(this.NativeBody.GetOrientation());
            }
            // Without an engine body this returns the all-zero default, not the identity rotation.
            return default(Achievements.Quat);
        }

        public override Achievements.Vec3 GetVelocity()
        {
            if (this.NativeBody != null)
            {
                return TypeConverter.FromInternalVector(this.NativeBody.GetLinearVelocity());
            }
            return Achievements.Vec3.Zero;
        }

        public override bool IsSleeping()
        {
            if (this.NativeBody != null)
            {
                return this.NativeBody.IsSleeping();
            }
            return false;
        }

        public override void SetKinematic(bool kinematic)
        {
            if (this.NativeBody != null)
            {
                this.NativeBody.SetKinematic(kinematic);
            }
        }

        public override void SetVelocity(Achievements.Vec3 velocity)
        {
            if (this.NativeBody != null)
            {
                this.NativeBody.SetLinearVelocity(TypeConverter.ToInternalVector(velocity));
            }
        }

        public override void SetMass(float mass)
        {
            if (this.NativeBody != null)
            {
                this.NativeBody.SetMass(mass);
            }
        }

        public override void SetAngularVelocity(Achievements.Vec3 velocity)
        {
            if (this.NativeBody != null)
            {
                this.NativeBody.SetAngularVelocity(TypeConverter.ToInternalVector(velocity));
            }
        }

        /// <summary>
        /// Only one damping type is active at a time. Angular wins when angularDamping &gt; 0,
        /// Linear is used when only linearDamping &gt; 0, and otherwise the type is None. For (0.5,
        /// 0.2) the type is Angular; for (0.5, 0) it is Linear. The factors are written to the
        /// world, not to this body.
        /// </summary>
        public override void ApplyImpulse(float linearDamping, float angularDamping)
        {
            if (this.NativeBody != null)
            {
                // Resetting first means a call with both values at zero clears any earlier damping
                // type.
                this.NativeBody.SetDampingType(Geometry.RigidBody.DampingType.None);
                if (angularDamping > 0f)
                {
                    this.NativeBody.SetDampingType(Geometry.RigidBody.DampingType.Angular);
                }
                else if (linearDamping > 0f)
                {
                    this.NativeBody.SetDampingType(Geometry.RigidBody.DampingType.Linear);
                }
                this.world.SetDampingFactors(angularDamping, linearDamping);
            }
        }

        /// <summary>
        /// Static bodies keep isSimulated true in the base class, yet the engine body still
        /// receives the new collidable flag.
        /// </summary>
        public override void SetCollidable(bool collidable)
        {
            base.SetCollidable(collidable);
            if (this.NativeBody != null)
            {
                this.NativeBody.SetCollidable(collidable);
            }
        }

        /// <summary>
        /// The shape's support point becomes a diagonal matrix through ToMatrix, so (2,3,4) gives
        /// M11=2, M22=3 and M33=4, and the engine receives that matrix with the amount.
        /// </summary>
        public override void ApplyForce(float amount)
        {
            if (this.NativeBody != null)
            {
                Achievements.Vec3 point = this.shape.GetSupportPoint(amount);
                Geometry.Matrix4x42 matrix = TypeConverter.ToMatrix(TypeConverter.ToInternalVector(point));
                this.NativeBody.ApplyForce(matrix, amount, false);
            }
        }

        /// <summary>
        /// Works like ApplyForce, but the diagonal comes from the caller's point.
        /// </summary>
        public override void ApplyForceAt(float amount, Achievements.Vec3 point)
        {
            if (this.NativeBody != null)
            {
                Geometry.Matrix4x42 matrix = TypeConverter.ToMatrix(TypeConverter.ToInternalVector(point));
                this.NativeBody.ApplyForce(matrix, amount, false);
            }
        }

        /// <summary>
        /// group must be non-null whenever an engine body exists, because Margin is read for both
        /// kinetic and static friction. The base call then records the group, which contacts and
        /// ray hits report.
        /// </summary>
        public override void SetGroup(PhysicsGroupInfo group)
        {
            if (this.NativeBody != null)
            {
                this.NativeBody.GetMaterial().SetKineticFriction(group.Margin);
                this.NativeBody.GetMaterial().SetStaticFriction(group.Margin);
            }
            base.SetGroup(group);
        }

        /// <summary>
        /// Sets the engine pose directly rather than through SetPosition and SetRotation; does
        /// nothing without an engine body.
        /// </summary>
        protected override void SetPose(Achievements.Vec3 position, Achievements.Quat rotation)
        {
            if (this.NativeBody == null)
            {
                return;
            }
            this.NativeBody.SetPosition(TypeConverter.ToInternalVector(position));
            this.NativeBody.SetOrientation(TypeConverter.QuaternionToMatrix(rotation));
        }

        protected override void SetPosition(Achievements.Vec3 position)
        {
            if (this.NativeBody != null)
            {
                this.NativeBody.SetPosition(TypeConverter.ToInternalVector(position));
            }
        }

        /// <summary>
        /// The value is written as the material's restitution.
        /// </summary>
        public override void SetDamping(float damping)
        {
            if (this.NativeBody != null)
            {
                this.NativeBody.GetMaterial().SetRestitution(damping);
            }
        }

        protected override void SetRotation(Achievements.Quat rotation)
        {
            if (this.NativeBody != null)
            {
                this.NativeBody.SetOrientation(TypeConverter.QuaternionToMatrix(rotation));
            }
        }

        public override void SetForce(Achievements.Vec3 force)
        {
            if (this.NativeBody != null)
            {
                this.NativeBody.SetForce(TypeConverter.ToInternalVector(force));
            }
        }
    }
}
