using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using App.Core;
using Magic.Game.Common.Profile;
using Magic.Game.Common.User;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>J28-J30: menus reached from the main menu by the Player's input files (Player/examples/menu-*.txt).</summary>
    [Collection("EngineLoop")]
    public class MenuFlowTests
    {
        /// <summary>
        /// Every engine log line, stored as its type, a space, then its text, so tests can match
        /// prefixes such as "Exception" or search for command traces.
        /// </summary>
        private readonly List<string> log = new List<string>();

        /// <summary>Boots the game with a fresh user config from the Player's start, frame by frame as the Player does.</summary>
        private void Start(bool freshUserConfig = true, string workingFolder = null)
        {
            // The examples folder lives beside this data folder: Play and RunPlayer look for
            // "Player/examples" under its parent.
            string assets = RacePlay.Assets;
            Application.dataPath = assets;
            Application.platform = RuntimePlatform.LinuxPlayer;
            // Each boot gets its own random temp folder, so persistent data written by an earlier
            // boot is not read back.
            Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "menuflow-" + Path.GetRandomFileName());
            // Passing false keeps the userconfig written by the previous boot; the seventh-start
            // test relies on this to count starts across boots.
            if (freshUserConfig) File.Delete(Path.Combine(assets, "userconfig"));  // a test starts without the standalone player's user config
            // Defaults to the parent of the data folder; the edition test passes a folder holding
            // package.xml instead.
            Directory.SetCurrentDirectory(workingFolder ?? Path.GetDirectoryName(assets));
            // Engine and string table are cleared before the log handler is added and the scene
            // starts.
            EngineLoop.Reset();
            StringTable.Destroy();
            EngineLoop.LogWritten += (type, text) => log.Add(type + " " + text);
            // Only starts the root scene; no frame runs until Play, Player.Program.Run or
            // EngineLoop.RunFrame is called.
            EngineLoop.StartScene(typeof(RootNode));
        }

        /// <summary>Runs the Player's frames 1..frames on the example input, fed as the Player feeds it; after each frame,
        /// calls the observer.</summary>
        internal static void Play(string example, int frames, Action<int> afterFrame)
        {
            // The script is read relative to Application.dataPath, so Start must already have set
            // it.
            Player.InputScript input = Player.InputScript.Parse(File.ReadAllLines(Path.Combine(Path.GetDirectoryName(Application.dataPath), "Player/examples", example)));
            // Frames are numbered from 1 so they match the script's frame numbers; frames = 60
            // feeds and runs frames 1 through 60.
            for (int frame = 1; frame <= frames; frame++)
            {
                // The frame's input is fed before the frame runs so the engine sees it in that
                // same frame; the Player's echo of it is discarded.
                input.Feed(frame, TextWriter.Null);
                EngineLoop.RunFrame();
                // The observer sees the state after the frame has run, which is why tests OR their
                // flags across frames.
                afterFrame(frame);
            }
        }

        /// <summary>Starts as Start does with the server stand-in answering (the boot's country check, the menus' commands),
        /// runs the test and deletes what the run saved beside the data.</summary>
        private void StartWithServer(GameServer.GhostServer server, Action run)
        {
            // The address is built from host.Port rather than a fixed number; the host is disposed
            // after the finally block has cleaned up.
            using (var host = new GameServer.GameServerHost(server, 0))
            {
                // Set before Start so the boot's country check already goes to this host.
                Environment.SetEnvironmentVariable("GAME_SERVER", "127.0.0.1:" + host.Port);
                try
                {
                    Start();
                    run();
                }
                finally
                {
                    // Runs even when an assertion in run fails, so the next test neither sees this
                    // server address nor the saved profiles and user config.
                    Environment.SetEnvironmentVariable("GAME_SERVER", null);
                    // File.Delete does not throw for a missing file, so names the run never saved
                    // are harmless here.
                    foreach (string saved in new[] { "Profiles.xml", "OfflineProfiles.xml", "b", "userconfig" })  // saved beside the data
                        File.Delete(Path.Combine(Application.dataPath, saved));
                }
            }
        }

        /// <summary>
        /// Looks the state up on each call, so a state that is reopened as a new object is still
        /// found.
        /// </summary>
        private static bool Active<T>() where T : ControlNode
        {
            return State.Get<T>().IsActive();
        }

        /// <summary>Runs the Player on the example input against the server stand-in, as the README's command; its output.</summary>
        private string RunPlayer(GameServer.GhostServer server, string example, int frames)
        {
            var output = new StringWriter();
            // The lambda builds the script path only when run executes, after Start has set
            // Application.dataPath; the Player's printed frames and GUI go into output.
            StartWithServer(server, () => Player.Program.Run("RootNode", frames, Player.InputScript.Parse(File.ReadAllLines(Path.Combine(Path.GetDirectoryName(Application.dataPath), "Player/examples", example))), output));
            return output.ToString();
        }

        /// <summary>The GUI that the Player's output shows at the frame (the last one printed up to it).</summary>
        private static string GuiAt(string output, int frame)
        {
            // Example: with headers "--- frame 10 GUI ---" and "--- frame 15 GUI ---", frame 13
            // picks the block under frame 10, the last header not after it.
            string[] lines = output.Split('\n');
            // The third space-separated token of a header is its frame number; with no matching
            // header start is -1 and the block starts at the first line.
            int start = Array.FindLastIndex(lines, l => l.StartsWith("--- frame ") && int.Parse(l.Split(' ')[2]) <= frame);
            // The block ends at the next header or at the next line starting with "[", the
            // Player's bracketed log lines.
            return string.Join("\n", lines.Skip(start + 1).TakeWhile(l => !l.StartsWith("[") && !l.StartsWith("---")));
        }

        [Fact]
        public void J26_TheGuestRegistersFromTheMainMenuOnTheDesktopRegisterForm()
        {
            var server = new GameServer.GhostServer();
            StartWithServer(server, () =>
            {
                // Both flags are ORed over all 60 frames: the form need be active in only one
                // frame, and the clear password must appear in none.
                bool desktopForm = false, clearPassword = false;
                Play("menu-register.txt", 60, frame =>
                {
                    desktopForm |= Active<StateMenuRegisterDesktop>();
                    // Only the quoted password counts, so a masked field that draws other
                    // characters does not trip it.
                    clearPassword |= EngineLoop.GuiText.Contains("\"b2secret\"");
                });
                Assert.True(desktopForm);
                Assert.False(clearPassword);  // the password and its confirmation draw masked, as the login's
                Assert.Equal("Bert", State.Get<ProfileManager>().CurrentProfile.Player.Nickname);
                var sent = server.FindPlayer("Bert").RegisterData;
                Assert.Equal("1990-02-01", sent["birthday"]);
                Assert.Equal("2", sent["fk_country"]);  // the country stepped once: Austria, Germany
                Assert.Contains(log, l => l.Contains("authorize;0;0;Bert"));  // logged in after registering
                Assert.DoesNotContain(log, l => l.StartsWith("Exception"));
            });
        }

        [Fact]
        public void J26_LoggingOutDeletesTheOnlyProfileAndTheDefaultProfileComesBack()
        {
            var server = new GameServer.GhostServer();
            server.AddPlayer("Anna", Global.EncodeValue("a1"));  // as the Player's run: --player Anna a1
            StartWithServer(server, () =>
            {
                // loggedIn records that Anna's profile was current at some frame, asked that the
                // confirmation showed at some frame.
                bool loggedIn = false, asked = false;
                Play("menu-profile-delete.txt", 80, frame =>
                {
                    loggedIn |= State.Get<ProfileManager>().CurrentProfile.Player.Nickname == "Anna";
                    asked |= Active<StateConfirm>();
            });
            // Both must have happened during the run; the check after it sees the state after the
            // last frame.
            Assert.True(loggedIn && asked);
            var profiles = State.Get<ProfileManager>().Config.ProfilList;
            // After logging out exactly one profile remains, and it is the default one.
            Assert.True(profiles.Count == 1 && profiles[0].IsDefaultProfile);
            Assert.DoesNotContain(log, l => l.StartsWith("Exception"));
            });
        }

        [Fact]
        public void J28_ChampionshipAndMiniModesOpenTheTrackSelectionForTheirGroup()
        {
            Start();
            var seen = new List<string>();
            Play("menu-track-mode-selection.txt", 40, frame =>
            {
                var config = State.Get<UserConfigManager>().Config as XmlGameUserConfig;
                // The checks run in this order, so the track selection wins over the mode
                // selection and the main menu. The main menu counts only while its content canvas
                // is visible, and any frame before the XmlGameUserConfig exists is skipped as
                // null.
                string now = config == null ? null : Active<StateGameMenuTrackSelection>() ? "tracks " + config.TrackGroup
                    : Active<StateGameMenuModeSelection>() ? "modes"
                    : Active<StateGameMenuMain>() && State.Get<StateGameMenuMain>().CanvasContent?.Visible == true ? "main" : null;
                // Only changes are recorded, so main, main, tracks, tracks becomes main, tracks.
                if (now != null && (seen.Count == 0 || seen[seen.Count - 1] != now)) seen.Add(now);
            });
            // Two trips into the championship tracks, each followed by a return to the main menu.
            Assert.Equal(new[] { "main", "tracks CHAMPIONSHIP", "main", "tracks CHAMPIONSHIP", "main" }, seen);
            Assert.Contains(log, l => l.Contains("StateGameMenuMain: added StateGameMenuModeSelection"));  // the mode selection went on to the tracks
            Assert.DoesNotContain(log, l => l.StartsWith("Exception"));
        }

        [Fact]
        public void J29_TheGuestLogsInFromTheDuelMenuWhichUpdatesTheDuelTracksAndOpensThePublicDuel()
        {
            var server = new GameServer.GhostServer();
            server.AddPlayer("Anna", Global.EncodeValue("a1"));  // as the Player's run: --player Anna a1
            StartWithServer(server, () =>
            {
                var seen = new List<string>();
                Play("menu-duel.txt", 45, frame =>
                {
                    // The first active state in this order names the frame; the duel menu is
                    // tested after the screens opened from it.
                    string now = Active<StateGameMenuPublicDuel>() ? "public duel" : Active<StateMenuSignup>() ? "signup"
                        : Active<StateMenuLogin>() ? "login" : Active<StateGameMenuDuel>() ? "duel" : Active<StateGameMenuMain>() ? "main" : null;
                    if (now != null && (seen.Count == 0 || seen[seen.Count - 1] != now)) seen.Add(now);
            });
            // The guest's way from the duel menu through signup and login back to the duel menu,
            // then on into the public duel.
            Assert.Equal(new[] { "main", "duel", "signup", "login", "duel", "public duel" }, seen);
            Assert.Equal("Anna", State.Get<ProfileManager>().CurrentProfile.Player.Nickname);
            Assert.True(server.FindPlayer("Anna").Properties.ContainsKey("tracklist"));  // the duel tracks sent
            Assert.Contains(log, l => l.Contains("getduelranking"));
            Assert.DoesNotContain(log, l => l.StartsWith("Exception"));
            });
        }

        [Fact]
        public void J29_TheDuelMenusButtonsAnswerAgainAndItsBackReturnsToTheMenuItCameFrom()
        {
            var server = new GameServer.GhostServer();
            server.AddPlayer("Anna", Global.EncodeValue("a1"));  // as the Player's run: --player Anna a1
            StartWithServer(server, () =>
            {
                var seen = new List<string>();
                string duelMenu = null;
                Play("menu-duel-back.txt", 62, frame =>
                {
                    string now = Active<StateGameMenuPublicDuel>() ? "public duel" : Active<StateMenuSignup>() ? "signup"
                        : Active<StateMenuLogin>() ? "login" : Active<StateGameMenuDuel>() ? "duel"
                        : State.Get<StateGameMenuMain>().CanvasContent?.Visible == true ? "main" : null;
                    if (now != null && (seen.Count == 0 || seen[seen.Count - 1] != now)) seen.Add(now);
                    // The duel menu's GUI at frame 19 is kept for the caption checks below.
                    if (frame == 19) duelMenu = EngineLoop.GuiText;
                });
                // Signup is entered twice from the duel menu before the login; the public duel's
                // back and then the duel menu's back lead to the main menu.
                Assert.Equal(new[] { "main", "duel", "signup", "duel", "signup", "login", "duel", "public duel", "duel", "main" }, seen);
                Assert.Contains("\"Public duel\"", duelMenu);
                Assert.DoesNotContain("\"Home\"", duelMenu);  // the duel menu binds its bar's Back only
            });
        }

        [Fact]
        public void J25_J26_J27_TheUserMenuRollsUnderTheBarCreditsGiveExitBackTheQuickHelpKeepsEscapeAndEditProfileOpensTheForm()
        {
            var server = new GameServer.GhostServer();
            server.AddPlayer("Anna", Global.EncodeValue("a1"));  // as the Player's run: --player Anna a1
            StartWithServer(server, () =>
            {
                var output = new StringWriter();
                // The Player runs inside the server body, so the state checks below see the state
                // right after frame 130.
                Player.Program.Run("RootNode", 130, Player.InputScript.Parse(File.ReadAllLines(Path.Combine(Path.GetDirectoryName(Application.dataPath), "Player/examples/menu-user.txt"))), output);
                Assert.Contains("Button (x:710, y:50, w:85, h:40) \"Edit profile\"", output.ToString());  // open under the bar's User
                Assert.Contains("Do you really want to quit?", output.ToString());  // the Exit shown again after the credits
                Assert.False(Active<StateMenuExit>() || Active<StateMenuQuickHelp>());
                // The register form is reused as the change form once the server's register data
                // has been fetched.
                Assert.True(Active<StateMenuRegisterDesktop>());  // the change form, with the server's register data
                Assert.Contains("command=getregisterdata", server.Received);
            });
        }

        [Fact]
        public void J30_ABootOverAPackageWithTwoEditionsRunsTheEditionChooserWhichTakesTheFirst()
        {
            // The examples' editions folder is resolved from this root, not from the data folder.
            string solution = ToolsTests.FindRoot();
            try
            {
                Start(true, Path.Combine(solution, "Player/examples/editions"));  // the Player's working folder holds package.xml
                // The observer does nothing; only the state after frame 10 is checked.
                Play("boot.txt", 10, frame => { });
                Assert.Equal(new[] { "WorldCup", "WorldCupMobile" }, State.Get<GameArgumentsBase>().GameSettings.Editions);
                Assert.Contains(log, l => l.Contains("Edition Chooser not supported"));
                Assert.Equal("WorldCup", State.Get<GameArgumentsBase>().Edition.Id);
                Assert.True(State.Get<StateGameMenuMain>().IsLateEnabled);
            }
            finally
            {
                // Start's user config deletion covers only the start; this removes the one this
                // boot saved.
                File.Delete(Path.Combine(Application.dataPath, "userconfig"));
            }
        }

        [Fact]
        public void J30_TheSeventhStartAsksToRateTheAppOnTheWayIntoARaceAndLaterPostponesIt()
        {
            try
            {
                for (int start = 1; start <= 6; start++)  // the Player's six runs with --frames 8
                {
                    // Only the first boot deletes the user config, so the next five boots each
                    // read the start count the previous one saved.
                    Start(start == 1);
                    Play("boot.txt", 8, frame => { });
                }
                // The seventh boot also keeps the config, so the count of starts reaches the
                // prompt's threshold.
                Start(false);
                bool asked = false;
                // The rate prompt needs to be active in just one of the 30 frames.
                Play("menu-rate-app-play.txt", 30, frame => asked |= Active<StateGameRateApp>());
                Assert.True(asked);
                // After the run the prompt has closed again.
                Assert.False(Active<StateGameRateApp>());
                var rate = ((XmlGameUserConfig)State.Get<UserConfigManager>().Config).RateDialog;
                Assert.Equal(1, rate.Later);  // postponed: asked again after more starts
                // Postponing resets the start count to 0, so counting begins again from there.
                Assert.Equal(0, rate.AppStarts);
                Assert.True(rate.Enabled);
            }
            finally
            {
                // Removes the userconfig the seven boots built up so the next test starts without
                // it.
                File.Delete(Path.Combine(Application.dataPath, "userconfig"));
            }
        }

        [Fact]
        public void J39_UnderTheLicenceAgreementTheMainMenusButtonsDoNothingUntilOk()
        {
            string output = PluginBootTests.RunOnDevice(new GameServer.GhostServer(), "menu-licence-modal.txt", 70);
            Assert.DoesNotContain("added StateGameMobileMenuTrackSelection", output);  // Worldcup under the agreement
            // A missing options line gives -1, which fails the comparison with the header's
            // position.
            int options = output.IndexOf("StateGameMenuMain: added StateGameMobileOptions");
            Assert.True(options > output.IndexOf("--- frame 65 GUI ---"));  // Settings only after Ok
        }

        [Fact]
        public void J27_APressOnTheCreditsClosesThemAndDoesNotOpenTheMainMenusAdBeneath()
        {
            string output = RunPlayer(new GameServer.GhostServer(), "menu-credits-click.txt", 16);
            Assert.DoesNotContain("online-ad", output);
            // GuiAt picks the last GUI block printed at or before frame 14.
            Assert.Contains("\"Ski World Cup - made by the Magic team\"", GuiAt(output, 14));  // Credits open again
        }

        [Fact]
        public void J25_J27_HomeOverTheCreditsShowsTheMainMenuWhoseButtonsAct()
        {
            string output = RunPlayer(new GameServer.GhostServer(), "menu-credits-home.txt", 40);
            // The block printed up to frame 13 must be the main menu's, which shows Settings.
            Assert.Contains("\"Settings\"", GuiAt(output, 13));                  // the press on Home closed the credits
            Assert.Contains("StateGameMenuMain: added StateGameMobileOptions", output);
            Assert.DoesNotContain("online-ad", output);                         // the press on the credits did one thing
            Assert.Contains("StateGameMenuMain: added StateGameMobileMenuTrackSelection", output);
        }

        [Fact]
        public void J2_J28_AfterARacesBackOnlyTheTrackSelectionTakesClicksUntilItsBack()
        {
            string output = RunPlayer(new GameServer.GhostServer(), "menu-race-back.txt", 36);
            Assert.DoesNotContain("added StateGameMobileOptions", output);  // 240 335: the main menu's Settings, hidden
            // At frame 31 the track selection is drawn and the main menu's Settings is not.
            Assert.DoesNotContain("\"Settings\"", GuiAt(output, 31));
            Assert.Contains("\"Training\"", GuiAt(output, 31));
            // After the run the main menu is active again with its content shown.
            Assert.True(Active<StateGameMenuMain>() && State.Get<StateGameMenuMain>().CanvasContent.Visible);
        }

        [Theory]
        [InlineData("a1", false)]  // as Player/examples/menu-achievements-login.txt: the first Next logs Anna in
        [InlineData("b1", true)]   // a password that the server refuses: its box with Ok
        public void J26_J33_AfterTheGuestsAchievementsTheLoginsFirstNextLogsInOrShowsTheRefusal(string password, bool refused)
        {
            var server = new GameServer.GhostServer();
            server.AddPlayer("Anna", Global.EncodeValue(password));
            string output = RunPlayer(server, "menu-achievements-login.txt", 65);
            // The refusal box shows only in the refused case, and Anna becomes the current profile
            // only in the other.
            Assert.Equal(refused, output.Contains("\"wrong password\""));
            Assert.Equal(!refused, State.Get<ProfileManager>().CurrentProfile.Player.Nickname == "Anna");
            Assert.DoesNotContain("[Exception]", output);
        }

        [Fact]
        public void J26_TheChangeFormsBackShowsTheLoginMadeAnewAndASecondEditProfileAsksAgain()
        {
            var server = new GameServer.GhostServer();
            server.AddPlayer("Anna", Global.EncodeValue("a1"));  // as the Player's run: --player Anna a1
            string output = RunPlayer(server, "menu-change-form-back.txt", 91);
            // Frame 91 is the last run frame, so this is the GUI that the change form's Back left.
            string login = GuiAt(output, 91);  // the change form's Back
            Assert.Contains("PasswordField (x:250, y:220, w:300, h:40) \"\"", login);
            Assert.DoesNotContain("\"User\"", login);  // no menu bar over it

            server = new GameServer.GhostServer();
            server.AddPlayer("Anna", Global.EncodeValue("a1"));
            output = RunPlayer(server, "menu-edit-profile-again.txt", 152);
            Assert.Contains(server.Received, l => l.StartsWith("command=setregisterdata"));  // the change form saved
            Assert.True(Active<StateMenuLogin>());
            Assert.Equal("", State.Get<StateMenuLogin>().TextInputPassword.GetCaption());
            Assert.False(State.Get<StateGameMenuMain>().CanvasMenuBar.Visible);
            // Only the output after the last time the login was added is searched.
            Assert.DoesNotContain("StateCheckVersion", output.Substring(output.LastIndexOf("added StateGameMenuLogin")));  // Login on the empty field
        }

        [Fact]
        public void J29_EscapeOverThePublicDuelAndTheFriendDuelReturnsToTheDuelMenu()
        {
            var server = new GameServer.GhostServer();
            server.AddPlayer("Anna", Global.EncodeValue("a1"));  // as the Player's run: --player Anna a1
            string output = RunPlayer(server, "menu-duel-escape.txt", 62);
            // The first Escape left the public duel, so the friend duel could be opened from the
            // duel menu.
            Assert.Contains("StateGameMenuDuel: added StateGameMenuFriendDuel", output);  // Friend duel after the first Escape
            Assert.Contains("\"Public duel\"", GuiAt(output, 61));                      // the duel menu after the second
            Assert.True(Active<StateGameMenuDuel>());
        }

        [Fact]
        public void TheTrackSelectionAndTheRaceStartMenuShowTheirCaptionsInGerman()
        {
            string trackSelection = null, startMenu = null;
            StartWithServer(new GameServer.GhostServer(), () =>
            {
                // Frame 19 shows the track selection; the GUI after the last frame, 24, is the
                // race start menu.
                Play("menu-german.txt", 24, frame => { if (frame == 19) trackSelection = EngineLoop.GuiText; });
                startMenu = EngineLoop.GuiText;
                RacePlay.Quit();  // the German user config (its file and the player's storage) is not kept for the next test's boot
                PlayerPrefs.DeleteKey(UserConfigManager.StorageKey);
            });
            // Captions are checked quoted, as the GUI text draws them, so a caption inside a
            // longer text does not count.
            foreach (string caption in new[] { "Zurück", "Start", "Abfahrt", "Kitzbühel", "Training", "Qualifikation", "Turnier", "Rangliste" })
                Assert.Contains("\"" + caption + "\"", trackSelection);
            foreach (string caption in new[] { "Einstellungen", "Geist", "Steuerung", "Los" })
                Assert.Contains("\"" + caption + "\"", startMenu);
            // A quoted text with a dot between letters would be a string id shown untranslated
            // instead of its caption.
            Assert.DoesNotMatch("\"[A-Za-z]+\\.[A-Za-z.]+\"", trackSelection + startMenu);  // no raw string id
        }
    }
}
