/*
 * Exercises the game's tooling: the launcher pipe, command dispatch, the check runner, the version
 * history, the update manager, the build rule steps, the speed test and the profile upload.
 * LauncherPipeTests and the Player check run start Player.dll as a child process and read its
 * output, and with LauncherPeer also the command and answer transcript. Most other tests boot the
 * game in this process through EngineLoop. BootAndRunChecks and OnDebugMenu reset the engine,
 * capture the log and pump frames until a TestExecutionRuntime reports IsRunning or the menu
 * opens. The current directory, environment variables, Application paths and Global flags are
 * process-wide, so each test sets them before it boots and puts back what it changed. The update
 * manager tests use the server host and server fields of ServerBootTest, and Dispose deletes the
 * assets copy they boot from.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Achievements;
using App.Core;
using BuildPostProcessors;
using Launcher;
using UnityEngine;
using Networking;
using VehiclePhysics;
using Xunit;
using ServerCommand = Achievements.ServerCommand;

namespace Game.Tests
{
    /// <summary>J46: the launcher starts the Player on its pipe, answers its calls and sends it commands.</summary>
    public class LauncherPipeTests
    {
        /// <summary>
        /// Five commands are queued before the Player starts: one carries an escaped separator, one
        /// names no known command, and AppQuit ends the run; both the Player's output and the pipe
        /// transcript are checked.
        /// </summary>
        [Fact]
        public void LauncherPipeLogsInAndItsCommandsTakeEffectInThePlayer()
        {
            // The argument string given here is what the game's GetParameters call gets back, as
            // the first assertion on the output shows.
            var launcher = new LauncherPeer("-pluginmode 1 -game ski");
            // The commands are sent in this order, and the transcript assertion below depends on
            // it; SetVisible's value is logged as "0;shown", so the escape sequence yields a
            // semicolon inside one argument instead of splitting it.
            foreach (string command in new[] { "SetFullscreen;1", "SetVisible;0\\59shown", "SetMute;1", "Unknown;x", "AppQuit" }) launcher.Send(command);
            // Player.dll sits beside the test assembly, so its path is taken from the test's
            // output folder.
            string player = Path.Combine(AppContext.BaseDirectory, "Player.dll");
            // the Player starts in the project folder (it reads package.xml there); it quits on AppQuit, the frames
            // and the timeout only bound a run that goes wrong (a loaded machine starts it slowly)
            Directory.SetCurrentDirectory(ToolsTests.FindRoot());

            // The path is quoted so that a folder with spaces stays one argument to dotnet; Run
            // returns the Player's output once the process ends or the 180 seconds pass.
            string output = launcher.Run("dotnet", "\"" + player + "\" --frames 6000 --realtime", TimeSpan.FromSeconds(180));

            // The launcher answered the game's call with OK followed by the peer's argument
            // string.
            Assert.Contains("ResponseLine: OK;-pluginmode 1 -game ski", output);
            Assert.Contains("SetVisible: 0;shown", output);
            Assert.Contains("SetMute: 1", output);
            // An unknown command is reported as failed in the output and answered ERROR in the
            // transcript, and the commands after it still run.
            Assert.Contains("command 'Unknown' failed", output);
            Assert.Contains("[Player] the game quit (Application.Quit)", output);
            // the game's call may time out under load and be made again: the commands follow the last answer to it
            List<string> transcript = launcher.Transcript;
            // The game's call is the first transcript entry; calls carry a "<" mark, while
            // commands and answers carry ">".
            Assert.Equal("game: <GetParameters", transcript[0]);
            // Ten entries starting at the first SetFullscreen cover the five commands, each
            // directly followed by the game's answer: OK for all of them except ERROR for Unknown,
            // and AppQuit is answered before the game quits.
            Assert.Equal(new[] { "launcher: >SetFullscreen;1", "game: >OK", "launcher: >SetVisible;0\\59shown", "game: >OK", "launcher: >SetMute;1", "game: >OK",
                "launcher: >Unknown;x", "game: >ERROR", "launcher: >AppQuit", "game: >OK" }, transcript.GetRange(transcript.IndexOf("launcher: >SetFullscreen;1"), 10));
        }

        /// <summary>
        /// A first start on a copied assets folder and a temporary data folder, so the run's saved
        /// files never touch the project; the mute must come after the ski sound starts and the
        /// unmute after that.
        /// </summary>
        [Fact]
        public void LauncherMutesAndUnmutesTheSkiSoundDuringARunAndItsAppQuitQuits()
        {
            // a first start on a copy of the assets (the server stand-in answers the menu's country check); the Player's
            // input starts a training run; the launcher's commands (stubs/Launcher/examples/mute-race.txt) wait for the run's
            // ski sound, mute it, unmute it, then quit
            string root = ToolsTests.FindRoot(), temp = Path.Combine(Path.GetTempPath(), "launcher-" + Path.GetRandomFileName());
            // Every file under Assets is copied, however deeply nested, so the Player sees the
            // full shipped content.
            foreach (string file in Directory.GetFiles(Path.Combine(root, "Assets"), "*", SearchOption.AllDirectories))
            {
                // The path is made relative to the root rather than to Assets, so it keeps its
                // Assets prefix: root/Assets/Config/x becomes temp/Assets/Config/x.
                string copy = Path.Combine(temp, Path.GetRelativePath(root, file));
                Directory.CreateDirectory(Path.GetDirectoryName(copy));
                File.Copy(file, copy);
            }
            // File.Delete does not throw for a file that is absent, so the list can name saved
            // files the project may not hold.
            foreach (string saved in new[] { "userconfig", "Profiles.xml", "OfflineProfiles.xml", "c" }) File.Delete(Path.Combine(temp, "Assets", saved));  // c: the country
            var launcher = new LauncherPeer("-pluginmode 1 -game ski");
            // Lines starting with # are the file's own remarks; each other line is queued as one
            // command, in file order.
            foreach (string line in File.ReadAllLines(Path.Combine(root, "stubs/Launcher/examples/mute-race.txt")))
                if (!line.StartsWith("#")) launcher.Send(line);
            // The --input script is given as a relative path, so it resolves against the project
            // root.
            Directory.SetCurrentDirectory(root);
            string output;
            // With port 0 the host gets a free port, and host.Port reads it back for the server
            // address below.
            using (var host = new GameServer.GameServerHost(new GameServer.GhostServer(), 0))
            {
                // These variables are set before Run starts the Player, pointing it at the local
                // server, the copied assets and the temporary folder.
                Environment.SetEnvironmentVariable("GAME_SERVER", "127.0.0.1:" + host.Port);
                Environment.SetEnvironmentVariable("GAME_ASSETS", Path.Combine(temp, "Assets"));
                Environment.SetEnvironmentVariable("GAME_PERSISTENT", temp);
                // The finally block clears the variables and deletes the copy even when Run
                // throws, so later tests in this process see neither.
                try
                {
                    output = launcher.Run("dotnet", "\"" + Path.Combine(AppContext.BaseDirectory, "Player.dll") + "\" --frames 1500 --realtime --input Player/examples/launcher-race.txt", TimeSpan.FromSeconds(180));
                }
                finally
                {
                    foreach (string name in new[] { "GAME_SERVER", "GAME_ASSETS", "GAME_PERSISTENT" }) Environment.SetEnvironmentVariable(name, null);
                    Directory.Delete(temp, true);
                }
            }
            // An exception logged anywhere in the run fails the test, even when the launcher
            // commands succeeded.
            Assert.DoesNotContain("[Exception]", output);
            // Splitting on newlines gives line indexes, so the order of the run, the mute and the
            // unmute can be compared.
            string[] lines = output.Split('\n');
            // FindIndex returns -1 when no line matches, which the range check below rejects for
            // the run.
            int run = Array.FindIndex(lines, l => l.Contains("AudioSource Ski: plays"));
            int mute = Array.FindIndex(lines, l => l.Contains("SetMute: 1")), unmute = Array.FindIndex(lines, l => l.Contains("SetMute: 0"));
            Assert.True(run >= 0 && run < mute, "the run is under way when the launcher mutes");
            // The range mute..unmute excludes the unmute line. TrimEnd strips a trailing carriage
            // return, so "volume 0" must end the line; a fractional volume such as "0.8" would not
            // match here.
            Assert.Contains(lines[mute..unmute], l => l.TrimEnd().EndsWith("AudioSource Ski: plays at volume 0"));  // muted
            // "volume 0." matches a volume such as 0.8 but not a bare 0, so this line shows that
            // the sound is audible after the unmute.
            Assert.Contains(lines[unmute..], l => l.Contains("AudioSource Ski: plays at volume 0."));  // heard again
            Assert.Contains("[Player] the game quit (Application.Quit)", output);
            // Each SetMute command is answered OK directly after it, so neither is dropped or
            // delayed behind another command.
            Assert.Equal(new[] { "launcher: >SetMute;1", "game: >OK" }, launcher.Transcript.GetRange(launcher.Transcript.IndexOf("launcher: >SetMute;1"), 2));
            Assert.Equal(new[] { "launcher: >SetMute;0", "game: >OK" }, launcher.Transcript.GetRange(launcher.Transcript.IndexOf("launcher: >SetMute;0"), 2));
        }

    }

    /// <summary>J46 commands, J48 build post-processing and version history, J45 checks; the server stand-in answers
    /// the boot's country check.</summary>
    public class ToolsTests : ServerBootTest
    {
        /// <summary>
        /// Without pipe arguments the boot makes no watchdog stub, and a command dispatches only
        /// while its command object exists.
        /// </summary>
        [Fact]
        public void WithoutPipeArgumentsNoStubAndCommandsApplyOnlyWithTheirArgumentAndDebugMode()
        {
            Application.dataPath = Path.Combine(FindRoot(), "Assets");
            // Reset, the root scene and one frame give a booted root node without any launcher
            // arguments.
            EngineLoop.Reset();
            EngineLoop.StartScene(typeof(RootNode));
            EngineLoop.RunFrame();
            Assert.Null(State.Get<StateWatchdog>().WatchdogStub);
            List<string> results;
            // No command object exists yet, so Dispatch reports that nothing handled SetMute.
            Assert.False(ServerCommand.Dispatch("SetMute", new List<string> { "1" }, out results));

            // Creating these two objects is what lets the Dispatch calls below succeed, and the
            // finally block unregisters them.
            var commands = new ServerCommand[] { new SetMuteCommand(), new SetFullscreenCommand() };
            try
            {
                Assert.True(ServerCommand.Dispatch("SetMute", new List<string> { "1" }, out results));
                Assert.True(State.Get<SoundGroupManager>().IsMuted());
                // An empty argument list is accepted but leaves the mute as it was; "0" is what
                // unmutes.
                Assert.True(ServerCommand.Dispatch("SetMute", new List<string>(), out results));
                Assert.True(State.Get<SoundGroupManager>().IsMuted());
                Assert.True(ServerCommand.Dispatch("SetMute", new List<string> { "0" }, out results));
                Assert.False(State.Get<SoundGroupManager>().IsMuted());

                // SetFullscreen changes the logging flag only while debug mode is on: with debug
                // off logging stays enabled, and with debug on it is switched off.
                Global.SetLoggingEnabled(true);
                Global.SetDebugEnabled(false);
                ServerCommand.Dispatch("SetFullscreen", new List<string> { "0" }, out results);
                Assert.True(Global.IsLoggingEnabled());
                Global.SetDebugEnabled(true);
                ServerCommand.Dispatch("SetFullscreen", new List<string> { "0" }, out results);
                Assert.False(Global.IsLoggingEnabled());
            }
            finally
            {
                // Unregistering restores the state before the test, so later Dispatch calls return
                // false again; debug mode is turned off as well.
                foreach (ServerCommand command in commands) command.Unregister();
                Global.SetDebugEnabled(false);
            }
        }

        /// <summary>Boots the game as a new run of the standalone player would (its project folder, no check
        /// that timed out before) and runs frames until the checks are done; the delay and frame-rate checks wait
        /// for real time, so the frames go on (a few milliseconds apart) within a generous real-time bound.</summary>
        private static List<string> BootAndRunChecks(ActionSource source, CheckContext context, out TestExecutionRuntime run)
        {
            // Each boot sets the data path, the platform and the working directory itself, because
            // an earlier test may have pointed them elsewhere.
            Application.dataPath = Path.Combine(FindRoot(), "Assets");
            Application.platform = RuntimePlatform.LinuxPlayer;
            Directory.SetCurrentDirectory(FindRoot());
            // The timed-out check is remembered process-wide; clearing it stops a check that timed
            // out in an earlier test from affecting this run.
            NewRun.ForgetTimedOutCheck();
            var log = new List<string>();
            EngineLoop.Reset();
            // Every log text written from this boot on is collected into the list that the caller
            // asserts on.
            EngineLoop.LogWritten += (type, text) => log.Add(text);
            EngineLoop.StartScene(typeof(RootNode));
            EngineLoop.RunFrame();
            // The run is created only after the first frame, once the root node has booted.
            run = TestExecutionRuntime.AddConsoleCommand(source, context);
            var bound = System.Diagnostics.Stopwatch.StartNew();
            // Frames are pumped about 5 ms apart until run.IsRunning turns true or 120 seconds of
            // real time pass, so the delay and frame-rate checks see real time go by.
            while (!run.IsRunning && bound.Elapsed < TimeSpan.FromSeconds(120))
            {
                EngineLoop.RunFrame();
                System.Threading.Thread.Sleep(5);
            }
            // Logging is unsilenced and unfiltered after the run, so the next test's log is
            // complete.
            Global.IsLogSilenced = false;
            Global.LogFilter = null;
            return log;
        }

        [Fact]
        public void ProbeRunWaitsThenMeasuresTheFrameRateAndReportsToTheBuildServer()
        {
            TestExecutionRuntime run;
            // ExecutionProbe supplies the probe's checks, and the default context is used.
            List<string> log = BootAndRunChecks(new ExecutionProbe(), new CheckContext(), out run);

            Assert.True(run.IsRunning);
            Assert.False(run.Failed);
            // The settle check, with a delay of 0.5, is reported both as started and as finished.
            Assert.Contains("##teamcity[testStarted name='MagicApplication: settle (Delay = 0.5)']", log);
            Assert.Contains("##teamcity[testFinished name='MagicApplication: settle (Delay = 0.5)']", log);
            // Only the prefix is compared, because the measured frame-rate values differ from run
            // to run.
            Assert.Contains(log, l => l.StartsWith("##teamcity[buildStatisticValue key='GameFPS' value='"));
            Assert.Contains(log, l => l.StartsWith("##teamcity[buildStatisticValue key='GameFPSWorst' value='"));
            Assert.Contains("##teamcity[testFinished name='Check Unity Log']", log);
            Assert.Contains(log, l => l.Contains("Run check passed"));
        }

        /// <summary>Boots a new run of the standalone player with a fresh user config, opens the debug menu as the Player's
        /// --state does and, with checks, runs them through the game's check runner until the run is over.</summary>
        private static List<string> OnDebugMenu(out TestExecutionRuntime run, params TimedCheck[] checks)
        {
            // Each call gets a fresh temporary persistent folder and no userconfig, so no earlier
            // test's settings reach the menu.
            Application.dataPath = Path.Combine(FindRoot(), "Assets");
            Application.platform = RuntimePlatform.LinuxPlayer;
            Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "tools-" + Path.GetRandomFileName());
            File.Delete(Path.Combine(FindRoot(), "Assets", "userconfig"));
            Directory.SetCurrentDirectory(FindRoot());
            NewRun.ForgetTimedOutCheck();
            var log = new List<string>();
            EngineLoop.Reset();
            EngineLoop.LogWritten += (type, text) => log.Add(text);
            EngineLoop.StartScene(typeof(RootNode));
            EngineLoop.RunFrame();
            // With no checks there is no run, and the loop waits only for the menu to open.
            run = checks.Length == 0 ? null : TestExecutionRuntime.AddConsoleCommand(new Checks(checks), new CheckContext());
            bool opened = false;
            var bound = System.Diagnostics.Stopwatch.StartNew();
            // The loop ends once the menu has opened and, when checks were given, the run reports
            // IsRunning, or when 60 seconds pass.
            while ((!opened || (run != null && !run.IsRunning)) && bound.Elapsed < TimeSpan.FromSeconds(60))
            {
                // The short-circuit stops OpenStateAfterBoot from being called again once it has
                // returned true; until then it is retried each frame while the boot goes on.
                opened = opened || Player.Program.OpenStateAfterBoot("StateDebugMenuImpl");
                EngineLoop.RunFrame();
                // The loop sleeps only while checks run, because only timed checks need real time
                // to pass between frames.
                if (run != null) System.Threading.Thread.Sleep(5);
            }
            EngineLoop.RunFrame();
            Global.IsLogSilenced = false;
            Global.LogFilter = null;
            return log;
        }

        /// <summary>
        /// Supplies a fixed set of checks to the runner.
        /// </summary>
        private sealed class Checks : ActionSource
        {
            private readonly TimedCheck[] checks;
            public Checks(TimedCheck[] checks) { this.checks = checks; }
            /// <summary>
            /// Each call returns a new list, so any change the runner makes to it never alters the
            /// array.
            /// </summary>
            public override List<TimedCheck> Get(CheckContext context) { return new List<TimedCheck>(checks); }
        }

        [Fact]
        public void PlayerCheckRunClicksTypesSelectsAndPressesKeysOnTheDebugMenuAndReportsEachCheck()
        {
            // the Player in its own process, as it is started: a new run in the project folder with a fresh user config
            File.Delete(Path.Combine(FindRoot(), "Assets", "userconfig"));
            // Standard output can be redirected only with UseShellExecute off; the 150 frames
            // bound the run.
            var start = new System.Diagnostics.ProcessStartInfo("dotnet", "\"" + Path.Combine(AppContext.BaseDirectory, "Player.dll")
                + "\" --frames 150 --realtime --state StateDebugMenuImpl --checks Player/examples/checks.txt")
                { WorkingDirectory = FindRoot(), RedirectStandardOutput = true, UseShellExecute = false };
            // The environment is set only on this start info, so the child gets its own temporary
            // persistent folder and this process's environment is unchanged.
            start.Environment["GAME_PERSISTENT"] = Path.Combine(Path.GetTempPath(), "tools-" + Path.GetRandomFileName());
            string text;
            using (var player = System.Diagnostics.Process.Start(start))
            {
                // The output is read to its end before WaitForExit, so a full pipe buffer cannot
                // block the child while the test waits for it to exit.
                text = player.StandardOutput.ReadToEnd();
                player.WaitForExit();
            }

            // The five checks pass in file order: the two clicks, the typing, the selection and
            // the Escape key.
            foreach (string passed in new[] { "check 1 passed: StateDebugMenuImpl: click ButtonMenu1", "check 2 passed: StateConsole: click ButtonClose",
                "check 3 passed: StateDebugMenuImpl: type TextInputFilter", "check 4 passed: StateDebugMenuImpl: select RadioButtonErrors",
                "check 5 passed: StateDebugMenuImpl: key Escape" })
                Assert.Contains("##teamcity[message text='" + passed, text);
            // The typed filter text "race" is shown in the debug menu's text field.
            Assert.Contains("TextField (x:210, y:10, w:300, h:30) \"race\"", text);
            // Clicking ButtonMenu2 fails because the debug menu is no longer active, and the whole
            // run fails with it.
            Assert.Contains("##teamcity[testFailed name='StateDebugMenuImpl: click ButtonMenu2", text);
            Assert.Contains("state 'StateDebugMenuImpl' not active", text);
            Assert.Contains("Run check failed", text);
        }

        [Fact]
        public void GuiChecksFailAtOnceOnAMissingControlAndButtonTriggerWaitsForAShownButton()
        {
            TestExecutionRuntime run;
            // A check on a control that does not exist fails the run at once, without waiting for
            // a timeout.
            List<string> log = OnDebugMenu(out run, new TextInputAction(typeof(StateDebugMenuImpl), "TextInputMissing", "x", "type"));
            Assert.True(run.Failed);
            Assert.DoesNotContain(log, l => l.Contains("reached for TextInputAction"));

            OnDebugMenu(out run, new RadioButtonSelect(typeof(StateDebugMenuImpl), "RadioButtonMissing", "select"));
            Assert.True(run.Failed);

            // the function buttons' canvas is hidden until Functions is clicked: ButtonTrigger waits, ButtonClickAction clicks
            log = OnDebugMenu(out run, new ButtonTrigger(typeof(StateDebugMenuImpl), "ButtonFunction1", "hidden", 0.2f));
            Assert.True(run.Failed);
            // the debug menu is the game's own (StateGameDebugMenu, the leaf class of StateDebugMenuImpl)
            Assert.Contains(log, l => l.Contains("Button ButtonFunction1 not visible, state=StateGameDebugMenu"));

            // The preference is set first, so its removal shows that the hidden button's click
            // really ran.
            PlayerPrefs.SetString("Probe", "1");
            OnDebugMenu(out run, new ButtonClickAction(typeof(StateDebugMenuImpl), "ButtonFunction1", "delete prefs"));
            Assert.False(run.Failed);
            Assert.False(PlayerPrefs.HasKey("Probe"));

            // a key press without a key presses the screen; the radio button switches on and off with each selection
            OnDebugMenu(out run, new SimulatedKeyPress(typeof(StateDebugMenuImpl)), new RadioButtonSelect(typeof(StateDebugMenuImpl), "RadioButtonAll", "off"));
            Assert.False(run.Failed);
            // WasPressed is true on the first read and false on the second, so reading it clears
            // it.
            Assert.True(ConnectionState2.WasPressed());
            Assert.False(ConnectionState2.WasPressed());
            // After the run, the console's Close button is not enabled and the debug menu's
            // RadioButtonAll is.
            Assert.False(ControlStateChecker.IsControlEnabled(typeof(StateConsole), "ButtonClose"));
            Assert.True(ControlStateChecker.IsControlEnabled(typeof(StateDebugMenuImpl), "RadioButtonAll"));
        }

        [Fact]
        public void J47_TheDebugMenuDrawsAllItsFunctions()
        {
            TestExecutionRuntime run;
            // No checks are given, so the call only boots the game and opens the debug menu.
            OnDebugMenu(out run);
            // Two frames follow the click: one for the click to take effect and one for the
            // functions canvas to be drawn into GuiText.
            Assert.True(EngineLoop.Click("Functions"));
            EngineLoop.RunFrame();
            EngineLoop.RunFrame();
            // Each function is looked for with its quotes, so a label that only contains another
            // label's text does not match.
            foreach (string function in new[] { "Delete Player Prefs", "Add 60k Coins", "Print Inventory", "Reset Inventory",
                "Clear Config", "Print Ach Progress", "Remove Ach Progress" })
                Assert.Contains("\"" + function + "\"", EngineLoop.GuiText);
        }

        [Fact]
        public void MemoryCheckReportsTheHeapAsABuildStatistic()
        {
            TestExecutionRuntime run;
            // A single memory check runs on the game's application type.
            List<string> log = BootAndRunChecks(new OneCheck { Check = new MemoryUsageCheck(typeof(MagicApplication), "Game", "memory") }, new CheckContext(), out run);
            Assert.False(run.Failed);
            string stat = log.Find(l => l.StartsWith("##teamcity[buildStatisticValue key='GameMEM' value='"));
            // The statistic line has the form ...key='GameMEM' value='123'], so splitting on
            // single quotes gives the key at index 1 and the value at index 3.
            Assert.True(int.Parse(stat.Split('\'')[3]) > 0);  // the used heap in KB
        }

        [Fact]
        public void ServerAvailabilityCheckPassesWhenEachPackageServerAnswersAndFailsWhenOneIsDown()
        {
            // A loopback listener on port 0 gets a free port, which is read back from
            // LocalEndpoint below.
            var listener = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            listener.Start();
            var paths = new List<string>();
            // A background thread answers each request with a short 200 reply and records the
            // path, the second word of a request line such as "GET /server HTTP/1.1"; as a
            // background thread it cannot keep the process alive.
            var answering = new System.Threading.Thread(() =>
            {
                try
                {
                    while (true)
                        using (var client = listener.AcceptTcpClient())
                        using (var stream = client.GetStream())
                        {
                            var reader = new StreamReader(stream);
                            // The lock guards the list while the thread adds to it.
                            lock (paths) paths.Add(reader.ReadLine().Split(' ')[1]);
                            // The remaining header lines are read up to the blank line that ends
                            // them, and only then does the reply go out.
                            while (reader.ReadLine() != "") { }
                            // Content-Length and Connection: close tell the client that the reply
                            // ends after the two bytes "ok".
                            byte[] ok = System.Text.Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Length: 2\r\nConnection: close\r\n\r\nok");
                            stream.Write(ok, 0, ok.Length);
                        }
                }
                catch (System.Net.Sockets.SocketException) { }
            }) { IsBackground = true };
            answering.Start();
            // The previous value is kept so the finally block can restore it for later tests.
            string previous = Environment.GetEnvironmentVariable("GAME_SERVER");
            int port = ((System.Net.IPEndPoint)listener.LocalEndpoint).Port;
            Environment.SetEnvironmentVariable("GAME_SERVER", "127.0.0.1:" + port);
            try
            {
                TestExecutionRuntime run;
                BootAndRunChecks(new OneCheck { Check = new ServerAvailabilityCheck() }, new CheckContext(), out run);
                Assert.False(run.Failed);
                // Three requests, two to /server and one to /iab/, in this order, all at the
                // overridden address.
                Assert.Equal(new[] { "/server", "/server", "/iab/" }, paths);  // the LIVE servers of the package, at the override address

                // With the listener stopped, connections to the port fail, so the same check now
                // fails the run.
                listener.Stop();
                List<string> log = BootAndRunChecks(new OneCheck { Check = new ServerAvailabilityCheck() }, new CheckContext(), out run);
                Assert.True(run.Failed);
                Assert.Contains(log, l => l.StartsWith("##teamcity[testFailed name=") && l.Contains("check server availability"));
            }
            finally
            {
                // Stopping again covers the case where an assertion threw before the first Stop;
                // the variable is restored either way.
                listener.Stop();
                Environment.SetEnvironmentVariable("GAME_SERVER", previous);
            }
        }

        [Fact]
        public void DebugMenuOpensTheConsoleRunsItsFunctionsAndTheBackKeyStepsBackUntilItCloses()
        {
            TestExecutionRuntime run;
            OnDebugMenu(out run);
            // The menu is kept to check its canvases and activity after the console closes.
            var menu = State.Get<StateDebugMenuImpl>();
            Assert.True(EngineLoop.Click("Console"));
            EngineLoop.RunFrame();
            EngineLoop.RunFrame();
            Assert.True(State.Get<StateConsoleBase>().IsEntered);
            Assert.Contains("\"Close\"", EngineLoop.GuiText);

            // The key goes down and up with a frame after each, like a real press; the console
            // leaves and the menu stays active.
            EngineLoop.KeyDown(KeyCode.Escape);
            EngineLoop.RunFrame();
            EngineLoop.KeyUp(KeyCode.Escape);
            EngineLoop.RunFrame();
            Assert.False(State.Get<StateConsoleBase>().IsEntered);
            Assert.True(menu.IsActive());

            // The Functions click needs two frames before the Delete Player Prefs button can be
            // clicked.
            Assert.True(EngineLoop.Click("Functions"));
            EngineLoop.RunFrame();
            EngineLoop.RunFrame();
            PlayerPrefs.SetString("Probe", "1");
            Assert.True(EngineLoop.Click("Delete Player Prefs"));
            EngineLoop.RunFrame();
            EngineLoop.RunFrame();
            Assert.False(PlayerPrefs.HasKey("Probe"));

            // After this step the menu canvas is visible again and the functions canvas hidden
            // while the menu stays active; after the second step the menu is no longer active.
            ConnectionState2.b(KeyCode.Escape);
            EngineLoop.RunFrame();
            Assert.True(menu.CanvasMenu.Visible);
            Assert.False(menu.CanvasFunctions.Visible);
            Assert.True(menu.IsActive());
            ConnectionState2.b(KeyCode.Escape);
            EngineLoop.RunFrame();
            Assert.False(menu.IsActive());
        }

        /// <summary>
        /// No code opens this state, so a check that targets it can only wait out its timeout.
        /// </summary>
        private sealed class StateNobodyOpens : State { }

        /// <summary>The checks' memory of a check that timed out (process-wide) is empty in a new run.</summary>
        private sealed class NewRun : ActionTrigger
        {
            /// <summary>
            /// The constructor is private and never called: the class only exists so its static
            /// method can clear TimedOutCheck.
            /// </summary>
            private NewRun() : base(null, null) { }
            public static void ForgetTimedOutCheck() { TimedOutCheck = null; }
        }

        /// <summary>
        /// Wraps one check in a list for the runner, with a new list on each Get.
        /// </summary>
        private sealed class OneCheck : ActionSource
        {
            public TimedCheck Check;
            public override List<TimedCheck> Get(CheckContext context) { return new List<TimedCheck> { Check }; }
        }

        /// <summary>
        /// A context whose target text, "user cancelled", starts the error that the cancel test
        /// logs.
        /// </summary>
        private sealed class CancelledBy : CheckContext
        {
            public override string DescribeTarget() { return "user cancelled"; }
        }

        [Fact]
        public void CheckRunsOnlyOnAnActiveStateAndTimesOutFailingTheRunUnlessSkipped()
        {
            int actions = 0;
            TestExecutionRuntime run;
            // StateWatchdog is active after the boot, so the action runs exactly once and the run
            // passes.
            List<string> log = BootAndRunChecks(new OneCheck { Check = new ActionTrigger(typeof(StateWatchdog), () => actions++, "act") }, new CheckContext(), out run);
            Assert.Equal(1, actions);
            Assert.False(run.Failed);

            // The target state never opens, so after the 0.1 second timeout the action has still
            // not run, the count stays 1 and the run fails with nr=1.
            log = BootAndRunChecks(new OneCheck { Check = new ActionTrigger(typeof(StateNobodyOpens), () => actions++, "never", 0.1f) }, new CheckContext(), out run);
            Assert.Equal(1, actions);
            Assert.True(run.Failed);
            Assert.Contains(log, l => l.StartsWith("##teamcity[testFailed name='StateNobodyOpens: never' message='Action failed. nr=1"));
            Assert.Contains(log, l => l.Contains("Run check failed"));

            // With SkipOnTimeout the same timeout is skipped and the run does not fail.
            var skipped = new ActionTrigger(typeof(StateNobodyOpens), () => actions++, "skipped", 0.1f) { SkipOnTimeout = true };
            BootAndRunChecks(new OneCheck { Check = skipped }, new CheckContext(), out run);
            Assert.False(run.Failed);
        }

        [Fact]
        public void AnErrorNamingTheContextsTargetCancelsTheRunWithoutFailing()
        {
            TestExecutionRuntime run;
            // The logged error contains the context's target text, "user cancelled", which is what
            // makes the runner treat it as a cancel.
            var check = new ActionTrigger(typeof(StateWatchdog), () => Global.LogError("user cancelled the run", null), "cancel");
            // The error flag is process-wide, so it is cleared before the run and again
            // afterwards, keeping it from carrying into other tests.
            Global.HasLoggedError = false;
            List<string> log = BootAndRunChecks(new OneCheck { Check = check }, new CancelledBy(), out run);
            Assert.False(run.Failed);
            Assert.Contains("##teamcity[message text='Detected cancel message. Cancel RunCheck without error.' status='FAILURE']", log);
            Global.HasLoggedError = false;
        }

        /// <summary>
        /// The project root is the parent folder of the assets path that RacePlay holds.
        /// </summary>
        internal static string FindRoot()
        {
            return Path.GetDirectoryName(RacePlay.Assets);
        }

        [Fact]
        public void BuildStepWritesTheVersionHistoryThatTheNextBuildReadsBack()
        {
            // A Guid in the folder name keeps parallel or repeated runs from sharing one folder.
            string dir = Path.Combine(Path.GetTempPath(), "versionhistory-" + Guid.NewGuid().ToString("N"));
            var history = new VersionHistory();
            // AddVersion returns the new version's id; the XML assertions below show the first one
            // is 1 and the second is 2.
            int first = history.AddVersion(false, false, null);
            history.AddBundleToVersion(first, "main", "http://127.0.0.1/live/main", "http://127.0.0.1/test/main", "aa", 10);
            int second = history.AddVersion(false, false, null);
            history.AddBundleToVersion(second, "track1", "http://127.0.0.1/live/track1", "", "bb", 20);
            // The MD5 of track1 in version 2 is changed from "bb" to "cc", and the saved XML holds
            // the new value.
            history.UpdateBundleMd5(second, "track1", "cc");
            // The document path names versions.xml, while the test reads versions_plaintext.xml,
            // which SaveDocument writes into the same folder.
            history.SetDocumentPath(Path.Combine(dir, "versions.xml"));
            history.SaveDocument();

            var written = new System.Xml.XmlDocument();
            written.LoadXml(File.ReadAllText(Path.Combine(dir, "versions_plaintext.xml")));
            Assert.Equal("cc", written.SelectSingleNode("//Version[@Id='2']/Bundles/Bundle[@Id='track1']/@MD5").Value);
            Assert.NotNull(written.SelectSingleNode("//Version[@Id='1']/Bundles/Bundle[@Id='main']"));

            var read = new VersionHistory(File.ReadAllBytes(Path.Combine(dir, "versions_plaintext.xml")));  // as written: its bytes say their encoding
            int foundIn;
            // Version 2 holds only track1, so looking up main at version 2 goes back to version 1,
            // where main was added.
            Assert.Equal("main", read.FindBundleAtOrBefore("main", 2, out foundIn).Id);
            Assert.Equal(1, foundIn);
            // Up to version 2 the bundle ids are main from version 1 and track1 from version 2.
            Assert.Equal(new[] { "main", "track1" }, read.GetBundleIdsUpTo(2));
            Directory.Delete(dir, true);
        }

        [Fact]
        public void FirstVersionIsMandatoryAndAnUpdateIsOptionalOnlyUntilAMandatoryMainChange()
        {
            // Version 1 is added with both flags false; version 2 has its first flag set; version
            // 3 has both flags set.
            var history = new VersionHistory();
            history.AddVersion(false, false, null);
            history.AddVersion(true, false, null);
            // Version 1 counts as the last mandatory version even though its flags are false, and
            // version 2 is the last main bundle change.
            Assert.Equal(1, history.GetLastMandatoryVersionId());
            Assert.Equal(2, history.GetLastMainBundleChangeId());
            Assert.True(history.IsUpdateOptional(1));
            // A range that includes version 1 has bundles, while version 2 on its own has none.
            Assert.False(history.HasBundlesInRange(2, 2));
            Assert.True(history.HasBundlesInRange(1, 2));

            history.AddVersion(true, true, null);
            // Once version 3 exists, an update from version 2 is no longer optional and version 3
            // is the required one; an update from 3 is still optional.
            Assert.False(history.IsUpdateOptional(2));
            Assert.True(history.IsUpdateOptional(3));
            Assert.Equal(3, history.GetRequiredVersion(2).Id);
        }

        /// <summary>
        /// Folder of the assets copy made by a first-start boot; it stays null in tests that never
        /// make one, so Dispose skips the cleanup.
        /// </summary>
        private string copy;

        public override void Dispose()
        {
            // The setting is turned off before the base cleanup, because the settings are read
            // once per process.
            Global.Settings().GsEnableUpdateManager = false;  // the shipped settings and assets again for the next test
            base.Dispose();
            // Deleting the copy and pointing the data path back at the shipped assets is needed
            // only after a first-start boot.
            if (copy == null) return;
            Directory.Delete(copy, true);
            Application.dataPath = RacePlay.Assets;
        }

        /// <summary>Boots a new run of a built player (GsEnableUpdateManager on) until the main menu shows, on a copy of
        /// the assets without run files (a first start) or on the data folder of the run before; the log of the run.</summary>
        private List<string> BootWithTheUpdateManager(bool firstStart = true)
        {
            string assets = Path.Combine(FindRoot(), "Assets");
            // A new folder is made only on a first start; a later boot reuses the field and the
            // data path from the first boot, so firstStart false must follow a first start in the
            // same test.
            if (firstStart) copy = Path.Combine(Path.GetTempPath(), "updatemanager-" + Path.GetRandomFileName());
            // Only these four folders are copied, so the run files are missing and the boot is a
            // first start.
            foreach (string folder in firstStart ? new[] { "Config", "Resources", "Scenes", "Strings" } : new string[0])
                foreach (string file in Directory.GetFiles(Path.Combine(assets, folder), "*", SearchOption.AllDirectories))
                {
                    string target = Path.Combine(copy, Path.GetRelativePath(assets, file));
                    Directory.CreateDirectory(Path.GetDirectoryName(target));
                    File.Copy(file, target);
                }
            Global.Settings().GsEnableUpdateManager = true;  // the project's settings, read once in a process
            if (firstStart) Application.dataPath = copy;
            // The persistent folder sits inside the data folder, so the run's files stay in the
            // copy and a later boot of the same copy finds them.
            Application.persistentDataPath = Path.Combine(Application.dataPath, "persistent");
            var log = new List<string>();
            EngineLoop.Reset();
            // Each line is prefixed with its log type, as in "Log STREAMING|..." or "Error ...",
            // which the assertions match.
            EngineLoop.LogWritten += (type, text) => log.Add(type + " " + text);
            EngineLoop.StartScene(typeof(RootNode));
            // Up to 20 frames are run while waiting for the main menu to be late-enabled; RunUntil
            // then waits for the country and calendar states to finish.
            for (int i = 0; i < 20 && !State.Get<StateGameMenuMain>().IsLateEnabled; i++) EngineLoop.RunFrame();
            RunUntil(() => !State.Get<StateGetCountry>().IsActive() && !State.Get<StateGetCompetitionCalendar>().IsActive());
            return log;
        }

        /// <summary>Opens the login screen from the main menu (Login, Login), types the player and presses Next.</summary>
        private static StateMenuLogin LogIn(string nick, string password)
        {
            // The edition is set before the menus open.
            State.Get<GameArgumentsBase>().SetEdition("WorldCup");
            ClickWhenShown("Login");
            ClickWhenShown("Login");
            // Each field is clicked at x 400 (y 170 for the nick, y 240 for the password) to focus
            // it; then its text is typed, with a frame after each step.
            foreach (var field in new[] { Tuple.Create(170, nick), Tuple.Create(240, password) })
            {
                EngineLoop.MouseDown(400, field.Item1); EngineLoop.MouseUp(400, field.Item1); EngineLoop.RunFrame();
                EngineLoop.Type(field.Item2); EngineLoop.RunFrame();
            }
            // The form's Login button sends the details.
            ClickWhenShown("Login");
            return State.Get<StateMenuLogin>();
        }

        private static void ClickWhenShown(string text)
        {
            // The text is matched with its quotes, and only once GuiText shows a button, so a
            // label with the same words does not count.
            RunUntil(() => EngineLoop.GuiText.Contains("Button") && EngineLoop.GuiText.Contains("\"" + text + "\""));
            Assert.True(EngineLoop.Click(text));
            // Two frames after the click let it take effect and let the next state draw.
            EngineLoop.RunFrame(); EngineLoop.RunFrame();
        }

        [Fact]
        public void UpdateManagerDownloadsTheBuiltHistoryFetchesTheNewerBundleAndItsVersionCheckLetsTheLoginOn()
        {
            // The player is added to the server that ServerBootTest hosts, with an encoded
            // password, before the boot.
            server.AddPlayer("Anna", Global.EncodeValue("a1"));
            // Marking Menu as a newer version makes the boot download it from the version 2
            // folder, _v2/Menu.unity3d.
            host.Updates.NewVersions.Add("Menu");  // a later build made a newer revision of the Menu bundle
            List<string> log = BootWithTheUpdateManager();
            Assert.Contains(log, l => l.StartsWith("Log STREAMING|assetbundle Menu downloaded in ") && l.Contains(" from http://127.0.0.1:" + host.Port + "/versions/ski/StandaloneLinux/SkiGame/_v2/Menu.unity3d"));
            Assert.True(State.Get<StateGameMenuMain>().IsLateEnabled);
            // Errors that mention Ads_Tracks are the only ones tolerated during the boot.
            Assert.DoesNotContain(log, l => l.StartsWith("Error") && !l.Contains("Ads_Tracks"));

            StateMenuLogin login = LogIn("Anna", "a1");
            RunUntil(() => !login.IsActive());
            // The version check at login succeeded, which lets the login finish and load Anna's
            // profile.
            Assert.Contains(log, l => l.StartsWith("Log STREAMING|UpdateManager.SetOnlineMode() - SUCCESS"));
            Assert.Equal("Anna", State.Get<ProfileManager>().CurrentProfile.Player.Nickname);
        }

        [Fact]
        public void TheNewerIgaBundleIsFetchedWithTheFilesOfItsIndexAndTheIgaAdsStartFromIt()
        {
            // The edition's bundle is the newer one, so the boot downloads it from the version 2
            // folder.
            host.Updates.NewVersions.Add("Iga_WorldCup");  // a later build made a newer revision of the edition's IGA bundle (Iga/WorldCup/...)
            List<string> log = BootWithTheUpdateManager();
            Assert.Contains(log, l => l.StartsWith("Log STREAMING|assetbundle Iga_WorldCup downloaded in ") && l.Contains("/_v2/Iga_WorldCup.unity3d"));
            // Initialization of the ads is awaited before the texture is read from the downloaded
            // bundle.
            RunUntil(() => State.Get<AdManagerIga>().IsInitialized);
            Assert.Equal("Menu", State.Get<AdManagerIga>().GetTexture(3)?.name);  // the race's ad: the bundle's own image
            Assert.DoesNotContain(log, l => l.Contains("no IGA bundle defined"));
        }

        [Fact]
        public void WithTheServerDownTheVersionCheckShowsItsBoxWhoseRetryGoesOnOnceTheServerHasStarted()
        {
            server.AddPlayer("Anna", Global.EncodeValue("a1"));
            // A second boot with firstStart false reuses this copy and its persistent folder.
            BootWithTheUpdateManager();  // the first start keeps the country
            int port = host.Port;
            // The port is kept so that the restarted server can listen at the address the client
            // already uses.
            host.Dispose();  // the server is down from the next start on: the boot cannot download the history
            List<string> log = BootWithTheUpdateManager(false);
            StateMenuLogin login = LogIn("Anna", "a1");
            RunUntil(() => EngineLoop.GuiText.Contains("\"Retry\""));
            Assert.Contains("The version information could not be loaded", EngineLoop.GuiText);
            Assert.Equal(2, System.Text.RegularExpressions.Regex.Matches(EngineLoop.GuiText, "\"(Ok|Cancel|Retry)\"").Count);  // the box alone: no bare copy beneath it
            // Failures are counted before Retry; waiting for a larger count shows that Retry
            // really started a new download.
            int failed = log.FindAll(l => l.Contains("VersionHistory download failed")).Count;
            ClickWhenShown("Retry");  // still down: the download fails again and the box stays
            RunUntil(() => log.FindAll(l => l.Contains("VersionHistory download failed")).Count > failed && EngineLoop.GuiText.Contains("\"Retry\""));
            Assert.True(login.IsActive());

            // The new host replaces the base class's field on the same port, so the second Retry
            // reaches it.
            host = new GameServer.GameServerHost(server, port);  // started
            ClickWhenShown("Retry");
            RunUntil(() => !login.IsActive());
            Assert.Equal("Anna", State.Get<ProfileManager>().CurrentProfile.Player.Nickname);
        }

        [Fact]
        public void BundlesThatTheUpdateManagerFetchedComeFromTheCacheAtTheNextStartWithNoServer()
        {
            BootWithTheUpdateManager();  // the first start keeps the country
            // Layout file inside the copy's precached bundles, which the boot reads from the
            // copied assets folder.
            string layout = Path.Combine(copy, "Resources", "__PRECACHED_BUNDLES__", "Gui", "StateMenuMain.xml");
            string shipped = File.ReadAllText(layout);
            // The main menu's Login moves from x 210 to x 110 and widens from 120 to 220.
            File.WriteAllText(layout, shipped.Replace("\"ButtonLogin\" x=\"210\" y=\"5\" width=\"120\"", "\"ButtonLogin\" x=\"110\" y=\"5\" width=\"220\""));
            // Marking Gui and Menu as newer makes the second boot download them, so the Gui bundle
            // carries the widened Login.
            host.Updates.NewVersions.Add("Gui");  // a later build widened the main menu's Login, then made a newer Menu
            host.Updates.NewVersions.Add("Menu");
            List<string> log = BootWithTheUpdateManager(false);
            Assert.Contains(log, l => l.StartsWith("Log STREAMING|assetbundle Gui downloaded in ") && l.Contains("/_v2/Gui.unity3d"));
            // Restoring the shipped layout means a wide Login at the next start can only come from
            // the downloaded cache.
            File.WriteAllText(layout, shipped);  // the client's own bundles are the shipped ones
            host.Dispose();  // no server at the next start

            log = BootWithTheUpdateManager(false);
            Assert.DoesNotContain(log, l => l.StartsWith("Error STATE"));
            // The Login drawn at x 530 with width 220 comes from the cached download, although the
            // server is down and the local layout is the shipped one.
            Assert.Contains("Button (x:530, y:5, w:220, h:40) \"Login\"", EngineLoop.GuiText);
            // The click at x 560 lies inside the wide button, which spans 530 to 750; if the
            // shipped layout were drawn with the same shift, its Login would start at 630 and the
            // click would miss it.
            EngineLoop.MouseDown(560, 25); EngineLoop.MouseUp(560, 25);  // covered by the wider Login only
            // The login menu with its Register button opening shows that the click hit Login.
            RunUntil(() => EngineLoop.GuiText.Contains("\"Register\""));
        }

        [Fact]
        public void ObfuscarRuleStepWarnsForTheWebPlayerAndTreatsOnlyTheGameAssembly()
        {
            // For the web player the step returns its incompatibility message, it labels itself by
            // its Do method, and it processes only Assembly-CSharp; the base post-processor
            // reports OK.
            var rules = new GameObject("build").AddComponent<AutomaticObfuscarRules>();
            Assert.Equal(AutomaticObfuscarRules.OBFUSCAR_STEP_NOT_COMPATIBLE_WITH_WEBPLAYER, rules.DescribeCompatibility(true));
            Assert.Equal("BuildPostProcessors.AutomaticObfuscarRules.Do()", rules.GetStepLabel());
            Assert.Equal(new[] { "Assembly-CSharp" }, rules.AssemblyList);
            Assert.Equal(AutomaticObfuscarRules.EAssemblyTreatMode.Process_only_the_listed, rules.HowToTreatAssembliesInTheList);
            Assert.Equal("OK", new GameObject("base").AddComponent<BuildPostProcessor>().DescribeCompatibility(false));
        }

        [Fact]
        public void ObfuscatorSkipsAreGroupedByTypeOnAwake()
        {
            var holder = new GameObject("rules");
            var rules = holder.AddComponent<ObfuscatorExplicitSkips>();
            // Before Awake the grouped dictionaries are empty, even though the component exists.
            Assert.Empty(rules.DicFields);

            // Each entry is split at its last dot: "Game.Player.score" gives the key "Game.Player"
            // and the member "score"; "noDot", "Game.Track." with an empty member and "" produce
            // nothing.
            rules.Fields = new List<string> { "Game.Player.score", "Game.Player.name", "noDot", "Game.Track.", "" };
            rules.Properties = new List<string> { "Ui.Menu.Title" };
            rules.Methods = new List<string>();
            // Awake is called directly so the lists set above are grouped.
            rules.Awake();

            Assert.Equal(new[] { "score", "name" }, rules.DicFields["Game.Player"]);
            Assert.Single(rules.DicFields);
            Assert.Equal(new[] { "Title" }, rules.DicProperties["Ui.Menu"]);
            // An empty method list leaves the method dictionary empty.
            Assert.Empty(rules.DicMethods);
        }
    
        [Fact]
        public void ObfuscatorRuleMatchesByRegexThenWildcardThenNameAndNamesItsScope()
        {
            // With only Wild set, the pattern is the wildcard text, whatever name is passed.
            var rule = new ObfuscatorSkipFieldsAttribute { Wild = "m*" };
            Assert.Equal("m*", rule.GetPattern("score"));
            // Once RegEx is set it takes precedence over Wild and is anchored with ^ at the start.
            rule.RegEx = "Player\\..*";
            Assert.Equal("^Player\\..*", rule.GetPattern("score"));
            // With neither RegEx nor Wild set, the pattern is the name itself.
            Assert.Equal("score", new ObfuscatorSkipNamespaceAttribute().GetPattern("score"));

            Assert.Equal("ObfuscatorSkipFields", rule.ToString());
            // The default scope is all, which is named "public"; none is named "private" and any
            // is "*".
            Assert.Equal(AccessLevel.all, rule.Scope);
            Assert.Equal("public", ObfuscatorAttribute.ScopeName(rule.Scope));
            Assert.Equal("private", ObfuscatorAttribute.ScopeName(AccessLevel.none));
            Assert.Equal("*", ObfuscatorAttribute.ScopeName(AccessLevel.any));
            // The + that separates nested type names becomes a /.
            Assert.Equal("Outer/Inner", ObfuscatorAttribute.NormalizeNestedName("Outer+Inner"));
        }
    }

    /// <summary>J48: the speed test times the engine's and the physics code's vector and matrix operations.</summary>
    public class SpeedTestTests
    {
        [Fact]
        public void SpeedTestLogsATimeForEachOperationEachFrame()
        {
            EngineLoop.Reset();
            var log = new List<string>();
            // The handler is kept in a variable so it can be removed after the frame, keeping
            // later tests' logs out of this list.
            Action<LogType, string> onLog = (type, text) => log.Add(text);
            EngineLoop.LogWritten += onLog;
            new GameObject("SpeedTest").AddComponent<SpeedTest>();
            EngineLoop.RunFrame();
            EngineLoop.LogWritten -= onLog;

            // Only lines ending in a tab, digits and " ms" count as timings, so other log lines
            // are left out.
            var timed = log.FindAll(line => System.Text.RegularExpressions.Regex.IsMatch(line, @"\t\d+ ms$"));
            // One frame writes 29 timings, one per timed operation.
            Assert.Equal(29, timed.Count);
            Assert.Contains(timed, line => line.Contains("DMatrix3 (mullV2):\t"));
            Assert.Contains(timed, line => line.Contains("Vector3ToDVector3_2:\t"));
        }
    }

    /// <summary>J48: the developers' profile upload starts on its first activation and draws its status.</summary>
    [Collection("EngineLoop")]
    public class DevProfileUploadTests
    {
        [Fact]
        public void ProfileUploadMovesUnderTheRootAndStartsTowardsTheApplicationsExchangeServer()
        {
            Application.dataPath = Path.Combine(ToolsTests.FindRoot(), "Assets");
            // The working directory is set as well, for files that the boot reads relative to it.
            Directory.SetCurrentDirectory(ToolsTests.FindRoot());  // package.xml's folder
            Application.platform = RuntimePlatform.LinuxPlayer;
            var output = new StringWriter();
            // the boot runs its start-up states and the application's loading before the state opens: more frames than it takes
            Player.Program.Run("RootNode", 40, new Player.InputScript(), output, null, false, "DevProfileUpload");
            // The upload state hangs directly under the root control node.
            Assert.Same(ControlNode.GetRoot(), State.Get<DevProfileUpload>().Parent);
            // the application is the game's own (MobileGame), which names its profile exchange server: the upload starts
            // (its address is pointed at the local override like every server address) and the state draws its status
            Assert.Contains("Label (x:0, y:0, w:300, h:50) \"Uploading Profile...\"", output.ToString());
        }
    }
}
