// Stand-in for the game's Android plug-in (the Java class <product id>.AndroidPlugin that the game's PluginManager
// reaches through the engine's Java bridge): its static fields are the platform plug-ins, each a plain working
// stand-in (IabPlugin: the app store's billing, which answers unpaid) that keeps what it is told and answers its
// manager as the Java side does, by UnitySendMessage to the manager's object ("Callback", the fields joined by ';').
using System.Collections.Generic;
using UnityEngine;

namespace Plugins
{
    public static class AndroidPlugin
    {
        public static LicenseForwarder LicenseForwarder = new LicenseForwarder();
        public static WebViewPlugin WebViewPlugin = new WebViewPlugin();
        public static NativeToolsPlugin NativeToolsPlugin = new NativeToolsPlugin();
        public static AudioPlugin AudioPlugin = new AudioPlugin();
        public static TrackingPlugin FlurryPlugin = new TrackingPlugin();
        public static TrackingPlugin HasOffersPlugin = new TrackingPlugin();
        public static AdMobPlugin AdMobPlugin = new AdMobPlugin();
        public static AppStore IabPlugin = new AppStore();
        public static PushMessagePlugin PushMessagePlugin = new PushMessagePlugin();

        /// <summary>Makes new plug-ins (a fresh device).</summary>
        public static void Reset()
        {
            LicenseForwarder = new LicenseForwarder();
            WebViewPlugin = new WebViewPlugin();
            NativeToolsPlugin = new NativeToolsPlugin();
            AudioPlugin = new AudioPlugin();
            FlurryPlugin = new TrackingPlugin();
            HasOffersPlugin = new TrackingPlugin();
            AdMobPlugin = new AdMobPlugin();
            IabPlugin = new AppStore();
            PushMessagePlugin = new PushMessagePlugin();
        }
    }

    /// <summary>A platform plug-in: it records each call ("method arg;arg") and answers its manager's object.</summary>
    public class JavaPlugin : AndroidJavaObject
    {
        public readonly List<string> Calls = new List<string>();

        /// <summary>The GameObject of the manager that the answers go to (the manager's class name).</summary>
        protected virtual string Receiver { get { return GetType().Name + "Manager"; } }

        public override void Call(string methodName, params object[] args)
        {
            string[] values = System.Array.ConvertAll(args ?? new object[0], a => a == null ? "" : a.ToString());
            Calls.Add(methodName + " " + string.Join(";", values));
            UnityEngine.Debug.Log("plug-in " + GetType().Name + ": " + methodName + " " + string.Join(";", values)); // the device's log
            Answer(methodName, values);
        }

        public override T Call<T>(string methodName, params object[] args)
        {
            Call(methodName, args);
            return default(T);
        }

        /// <summary>What the plug-in does on a call (plug-ins that only record do nothing more).</summary>
        protected virtual void Answer(string methodName, string[] args)
        {
        }

        protected void Send(params string[] fields)
        {
            UnityPlayer.UnitySendMessage(Receiver, "Callback", string.Join(";", fields));
        }
    }
}
