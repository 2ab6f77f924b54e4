/*
 * ButtonTrigger is a check that presses a GUI button by id in the target state by invoking its
 * OnClick. It succeeds only when buttons are not globally deactivated or disabled, the GUI is not
 * hidden, and the button and all its ancestors are enabled and visible. If the state is active
 * with a root control but holds no such button, it aborts; every other failing case just fails
 * without aborting. On timeout it logs which of these conditions blocked the press.
 */
using System;
using App.Core;
using UnityEngine;
using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;
using VehiclePhysics;

namespace Networking
{
    public class ButtonTrigger : TimedCheck
    {
        private readonly string buttonId;

        public ButtonTrigger(Type targetType, string buttonId, string label = "", float timeout = 30) : base(targetType, timeout, label)
        {
            this.buttonId = buttonId;
        }

        protected override void Evaluate(out bool validationResult, out bool doAbort, CheckRunner progress)
        {
            if (State.ButtonsDeactivated == false && State.ButtonsDisabled == false && Global.IsGuiHidden() == false)
            {
                Button btn = null;
                State state = FindActiveState();
                // With no active state or no root control, btn stays null and the evaluation
                // simply fails.
                if (state != null && state.RootControl != null)
                {
                    btn = GuiHelper.FindControl<Button>(buttonId, state);
                    if (btn == null)
                    {
                        // A missing button in a loaded tree aborts the check instead of waiting
                        // for the timeout.
                        validationResult = false;
                        doAbort = true;
                        return;
                    }
                }

                if (btn != null  && ((Control)btn).IsEnabledInTree() && IsControlVisible(btn))
                {
                    // The press counts as a success even when no OnClick handler is set.
                    if(btn.OnClick != null)
                        btn.OnClick.Invoke(btn);

                    validationResult = true;
                    doAbort = false;
                    return;
                }
            }

            doAbort = false;
            validationResult = false;
        }

        /// <summary>
        /// Logs diagnostics in a fixed order: the global button flags, then whether the state is
        /// active, has a root control, contains the button, and whether the button is enabled and
        /// visible.
        /// </summary>
        protected override void OnTimeout()
        {
            base.OnTimeout();
            if (State.ButtonsDeactivated)
                Global.LogInfo("Buttons deactivated globally (State.ButtonsDeactivated)");

            if (State.ButtonsDisabled)
                Global.LogInfo("Buttons disabled globally (State.ButtonsDisabled)");

            var state = FindActiveState();
            if (state == null)
            {
                Global.LogInfo("state '" + TargetType.Name + "' not active, current state tree:");
                Global.DumpControlTree(null, 0);
            }
            else if (state.RootControl == null)
            {
                Global.LogInfo("no active RootControl, state=" + state.GetType().Name);
            }
            else
            {
                Button button = GuiHelper.FindControl<Button>(buttonId, state);
                if (button == null)
                {
                    Global.LogInfo("Button " + buttonId + " not found, state=" + state.GetType().Name);
                }
                else if (((Control)button).IsEnabledInTree() == false)
                {
                    Global.LogInfo("Button " + buttonId + " not enabled, state=" + state.GetType().Name);
                }
                else if (IsControlVisible(button) == false)
                {
                    Global.LogInfo("Button " + buttonId + " not visible, state=" + state.GetType().Name);
                }
            }
        }

        /// <summary>
        /// Description for logging, contains type and id
        /// </summary>
        public override string ToString()
        {
            // Also used by Describe to build the completion text.
            return GetType().Name + " (id=" + buttonId + ", state=" + TargetType.Name + ")";
        }

        /// <summary>
        /// Description for completion dialog, contains state, type and id
        /// </summary>
        public override string Describe()
        {
            string s = base.Describe();
            s += " (" + ToString() + ")";
            return s;
        }

        /// <summary>
        /// tests if a control is shown or hidden
        /// </summary>
        protected virtual bool IsControlVisible(Button v)
        {
            // Walks from the button up through every parent until null, and any hidden ancestor
            // makes the button count as hidden.
            for (var current = (Control)v; null != current; current = current.GetParent())
            {
                if(current.Visible == false)
                    return false;
            }
            return true;
        }
    }
}
