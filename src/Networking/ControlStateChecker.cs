/*
 * Reports whether a named control inside the scene object of a given state type is enabled in its
 * tree. It logs when that state is missing or inactive, or active but not late enabled, but the
 * logging does not change the result. Only a missing state or a missing control gives false.
 */
namespace Networking
{
    using Magic.Gui.Unity;
    using Magic.Gui.Unity.Reader;
    using System;
    using UnityEngine;

    public class ControlStateChecker
    {
        public static bool IsControlEnabled(Type type, string controlName)
        {
            global::State state = UnityEngine.Object.FindObjectOfType(type) as global::State;
            if ((state != null) && state.IsActive())
            {
                if (!state.IsLateEnabled)
                {
                    global::App.Core.Global.LogMessage("state " + type + " is not late enabled");
                }
            }
            else
            {
                global::App.Core.Global.LogMessage("state " + type + " not active");
            }
            if (state == null)
            {
                return false;
            }
            Magic.Gui.Unity.Controls.Control control = GuiHelper.FindControl<Magic.Gui.Unity.Controls.Control>(controlName, state);
            if (control == null)
            {
                return false;
            }
            return control.IsEnabledInTree();
        }
    }
}
