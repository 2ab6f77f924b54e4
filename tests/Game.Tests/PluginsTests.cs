using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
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
        internal class Listener : ControlNode
        {
            public readonly List<object> Heard = new List<object>();

            public override void HandleMessage(object message, ref bool consumed)
            {
                Heard.Add(message);
            }
        }

        /// <summary>The game's side of billing as the store plug-ins call it (the IabManager, built with the economy):
        /// it keeps each answer.</summary>
        private class BillingAnswers : VehiclePhysics.IBillingHandler
        {
            public readonly List<string> Heard = new List<string>();

            public bool OnPurchaseResponse(string[] response) { Heard.Add(string.Join(";", response)); return true; }
            public void OnProductsLoaded(string[] response) { Heard.Add(string.Join(";", response)); }
            public void OnEmptyResponse(string[] response) { Heard.Add(string.Join(";", response)); }
            public void OnSetupComplete(string[] response) { Heard.Add(string.Join(";", response)); }
            public void OnInventoryRefresh(string[] response) { Heard.Add(string.Join(";", response)); }
            public void OnRestoreResponse(string[] response) { Heard.Add(string.Join(";", response)); }
            public void OnOpenPurchasesResponse(string[] response) { Heard.Add(string.Join(";", response)); }
            public void OnErrorResponse(string[] response) { Heard.Add(string.Join(";", response)); }
            public string GetServerBaseUrl() { return "http://127.0.0.1:8770/"; }
        }

        private static string Decode(string field)
        {
            return System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(field));
        }

        private static string AssetsPath()
        {
            return RacePlay.Assets;
        }

        private static List<string> BootOnDevice(RuntimePlatform device = RuntimePlatform.Android, Action beforeStart = null)
        {
            Application.dataPath = AssetsPath();
            Application.platform = device;
            Directory.SetCurrentDirectory(Path.GetDirectoryName(AssetsPath()));
            AndroidPlugin.Reset();
            PlayerPrefs.DeleteKey("licenseMaxRetries");
            PlayerPrefs.DeleteKey("licenseTimestamp");
            PlayerPrefs.DeleteKey(UserConfigManager.StorageKey);
            State.TrackingListener = null;
            var log = new List<string>();
            EngineLoop.Reset();
            StringTable.Destroy();
            EngineLoop.LogWritten += (type, text) => log.Add(type + " " + text);
            if (beforeStart != null) beforeStart();
            EngineLoop.StartScene(typeof(RootNode));
            for (int i = 0; i < 6; i++) EngineLoop.RunFrame();
            State.Get<UserConfigManager>().Config.TrackedEvents.Clear(); // a new player
            return log;
        }

        /// <summary>The buttons that the licence feedback draws (after its text; the boot's other screens draw before it).</summary>
        private static string[] FeedbackButtons()
        {
            return EngineLoop.Gui.SkipWhile(d => !d.Text.StartsWith("The licence of this game"))
                .Where(d => d.Kind == "Button").Select(d => d.Text).ToArray();
        }

        private static T Run<T>() where T : ControlNode
        {
            T node = State.Get<T>();
            ControlNode.GetRoot().AddChild(node);
            return node;
        }

        [Fact]
        public void J39LicenceCheckIsRefusedAndTheFeedbackOffersRetryThenQuit()
        {
            // the player's country was checked before (the boot's StateCheckCountry reads it from the player's storage):
            // no country dialog of the boot (there is no game server here) lies over the licence feedback
            var storage = new AppConfig.PlayerStorage();
            List<string> log;
            try
            {
                log = BootOnDevice(beforeStart: () => storage.SaveString("c", "AT"));
            }
            finally
            {
                storage.SerializeObject("c"); // emptied again for the next boot
                PlayerPrefs.DeleteKey("c");
            }
            Assert.DoesNotContain("StateCheckCountry", EngineLoop.GuiText);
            for (int i = 0; i < 30 && !State.Get<StateGameMenuLicense>().IsActive(); i++) EngineLoop.RunFrame();
            EngineLoop.MouseDown(400, 440); // the licence agreement that the main menu opens at the first start: its Ok
            EngineLoop.MouseUp(400, 440);
            EngineLoop.RunFrame();
            Listener listener = new GameObject("listener").AddComponent<Listener>();
            ControlNode.GetRoot().AddChild(listener);
            LicensePluginManager licence = Run<LicensePluginManager>();

            licence.StartLicensing("com.magic.skigame", "SkiGame", AndroidPlugin.LicenseForwarder.PublicKey);
            for (int i = 0; i < 3; i++) EngineLoop.RunFrame();

            Assert.Equal(new[] { "Init", "CheckLicense" }, AndroidPlugin.LicenseForwarder.Calls.ConvertAll(c => c.Split(' ')[0]));
            Assert.Contains(log, l => l.Contains("not licensed"));
            var refused = (LicensePluginManager.LicenseFailedEvent)Assert.Single(listener.Heard.FindAll(m => m is LicensePluginManager.LicenseFailedEvent));
            Assert.False(refused.Terminal);

            // the application (MagicGame.HandleMessage) shows the refusal itself; "not licensed" offers no retry
            StateLicenseFeedback feedback = State.Get<StateLicenseFeedback>();
            EngineLoop.RunFrame();
            Assert.True(feedback.IsActive());
            Assert.Contains("Label (x:220, y:160, w:360, h:100) \"The licence of this game could not be confirmed.\"", EngineLoop.GuiText);
            Assert.Equal(new[] { "Cancel" }, FeedbackButtons());

            // a check that gets no answer in time may be retried: the application's feedback offers Retry
            // (while the modal feedback shows, the refusals reach the application, not the listener beside it)
            licence.OnCheckTimeout();
            EngineLoop.RunFrame();
            Assert.True(feedback.IsActive());
            Assert.Equal(new[] { "Cancel", "Retry" }, FeedbackButtons());

            EngineLoop.MouseDown(510, 300); // Retry (its lower half lies on a main-menu button drawn below the dialog)
            EngineLoop.MouseUp(510, 300);
            for (int i = 0; i < 3; i++) EngineLoop.RunFrame();
            Assert.Equal(2, AndroidPlugin.LicenseForwarder.Calls.Count(c => c.StartsWith("CheckLicense")));
            Assert.Equal(2, log.Count(l => l.TrimEnd().EndsWith("|not licensed"))); // refused again
            Assert.DoesNotContain(listener.Heard, m => m is LicensePluginManager.LicensedEvent);
            Assert.True(feedback.IsActive());
            Assert.Equal(new[] { "Cancel" }, FeedbackButtons());

            EngineLoop.MouseDown(400, 300); // Cancel
            EngineLoop.MouseUp(400, 300);
            EngineLoop.RunFrame(); // the click's action runs on the next frame
            EngineLoop.RunFrame();
            Assert.True(Application.isQuitting);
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

        [Fact]
        public void J40WebViewNativeToolsAndAudioPlugins()
        {
            BootOnDevice();
            WebViewPluginManager webView = Run<WebViewPluginManager>();
            webView.SendCommand("Open", "http://127.0.0.1/news");
            Assert.Equal("http://127.0.0.1/news", AndroidPlugin.WebViewPlugin.OpenedUrl);
            ControlNode.Broadcast(new EscapeKeyBinding(), false);
            EngineLoop.RunFrame();
            EngineLoop.RunFrame();
            Assert.Null(AndroidPlugin.WebViewPlugin.OpenedUrl);
            Assert.Equal(new[] { "close" }, webView.ReturnParams);
            Assert.False(webView.IsActive());

            NativeToolsPluginManager tools = Run<NativeToolsPluginManager>();
            tools.ConfigureLogging();
            Assert.Equal(Global.IsLogCategoryEnabled(LogCat.PLUGINS), AndroidPlugin.NativeToolsPlugin.LogEnabled);
            Assert.Equal("262144", NativeToolsPluginManager.GetTotalMemoryConsumption());

            AudioPluginManager audio = Run<AudioPluginManager>();
            audio.Initialize(20);
            AndroidPlugin.AudioPlugin.SetMuted(true);
            EngineLoop.RunFrame();
            Assert.True(audio.DeviceIsMuted);
            Assert.True(State.Get<SoundGroupManager>().IsMuted());
        }

        [Fact]
        public void J35FacebookConnectUserInfoPostInviteAndFriendsGoThroughTheSdk()
        {
            BootOnDevice();
            FacebookGraph.Reset();
            FacebookGraph.PageSize = 2;
            FbPluginManager fb = Run<FbPluginManager>();

            fb.Call("init", "app-1");
            Assert.True(fb.Initialized);
            Assert.Equal(new[] { "ActivatedApp" }, FacebookGraph.AppEvents);

            fb.Call("getUserInfo");
            Assert.Equal(new[] { "getUserInfo", "100000000000001", "Test User1", "test.user@mail.example" }, fb.ReturnParams);
            Assert.False(fb.IsActive()); // the answer hands control back

            fb.Call("post", "{\"link\":\"http://127.0.0.1/ski\",\"name\":\"Ski\",\"caption\":\"Kitz\",\"description\":\"1:58.20\",\"picture\":\"\"}");
            Assert.Equal(new[] { "post" }, fb.ReturnParams);
            Assert.Equal("1:58.20", FacebookGraph.Feeds["100000000000001"][0]["description"]);

            fb.Call("inviteFriends", "{\"message\":\"Race me\",\"title\":\"Ski\"}");
            Assert.Equal(new[] { "inviteFriends" }, fb.ReturnParams);
            Assert.Equal(3, Assert.Single(FacebookGraph.Requests).To.Count);

            fb.Call("getAppFriends"); // two pages
            Assert.Equal(new[] { "getAppFriends", "100000000000002", "100000000000004" }, fb.ReturnParams);
            fb.Call("getFriends");
            Assert.Equal(new[] { "getFriends", "100000000000002", "Test User2", "100000000000003", "Test User3" }, fb.ReturnParams); // the first page only
        }

        [Fact]
        public void FacebookCancelledLoginAndMissingArgumentsAnswerErrors()
        {
            BootOnDevice();
            FacebookGraph.Reset();
            FbPluginManager fb = Run<FbPluginManager>();
            fb.Call("init", "app-1");

            FacebookGraph.AcceptsLogin = false;
            fb.Call("getUserInfo");
            Assert.Equal(new[] { "general", "error" }, fb.ReturnParams);

            FacebookGraph.AcceptsLogin = true;
            fb.Call("post");
            Assert.Equal(new[] { "general", "facebook-error" }, fb.ReturnParams);
            Assert.Empty(FacebookGraph.Feeds);

            FacebookGraph.Friends.Clear(); // the invite dialog is closed without anyone chosen
            fb.Call("inviteFriends", "{\"message\":\"Race me\",\"title\":\"Ski\"}");
            Assert.Equal(new[] { "general", "cancel" }, fb.ReturnParams);
        }

        [Fact]
        public void J36AdMobBannerShowsOnceForNestedRequestsAndReportsItsHeight()
        {
            BootOnDevice();
            AdMobPluginManager adMob = Run<AdMobPluginManager>();
            // Game.Initialize initialized it with the package's id, then the boot's loading screen showed and hid the banner
            Assert.Equal(new[] { "Init skigame-admob;false", "SetPosition true;right", "SetVisible true", "RequestNewAd ", "SetVisible false" }, AndroidPlugin.AdMobPlugin.Calls);
            AndroidPlugin.AdMobPlugin.Calls.Clear();

            adMob.Initialize("admob-app", true);
            adMob.SetPosition(AdMobPluginManager.AdToggle.On, AdMobPluginManager.AdAlignment.Center);
            adMob.SetVisible(true);
            adMob.SetVisible(true);
            adMob.RequestNewAd();
            adMob.SetVisible(false);
            EngineLoop.RunFrame();

            Assert.Equal(new[] { "Init admob-app;true", "SetPosition true;center", "SetVisible true", "RequestNewAd " }, AndroidPlugin.AdMobPlugin.Calls);
            Assert.True(adMob.IsVisible());
            Assert.Equal(50, adMob.AdHeight);
            adMob.SetVisible(false);
            Assert.False(AndroidPlugin.AdMobPlugin.Visible);
            adMob.Release();
            Assert.Equal("DestroyAd ", AndroidPlugin.AdMobPlugin.Calls[AndroidPlugin.AdMobPlugin.Calls.Count - 1]);
        }

        [Fact]
        public void FacebookPaymentsListTheProductsAndAreNotPaidUnlessApproved()
        {
            BootOnDevice();
            FacebookGraph.Reset();
            FacebookGraph.Objects["7001"] = "{\"title\":\"Stack of coins\",\"description\":\"5.000 coins\",\"url\":\"http://127.0.0.1/ski/products/credits1.html\",\"data\":{\"price\":[{\"amount\":\"0.89\",\"currency\":\"EUR\"}]}}";
            FacebookGraph.Objects["7002"] = "{\"title\":\"Mega Pack\",\"description\":\"All tracks\",\"url\":\"http://127.0.0.1/ski/products/megapack.html\",\"data\":{\"price\":[{\"amount\":\"5.49\",\"currency\":\"EUR\"}]}}";
            var billing = new BillingAnswers();
            IabFacebookPlugin store = Run<IabFacebookPlugin>();
            store.Initialize(billing);
            store.Purchase("credits1"); // before Facebook is up
            EngineLoop.RunFrame();
            Assert.Equal("error;", billing.Heard[0]);

            FbPluginManager fb = State.Get<FbPluginManager>();
            fb.Call("init", "app-1");
            EngineLoop.RunFrame();
            string[] products = billing.Heard[1].Split(';');
            Assert.Equal(new[] { "credits1;EUR 0.89;89;Stack of coins;5.000 coins;0", "megapack;EUR 5.49;549;Mega Pack;All tracks;0" }, products.Skip(1).Select(Decode));

            store.Purchase("credits1");
            EngineLoop.RunFrame();
            Assert.Equal("error;", billing.Heard[2]);
            FacebookGraph.ApprovePayment("http://127.0.0.1/ski/products/credits1.html");
            store.Purchase("credits1");
            EngineLoop.RunFrame();
            Assert.StartsWith("purchase;credits1;", billing.Heard[3]);
            Assert.Equal(2, FacebookGraph.PaymentRequests.Count);
        }

        [Fact]
        public void J35InviteStateLogsInGetsTheUserInfoAndInvitesThroughTheSdk()
        {
            BootOnDevice();
            FacebookGraph.Reset();
            State.Get<GameArgumentsBase>().SetEdition("WorldCup"); // a mobile edition, not a Facebook game
            Run<MenuBarManager>(); // the application puts it on the root
            State.Get<FbPluginManager>().Call("init", "app-1");
            StateMenuFbInvite invite = State.Get<StateMenuFbInvite>();
            invite.IsSilent = true;
            ControlNode.GetRoot().AddChild(invite);
            for (int i = 0; i < 3; i++) EngineLoop.RunFrame();

            Assert.Equal("Test User1", invite.FbUserInfo.UserName);
            Assert.Equal(3, Assert.Single(FacebookGraph.Requests).To.Count);
            Assert.True(invite.WasSuccess);
            Assert.False(invite.IsActive());
        }

        [Fact]
        public void FacebookUserInfoStateFailsOnARefusedLoginAndOnAnotherAccountThanTheProfiles()
        {
            BootOnDevice();
            FacebookGraph.Reset();
            State.Get<GameArgumentsBase>().SetEdition("WorldCup");
            Run<MenuBarManager>();
            State.Get<FbPluginManager>().Call("init", "app-1");

            FacebookGraph.AcceptsLogin = false; // the player closes the login dialog
            StateMenuFbGetUserInfo info = State.Get<StateMenuFbGetUserInfo>();
            info.IsSilent = true;
            ControlNode.GetRoot().AddChild(info);
            Assert.False(info.IsActive());
            Assert.False(info.WasSuccess);
            Assert.Null(info.UserInfo);

            FacebookGraph.AcceptsLogin = true;
            State.Get<ProfileManager>().CurrentProfile.Player.SocialId = "another-token"; // the profile is tied to another account
            ControlNode.GetRoot().AddChild(info);
            Assert.Equal("Test User1", info.FbUserInfo.UserName); // the answer came, the retry is declined
            Assert.Null(info.UserInfo);
            Assert.False(info.WasSuccess);
        }

        [Fact]
        public void J36AdRectInViewIsTrackedAndOneBehindTheCameraIsNot()
        {
            BootOnDevice();
            Camera camera = new GameObject("Main Camera").AddComponent<Camera>(); // at the origin, looking along z
            Camera.current = camera; // the slot's tracker runs while the camera renders
            Transform slot = new GameObject("banner").transform;
            Plane[] frustum = GeometryUtility.CalculateFrustumPlanes(camera);
            try
            {
                var seen = new AdGeometry.AdRectTracker(new Vector3(-2, -2, 10), new Vector3(2, -2, 10), new Vector3(2, 2, 10), new Vector3(-2, 2, 10), true);
                var behind = new AdGeometry.AdRectTracker(new Vector3(-2, -2, -10), new Vector3(2, -2, -10), new Vector3(2, 2, -10), new Vector3(-2, 2, -10), true);
                seen.Tick(slot, frustum, 0.1f);
                behind.Tick(slot, frustum, 0.1f);
                seen.UpdateCreative(0);
                behind.UpdateCreative(0);

                Assert.True(seen.IsShowing);
                Assert.Equal(0.1f, seen.Creative.GetTime(0), 4);
                Assert.True(seen.Creative.GetIntegral(0) > 0f);
                Assert.False(behind.IsShowing);
                Assert.Equal(0f, behind.Creative.GetTime(0));
            }
            finally { Camera.current = null; }
        }

        [Fact]
        public void J36AdSlotEnabledInTheSceneGetsItsBannerFromTheAdManagerAndItsViewsAreRecorded()
        {
            List<string> log = BootOnDevice(RuntimePlatform.LinuxPlayer); // the desktop edition WorldCup
            Global.SetRuntimeFlag(AppConfig.FeatureFlags.PerfHalfAdvert, true); // every slot is evaluated
            AdManager ads = State.Get<AdManager>(); // MagicGame's: the edition's banners.xml, group 7 shows banner 4711
            var slot = new GameObject("billboard").AddComponent<AdSlotGui>();
            slot.enabled = false;
            slot.Id = 3;
            slot.AdGroup = (AdGroup)ScriptableObject.CreateInstance(typeof(AdGroup));
            slot.AdGroup.Id = 7;
            slot.enabled = true; // the slot enters the manager's list

            Assert.Contains(slot, ads.AdSlots);
            Assert.Equal(4711, slot.AdGroup.BannerId);
            EngineLoop.RunFrame();
            slot.UpdateVisibleArea(new Rect(0, 0, Screen.width / 2, Screen.height));
            EngineLoop.RunFrame();
            slot.UpdateVisibleArea(new Rect(0, 0, Screen.width / 2, Screen.height));
            Assert.True(slot.VisibleArea > 0f);
            ads.Update(); // the whole visible area is this banner's: the slot is ranked in the top band
            Assert.True(slot.CollectAdData().GetIntegral(4) > 0f);

            slot.enabled = false; // it leaves the list
            Assert.DoesNotContain(slot, ads.AdSlots);
        }

        [Fact]
        public void J36TheBootLoadsTheAdsTracksBundleAndTheRacesAdSlotShowsItsGroupsTexture()
        {
            var log = new List<string>();
            Action<LogType, string> logged = (type, text) => log.Add(text);
            EngineLoop.LogWritten += logged;
            // the program's own start (MagicGame adds the slot ad manager); then the race on Kitzbuehel
            try { RacePlay.BootAndPlay("ads-slot.txt", 30, frame => { }); }
            finally { EngineLoop.LogWritten -= logged; }

            Assert.Contains(log, l => l.StartsWith("STATE|StateInitLoad: bundle Ads_Tracks loaded"));
            AdSlot slot = GameObject.Find("AdBanner").GetComponent<AdSlot>();
            Assert.True(slot.enabled);                                  // enabled from the bundle's Ads/Tracks/Kitzbuehel.ad.xml
            Assert.Equal(4711, slot.AdGroup.BannerId);                  // its group's banner (Ads/WorldCup/banners.xml)
            Assert.Equal("Banner", slot.GetComponent<Renderer>().sharedMaterial.mainTexture.name);  // the group's texture shows
        }

        [Fact]
        public void J36TheDevicesRaceShowsItsSlotAdToo()
        {
            PluginBootTests.RunOnDevice(new GameServer.GhostServer(), "device-race.txt", 100);  // WorldCupMobile: Worldcup, Training

            AdSlot slot = GameObject.Find("AdBanner").GetComponent<AdSlot>();
            Assert.True(slot.enabled);                                  // Ads/WorldCupMobile/banners.xml: group 7
            Assert.Equal(4711, slot.AdGroup.BannerId);
            Assert.Equal("Banner", slot.GetComponent<Renderer>().sharedMaterial.mainTexture.name);  // the group's device texture
        }

        [Fact]
        public void J36IgaItemsLoadFromTheAppConfigAndOnlyConfiguredLocationsAreCounted()
        {
            List<string> log = BootOnDevice();
            StateIga iga = State.Get<StateIga>();
            Assert.DoesNotContain(log, l => l.Contains("duplicated id")); // each configured item has its own location
            int loaded = log.Count;
            iga.LoadIgaItems(); // the same items again: each location is taken already and is reported
            Assert.Contains("The Button ButtonIgaMenu has duplicated id 1", log.Skip(loaded).Single(l => l.Contains("ButtonIgaMenu")));
            Assert.Equal(4, log.Skip(loaded).Count(l => l.Contains("duplicated id")));

            int counted = log.Count; // (the running managers warn in their frames; no frame runs here)
            iga.RequestAdForLocation(1); // configured: the IGA ad manager is asked to count the view
            Assert.Single(log.Skip(counted).Where(l => l.Contains("accessing AdManagerIga before initialization")));
            int before = log.Count;
            iga.RequestAdForLocation(7); // not configured: nothing is counted
            iga.RefreshIgaControls(null, null, true); // the ad manager is not initialized: nothing is applied
            Assert.Equal(before, log.Count);
        }
    }
}

namespace Game.Tests
{
    /// <summary>J35 on the game's server: a player connects their Facebook account and is found by it.</summary>
    [Collection("network")]
    public class FacebookServerTests : ServerBootTest
    {
        [Fact]
        public void PlayersAreFoundByTheFacebookAccountTheyConnected()
        {
            NetworkProbe probe = State.Get<NetworkProbe>();
            ControlNode.GetRoot().RunChildState(probe);
            Send(probe, NetworkTests.Connect(probe, host.Url(), null, null),
                new Achievements2.RegisterCommand(probe, new Achievements2.RegistrationData { Nickname = "FbRacer", Password = "pw1", Email = "fb@example.org" }));
            Http.GhostServerProtocol protocol = NetworkTests.Connect(probe, host.Url(), "FbRacer", "pw1");
            RunUntil(protocol.IsConnected);
            var before = new Achievements2.GetPlayersByFbIdCommand(probe, "100000000000001");
            var connect = new AdGeometry.FacebookConnect("100000000000001", "Test User1");
            var after = new Achievements2.GetPlayersByFbIdCommand(probe, "100000000000001");
            var other = new Achievements2.GetPlayersByFbIdCommand(probe, "100000000000002");
            Send(probe, protocol, before, connect, after, other);

            Assert.Empty(before.PlayerNames);
            Assert.False(connect.HasError());
            Assert.Equal(new[] { "FbRacer" }, after.PlayerNames);
            Assert.Empty(other.PlayerNames);
        }
    }
}

namespace Game.Tests
{
    /// <summary>Boots the game as on an Android phone against the game-server stand-in: the mobile package's edition has
    /// in-app billing, so MobileGame starts the economy (StateInitEconomy) and then the push registration
    /// (StateInitPushMessage) after the country check.</summary>
    public abstract class DeviceBootTest : ServerBootTest
    {
        protected readonly List<string> log = new List<string>();

        /// <summary>Boots until the main menu shows and the economy and the push registration are done.</summary>
        protected void BootDevice()
        {
            Application.platform = RuntimePlatform.Android;
            Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "device-" + Path.GetRandomFileName(), "Android", "data", "com.magic.skigame", "files");
            AndroidPlugin.Reset();
            EngineLoop.Reset();
            StringTable.Destroy();
            EngineLoop.LogWritten += (type, text) => log.Add(type + " " + text);
            EngineLoop.StartScene(typeof(RootNode));
            StateInitPushMessage push = State.Get<StateInitPushMessage>();
            RunUntil(() => State.Get<StateGameMenuMain>().IsLateEnabled && push.IsReady() && !push.IsActive(), 30);
            Click(400, 440); // the licence agreement (J39) that the main menu opens at the first start: its Ok accepts it
        }

        protected static void Frames(int n)
        {
            for (int i = 0; i < n; i++) { EngineLoop.RunFrame(); Thread.Sleep(2); }
        }

        /// <summary>A click at (x, y) as the Player's input file has it, then a few frames.</summary>
        protected static void Click(float x, float y, int frames = 3)
        {
            EngineLoop.MouseDown(x, y);
            EngineLoop.MouseUp(x, y);
            Frames(frames);
        }

        /// <summary>Main menu → Worldcup (the track selection) → Shop, until the swiped page of the shop has settled.</summary>
        protected StateGameShop OpenShop()
        {
            Click(240, 110);
            Click(390, 550, 80);
            StateGameShop shop = State.Get<StateGameShop>();
            Assert.True(shop.IsActive());
            return shop;
        }
    }

    /// <summary>J34, J37 on the device against the server stand-in: billing from the shop and the push messages.</summary>
    [Collection("network")]
    public class DevicePluginsTests : DeviceBootTest
    {
        [Fact]
        public void J37PushRegistersAfterTheEconomyAndTheCalendarsQualifierIsScheduledThenDrained()
        {
            // a qualifier at 04:08 and a tournament at 07:04, two days ahead
            DateTime qualifier = DateTime.Today.AddDays(2).AddHours(4).AddMinutes(8);
            server.AddCalendarTrack("WorldCupMobile", 1, 1, 1, true, qualifier, qualifier.AddDays(1), "Kitzbuehel");
            DateTime tournament = DateTime.Today.AddDays(2).AddHours(7).AddMinutes(4);
            server.AddCalendarTrack("WorldCupMobile", 2, 0, 0, false, tournament, tournament.AddDays(1), "Wengen", 1);
            BootDevice();

            string installation = Global.LoadOrCreateInstallationId();
            Assert.Equal("WorldCupMobile,en,GCM,device-push-token", server.InstallationDevices[installation]);
            Assert.True(State.Get<UserConfigManager>().Config.PushMessageTokenValid);
            // the sync manager ran the schedule at boot: the qualifier's notification 90 minutes ahead of it
            StateScheduleNotifications schedule = State.Get<StateScheduleNotifications>();
            schedule.DrainSchedule(); // as the application does when it ends
            var scheduled = State.Get<UserConfigManager>().Config.ScheduledNotifications.Single(n => n.Id == "newtrack");
            string seconds = AndroidPlugin.PushMessagePlugin.Scheduled[scheduled.RequestCode.ToString()].Split(';')[0];
            double ahead = qualifier.Subtract(DateTime.Now).TotalSeconds - 90 * 60;
            Assert.InRange(int.Parse(seconds), ahead - 1, ahead + 600);
            Assert.EndsWith(";World Cup: a new track opens at 4:08.", AndroidPlugin.PushMessagePlugin.Scheduled[scheduled.RequestCode.ToString()]);
            // and the calendar's tournament, its text with the title and its start filled in (the minutes with two digits)
            scheduled = State.Get<UserConfigManager>().Config.ScheduledNotifications.Single(n => n.Id == "TRACKS_CALENDAR_NOTIFICATION");
            Assert.EndsWith(";World Cup: the tournament starts at 7:04.", AndroidPlugin.PushMessagePlugin.Scheduled[scheduled.RequestCode.ToString()]);
        }

        [Fact]
        public void J38TheBootStartsTheTrackingSessionsWithThePackagesIds()
        {
            PlayerPrefs.DeleteKey(UserConfigManager.StorageKey); // a new player: the install is tracked once per player
            BootDevice();

            Assert.Equal("skigame-flurry", AndroidPlugin.FlurryPlugin.SessionKey); // Game.Initialize: the package's FlurryId
            Assert.Equal("skigame-adv;skigame-ho", AndroidPlugin.HasOffersPlugin.SessionKey);
            Assert.Equal(new[] { "Install" }, AndroidPlugin.HasOffersPlugin.Events);
        }

        [Fact]
        public void J40CreditsTermsOpenTheWebViewAndTheBackKeyClosesItBeforeTheCredits()
        {
            BootDevice();
            Click(560, 335); // Credits
            Click(500, 560); // Terms
            Assert.Equal("http://127.0.0.1/agb?lang=en", AndroidPlugin.WebViewPlugin.OpenedUrl);

            EngineLoop.KeyDown(KeyCode.Escape); // the device's back key
            Frames(1);
            EngineLoop.KeyUp(KeyCode.Escape);
            Frames(2);
            Assert.Null(AndroidPlugin.WebViewPlugin.OpenedUrl); // the web view took it and closed
            Assert.False(State.Get<WebViewPluginManager>().IsActive());
            Assert.True(State.Get<StateMenuCredits>().IsActive());
            Assert.Contains(log, l => l.Contains("plug-in AudioPlugin: Init 1000")); // Game.Initialize on Android
        }

        [Fact]
        public void J34TheShopsStorePurchaseIsAnsweredUnpaidAndTheGameShowsIt()
        {
            BootDevice();
            OpenShop();
            Assert.Contains(EngineLoop.Gui, d => d.Kind == "Button" && d.Text == "credits1"); // the store's product
            int coins = State.Get<IabManager>().Inventory.GetItemCounts().GetCount("c");

            Click(100, 360); // its Buy button: StateIab starts the purchase with the store
            Assert.Equal("purchase credits1", AndroidPlugin.IabPlugin.Calls.Last(c => c.StartsWith("purchase")).Split(';')[0]);
            Assert.True(State.Get<StateIab>().WasError);
            Assert.Contains("Payment is not available.", EngineLoop.GuiText);
            Assert.Equal(coins, State.Get<IabManager>().Inventory.GetItemCounts().GetCount("c"));
            Assert.False(State.Get<IabManager>().Inventory.OwnsProduct("credits1"));
        }
    }
}
