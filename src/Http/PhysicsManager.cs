/*
 * Abstract base for a physics world. It keeps the list of registered bodies, counts fixed steps
 * and turns the count into elapsed time, and filters collisions by mask and an optional callback.
 * Subclasses create bodies and implement the full Raycast, which the shorter overloads forward to.
 * Configure must run before any time conversion, because it derives the per-step duration from the
 * step rate.
 */
using System;
using System.Collections.Generic;

namespace Http
{
	public abstract class PhysicsManager
	{
		public ShapeCache Shapes;
		public int StepCount = 0;
		/// <summary>
		/// CanCollide compares this with each body's ExcludeMask; at its default of 0, every
		/// non-null body is rejected.
		/// </summary>
		protected UInt32 CollisionMask = 0;

		public delegate bool CollisionFilter( BodyBase body, Achievements.Vec3 point, float distance );

		protected CollisionFilter Filter = null;
		private readonly List<BodyBase> objects = new List<BodyBase>();
		private float stepRate;
		private float unitScale;

		public float GetStepRate() { return stepRate; }
		private void SetStepRate(float value) { stepRate = value; }
		/// <summary>
		/// With a step rate of 60, 120 steps give 120 * (1/60) = 2.
		/// </summary>
		public float GetElapsedTime() { float time = this.StepCount * GetUnitScale(); return time; }
		/// <summary>
		/// The cast truncates toward zero: 1.01 at rate 60 gives 60.6, stored as 60 steps.
		/// </summary>
		public void SetElapsedTime(float time) { this.StepCount = (int)( time / GetUnitScale() ); }
		public float GetUnitScale() { return unitScale; }
		private void SetUnitScale(float value) { unitScale = value; }

		protected void Configure(float value)
		{
			this.SetStepRate( value );
			this.SetUnitScale( 1f / GetStepRate() );
		}

		public virtual void AddObject(BodyBase body)
		{
			if ( body != null )
			{
				this.objects.Add( body );
			}
			else
			{
				App.Core.Global.Fail( "AddPhysicsObject: physicsObject = null" );
			}
		}
		public virtual void OnObjectAdded(BodyBase body) { }

		public virtual bool Close()
		{
			// Walks backward because RemoveObject in this class deletes from the list being
			// indexed; an override that keeps a body leaves it for the check below.
			for ( int i = this.objects.Count - 1; i >= 0; i-- )
			{
				this.RemoveObject( this.objects[i] );
			}
			if ( this.objects.Count > 0 )
			{
				App.Core.Global.LogWarning( "Not all physic objects could be deleted in PhysicManager.Close", null );
				this.objects.Clear();
			}
			return true;
		}

		protected bool CanCollide(BodyBase body, Achievements.Vec3 point, float distance)
		{
			// A body is rejected when its ExcludeMask shares no bit with CollisionMask; a null
			// body skips this test and goes straight to the filter.
			if ( body != null && ( body.ExcludeMask & this.CollisionMask ) == 0u )
			{
				return false;
			}
			return this.Filter == null || this.Filter( body, point, distance );
		}

		public virtual bool IsReady() { return true; }
		protected void WakeAll()
		{
			foreach ( BodyBase current in this.objects )
			{
				current.StoreState();
			}
		}
		protected void SleepAll()
		{
			foreach ( BodyBase current in this.objects )
			{
				current.RestoreState();
			}
		}

		public abstract BodyBase CreateObject(Shape shape, bool isStatic, bool isKinematic = false);

		public abstract bool Raycast(out PhysicsHitInfo hit, Achievements.Vec3 from, Achievements.Vec3 to, UInt32 mask, CollisionFilter filter, bool option = true);

		public bool Raycast(out PhysicsHitInfo hit, Achievements.Vec3 from, Achievements.Vec3 to, bool option = true)
		{
			// Uses every mask bit and no filter callback.
			return this.Raycast( out hit, from, to, uint.MaxValue, null, option );
		}

		public bool Raycast(out PhysicsHitInfo hit, Achievements.Vec3 from, Achievements.Vec3 to, UInt32 mask, bool option = true)
		{
			return this.Raycast( out hit, from, to, mask, null, option );
		}

		public virtual void RemoveObject(BodyBase body)
		{
			if ( body != null )
			{
				this.objects.Remove( body );
			}
			else
			{
				App.Core.Global.Fail( "RemovePhysicsObject: physicsObject = null" );
			}
		}

		public virtual bool Reset()
		{
			return true;
		}

		public virtual void Step()
		{
			StepCount++;
		}
	}
}
