namespace VehiclePhysics
{
	using Achievements;
	using App.Core;
	using Http;
	using App.Configuration;

	using UnityEngine;
	
	/// <summary>
	/// Plain settings of a vehicle, read as public fields; the two methods below blend a low-speed
	/// and a high-speed value by speed.
	/// </summary>
	public class VehicleSpecs
	{
		public float DampingCoefficient;
		public float AntiRollFront;
		
		public WheelSettings Geometry = new WheelSettings();
		public float AntiRollRear = 5000f;
		public Vec3 BodySize = Vec3.Zero;
		public float DragArea = 0.21780002f;
		public float BrakeBias = 0.6f;
		public float SpecificAirDensity = 1.2f;
		public float TireFriction = 0.9f;
		public float MaxTractiveForce = 40000f;
		public BrakeSettings AxleSettings = new BrakeSettings();
		public float Epsilon = 0.0000001f;
		public Vec3 InitialVelocity = Vec3.Zero;
		public Vec3 CenterOfMass = new Vec3(0f, 1.6f, 0f);
		public float ShiftThreshold = 0.3f;
		public Vec3 ColliderCenter = Vec3.Zero;

		public EngineCurve Powertrain = new EngineCurve();

		public Vec3[] WheelOffsets = new Vec3[] { new Vec3(-1f, 0f, 1.5f), new Vec3(1f, 0f, 1.5f), new Vec3(-1f, 0f, -1.5f), new Vec3(1f, 0f, -1.5f) };

		public Vec3 DragCenter = Vec3.Zero;
		public Vec3 ChassisCenter = new Vec3(0f, 3.1f, 0f);
		public Vec3 SteeringPivot = Vec3.Zero;
		public Vec3 FrontAxlePosition = new Vec3(0f, 0.675f, 2.2f);

		public float Mass = 1600f;

		public Vec3 GroundOffset = Vec3.Zero;

		public float MaxRollSpeed = 6f;
		public float RollInertia = 5f;
		public Vec3 ForceOffset = Vec3.Zero;
		public Vec3 ForceOrigin = Vec3.Zero;
		public Vec3 SuspensionAnchor = new Vec3(0f, 1.6f, 0f);
		public float FrontDiffRatio = 1f;
		public float SteerAngleLowSpeed = 35f;
		public float SteerAngleHighSpeed = 10f;
		public float BrakeTorqueLow = 180f;
		public float BrakeTorqueHigh = 80f;
		public float SpeedRangeMax = 180f;
		public float SpeedRangeMin = 180f;
		public Vec3 ColliderSize = new Vec3(1.9f, 1.32f, 4.8f);

		public Transmission Driveline = new Transmission();
		public TyreParameters Chassis = new TyreParameters();
		public SuspensionConfig Aero = new SuspensionConfig();
		public Transmission.ShiftState DriveMode;

		public float MaxBrakeTorque;

		public float MinBrakeTorque;

		public float RearDiffRatio;

		public Shape ColliderShape;
		
		public VehicleSpecs()
		{
		}
		
		public float SteerAngleAt(float j)
		{
			// k places j in the speed range: j at SpeedRangeMin gives 0, j at SpeedRangeMax gives
			// 1.
			float k = (j - this.SpeedRangeMin) / (this.SpeedRangeMax - this.SpeedRangeMin);
			k = MathUtil.C(1f, k);
			k = MathUtil.b(0f, k);
			k = MathUtil.g(k * 3.1415927f / 2f);
			// Linear blend of the two angles by k: k = 0.5 with the defaults gives 35 × 0.5 + 10 ×
			// 0.5 = 22.5.
			float l = this.SteerAngleLowSpeed * (1f - k) + this.SteerAngleHighSpeed * k;
			return l;
		}
		
		public float BrakeTorqueAt(float j)
		{
			// Same k as in SteerAngleAt, blending BrakeTorqueLow and BrakeTorqueHigh instead.
			float k = (j - this.SpeedRangeMin) / (this.SpeedRangeMax - this.SpeedRangeMin);
			k = MathUtil.C(1f, k);
			k = MathUtil.b(0f, k);
			k = MathUtil.g(k * 3.1415927f / 2f);
			// k = 0.5 with the defaults gives 180 × 0.5 + 80 × 0.5 = 130.
			float l = this.BrakeTorqueLow * (1f - k) + this.BrakeTorqueHigh * k;
			return l;
		}
	}
}
