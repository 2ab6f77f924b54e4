using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>J19: the ghost race, the ghost training and the replay; J21: the qualification's gate check and the finish
    /// screen; started from the main menu with the Player's input files.</summary>
    [Collection("EngineLoop")]
    public class RaceModeTests
    {
        /// <summary>Points the player at the project folder and a new data folder, with no start kept before.</summary>
        private static void FirstStartOnANewDataFolder()
        {
            Application.dataPath = RacePlay.Assets;
            Application.platform = RuntimePlatform.LinuxPlayer;
            // A fresh random folder under the temp path, so no profile or ghost from an earlier
            // test is read.
            Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "ghost-" + Path.GetRandomFileName());
            // The current directory is the parent of the assets, so the relative "Player/examples"
            // path in RunStart resolves.
            Directory.SetCurrentDirectory(Path.GetDirectoryName(RacePlay.Assets));
            // Quit before the first start, so it begins with no start kept before.
            RacePlay.Quit();
        }

        /// <summary>One start of the Player on Player/examples/FILE for that many frames; its output.</summary>
        private static string RunStart(string file, int frames)
        {
            var output = new StringWriter();
            // The output of the start goes to a StringWriter that the tests search for the
            // rendered labels.
            Player.Program.Run("RootNode", frames, Player.InputScript.Parse(File.ReadAllLines(Path.Combine("Player/examples", file))), output);
            return output.ToString();
        }

        /// <summary>The time of the training ghost that the profile keeps for Kitzbuehel.</summary>
        private static float Ghost()
        {
            return ((XmlGameOfflineProfile)State.Get<OfflineProfileManager>().CurrentProfile).GetTrainingGhost("Kitzbuehel", Magic.Game.Common.User.Weather.SUN, Magic.Game.Common.User.GameMode.DEFAULT).Time;
        }

        [Fact]
        public void J19_TheTrainingGhostRacesAgainstThePlayerAndItsReplayPlaysWithTheReplayCameras()
        {
            // The ghost's float time is cast to int, truncating toward zero, to compare with
            // TotalFinalTime.
            int ghostRaceSkiers = 0, ghostTime = 0;
            bool replayed = false, replayCamera = false, bottomCamera = false, replayFinished = false;
            RacePlay.BootAndPlay("race-replay.txt", 1545, frame =>
            {
                ModeGameRace race = State.Get<ModeGameRace>();
                if (frame == 975) ghostRaceSkiers = race.RaceWorld.GetSkiers().Count;  // the third run: the player and his ghost
                if (frame == 1165)
                {
                    var ghost = ((XmlGameOfflineProfile)State.Get<OfflineProfileManager>().CurrentProfile).GetTrainingGhost("Kitzbuehel", Magic.Game.Common.User.Weather.SUN, Magic.Game.Common.User.GameMode.DEFAULT);
                    ghostTime = (int)ghost.Time;
                }
                // This starts after frame 1165 has read the ghost, so the replay checked is the
                // one of the kept ghost.
                if (frame > 1181 && race.IsReplay && race.RaceWorld.GetPlayerSkier() != null)
                {
                    replayed = true;
                    ReplayCameraControl cam = race.RaceWorld.CameraObject.GetComponent<ReplayCameraControl>();
                    Vector3 at = race.RaceWorld.CameraObject.transform.position;
                    // the replay camera stands where the segment that holds the skier has its camera
                    if (!cam.Pause && at == new Vector3(12f, 2f, 10f)) replayCamera = true;
                    if (!cam.Pause && at == new Vector3(-12f, -14f, 90f)) bottomCamera = true;
                    if (State.Get<StateGameRaceFinished>().IsActive()) replayFinished = true;
                }
            });

            // Read after the play ends, when the player skier is the replay's.
            ModeGameRace mode = State.Get<ModeGameRace>();
            Assert.Equal(2, ghostRaceSkiers);
            Assert.True(replayed, "the replay runs");
            Assert.True(replayCamera && bottomCamera, "the replay camera cuts from the top segment's camera to the bottom one's");
            Assert.True(replayFinished, "the replay finishes");
            // the replayed race is the kept ghost, read back with its ski settings
            RaceControls.RaceGameData replay = mode.RaceWorld.GetPlayerSkier().Session;
            Assert.Equal(ghostTime, replay.TotalFinalTime());
            Assert.Equal("Kitzbuehel", replay.GetTrack().Track);
        }

        [Fact]
        public void J19_AFasterTrainingRunReplacesTheGhostAndRanksFirstASlowerOneDoesNeither()
        {
            // three starts of the Player on one data folder: the first (slower) run is kept; the next start's ghost race
            // is faster and replaces it; the third start's slower ghost race ranks behind that ghost and keeps it
            FirstStartOnANewDataFolder();
            string Run(string file) => RunStart(file, 780);
            // Port 0 is passed and host.Port is read back, so the variable names the port the host
            // actually took.
            using (var host = new GameServer.GameServerHost(new GameServer.GhostServer(), 0))
            {
                // The variable is process-wide. It is cleared in the finally, which runs before
                // the host is disposed, so later tests don't reach a closed host.
                Environment.SetEnvironmentVariable("GAME_SERVER", "127.0.0.1:" + host.Port);
                try
                {
                    Run("race-ghost-slower.txt");
                    // Times are in milliseconds: 6569 is shown as "0:06.569".
                    Assert.Equal(6569, Ghost());
                    string faster = Run("race-ghost-best.txt");
                    Assert.Equal(6165, Ghost());
                    // Rank rows are 40 pixels apart: y 135 is the first place and y 175 the
                    // second.
                    Assert.Contains("Label (x:450, y:135, w:130, h:30) \"0:06.165\"", faster);  // first: his run
                    Assert.Contains("Label (x:450, y:175, w:130, h:30) \"0:06.569\"", faster);  // second: the ghost
                    string slower = Run("race-ghost-slower.txt");
                    // The slower run leaves the kept ghost at 6165.
                    Assert.Equal(6165, Ghost());
                    Assert.Contains("Label (x:450, y:135, w:130, h:30) \"0:06.165\"", slower);  // first: the ghost
                    Assert.Contains("Label (x:450, y:175, w:130, h:30) \"0:06.569\"", slower);  // second: his run
                }
                finally
                {
                    Environment.SetEnvironmentVariable("GAME_SERVER", null);
                    RacePlay.Quit();
                }
            }
        }

        [Fact]
        public void J19_TheSecondTrainingRunOfOneStartShowsItsOwnTimeAndPersonalBestAndKeepsItsFasterGhost()
        {
            // one start, two training runs (00:06.261 with the tilt, then 00:06.165): the finish screen, switched to again,
            // shows the second run
            bool best = false;
            // Once the personal best is seen after frame 1164, best stays true.
            RacePlay.BootAndPlay("race-ghost-session.txt", 1211, frame => { if (frame > 1164) best |= State.Get<StateGameRacePersonalBest>().IsActive(); });
            Assert.True(best);
            Assert.Equal(6165, Ghost());
            // GuiText holds the text of the last frame played.
            Assert.Contains("Label (x:450, y:135, w:130, h:30) \"0:06.165\"", EngineLoop.GuiText);
        }

        [Fact]
        public void J19_EveryTrainingRunRacesTheBestGhostKeptSoFarAndAReplayAsAStartsFirstActionShowsItsSpeedAlone()
        {
            // three Player starts on one data folder: three runs in one start (6.261 kept, 6.165 kept, 6.261); a start's
            // first run; a start whose first action is the ghost's replay
            FirstStartOnANewDataFolder();
            using (var host = new GameServer.GameServerHost(new GameServer.GhostServer(), 0))
            {
                Environment.SetEnvironmentVariable("GAME_SERVER", "127.0.0.1:" + host.Port);
                try
                {
                    string runs = RunStart("race-ghost-runs.txt", 1880);
                    // 6.165 - 6.261 = -0.096: run 2 against run 1's ghost.
                    Assert.Contains("\"-00:00.096\"", runs);  // run 2 raced run 1's ghost and beat it
                    // 6.261 - 6.165 = +0.096. Against run 1's ghost the delta would have been
                    // 00:00.000.
                    Assert.Contains("\"+00:00.096\"", runs);  // run 3 raced run 2's (kept) ghost, not run 1's
                    Assert.Contains("Label (x:450, y:135, w:130, h:30) \"0:06.165\"", EngineLoop.GuiText);  // run 3's ranking:
                    Assert.Contains("Label (x:450, y:175, w:130, h:30) \"0:06.261\"", EngineLoop.GuiText);  // the ghost first
                    Assert.Equal(6165, Ghost());

                    // 40 frames reach the race, with the player and the kept ghost as its two
                    // skiers.
                    RunStart("race.txt", 40);  // a start's first run races the kept ghost
                    Assert.Equal(2, State.Get<ModeGameRace>().RaceWorld.GetSkiers().Count);

                    string replay = RunStart("race-replay-first.txt", 400);
                    Assert.DoesNotContain("[Exception]", replay);
                    // IndexOf returns -1 if a marker is missing, and Substring then throws, so
                    // both markers must appear in this order.
                    string replayed = replay.Substring(replay.IndexOf("\"1x\""));
                    replayed = replayed.Substring(0, replayed.IndexOf("added StateGameMobileRaceFinished"));
                    Assert.DoesNotContain("\"Start\"", replayed);   // no start menu
                    Assert.DoesNotContain("\"Replay\"", replayed);  // nor ghost training over the replay
                    Assert.True(State.Get<StateGameRaceFinished>().IsActive());
                    // The replay shows the kept ghost's time.
                    Assert.Equal(6165, State.Get<ModeGameRace>().RaceWorld.GetPlayerSkier().Session.TotalFinalTime());
                }
                finally
                {
                    Environment.SetEnvironmentVariable("GAME_SERVER", null);
                    RacePlay.Quit();
                }
            }
        }

        [Fact]
        public void J19_ALiveRunAfterAReplayInOneStartDoesNotShowTheReplaysSpeed()
        {
            // one start: a run kept as the ghost, its replay (speed "1x"), then a live run
            bool replaySpeed = false, live = false, liveSpeed = false;
            RacePlay.BootAndPlay("race-replay-live.txt", 1000, frame =>
            {
                bool racing = State.Get<StateGameRaceRacing>().IsActive(), replay = State.Get<ModeGameRace>().IsReplay;
                // Only the replay's frames count here; the live run's come after frame 812.
                if (frame > 430 && frame < 800 && racing && replay) replaySpeed |= EngineLoop.GuiText.Contains("\"1x\"");
                if (frame > 812 && racing && !replay) { live = true; liveSpeed |= EngineLoop.GuiText.Contains("\"1x\""); }
            });
            Assert.True(replaySpeed, "the replay shows its speed");
            Assert.True(live, "the live run runs");
            Assert.False(liveSpeed, "the live run shows no replay speed");
        }

        [Fact]
        public void J19_BackFromAReplayStartedFromTheGhostScreenTheStartMenuShowsAloneItsAvatarOpensAloneAndStartRaces()
        {
            // the ghost training's Replay, Escape after it, Avatar, Back, Start and the tap
            bool menuAlone = false, avatarAlone = false, raced = false;
            RacePlay.BootAndPlay("race-ghost-replay-back.txt", 1210, frame =>
            {
                string gui = EngineLoop.GuiText;
                // These checks fall on exact frames of the input file. Moving its steps moves
                // these frames.
                if (frame == 805) menuAlone = gui.Contains("\"Start\"") && !gui.Contains("\"Show ghost\"") && !State.Get<StateGameRaceGhostTraining>().IsActive();
                if (frame == 815) avatarAlone = State.Get<StateGameAvatar>().IsActive() && !gui.Contains("\"Show ghost\"") && !gui.Contains("\"Start\"");
                if (frame > 840) raced |= State.Get<StateGameRaceRacing>().IsActive() && !State.Get<ModeGameRace>().IsReplay;
            });
            Assert.True(menuAlone, "back from the replay the start menu shows without the ghost screen");
            Assert.True(avatarAlone, "Avatar opens alone");
            Assert.True(raced, "Start races");
            Assert.True(State.Get<StateGameRaceFinished>().IsActive());
        }

        // the server stand-in as `--player Anna a1 --qualifier WorldCup,Kitzbuehel,-0.5,0` makes it
        private static GameServer.GhostServer Qualifier()
        {
            var server = new GameServer.GhostServer();
            server.AddPlayer("Anna", App.Core.Global.EncodeValue("a1"));
            // The window opens half a day before now and closes half a day after it, so the
            // qualification is open whatever the hour the test runs.
            DateTime start = DateTime.UtcNow.AddDays(-0.5);
            server.AddCalendarTrack("WorldCup", 1, 0, 0, true, start, start.AddDays(1), "Kitzbuehel");
            return server;
        }

        [Fact]
        public void J21_AGuestLogsInFromQualificationRacesItAndTheFirstRankingPageAndTheNextRankInfoHoldHisPlace()
        {
            GameServer.GhostServer server = Qualifier();
            RacePlay.BootAndPlay("race-qualification-guest.txt", 701, frame => { }, server);
            Assert.True(State.Get<StateGameRaceFinished>().IsActive());
            Assert.Contains("Label (x:20, y:135, w:50, h:30) \"1\"", EngineLoop.GuiText);            // the first page: place,
            Assert.Contains("Label (x:130, y:135, w:200, h:30) \"Anna\"", EngineLoop.GuiText);       // nickname
            Assert.Contains("Label (x:450, y:135, w:130, h:30) \"0:06.165\"", EngineLoop.GuiText);   // and time

            // The same server keeps the first boot's run, so this short boot's login reads it
            // back.
            RacePlay.BootAndPlay("race-qualification-guest.txt", 44, frame => { }, server);  // the next login asks for the rank info
            Achievements2.RankInfo qualifier = State.Get<GameDataManager>().CompetitionRanks[1];
            Assert.Equal(1, qualifier.Score);     // his place
            Assert.Equal(6165, qualifier.Level);  // his time
            RacePlay.Quit();
        }

        [Fact]
        public void J21_AQualificationRunPastBothGatesIsSentAndOneThatMissesTheSecondGateIsDisqualified()
        {
            RacePlay.BootAndPlay("race-qualification.txt", 600, frame => { }, Qualifier());
            Skiing.SkierRun clean = State.Get<ModeGameRace>().RaceWorld.GetPlayerSkier();
            // The clean run passed both gates.
            Assert.Equal(2, ((Skiing.SkierBase)clean).GetData().CountFlagsPassed());
            Assert.True(clean.Session.Credit > 0, "the run is sent with the credit of its new game");
            Assert.Equal("Anna", State.Get<StateGameRaceFinished>().Ranking.Single().Nickname);  // the qualifier's ranking (getranking)
            Assert.True(State.Get<StateGameRaceFinished>().IsActive());
            Assert.False(State.Get<StateGameRaceDisqualified>().IsActive());

            string disqualified = null;
            bool raced = false;
            int flagsPassed = 0;
            // The reason starts at 0 and is set only at frame 535.
            StateGameRaceDisqualified.DisqualifiedReason reason = 0;
            RacePlay.BootAndPlay("race-disqualified.txt", 600, frame =>  // the tilt steers him right of gate 2
            {
                if (frame == 535)
                {
                    // The text is kept only when the disqualified screen shows. Otherwise it is
                    // null and the Contains checks below fail.
                    disqualified = State.Get<StateGameRaceDisqualified>().IsActive() ? EngineLoop.GuiText : null;
                    flagsPassed = ((Skiing.SkierBase)State.Get<ModeGameRace>().RaceWorld.GetPlayerSkier()).GetData().CountFlagsPassed();
                    reason = State.Get<StateGameRaceDisqualified>().Reason;
                }
                // Any racing state after the disqualification counts.
                if (frame > 535) raced |= State.Get<StateGameRaceRacing>().IsActive();
            }, Qualifier());
            Assert.Equal(1, flagsPassed);
            Assert.Equal(StateGameRaceDisqualified.DisqualifiedReason.REASON_FLAGMISSED, reason);
            Assert.Contains("\"Back\"", disqualified);
            Assert.Contains("\"Replay\"", disqualified);
            Assert.DoesNotContain("\"Home\"", disqualified);
            Assert.False(raced, "the click where a Home would lie races nothing again");
            Assert.True(State.Get<StateGameRaceStartMenu>().IsActive());  // Back returns to the start menu
            RacePlay.Quit();  // Anna's profile is not kept for the next test's boot
        }

        [Fact]
        public void J21_TheQualificationsGhostScreenStepsThroughItsModesShowsTheServersMessageAndReplaysAnotherPlayersGhost()
        {
            GameServer.GhostServer server = Qualifier();  // and Ben's qualification kept (--player Ben b1 --game 'Ben,1,5000,...')
            server.AddPlayer("Ben", App.Core.Global.EncodeValue("b1"));
            // Ben's kept game, which the ghost screen replays.
            server.AddGame(server.FindPlayer("Ben"), 1, 5000, "wj5NCjEIlTAYPCCVMCohCAISABICGAESAhgCEgIYAxICGAQSAhgFKgcaBRUzI/O/QPcOSLtyIhhDRWNTREJnT0lBbExhSFo1WW5SbmEyVnQIvQUqA8I+ADINCgASABgBIgNCZW4qADgBQAE\\61");
            string opened = null, named = null, message = null;
            bool backToStartMenu = false;
            RacePlay.BootAndPlay("race-qualification-ghost.txt", 200, frame =>
            {
                if (frame == 61) opened = EngineLoop.GuiText;
                // Frame 64 falls after Back, and frame 77 after the steps of the ghost type.
                if (frame == 64) backToStartMenu = !State.Get<StateGameRaceGhost>().IsActive() && State.Get<StateGameRaceStartMenu>().IsActive();
                if (frame == 77) named = EngineLoop.GuiText;
                if (frame == 90) message = EngineLoop.GuiText;
            }, server);
            Assert.Contains("Label (x:240, y:155, w:380, h:30) \"Show ghost\"", opened);
            Assert.Contains("Label (x:410, y:235, w:220, h:30) \"Next better player\"", opened);
            Assert.True(backToStartMenu, "Back closes the ghost screen");
            Assert.Contains("Label (x:410, y:235, w:220, h:30) \"Player by name\"", named);  // four steps of the ghost type
            Assert.Contains("\"no ghost for mode 4 Nobody\"", message);                       // the server's message
            Assert.True(State.Get<ModeGameRace>().IsReplay);                                    // Ben's ghost replays
            Assert.Contains("\"1x\"", EngineLoop.GuiText);
            Assert.Contains("\"Ben: ", EngineLoop.GuiText);
            RacePlay.Quit();  // Anna's profile is not kept for the next test's boot
        }

        [Fact]
        public void J21_TheFinishScreenShowsItsContentAndMenuBarUnderTheHudOnceThePersonalBestIsClosed()
        {
            bool personalBest = false;
            RacePlay.BootAndPlay("race-finished.txt", 725, frame =>
            {
                // This is sampled only at frame 715; by the end of the play the personal best is
                // closed.
                if (frame == 715) personalBest = State.Get<StateGameRacePersonalBest>().IsActive();
            });
            StateGameRaceFinished finished = State.Get<StateGameRaceFinished>();
            Assert.True(personalBest, "the personal best shows over the finish screen");
            Assert.False(State.Get<StateGameRacePersonalBest>().IsActive());  // closed
            Assert.True(finished.IsActive());
            Assert.True(finished.CanvasContent.Visible && finished.CanvasMenuBar.Visible);
            Assert.Contains("Label (x:450, y:135, w:130, h:30) \"0:06.165\"", EngineLoop.GuiText);  // the ranking's time
            Assert.Contains("Button (x:640, y:460, w:140, h:50)", EngineLoop.GuiText);               // Restart
            Assert.DoesNotContain("\"Home\"", EngineLoop.GuiText);  // the menu bar offers its Back only
        }

        // the GUI text at each frame that a sub screen (the options, the control settings) closed over the result screen, a
        // few frames on, and the scheme that its close saved
        private static void WatchCloses(int frame, ref bool wasOpen, ref int closedAt, System.Collections.Generic.List<string> shownAgain)
        {
            // Either sub screen counts as open.
            bool open = State.Get<StateGameMobileRaceControls>().IsActive() || State.Get<StateGameOptions>().IsActive();
            // A close is the frame where the sub screens go from open to shut.
            if (wasOpen && !open) closedAt = frame;
            string scheme;
            // A sub screen's close is sampled five frames later. Callers start closedAt at -10, so
            // closedAt + 5 is -5 and matches no frame before the first close.
            if (frame == closedAt + 5)
                shownAgain.Add((State.Get<ProfileManager>().CurrentProfile.Controls.TryGetValue("CurrentScheme", out scheme) ? scheme : "none") + " " + EngineLoop.GuiText);
            // Updated last, so the next frame compares its state against this frame's.
            wasOpen = open;
        }

        // the options' close, then the control settings' two closes (a swipe to TiltMan before the first) each show the screen
        // again (its own text and Restart), without the closed sub screen
        private static void AssertShownAgain(System.Collections.Generic.List<string> shownAgain, string screenText)
        {
            // The first word of each entry is the scheme, which holds no space. The list must hold
            // exactly three closes in this order.
            Assert.Equal(new[] { "none", "TiltMan", "TiltMan" }, shownAgain.Select(g => g.Split(' ')[0]));
            foreach (string gui in shownAgain)
            {
                Assert.Contains(screenText, gui);
                Assert.Contains("\"Restart\"", gui);
                Assert.DoesNotContain("\"Sound\"", gui);
                Assert.DoesNotContain("Camera tilt", gui);
            }
        }

        [Fact]
        public void J21_J27_J23_TheFinishScreensSettingsAndControlsOpenOverItSaveWhatChangedAndShowItAgain()
        {
            // Player/examples/race-finished-settings.txt: Settings (Music off, Back), Controls (a swipe, a tap), Controls (Escape)
            string options = null;
            bool wasOpen = false, replayed = false;
            // The -10 keeps closedAt + 5 off every real frame until a close is seen.
            int closedAt = -10;
            var shownAgain = new System.Collections.Generic.List<string>();
            RacePlay.BootAndPlay("race-finished-settings.txt", 920, frame =>
            {
                if (frame == 745) options = EngineLoop.GuiText;
                WatchCloses(frame, ref wasOpen, ref closedAt, shownAgain);
                replayed |= State.Get<ModeGameRace>().IsReplay;
            });
            Assert.Contains("\"Music\"", options);
            Assert.DoesNotContain("\"Restart\"", options);  // the finish screen's content is hidden under the options
            AssertShownAgain(shownAgain, "\"Training\"");
            State.Get<UserConfigManager>().MarkForReload();  // the options' close saved the music switched off
            // Find returns null if no MUSIC entry exists, and reading Value then throws.
            Assert.Equal(0f, State.Get<UserConfigManager>().Config.SoundVolumes.Find(v => v.Id == "MUSIC").Value);
            Assert.True(replayed, "the finish screen's Replay replays the run");
        }

        [Fact]
        public void J21_J27_J23_TheDisqualifiedScreensSettingsAndControlsOpenOverItSaveWhatChangedAndShowItAgain()
        {
            // Player/examples/race-disqualified-settings.txt: Settings (Sound off, Escape), Controls (a swipe, Back), Controls (a tap)
            bool wasOpen = false, restarted = false;
            int closedAt = -10;
            var shownAgain = new System.Collections.Generic.List<string>();
            RacePlay.BootAndPlay("race-disqualified-settings.txt", 740, frame =>
            {
                WatchCloses(frame, ref wasOpen, ref closedAt, shownAgain);
                // Racing after frame 710 can only follow the disqualified screen's Restart.
                restarted |= frame > 710 && State.Get<StateGameRaceRacing>().IsActive();
            }, Qualifier());
            AssertShownAgain(shownAgain, "\"You missed a gate.\"");
            State.Get<UserConfigManager>().MarkForReload();  // the options' close saved the sound switched off
            // The same holds for the AMBIENCE entry.
            Assert.Equal(0f, State.Get<UserConfigManager>().Config.SoundVolumes.Find(v => v.Id == "AMBIENCE").Value);
            Assert.True(restarted, "the disqualified screen's Restart sets the race up anew");
            RacePlay.Quit();  // Anna's profile is not kept for the next test's boot
        }

        [Fact]
        public void J21_TheParallelTracksFirstRoundShowsRoundFinishedAndTheSecondRoundEndsTheRace()
        {
            bool roundFinished = false;
            string roundScreen = null;
            RacePlay.BootAndPlay("race-parallel.txt", 1260, frame =>
            {
                // Only frame 860, inside the pause between the two rounds, is sampled.
                if (frame != 860) return;
                roundFinished = State.Get<StateGameRaceRoundFinished>().IsActive();
                roundScreen = EngineLoop.GuiText;
            });
            Assert.True(State.Get<ModeGameRace>().CurrentTrackTypeIsParallel);  // the edition's track kind PARALLEL
            Assert.True(roundFinished, "the first round ends in the round finished screen");
            Assert.Contains("Label (x:330, y:100, w:150, h:30) \"00:06.165\"", roundScreen);  // the first round's time
            Assert.Equal(2, State.Get<ModeGameRace>().RaceWorld.GetPlayerSkier().Session.rounds.Count);
            Assert.True(State.Get<StateGameRaceFinished>().IsActive());
            // Both rounds at 6.165 give 2 × 6.165 = 12.330.
            Assert.Contains("\"Guest:     00:12.330\"", EngineLoop.GuiText);  // both rounds' time
        }

        [Fact]
        public void J22_MiniModesFromTheUserConfigRaceToTheirFinishWithTheirOwnRules()
        {
            // as on a copy of the assets whose GameUserConfig holds the mini mode: the user config's game mode, set before
            // the main menu's Mini modes is clicked, is the race's
            Skiing.SkierBase Race(Magic.Game.Common.User.GameMode mode)
            {
                RacePlay.BootAndPlay("race-mini-modes.txt", 420, frame =>
                {
                    // Set at frame 14, before the input clicks Mini modes, so the race reads this
                    // mode.
                    if (frame == 14) ((XmlGameUserConfig)State.GetManager<UserConfigManager>().Config).GameMode = mode;
                });
                Assert.Equal(mode, State.Get<ModeGameRace>().CurrentGameMode);
                Assert.True(State.Get<StateGameRaceFinished>().IsActive());
                return (Skiing.SkierBase)State.Get<ModeGameRace>().RaceWorld.GetPlayerSkier();
            }

            Skiing.SkierBase rowdy = Race(Magic.Game.Common.User.GameMode.MINIMODE_ROWDY);
            Assert.IsType<RaceControls.RowdyMode>(rowdy.GetData());
            Assert.Equal(0, rowdy.GetData().CountFlagsPassed());                 // rowdy checks no gates
            Assert.Equal(6165, ((Skiing.SkierRun)rowdy).Session.TotalFinalTime());

            Skiing.SkierBase ice = Race(Magic.Game.Common.User.GameMode.MINIMODE_EXTREMEICE);
            Assert.IsType<RaceControls.IceMode>(ice.GetData());
            Assert.Equal(2, ice.GetData().CountFlagsPassed());
            Assert.Equal(6278, ((Skiing.SkierRun)ice).Session.TotalFinalTime());  // the ice's speed scale and weaker boost

            Skiing.SkierBase extreme = Race(Magic.Game.Common.User.GameMode.MINIMODE_EXTREME);
            Assert.IsType<RaceControls.GradualSpeedMode>(extreme.GetData());
            Assert.Equal(6169, ((Skiing.SkierRun)extreme).Session.TotalFinalTime());  // the skis' settings follow his speed factor

            Skiing.SkierBase arcade = Race(Magic.Game.Common.User.GameMode.MINIMODE_ARCADE);
            Assert.IsType<RaceControls.ArcadeMode>(arcade.GetData());
            Assert.Equal(6120, ((Skiing.SkierRun)arcade).Session.TotalFinalTime());  // the fast and agile skis that he collects
            RacePlay.Quit();  // the user config with the mini mode is not kept for the next test's boot
        }

        [Fact]
        public void J2_TheRaceStartMenusSettingsAndAvatarOpenTheirScreensAndReturnToTheStartMenu()
        {
            var seen = new System.Collections.Generic.List<string>();
            RacePlay.BootAndPlay("race-start-menu.txt", 70, frame =>
            {
                // Only four frames are sampled, one after each step of the input.
                if (frame != 30 && frame != 40 && frame != 50 && frame != 60) return;
                seen.Add(frame + (State.Get<StateGameOptions>().IsActive() ? " options" : State.Get<StateGameAvatar>().IsActive() ? " avatar"
                    : State.Get<StateGameRaceStartMenu>().IsActive() ? " start menu" : " other"));
            });
            // The order shows each screen returning to the start menu before the next opens.
            Assert.Equal(new[] { "30 options", "40 start menu", "50 avatar", "60 start menu" }, seen);
            Assert.True(State.Get<StateGameRaceRacing>().IsActive());  // Start still starts the run
        }

        [Fact]
        public void J7_AnAvatarScreenClosedAndMadeAnewHandsItsAssetsBackSoTheNextStartRemovesThemAndKeepsThoseStillHeld()
        {
            // Player/examples/assets-release.txt: the start menu's Avatar opened, closed, opened again (a new screen) and closed;
            // Start releases the unused assets; after the run the avatar opened a third time loads and draws its own again
            var releases = new System.Collections.Generic.List<int[]>();  // each ReleaseUnusedAssets: input frame, removed, kept
            int kept = 0, played = 0;
            bool avatarDrawnAgain = false;
            // "could not delete" lines add up until the next "removing" line, which records them
            // with its own count and resets them. So each entry holds the kept assets of that
            // release alone.
            Action<LogType, string> heard = (type, text) =>
            {
                if (text.StartsWith("ASSET_REFCOUNTING|could not delete asset ")) kept++;
                if (!text.StartsWith("ASSET_REFCOUNTING|removing ")) return;
                // played is the last frame handed to the callback, so a line logged while the next
                // frame runs belongs to played + 1. Split(' ')[1] is the count after "removing",
                // and int.Parse throws if it is not a number.
                releases.Add(new[] { played + 1, int.Parse(text.Split(' ')[1]), kept });
                kept = 0;
            };
            // LogWritten is static. The handler is taken off in the finally so later tests' logs
            // don't reach it.
            EngineLoop.LogWritten += heard;
            try
            {
                RacePlay.BootAndPlay("assets-release.txt", 452, frame =>
                {
                    played = frame;
                    // Releases before frame 15 are not logged, so the loading's release is the
                    // first one logged before frame 50.
                    if (frame == 15) App.Core.Global.SetLogCategoryEnabled(LogCat.ASSET_REFCOUNTING, true);  // off in the shipped settings
                    if (frame == 432) avatarDrawnAgain = State.Get<StateGameAvatar>().IsActive() && EngineLoop.GuiText.Contains("\"Dress\"");
                });
            }
            finally
            {
                EngineLoop.LogWritten -= heard;
                // Switched off again even if the play throws, so later boots in the collection
                // don't log the category.
                App.Core.Global.SetLogCategoryEnabled(LogCat.ASSET_REFCOUNTING, false);
            }
            // the race's loading (Training at 20), Start (its click at 50) and Start again (450)
            int[] loading = releases.First(r => r[0] < 50), start = releases.Single(r => r[0] > 50 && r[0] < 60), again = releases.Single(r => r[0] > 450);
            Assert.All(releases.Where(r => r[0] < 50), r => Assert.Equal(0, r[1]));  // the menus that the race returns to keep theirs
            // The avatar screens closed before Start hand back their assets, so this release
            // removes some.
            Assert.True(start[1] > 0, "Start removes the assets of the avatar screens closed: removing " + start[1]);
            Assert.True(start[2] >= loading[2], "the screens still open keep theirs: " + start[2] + " kept, " + loading[2] + " at the loading");
            Assert.True(avatarDrawnAgain, "the avatar opened again after the release draws");
            Assert.True(again[1] > 0, "its assets, loaded anew for it, are removed at the next Start: removing " + again[1]);
        }
    }
}
