/*
 * Base class for one runner step. Run starts the clock on its first call, enforces the timeout,
 * delegates to Evaluate, and forces a failure when an error has been logged in batch mode. The
 * static TimedOutCheck carries a timed-out check forward, so the next check to start logs how long
 * the previous one actually took. Describe gives "StateName: Label", which CheckRunner uses to
 * group consecutive checks into named tests.
 */
using UnityEngine;
using System;
using System.Text;
using App.Core;

namespace VehiclePhysics
{
    public abstract class TimedCheck
    {
        /// <summary>
        /// When set, reaching the timeout completes the check without failing it, and OnTimeout is
        /// not called.
        /// </summary>
        public bool SkipOnTimeout;
        protected readonly Type TargetType;
        public string Label { get; private set; }
        // default timeout
        protected float TimeoutSeconds;
        private const float StopWaitTime = 0f;
        /// <summary>
        /// -1 means Run has not been called yet.
        /// </summary>
        protected float StartTime = -1f;

        protected static TimedCheck TimedOutCheck;

        protected TimedCheck(Type stateClass, float timeout, string name = "")
        {
            this.TargetType = stateClass;
            this.TimeoutSeconds = timeout;
            this.Label = name;
        }

        protected abstract void Evaluate(out bool completed, out bool failed, CheckRunner reportProps);

        /// <summary>
        /// An empty label is replaced with "RunCheck" permanently, and a null TargetType reads "No
        /// State found". For example, a Garage type with no label gives "Garage: RunCheck".
        /// </summary>
        public virtual string Describe()
        {
            if (String.IsNullOrEmpty(this.Label))
            {
                this.Label = "RunCheck";
            }

            string stateName = "No State found";
            if (this.TargetType != null)
            {
                stateName = this.TargetType.Name;
            }
            return stateName + ": " + this.Label;
        }

        protected State FindActiveState()
        {
            // Looks only at the first object of TargetType and returns null unless it is enabled
            // with its parent, late-enabled and not disabled by a modal state.
            State state = UnityEngine.Object.FindObjectOfType(this.TargetType) as State;
            return (state != null && state.GetEnabledWithParent() && state.IsLateEnabled && !state.IsDisabledByModalState)
                    ? state
                    : null;
        }

        public void Run(out bool completed, out bool failed, CheckRunner reportProps)
        {
            // On the first call the timeout is not checked, and any pending timed-out check is
            // logged and cleared.
            if (this.StartTime == -1f)
            {
                this.StartTime = Global.AppTimeSeconds();
                if (TimedOutCheck != null)
                {
                    Global.LogError("The previous test took " + (StartTime - TimedOutCheck.StartTime) + " seconds in fact.", null);
                    TimedOutCheck = null;
                }
            }
            else if ((Global.AppTimeSeconds() - StartTime) > this.TimeoutSeconds)
            {
                // The elapsed time must exceed the limit strictly. For example, with a start at 5
                // and a timeout of 20, a call at 25 still evaluates and a call at 25.1 times out.
                if (this.SkipOnTimeout)
                {
                    failed = false;
                    completed = true;
                    return;
                }
                this.OnTimeout();
                failed = true;
                completed = false;
                return;
            }
            if (Global.AppTimeSeconds() - StartTime >= 0)
            {
                this.Evaluate(out completed, out failed, reportProps);
            }
            else
            {
                completed = failed = false;
            }

            // In batch mode, any logged error fails whichever check is running, regardless of what
            // Evaluate returned.
            if (Global.HasLoggedError && Global.IsBatchMode())
            {
                failed = true;
            }
        }

        /// <summary>
        /// Logs the limit and records this check so the next check's first Run can report the real
        /// duration.
        /// </summary>
        protected virtual void OnTimeout()
        {
            Global.LogError("Maximum time of " + this.TimeoutSeconds + " seconds has been reached for " + this + " - aborting!", null);
            TimedOutCheck = this;
        }

        /// <summary>
        /// Neither key nor value is escaped, so quotes or brackets in them would end up raw in the
        /// message.
        /// </summary>
        protected string BuildStatisticMessage(string valueName, string value)
        {
            //##teamcity[buildStatisticValue key='<valueName>' value='<value>']
            StringBuilder sb = new StringBuilder();
            sb.Append("##teamcity[buildStatisticValue key='").Append(valueName).Append("' value='").Append(value).Append("']");
            return sb.ToString();
        }
    }
}
