/*
 * Builds a four-wheel vehicle from Specs and drives it once per Update. Position() creates the
 * body, wheels, drivetrain and tyres in a fixed order, adds the body to the world, sets
 * IsInitialized and resets; Orientation() detaches them again. Each Update turns driver input into
 * throttle, brake and steering amounts. It then updates wheels and anti-roll, steering and
 * throttle, runs the engine, applies tyre forces and brake torques, integrates the tyres, applies
 * drag, updates the contact timers, and sets body parameters based on ground contact. The amounts
 * written by ProcessInput are read later in the same step, so the call order in Update is fixed.
 */
namespace VehiclePhysics
{
	using Achievements;
	using App.Core;
	using Http;
	using App.Configuration;

	using System;
	using System.Linq;
	using UnityEngine;
	
	public class VehicleController : VehicleBase
	{
		private const float BaseDrag = 0.4f;
		/// <summary>
		/// Below this absolute forward speed, a frame with zero throttle forces full brake.
		/// </summary>
		private const float AutoBrakeSpeed = 3.5f;
		private const float RollingDrag = 0.4f;
		/// <summary>
		/// Used as a speed: below it the pedals may switch between forward and reverse. Also used
		/// as an airborne time in seconds.
		/// </summary>
		private const float StopThreshold = 0.05f;
		private const float SteerRampRate = 2f;
		
		public float BrakeInput;
		public float ParkingBrakeInput;
		public bool LockRequested;
		public float SteerInput;
		public float ThrottleInput;
		public bool InputActive = true;
		public bool AutoClutchEnabled = true;
		
		private bool aeroEnabled;
		
		/// <summary>
		/// Rises by 2 per second while any brake is requested and drops to 0 otherwise. The
		/// snapshot stores it as SteerRamp.
		/// </summary>
		private float brakeRamp;
		
		private Shape boxShape;
		private Shape bodyShape;
		
		/// <summary>
		/// Sum of Specs.Aero.MaxForce and Specs.Chassis.Mass added during setup.
		/// UpdateEffectiveSpeed uses it.
		/// </summary>
		private float totalMass;
		private float brakeAmount;
		private bool handbrakeEngaged;
		private float steerAmount;
		private float throttleAmount;
		/// <summary>
		/// When true, the throttle and brake pedals swap roles.
		/// </summary>
		private bool isReversing;
		private float lastThrottle;
		
		public VehicleController(PhysicsManager j) : base(j)
		{
		}
		
		public override void OnPhysicsStep(float j)
		{
			this.PostStep(j);
		}
		
		/// <summary>
		/// Clears the controller's per-frame amounts and copies AutoClutchEnabled into the gearbox
		/// before the base reset runs.
		/// </summary>
		public override void Reset()
		{
			this.throttleAmount = 0f;
			this.brakeAmount = 0f;
			this.steerAmount = 0f;
			this.handbrakeEngaged = false;
			this.lastThrottle = 0f;
			this.brakeRamp = 0f;
			this.isReversing = false;
			this.aeroEnabled = false;
			if (this.Gearbox != null)
			{
				this.Gearbox.AutoShift = this.AutoClutchEnabled;
			}
			base.Reset();
		}
		
		/// <summary>
		/// IsActive true is the locked state: ProcessInput then holds neutral with full brake. When
		/// leaving that state in neutral, the gearbox goes to gear 1 and the engine begins a shift
		/// toward ShiftUpSpeed minus 500 with a blend factor of 0.01.
		/// </summary>
		public override void SetEnabled(bool j)
		{
			if (base.IsActive && !j)
			{
				if (this.Engine != null && this.Gearbox != null)
				{
					if (this.Gearbox.GearIndex == 0)
					{
						this.Gearbox.GearIndex = 1;
						this.Engine.BlendFactor = 0.01f;
						this.Engine.BeginShift(this.Engine.Curve.ShiftUpSpeed - 500f, 30f);
					}
				}
				else
				{
					Global.LogError("MVVehicleV1 SetLock: engine or gearbox missing.", null);
				}
			}
			base.SetEnabled(j);
		}
		
		public override void Update(float timeStep)
		{
			// The base update always runs, so the pose and snapshot stay current even before
			// initialisation.
			base.Update(timeStep);
			if (!this.IsInitialized)
			{
				return;
			}
			ProcessInput(timeStep);
			
			base.Body.Enable();
			
			Engine.IsLimited = IsLimpMode;
			UpdateEffectiveSpeed();
			UpdateWheels(timeStep);
			UpdateSteering(timeStep);
			UpdateThrottle(timeStep);
			// Wheel torque is cleared before Engine.Update so that the drive torque and the brake
			// torque added in UpdateTyres start from zero each frame.
			for (int j = 0; j < 4; j = j + 1)
			{
				WheelSimulators[j].Torque = 0f;
			}
			Engine.Update(timeStep);
			UpdateTyres(timeStep);
			IntegrateTyres(timeStep);
			Engine.ComputeOutput(timeStep);
			ApplyDrag(timeStep);
			if (aeroEnabled)
			{
				ApplyAerodynamics();
			}
			base.UpdateContactTimers(timeStep);
			
			bool tw = true;
			for (int k = 0; k < 4; k = k + 1)
			{
				tw &= WheelSimulators[k].InContact;
			}
			
			// Chooses body parameters by contact state. Airborne for more than 0.05 s gives (0,
			// 0.4) and 0.5. All wheels grounded with the handbrake gives zeros. Partial contact
			// for under 0.2 s gives (0, 0.2) and 0, which also covers every fully grounded frame
			// without the handbrake. Anything else gives (0, 0.4) and 0.5.
			if (AirborneTime > StopThreshold)
			{
				base.Body.ApplyImpulse(0f, 0.4f);
				base.Body.SetMass(0.5f);
			}
			else if (tw && handbrakeEngaged)
			{
				base.Body.ApplyImpulse(0f, 0f);
				base.Body.SetMass(0f);
			}
			else if (PartialContactTime < 0.2f)
			{
				base.Body.ApplyImpulse(0f, 0.2f);
				base.Body.SetMass(0f);
			}
			else
			{
				base.Body.ApplyImpulse(0f, 0.4f);
				base.Body.SetMass(0.5f);
			}
		}
		
		protected override bool FillSnapshot(float j)
		{
			// Controller fields are added only when the base fill succeeded, that is, once the
			// snapshot exists.
			bool k = base.FillSnapshot(j);
			if (!k)
			{
				return false;
			}
			this.State.SavedThrottle = this.lastThrottle;
			this.State.SteerRamp = this.brakeRamp;
			this.State.ReverseEngaged = this.isReversing;
			return true;
		}
		
		/// <summary>
		/// Hides the base property with an initialiser. It returns false before the body joins the
		/// world if Specs is missing or any setup step fails. Reset runs last, after the body is
		/// registered, so every part exists when it is reset.
		/// </summary>
		public new virtual bool Position()
		{
			bool j = PrepareSetup();
			if (!j)
			{
				return false;
			}
			j = CreateComponents();
			if (!j)
			{
				return false;
			}
			base.World.AddObject(base.Body);
			this.IsInitialized = true;
			Reset();
			return true;
		}
		
		/// <summary>
		/// Drops the wheel, tyre, differential, gearbox and engine references, then removes the
		/// body from the world and clears its shape. Brakes and IsInitialized are left unchanged.
		/// </summary>
		public new virtual bool Orientation()
		{
			for (int j = 0; j < 4; j = j + 1)
			{
				WheelSimulators[j] = null;
				WheelControllers[j] = null;
			}
			this.Gearbox = null;
			this.Engine = null;
			this.Differentials[0] = null;
			this.Differentials[1] = null;
			base.World.RemoveObject(base.Body);
			base.Body.shape = null;
			return true;
		}
		
		/// <summary>
		/// m true means a locked differential with the handbrake on, which uses full brake input;
		/// otherwise brakeRamp is used, and 0 returns 0 early. The cap s is ω² divided by the
		/// inverse ratio, the inverse inertia and the timestep, plus the wheel's current torque,
		/// taken as an absolute value. For example, ω=2, inverse ratio 1, inverse inertia 0.5 and a
		/// timestep of 0.02 give 400 plus the torque. s and the brake torque are combined through
		/// MathUtil.C. The sign opposes the spin: ω of 0 or more gives a negative result.
		/// </summary>
		private float ComputeBrakeTorque(float j, TyreModelBase k, Brake l, bool m)
		{
			if (this.Specs == null)
			{
				return 0f;
			}
			float n;
			if (m)
			{
				n = 1f;
			}
			else
			{
				n = this.brakeRamp;
			}
			if (0f == n)
			{
				return 0f;
			}
			float o = l.ComputeTorque(n, j);
			float p = k.WheelAngularVelocity;
			float q = p * p;
			float r;
			if (0f <= p)
			{
				r = -1f;
			}
			else
			{
				r = 1f;
			}
			float s = q / ((PoweredNode) k).GetInverseRatio() / ((PoweredNode) k).GetInverseInertia() / j;
			s += k.Torque;
			s = MathUtil.Abs(s);
			o = MathUtil.C(s, o);
			float t = o * r;
			return t;
		}
		
		private bool PrepareSetup()
		{
			if (this.Specs == null)
			{
				return false;
			}
			ConfigureDefaults();
			return true;
		}
		
		private void ConfigureDefaults()
		{
		}
		
		/// <summary>
		/// Replaces any earlier parts with new ones, then configures them in dependency order.
		/// Wheels need the simulators, the drivetrain wires those simulators, and tyres attach to
		/// the differentials set up there. It stops at the first failing step.
		/// </summary>
		private bool CreateComponents()
		{
			if (this.Specs == null)
			{
				return false;
			}
			for (int j = 0; j < 4; j = j + 1)
			{
				WheelControllers[j] = new Wheel();
				WheelSimulators[j] = new TyreModel();
			}
			for (int k = 0; k < 2; k = k + 1)
			{
				Differentials[k] = new Differential();
				Brakes[k] = new Brake();
			}
			Gearbox = new Gearbox();
			Engine = new Engine();
			if (!SetupBody())
			{
				return false;
			}
			if (!SetupWheels())
			{
				return false;
			}
			if (!SetupDrivetrain())
			{
				return false;
			}
			if (!SetupTyres())
			{
				return false;
			}
			if (!ValidateSetup())
			{
				return false;
			}
			return true;
		}
		
		private bool ValidateSetup()
		{
			if (this.Specs == null)
			{
				return false;
			}
			return true;
		}
		
		private bool SetupBody()
		{
			if (this.Specs == null)
			{
				return false;
			}
			
			if (this.Specs.ColliderShape != null)
			{
				// The collider is offset by ColliderCenter minus GroundOffset, which matches the
				// GroundOffset added back in PlaceOnGround.
				this.bodyShape = base.World.Shapes.GetScaledShape(this.Specs.ColliderShape, this.Specs.ColliderCenter - this.Specs.GroundOffset, default(Quat));
				this.Body = base.World.CreateObject(this.bodyShape, false, false);
				
				// A zero ColliderSize falls back to BodySize for the box inertia passed to
				// ApplyForceAt with the mass.
				if (0f == this.Specs.ColliderSize.X && 0f == this.Specs.ColliderSize.Y && 0f == this.Specs.ColliderSize.Z)
				{
					float j = this.Specs.Mass;
					Vec3 k = UnityConversions.ComputeBoxInertia(this.Specs.BodySize, j);
					
					base.Body.ApplyForceAt(j, k);
				}
				else
				{
					float l = this.Specs.Mass;
					Vec3 m = UnityConversions.ComputeBoxInertia(this.Specs.ColliderSize, l);
					
					base.Body.ApplyForceAt(l, m);
				}
			}
			else
			{
				// Fails only when all three dimensions are 0 or less, so one positive dimension is
				// enough to continue.
				if (0f >= this.Specs.BodySize.X && 0f >= this.Specs.BodySize.Y && 0f >= this.Specs.BodySize.Z)
				{
					Global.Fail("Invalid body size for tensor calculation (col-box set up)");
					return false;
				}
				
				Vec3 n = this.Specs.BodySize;
				float o = this.Specs.Mass;
				this.boxShape = base.World.Shapes.GetBoxShape(n);
				this.bodyShape = base.World.Shapes.GetScaledShape(this.boxShape, this.Specs.ColliderCenter - this.Specs.GroundOffset, default(Quat));
				this.Body = base.World.CreateObject(this.bodyShape, false, false);
				
				Vec3 p = UnityConversions.ComputeBoxInertia(n, o);
				
				base.Body.ApplyForceAt(o, p);
			}
			
			base.Body.SetDamping(0.1f);
			base.Body.ApplyImpulse(0f, this.Specs.DampingCoefficient);
			this.WheelsPendingReset = false;
			return true;
		}
		
		private bool SetupWheels()
		{
			if (this.Specs == null)
			{
				return false;
			}
			// Every wheel shares one SuspensionConfig. Specs.WheelOffsets needs at least four
			// entries.
			SuspensionConfig j = this.Specs.Aero;
			this.totalMass += j.MaxForce;
			for (int k = 0; k < 4; k = k + 1)
			{
				Wheel l = WheelControllers[k];
				l.Initialize(j, WheelSimulators[k], this);
				l.LocalPosition = this.Specs.WheelOffsets[k];
			}
			return true;
		}
		
		private bool SetupDrivetrain()
		{
			if (this.Specs == null)
			{
				return false;
			}
			// Differential 0 drives wheels 0 and 1, and differential 1 drives wheels 2 and 3. The
			// rear one is always locked, which is what lets the handbrake reach it in UpdateTyres.
			Differential j = this.Differentials[0];
			Differential k = this.Differentials[1];
			j.Attach(this);
			j.ConnectOutputs(this.WheelSimulators[0], this.WheelSimulators[1]);
			k.Attach(this);
			k.ConnectOutputs(this.WheelSimulators[2], this.WheelSimulators[3]);
			
			Transmission l = this.Specs.Driveline;
			j.MaxAngle = this.Specs.FrontDiffRatio;
			k.MaxAngle = this.Specs.RearDiffRatio;
			j.Ratio2 = l.EfficiencyLoss;
			k.Ratio2 = l.ReverseRatio;
			
			this.Engine.Attach(this);
			this.Gearbox.Attach(this);
			k.Locked = true;
			this.Engine.ConnectOutput(0, this.Gearbox);
			// Engaging drives the rear, StaticFront drives the front, and Engaged drives both
			// through outputs 0 and 1. Any other mode leaves the gearbox output unconnected.
			if (this.Specs.DriveMode == Transmission.ShiftState.Engaging)
			{
				this.Gearbox.ConnectOutput(0, k);
			}
			else if (Transmission.ShiftState.StaticFront == this.Specs.DriveMode)
			{
				this.Gearbox.ConnectOutput(0, j);
			}
			else if (this.Specs.DriveMode == Transmission.ShiftState.Engaged)
			{
				this.Gearbox.ConnectOutput(0, j);
				this.Gearbox.ConnectOutput(1, k);
			}
			return true;
		}
		
		private bool SetupTyres()
		{
			if (this.Specs == null)
			{
				return false;
			}
			TyreParameters j = this.Specs.Chassis;
			this.totalMass += j.Mass;
			
			for (int k = 0; k < 4; k = k + 1)
			{
				TyreModel tyre = this.WheelSimulators[k] as TyreModel;
				
				if (tyre != null)
				{
					// The wheel index picks the axle's differential, matching the wiring in
					// SetupDrivetrain.
					Differential differential = k < 2 ? this.Differentials[0] : this.Differentials[1];
					
					tyre.Attach(differential, j);
				}
			}
			// Both axles share one BrakeSettings and differ only in IsFront.
			BrakeSettings l = this.Specs.AxleSettings;
			this.Brakes[0].Attach(l);
			this.Brakes[0].IsFront = true;
			this.Brakes[1].Attach(l);
			this.Brakes[1].IsFront = false;
			return true;
		}
		
		private void ApplyAerodynamics()
		{
			// Both coefficients below have the 0.5·density·area form and are scaled by squared
			// forward speed, so at a speed of 20 they are multiplied by 400.
			float j = MathUtil.Abs(base.GetForwardSpeed());
			float k = j * j;
			
			Quat r = base.Body.interpolator.GetRotation();
			Matrix3x3 s = Matrix3x3.FromQuaternion(r);
			Vec3 k0 = s.A(1);
			Vec3 k1 = s.A(2);
			
			float k2 = Vec3.a(this.GetVelocityDirection(), k1);
			if (0f > k2)
			{
				k2 = 0f;
			}
			// Stiffness is converted from degrees to radians here but not in k4. k2 is floored at
			// 0, so motion against that axis gives no k3 term.
			float k3 = 0.5f * this.Specs.Geometry.Span * this.Specs.Geometry.Travel * this.Specs.Geometry.Bias * (this.Specs.Geometry.Stiffness * 0.017453292f) * AirDensity * k2;
			float k4 = 0.5f * this.Specs.Geometry.Span * this.Specs.Geometry.Travel * this.Specs.Geometry.Damping * this.Specs.Geometry.Stiffness * AirDensity;
			
			float k5 = k3 * k;
			float k6 = k4 * k;
			
			Vec3 k7 = base.Position + s * this.Specs.Geometry.Anchor;
			Vec3 k8 = base.Position + s * this.Specs.Geometry.Axis;
			
			Vec3 k9 = k1 * -1f * k6 + k0 * k5;
			
			if (this.DebugTrace)
			{
				Global.LogInfo(string.Format("force X={0,16:X} Y={1,16:X} Z={2,16:X}", BitConverter.DoubleToInt64Bits((double) k9.X), BitConverter.DoubleToInt64Bits((double) k9.Y), BitConverter.DoubleToInt64Bits((double) k9.Z)), null);
				Global.LogInfo(string.Format("worldPosFront X={0,16:X} Y={1,16:X} Z={2,16:X}", BitConverter.DoubleToInt64Bits((double) k7.X), BitConverter.DoubleToInt64Bits((double) k7.Y), BitConverter.DoubleToInt64Bits((double) k7.Z)), null);
				Global.LogInfo(string.Format("worldPosRear X={0,16:X} Y={1,16:X} Z={2,16:X}", BitConverter.DoubleToInt64Bits((double) k8.X), BitConverter.DoubleToInt64Bits((double) k8.Y), BitConverter.DoubleToInt64Bits((double) k8.Z)), null);
			}
		}
		
		private void ApplyDrag(float j)
		{
			float k = 1f;
			if (this.NoiseSource != null)
			{
				// A noise factor in [0.99, 1.01) when a noise source is seeded, otherwise exactly
				// 1.
				k = 1f + ((float) this.NoiseSource.NextDouble() - 0.5f) * 2f * 0.01f;
			}
			
			Vec3 l = base.Body.GetVelocity();
			
			Vec3 m = l;
			float n = m.Normalize();
			n *= n;
			
			// With the defaults set by Reset (DragCoefficient 1, RollingResistanceScale 0), q is
			// 0.8 and r is 0.8·0.93, or 0.744, before noise. Limp mode scales q by 0.8.
			float o = 0.4f + 0.4f * this.DragCoefficient;
			float p = 0.4f * this.RollingResistanceScale * 50f;
			float q = o + p;
			if (this.IsLimpMode)
			{
				q *= 0.8f;
			}
			
			float r = q * 0.93f * k;
			// The vector is scaled by the negated square of the value Normalize returned.
			m *= -n;
			base.Body.MoveTo(m * r);
			
			if (this.DebugTrace)
			{
				Global.LogInfo(string.Format("dragVec*drag X={0,16:X} Y={1,16:X} Z={2,16:X}", BitConverter.DoubleToInt64Bits((double) (m * r).X), BitConverter.DoubleToInt64Bits((double) (m * r).Y), BitConverter.DoubleToInt64Bits((double) (m * r).Z)), null);
			}
		}
		
		/// <summary>
		/// Acts only when both wheels are in contact. Opposite vectors along Vec3.ahp, sized by
		/// stiffness times the difference in lengths, are applied at the two contact points. A
		/// stiffness of 1000 and a difference of 0.02 give 20 on each side.
		/// </summary>
		private void ApplyAntiRoll(float j, Wheel k, Wheel l, float m)
		{
			TyreModelBase n = k.State;
			TyreModelBase o = l.State;
			if (!n.InContact || !o.InContact)
			{
				return;
			}
			float p = k.GetLength() - l.GetLength();
			float q = m * p;
			Vec3 r = Vec3.ahp;
			base.Body.SetTransformAndVelocity(k.State.ContactPoint, r * -q);
			base.Body.SetTransformAndVelocity(l.State.ContactPoint, r * q);
			
			if (this.DebugTrace)
			{
				Global.LogInfo(string.Format("(upVec*-force) X={0,16:X} Y={1,16:X} Z={2,16:X}", BitConverter.DoubleToInt64Bits((double) (r * -q).X), BitConverter.DoubleToInt64Bits((double) (r * -q).Y), BitConverter.DoubleToInt64Bits((double) (r * -q).Z)), null);
				Global.LogInfo(string.Format("(upVec*force) X={0,16:X} Y={1,16:X} Z={2,16:X}", BitConverter.DoubleToInt64Bits((double) (r * q).X), BitConverter.DoubleToInt64Bits((double) (r * q).Y), BitConverter.DoubleToInt64Bits((double) (r * q).Z)), null);
			}
		}
		
		private void ProcessInput(float j)
		{
			// Steering is cleared every frame and refilled only in the unlocked branch, so a
			// locked vehicle steers back toward 0.
			this.InputActive = false;
			this.steerAmount = 0f;
			
			float k = MathUtil.Abs(base.GetForwardSpeed());
			bool l = this.LockRequested;
			if (l != base.IsActive)
			{
				this.SetEnabled(l);
			}
			if (!(base.IsActive))
			{
				if (this.Engine.BlendFactor >= 1f && this.AutoClutchEnabled)
				{
					this.Gearbox.AutoShift = true;
				}
				if (this.Gearbox.AutoShift && !(this.Engine.IsConnected()))
				{
					this.Engine.BlendFactor = 1f;
				}
				
				this.steerAmount = this.SteerInput;
				if (0f < this.steerAmount)
				{
					this.InputActive = true;
				}
				this.handbrakeEngaged = 1f == this.ParkingBrakeInput;
				
				float m = this.ThrottleInput;
				float n = this.BrakeInput;
				
				// Direction changes only when nearly stopped. Brake pressed while going forward
				// selects gear -1, and throttle pressed while reversing goes back to gear 1.
				if (0f < m || 0f < n)
				{
					if (k < StopThreshold)
					{
						if (!this.isReversing)
						{
							if (0f != n)
							{
								this.isReversing = true;
								this.Gearbox.GearIndex = -1;
								if (this.Engine.IsConnected())
								{
									this.Engine.GetInverseRatio();
									this.Engine.BlendFactor = 1f;
								}
							}
						}
						else if (0f != m)
						{
							this.isReversing = false;
							this.Gearbox.GearIndex = 1;
						}
					}
					this.InputActive = true;
				}
				if (!(this.isReversing))
				{
					this.throttleAmount = m;
					this.brakeAmount = n;
				}
				else
				{
					this.brakeAmount = m;
					this.throttleAmount = n;
				}
				// Auto-hold: zero throttle below 3.5 forces full brake, which also triggers the
				// wheel hold in UpdateTyres.
				if (0f == this.throttleAmount && k < AutoBrakeSpeed)
				{
					this.brakeAmount = 1f;
				}
				// Partial throttle is remapped into [0.5, 1), so 0.2 becomes 0.6. Full throttle of
				// 1 is left unchanged.
				if (0f < this.throttleAmount && 1f > this.throttleAmount)
				{
					this.throttleAmount = 0.5f + this.throttleAmount / 2f;
				}
			}
			else
			{
				// Locked: the gearbox is in neutral with no auto shift and no blend, and the brake
				// is fully applied.
				this.Gearbox.AutoShift = false;
				this.Gearbox.GearIndex = 0;
				this.Engine.BlendFactor = 0f;
				
				this.throttleAmount = this.ThrottleInput;
				this.brakeAmount = 1f;
			}
			if (0f < this.brakeAmount)
			{
				// With dt=0.1 the ramp rises by 0.2 per frame, combined with 1 through MathUtil.C.
				this.brakeRamp += 2f * j;
				this.brakeRamp = MathUtil.C(1f, this.brakeRamp);
				this.InputActive = true;
			}
			else
			{
				this.brakeRamp = 0f;
			}
		}
		
		private void UpdateThrottle(float j)
		{
			if (0f != this.throttleAmount)
			{
				// The last non-zero throttle is kept for the snapshot even after the pedal is
				// released.
				this.lastThrottle = this.throttleAmount;
				this.Engine.Throttle = this.lastThrottle;
			}
			else
			{
				this.Engine.Throttle = 0f;
			}
		}
		
		/// <summary>
		/// Above 50 km/h it adds totalMass/150 for each km/h over 50: totalMass 1500 at 70 km/h
		/// gives 10·20, or 200, on top of AeroSpeedBase. Limp mode adds a fixed 2.5. Steering and
		/// the tyre multipliers use the result.
		/// </summary>
		private void UpdateEffectiveSpeed()
		{
			this.EffectiveSpeed = this.AeroSpeedBase;
			float j = base.SpeedKmh;
			j -= 50f;
			
			if (this.EnableLogging)
			{
				Global.LogInfo(string.Format("kmh={0:X} ForwardSpeedKmh={1:X} GetForwardSpeed={2:X}", BitConverter.DoubleToInt64Bits((double) j), BitConverter.DoubleToInt64Bits((double) base.SpeedKmh), BitConverter.DoubleToInt64Bits((double) base.GetForwardSpeed())), null);
			}
			
			float k = 0f;
			if (this.IsLimpMode)
			{
				k = 2.5f;
			}
			else if (0f < j)
			{
				k = this.totalMass / 150f * j;
			}
			
			this.EffectiveSpeed = this.AeroSpeedBase + k;
		}
		
		private void UpdateSteering(float j)
		{
			if (Specs == null)
			{
				return;
			}
			float k = base.SpeedKmh;
			float l = 4.2f;
			float m = 40f;
			// n is 168, and the squared forward speed is combined with n·1.2 (201.6) through
			// MathUtil.b before dividing.
			float n = m * l;
			
			float o = base.GetForwardSpeed();
			float p = o * o;
			p = MathUtil.b(p, n * AirDensity);
			
			float q = MathUtil.b(EffectiveSpeed / 3f, 1.8f);
			float r = MathUtil.g(n / p) * q;
			// 0.5235988 is 30° in radians. The handbrake forces this value, and the result is
			// converted to degrees before scaling by steerAmount.
			r = MathUtil.C(r, 0.5235988f);
			if (this.handbrakeEngaged)
			{
				r = 0.5235988f;
			}
			r *= 57.295776f;
			float s = r * this.steerAmount;
			// The angle moves toward the target s by Specs.BrakeTorqueAt(km/h) times dt per frame,
			// then is combined with s through MathUtil.b or MathUtil.C depending on direction.
			float t = this.Specs.BrakeTorqueAt(k);
			t *= j;
			float u = s - this.SteeringAngle;
			if (u < 0f)
			{
				this.SteeringAngle -= t;
				this.SteeringAngle = MathUtil.b(s, this.SteeringAngle);
			}
			else
			{
				this.SteeringAngle += t;
				this.SteeringAngle = MathUtil.C(s, this.SteeringAngle);
			}
		}
		
		private void UpdateWheels(float j)
		{
			// Null controllers are skipped here, but ApplyAntiRoll does not check its wheels for
			// null.
			foreach (Wheel k in WheelControllers.Where(IsNotNull))
			{
				k.Update(j);
			}
			
			if (Specs == null)
			{
				return;
			}
			
			if (0f != Specs.AntiRollFront)
			{
				ApplyAntiRoll(j, WheelControllers[0], WheelControllers[1], Specs.AntiRollFront);
			}
			
			if (0f != Specs.AntiRollRear)
			{
				ApplyAntiRoll(j, WheelControllers[2], WheelControllers[3], Specs.AntiRollRear);
			}
		}
		
		private void UpdateTyres(float j)
		{
			int k = 0;
			// The explicit TyreModel loop variable casts each non-null simulator. k counts only
			// non-null entries, so the first two get the front brake.
			foreach (TyreModel l in WheelSimulators.Where(IsNotNull))
			{
				if (l.Source is Differential)
				{
					Differential n = l.Source as Differential;
					bool o = false;
					if (n.Locked && this.handbrakeEngaged)
					{
						o = true;
					}
					bool p = k >= 2;
					Brake q = null;
					
					if (p)
					{
						q = Brakes[1];
					}
					else
					{
						q = Brakes[0];
					}
					
					l.SlipCurveMultiplier = EffectiveSpeed * 1.1f;
					l.MaxForceMultiplier = EffectiveSpeed * 2f;
					Vec3 r;
					Vec3 s;
					bool t = l.ComputeForces(j, out s, out r);
					if (t)
					{
						l.ApplyForce(s, r);
					}
					
					float u = this.ComputeBrakeTorque(j, l, q, o);
					
					// Hold: with brakeAmount at exactly 1 and a signed forward speed below 2, the
					// wheel's torque and spin are zeroed instead of adding the brake torque.
					if (q != null && base.GetForwardSpeed() < 2f && 1f == this.brakeAmount)
					{
						l.Torque = 0f;
						l.WheelAngularVelocity = 0f;
					}
					else
					{
						l.Torque += u;
					}
				}
				k++;
			}
		}
		
		private void IntegrateTyres(float j)
		{
			// Every slot must be non-null, so this requires the parts created in CreateComponents.
			foreach (TyreModelBase k in WheelSimulators)
			{
				k.Integrate(j);
			}
		}
		
		private void PostStep(float j)
		{
		}
		
		/// <summary>
		/// Where predicates that skip empty slots in UpdateWheels and UpdateTyres.
		/// </summary>
		private static bool IsNotNull(Wheel j)
		{
			return !(j == null);
		}
		
		private static bool IsNotNull(TyreModelBase j)
		{
			return !(j == null);
		}
	}
}
