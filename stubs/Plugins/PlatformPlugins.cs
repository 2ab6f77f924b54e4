// Stand-ins for the device's platform plug-ins that only take orders or answer from their own state: the web view
// (keeps the page it opened, closes on back), native tools (logging switch, memory figures), the audio plug-in (the
// device's mute switch), the tracking plug-ins (Flurry, HasOffers: sessions and the events they were sent) and the
// AdMob banner (its height once an ad is requested).
using System.Collections.Generic;

namespace Plugins
{
    public class WebViewPlugin : JavaPlugin
    {
        public string OpenedUrl;

        protected override void Answer(string methodName, string[] args)
        {
            if (methodName == "Open")
            {
                OpenedUrl = args[0];
            }
            else if (methodName == "onBackPressed" && OpenedUrl != null)
            {
                OpenedUrl = null;
                Send("close");
            }
        }
    }

    public class NativeToolsPlugin : JavaPlugin
    {
        public bool LogEnabled;

        public long TotalMemoryKb = 262144;

        protected override void Answer(string methodName, string[] args)
        {
            if (methodName == "EnableLog")
            {
                LogEnabled = args[0] == "1";
            }
        }

        public override T Call<T>(string methodName, params object[] args)
        {
            base.Call(methodName, args);
            object value = methodName == "GetTotalMemoryConsumption" ? TotalMemoryKb.ToString() : methodName == "GetMemoryInfo" ? "total " + TotalMemoryKb : null;
            return (T)value;
        }
    }

    public class AudioPlugin : JavaPlugin
    {
        public bool Muted;

        /// <summary>The device's mute switch: the plug-in tells the game.</summary>
        public void SetMuted(bool muted)
        {
            Muted = muted;
            Send("sound", muted ? "muted" : "unmuted");
        }

        protected override void Answer(string methodName, string[] args)
        {
            if (methodName == "Init")
            {
                Send("sound", Muted ? "muted" : "unmuted");
            }
        }
    }

    public class TrackingPlugin : JavaPlugin
    {
        public string SessionKey;

        public readonly List<string> Events = new List<string>();

        protected override void Answer(string methodName, string[] args)
        {
            switch (methodName)
            {
                case "onStartSession":
                case "StartSession":
                    SessionKey = string.Join(";", args);
                    break;
                case "logEvent":
                case "logTimedEvent":
                case "TrackAction":
                    Events.Add(args[0]);
                    break;
            }
        }
    }

    public class AdMobPlugin : JavaPlugin
    {
        public bool Visible;

        public int BannerHeight = 50;

        protected override void Answer(string methodName, string[] args)
        {
            switch (methodName)
            {
                case "SetVisible":
                    Visible = args.Length > 0 && args[0] == "true";
                    break;
                case "RequestNewAd":
                    Send("height", BannerHeight.ToString());
                    break;
                case "DestroyAd":
                    Visible = false;
                    break;
            }
        }
    }
}
