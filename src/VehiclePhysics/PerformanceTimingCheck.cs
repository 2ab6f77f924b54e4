/*
 * Measures how long the target state takes to become active. The first evaluation records the
 * real-time start and returns incomplete. Each later evaluation completes once FindActiveState
 * returns a state with a RootControl, and reports the elapsed milliseconds as a build statistic
 * keyed by the prefix plus "LT".
 */
using System;
using UnityEngine;
using App.Core;

namespace VehiclePhysics
{
    public class PerformanceTimingCheck : TimedCheck
    {
        private string statistics;
        /// <summary>
        /// -1 means no measurement has started yet. The start time is kept afterwards, so reusing
        /// the instance measures from its first run.
        /// </summary>
        private float loadingTimeStart = -1f;
        public PerformanceTimingCheck(Type stateClass, string statistics, string name = "", float timeout = 20) : base(stateClass, timeout, name)
        {
            this.statistics = statistics;
        }
        protected override void Evaluate(out bool completed, out bool failed, CheckRunner reportProps)
        {
            failed = false;
            if (this.loadingTimeStart == -1f)
            {
                this.loadingTimeStart = Global.RealtimeSeconds();
                completed = false;
            }
            else
            {
                State state = this.FindActiveState();
                if (state != null && state.RootControl != null)
                {
                    completed = true;
                    float loadingTime = Global.RealtimeSeconds() - loadingTimeStart;
                    // Seconds are converted to milliseconds, so 1.25 s is reported as "1250".
                    reportProps.Report(this.BuildStatisticMessage(this.statistics + "LT", Convert.ToString(loadingTime * 1000)));
                }
                else
                {
                    completed = false;
                }
            }
        }
    }
}
