/*
 * Raycast suspension for one wheel. Update casts a ray down from the wheel's mount point in
 * vehicle space and records the contact on the tyre state. It turns the measured length into a
 * spring plus damper force along the vehicle's up axis and hands that force to the body.
 * Initialize must run first, because Reset and Update read Config and State.
 */
using System;
using UnityEngine;

namespace VehiclePhysics
{
	public class Wheel
	{
		public VehicleBase Vehicle;
		protected SuspensionConfig Config;
		protected float Compression;
		public TyreModelBase State;
		private float previousLength;
		public Achievements.Vec3 LocalPosition;
		protected float Length;

		public float GetLength()
		{ return Length; }

		public void SetLength(float value)
		{
			// The old length moves to previousLength first, which lets the damping term in Update
			// see the change.
			this.SetPreviousLength( this.Length );
			this.Length = value;
		}
		public float GetPreviousLength()
		{ return previousLength; }

		private void SetPreviousLength(float value)
		{
			previousLength = value;
		}

		public float GetWheelHeight()
		{
			// The ray's reach is the rest length plus State.GetInverseInertia().
			float height = this.Config.RestLength + this.State.GetInverseInertia();
			return height;
		}

		public void GetContactPoints(out Achievements.Vec3 start, out Achievements.Vec3 end)
		{
			float halfWidth = this.State.GetInverseRatio().TyreWidth * 0.5f;
			// The half tyre width is pushed outward, so wheels at negative X get a negative
			// offset.
			if ( this.LocalPosition.X < 0f )
			{
				halfWidth = -halfWidth;
			}
			start = this.LocalPosition + new Achievements.Vec3( halfWidth, 0f, 0f );
			end = start - Achievements.Vec3.ahp * this.GetWheelHeight();
		}

		public bool IsValid()
		{
			return true;
		}

		public bool Initialize(SuspensionConfig config, TyreModelBase state, VehicleBase vehicle)
		{
			this.Config = config;
			this.State = state;
			this.Vehicle = vehicle;
			this.Reset();
			return true;
		}

		public void Reset()
		{
			this.SetLengths( this.Config.RestLength, this.Config.RestLength );
			this.Compression = 0f;
		}

		public void SetLengths(float length, float previous)
		{
			this.Length = length;
			this.SetPreviousLength( previous );
		}

		public void Update( float timeStep )
		{
			float wheelHeight = this.GetWheelHeight();
			Achievements.Matrix3x3 orientation = this.Vehicle.Orientation;
			Achievements.Vec3 rayStart = orientation * this.LocalPosition + this.Vehicle.Position;
			Achievements.Vec3 up = orientation.A( 1 );
			Achievements.Vec3 rayEnd = rayStart + up * -1f * wheelHeight;
			this.State.ContactPoint = rayStart;
			// The vehicle body's collidable flag is switched on only around this raycast.
			this.Vehicle.Body.SetCollidable( true );
			Http.PhysicsHitInfo hit;
			bool hasHit = this.Vehicle.World.Raycast( out hit, rayStart, rayEnd, true );
			this.Vehicle.Body.SetCollidable( false );
			if ( !hasHit )
			{
				this.State.InContact = false;
				this.State.Tyre = new Http.PhysicsHitInfo( 0f, Achievements.Vec3.Zero, Achievements.Vec3.Zero, null, null );
				this.State.PlaneReaction = 0f;
				// With no ground, the suspension returns to full extension, so the next contact
				// damps against RestLength.
				this.SetLengths( this.Config.RestLength, this.Config.RestLength );
				this.State.PreviousPosition = rayStart - Achievements.Vec3.ahp * this.GetLength();
				return;
			}
			this.State.InContact = true;
			this.State.Tyre = hit;
			// The hit fraction scales the reach, minus the same State value added in
			// GetWheelHeight, with the result floored at 0.
			float length = wheelHeight * hit.Fraction - this.State.GetInverseInertia();
			if ( length < 0f )
			{
				length = 0f;
			}
			this.SetLength( length );
			this.State.PreviousPosition = rayStart - Achievements.Vec3.ahp * this.GetLength();
			float lengthDelta = this.GetPreviousLength() - this.GetLength();
			float compression = this.Config.RestLength - this.GetLength();
			float damping;
			// lengthDelta is positive while compressing, which picks CompressionDamping, and
			// negative on rebound.
			if ( lengthDelta < 0f )
			{
				damping = this.Config.ReboundDamping;
			}
			else
			{
				damping = this.Config.CompressionDamping;
			}
			// RestLength 0.45 and length 0.35 give 0.1 / 0.45 * 49000 ≈ 10889; a 0.01 shortening
			// over timeStep 0.02 adds 0.5 * 6000 = 3000.
			float springForce = compression / this.Config.RestLength * this.Config.SpringStiffness;
			float dampingForce = lengthDelta / timeStep * damping;
			float force = springForce + dampingForce;
			force *= Achievements.Vec3.a( Achievements.Vec3.ahp, up );
			Achievements.Vec3 forceVector = up * force;
			this.Vehicle.Body.SetTransformAndVelocity( rayStart, forceVector );
			this.State.PlaneReaction = force;
			if ( this.Vehicle.DebugTrace )
			{
				// Components are logged as the hexadecimal bit patterns of their double values,
				// which shows exact values rather than rounded decimals.
				App.Core.Global.LogInfo(string.Format( "forceVec X={0,16:X} Y={1,16:X} Z={2,16:X}",
					BitConverter.DoubleToInt64Bits(forceVector.X),
					BitConverter.DoubleToInt64Bits(forceVector.Y),
					BitConverter.DoubleToInt64Bits(forceVector.Z)), null );
				App.Core.Global.LogInfo(string.Format( "rayStart X={0,16:X} Y={1,16:X} Z={2,16:X}",
					BitConverter.DoubleToInt64Bits(rayStart.X),
					BitConverter.DoubleToInt64Bits(rayStart.Y),
					BitConverter.DoubleToInt64Bits(rayStart.Z)), null );
			}
		}
	}
}
