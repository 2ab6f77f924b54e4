/*
 * Integration tests that boot the game's engine loop against an in-process game server and drive
 * both bare protocol commands and the on-screen menus. ServerBootTest's constructor starts the
 * host, points the GAME_SERVER environment variable at its port, sets the Application paths and
 * runs RootNode's first frame. Dispose stops the host and deletes the profile files the boot
 * saved. Probes are states run under the root node that record every notification and completed
 * command. Send batches commands on a protocol and pumps frames through RunUntil until all are
 * answered, and tests then check the probe's lists, the server's Received query log and stored
 * players, and the drawn GUI text.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using AdGeometry;
using Achievements2;
using App.Core;
using GameServer;
using Http;
using Magic.Game.Common.User;
using Networking;
using UnityEngine;
using Xunit;
using PrivateTournament = Achievements2.GetPrivateTournamentsCommand.PrivateTournament;

namespace Game.Tests
{
    /// <summary>A state of the test that sends commands and keeps what it hears back (the network states' part).</summary>
    public abstract class ProbeBase : State
    {
        /// <summary>
        /// Every command whose completion reached this probe, in completion order. Send reads only
        /// the entries added after its own batch was enqueued.
        /// </summary>
        public readonly List<ClientCommand> Completed = new List<ClientCommand>();
        /// <summary>
        /// Every message passed to OnNotify, of any type. Tests filter it by type, such as
        /// ErrorEvent, ConnectionOpenedEvent or ConnectionErrorEvent, often skipping entries
        /// recorded before the step under test.
        /// </summary>
        public readonly List<object> Events = new List<object>();
        /// <summary>
        /// Commands batched once the connection opens. While it is empty, OnShow connects nothing,
        /// OnNotify sends nothing and OnCommandCompleted never closes the probe.
        /// </summary>
        public readonly List<ClientCommand> ToSendOnShow = new List<ClientCommand>();
        /// <summary>
        /// Read only by OnShow's Connect call; a null Nick opens the connection without logging in.
        /// </summary>
        public string Url, Nick, Password;
        /// <summary>
        /// Set by OnShow and used by OnNotify to enqueue the batch, so the opened event must follow
        /// OnShow's connect.
        /// </summary>
        public GhostServerProtocol Protocol;

        public override void OnNotify(object message, ref bool consumed)
        {
            // The message is recorded before anything else, so every event shows up in Events
            // whatever it triggers; consumed is left as it came in.
            Events.Add(message);
            // as StateNetworkTransfer: the batch goes once the login has opened the connection
            if (message is ConnectionOpenedEvent && ToSendOnShow.Count > 0)
            {
                var batch = new BatchRequest();
                // Owner is set to this probe so that each command's completion comes back to
                // OnCommandCompleted here and is counted.
                foreach (ClientCommand c in ToSendOnShow) { c.Owner = this; batch.Add(c); }
                Protocol.Enqueue(batch);
            }
        }

        public override void OnCommandCompleted(object command)
        {
            // The cast assumes only ClientCommand instances are completed here; any other object
            // would throw InvalidCastException.
            Completed.Add((ClientCommand)command);
            // The equality test closes the probe exactly when the queued batch is fully answered,
            // e.g. the third completion of three queued commands. Completions beyond that count do
            // not close it again.
            if (ToSendOnShow.Count > 0 && Completed.Count == ToSendOnShow.Count) Close();
        }

        // a queued sync step: sends its commands when run, and ends when they are answered
        public override void OnShow()
        {
            // With nothing queued, showing the state opens no connection.
            if (ToSendOnShow.Count == 0) return;
            // The batch is not sent here: it waits in OnNotify for the ConnectionOpenedEvent that
            // this connect produces.
            Protocol = NetworkTests.Connect(this, Url, Nick, Password);
        }
    }

    /// <summary>
    /// An empty concrete subclass, so the probe base can be fetched and run as a state of its own
    /// type.
    /// </summary>
    public class NetworkProbe : ProbeBase { }

    /// <summary>
    /// A second empty subclass, giving a separate state type from NetworkProbe.
    /// </summary>
    public class UploadProbe : ProbeBase { }

    /// <summary>The network tests run frames for seconds: alone, so that no other test's boot shares the engine loop.</summary>
    [CollectionDefinition("network", DisableParallelization = true)]
    public class NetworkCollection { }

    /// <summary>Boots the game from RootNode with the game-server stand-in started in-process on a free port.</summary>
    public abstract class ServerBootTest : IDisposable
    {
        /// <summary>
        /// The server's data (players, the Received query log, inventories, calendar tracks) lives
        /// in this object and survives a host restart, because a new host can be built over the
        /// same instance.
        /// </summary>
        protected readonly GhostServer server = new GhostServer();
        /// <summary>
        /// Not readonly: a test disposes the host and builds a new one over the same server and
        /// port to simulate an outage.
        /// </summary>
        protected GameServerHost host;

        protected ServerBootTest()
        {
            // Port 0 leaves the choice to the host; host.Port reads back the port actually used,
            // which the environment variable and host.Url() rely on.
            host = new GameServerHost(server, 0);
            // the game's override address (Assets/Config/ServerOverride.xml) is tried first: point it at this server
            Environment.SetEnvironmentVariable("GAME_SERVER", "127.0.0.1:" + host.Port);
            // dataPath is set before the working directory, since the next line derives the
            // project folder from it.
            Application.dataPath = RacePlay.Assets;
            Directory.SetCurrentDirectory(Path.GetDirectoryName(Application.dataPath)); // the boot's start-up state reads package.xml from the project folder
            Application.platform = RuntimePlatform.LinuxPlayer;
            // The loop is reset before the root scene starts, so states from an earlier boot in
            // the same process do not leak into this one.
            EngineLoop.Reset();
            EngineLoop.StartScene(typeof(RootNode));
            // One frame runs the boot's first step, so every test starts with RootNode already
            // entered.
            EngineLoop.RunFrame();
        }

        public virtual void Dispose()
        {
            // The host is stopped before the variable is cleared, so no later boot in the process
            // finds the stale address.
            host.Dispose();
            Environment.SetEnvironmentVariable("GAME_SERVER", null);
            // a standalone player saves the profiles beside its data: the next boot (another test's copy) starts without them
            foreach (string saved in new[] { "Profiles.xml", "OfflineProfiles.xml", "b", "c" }) // "b": the in-app inventory, "c": the country
                File.Delete(Path.Combine(Application.dataPath, saved));
        }

        /// <summary>
        /// Polls the condition before each frame, so an already-true condition runs no frame at
        /// all. Otherwise it runs one engine frame and sleeps 2 ms per pass, giving the
        /// connection's background work time to land, and fails the test once the elapsed time
        /// reaches the limit (10 seconds by default).
        /// </summary>
        protected static void RunUntil(Func<bool> done, double seconds = 10)
        {
            var clock = Stopwatch.StartNew();
            while (!done())
            {
                // The assertion throws, ending the test with "timed out" rather than looping
                // forever on a condition that never turns true.
                Assert.True(clock.Elapsed.TotalSeconds < seconds, "timed out");
                EngineLoop.RunFrame();
                Thread.Sleep(2);
            }
        }

        /// <summary>
        /// Sends all given commands as one batch on the protocol and blocks, running frames, until
        /// each has completed on the probe. It returns the completions in the order they arrived.
        /// </summary>
        protected static List<ClientCommand> Send(ProbeBase probe, GhostServerProtocol protocol, params ClientCommand[] commands)
        {
            // Counting earlier completions limits the wait and the result to this batch. For
            // example, with 2 already completed and 3 sent, it waits for 5 and returns entries 2
            // to 4.
            int before = probe.Completed.Count;
            var batch = new BatchRequest();
            foreach (ClientCommand c in commands) { c.Owner = probe; batch.Add(c); }
            protocol.Enqueue(batch);
            // Uses >= so that completions arriving in the same frame cannot overshoot the target
            // and leave the wait hanging.
            RunUntil(() => probe.Completed.Count >= before + commands.Length);
            return probe.Completed.Skip(before).ToList();
        }
    }

    /// <summary>J10–J13 against the game-server stand-in (stubs/GameServer), started in-process on a free port.</summary>
    [Collection("network")]
    public class NetworkTests : ServerBootTest
    {
        /// <summary>
        /// Fetches the state instance for the type and runs it as a child of the root node, so it
        /// receives notifications and command completions.
        /// </summary>
        private static T Probe<T>() where T : ProbeBase
        {
            T probe = State.Get<T>();
            ControlNode.GetRoot().RunChildState(probe);
            return probe;
        }

        /// <summary>A protocol as the network states open it: without login (nick null) or logging in.</summary>
        internal static GhostServerProtocol Connect(State owner, string url, string nick, string password, string version = "ski.5.SkiGame")
        {
            // Each call builds a new protocol over a new HttpConnection owned by the given state.
            // Tests therefore open several independent connections on one probe, for example one
            // refused and one accepted login.
            var protocol = new GhostServerProtocol(new HttpConnection(owner), url, 0, false);
            // The nick goes into SessionToken and the password into AuthKey; after a successful
            // login, J11 expects SessionToken to read back as the nick.
            protocol.SessionToken = nick;
            protocol.AuthKey = password;
            protocol.Nickname = "SkiGame";
            protocol.Platform = "en";
            // The version string travels as Device, which lets the version test compare "ski.5"
            // against "ski.6".
            protocol.Device = version;
            protocol.Locale = string.Empty;
            // Opens with login when a nick is given and without a session when it is null.
            protocol.Open(nick != null);
            return protocol;
        }

        /// <summary>
        /// Registers on a fresh sessionless connection and fails the test if the server returns an
        /// error, deriving the email from the nick.
        /// </summary>
        private void Register(NetworkProbe probe, string nick, string password)
        {
            var register = new RegisterCommand(probe, new RegistrationData { Nickname = nick, Password = password, Email = nick + "@example.org" });
            Send(probe, Connect(probe, host.Url(), null, null), register);
            Assert.False(register.HasError());
        }

        /// <summary>
        /// Returns as soon as the login either connects or produces an ErrorEvent. The protocol is
        /// returned in both cases, so callers check IsConnected or the events themselves.
        /// </summary>
        private GhostServerProtocol Login(NetworkProbe probe, string nick, string password)
        {
            int before = probe.Events.Count;
            GhostServerProtocol protocol = Connect(probe, host.Url(), nick, password);
            // Skipping the events recorded before this call ignores errors from earlier logins on
            // the same probe.
            RunUntil(() => protocol.IsConnected() || probe.Events.Skip(before).OfType<ErrorEvent>().Any());
            return protocol;
        }

        /// <summary>A request refused on its own thread while the connection reads it: the error lands, then done.</summary>
        private class RefusedWhileRead : ConnectionRequest
        {
            /// <summary>
            /// Counts GetErrorMessage calls. The first call returns null and at the same moment
            /// makes IsDone true, while every later call returns the refusal text. A reader that
            /// checks for an error before checking IsDone therefore sees a finished request with no
            /// error, and finds the error only on its next look.
            /// </summary>
            private int errorReads;
            public byte[] GetResponseBody() { return null; }
            public string GetErrorMessage() { return errorReads++ == 0 ? null : "Connection refused"; }
            public int GetErrorCode() { return -1; }
            public bool IsDone() { return errorReads > 0; }
            public void Start(string uri, byte[] data) { }
            public void Start(string uri) { }
        }

        /// <summary>
        /// Puts the fake request into HttpConnection's private "request" field by reflection, so
        /// the test depends on that field's name and type.
        /// </summary>
        [Fact]
        public void J10_ARequestRefusedWhileTheConnectionReadsItIsNotTakenAsAnAnswerSoUpdateRetriesIt()
        {
            var connection = new HttpConnection(null);
            typeof(HttpConnection).GetField("request", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
                .SetValue(connection, new RefusedWhileRead());
            // Receive must not hand back a finished request whose error only appeared after the
            // done check.
            Assert.Null(connection.Receive());
            Assert.False(connection.IsIdle());  // the failed request stays, for Update to retry or give up on
        }

        [Fact]
        public void SearchStateSendsThroughTheNetworkTransferAndRefusesAShortPatternOrAnOfflineProfile()
        {
            Directory.SetCurrentDirectory(Path.GetDirectoryName(Application.dataPath)); // package.xml is read from the project folder
            Register(Probe<NetworkProbe>(), "Ben", "b1");
            // Bounded to 20 frames and not asserted: if the menu never shows, the steps below fail
            // instead.
            for (int i = 0; i < 20 && !State.Get<StateGameMenuMain>().IsLateEnabled; i++) EngineLoop.RunFrame();  // until the main menu shows
            var search = State.Get<StateSearchPlayers>();
            // Two characters are refused before any request is made; the three-character pattern
            // later is accepted.
            search.Pattern = "be";
            Assert.True(Player.Program.OpenStateAfterBoot("StateSearchPlayers"));
            EngineLoop.RunFrame();
            Assert.True(State.Get<StateError>().IsActive()); // too short: refused without a request
            State.Get<StateError>().Close();
            search.Close();

            search.Pattern = "ben";
            // The second attempt adds the same instance straight under the root node instead of
            // opening it by name.
            ControlNode.GetRoot().AddChild(search);
            EngineLoop.RunFrame();
            Assert.True(State.Get<StateError>().IsActive()); // the default profile is not online: nothing is sent
            // No findplayers query may have reached the server while the profile is offline.
            Assert.DoesNotContain(server.Received, r => r.StartsWith("command=findplayers"));
            State.Get<StateError>().Close();
            search.Close();

            State.Get<GameArgumentsBase>().SetEdition("WorldCup"); // the application (MobileGame) sets it at its start
            // With an edition set and a logged-in profile, the same search is sent and returns the
            // selected player.
            State.Get<ProfileManager>().LoginProfile("Ben", "b1");
            search.Pattern = "ben"; // cleared when the search closed
            ControlNode.GetRoot().AddChild(search);
            RunUntil(() => !search.IsActive());
            Assert.Equal("Ben", search.SelectedPlayer.name);
            Assert.Contains("command=findplayers&pattern=ben", server.Received);
        }

        [Fact]
        public void J26_DeletingAProfileAsksThenLogsTheNextProfileIn()
        {
            Directory.SetCurrentDirectory(Path.GetDirectoryName(Application.dataPath));
            // A random temporary folder per test keeps profiles saved by other tests out of this
            // one.
            Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "profiles-" + Path.GetRandomFileName());
            Register(Probe<NetworkProbe>(), "Anna", "a1");
            for (int i = 0; i < 20 && !State.Get<StateGameMenuMain>().IsLateEnabled; i++) EngineLoop.RunFrame();  // until the main menu shows
            State.Get<GameArgumentsBase>().SetEdition("WorldCup");
            ProfileManager profiles = State.Get<ProfileManager>();
            profiles.LoginProfile("Anna", "a1");
            // Two profiles are logged in, the second last. The test expects the later profile
            // removed, the earlier one current again, and an authorize request on the server.
            profiles.LoginProfile("Ben", "b1");
            Assert.True(Player.Program.OpenStateAfterBoot("StateMenuProfileDelete"));
            var delete = State.Get<StateMenuProfileDelete>();
            var dbg = new List<string>(); EngineLoop.LogWritten += (t, x) => dbg.Add(t + " " + x);
            // Waits until the confirmation dialog draws its Cancel button, then confirms with Ok.
            RunUntil(() => EngineLoop.GuiText.Contains("Cancel"));
            Assert.True(EngineLoop.Click("Ok"));
            RunUntil(() => !delete.IsActive());
            Assert.False(delete.Cancelled);
            Assert.Equal("Anna", profiles.CurrentProfile.Player.Nickname);
            Assert.DoesNotContain(profiles.Config.ProfilList, p => p.Player.Nickname == "Ben");
            Assert.Contains(server.Received, r => r.StartsWith("command=authorize"));
        }

        [Fact]
        public void J26_LoginScreenRefusesAWrongPasswordThenLogsInWithTheRightOne()
        {
            Directory.SetCurrentDirectory(Path.GetDirectoryName(Application.dataPath));
            Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "profiles-" + Path.GetRandomFileName());
            Register(Probe<NetworkProbe>(), "Anna", Global.EncodeValue("a1")); // the screen sends the password encoded
            for (int i = 0; i < 20 && !State.Get<StateGameMenuMain>().IsLateEnabled; i++) EngineLoop.RunFrame();  // until the main menu shows
            State.Get<GameArgumentsBase>().SetEdition("WorldCup");
            Assert.True(Player.Program.OpenStateAfterBoot("StateMenuLogin"));
            var login = State.Get<StateMenuLogin>();
            EngineLoop.RunFrame();
            // Each pair is a field's y position at x 400, nick at 170 and password at 240. The
            // click focuses the field, then the text is typed into it, with a frame after each
            // step.
            foreach (var field in new[] { Tuple.Create(170, "Anna"), Tuple.Create(240, "wrong") })
            {
                EngineLoop.MouseDown(400, field.Item1); EngineLoop.MouseUp(400, field.Item1); EngineLoop.RunFrame();
                EngineLoop.Type(field.Item2); EngineLoop.RunFrame();
            }
            // "wrong" has five characters, so the field draws five asterisks.
            Assert.Contains("PasswordField (x:250, y:220, w:300, h:40) \"*****\"", EngineLoop.GuiText);  // the password draws masked
            // Clicks the screen's login button; the same point is used again after the password is
            // corrected.
            EngineLoop.MouseDown(520, 340); EngineLoop.MouseUp(520, 340);
            // Waits until the authorize request has been sent and the network transfer has
            // recorded its error.
            RunUntil(() => server.Received.Any(r => r.Contains("command=authorize")) && State.Get<StateNetworkTransfer>().HadError);
            // A refused login leaves the default profile current.
            Assert.True(State.Get<ProfileManager>().CurrentProfile.IsDefaultProfile);
            EngineLoop.RunFrame();
            Assert.Contains("wrong password", EngineLoop.GuiText);
            Assert.True(EngineLoop.Click("Ok"));
            EngineLoop.RunFrame();
            Assert.True(login.IsActive());

            // the same screen again: the password mended, the login goes on the transfer that it opens
            EngineLoop.MouseDown(400, 240); EngineLoop.MouseUp(400, 240); EngineLoop.RunFrame();
            // Five backspaces erase the five characters of the refused password.
            for (int i = 0; i < 5; i++) { EngineLoop.KeyDown(KeyCode.Backspace); EngineLoop.RunFrame(); }
            EngineLoop.Type("a1"); EngineLoop.RunFrame();
            EngineLoop.MouseDown(520, 340); EngineLoop.MouseUp(520, 340);
            RunUntil(() => !login.IsActive());
            Assert.Equal("Anna", State.Get<ProfileManager>().CurrentProfile.Player.Nickname);
            Assert.False(State.Get<ProfileManager>().CurrentProfile.IsDefaultProfile);
        }

        [Fact]
        public void J26_MainMenuLoginOpensTheSignupAndLoginThenTheUserMenuAsksBeforeDeletingTheProfile()
        {
            Directory.SetCurrentDirectory(Path.GetDirectoryName(Application.dataPath));
            Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "profiles-" + Path.GetRandomFileName());
            Register(Probe<NetworkProbe>(), "Anna", Global.EncodeValue("a1")); // the screen sends the password encoded
            for (int i = 0; i < 20 && !State.Get<StateGameMenuMain>().IsLateEnabled; i++) EngineLoop.RunFrame();  // until the main menu shows
            State.Get<GameArgumentsBase>().SetEdition("WorldCup");
            var menu = State.Get<StateGameMenuMain>();
            // Waits until the quoted label is drawn, clicks it and runs two frames so the
            // resulting state change is shown.
            Action<string> click = text =>
            {
                RunUntil(() => EngineLoop.GuiText.Contains("\"" + text + "\""));
                Assert.True(EngineLoop.Click(text));
                EngineLoop.RunFrame(); EngineLoop.RunFrame();
            };
            click("Login"); // the main menu bar's Login: the signup
            Assert.True(State.Get<StateMenuSignup>().IsActive());
            click("Login"); // the signup's Login: the login screen
            var login = State.Get<StateMenuLogin>();
            Assert.True(login.IsActive());
            foreach (var field in new[] { Tuple.Create(170, "Anna"), Tuple.Create(240, "a1") })
            {
                EngineLoop.MouseDown(400, field.Item1); EngineLoop.MouseUp(400, field.Item1); EngineLoop.RunFrame();
                EngineLoop.Type(field.Item2); EngineLoop.RunFrame();
            }
            click("Login");
            RunUntil(() => !login.IsActive());
            Assert.Equal("Anna", State.Get<ProfileManager>().CurrentProfile.Player.Nickname);
            // Waits for the logged-in canvas and the nick to be drawn, then checks that the
            // logged-out canvas is hidden.
            RunUntil(() => menu.CanvasLoggedIn.Visible && EngineLoop.GuiText.Contains("\"Anna\""));
            Assert.False(menu.CanvasLoggedOut.Visible);
            // logged in, the main menu syncs the achievements (getachievements), which the server stand-in answers
            RunUntil(() => !State.Get<StateNetworkTransfer>().IsActive());

            click("User"); // the user menu opens: Logout asks before it deletes the profile; Cancel keeps it
            // The Logout button is drawn at this position once the user menu has opened.
            RunUntil(() => EngineLoop.GuiText.Contains("(x:710, y:100, w:85, h:40) \"Logout\""));  // rolled up under the bar
            click("Logout");
            var delete = State.Get<StateMenuProfileDelete>();
            RunUntil(() => EngineLoop.GuiText.Contains("Log out Anna and delete the profile from this device?"));
            click("Cancel");
            RunUntil(() => !delete.IsActive());
            // Cancel must leave the profile logged in and the logged-in canvas visible.
            Assert.True(delete.Cancelled);
            Assert.Equal("Anna", State.Get<ProfileManager>().CurrentProfile.Player.Nickname);
            Assert.True(menu.CanvasLoggedIn.Visible);
        }

        [Fact]
        public void J26_RegisterScreenRegistersThenLogsTheNewPlayerIn()
        {
            Directory.SetCurrentDirectory(Path.GetDirectoryName(Application.dataPath));
            Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "profiles-" + Path.GetRandomFileName());
            for (int i = 0; i < 20 && !State.Get<StateGameMenuMain>().IsLateEnabled; i++) EngineLoop.RunFrame();  // until the main menu shows
            State.Get<GameArgumentsBase>().SetEdition("WorldCup");
            // Set on the state before it is opened by name.
            State.Get<StateMenuRegisterMobile>().Register = true;
            Assert.True(Player.Program.OpenStateAfterBoot("StateMenuRegisterMobile"));
            var register = State.Get<StateMenuRegisterMobile>();
            EngineLoop.RunFrame();
            // on a desktop player the string table names the desktop layout (Gui/StateMenuRegisterDesktop.xml) for the form
            foreach (var field in new[] { Tuple.Create(280, 77, "Cleo"), Tuple.Create(650, 77, "cleo@example.org"), Tuple.Create(280, 122, "c1"), Tuple.Create(650, 122, "c1") })
            {
                EngineLoop.MouseDown(field.Item1, field.Item2); EngineLoop.MouseUp(field.Item1, field.Item2); EngineLoop.RunFrame();
                EngineLoop.Type(field.Item3); EngineLoop.RunFrame();
            }
            // Clicks the form's submit button.
            EngineLoop.MouseDown(520, 520); EngineLoop.MouseUp(520, 520);
            RunUntil(() => !register.IsActive());
            // The server stores the password in its encoded form, as the form sends it.
            Assert.Equal(Global.EncodeValue("c1"), server.FindPlayer("Cleo").Password);
            // The registration is followed by an authorize request carrying the new nick, and the
            // new player becomes the current profile.
            Assert.Contains(server.Received, r => r.StartsWith("command=authorize") && r.Contains("nickname=Cleo"));
            Assert.Equal("Cleo", State.Get<ProfileManager>().CurrentProfile.Player.Nickname);
            Assert.False(State.Get<ProfileManager>().CurrentProfile.IsDefaultProfile);
        }

        [Fact]
        public void J31_VirtualPurchasesAreSentAndPaidFromTheServersInventoryWhichTheClientSetsAndGets()
        {
            Directory.SetCurrentDirectory(Path.GetDirectoryName(Application.dataPath));
            // Waits at most 10 frames for loading, without asserting that it finished.
            for (int i = 0; i < 10 && !State.Get<StateLoading>().IsLoaded(); i++) EngineLoop.RunFrame();
            State.Get<GameArgumentsBase>().SetEdition("WorldCup");
            IabManager iab = State.Get<IabFacebookManagerImpl>();
            ControlNode.GetRoot().AddChild(iab);
            iab.RequeueRedeems();
            var gift = new ItemCounts();
            gift.Set("credits", 100);
            iab.Inventory.MergeItems(gift);                                 // transfer from "admin"
            // Of the 100 merged credits, 30 buy one ski_2, so after sending, the server should
            // hold 100 - 30 = 70 credits and 1 ski_2.
            Assert.True(iab.Inventory.GrantItem("credits", 30, "ski_2", 1)); // bought with 30 credits
            var send = State.Get<StateSendVirtualPurchases>();
            ControlNode.GetRoot().AddChild(send);
            RunUntil(() => !send.IsActive());
            // Once the send state has closed, no transfer remains queued on the client.
            Assert.Empty(iab.Inventory.GetTransfers());
            string installation = Global.LoadOrCreateInstallationId();
            Assert.Equal(new[] { 70, 1 }, new[] { server.InventoryCount(installation, "credits"), server.InventoryCount(installation, "ski_2") });

            NetworkProbe probe = Probe<NetworkProbe>();
            GhostServerProtocol guest = Connect(probe, host.Url(), null, null);
            // Asks for 500 credits when only 70 remain, so the server refuses it with
            // ERROR_INVALIDCREDIT.
            var tooDear = new InAppInventory.TransferRecord { sourceId = "credits", sourceCount = 500, destId = "ski_3", destCount = 1 };
            string counts = iab.Inventory.GetItemCounts().Serialize("inv1");
            var upload = new GameServerCalls.SetInventoryRequest(probe, "WorldCup", counts, false);
            var refused = new GameServerCalls.VirtualPurchaseRequest(probe, "WorldCup", tooDear);
            var download = new GameServerCalls.GetInventoryRequest(probe, "WorldCup");
            // All three go in one batch: the refused purchase in the middle does not stop the
            // upload or the download.
            Send(probe, guest, upload, refused, download);
            Assert.False(upload.HasError());
            Assert.Equal(ClientCommand.ErrorCodes.ERROR_INVALIDCREDIT, refused.GetErrorCode());
            // The download returns exactly the counts that were uploaded, and the currency is
            // empty because the server granted nothing to merge.
            Assert.Equal(counts, download.Items);
            Assert.Equal(string.Empty, download.Currency);                 // nothing granted on the server to merge
        }

        [Fact]
        public void J31_CompetitionCalendarComesWithTheServersTimeAndTheEditionsTracks()
        {
            // Arguments are edition, track, weather, race class, qualifier flag, start and end.
            // This track began an hour ago and ends tomorrow, so it reads back enabled; the next
            // one starts in two days and reads back disabled.
            server.AddCalendarTrack("WorldCup", 3, 1, 0, false, DateTime.Now.AddHours(-1), DateTime.Now.AddDays(1));
            server.AddCalendarTrack("WorldCup", 5, 2, 0, true, DateTime.Now.AddDays(2), DateTime.Now.AddDays(3));
            NetworkProbe probe = Probe<NetworkProbe>();
            var calendar = new GetCompetitionCalendar(probe, "WorldCup");
            Send(probe, Connect(probe, host.Url(), null, null), calendar);
            // The calendar date must lie within 60 seconds of the local clock.
            Assert.True(Math.Abs((calendar.calendarDate - DateTime.Now).TotalSeconds) < 60);
            Assert.Contains("TrackId=\"3\" WeatherId=\"1\" RaceClass=\"0\" IsQualifier=\"false\" IsEnabled=\"true\"", calendar.details);
            Assert.Contains("TrackId=\"5\" WeatherId=\"2\" RaceClass=\"0\" IsQualifier=\"true\" IsEnabled=\"false\"", calendar.details);
        }

        [Fact]
        public void J31_RankInfoOfQualifiersOfBothEditionsReadsBackWithTheCalendarsIds()
        {
            // Both editions have a qualifier on track 3, and the second edition's qualifier is
            // given id 2.
            server.AddCalendarTrack("WorldCup", 3, 1, 0, true, DateTime.Now.AddHours(-1), DateTime.Now.AddDays(1));
            server.AddCalendarTrack("WorldCupMobile", 3, 1, 0, true, DateTime.Now.AddHours(-1), DateTime.Now.AddDays(1));
            NetworkProbe probe = Probe<NetworkProbe>();
            Register(probe, "Anna", "a1");
            GhostServerProtocol anna = Login(probe, "Anna", "a1");
            // The race on track 3 reports a time of 6165, which the test expects back as the Level
            // of rank id 2.
            Send(probe, anna, new NewGameCommand(probe, 3, 1), new GameResultRequest(probe, new GameResultRequest.GameResultData { Time = 6165 }));
            var calendar = new GetCompetitionCalendar(probe, "WorldCupMobile");
            var ranks = new GetRankInfoCommand(probe);
            Send(probe, anna, calendar, ranks);
            Assert.Contains("<Track Id=\"2\"", calendar.details);      // the second edition's qualifier has its own id
            Assert.Equal(new[] { 1, 2 }, ranks.RankInfos.Keys.OrderBy(k => k));
            // Rank entries exist for ids 1 and 2, and id 2 carries the reported time.
            Assert.Equal(6165, ranks.RankInfos[2].Level);
        }

        [Fact]
        public void J30_APlayerAddedToTheGroupReadsBackAsAMember()
        {
            NetworkProbe probe = Probe<NetworkProbe>();
            Register(probe, "Anna", "a1");
            Register(probe, "Ben", "b1");
            GhostServerProtocol anna = Login(probe, "Anna", "a1");
            // Adds the second player at once to group 0 on the logged-in connection.
            Send(probe, anna, new SetGroupPlayerRequest(probe, SetGroupPlayerRequest.GroupAction.Immediate, 0, "Ben"));
            var group = new GetGroupCommand(probe, GetGroupCommand.GroupType.WEB);
            Send(probe, anna, group);
            // Single throws unless exactly one member has that tag.
            Assert.Equal(GetGroupMembershipsCommand.GroupRole.Level1, group.Members.Single(m => m.Tag == "Ben").Role);
        }

        [Fact]
        public void J31_TransfersOfOneMillisecondAreEachTakenAndOneSentAgainAtTheNextStartIsTakenOnce()
        {
            NetworkProbe probe = Probe<NetworkProbe>();
            GhostServerProtocol guest = Connect(probe, host.Url(), null, null);
            // the admin's gift and the purchase recorded in one millisecond (one timestamp), as a fast client records them
            var gift = new InAppInventory.TransferRecord { sourceId = "admin", sourceCount = 0, destId = "credits", destCount = 100, timestamp = 1765400000000 };
            var bought = new InAppInventory.TransferRecord { sourceId = "credits", sourceCount = 30, destId = "ski_2", destCount = 1, timestamp = 1765400000000 };
            var again = new GameServerCalls.VirtualPurchaseRequest(probe, "WorldCup", bought);
            Send(probe, guest, new GameServerCalls.VirtualPurchaseRequest(probe, "WorldCup", gift), new GameServerCalls.VirtualPurchaseRequest(probe, "WorldCup", bought));
            // Re-sending the same purchase in a later batch succeeds without error, but is counted
            // once: the server still holds 100 - 30 = 70 credits and 1 ski_2.
            Send(probe, guest, again);
            Assert.False(again.HasError());
            string installation = Global.LoadOrCreateInstallationId();
            Assert.Equal(new[] { 70, 1 }, new[] { server.InventoryCount(installation, "credits"), server.InventoryCount(installation, "ski_2") });
        }

        /// <summary>Boots to the main menu (the boot's country check and calendar answered) and logs in through the
        /// main menu's Login, the signup's Login and the login screen, as Player/examples/network-account.txt does.</summary>
        private StateMenuLogin BootAndLogInFromTheMainMenu(string nick, string password, Action beforeSending = null)
        {
            Directory.SetCurrentDirectory(Path.GetDirectoryName(Application.dataPath));
            Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "profiles-" + Path.GetRandomFileName());
            // Adds the player directly on the server rather than through a registration command.
            server.AddPlayer(nick, Global.EncodeValue(password)); // the screen sends the password encoded
            for (int i = 0; i < 20 && !State.Get<StateGameMenuMain>().IsLateEnabled; i++) EngineLoop.RunFrame();  // until the main menu shows
            // Waits for the boot's country and calendar requests to finish, so later request
            // counts and drops affect only the login.
            RunUntil(() => !State.Get<StateGetCountry>().IsActive() && !State.Get<StateGetCompetitionCalendar>().IsActive());
            State.Get<GameArgumentsBase>().SetEdition("WorldCup");
            // The first Login is the main menu's, which opens the signup; the second is the
            // signup's, which opens the login screen.
            ClickWhenShown("Login");
            ClickWhenShown("Login");
            var login = State.Get<StateMenuLogin>();
            foreach (var field in new[] { Tuple.Create(170, nick), Tuple.Create(240, password) })
            {
                EngineLoop.MouseDown(400, field.Item1); EngineLoop.MouseUp(400, field.Item1); EngineLoop.RunFrame();
                EngineLoop.Type(field.Item2); EngineLoop.RunFrame();
            }
            // Runs after the fields are typed and before the final click, so whatever the caller
            // changes on the server applies only to the login's requests.
            if (beforeSending != null) beforeSending();
            ClickWhenShown("Login");
            return login;
        }

        private static void ClickWhenShown(string text)
        {
            // Also requires some button to be drawn, so the click is not attempted before the
            // screen's layout appears.
            RunUntil(() => EngineLoop.GuiText.Contains("Button") && EngineLoop.GuiText.Contains("\"" + text + "\""));
            Assert.True(EngineLoop.Click(text));
            EngineLoop.RunFrame(); EngineLoop.RunFrame();
        }

        [Fact]
        public void J10_TheMenuLoginShowsTheConnectionErrorAndItsRetrySendsTheLoginAgainOnceTheServerAnswers()
        {
            // the server stops answering once the boot is done: each request of the login is dropped until the client gives up
            StateMenuLogin login = BootAndLogInFromTheMainMenu("Anna", "a1", () => host.DropNext(1000));
            RunUntil(() => EngineLoop.GuiText.Contains("\"The server could not be reached.\""));
            Assert.True(State.Get<StateNetworkTransfer>().HadConnectionError);
            Assert.True(login.IsActive());
            Assert.NotEqual("Anna", State.Get<ProfileManager>().CurrentProfile.Player.Nickname);

            // Drop count 0 lets the server answer again before Retry is clicked.
            host.DropNext(0);
            ClickWhenShown("Retry"); // the error box's Retry sends the login's batch again
            RunUntil(() => !login.IsActive());
            Assert.Equal("Anna", State.Get<ProfileManager>().CurrentProfile.Player.Nickname);
            // the main menu's batch after the login: its commands are answered in the order sent
            RunUntil(() => server.Received.Contains("command=getnuminvitations"));
            // Takes the three queries that follow getlocation in order, so the assertion checks
            // that they arrived one after another.
            List<string> batch = server.Received.SkipWhile(r => r != "command=getlocation").Take(3).ToList();
            Assert.Equal(new[] { "command=getlocation", "command=getproperty", "command=getnuminvitations" }, batch);
        }

        [Fact]
        public void J10_OnAFirstStartWithoutTheServerTheCountryChecksRetryAsksAgainAndGoesOnWithTheBoot()
        {
            // A fresh data folder means no saved country, so the boot has to ask the server for
            // it.
            Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "country-" + Path.GetRandomFileName());  // a first start: no country kept
            host.DropNext(1000);  // the server is down: the boot's country check gives up and shows Cancel, Retry over the main menu
            RunUntil(() => EngineLoop.GuiText.Contains("\"Retry\""));
            host.DropNext(0);     // started meanwhile
            ClickWhenShown("Retry");
            RunUntil(() => !State.Get<StateCheckCountry>().IsActive());  // answered: the check goes on with the boot
            // The country is the one the server answered after the retry.
            Assert.Equal("AT", State.Get<StateCheckCountry>().Country);
        }

        [Fact]
        public void J11_RegisterTakenNicknameAndLogin()
        {
            NetworkProbe probe = Probe<NetworkProbe>();
            Register(probe, "Anna", "secret1");
            Register(probe, "Ben", "secret2");
            // The lowercase nick counts as taken, and FindPlayer later finds players by lowercase
            // nick while keeping the case they registered with.
            var taken = new RegisterCommand(probe, new RegistrationData { Nickname = "anna", Password = "x" });
            Send(probe, Connect(probe, host.Url(), null, null), taken);
            Assert.Equal(ClientCommand.ErrorCodes.ERROR_REG_NICKNAMEEXISTS, taken.GetErrorCode());
            Assert.Equal("nickname anna is taken", taken.GetMessage());

            GhostServerProtocol wrong = Login(probe, "Anna", "guess");
            // Single also proves that exactly one error arrived, since only the login with the
            // wrong password was refused.
            ErrorEvent refused = probe.Events.OfType<ErrorEvent>().Single();
            Assert.Equal(ClientCommand.ErrorCodes.ERROR_WRONGPASSWORD, refused.ErrorCode);
            Assert.False(wrong.IsConnected());

            GhostServerProtocol right = Login(probe, "Anna", "secret1");
            Assert.True(right.IsConnected());
            // Only the second login opened a connection.
            Assert.Single(probe.Events.OfType<ConnectionOpenedEvent>());
            Assert.Equal("Anna", right.SessionToken);
            Assert.Equal(new[] { "Anna", "Ben" }, new[] { server.FindPlayer("anna").Nick, server.FindPlayer("ben").Nick });
        }

        [Fact]
        public void J12_AfterTheMenuLoginTheMainMenuAsksForTheWorldCupLeadersRankInfoLocationAndProperties()
        {
            server.AddPlayer("Ben", Global.EncodeValue("b1"));
            BootAndLogInFromTheMainMenu("Anna", "a1");
            var leaders = State.Get<StateWorldLeaders>();
            RunUntil(() => server.Received.Contains("command=getrankinfo") && !State.Get<StateNetworkTransfer>().IsActive());
            // Each listed query must have reached the server after the menu login; the leaders
            // state is expected closed afterwards.
            foreach (string query in new[] { "command=getlocation", "command=getproperty", "command=getworldcupleaders", "command=getrankinfo", "command=getachievements&nick=Anna" })
                Assert.Contains(query, server.Received);
            Assert.False(leaders.IsActive());
        }

        [Fact]
        public void J12_TheFriendDuelsResultAddsBenAsAFriendThroughTheAddFriendsState()
        {
            string assets = Application.dataPath;
            Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "social-" + Path.GetRandomFileName());
            // userconfig is deleted before the run and again in finally, so the first-start state
            // neither depends on nor leaks to other tests.
            File.Delete(Path.Combine(assets, "userconfig"));  // a first start
            server.AddPlayer("Anna", Global.EncodeValue("a1"));  // as the Player's run: --player Anna a1 --player Ben b1 --friendduel Anna,Ben,9000,8000
            server.AddPlayer("Ben", Global.EncodeValue("b1"));
            server.AddFriendDuel(server.FindPlayer("Anna"), server.FindPlayer("Ben"), 9000, 8000);
            var output = new StringWriter();
            // Replays the example input script from the project folder through the Player, writing
            // its output to the string writer.
            Player.Program.Run("RootNode", 200, Player.InputScript.Parse(File.ReadAllLines(Path.Combine(Path.GetDirectoryName(assets), "Player/examples/network-social2.txt"))), output);
            try
            {
                Assert.Contains("command=setfriend&nick=Ben&active=1", server.Received);
                RunUntil(() => State.Get<StateMessage>().IsActive());
                // The command's completion line in the output goes with the success message, not
                // an error.
                Assert.Contains("setfriend;0;(0)", output.ToString());  // not friends before: the message, not the error
                Assert.Contains("\"Friend added.\"", output.ToString());
                Assert.Equal(new[] { "Ben" }, server.FindPlayer("Anna").Friends);
                Assert.True(State.Get<StateAddFriends>().IsActive() && State.Get<StateGameRaceDuelResult>().IsActive());
            }
            finally
            {
                File.Delete(Path.Combine(assets, "userconfig"));
            }
        }

        [Fact]
        public void J45_TheServerAvailabilityCheckOfServersTxtPassesAgainstTheGameServerStandIn()
        {
            for (int i = 0; i < 20 && !State.Get<StateGameMenuMain>().IsLateEnabled; i++) EngineLoop.RunFrame();  // until the main menu shows
            var log = new List<string>();
            EngineLoop.LogWritten += (type, text) => log.Add(text);
            VehiclePhysics.TestExecutionRuntime run = Player.CheckList.Start(Path.Combine(Path.GetDirectoryName(Application.dataPath), "Player/examples/servers.txt"));
            // Allows up to 60 seconds instead of the default 10.
            RunUntil(() => run.IsRunning, 60);
            // The log settings are restored before asserting, so a failure does not leave them
            // changed for later tests.
            Global.IsLogSilenced = false;
            Global.LogFilter = null;
            Assert.False(run.Failed);
            Assert.Contains(log, l => l.Contains("check 1 passed: No State found: check server availability"));
        }

        [Fact]
        public void J30_AfterBenChallengedAnnaHerMenuLoginCountsTheInvitationAndShowsTheNotificationPopup()
        {
            server.AddPlayer("Ben", Global.EncodeValue("b1"));
            // as --friendduel Ben,Anna,9000 (Anna is registered by the login helper)
            BootAndLogInFromTheMainMenu("Anna", "a1", () => server.AddFriendDuel(server.FindPlayer("Ben"), server.FindPlayer("Anna"), 9000));
            var popup = State.Get<StateNotificationPopup>();
            RunUntil(() => popup.IsActive());
            // The friend duel menu counts exactly one new challenge.
            Assert.Equal(1, State.Get<StateGameMenuFriendDuel>().NewChallenges);
            Assert.Contains("command=getnuminvitations", server.Received);
            for (int i = 0; i < 100; i++)  // it slides in and waits: two seconds of frames later it still shows
            {
                EngineLoop.RunFrame();
                Assert.True(popup.IsActive());
            }
        }

        [Fact]
        public void J30_TheGroupEditorOfThePlayersStateSendsTheSearchedPlayerOnNextAndCloses()
        {
            server.AddPlayer("Ben", Global.EncodeValue("b1"));
            StateMenuLogin login = BootAndLogInFromTheMainMenu("Anna", "a1");
            RunUntil(() => !login.IsActive() && server.Received.Contains("command=getrankinfo") && !State.Get<StateNetworkTransfer>().IsActive());
            Assert.True(Player.Program.OpenStateAfterBoot("StateEditGroup"));  // as --state StateEditGroup
            var editor = State.Get<StateEditGroup>();
            RunUntil(() => server.Received.Contains("command=getgroup&type=0") && !State.Get<StateNetworkTransfer>().IsActive());
            // Clicks the search field, types the nick and clicks Search at (340, 80).
            EngineLoop.MouseDown(150, 80); EngineLoop.MouseUp(150, 80); EngineLoop.RunFrame();
            EngineLoop.Type("Ben"); EngineLoop.RunFrame();
            EngineLoop.MouseDown(340, 80); EngineLoop.MouseUp(340, 80); EngineLoop.RunFrame();  // Search: Ben among the members
            RunUntil(() => server.Received.Contains("command=findplayers&pattern=Ben") && !State.Get<StateSearchPlayers>().IsActive());
            // Clicks Next, which sends the group change and closes the editor.
            EngineLoop.MouseDown(730, 445); EngineLoop.MouseUp(730, 445);                    // Next
            RunUntil(() => !editor.IsActive());
            Assert.Contains("command=setgroupplayer&action=immediate&groupid=0&nick=Ben", server.Received);
        }

        [Fact]
        public void J13_TheBootsSyncSendsItsQueuedCalendarSessionlessAndTheDevelopersProfileUploadReachesTheExchange()
        {
            for (int i = 0; i < 20 && !State.Get<StateGameMenuMain>().IsLateEnabled; i++) EngineLoop.RunFrame();  // until the main menu shows
            var calendar = State.Get<StateGetCompetitionCalendar>();
            // The boot's calendar is sent without a session: no authorize request may appear.
            RunUntil(() => server.Received.Contains("command=getcompetitioncalendar&edition=WorldCup") && !calendar.IsActive());
            Assert.Contains("command=getcompetitioncalendar&edition=WorldCup", server.Received);
            Assert.DoesNotContain(server.Received, r => r.StartsWith("command=authorize")); // sessionless

            Assert.True(Player.Program.OpenStateAfterBoot("DevProfileUpload"));
            // The upload reaches the exchange under a key that starts with the current user name.
            RunUntil(() => server.ExchangeProfiles.Count == 1);
            Assert.StartsWith(Environment.UserName, server.ExchangeProfiles.Keys.Single());
            RunUntil(() => EngineLoop.GuiText.Contains("Uploading Profile..."));
        }

        [Fact]
        public void LostConnectionIsReportedAfterRetriesAndTheRetrySendsTheBatchAgain()
        {
            NetworkProbe probe = Probe<NetworkProbe>();
            GhostServerProtocol protocol = Connect(probe, host.Url(), null, null);
            // The port is kept so that the restarted host listens where the protocol already
            // points.
            int port = host.Port;
            // Stopping the host makes the next request fail to connect.
            host.Dispose();
            var time = new GetServerTimeCommand(probe);
            time.Owner = probe;
            protocol.SendCommand(time);
            RunUntil(() => probe.Events.OfType<ConnectionErrorEvent>().Any());
            // After the retries run out, the protocol reports a connection error, can retry, and
            // has completed nothing.
            Assert.True(protocol.CanRetry());
            Assert.Empty(probe.Completed);

            host = new GameServerHost(server, port);
            // Retry sends the same command again on the same protocol, now reaching the restarted
            // host.
            protocol.Retry();
            RunUntil(() => probe.Completed.Count == 1);
            Assert.False(time.HasError());
            // The successful retry adds no further connection error.
            Assert.Single(probe.Events.OfType<ConnectionErrorEvent>());
        }

        [Fact]
        public void DroppedRequestsAreRetriedButARefusedOneIsNot()
        {
            // the boot sends its own requests (country, competition calendar, the IGA's online ad): they are answered before the drops start
            for (int i = 0; i < 20 && !State.Get<StateGameMenuMain>().IsLateEnabled; i++) EngineLoop.RunFrame();  // until the main menu shows
            RunUntil(() => !State.Get<StateGetCountry>().IsActive() && !State.Get<StateGetCompetitionCalendar>().IsActive()
                && State.Get<AdManagerIga>().GetLocationText(1) == "http://www.example.com/online-ad");
            // Baseline of requests the host has seen after the boot, so the counts below cover
            // only this test's requests.
            int boot = host.Requests;
            NetworkProbe probe = Probe<NetworkProbe>();
            // The next two requests are dropped: the first command is sent three times, and the
            // third try is answered (boot + 3), without raising any event on the probe.
            host.DropNext(2);
            var nick = new NameGeneratorCommand(probe);
            Send(probe, Connect(probe, host.Url(), null, null), nick);
            Assert.Equal("Skier1", nick.Name);
            Assert.Equal(boot + 3, host.Requests);
            Assert.Empty(probe.Events);

            // A refused URL is tried once and not retried, so it adds exactly one request (boot +
            // 4) and a connection error.
            GhostServerProtocol refused = Connect(probe, host.Url("elsewhere"), null, null);
            refused.SendCommand(new NameGeneratorCommand(probe));
            RunUntil(() => probe.Events.OfType<ConnectionErrorEvent>().Any());
            Assert.Equal(boot + 4, host.Requests);
        }

        [Fact]
        public void AFailedCommandCarriesItsErrorAndTheRestOfTheBatchIsAnswered()
        {
            NetworkProbe probe = Probe<NetworkProbe>();
            var before = new GetServerTimeCommand(probe);
            // The error code is passed as an int; the server answers this command with that error
            // and its own message.
            var failing = new ErrorProducer(probe, (int)ClientCommand.ErrorCodes.ERROR_DB);
            var after = new NameGeneratorCommand(probe);
            Send(probe, Connect(probe, host.Url(), null, null), before, failing, after);
            Assert.Equal(ClientCommand.ErrorCodes.ERROR_DB, failing.GetErrorCode());
            Assert.Equal("error 50 as asked", failing.GetMessage());
            // The commands before and after the failing one in the same batch are answered
            // normally.
            Assert.False(before.HasError() || after.HasError());
            Assert.Equal("Skier1", after.Name);
        }

        [Fact]
        public void VersionCheckRefusesAnOldClientAtLogin()
        {
            NetworkProbe probe = Probe<NetworkProbe>();
            Register(probe, "Anna", "a1");
            // The server now requires version 6: the login with "ski.5" gets ERROR_INVALIDVERSION,
            // while "ski.6" connects.
            server.RequiredVersion = 6;
            Connect(probe, host.Url(), "Anna", "a1", "ski.5.SkiGame");
            RunUntil(() => probe.Events.OfType<ErrorEvent>().Any());
            Assert.Equal(ClientCommand.ErrorCodes.ERROR_INVALIDVERSION, probe.Events.OfType<ErrorEvent>().Single().ErrorCode);

            GhostServerProtocol current = Connect(probe, host.Url(), "Anna", "a1", "ski.6.SkiGame");
            RunUntil(() => current.IsConnected());
        }
    }
}
