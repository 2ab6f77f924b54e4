/*
 * Abstract rigid body shared by the physics layer. It keeps the body's shape, its frozen, static
 * and simulated flags, its collision group, its masks and its contact list, and it declares the
 * motion, force and pose operations that a concrete engine body must supply. StoreState and
 * RestoreState move poses through the interpolator. StoreState pushes the current position and
 * rotation on each call while the body is not frozen. RestoreState writes any stored pose back
 * through the protected setters and then clears the interpolator. Subclasses reach the engine only
 * through the abstract getters and setters, so this class never touches engine types.
 */
using System.Collections.Generic;
using ProtoBuf;
using UnityEngine;

namespace Http
{
    public abstract class BodyBase
    {
        public Shape shape;

        /// <summary>
        /// Holds the poses that StoreState pushes and RestoreState reads back; scene code also
        /// reads it to interpolate the drawn pose.
        /// </summary>
        public Achievements.CameraTransition interpolator;

        /// <summary>
        /// PhysicsWorld.OnObjectAdded resets this to false and sets it once it finds at least one
        /// contact.
        /// </summary>
        public bool HasContacts = false;

        /// <summary>
        /// True for every static body from construction on; for other bodies it starts false and
        /// follows SetCollidable.
        /// </summary>
        protected bool isSimulated;

        private bool isStatic;

        private bool isFrozen;

        private PhysicsGroupInfo group;

        /// <summary>
        /// 0xFFFFFFFF sets only the low 32 bits of this 64-bit field, so a fresh body has all 32
        /// low bits set in both masks.
        /// </summary>
        public long IncludeMask = 0xFFFFFFFFu;

        public long ExcludeMask = 0xFFFFFFFFu;

        /// <summary>
        /// PhysicsWorld.OnObjectAdded clears and refills this list.
        /// </summary>
        public List<Contact> Contacts = new List<Contact>();

        [System.Runtime.CompilerServices.CompilerGenerated]
        [System.Runtime.CompilerServices.SpecialName]
        public bool IsSimulated()
        {
            return this.isSimulated;
        }

        [System.Runtime.CompilerServices.CompilerGenerated]
        [System.Runtime.CompilerServices.SpecialName]
        public bool IsStatic()
        {
            return this.isStatic;
        }

        [System.Runtime.CompilerServices.CompilerGenerated]
        [System.Runtime.CompilerServices.SpecialName]
        private void SetStatic(bool value)
        {
            this.isStatic = value;
        }

        [System.Runtime.CompilerServices.CompilerGenerated]
        [System.Runtime.CompilerServices.SpecialName]
        public bool IsFrozen()
        {
            return this.isFrozen;
        }

        [System.Runtime.CompilerServices.CompilerGenerated]
        [System.Runtime.CompilerServices.SpecialName]
        private void SetFrozen(bool value)
        {
            this.isFrozen = value;
        }

        [System.Runtime.CompilerServices.CompilerGenerated]
        [System.Runtime.CompilerServices.SpecialName]
        public PhysicsGroupInfo GetGroup()
        {
            return this.group;
        }

        [System.Runtime.CompilerServices.CompilerGenerated]
        [System.Runtime.CompilerServices.SpecialName]
        private void AssignGroup(PhysicsGroupInfo value)
        {
            this.group = value;
        }

        /// <summary>
        /// A static body is always frozen and simulated, whatever isFrozen says.
        /// </summary>
        protected BodyBase(Shape shape, bool isFrozen, bool isStatic)
        {
            this.shape = shape;
            this.SetFrozen(isFrozen);
            this.SetStatic(isStatic);
            if (this.IsStatic())
            {
                this.SetFrozen(true);
                this.isSimulated = true;
            }
            // The flag comes from the isFrozen argument as passed, before the static override, so
            // a static body created with isFrozen false still gets !false, which is true, here.
            this.interpolator = new Achievements.CameraTransition(!isFrozen);
        }

        public abstract void Enable();

        public abstract void Disable();

        public abstract void MoveTo(Achievements.Vec3 position);

        public abstract void SetTransformAndVelocity(Achievements.Vec3 position, Achievements.Vec3 velocity);

        public abstract void SetRange(Achievements.Vec3 first, Achievements.Vec3 second);

        public abstract Achievements.Vec3 GetAngularVelocity();

        public abstract float GetMass();

        public abstract Achievements.Vec3 GetPointVelocity(Achievements.Vec3 point);

        protected abstract Achievements.Vec3 GetPosition();

        protected abstract Achievements.Quat GetRotation();

        public abstract Achievements.Vec3 GetVelocity();

        public abstract bool IsSleeping();

        public abstract void SetKinematic(bool kinematic);

        public abstract void SetVelocity(Achievements.Vec3 velocity);

        public abstract void SetMass(float mass);

        public abstract void SetAngularVelocity(Achievements.Vec3 velocity);

        public abstract void ApplyImpulse(float linearDamping, float angularDamping);

        public abstract void ApplyForce(float amount);

        public abstract void ApplyForceAt(float amount, Achievements.Vec3 point);

        protected abstract void SetPosition(Achievements.Vec3 position);

        public abstract void SetDamping(float damping);

        protected abstract void SetRotation(Achievements.Quat rotation);

        public abstract void SetForce(Achievements.Vec3 force);

        protected virtual void GetState(out Achievements.Vec3 position, out Achievements.Quat rotation)
        {
            position = this.GetPosition();
            rotation = this.GetRotation();
        }

        public virtual void StoreState()
        {
            // Frozen bodies record nothing, so the interpolator only holds poses pushed while the
            // body could move.
            if (!this.IsFrozen())
            {
                this.interpolator.Push(this.GetPosition(), this.GetRotation());
            }
        }

        public virtual void RestoreState()
        {
            // Position and rotation are restored independently, so an interpolator holding only
            // one of them changes only that part of the pose.
            if (this.interpolator.HasPosition())
            {
                this.SetPosition(this.interpolator.GetPosition());
            }
            if (this.interpolator.HasRotation())
            {
                this.SetRotation(this.interpolator.GetRotation());
            }
            this.interpolator.Clear();
        }

        public virtual void SetCollidable(bool collidable)
        {
            // Static bodies stay simulated, and the call is ignored for them.
            if (this.IsStatic())
            {
                return;
            }
            this.isSimulated = collidable;
        }

        public virtual void SetGroup(PhysicsGroupInfo group)
        {
            this.AssignGroup(group);
        }

        protected virtual void SetPose(Achievements.Vec3 position, Achievements.Quat rotation)
        {
            this.SetPosition(position);
            this.SetRotation(rotation);
        }
    }
}
