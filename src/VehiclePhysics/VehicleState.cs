/*
 * Data snapshot filled by FillSnapshot on each Update: engine values, gear, throttle, velocity,
 * the per-step force and load totals, and per-wheel lists.
 */
namespace VehiclePhysics
{
	using Achievements;
	using App.Core;
	using Http;
	using App.Configuration;

	using System.Collections.Generic;
	using UnityEngine;
	
	public class VehicleState
	{
		public float SteerRamp;
		/// <summary>
		/// Sized to the wheel count when the snapshot is created, and indexed by wheel slot.
		/// </summary>
		public List<int> SurfaceIds = new List<int>();
		public List<bool> WheelGrounded = new List<bool>();
		public float TotalLoad;
		public float EngineRedline;
		public int GearIndex;
		public float EngineTorque;
		public float EngineIdleRpm;
		public float TotalForce;
		public float ThrottleCommand;
		public float MaxSlip;
		public float SavedThrottle;
		public bool ReverseEngaged;
		public Vec3 Velocity;
		
		public VehicleState()
		{
		}
	}
}
