/*
 * A timed check that triggers one simulated input on its first evaluation, then reports done once
 * more than 0.1 seconds of real time have passed.
 */
namespace Networking
{
    using VehiclePhysics;
    using System;
    using System.Runtime.InteropServices;
    using UnityEngine;

    public class SimulatedKeyPress : TimedCheck
    {
        private const float PressDuration = 0.1f;
        private KeyCode key;
        private bool firstRun = true;
        private float pressTime = -1f;

        /// <summary>
        /// KeyCode.None is the default, and it makes Evaluate use the call that takes PressDuration
        /// instead of the key.
        /// </summary>
        public SimulatedKeyPress(Type targetType, [Optional, DefaultParameterValue(KeyCode.None)] KeyCode key, string description = "", float timeOutSecs = 30f) : base(targetType, timeOutSecs, description)
        {
            this.key = key;
        }

        protected override void Evaluate(out bool done, out bool failed, CheckRunner runner)
        {
            done = false;
            failed = false;
            // The first run never finishes; done is set on a later evaluation after PressDuration.
            // For example, pressed at 10.0, the check completes on the first call after 10.1.
            if (this.firstRun)
            {
                this.firstRun = false;
                if (this.key == KeyCode.None)
                {
                    global::App.Core.ConnectionState2.A(PressDuration);
                }
                else
                {
                    global::App.Core.ConnectionState2.b(this.key);
                }
                this.pressTime = global::App.Core.Global.RealtimeSeconds();
            }
            else if ((this.pressTime + PressDuration) < global::App.Core.Global.RealtimeSeconds())
            {
                done = true;
            }
        }

        public override string Describe()
        {
            string str = base.Describe();
            return (str + " (InputSimulation key = " + this.key + ")");
        }
    }
}
