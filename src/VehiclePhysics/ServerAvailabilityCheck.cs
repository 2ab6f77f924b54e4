/*
 * Waits for ApplicationArguments to hold values, then sends one WWW request per value and
 * completes when all are done. Any request error fails the check. It has no target state and a
 * 30-second timeout.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using System;

namespace VehiclePhysics
{
    public class ServerAvailabilityCheck : TimedCheck
    {
        public ServerAvailabilityCheck()
            : base(null, 30, "check server availability")
        {
        }

        List<WWW> www;

        protected override void Evaluate(out bool completed, out bool failed, CheckRunner reportProps)
        {
            failed = false;

            // The requests are created once and then polled on each later evaluation.
            if (this.www == null)
            {
                var args = State.Get<ApplicationArguments>();

                // The check stays incomplete until the arguments exist, so waiting for them counts
                // against the timeout.
                if (!args.Contains())
                {
                    completed = false;
                    return;
                }
                
                this.www = args.Get().Select(p => new WWW(p)).ToList();
            }

            if (this.www.Any(w => w.error != null))
            {
                failed = true;
                completed = false;
                return;
            }

            if (this.www.All(p => p.isDone))
            {
                completed = true;
            }
            else
            {
                completed = false;
            }
        }
    }
}
