/*
 * Drives the device build of the game through scripted example inputs and checks the engine state
 * and GUI log that remain afterwards. Each test seeds a GhostServer with players, Facebook ids or
 * calendar tracks, passes it to PluginBootTests.RunOnDevice with an input file and a frame count,
 * and then inspects the returned output text and the objects fetched through State.Get. The output
 * assertions match exact control dumps (type, rectangle, caption), so any change to a layout or
 * caption breaks them. All tests share the "EngineLoop" xUnit collection, so they never run in
 * parallel with other tests in that collection that use the same static State.
 */
using System.Linq;
using App.Controls;
using App.Core;
using Magic.Game.Common.Profile;
using Xunit;

namespace Game.Tests
{
    /// <summary>J18, J23, J35: the race on the device (--platform Android, edition WorldCupMobile) from the Player's start
    /// on its example inputs, against the server stand-in started in-process.</summary>
    [Collection("EngineLoop")]
    public class DeviceRaceTests
    {
        [Fact]
        public void J18_TheDevicesTrackSelectionStartsTheRaceOnTheFreeTrackAndTheSkierFinishes()
        {
            // RunOnDevice boots the game, feeds device-race.txt for 500 frames and returns the
            // logged text; the State.Get calls below read what that run left behind.
            string output = PluginBootTests.RunOnDevice(new GameServer.GhostServer(), "device-race.txt", 500);

            ModeGameRace race = State.Get<ModeGameRace>();
            // The mode is registered under the base type ModeGameRace, so IsType proves that the
            // device edition installed its mobile subclass in that slot.
            Assert.IsType<ModeGameMobileRace>(race);
            Assert.True(race.IsTraining);
            Assert.True(State.Get<StateGameRaceFinished>().IsActive(), "the finish screen shows");
            Skiing.SkierRun skier = race.RaceWorld.GetPlayerSkier();
            // The range is deliberately wide so frame timing cannot break it, while a run that
            // never finished (final time 0) still fails.
            Assert.InRange(skier.Session.CurrentRound().finalTime, 3000, 20000);  // 125 m down the slope
            // The expected text is built with the game's own FormatTime, so the time format is not
            // repeated here, but the spacing inside the quoted label has to match exactly.
            Assert.Contains("\"Guest:     " + ModeGameRace.FormatTime(skier.Session.CurrentRound().finalTime) + "\"", output);
        }

        [Fact]
        public void J23_TheStartMenusControlsSliderSetsTheTiltSensitivityAndASwipeChangesTheScheme()
        {
            string output = PluginBootTests.RunOnDevice(new GameServer.GhostServer(), "device-race-controls.txt", 200);

            // This matches the slider's full dump, so moving the slider's rectangle breaks the
            // assertion as surely as a wrong value does.
            Assert.Contains("HorizontalSlider (x:150, y:405, w:500, h:30) \"0.8\"", output);  // dragged from 0.3 to 0.8
            // The profile stores its control settings as strings, which is why the sensitivity
            // below is parsed before its range is checked.
            XmlDictionary<string> controls = State.Get<ProfileManager>().CurrentProfile.Controls;
            Assert.Equal("TiltMan", controls["CurrentScheme"]);                  // the swipe's scheme, kept on closing
            // A range around 0.8 allows for rounding in the drag and in the float-to-string round
            // trip.
            Assert.InRange(float.Parse(controls["TiltAutoSensitivity"]), 0.75f, 0.85f);
            // The cast reaches ResetSent, which is not on LiveControls' declared type; any other
            // implementation would throw InvalidCastException here.
            var live = (ControlSchemeManager)State.Get<ModeGameRace>().LiveControls;
            Assert.Equal("TiltMan", live.ResetSent().name);                       // the race runs with it
            Assert.True(State.Get<StateGameRaceRacing>().IsActive());
        }

        [Fact]
        public void J35_TheBestTimeIsPostedToFacebookOrTheBonusMessageAsksForTheProfilesAccount()
        {
            // Anna's Facebook account as the server knows it: the device's (Test User1), then another one
            foreach (string account in new[] { "100000000000001", "100000000000009" })
            {
                // Each account gets its own server, so nothing from the first pass carries into
                // the second on the server side.
                var server = new GameServer.GhostServer();
                GameServer.GhostServer.Player anna = server.AddPlayer("Anna", Global.EncodeValue("a1"));
                anna.FacebookId = account;
                // The name is handed to the server Base64-encoded from its UTF-8 bytes, and the
                // post and label asserted below show it decoded.
                anna.FacebookName = System.Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes("Test User1"));
                string output = PluginBootTests.RunOnDevice(server, "device-race-facebook.txt", 750);

                // Getting the base state type back as its mobile subclass shows which
                // personal-best screen the device used.
                Assert.IsType<StateGameMobileRacePersonalBest>(State.Get<StateGameRacePersonalBest>());
                StateGameBonusMessage bonus = State.Get<StateGameBonusMessage>();
                // Only an account equal to the device's logged-in Facebook id expects a post; any
                // other id expects the bonus message instead.
                if (account == FacebookGraph.Me.Id)
                {
                    // Single fails on zero posts as well as on more than one, so this also checks
                    // that the best time was posted only once.
                    var post = FacebookGraph.Feeds[FacebookGraph.Me.Id].Single();  // StateGameMobileFbPost's post
                    string time = ModeGameRace.FormatTime(State.Get<ModeGameRace>().RaceWorld.GetPlayerSkier().Session.CurrentRound().finalTime);
                    Assert.Equal("Test User1 raced Kitzbühel (sun) in " + time + " in training.", post["description"]);
                    Assert.Contains("Transfer SourceId: gfp SourceCount: 0 DestId: c DestCount: 25", output);  // the gift
                    Assert.False(bonus.IsActive());
                }
                else
                {
                    // With the accounts mismatched, no feed entry exists at all, not even for
                    // another user.
                    Assert.Empty(FacebookGraph.Feeds);
                    Assert.True(bonus.IsActive(), "the bonus message asks to log in with the profile's account");
                    Assert.Equal("gfp", bonus.GiftId);
                    Assert.Contains("Label (x:170, y:170, w:460, h:120) \"This profile belongs to Test User1 on Facebook. Log in again?\"", output);
                }
            }
        }

        [Fact]
        public void J22_J24_J36_J43_MiniModesLeadToACalendarTrackThatTrainingActivatesAndItsRaceHasTheScenesObjects()
        {
            var server = new GameServer.GhostServer();
            System.DateTime start = System.DateTime.UtcNow.AddDays(-0.5);
            // The calendar window opens half a day before now and closes half a day after it, so
            // the track is open during the run no matter what time the test starts.
            server.AddCalendarTrack("WorldCupMobile", 2, 1, 0, true, start, start.AddDays(1), "Wengen");
            string output = PluginBootTests.RunOnDevice(server, "device-track-activation.txt", 200);

            Assert.Contains("StateGameMobileMenuTrackSelection: added StateGameMenuActivateSingleTrack", output);
            // A count of exactly 1 shows that activating the track granted it once.
            Assert.Equal(1, State.Get<IabManager>().Inventory.GetItemCounts().GetCount("Wengen"));  // activated: granted
            ModeGameRace race = State.Get<ModeGameRace>();
            Assert.Equal("Wengen", race.CurrentTrackName);
            Assert.Equal(0f, State.Get<SoundGroupManager>().GetVolume(SoundGroupManager.SoundGroup.MUSIC));
            // Max throws on an empty sequence, so a scene without a "Ski" sound group fails here
            // before the volume check.
            float ski = ((ScriptSoundGroup[])UnityEngine.Object.FindObjectsOfType(typeof(ScriptSoundGroup))).Where(g => g.name == "Ski").Max(g => g.AudioSource.volume);
            Assert.True(ski > 0f, "the music off leaves the skier's sounds");
            // GameObject.Find returns null when the object is missing, and the test then fails
            // with a NullReferenceException.
            Assert.NotNull(UnityEngine.GameObject.Find("HudIgaRace").GetComponent<UnityEngine.MeshRenderer>().sharedMaterial.mainTexture);  // the race's ad
            Assert.DoesNotContain("Hud not found", output);  // HudAds and Hud
            Assert.True(race.RaceWorld.DelegateSetCamera(Skiing.CameraRig.CameraType.CAM_HELICOPTER));
        }

        [Fact]
        public void J34_TheShopsMegapackShowsBuyAndRestoreAsksTheStore()
        {
            string output = PluginBootTests.RunOnDevice(new GameServer.GhostServer(), "shop-restore.txt", 90);

            // The match begins at "h:45)" so the button's position can change without breaking it;
            // only its height and caption are fixed.
            Assert.Contains("h:45) \"megapack\"", output);  // its Buy button, captioned with the product
            Assert.Contains("plug-in AppStore: restore", output);
            Assert.True(State.Get<StateIab>().IsActive());
        }

        [Fact]
        public void J34_AfterAPurchaseInTheRaceShopItsWalletRunsToTheNewCountWithoutReopeningTheShop()
        {
            var server = new GameServer.GhostServer();
            server.AddPlayer("Anna", Global.EncodeValue("a1"));
            System.DateTime start = System.DateTime.UtcNow.AddDays(-0.5);
            server.AddCalendarTrack("WorldCupMobile", 1, 0, 0, true, start, start.AddDays(1), "Kitzbuehel");
            string output = PluginBootTests.RunOnDevice(server, "device-race-shop.txt", 740);

            // Worked out as 150 starting coins minus 20 for the Helmet, which leaves 130.
            Assert.Equal(130, State.Get<EconomyManager>().GetCoins());  // 150 less the Helmet's 20
            Assert.Contains("Label (x:600, y:550, w:100, h:40) \"130\"", output);  // the wallet, in the shop opened once
        }

        [Fact]
        public void J21_ThePauseMenusBackClosesItsShopOrControlsAndLeavesTheRunOnlyWithNothingOpenOverIt()
        {
            // Player/examples/race-pause-back.txt: Back with nothing open over the pause menu, then over its Shop and its Controls
            string output = PluginBootTests.RunOnDevice(new GameServer.GhostServer(), "race-pause-back.txt", 1000);

            // Counting matches of the regex checks that only the first Back, made with nothing
            // open over the pause menu, cancelled the run; the later Backs only closed the Shop or
            // the Controls.
            Assert.Single(System.Text.RegularExpressions.Regex.Matches(output, "logEvent race_finished;.*reason,cancelled"));  // the first Back
            Assert.DoesNotContain("nothing drawn", output);  // the pause menu showed again for its Controls and Resume
            Assert.Equal("TiltMan", State.Get<ProfileManager>().CurrentProfile.Controls["CurrentScheme"]);  // saved by the Back
            Assert.True(State.Get<StateGameRaceFinished>().IsActive(), "the resumed run finishes");
        }

        [Fact]
        public void J35_AfterAQualificationTheFinishScreensThirdRankingIsTheFacebookRanking()
        {
            var server = new GameServer.GhostServer();
            GameServer.GhostServer.Player anna = server.AddPlayer("Anna", Global.EncodeValue("a1"));
            anna.FacebookId = "100000000000001";
            anna.FacebookName = System.Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes("Test User1"));
            System.DateTime start = System.DateTime.UtcNow.AddDays(-0.5);
            // The window runs from half a day ago to half a day ahead, so the qualification is
            // open when the run starts.
            server.AddCalendarTrack("WorldCupMobile", 1, 1, 0, true, start, start.AddDays(1), "Kitzbuehel");
            string output = PluginBootTests.RunOnDevice(server, "device-race-fb-ranking.txt", 900);

            StateRaceFbRanking ranking = State.Get<StateRaceFbRanking>();
            Assert.True(ranking.WasSuccess);
            // Assert.Single returns the one entry, so its nickname is read from the same call.
            Assert.Equal("Anna", Assert.Single(ranking.RankingFb).Nickname);  // of her and her app friends' accounts, only hers raced
            // The friend list in this request is the one that decides which accounts the Facebook
            // ranking can contain.
            Assert.Contains("command=updatefriendranking&trackid=1&weatherid=0&raceclass=0&fbfriends=(100000000000001,100000000000002,100000000000004)", output);
            Assert.Contains("Label (x:20, y:135, w:50, h:30) \"1\"", output);  // her place, shown by the finish screen
            Assert.Contains("\"Your Facebook friends' ranking\"", output);  // StateRaceFbRanking's message
        }
    }
}
