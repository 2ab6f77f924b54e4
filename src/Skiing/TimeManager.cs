/*
 * Switches Unity's global time settings into a fast physics mode and back. Prepare saves the
 * current time scale, sets the fixed and maximum delta times, raises the time scale to 99 and
 * records real time. Initialize, while NeedsInit is set, clears it, marks the scaler running and
 * returns the real seconds elapsed since Prepare. Stop and Restore put the saved scale back, and
 * Restore also re-arms NeedsInit for the next cycle.
 */
using UnityEngine;

using App.Core;

namespace Skiing
{
    internal class PhysicsTimeScaler
    {
        const float PhysicsTimeScale = 99f;

		// public
		public bool NeedsInit;
		public bool IsRunning;

		// private
		private float m_fixedDeltaTime = 0f;
		private float m_maximumDeltaTime = 0f;
		private float m_timeScale = 1f;

		float m_time;

        public PhysicsTimeScaler(float fixedDeltaTime, float maximumDeltaTime)
        {
            m_fixedDeltaTime = fixedDeltaTime;
            m_maximumDeltaTime = maximumDeltaTime;
			NeedsInit = true;
			// m_time is still zero here, so this first call returns raw realtime seconds, which
			// the constructor discards.
			Initialize();
        }

        public float Initialize()
        {
            if (!NeedsInit) return 0f;

            NeedsInit = false;
            IsRunning = true;

            Global.LogCategoryInfo(LogCat.PHYSICS, "PhysxDoInit");

            return Global.RealtimeSeconds() - m_time;
        }

        public void Prepare()
        {
            Global.LogCategoryInfo(LogCat.PHYSICS, "PhysxPrepare");

            // A time scale of exactly 99 means the fast mode is already active; returning here
            // keeps a second Prepare from overwriting the saved scale with 99.
            if (Time.timeScale == PhysicsTimeScale) return;

            Time.fixedDeltaTime = m_fixedDeltaTime;
            Time.maximumDeltaTime = m_maximumDeltaTime;
            m_timeScale = Time.timeScale;
            Time.timeScale = PhysicsTimeScale;

            m_time = Global.RealtimeSeconds();
        }

        public void Stop()
        {
            Global.LogCategoryInfo(LogCat.PHYSICS, "PhysxStop");
			
            IsRunning = false;
            
			// Both delta limits are set to 10 seconds after stopping, and the saved scale is
			// restored only if the fast mode is still active.
			Time.fixedDeltaTime = 10f;
            Time.maximumDeltaTime = 10f;
			
			if (Time.timeScale == PhysicsTimeScale)
				Time.timeScale = m_timeScale;
        }

        public void Restore()
        {			
			if (Time.timeScale == PhysicsTimeScale)
			{
				Time.timeScale = m_timeScale;
				NeedsInit = true;
				Global.LogCategoryInfo(LogCat.PHYSICS, "PhysxUpdateUnityPhysic");
			}
        }
    }
}
