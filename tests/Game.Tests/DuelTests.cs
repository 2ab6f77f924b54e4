/*
 * Runs duel scenarios of the Player from scripted inputs against a GhostServer hosted in-process
 * on a local port. WithServer seeds the server with two players plus the test's own duel data,
 * points GAME_SERVER at the host and boots a fresh Player through Start. It then runs the test
 * body, checks the collected engine log for exceptions and deletes saved files. Play advances
 * frames through MenuFlowTests.Play and collapses a per-frame screen label into a sequence, which
 * the tests compare with an expected screen order. Tests also check the commands in
 * server.Received and the captions on the finish screen. Two tests seed their own server and call
 * RacePlay.BootAndPlay directly instead of WithServer.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using App.Core;
using UnityEngine;
using Xunit;
using Gui = Magic.Gui.Unity.Controls;

namespace Game.Tests
{
    /// <summary>J20, J29: duels from the Player's start on its input files (Player/examples/race-duel.txt,
    /// menu-friend-duel.txt, race-friend-duels.txt) against the server stand-in, seeded as the README's runs seed it.</summary>
    [Collection("EngineLoop")]
    public class DuelTests
    {
        /// <summary>
        /// Collects every engine log line as "type text"; xUnit creates a new instance for each
        /// test, so the list only holds lines from this test's run.
        /// </summary>
        private readonly List<string> log = new List<string>();

        /// <summary>A first start (no user config, no profiles) of the Player as MenuFlowTests boots it.</summary>
        private void Start()
        {
            // The assets path becomes the data path, and its parent becomes the working directory
            // further down, so relative file access resolves next to the data.
            string assets = RacePlay.Assets;
            Application.dataPath = assets;
            Application.platform = RuntimePlatform.LinuxPlayer;
            // A random temp folder for each boot keeps one run's persistent files from being read
            // by the next.
            Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "duel-" + Path.GetRandomFileName());
            // Deleting saved profiles and config before the boot makes this a first start with no
            // profiles.
            DeleteSaved();
            Directory.SetCurrentDirectory(Path.GetDirectoryName(assets));
            // The engine loop and string table are reset before the scene starts so state from a
            // previous test's boot is cleared.
            EngineLoop.Reset();
            StringTable.Destroy();
            // The handler is attached before StartScene so that messages logged during the boot
            // are also collected.
            EngineLoop.LogWritten += (type, text) => log.Add(type + " " + text);
            EngineLoop.StartScene(typeof(RootNode));
        }

        private static void DeleteSaved()
        {
            // File.Delete does not throw for a missing file, so this works whether or not a run
            // created these files.
            foreach (string saved in new[] { "Profiles.xml", "OfflineProfiles.xml", "b", "userconfig" })  // saved beside the data
                File.Delete(Path.Combine(Application.dataPath, saved));
        }

        /// <summary>Runs the Player's frames 1..frames on the example input, noting each new screen that names() sees.</summary>
        private static List<string> Play(string example, int frames, Func<string> names)
        {
            // Example: frame labels null, "a", "a", null, "a", "b", "a" give ["a", "b", "a"]. A
            // null is skipped and does not end a run of equal labels, because each label is
            // compared only with the last one recorded.
            var seen = new List<string>();
            MenuFlowTests.Play(example, frames, frame =>
            {
                string now = names();
                if (now != null && (seen.Count == 0 || seen[seen.Count - 1] != now)) seen.Add(now);
            });
            return seen;
        }

        private static bool Active<T>() where T : ControlNode
        {
            return State.Get<T>().IsActive();
        }

        private void WithServer(Action<GameServer.GhostServer> seed, Action<GameServer.GhostServer> run)
        {
            var server = new GameServer.GhostServer();
            // Both players exist on every server built here, before the test's own seed can refer
            // to them through FindPlayer.
            server.AddPlayer("Anna", Global.EncodeValue("a1"));  // as the Player's runs: --player Anna a1 --player Ben b1
            server.AddPlayer("Ben", Global.EncodeValue("b1"));
            seed(server);
            // Disposing the host ends its listener after the run; the client finds it only through
            // the port written into GAME_SERVER.
            using (var host = new GameServer.GameServerHost(server, 0))
            {
                Environment.SetEnvironmentVariable("GAME_SERVER", "127.0.0.1:" + host.Port);
                try
                {
                    Start();
                    run(server);
                    // The exception check happens inside the try, so a logged exception fails the
                    // test, and the environment variable and saved files are still cleaned up
                    // afterwards.
                    Assert.DoesNotContain(log, l => l.StartsWith("Exception"));
                }
                finally
                {
                    // Setting the variable to null removes it, so later tests that boot without
                    // WithServer do not reach a disposed host.
                    Environment.SetEnvironmentVariable("GAME_SERVER", null);
                    DeleteSaved();
                }
            }
        }

        [Fact]
        public void J20_APublicDuelIsRacedSentAndItsResultShownAndTheNextDuelIsSurrendered()
        {
            WithServer(server =>
            {
                server.AddDuelGame(server.FindPlayer("Ben"), 1, 8000);  // --duel Ben,1,8000 --duel Ben,1,9000
                server.AddDuelGame(server.FindPlayer("Ben"), 1, 9000);
            }, server =>
            {
                string result = null;
                bool resultBack = false;
                // Several states can be active at once, so the order of the conditional chain
                // decides the label: for example, Controls open over the finished duel yields
                // "controls", not "result".
                List<string> seen = Play("race-duel.txt", 1150, () =>
                {
                    // With |= a Back caption on the duel result screen in any single frame leaves
                    // the flag set for the rest of the run.
                    resultBack |= Active<StateGameRaceDuelResult>() && EngineLoop.GuiText.Contains("\"Back\"");
                    var finished = State.Get<StateGameRaceFinishedDuel>();
                    // The result text is overwritten on each frame where the duel result canvas is
                    // visible, so the last visible result is the one checked.
                    if (Active<StateGameRaceFinishedDuel>() && finished.CanvasDuelResult.Visible)
                        result = finished.LabelP1.GetCaption() + " " + finished.LabelWinsP1.GetCaption() + " - " + finished.LabelWinsP2.GetCaption() + " " + finished.LabelP2.GetCaption();
                    return Active<StateGameRaceDuelResult>() ? "surrendered" : Active<StateGameRaceSurrenderDuel>() ? "surrender"
                        : Active<StateConfirm>() ? "confirm" : Active<StateGameMobileRaceControls>() ? "controls"
                        : Active<StateGameRaceFinishedDuel>() ? (EngineLoop.GuiText.Contains("\"Next duel\"") ? "result" : "hidden")
                        : Active<StateGameRaceRacing>() ? "racing" : Active<StateGameRaceStartDuel>() ? "start duel"
                        : Active<StateGameMenuPublicDuel>() ? "public duel" : null;
                });
                // the surrender's result offers Home, no Back; Escape leaves it as its Home does, for the public duel
                // the result's Controls open over it, Escape closes them and shows it again
                Assert.Equal(new[] { "public duel", "start duel", "racing", "hidden", "result", "controls", "result", "public duel", "start duel", "confirm", "surrendered", "public duel" }, seen);
                Assert.False(resultBack);
                // the run was sent with its time; it beat Ben's 9 s: the result screen counts Anna's win
                string sent = server.Received.Single(l => l.StartsWith("command=sendduel"));
                Assert.Contains("&result=(", sent);
                Assert.Equal("Anna 1 - 0 Ben", result);
                // both of Ben's games were acquired; Anna's sent game waits in the pool for the next opponent
                Assert.Equal("Anna", server.DuelPool.Single().Owner.Nick);
                StateGameRaceDuelResult surrendered = State.Get<StateGameRaceDuelResult>();
                Assert.Equal("Ben", surrendered.LabelP2.GetCaption());
            });
        }

        [Fact]
        public void J20_J8_TheDuelResultsControlsDrawBackWithoutHomeTheBarsSettingsReplacesThemAndEachCloseShowsTheResultWithHome()
        {
            WithServer(server => server.AddDuelGame(server.FindPlayer("Ben"), 1, 9000), server =>
            {
                bool both = false;
                List<string> seen = Play("race-duel-controls.txt", 1120, () =>
                {
                    // Both screens being active in the same frame would set this flag, and it then
                    // stays set for the rest of the run.
                    both |= Active<StateGameMobileRaceControls>() && Active<StateGameOptions>();
                    // Home is checked before Back, so a frame that draws both captions is reported
                    // as " Home".
                    string bar = EngineLoop.GuiText.Contains("\"Home\"") ? " Home" : EngineLoop.GuiText.Contains("\"Back\"") ? " Back" : "";
                    // Outside the finished-duel state the label is null, so screens before and
                    // after the result are left out of the sequence.
                    return !Active<StateGameRaceFinishedDuel>() ? null : Active<StateGameMobileRaceControls>() ? "controls" + bar
                        : Active<StateGameOptions>() ? "options" + bar : EngineLoop.GuiText.Contains("\"Next duel\"") ? "result" + bar : null;
                });
                // Controls, the bar's Settings, Back; Controls, a tap; Controls, Back
                Assert.Equal(new[] { "result Home", "controls Back", "options Back", "result Home", "controls Back", "result Home", "controls Back", "result Home" }, seen);
                Assert.False(both, "one screen over the result at a time");
            });
        }

        [Fact]
        public void J20_J21_EscapeInADuelsReplayOpensItsResultWhichStaysAndTheNextDuelAfterItsHomeIsRacedAndSent()
        {
            WithServer(server =>
            {
                server.AddDuelGame(server.FindPlayer("Ben"), 1, 8000);
                server.AddDuelGame(server.FindPlayer("Ben"), 1, 9000);
            }, server =>
            {
                int resultFrames = 0;
                List<string> seen = Play("race-duel-replay-escape.txt", 1750, () =>
                {
                    // Counts the frames on which the result screen is active, whether or not those
                    // frames are consecutive.
                    if (Active<StateGameRaceDuelResult>()) resultFrames++;
                    return Active<StateGameRaceDuelResult>() ? "duel result" : Active<StateGameRaceFinishedDuel>() ? "finished"
                        : Active<StateGameRaceRacing>() ? (State.Get<ModeGameRace>().IsReplay ? "replay" : "racing")
                        : Active<StateGameRaceStartDuel>() ? "start duel" : Active<StateGameMenuPublicDuel>() ? "public duel" : null;
                });
                Assert.Equal(new[] { "public duel", "start duel", "racing", "finished", "replay", "duel result", "public duel", "start duel", "racing", "finished" }, seen);
                Assert.True(resultFrames >= 50, "the result that the Escape opened stays until the next Escape");
                // Two sendduel commands are expected: the first duel and the one raced after the
                // result's Home.
                Assert.Equal(2, server.Received.Count(l => l.StartsWith("command=sendduel")));  // the next duel raced and sent (WithServer: no exception)
            });
        }

        [Fact]
        public void J20_TwoDuelsRacedInOneStartEachShowTheirOwnResult()
        {
            WithServer(server =>
            {
                server.AddDuelGame(server.FindPlayer("Ben"), 1, 8000);
                server.AddDuelGame(server.FindPlayer("Ben"), 1, 9000);
            }, server =>
            {
                List<string> seen = Play("race-duel-second.txt", 1920, () =>
                {
                    var finished = State.Get<StateGameRaceFinishedDuel>();
                    // Labels appear only while the result canvas is visible, so each duel's result
                    // shows up once in the sequence even though it stays on screen for many
                    // frames.
                    if (Active<StateGameRaceFinishedDuel>() && finished.CanvasDuelResult.Visible)
                        return finished.LabelP1.GetCaption() + " " + finished.LabelWinsP1.GetCaption() + " - " + finished.LabelWinsP2.GetCaption() + " " + finished.LabelP2.GetCaption();
                    return null;
                });
                Assert.Equal(2, server.Received.Count(l => l.StartsWith("command=sendduel")));
                Assert.Equal(new[] { "Anna 1 - 0 Ben", "Anna 2 - 0 Ben" }, seen);  // the second duel's own result
                // The achievement id is passed as given; two counts correspond to the two won
                // duels.
                Assert.Equal(2, State.Get<AchievementManager>().GetTriggeredProgressCount(9));  // each won duel's finish counts for DuelWins
            });
        }

        [Fact]
        public void J18_J33_AfterThreePublicDuelsAQualificationInTheSameStartIsRacedAndSentWithTheDuelsAchievement()
        {
            WithServer(server =>
            {
                foreach (int ms in new[] { 8000, 9000, 9500 })  // --duel Ben,1,8000 --duel Ben,1,9000 --duel Ben,1,9500
                    server.AddDuelGame(server.FindPlayer("Ben"), 1, ms);
                // The qualification window opens half a day before now and lasts a day, so it is
                // open while the duels and the qualification are raced.
                DateTime start = DateTime.UtcNow.AddDays(-0.5);  // --qualifier WorldCup,Kitzbuehel,-0.5,0
                server.AddCalendarTrack("WorldCup", 1, 0, 0, true, start, start.AddDays(1), "Kitzbuehel");
            }, server =>
            {
                // 3400 frames cover three duels and the qualification, since every label comes
                // only from the finished and racing states.
                List<string> seen = Play("race-duels-qualification.txt", 3400, () =>
                    Active<StateGameRaceFinished>() ? "finished" : Active<StateGameRaceRacing>() ? "racing" : null);
                Assert.Equal(3, server.Received.Count(l => l.StartsWith("command=sendduel")));
                Assert.Equal("finished", seen.Last());  // the qualification raced to its finish
                Assert.Contains(server.Received, l => l.StartsWith("command=sendgame"));
                // The check needs both the command and the achievement pair in the same request
                // line.
                Assert.Contains(server.Received, l => l.StartsWith("command=sendachievements") && l.Contains("achievements=(9,1)"));  // Duel winner
            });
        }

        [Fact]
        public void J20_J29_ADuelStartedAfterASurrenderedDuelsResultShowsItsStartScreenAloneAndIsRacedAndSent()
        {
            // The same two players as WithServer are seeded here by hand because BootAndPlay
            // receives the server directly.
            var server = new GameServer.GhostServer();
            server.AddPlayer("Anna", Global.EncodeValue("a1"));
            server.AddPlayer("Ben", Global.EncodeValue("b1"));
            foreach (int ms in new[] { 8000, 9000, 9500, 8500 })  // --duel Ben,1,8000 --duel Ben,1,9000 --duel Ben,1,9500 --duel Ben,1,8500
                server.AddDuelGame(server.FindPlayer("Ben"), 1, ms);
            var results = new List<string>();
            RacePlay.BootAndPlay("race-duel-after-surrender.txt", 1870, frame =>
            {
                var finished = State.Get<StateGameRaceFinishedDuel>();
                string now = Active<StateGameRaceFinishedDuel>() && finished.CanvasDuelResult.Visible
                    ? finished.LabelP1.GetCaption() + " " + finished.LabelWinsP1.GetCaption() + " - " + finished.LabelWinsP2.GetCaption() + " " + finished.LabelP2.GetCaption() : null;
                // Contains removes repeats anywhere in the list, not only adjacent ones, so a
                // result seen again later is not added twice.
                if (now != null && !results.Contains(now)) results.Add(now);
            }, server);
            // the duels started from the surrender's result (its Home, then Start duel; its Next duel) are raced and sent
            Assert.Equal(2, server.Received.Count(l => l.StartsWith("command=sendduel")));
            Assert.Equal(new[] { "Anna 1 - 0 Ben", "Anna 2 - 0 Ben" }, results);
        }

        [Fact]
        public void J29_TheFriendDuelMenuListsBensDuelItsWatchOpensAndAChallengeToBenIsSurrenderedWhoseHomeLeadsBackToTheMainMenu()
        {
            WithServer(server => server.AddFriendDuel(server.FindPlayer("Anna"), server.FindPlayer("Ben"), 9000, 8000),  // --friendduel Anna,Ben,9000,8000
            server =>
            {
                bool staleTooltip = false, mainUnderDuels = false, resultBack = false;
                // Each flag term assigns with |=, so once a flag becomes true, every later frame
                // is labelled with that flag's text and the sequence assertion shows where it
                // happened.
                List<string> seen = Play("menu-friend-duel.txt", 160, () =>
                    (resultBack |= Active<StateGameRaceDuelResult>() && EngineLoop.GuiText.Contains("\"Back\"")) ? "result with Back"
                    : (staleTooltip |= Active<StateGameRaceStartDuel>() && EngineLoop.GuiText.Contains("\"Challenge your friend\"")) ? "stale tooltip"
                    : (mainUnderDuels |= Active<StateGameMenuFriendDuel>() && EngineLoop.GuiText.Contains("\"Mini modes\"")) ? "main menu under the duels"
                    : Active<StateGameRaceDuelResult>() ? "result" : Active<StateGameRaceSurrenderDuel>() ? "surrender"
                    : Active<StateConfirm>() ? "confirm" : Active<StateGameRaceStartDuel>() ? "start duel" : Active<StateGameMenuFriendDuelWatch>() ? "watch"
                    : Active<StateGameMenuFriendDuel>() ? "friend duel" : Active<StateGameMenuUpdateDuelTracks>() ? "update duel tracks"
                    : Active<StateMenuLogin>() ? "login" : null);
                Assert.Equal(new[] { "login", "update duel tracks", "friend duel", "watch", "friend duel", "start duel", "confirm", "surrender", "result", "friend duel" }, seen);
                Assert.False(staleTooltip);  // the clicked Challenge's tooltip is not drawn over the duel's start screen
                Assert.False(mainUnderDuels);  // the Home brings back the duel menu alone, no main menu button under it
                // The duel menu being inactive after the run means the two Backs left the friend
                // duels and the main menu is shown.
                Assert.False(Active<StateGameMenuDuel>());  // the Home's friend duels took the two Backs: the main menu shows
                Assert.True(Active<StateGameOptions>());  // and takes its Settings click
                Assert.True(server.FindPlayer("Anna").Properties.ContainsKey("tracklist"));  // the duel tracks sent
                Assert.Contains(server.Received, l => l.StartsWith("command=getfriendduel&friendduelid="));  // the decided duel to watch
                Assert.Contains(server.Received, l => l.StartsWith("command=friendduelchallenge&friendnick=Ben"));
                Assert.False(resultBack);  // the result offers Home, no Back that would go back to the surrender
                // Single checks that the surrender was sent exactly once; a repeat send by the
                // result's Escape would make two.
                Assert.Single(server.Received, l => l.StartsWith("command=sendfriendduel") && l.EndsWith("&surrender=1"));  // the result's Escape sends nothing again
            });
        }

        [Fact]
        public void J29_J12_J18_AChallengeIsAcceptedRacedAndFetchedByItsChallengerASecondDeclinedAndARankingDrawsTheRegisteredPlayersFlag()
        {
            var server = new GameServer.GhostServer();
            server.AddPlayer("Konrad", Global.EncodeValue("k8r"));  // as the README's run: --player Konrad k8r --player Ilse i4p
            server.AddPlayer("Ilse", Global.EncodeValue("i4p"));
            server.AddFriendDuel(server.FindPlayer("Ilse"), server.FindPlayer("Konrad"), 9100, 8400);  // --friendduel Ilse,Konrad,9100,8400
            server.AddDuelGame(server.FindPlayer("Ilse"), 1, 9000);  // --duel Ilse,1,9000
            // The list starts with one null slot. Each frame on the finish screen overwrites the
            // last slot, and leaving that screen appends a new null only once, so each visit
            // leaves one entry and only the last one can be null.
            var finishes = new List<string> { null };
            var flags = new Dictionary<string, string>();
            string line = null, result = null, replayed = null;
            // Records the friend-duel screens seen after the replay, with consecutive repeats
            // removed, as Play does.
            var afterReplay = new List<string>();
            RacePlay.BootAndPlay("race-friend-duels.txt", 5845, frame =>
            {
                string me = State.Get<ProfileManager>().CurrentProfile.Player.Nickname;
                // A label is given only after a replay has been recorded and while the finish
                // screen is not active.
                string now = replayed == null || Active<StateGameRaceFinishedDuel>() ? null  // the replay's Home: the line Ilse, her duel to watch
                    : Active<StateGameMenuFriendDuelWatch>() ? (EngineLoop.GuiText.Contains("\"Kitzbühel, sun\"") ? "watch Kitzbühel" : "watch")
                    : Active<StateGameMenuFriendDuel>() ? (EngineLoop.GuiText.Contains("\"Ilse\"") ? "friend duel Ilse" : "friend duel") : null;
                if (now != null && afterReplay.LastOrDefault() != now) afterReplay.Add(now);
                var finished = State.Get<StateGameRaceFinishedDuel>();
                var duel = State.Get<ModeGameRace>().Duel;
                // The line canvas is looked up only while line is still null, so the caption and
                // image are taken from the first frame in which they can be found.
                var konrad = Active<StateGameMenuFriendDuel>() && me == "Ilse" && line == null ? State.Get<StateGameMenuFriendDuel>().CanvasSwipe.GetControlById<Gui.Canvas>("CanvasLinekonrad") : null;
                if (konrad != null) line = konrad.GetControlById<Gui.Label>("LabelInvitations").GetCaption() + " " + konrad.GetControlById<Gui.Image>("ImageVs").GetBottom().name;
                if (!Active<StateGameRaceFinishedDuel>())
                {
                    if (finishes.LastOrDefault() != null) finishes.Add(null);
                    return;
                }
                // each finish: its player and whether the duel is decided
                finishes[finishes.Count - 1] = me + (duel.IsFinished ? " replay" : !duel.IsActive ? " sent" : duel.IsHost ? " won" : " lost");
                if (me == "Vreni")
                    foreach (var row in finished.CanvasRank.GetParent().GetChildren().Where(c => c.GetControlById<Gui.Image>("ImageFlag") != null))
                        flags[row.GetControlById<Gui.Label>("LabelName").GetCaption()] = row.GetControlById<Gui.Image>("ImageFlag").GetBottom().name;
                if (me == "Ilse" && finished.CanvasDuelResult.Visible)
                    result = finished.LabelP1.GetCaption() + " " + finished.LabelWinsP1.GetCaption() + " - " + finished.LabelWinsP2.GetCaption() + " " + finished.LabelP2.GetCaption();
                if (duel.IsFinished)  // the watched replay's runs and their times
                    replayed = string.Join(" ", State.Get<ModeGameRace>().RaceWorld.GetPlayers().Select(p => p.Session.Info.Nickname + " " + p.Session.TotalFinalTime()));
            }, server);
            // Removes the trailing null slot left if the run ended outside a finish screen; no
            // null can stand anywhere else in the list.
            finishes.Remove(null);
            Assert.Equal(new[] { "Vreni won", "Konrad sent", "Ilse won", "Konrad sent", "Konrad replay" }, finishes);  // an opening game decides nothing
            Assert.Equal("1 ImageVsIn", line);                        // Ilse's line: Konrad's challenge to accept
            Assert.Equal("Ilse 1 - 1 Konrad", result);                // her 6.165 s beat his 6.234 s
            Assert.Equal("Konrad 6234 Ilse 6165", replayed);
            Assert.Equal(new[] { "friend duel", "friend duel Ilse", "watch Kitzbühel", "friend duel Ilse" }, afterReplay);  // asked anew, opened again
            int accepted = server.Received.FindIndex(l => l.StartsWith("command=acceptfriendduel") && l.EndsWith("&accept=1"));
            // The second parameter of the accept request is reused to find the matching
            // getfriendduel among the requests from the accept onward.
            Assert.Contains("command=getfriendduel&" + server.Received[accepted].Split('&')[1], server.Received.Skip(accepted));  // Konrad fetches it
            Assert.Single(server.Received, l => l.StartsWith("command=acceptfriendduel") && l.EndsWith("&accept=0"));  // the second, removed
            // Location is used 1-based, so subtracting one selects the matching country name from
            // the array.
            Assert.Equal(new[] { "Austria", "Switzerland" }[server.FindPlayer("Vreni").Location - 1], flags["Vreni"]);  // WorldCup's locations 1, 2
            Assert.Equal("INT", flags["Ilse"]);
        }
    }
}
