/*
 * Tests that boot the engine loop into a RootNode scene with the project's assets as data path and
 * a Linux player platform, then check config XML settings, state loading, user config, the string
 * table, runtime flags, logging, player storage, hashing and state lifetime. Boot is the shared
 * entry point: it resets the static engine loop and string table, hooks a log collector, starts
 * the scene and runs one frame. Tests that point Application.dataPath at a temp folder restore it
 * in finally, so later tests read the project assets again. The xunit collection keeps these tests
 * from running in parallel against that static engine state.
 */
using System;
using System.Collections.Generic;
using System.IO;
using App.Configuration;
using App.Core;
using AppConfig;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>J1/J3/J5/J6/J7: the framework boots, reads its config XML, logs by category and stores settings encrypted.</summary>
    [Collection("EngineLoop")]
    public class FrameworkTests
    {
        private static string AssetsPath()
        {
            return RacePlay.Assets;
        }

        /// <summary>
        /// The returned list holds each log line as "type text", so a StartsWith("Error") check
        /// matches lines of the Error type; the handler is attached after Reset and before
        /// StartScene so it catches the lines this boot writes.
        /// </summary>
        private static List<string> Boot()
        {
            Application.dataPath = AssetsPath();
            Application.platform = RuntimePlatform.LinuxPlayer;
            // a standalone player reads package.xml from its working folder, the project folder
            Directory.SetCurrentDirectory(Path.GetDirectoryName(AssetsPath()));
            var log = new List<string>();
            EngineLoop.Reset();
            StringTable.Destroy(); // a new process starts without one
            EngineLoop.LogWritten += (type, text) => log.Add(type + " " + text);
            EngineLoop.StartScene(typeof(RootNode));
            // One frame is enough for the root to build its control tree, which the first test
            // checks in the log.
            EngineLoop.RunFrame();
            return log;
        }

        [Fact]
        public void BootReadsProjectSettingsFromXmlAndBuildsTheControlTree()
        {
            List<string> log = Boot();

            XmlLocalSettingsDialogApp dialog = Global.DialogSettings();
            Assert.NotNull(dialog);
            Assert.Equal(MagicBuildTarget.StandaloneLinux, dialog.BsPlatform);
            Assert.Equal("SkiGame", dialog.BsSelectedPackage);
            Assert.Equal(MagicUpdateServer.DEV, Global.UpdateServer());
            // The settings XML configures 27 runtime flags; another count here means the settings
            // file changed.
            Assert.Equal(27, Global.Settings().GsRuntimeFlags.Length);
            Assert.False(Global.IsRuntimeFlagEnabled(FeatureFlags.SimulateBundleLoading));
            Assert.DoesNotContain(log, l => l.StartsWith("Error"));
            Assert.Contains(log, l => l.Contains("control tree root built"));
            Assert.True(ControlNode.GetRoot().IsActive());
        }

        [Fact]
        public void BootRunsInitApplicationInitLoadAndLoadingAndTheBundlesAssetsLoad()
        {
            List<string> log = Boot();
            // Ten more frames let the init, load and loading states run through until the menu
            // mode shows.
            for (int i = 0; i < 10; i++) EngineLoop.RunFrame();

            Assert.Contains(log, l => l.Contains("StateInitApplication: package SkiGame, editions WorldCup"));
            Assert.Contains(log, l => l.Contains("StateInitApplication: app config read"));
            Assert.Equal("com.magic.skigame", State.Get<ApplicationArguments>().Package.ProductIdentifier);
            Assert.True(State.Get<StateLoading>().IsLoaded());
            // J1: the application (MobileGame) went to its menu mode, which shows the main menu
            Assert.IsType<MobileGame>(State.Get<MagicApplication>());
            Assert.True(State.Get<ModeGameMenu>().IsActive());
            Assert.True(State.Get<StateGameMenuMain>().IsLateEnabled);
            Assert.False(State.Get<StateLoading>().LoadingFailed);
            Assert.DoesNotContain(log, l => l.StartsWith("Error") && !l.StartsWith("Error NETWORK|"));  // no game server runs here
            // J7: the precached Menu bundle's index and asset load through the AssetBundleManager
            Assert.Contains("Menu/MenuTitle.txt", State.Get<AssetBundleManager>().GetBundleContents("Menu"));
            var title = (TextAsset)AssetBundleManager.LoadAssetForOwner(null, "Menu/MenuTitle.txt");
            Assert.Equal("Ski World Cup", title.text.Trim());
            // The Track bundle has not been loaded by the boot, so its contents come back null.
            Assert.Null(State.Get<AssetBundleManager>().GetBundleContents("Track", false));
            // the screen manager follows a new resolution on the next frame
            State.Get<ScreenManager>().SetResolution(1280, 720, false);
            EngineLoop.RunFrame();
            Assert.Equal(1280, ScreenManager.Width);
            Assert.Equal(720, ScreenManager.Height);
            // WidthScaled equals Width at this resolution, so no scale is applied here.
            Assert.Equal(1280, ScreenManager.WidthScaled);
        }

        [Fact]
        public void UserConfigStartsFromTheAppConfigSectionAndIsSavedEncrypted()
        {
            Boot();
            for (int i = 0; i < 3; i++) EngineLoop.RunFrame();
            // A unique temp folder per run; dataPath is pointed at it so Save writes its
            // userconfig there and not into the project assets.
            string folder = Path.Combine(Path.GetTempPath(), "fwuser-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            Application.dataPath = folder;
            try
            {
                var manager = State.Get<UserConfigManager>();
                Assert.Equal("en", manager.Config.Language);
                Assert.IsType<XmlGameUserConfig>(manager.Config);
                manager.Config.Language = "de";
                manager.Save();
                // The saved file lacks the track name in plain text, which shows it is stored
                // encrypted.
                Assert.DoesNotContain("Kitzbuehel", File.ReadAllText(Path.Combine(folder, "userconfig")));
                // After the reload the changed language and the default track name both come back
                // from the encrypted file.
                manager.MarkForReload();
                Assert.Equal("de", manager.Config.Language);
                Assert.Equal("Kitzbuehel", manager.Config.TrackName);
            }
            finally
            {
                // Restores the project assets for the tests that follow.
                Application.dataPath = AssetsPath();
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void StringsTranslateByLanguageAndFallBackWhereAKeyIsMissing()
        {
            Boot();
            for (int i = 0; i < 10 && !State.Get<MagicApplication>().IsActive(); i++) EngineLoop.RunFrame();  // the application makes the table
            StringTable.SetValue("language", "en");
            Assert.Equal("Play", StringTable.Translate("StateGameMenuMain.ButtonPlay"));
            Assert.Equal("Welcome to Ski World Cup", StringTable.Translate("StateGameMenuMain.LabelWelcome"));
            StringTable.SetValue("language", "de");
            Assert.Equal("Spielen", StringTable.Translate("StateGameMenuMain.ButtonPlay"));
            Assert.Equal("Willkommen bei Ski World Cup", StringTable.Translate("StateGameMenuMain.LabelWelcome"));
            // no German text: Translate gives the id back, TranslateWithFallback the caller's default
            Assert.Equal("StateGameMenuMain.ButtonCredits", StringTable.Translate("StateGameMenuMain.ButtonCredits"));
            Assert.Equal("Credits", StringTable.TranslateWithFallback("StateGameMenuMain.ButtonCredits", "Credits"));
        }

        [Fact]
        public void RuntimeFlagsFollowTheirGroupAndIndexOutOfRangeIsOff()
        {
            Boot();
            XmlLocalSettingsApp settings = Global.Settings();
            bool[] configured = settings.GsRuntimeFlags;
            // Clearing the flag array and switching on the group yL makes InitCachedSettings
            // derive every flag from its group.
            settings.GsRuntimeGroups = new[] { (int)Results.RuntimeGroupState.yL };
            settings.GsRuntimeFlags = null;
            Global.InitCachedSettings();
            // the group of every flag is switched on, so all flags are on after the sync
            Assert.True(Global.IsRuntimeFlagEnabled(FeatureFlags.aCF));
            Assert.True(Global.IsRuntimeFlagEnabled(FeatureFlags.SimulateBundleLoading));
            Global.SetRuntimeFlag(FeatureFlags.aCj, false);
            Assert.False(Global.IsRuntimeFlagEnabled(FeatureFlags.aCj));
            // 99 lies past the configured flags, so the lookup reports it as off and does not
            // throw.
            Assert.False(Global.IsRuntimeFlagEnabled((FeatureFlags)99));
            // Settings are shared by later tests: the groups go back to { 0 } and the configured
            // flags are put back.
            settings.GsRuntimeGroups = new[] { 0 };
            settings.GsRuntimeFlags = configured;
        }

        [Fact]
        public void LogCategoriesSwitchRingBufferRecordsAndLogFileMarksErrors()
        {
            Boot();
            var log = new List<string>();
            EngineLoop.LogWritten += (type, text) => log.Add(text);

            // With STREAMING off the info line is dropped; once it is on again the next line
            // passes as "STREAMING|shown".
            Global.SetLogCategoryEnabled(LogCat.STREAMING, false);
            Global.LogCategoryInfo(LogCat.STREAMING, "hidden", null);
            Global.SetLogCategoryEnabled(LogCat.STREAMING, true);
            Global.LogCategoryInfo(LogCat.STREAMING, "shown", null);
            // A warning is written even though its category is never switched on here.
            Global.LogCategoryWarning(LogCat.BUILD, "warnings always pass", null);
            Assert.DoesNotContain(log, l => l.Contains("hidden"));
            Assert.Contains(log, l => l.StartsWith("STREAMING|shown"));
            Assert.Contains(log, l => l.StartsWith("BUILD|warnings always pass"));

            // Reset before logging so TotalAdded counts from zero and one LogInfo gives exactly 1;
            // recording is switched off again afterwards.
            LogRingBuffer.IsEnabled = true;
            LogRingBuffer.Reset();
            Global.LogInfo("ring one", null);
            Assert.Equal(1, LogRingBuffer.TotalAdded);
            LogRingBuffer.IsEnabled = false;

            string file = Path.Combine(Path.GetTempPath(), "fwtest-" + Guid.NewGuid().ToString("N") + ".log");
            // In the log file an info line has an empty prefix ("|to file") and an error line
            // starts with "(Error)|".
            LogFileWriter.Open(file);
            Global.LogInfo("to file", null);
            Global.LogError("broken", null);
            LogFileWriter.Close();
            string[] lines = File.ReadAllLines(file);
            Assert.Contains(lines, l => l == "|to file");
            Assert.Contains(lines, l => l == "(Error)|broken");
            File.Delete(file);
        }

        [Fact]
        public void PlayerStorageSavesEncryptedAndReadsBack()
        {
            Boot();
            string folder = Path.Combine(Path.GetTempPath(), "fwstore-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            Application.dataPath = folder;
            // Both paths point at the folder so the storage writes there whichever of them it
            // uses; the file is named by its key.
            Application.persistentDataPath = folder;
            try
            {
                var storage = new PlayerStorage();
                storage.SaveString("nickname", "Skier One");
                string onDisk = File.ReadAllText(Path.Combine(folder, "nickname"));
                Assert.DoesNotContain("Skier", onDisk);
                // A fresh instance reads the value back, so it comes from the file and not from
                // memory.
                Assert.Equal("Skier One", new PlayerStorage().LoadString("nickname"));
                // A key with no file reads as null, not as an empty string.
                Assert.Null(new PlayerStorage().LoadString("missing"));
            }
            finally
            {
                Application.dataPath = AssetsPath();
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void Md5AndAltChecksumDiffer()
        {
            // These are the standard MD5 digests of "abc" and of the empty string, as lowercase
            // hex.
            Assert.Equal("900150983cd24fb0d6963f7d28e17f72", HashUtility.Md5OfString("abc"));
            Assert.Equal("d41d8cd98f00b204e9800998ecf8427e", HashUtility.Md5OfString(""));
            Assert.NotEqual(HashUtility.Md5OfString("abc"), HashUtility.AltChecksumOfString("abc"));
            // Encoding the same text twice gives the same Base64, and decoding returns the
            // non-ASCII text unchanged.
            Assert.Equal(Global.EncodeUtf8ToBase64("Grüße"), Global.EncodeUtf8ToBase64("Grüße"));
            Assert.Equal("Grüße", Global.DecodeBase64ToUtf8(Global.EncodeUtf8ToBase64("Grüße")));
        }

        [Fact]
        public void StatesAreSingleInstancesAndMessagesStopWhenConsumed()
        {
            Boot();
            ServerSyncManager sync = State.Get<ServerSyncManager>();
            // State.Get hands out one instance per type, so repeated calls give the same object.
            Assert.Same(sync, State.Get<ServerSyncManager>());
            ControlNode.GetRoot().AddChild(sync);
            Assert.True(sync.IsActive());
            int synced = 0;
            // The callback runs inside StartSync, so the count is already 1 when StartSync
            // returns.
            sync.OnSync(s => synced++);
            sync.StartSync();
            Assert.Equal(1, synced);
            // Finish makes the state inactive and removes it from the root's children.
            sync.Finish();
            Assert.False(sync.IsActive());
            Assert.DoesNotContain(sync, ControlNode.GetRoot().ChildList);
        }
    }
}
