using System;

namespace Achievements
{
	// Two poses of a moving thing, the last and the one before, so that a frame drawn between two
	// simulation steps can show it in between. A transition made without interpolation always shows the last pose.
	public class CameraTransition
	{
		private readonly bool interpolate;
		private bool hasPosition;
		private bool hasRotation;
		private Vec3 previousPosition;
		private Vec3 position;
		private Quat previousRotation;
		private Quat rotation = new Quat(0f, 0f, 0f, 1f);
		private bool jumped;

		public CameraTransition(bool interpolate)
		{
			this.interpolate = interpolate;
			// Without this the rotation before the first step would be all zeros, and
			// InterpolateRotation would blend from a quaternion of no length instead of identity
			// with identity.
			this.previousRotation = this.rotation;
		}

		// a new step's pose: the last one becomes the one before
		public void Push(Vec3 position, Quat rotation)
		{
			// On the first step, or the first after Clear, the one before is set to the same pose,
			// so the first frames do not slide in from the origin or from a stale pose.
			this.previousPosition = this.hasPosition ? this.position : position;
			this.previousRotation = this.hasRotation ? this.rotation : rotation;
			this.position = position;
			this.rotation = rotation;
			this.hasPosition = true;
			this.hasRotation = true;
		}

		public void GetSet(Vec3 position, Quat rotation) { this.Push(position, rotation); }

		public Vec3 GetLerped(float t) { return this.InterpolatePosition(t); }

		// jumps to a pose: nothing to interpolate from
		public void a(Vec3 position, Quat rotation)
		{
			this.SetPosition(position);
			this.SetRotation(rotation);
		}

		public void SetPosition(Vec3 position)
		{
			this.previousPosition = position;
			this.position = position;
			this.hasPosition = true;
		}

		public void SetRotation(Quat rotation)
		{
			this.previousRotation = rotation;
			this.rotation = rotation;
			this.hasRotation = true;
		}

		public bool HasPosition()
		{
			return this.hasPosition;
		}

		public bool HasRotation()
		{
			return this.hasRotation;
		}

		public Vec3 GetPosition()
		{
			return this.position;
		}

		public Quat GetRotation()
		{
			return this.rotation;
		}

		public Quat GetOrientation() { return this.GetRotation(); }

		public void SetAndMakeCopySafe(Vec3 position, Quat rotation) { this.a(position, rotation); }

		public void MakeLastCopySafeAndSet(Vec3 position, Quat rotation) { this.Push(position, rotation); }

		public Vec3 LerpPosition(float t) { return this.InterpolatePosition(t); }

		public Quat SlerpRotation(float t) { return this.InterpolateRotation(t); }

		public Vec3 GetPosition(float t) { return this.InterpolatePosition(t); }

		public Quat GetOrientation(float t) { return this.InterpolateRotation(t); }

		// a camera's new step: it moves to a pose (or a position, or a rotation), interpolated from the last
		public void CorrectTo(Vec3 position, Quat rotation) { this.Push(position, rotation); }

		public void CorrectToPos(Vec3 position)
		{
			this.previousPosition = this.hasPosition ? this.position : position;
			this.position = position;
			this.hasPosition = true;
		}

		public void CorrectTo(Quat rotation)
		{
			this.previousRotation = this.hasRotation ? this.rotation : rotation;
			this.rotation = rotation;
			this.hasRotation = true;
		}

		/// <summary>
		/// Only the flags drop. The poses stay readable, but the next step does not interpolate
		/// from them.
		/// </summary>
		public void Clear()
		{
			this.hasPosition = false;
			this.hasRotation = false;
		}

		// the position at t between the step before (0) and the last (1)
		public Vec3 InterpolatePosition(float t)
		{
			if (!this.interpolate)
			{
				return this.position;
			}
			// t is not held in 0..1, so values outside it extrapolate. Example: from (0,0,0) to
			// (4,0,0) with t = 0.25 gives (1,0,0).
			return this.previousPosition + (this.position - this.previousPosition) * t;
		}

		// the rotation at t between the step before (0) and the last (1), along the shorter way
		public Quat InterpolateRotation(float t)
		{
			if (!this.interpolate)
			{
				return this.rotation;
			}
			Quat from = this.previousRotation;
			Quat to = this.rotation;
			float dot = from.X * to.X + from.Y * to.Y + from.Z * to.Z + from.W * to.W;
			// q and -q are the same rotation. Flipping to when the dot is negative keeps the blend
			// on the shorter arc.
			if (dot < 0f)
			{
				to = Quat.Scale(to, -1f);
			}
			Quat blend = Quat.Lerp(from, to, t);
			// A straight blend of unit quaternions is shorter than one between the ends (90°
			// apart, halfway: about 0.92), so it is scaled back to unit length. A blend of no
			// length falls back to to.
			float length = (float)Math.Sqrt(blend.X * blend.X + blend.Y * blend.Y + blend.Z * blend.Z + blend.W * blend.W);
			return length > 0f ? Quat.Scale(blend, 1f / length) : to;
		}
	
		// jumps to a position (or a rotation): nothing to interpolate from; what shows it must start over
		public void A(Vec3 position)
		{
			this.SetPosition(position);
			// Only these two set jumped; a, SetPosition and SetRotation move without it. Only B
			// clears it.
			this.jumped = true;
		}

		public void A(Quat rotation)
		{
			this.SetRotation(rotation);
			this.jumped = true;
		}

		// a new step's pose, interpolated from the last
		public void A(Vec3 position, Quat rotation)
		{
			this.Push(position, rotation);
		}

		public Vec3 A(float t)
		{
			return this.InterpolatePosition(t);
		}

		public Quat a(float t)
		{
			return this.InterpolateRotation(t);
		}

		// whether it jumped since the jump was last taken note of (B)
		public bool A()
		{
			return this.jumped;
		}

		public void B()
		{
			this.jumped = false;
		}

		public Vec3 b()
		{
			return this.position;
		}

		public Quat C()
		{
			return this.rotation;
		}

		// takes over the whole state of another
		public void A(CameraTransition other)
		{
			// interpolate is readonly and not copied, so this keeps its own setting.
			this.hasPosition = other.hasPosition;
			this.hasRotation = other.hasRotation;
			this.previousPosition = other.previousPosition;
			this.position = other.position;
			this.previousRotation = other.previousRotation;
			this.rotation = other.rotation;
			this.jumped = other.jumped;
		}
	}
}
