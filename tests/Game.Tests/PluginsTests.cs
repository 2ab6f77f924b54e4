using System;
using System.Collections.Generic;
using System.IO;
using App.Core;
using Plugins;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>J36–J40: the platform plug-ins on an Android device (the plug-in stand-ins of stubs/Plugins answer).</summary>
    [Collection("EngineLoop")]
    public class PluginsTests
    {
        /// <summary>A node of the control tree that keeps the messages broadcast to it.</summary>
        private class Listener : ControlNode
        {
            public readonly List<object> Heard = new List<object>();

            public override void HandleMessage(object message, ref bool consumed)
            {
                Heard.Add(message);
            }
        }

        private static string AssetsPath()
        {
            for (string dir = AppContext.BaseDirectory; dir != null; dir = Path.GetDirectoryName(dir))
                if (File.Exists(Path.Combine(dir, "Game.sln"))) return Path.Combine(dir, "Assets");
            throw new InvalidOperationException("Game.sln not found");
        }

        private static List<string> BootOnDevice()
        {
            Application.dataPath = AssetsPath();
            Application.platform = RuntimePlatform.Android;
            Directory.SetCurrentDirectory(Path.GetDirectoryName(AssetsPath()));
            AndroidPlugin.Reset();
            PlayerPrefs.DeleteKey("licenseMaxRetries");
            PlayerPrefs.DeleteKey("licenseTimestamp");
            var log = new List<string>();
            EngineLoop.Reset();
            StringTable.Destroy();
            EngineLoop.LogWritten += (type, text) => log.Add(type + " " + text);
            EngineLoop.StartScene(typeof(RootNode));
            for (int i = 0; i < 6; i++) EngineLoop.RunFrame();
            return log;
        }

        private static T Run<T>() where T : ControlNode
        {
            T node = State.Get<T>();
            ControlNode.GetRoot().AddChild(node);
            return node;
        }

        [Fact]
        public void J39LicenceCheckIsRefusedByTheLicenceServer()
        {
            List<string> log = BootOnDevice();
            Listener listener = new GameObject("listener").AddComponent<Listener>();
            ControlNode.GetRoot().AddChild(listener);
            LicensePluginManager licence = Run<LicensePluginManager>();

            licence.StartLicensing("com.magic.skigame", "SkiGame", AndroidPlugin.LicenseForwarder.PublicKey);
            for (int i = 0; i < 3; i++) EngineLoop.RunFrame();

            Assert.Equal(new[] { "Init com.magic.skigame", "CheckLicense" }, AndroidPlugin.LicenseForwarder.Calls.ConvertAll(c => c.Split(' ')[0] == "Init" ? c : c.Split(' ')[0]));
            var failed = Assert.Single(listener.Heard.FindAll(m => m is LicensePluginManager.LicenseFailedEvent));
            Assert.False(((LicensePluginManager.LicenseFailedEvent)failed).Terminal);
            Assert.DoesNotContain(listener.Heard, m => m is LicensePluginManager.LicensedEvent);
            Assert.Contains(log, l => l.Contains("not licensed"));
        }

        [Fact]
        public void ForgedLicensedAnswerAndNoAnswerAreRefusedForGood()
        {
            BootOnDevice();
            Listener listener = new GameObject("listener").AddComponent<Listener>();
            ControlNode.GetRoot().AddChild(listener);
            LicensePluginManager licence = Run<LicensePluginManager>();
            licence.StartLicensing("com.magic.skigame", "SkiGame", AndroidPlugin.LicenseForwarder.PublicKey);
            UnityPlayer.UnitySendMessage("LicensePluginManager", "Callback",
                "data;0;0|1|com.magic.skigame|1|user|0;" + Convert.ToBase64String(new byte[256]));
            EngineLoop.RunFrame();

            var forged = (LicensePluginManager.LicenseFailedEvent)listener.Heard.Find(m => m is LicensePluginManager.LicenseFailedEvent);
            Assert.True(forged.Terminal);

            // a check started before the plug-in said it is ready fails as well, and no timeout lets it through
            listener.Heard.Clear();
            licence.OnCheckTimeout();
            Assert.DoesNotContain(listener.Heard, m => m is LicensePluginManager.LicensedEvent);
            Assert.True(((LicensePluginManager.LicenseFailedEvent)listener.Heard.Find(m => m is LicensePluginManager.LicenseFailedEvent)).Terminal);
        }
    }
}
