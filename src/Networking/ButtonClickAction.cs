/*
 * A ButtonTrigger whose IsControlVisible returns true for any button; all other behaviour comes
 * from the base class, which receives the same constructor arguments.
 */
namespace Networking
{
    using VehiclePhysics;
    using Magic.Gui.Unity.Controls;
    using System;

    public class ButtonClickAction : ButtonTrigger
    {
        public ButtonClickAction(Type type, string controlName, string description = "", float timeOutSecs = 30f) : base(type, controlName, description, timeOutSecs)
        {
        }

        protected override bool IsControlVisible(Magic.Gui.Unity.Controls.Button button) => 
            true;
    }
}
