/*
 * Handles SetMute: a first argument of "1" mutes the sound groups and any other value unmutes
 * them, a missing argument changes nothing, and success is always reported.
 */
namespace Achievements
{
    using System;
    using System.Collections.Generic;

    public class SetMuteCommand : ServerCommand
    {
        public SetMuteCommand() : base("SetMute")
        {
        }

        protected override bool Execute(List<string> arguments, out List<string> results)
        {
            if (arguments.Count >= 1)
            {
                global::App.Core.Global.LogMessage("SetMute: " + arguments[0]);
                bool value = arguments[0].Equals("1", StringComparison.OrdinalIgnoreCase);
                State.Get<SoundGroupManager>().SetMuted(value);
            }
            results = new List<string>();
            return true;
        }
    }
}
