using System;
using System.IO;
using System.Linq;
using App.Core;
using Magic.Game.Common.Profile;
using Plugins;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>J35, J36: the device's plug-ins from the Player's start (--platform Android) on its example inputs, against the
    /// server stand-in started in-process.</summary>
    [Collection("EngineLoop")]
    public class PluginBootTests
    {
        /// <summary>Runs the Player on the device with the example input, a fresh device and a fresh data folder.</summary>
        /// <param name="nextStart">the device's next start: the app's files and user config of the run before are kept</param>
        internal static string RunOnDevice(GameServer.GhostServer server, string example, int frames, string opened = null, bool nextStart = false)
        {
            // With nextStart, the data folder and the stored user config stay as the previous run
            // left them. Otherwise both start empty.
            string assets = RacePlay.Assets;
            Application.dataPath = assets;
            if (!nextStart) Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "pluginboot-" + Path.GetRandomFileName());
            Directory.SetCurrentDirectory(Path.GetDirectoryName(assets));
            if (!nextStart) PlayerPrefs.DeleteKey(UserConfigManager.StorageKey);
            // Global state left by other tests is reset before the boot: the string table, the
            // tracking listener, and the calls recorded by the plug-ins and the Facebook graph.
            StringTable.Destroy();
            State.TrackingListener = null;
            Player.Program.UsePlatform(RuntimePlatform.Android);
            AndroidPlugin.Reset();
            FacebookGraph.Reset();
            var output = new StringWriter();
            using (var host = new GameServer.GameServerHost(server, 0))
            {
                // The in-process server's actual port is read back from the host.
                Environment.SetEnvironmentVariable("GAME_SERVER", "127.0.0.1:" + host.Port);
                try
                {
                    Player.Program.Run("RootNode", frames, Player.InputScript.Parse(File.ReadAllLines(Path.Combine(Path.GetDirectoryName(assets), "Player/examples", example))), output, opened: opened);
                }
                finally
                {
                    Environment.SetEnvironmentVariable("GAME_SERVER", null);
                    // Restored even when the run throws, so later tests in the collection don't
                    // boot as Android.
                    Application.platform = RuntimePlatform.LinuxPlayer;
                }
            }
            return output.ToString();
        }

        [Fact]
        public void J35_TheDevicesPlayerLogsInConnectsToFacebookAndInvitesHisFriends()
        {
            var server = new GameServer.GhostServer();
            server.AddPlayer("Anna", Global.EncodeValue("a1"));  // as the Player's run: --player Anna a1
            string output = RunOnDevice(server, "facebook.txt", 140);

            XmlProfile profile = State.Get<ProfileManager>().CurrentProfile;
            Assert.Equal("Anna", profile.Player.Nickname);
            Assert.Equal(FacebookGraph.Me.Id, profile.Player.SocialId);       // the Facebook login's user info, kept
            Assert.Equal("Test User1", profile.Player.SocialName);
            Assert.Equal(2, profile.Player.SocialNetworkType);
            Assert.Equal(FacebookGraph.Me.Id, server.FindPlayer("Anna").FacebookId);  // facebookconnect reached the server
            Assert.Single(FacebookGraph.Requests);                             // the invitation to the friends
            Assert.Contains("Fb inviteFriends okay", output);
        }

        [Fact]
        public void J39_TheLicenceFeedbacksCancelQuitsOnceTheEconomysMessageOverItHasClosed()
        {
            // The second run reuses the first run's data (nextStart), so the licence is already
            // accepted. 62 frames are enough to reach the quit in frame 61.
            RunOnDevice(new GameServer.GhostServer(), "licence-agreement.txt", 70);  // a first start accepts the licence agreement, modal as the feedback
            string output = RunOnDevice(new GameServer.GhostServer(), "licence.txt", 62, "StateLicenseFeedback", nextStart: true);  // as --state StateLicenseFeedback
            Assert.Contains("[Player] the game quit (Application.Quit) in frame 61", output);
        }

        [Fact]
        public void J36_TheLoadingScreenRequestsTheInitializedBannerAndTheMenusIgaAdIsOverriddenCountedAndOpened()
        {
            string output = RunOnDevice(new GameServer.GhostServer(), "ads.txt", 110);

            var admob = AndroidPlugin.AdMobPlugin.Calls;
            Assert.Equal("Init skigame-admob;false", admob[0]);                // initialized before the loading screen asks
            // The loading screen's sequence after Init: position, show, request, hide.
            Assert.Equal(new[] { "SetPosition true;right", "SetVisible true", "RequestNewAd ", "SetVisible false" }, admob.Skip(1).Take(4));
            AdManagerIga iga = State.Get<AdManagerIga>();
            Assert.True(iga.IsInitialized);                                    // the edition's IGA bundle loaded
            // the statistics saved with the user config (ProfileStats.ToLocationCommand: big-endian version, count, then
            // location, resource, views, clicks)
            byte[] data = Convert.FromBase64String(State.Get<UserConfigManager>().Config.ProfileStats.Single().Split(',')[2]);
            // Reads the k-th 32-bit big-endian integer; k = 1 covers bytes 4 to 7.
            Func<int, int> at = k => (data[4 * k] << 24) | (data[4 * k + 1] << 16) | (data[4 * k + 2] << 8) | data[4 * k + 3];
            // Record n takes integers 2 + 4n to 5 + 4n (location, resource, views, clicks), so
            // record 0 is bytes 8 to 23. Only location 1 is kept, mapped from resource to views.
            var views = Enumerable.Range(0, at(1)).Where(n => at(2 + 4 * n) == 1).ToDictionary(n => at(3 + 4 * n), n => at(4 + 4 * n));
            Assert.True(views[1] >= 1);                                        // the offline ad (resource 1) was shown
            Assert.True(views[2] >= 1);                                        // the update server's ad (resource 2) took its place
            Assert.Equal("http://www.example.com/online-ad", AndroidPlugin.WebViewPlugin.OpenedUrl);  // the ad's click
            Assert.DoesNotContain("[Exception]", output);
        }

        [Fact]
        public void J31_J36_J39_OnTheDeviceBackClosesTheAdsWebViewAndTheShopWhoseSyncSendsThePurchaseAndLeavesTheLicenceFeedback()
        {
            var server = new GameServer.GhostServer();
            string output = RunOnDevice(server, "menu-device-back.txt", 175);

            Assert.Contains("plug-in WebViewPlugin: onBackPressed", output);           // the ad's web view took the back key
            Assert.Null(AndroidPlugin.WebViewPlugin.OpenedUrl);
            Assert.DoesNotContain("added StateMenuExit", output);                      // and no exit question opened
            Assert.False(State.Get<StateGameShop>().IsActive());                       // Back left the shop
            Assert.Equal(1, server.InventoryCount(Global.LoadOrCreateInstallationId(), "hp")); // its sync sent the purchase

            Assert.True(Player.Program.OpenStateAfterBoot("StateLicenseFeedback"));   // as --state StateLicenseFeedback
            // The back key is pressed and released on separate frames.
            EngineLoop.KeyDown(KeyCode.Escape);
            EngineLoop.RunFrame();
            EngineLoop.KeyUp(KeyCode.Escape);
            EngineLoop.RunFrame();
            Assert.True(State.Get<StateLicenseFeedback>().IsActive());
            Assert.False(State.Get<StateMenuExit>().IsActive());                       // the menu beneath leaves the back key
        }

        [Fact]
        public void J39_TheMainMenuShowsTheLicenceAgreementUntilItsOkAcceptsIt()
        {
            string first = RunOnDevice(new GameServer.GhostServer(), "licence-agreement.txt", 70);
            // Ok spans x 320 to 480 and y 420 to 460, so the clicks at (400, 440) elsewhere hit
            // its centre.
            Assert.Contains("Button (x:320, y:420, w:160, h:40) \"Ok\"", first);  // StateGameMenuLicense's layout and text
            Assert.Contains("\"Licence agreement: ", first);
            Assert.True(((XmlGameUserConfig)State.Get<UserConfigManager>().Config).AcceptedLicense);
            Assert.True(State.Get<StateGameMenuMain>().IsActive());

            // nextStart keeps the accepted flag set by the run above.
            string next = RunOnDevice(new GameServer.GhostServer(), "boot.txt", 70, nextStart: true);
            Assert.DoesNotContain("Licence agreement", next);  // accepted once for good
        }
    }
}
