/*
 * Keeps a vehicle's rigid body in a PhysicsManager together with its parts: four tyre simulators,
 * four wheel controllers, two differentials, two brakes, an engine and a gearbox. Update copies
 * the body's interpolated pose into Position and Orientation, fills the state snapshot, then
 * clears the per-frame sums that AccumulateContacts adds to between updates. The snapshot is
 * created lazily by StateSnapshot, and FillSnapshot does nothing until it exists. Reset zeroes the
 * timers, resets each part that is present and stops the body. PlaceOnGround raycasts straight
 * down and resets before moving the body.
 */
namespace VehiclePhysics
{
	using Achievements;
	using App.Core;
	using Http;
	using App.Configuration;

	using System;
	using System.Collections.Generic;
	using System.Runtime.CompilerServices;
	using UnityEngine;
	
	public class VehicleBase
	{
		public VehicleSpecs Specs;

		protected Differential[] Differentials = new Differential[2];
		
		public TyreModelBase[] WheelSimulators = new TyreModelBase[4];
		public Wheel[] WheelControllers = new Wheel[4];
		protected Brake[] Brakes = new Brake[2];
		protected float EffectiveSpeed;
		public bool EnableLogging;
		
		protected Engine Engine;
		protected Gearbox Gearbox;
		protected float AeroSpeedBase = 1f;
		protected bool ActiveFlag = true;
		protected SeededRandom NoiseSource;
		protected VehicleState State;
		
		private PhysicsManager world;
		public bool IsPlaced;
		public bool AutoShiftEnabled;
		public bool IsInitialized;
		public bool IsPaused;
		public bool WheelsPendingReset;
		public bool IsDisabled;
		public bool DebugTrace;
		public bool IsLimpMode;

		public float RollingResistanceScale;

		public float SteeringAngle;
		public float TopSpeedLimit;
		public float DragCoefficient = 1f;
		
		/// <summary>
		/// Sum of contact-point speed magnitudes added by AccumulateContacts. Reset and Update set
		/// it to 0, so the initial 1 only matters before the first of those calls.
		/// </summary>
		private float totalForce = 1f;
		
		protected const int AxleCount = 2;
		
		private const int WheelCount = 4;
		
		protected float TotalLoad;
		private int contactIndex;
		protected float AirborneTime;
		
		protected float PartialContactTime;
		private float contactTime;
		private int substepCount = 1;
		private TyreModelBase.TyreState[,] tyreStateHistory = new TyreModelBase.TyreState[4, 2];
		private TyreModelBase.TyreState[] tyreStates = new TyreModelBase.TyreState[4];
		private Vec3 position;
		private Matrix3x3 orientation;
		private BodyBase body;
		protected const float AirDensity = 1.2f;
		
		protected const int WheelSlotCount = 4;
		
		public VehicleBase(PhysicsManager j)
		{
			this.World = j;
		}
		
		public Vec3 Position
		{
			get
			{
				return this.position;
			}
			private set
			{
				this.position = value;
			}
		}
		
		public Matrix3x3 Orientation
		{
			get
			{
				return this.orientation;
			}
			private set
			{
				this.orientation = value;
			}
		}
		
		public float SpeedKmh
		{
			get
			{
				// Multiplies the per-second forward speed by 3600/1000, so a forward speed of 10
				// gives 36.
				float j = this.GetForwardSpeed() * 60f * 60f / 1000f;
				return j;
			}
		}
		
		public int GearIndex
		{
			get
			{
				// Needs Gearbox to be set, so it can only be read after the components have been
				// created.
				return this.Gearbox.GearIndex;
			}
		}
		
		public VehicleState StateSnapshot
		{
			get
			{
				return this.GetOrCreateState();
			}
		}
		
		public bool IsEnabled
		{
			get
			{
				// Depends only on IsDisabled and is independent of IsActive and ActiveFlag.
				return !(this.IsDisabled);
			}
			set
			{
				this.IsDisabled = !value;
			}
		}
		
		public bool IsActive
		{
			get
			{
				return this.ActiveFlag;
			}
			set
			{
				// Routes through the virtual SetEnabled so that subclass transition logic runs on
				// assignment.
				this.SetEnabled(value);
			}
		}
		
		public BodyBase Body
		{
			get
			{
				return this.body;
			}
			protected set
			{
				this.body = value;
			}
		}
		
		public PhysicsManager World
		{
			get
			{
				return this.world;
			}
			protected set
			{
				this.world = value;
			}
		}
		
		public float EngineRpm
		{
			get
			{
				return this.Engine.AngularVelocity;
			}
		}
		
		/// <summary>
		/// Casts a ray from Y=5000 down to Y=-5000 at the target's X and Z, skipping this vehicle's
		/// own body through IsOtherBody. If nothing is hit, it logs and returns before Reset, so
		/// the vehicle is left as it was. If there is a hit, the new position is the hit point plus
		/// l, plus one unit on Y, plus Specs.GroundOffset.
		/// </summary>
		public void PlaceOnGround(Vec3 j, Matrix3x3 k, Vec3 l)
		{
			Vec3 m = j;
			m.Y = 5000f;
			Vec3 n = m;
			// The end point mirrors the start point, which gives a vertical segment from 5000 down
			// to -5000.
			n.Y = -n.Y;
			
			PhysicsHitInfo o;
			
			bool p = this.World.Raycast(out o, m, n, uint.MaxValue, new PhysicsManager.CollisionFilter(this.IsOtherBody), true);
			if (!p)
			{
				Global.LogError("Could not find somewhere to place vehicle on ground", null);
				return;
			}
			Reset();
			
			l += new Vec3(0f, 1f, 0f) + this.Specs.GroundOffset;
				
			this.Body.interpolator.a(o.Point + l, Quat.FromMatrix(k));
			this.IsPlaced = true;
		}
		
		/// <summary>
		/// AirborneTime grows while no wheel touches the ground. PartialContactTime grows while at
		/// least one wheel is off the ground. Each resets to 0 when its condition ends. All four
		/// WheelSimulators must be non-null.
		/// </summary>
		protected void UpdateContactTimers(float j)
		{
			bool k = false;
			bool l = true;
			for (int m = 0; m < 4; m = m + 1)
			{
				k |= this.WheelSimulators[m].InContact;
				l &= this.WheelSimulators[m].InContact;
			}
			if (k)
			{
				this.AirborneTime = 0f;
			}
			else
			{
				this.AirborneTime += j;
			}
			if (l)
			{
				this.PartialContactTime = 0f;
			}
			else
			{
				this.PartialContactTime += j;
			}
		}
		
		[MethodImpl(MethodImplOptions.NoInlining)]
		public float GetForwardSpeed()
		{
			Matrix3x3 k = Orientation;
			float j = Vec3.a(this.Body.GetVelocity(), k.A(2));
			if (this.EnableLogging)
			{
				// Logs the exact bit pattern of the value, widened to double, in hex.
				Global.LogInfo(string.Format("speed={0:X}", BitConverter.DoubleToInt64Bits((double) j)), null);
			}
			return j;
		}
		
		/// <summary>
		/// Builds the snapshot on first use, so Engine must already exist here. Both per-wheel
		/// lists get one entry per simulator slot, starting as false and 0, so that FillSnapshot
		/// can assign by index.
		/// </summary>
		protected VehicleState GetOrCreateState()
		{
			if (this.State == null)
			{
				this.State = new VehicleState();
				this.State.EngineRedline = this.Engine.Curve.MaxSpeed;
				this.State.EngineIdleRpm = this.Engine.Curve.MinSpeed;
				this.State.WheelGrounded.Clear();
				this.State.SurfaceIds.Clear();
				
				int j = 0;
				int Count = this.WheelSimulators.Length;
				while (j < Count)
				{
					this.State.WheelGrounded.Add(false);
					this.State.SurfaceIds.Add(0);
					j = j + 1;
				}
			}
			return this.State;
		}
		
		public Vec3 GetVelocity()
		{
			return Body.GetVelocity();
		}
		
		public Vec3 GetVelocityDirection()
		{
			Vec3 j = GetVelocity();
			j.Normalize();
			return j;
		}
		
		public bool IsAirborneFor(float j)
		{
			return this.AirborneTime >= j;
		}
		
		/// <summary>
		/// For each point in k it adds the body's velocity magnitude at that point and the matching
		/// load in m, so m needs at least k.Count entries. Both totals persist until the next
		/// Update or Reset.
		/// </summary>
		public void AccumulateContacts(BodyBase j, List<Vec3> k, List<Vec3> l, List<float> m)
		{
			float n = 0f;
			float o = 0f;
			for (int p = 0; p < k.Count; p = p + 1)
			{
				Vec3 q = Body.GetPointVelocity(k[p]);
				n += q.Magnitude();
				o += m[p];
			}
			this.totalForce += n;
			this.TotalLoad += o;
		}
		
		public virtual void OnPhysicsStep(float j)
		{
		}
		
		/// <summary>
		/// Raycast filter that rejects only this vehicle's own body.
		/// </summary>
		public bool IsOtherBody(BodyBase j, Vec3 k, float l)
		{
			if (j == Body)
			{
				return false;
			}
			return true;
		}
		
		/// <summary>
		/// Resets whichever parts are present. Body must be non-null. DragCoefficient returns to 1
		/// and RollingResistanceScale to 0, which puts ApplyDrag back at its base coefficient.
		/// </summary>
		public virtual void Reset()
		{
			this.SteeringAngle = 0f;
			this.totalForce = 0f;
			this.TotalLoad = 0f;
			this.AirborneTime = 0f;
			this.PartialContactTime = 0f;
			this.DragCoefficient = 1f;
			this.RollingResistanceScale = 0f;
			for (int j = 0; j < 4; j = j + 1)
			{
				if (this.WheelSimulators[j] != null)
				{
					this.WheelSimulators[j].Reset();
				}
				if (this.WheelControllers[j] != null)
				{
					this.WheelControllers[j].Reset();
				}
			}
			for (int k = 0; k < 2; k = k + 1)
			{
				if (this.Differentials[k] != null)
				{
					this.Differentials[k].Reset();
				}
			}
			if (this.Engine != null)
			{
				this.Engine.Reset();
			}
			if (this.Gearbox != null)
			{
				this.Gearbox.Reset();
			}
			Body.SetForce(Vec3.Zero);
			Body.SetVelocity(Vec3.Zero);
			this.contactTime = 0f;
			this.contactIndex = 0;
			this.IsLimpMode = false;
		}
		
		public void SetNoiseSeed(int j)
		{
			// A seed of 0 leaves NoiseSource as it was, so the drag keeps its previous noise or
			// has none.
			if (j != 0)
			{
				this.NoiseSource = new SeededRandom(j);
			}
		}
		
		public virtual void SetEnabled(bool j)
		{
			this.ActiveFlag = j;
		}
		
		/// <summary>
		/// The pose is read first so that the snapshot and subclass steps see the current
		/// transform. The sums are cleared after FillSnapshot, so each snapshot reports what was
		/// gathered since the previous Update. contactIndex becomes -1 here but 0 in Reset.
		/// </summary>
		public virtual void Update(float timeStep)
		{
			Position = Body.interpolator.GetPosition();
			Orientation = Matrix3x3.FromQuaternion(Body.interpolator.GetRotation());
			FillSnapshot(timeStep);
			this.totalForce = 0f;
			this.TotalLoad = 0f;
			this.contactTime = 0f;
			this.contactIndex = -1;
		}
		
		protected virtual bool FillSnapshot(float j)
		{
			// Nothing is filled until StateSnapshot has been read at least once.
			if (this.State == null)
			{
				return false;
			}
			if (this.Engine != null)
			{
				this.State.EngineTorque = this.Engine.GetTorque(this.Engine.AngularVelocity);
				this.State.ThrottleCommand = this.Engine.Throttle;
			}
			if (this.Gearbox != null)
			{
				this.State.GearIndex = this.Gearbox.GearIndex;
			}
			float k = 0f;
			for (int l = 0; l < 4; l = l + 1)
			{
				TyreModelBase m = this.WheelSimulators[l];
				if (m != null)
				{
					this.State.WheelGrounded[l] = m.InContact;
					// Airborne wheels, and wheels whose surface tag is null, keep their previous
					// surface id.
					if (m.InContact && m.Tyre.Tag != null)
					{
						this.State.SurfaceIds[l] = m.Tyre.Tag.GroupId;
					}
					// k starts at 0. For each wheel whose GetInertia() is true, the absolute
					// GetRatio() is folded into k through MathUtil.b, and the result becomes
					// MaxSlip.
					if (m.GetInertia())
					{
						k = MathUtil.b(k, MathUtil.Abs(m.GetRatio()));
					}
				}
			}
			this.State.MaxSlip = k;
			this.State.TotalForce = this.totalForce;
			this.State.TotalLoad = this.TotalLoad;
			this.State.Velocity = this.GetVelocity();
			return true;
		}
	}
}
