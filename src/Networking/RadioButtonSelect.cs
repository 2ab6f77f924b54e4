/*
 * A timed check that finds a radio button by name in the active state and fires its click handler
 * once the button can be used.
 */
namespace Networking
{
    using VehiclePhysics;
    using Magic.Gui.Unity;
    using Magic.Gui.Unity.Controls;
    using Magic.Gui.Unity.Reader;
    using System;
    using UnityEngine;

    public class RadioButtonSelect : TimedCheck
    {
        private readonly string controlName;
        private Magic.Gui.Unity.Controls.RadioButton radioButton;
        public RadioButtonSelect(Type type, string controlName, string description = "", float timeOutSecs = 30f) : base(type, timeOutSecs, description)
        {
            this.controlName = controlName;
        }

        /// <summary>
        /// Waits, with done and failed both false, in three cases: buttons are deactivated or
        /// disabled globally, no active state with a root control exists, or the button is disabled
        /// in its tree or hidden. Failure is reported only when the state is ready but has no radio
        /// button of that name.
        /// </summary>
        protected override void Evaluate(out bool done, out bool failed, CheckRunner runner)
        {
            if (!global::State.ButtonsDeactivated && !global::State.ButtonsDisabled)
            {
                global::State state;
                // The control is looked up once and then cached in radioButton for later
                // evaluations.
                if (this.radioButton == null)
                {
                    state = this.FindActiveState();
                    if ((state != null) && (state.RootControl != null))
                    {
                        this.radioButton = GuiHelper.FindControl<Magic.Gui.Unity.Controls.RadioButton>(this.controlName, state);
                        if (this.radioButton == null)
                        {
                            done = false;
                            failed = true;
                            return;
                        }
                    }
                }
                if (((this.radioButton != null) && ((Magic.Gui.Unity.Controls.Control)this.radioButton).IsEnabledInTree()) && this.radioButton.Visible)
                {
                    // Enabled is set to the opposite of GetBottom before the OnClick handler runs.
                    this.radioButton.SetEnabled(!this.radioButton.GetBottom());
                    if (this.radioButton.OnClick != null)
                    {
                        this.radioButton.OnClick(this.radioButton);
                    }
                    failed = false;
                    done = true;
                }
                else
                {
                    failed = false;
                    done = false;
                }
            }
            else
            {
                failed = false;
                done = false;
            }
        }

        /// <summary>
        /// Reports the control name and the target state type.
        /// </summary>
        public override string ToString() => 
            $"{base.GetType().Name} (id={this.controlName}, state={this.TargetType.Name})";
    }
}
