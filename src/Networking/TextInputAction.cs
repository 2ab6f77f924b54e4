/*
 * A timed check that finds a text input by name in the active state and sets its caption to the
 * given text once it is enabled and visible.
 */
namespace Networking
{
    using VehiclePhysics;
    using Magic.Gui.Unity;
    using Magic.Gui.Unity.Controls;
    using Magic.Gui.Unity.Reader;
    using System;

    public class TextInputAction : TimedCheck
    {
        private readonly string controlName;
        private readonly string text;
        private Magic.Gui.Unity.Controls.TextInput textInput;
        public TextInputAction(Type type, string controlName, string text, string description = "", float timeOutSecs = 30f) : base(type, timeOutSecs, description)
        {
            this.controlName = controlName;
            this.text = text;
        }

        /// <summary>
        /// Waits without failing in three cases: buttons are globally deactivated or disabled, no
        /// active state with a root control exists, or the input is disabled in its tree or hidden.
        /// It fails only when that state has no text input of this name.
        /// </summary>
        protected override void Evaluate(out bool done, out bool failed, CheckRunner runner)
        {
            if (!global::State.ButtonsDeactivated && !global::State.ButtonsDisabled)
            {
                global::State state;
                // The lookup runs only until a control is found; after that, the cached reference
                // is reused.
                if (this.textInput == null)
                {
                    state = this.FindActiveState();
                    if ((state != null) && (state.RootControl != null))
                    {
                        this.textInput = GuiHelper.FindControl<Magic.Gui.Unity.Controls.TextInput>(this.controlName, state);
                        if (this.textInput == null)
                        {
                            done = false;
                            failed = true;
                            return;
                        }
                    }
                }
                if (((this.textInput != null) && ((Magic.Gui.Unity.Controls.Control)this.textInput).IsEnabledInTree()) && this.textInput.Visible)
                {
                    this.textInput.SetCaption(this.text);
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

        public override string ToString() => 
            $"{base.GetType().Name} (name={this.controlName}, state={this.TargetType.Name})";

        /// <summary>
        /// Adds the text, plus the control and state names from ToString, to the base description.
        /// </summary>
        public override string Describe() => 
            (base.Describe() + " (Text = " + this.text + ", " + this.ToString() + ")");
    }
}
