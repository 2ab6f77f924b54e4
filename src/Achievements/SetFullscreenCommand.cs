/*
 * Handles SetFullscreen by treating a first argument of "1" as true and anything else as false,
 * but applies that value to the logging switch only when the debug feature is enabled; a missing
 * argument is ignored and the call always succeeds.
 */
namespace Achievements
{
    using System;
    using System.Collections.Generic;

    public class SetFullscreenCommand : ServerCommand
    {
        public SetFullscreenCommand() : base("SetFullscreen")
        {
        }

        protected override bool Execute(List<string> arguments, out List<string> results)
        {
            if (arguments.Count >= 1)
            {
                global::App.Core.Global.LogMessage("SetFullscreen: " + arguments[0]);
                bool currentValue = arguments[0].Equals("1", StringComparison.OrdinalIgnoreCase);
                if (global::App.Core.Global.IsDebugFeatureEnabled())
                {
                    global::App.Core.Global.SetLoggingEnabled(currentValue);
                }
            }
            results = new List<string>();
            return true;
        }
    }
}
