/*
 * A check that passes once more than delay seconds of real time have passed since its first
 * evaluation. The base timeout is extended by the delay, so a delay of 2 with a timeout of 30
 * gives the base 32.
 */
using System;
using App.Core;
using UnityEngine;
using VehiclePhysics;
using Object = UnityEngine.Object;

namespace Networking
{
    /// <summary>
    /// the delay is added to the maximum time interval
    /// </summary>
    public class DelayTrigger : TimedCheck
    {
        private readonly float delay;
        private float startTime;

        public DelayTrigger(Type targetType, float delay, string label = "", float timeout = 30) : base(targetType, timeout + delay, label)
        {
            this.delay = delay;
        }

        /// <summary>
        /// The first call only records the start time and fails. On success startTime is reset to
        /// 0, so a later run waits a fresh delay.
        /// </summary>
        protected override void Evaluate(out bool validationResult, out bool doAbort, CheckRunner progress)
        {
            validationResult = false;
            doAbort = false;

            // check delay to see if additional shown time is left
            if (startTime <= 0)
            {
                startTime = Global.RealtimeSeconds();
            }
            else if (Global.RealtimeSeconds() - startTime > delay)
            {
                startTime = 0;
                validationResult = true;
            }
        }

        public override string Describe()
        {
            string s = base.Describe();
            s += " (Delay = " + delay + ")";
            return s;
        }
    }
}
