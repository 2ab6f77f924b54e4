/*
 * Handles SetVisible by only logging its first argument, when present; nothing else changes and it
 * always reports success with no results.
 */
namespace Achievements
{
    using System.Collections.Generic;

    public class SetVisibleCommand : ServerCommand
    {
        public SetVisibleCommand() : base("SetVisible")
        {
        }

        protected override bool Execute(List<string> arguments, out List<string> results)
        {
            if (arguments.Count >= 1)
            {
                global::App.Core.Global.LogMessage("SetVisible: " + arguments[0]);
            }
            results = new List<string>();
            return true;
        }
    }
}
