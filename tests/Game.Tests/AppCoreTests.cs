/*
 * Tests for the profile managers and the application's arguments, each run against a private copy
 * of the project's Assets folder. The constructor makes that copy in a fresh temporary folder and
 * hooks the engine log into a list. Boot starts a new game run on it, Open attaches a manager
 * state to the root node, and Saved reads the profile XML the managers wrote. Disk files outlive a
 * Boot, so a second Boot in one test acts as the next run of the game. The EngineLoop collection
 * keeps these tests from running alongside others that share the engine's static state.
 */
using System;
using System.Collections.Generic;
using System.IO;
using App.Core;
using AppConfig;
using Magic.Game.Common.Profile;
using Magic.Game.Common.User;
using RaceControls;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>J32 and the application's arguments: the profile managers create, save, load and delete profiles in the
    /// data folder; GameArgumentsBase reads the package, edition, tracks and servers from the app config.</summary>
    [Collection("EngineLoop")]
    public class AppCoreTests : IDisposable
    {
        /// <summary>
        /// A unique folder per test instance, so parallel or leftover runs never see each other's
        /// saved profiles or user config.
        /// </summary>
        private readonly string data = Path.Combine(Path.GetTempPath(), "appcore-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Every engine log line as "Type text", so a test can look for a logged message or check
        /// that no line starts with "Error".
        /// </summary>
        private readonly List<string> log = new List<string>();

        public AppCoreTests()
        {
            string project = ToolsTests.FindRoot();
            // Copies the whole Assets tree, keeping its relative paths, so tests can delete or
            // overwrite files without touching the project.
            foreach (string file in Directory.GetFiles(Path.Combine(project, "Assets"), "*", SearchOption.AllDirectories))
            {
                string target = Path.Combine(data, Path.GetRelativePath(Path.Combine(project, "Assets"), file));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target);
            }
            // Sets the process-wide working folder to the project root, which holds package.xml.
            Directory.SetCurrentDirectory(project); // the player reads package.xml from its working folder
            EngineLoop.LogWritten += OnLog;
        }

        public void Dispose()
        {
            // Unsubscribes before deleting the folder, so a later test's log lines never land in
            // this instance's list.
            EngineLoop.LogWritten -= OnLog;
            Directory.Delete(data, true);
        }

        private void OnLog(LogType type, string text) { log.Add(type + " " + text); }

        /// <summary>A new run of the game on the data folder, until the boot has loaded its bundles.</summary>
        private void Boot()
        {
            // Points the engine at the copy, not the project, so everything the managers save goes
            // into the temporary folder.
            Application.dataPath = data;
            Application.platform = RuntimePlatform.LinuxPlayer;
            EngineLoop.Reset();
            // Drops the loaded string table, so the new run loads its texts again instead of
            // keeping those of an earlier boot.
            StringTable.Destroy();
            EngineLoop.StartScene(typeof(RootNode));
            // At most 20 frames; if the menu never shows, the assertion below still checks that
            // loading finished.
            for (int i = 0; i < 20 && !State.Get<StateGameMenuMain>().IsLateEnabled; i++) EngineLoop.RunFrame();  // until the main menu shows
            Assert.True(State.Get<StateInit>().LoadingFinished);
        }

        [Fact]
        public void J4_J7_ThePlayerOnAGermanMachineWithA1280x720ScreenShowsTheMenuInGermanAndLaysOutToTheScreen()
        {
            // the Player in its own process as a German machine starts it (LANG), on the shipped config (it names no language)
            File.Delete(Path.Combine(data, "userconfig"));  // a first start: no saved user config
            // The real player runs in a child process, so its locale comes from the environment
            // set below rather than from this test process.
            var start = new System.Diagnostics.ProcessStartInfo("dotnet", "\"" + Path.Combine(AppContext.BaseDirectory, "Player.dll")
                + "\" --frames 15 --screen 1280x720 --state StateConsole") { RedirectStandardOutput = true, UseShellExecute = false };
            start.Environment["LANG"] = "de_DE.UTF-8";
            // LC_ALL overrides LANG in POSIX locale lookup, so it is removed to let the German
            // LANG take effect.
            start.Environment.Remove("LC_ALL");
            start.Environment["GAME_ASSETS"] = data;
            start.Environment["GAME_PERSISTENT"] = Path.Combine(data, "persistent");
            string text;
            using (var host = new GameServer.GameServerHost(new GameServer.GhostServer(), 0))
            {
                // The host is created with port 0 and reports its port, which is passed to the
                // player so its boot can reach this server.
                start.Environment["GAME_SERVER"] = "127.0.0.1:" + host.Port;  // the boot's country check is answered
                // Reads standard output to its end before waiting, so the child can never block on
                // a full pipe while the test waits for it to exit.
                using (var player = System.Diagnostics.Process.Start(start)) { text = player.StandardOutput.ReadToEnd(); player.WaitForExit(); }
            }
            // The button texts and rectangles in the player's printed draw calls show both the
            // German language and the 1280x720 layout.
            Assert.Contains("Button (x:100, y:80, w:280, h:60) \"Weltcup\"", text);        // the main menu in German
            Assert.Contains("Button (x:1220, y:690, w:60, h:30) \"Schließen\"", text);   // the console's bottom right corner on the screen
        }

        private static T Open<T>() where T : State
        {
            // State.Get returns the same instance each time, so the state attached here is the one
            // returned and the one later Gets see.
            ControlNode.GetRoot().AddChild(State.Get<T>());
            return State.Get<T>();
        }

        private string Saved(string name) { return File.ReadAllText(Path.Combine(data, name + ".xml")); }

        [Fact]
        public void ProfilesAreCreatedSavedLoadedInTheNextRunAndDeleted()
        {
            // Passwords are stored in their encoded form, and the manager logs in with the plain
            // text.
            var server = new GameServer.GhostServer();  // the boot's country check and the logins are answered
            server.AddPlayer("Anna", Global.EncodeValue("secret"));
            server.AddPlayer("Ben", Global.EncodeValue("other"));
            using (var host = new GameServer.GameServerHost(server, 0))
            {
                // Set on the test process, because Boot runs the game in this process; cleared in
                // the finally so later tests do not use this server.
                Environment.SetEnvironmentVariable("GAME_SERVER", "127.0.0.1:" + host.Port);
                try { CreateSaveLoadAndDeleteProfiles(); }
                finally { Environment.SetEnvironmentVariable("GAME_SERVER", null); }
            }
        }

        private void CreateSaveLoadAndDeleteProfiles()
        {
            Boot();
            ProfileManager profiles = Open<ProfileManager>();
            Open<OfflineProfileManager>();
            // Before any login the current profile is the default one.
            Assert.True(profiles.CurrentProfile.IsDefaultProfile);

            profiles.LoginProfile("Anna", "secret");
            State.Get<OfflineProfileManager>().CurrentProfile.Achievements.AddTriggeredAchievement(7);
            EngineLoop.RunFrame(); // the managers save once the start-up has loaded
            // Anna replaces the default user in the saved list rather than being added next to it.
            Assert.Contains("Anna", Saved("Profiles"));
            Assert.DoesNotContain("DefaultUser", Saved("Profiles"));
            Assert.Contains("Anna", Saved("OfflineProfiles"));

            // The second boot reloads from the files saved above, which shows that the profiles
            // and the achievement survive a restart.
            Boot();
            profiles = Open<ProfileManager>();
            Open<OfflineProfileManager>();
            Assert.Equal("Anna", profiles.CurrentProfile.Player.Nickname);
            Assert.Equal("secret", profiles.CurrentProfile.Player.Password);
            Assert.NotNull(State.Get<OfflineProfileManager>().CurrentProfile.Achievements.TempTriggered);

            // Switching to Ben and back makes sure Ben is in the list, so removing Anna leaves Ben
            // as the current profile.
            profiles.LoginProfile("Ben", "other");
            profiles.LoginProfile("Anna", "secret");
            profiles.RemoveCurrentProfile();
            EngineLoop.RunFrame();
            Assert.DoesNotContain("Anna", Saved("Profiles"));
            Assert.Equal("Ben", profiles.CurrentProfile.Player.Nickname);
            Assert.DoesNotContain(log, l => l.StartsWith("Error"));
        }

        [Fact]
        public void LoginSelectsAKnownNicknameAddsANewOneAndOfflineProfilesClaimTheDefault()
        {
            Boot();
            ProfileManager profiles = Open<ProfileManager>();
            OfflineProfileManager offline = Open<OfflineProfileManager>();
            // This test sets no GAME_SERVER, so the offline manager's only profile is the default
            // player's.
            Assert.Equal("DefaultUser", offline.CurrentProfile.Nickname); // the default player's offline profile

            profiles.LoginProfile("Anna", "a");
            Assert.Equal("Anna", offline.CurrentProfile.Nickname); // claimed the default one: no second entry
            profiles.LoginProfile("Ben", "b");
            Assert.Equal(2, profiles.Config.ProfilList.Count);
            Assert.Equal(2, offline.Config.ProfilList.Count);

            // Logging in a known nickname with a new password replaces the stored password and
            // adds no entry.
            profiles.LoginProfile("Anna", "new");
            Assert.Equal(2, profiles.Config.ProfilList.Count);
            Assert.Equal("new", profiles.CurrentProfile.Player.Password);
            Assert.Equal("Ben", profiles.NextProfile().Player.Nickname);
            Assert.Equal("Anna", profiles.NextProfile().Player.Nickname); // wraps around
            Assert.Equal("Ben", profiles.PreviousProfile().Player.Nickname);

            // Renames the current profile, which is Ben after PreviousProfile, and the offline
            // profile follows the new name.
            profiles.UpdateCurrentPlayer("Bert", "c");
            Assert.Equal("Bert", offline.CurrentProfile.Nickname);
            Assert.False(profiles.SelectBySocialId(""));
            Assert.False(profiles.SelectBySocialId("fb-1"));
        }

        [Fact]
        public void SkiSettingsAreKeptPerModeTrackAndWeatherInTheProfileAndAnInvalidSkiFallsBackToThePreset()
        {
            Boot();
            Open<ProfileManager>().LoginProfile("Anna", "a");
            var ski = new SkiSettings(GameMode.DEFAULT, "Wengen", Weather.ICE);
            Assert.Equal(SkiSettings.BeginnerFirstValue, ski.FirstValue); // nothing saved yet: the beginner's ski
            ski.ApplyPreset(SkiSettings.Preset.EXTREME);
            ski.SaveToProfile();
            // The settings key joins mode, track and weather, here DEFAULT, Wengen and ICE.
            Assert.Contains("DEFAULTWengenICE", Saved("Profiles"));

            Assert.True(ski.Matches(new SkiSettings(GameMode.DEFAULT, "Wengen", Weather.ICE)));
            // Different weather uses a different key, so nothing is saved under it and the
            // beginner's ski applies.
            Assert.Equal(SkiSettings.BeginnerFirstValue, new SkiSettings(GameMode.DEFAULT, "Wengen", Weather.SUN).FirstValue);
            Assert.Equal(SkiSettings.MmExtremeIceSecondValue, new SkiSettings(GameMode.MINIMODE_EXTREMEICE, "Wengen", Weather.ICE).SecondValue);

            // The three parts add up to 110, over the allowed 100, so reading the key rejects it.
            State.Get<ProfileManager>().CurrentProfile.Settings["DEFAULTWengenICE"] = "60-30-20"; // more than 100
            Assert.Equal(SkiSettings.BeginnerFirstValue, new SkiSettings(GameMode.DEFAULT, "Wengen", Weather.ICE).FirstValue);
            Assert.Contains(log, l => l.Contains("60-30-20 is not a valid ski"));
        }

        [Fact]
        public void ArgumentsReadThePackageEditionTracksAndServersFromTheConfig()
        {
            Boot();
            var args = (GameArgumentsBase)State.Get<ApplicationArguments>();
            Assert.Equal("ski", args.GameId);
            Assert.Equal("SkiGame", args.PackageTemplateId);
            Assert.Equal("developer.1.developer", args.VersionHash); // the project's developer flag

            args.SetEdition("WorldCup");
            Assert.Equal("en-GB", args.Edition.Culture);
            // Wengen is track 2 in the WorldCup list; Bormio is missing from that list, so its
            // lookup gives -1, and id 3 gives an empty name.
            Assert.Equal(2, args.FindTrackIdByName("Wengen"));
            Assert.Equal(-1, args.FindTrackIdByName("Bormio")); // a track of another edition's list
            Assert.Equal(string.Empty, args.FindTrackNameById(3));

            Global.Settings().GsServer = (int)ServerType.DEV;
            // The server type picks the address list and the argument indexes it: DEV index 1
            // gives port 8771, index 2 gives null, LIVE index 0 gives port 8770.
            Assert.Equal("http://127.0.0.1:8771/server", args.ServerName(1));
            Assert.Null(args.ServerName(2));
            Global.Settings().GsServer = (int)ServerType.LIVE;
            Assert.Equal("http://127.0.0.1:8770/server", args.ServerName(0));

            // An empty edition is only logged, while an unknown name clears the edition and makes
            // the application quit.
            args.SetEdition("");
            Assert.Contains(log, l => l.Contains("can not set empty edition"));
            args.SetEdition("Olympics");
            Assert.Null(args.Edition);
            Assert.Contains(log, l => l.Contains("Edition Olympics specified in GameSettings for package SkiGame is not defined"));
            Assert.True(Application.isQuitting);
        }

        [Fact]
        public void ADesktopPlayerNotStartedByTheUpdaterQuits()
        {
            Boot();
            var args = (GameArgumentsBase)State.Get<ApplicationArguments>();
            Global.SetRuntimeFlag(FeatureFlags.aCC, false); // the settings stay for the process: set back below
            // Clearing the settings makes LoadSettings read them again with the flag off.
            args.GameSettings = null;
            try { args.LoadSettings(); }
            finally { Global.SetRuntimeFlag(FeatureFlags.aCC, true); }
            Assert.Contains(log, l => l.Contains("Please start the Application with the Updater"));
            Assert.True(Application.isQuitting);
            // After the refused start no package is read, so GameId stays null and the version
            // hash is invalid.
            Assert.Null(args.GameId);
            Assert.False(args.ValidVersionHash);
            Global.SetRuntimeFlag(FeatureFlags.aCC, false);
            try { Assert.Equal(string.Empty, args.VersionHash); }
            finally { Global.SetRuntimeFlag(FeatureFlags.aCC, true); }
        }
    }
}
