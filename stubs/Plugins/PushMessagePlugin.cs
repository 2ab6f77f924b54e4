// Stand-in for the device's push message plug-in (the Java side of PushMessageAndroidManager): registering with the
// push service answers the device's push token; scheduled local notifications are kept by their request code until
// cancelled (nothing is shown on the device).
using System.Collections.Generic;

namespace Plugins
{
    public class PushMessagePlugin : JavaPlugin
    {
        /// <summary>The token that the push service gives this device (the sender id that the game registers with is appended).</summary>
        public string Token = "device-push-token";

        /// <summary>The local notifications scheduled, by request code: "seconds;ticker;title;text".</summary>
        public readonly Dictionary<string, string> Scheduled = new Dictionary<string, string>();

        protected override string Receiver { get { return "PushMessageAndroidManager"; } }

        protected override void Answer(string methodName, string[] args)
        {
            switch (methodName)
            {
                case "register":
                    Send("register", args.Length > 0 && args[0].Length > 0 ? Token + "-" + args[0] : Token);
                    break;
                case "schedule":
                    Scheduled[args[0]] = args[4] + ";" + args[1] + ";" + args[2] + ";" + args[3];
                    break;
                case "cancelSchedule":
                    Scheduled.Remove(args[0]);
                    break;
            }
        }
    }
}
