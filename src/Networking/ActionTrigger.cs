/*
 * A check that, whenever the target state is found active, invokes the given action and passes;
 * otherwise it reports false.
 */
using System;
using App.Core;
using UnityEngine;
using VehiclePhysics;

namespace Networking
{
    public class ActionTrigger : TimedCheck
    {
        private Action action;

        public ActionTrigger(Type targetType, Action action, string label = "", float timeout = 30) : base(targetType, timeout, label)
        {
            this.action = action;
        }

        protected override void Evaluate(out bool validationResult, out bool doAbort, CheckRunner progress)
        {
            doAbort = false;
            var state = FindActiveState();
            if (null != state)
            {
                // The action runs on every evaluation that finds the state, and this check never
                // asks to abort.
                Global.Assert(action != null);
                action.Invoke();
                validationResult = true;
            }
            else
            {
                validationResult = false;
            }
        }
	}
}
