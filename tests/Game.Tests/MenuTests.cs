using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using App.Core;
using Magic.Game.Common.User;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>J27/J30: the menu screens that build open from the Player start (--state) and are driven by clicks.</summary>
    [Collection("EngineLoop")]
    public class MenuTests
    {
        private readonly List<string> log = new List<string>();

        /// <summary>The log's length once the main menu shows: what a screen logs comes after it.</summary>
        private int booted;

        /// <summary>Boots the game with a fresh user config until the main menu shows.</summary>
        private StateGameMenuMain Boot()
        {
            string assets = RacePlay.Assets;
            Application.dataPath = assets;
            Application.platform = RuntimePlatform.LinuxPlayer;
            Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "menus-" + Path.GetRandomFileName());
            // a standalone player keeps the user config beside its data (ignored by git): each test starts without one
            File.Delete(Path.Combine(assets, "userconfig"));
            Directory.SetCurrentDirectory(Path.GetDirectoryName(assets));
            EngineLoop.Reset();
            StringTable.Destroy();
            EngineLoop.LogWritten += (type, text) => log.Add(type + " " + text);
            EngineLoop.StartScene(typeof(RootNode));
            for (int i = 0; i < 20 && !State.Get<StateGameMenuMain>().IsLateEnabled; i++) EngineLoop.RunFrame();  // until the main menu shows
            Assert.True(State.Get<StateGameMenuMain>().IsLateEnabled);
            booted = log.Count;
            return State.Get<StateGameMenuMain>();
        }

        /// <summary>Boots the game and opens the state as the Player's --state does.</summary>
        private T Open<T>() where T : State
        {
            Boot();
            Assert.True(Player.Program.OpenStateAfterBoot(typeof(T).Name));
            var state = State.Get<T>();
            Frames(2);
            return state;
        }

        private static void Frames(int n)
        {
            for (int i = 0; i < n; i++) EngineLoop.RunFrame();
        }

        /// <summary>No error was logged since the boot (the game server is not run here: its calls giving up are the network's).</summary>
        private void AssertNoErrorSinceBoot()
        {
            Assert.DoesNotContain(log.Skip(booted), l => l.StartsWith("Error") && !l.StartsWith("Error NETWORK|"));
        }

        private static void Click(string text)
        {
            Assert.True(EngineLoop.Click(text), "nothing drawn reads " + text + ":\n" + EngineLoop.GuiText);
            Frames(2);
        }

        [Fact]
        public void J27ExitAsksAndQuitsOnlyWhenConfirmed()
        {
            var menu = Boot();
            Click("Exit"); // the main menu's Exit button
            var exit = State.Get<StateMenuExit>();
            Assert.True(exit.IsActive());
            Assert.Contains("Do you really want to quit?", EngineLoop.GuiText);
            Click("Cancel");
            Assert.False(Application.isQuitting);
            Assert.False(exit.IsActive());
            Assert.DoesNotContain("Do you really want to quit?", EngineLoop.GuiText);


            Assert.True(menu.IsActive());

            // asked again: a new confirmation (it does not re-enter), bound to its new layout
            Click("Exit");
            Assert.Contains("Do you really want to quit?", EngineLoop.GuiText);
            Click("Ok");
            Assert.True(Application.isQuitting);
            AssertNoErrorSinceBoot();
        }

        [Fact]
        public void J27CreditsScrollUpOpenTheTermsAndGoBackByButtonOrBackKey()
        {
            var menu = Boot();
            Click("Credits"); // the main menu's Credits button
            var credits = State.Get<StateMenuCredits>();
            Assert.True(credits.IsActive());
            const string line = "Ski World Cup - made by the Magic team";
            float y = EngineLoop.Gui.First(d => d.Text == line).Position.y;
            Frames(3);
            Assert.True(EngineLoop.Gui.First(d => d.Text == line).Position.y < y);

            Click("Terms");
            Assert.Equal("http://127.0.0.1/agb?lang=en", Application.openedUrl);
            Click("Back");
            Assert.False(credits.IsActive());
            Assert.True(menu.IsActive()); // back in the main menu

            // opened again from the main menu (over it), the back key leaves it for the main menu
            Click("Credits");
            Assert.True(credits.IsActive());
            EngineLoop.KeyDown(KeyCode.Escape);
            Frames(1);
            EngineLoop.KeyUp(KeyCode.Escape);
            Frames(1);
            Assert.False(credits.IsActive());
            Assert.True(menu.IsActive());
            AssertNoErrorSinceBoot();
        }

        [Fact]
        public void J25SettingsOpenInTheMainMenuAndBackOrHomeShowTheMainMenuAgain()
        {
            var menu = Boot();
            Click("Settings");
            var options = State.Get<StateGameOptions>();
            Assert.True(options.IsActive());
            Assert.False(menu.CanvasContent.Visible); // the options take the main menu's content area
            Assert.True(menu.ButtonBack.Visible);
            Click("Back");
            Assert.False(options.IsActive());
            Assert.True(menu.CanvasContent.Visible);
            Assert.False(menu.ButtonBack.Visible);

            Click("Settings");
            Assert.True(options.IsActive());
            Click("Home");
            Assert.False(options.IsActive());
            Assert.True(menu.CanvasContent.Visible);

            // a sub screen with its own menu bar: the track selection's Home leads back to the main menu
            Click("Worldcup");
            var tracks = State.Get<StateGameMenuTrackSelection>();
            Assert.True(tracks.IsActive());
            EngineLoop.MouseDown(150, 15); // its menu bar's Home (no caption)
            EngineLoop.MouseUp(150, 15);
            Frames(3);
            Assert.False(tracks.IsActive());
            Assert.True(menu.IsActive());
            Assert.Contains("Settings", EngineLoop.GuiText);
        }

        [Fact]
        public void J27OptionsSwitchTheSoundGroupsAndSaveThemAndHelpShowsTheMainMenusQuickHelp()
        {
            var menu = Boot();
            Click("Settings");
            Click("Sound"); // the ambience group: on (no entry) -> off
            Assert.Contains("Box (x:520, y:130, w:30, h:30)", EngineLoop.GuiText); // a fresh config's Music shows on
            Click("Music"); // the music group: on (1 in the app config) -> off
            var sounds = State.Get<SoundGroupManager>();
            Assert.Equal(0f, sounds.GetVolume(SoundGroupManager.SoundGroup.AMBIENCE));
            Assert.Equal(0f, sounds.GetVolume(SoundGroupManager.SoundGroup.MUSIC));
            Click("Back"); // the options close and save the user config
            State.Get<UserConfigManager>().MarkForReload();
            var volumes = State.Get<UserConfigManager>().Config.SoundVolumes;
            Assert.Equal(0f, volumes.Find(v => v.Id == "AMBIENCE").Value);
            Assert.Equal(0f, volumes.Find(v => v.Id == "MUSIC").Value);

            Click("Help");
            var help = State.Get<StateMenuQuickHelp>();
            Assert.True(help.IsActive());
            Assert.Contains("Choose a race, or log in to race online.", EngineLoop.GuiText);
            Click("Ok");
            Assert.False(help.IsActive());
            Assert.True(menu.IsActive());
            AssertNoErrorSinceBoot();
        }

        [Fact]
        public void J30RateAppPromptPostponesOrDisablesAndClosesEachTime()
        {
            var rate = Open<StateGameRateApp>();
            var config = (XmlGameUserConfig)State.Get<UserConfigManager>().Config;
            Assert.Equal(1, config.RateDialog.AppStarts);
            Click("Later");
            Assert.False(rate.IsActive());
            Assert.Equal(1, config.RateDialog.Later);
            Assert.Equal(0, config.RateDialog.AppStarts);

            // opened again: a new prompt (it does not re-enter), bound to its new layout
            Assert.NotSame(rate, State.Get<MagicApplication>().OpenState<StateGameRateApp>());
            Frames(2);
            Click("Rate now");
            Assert.False(config.RateDialog.Enabled);
            Assert.Equal("http://127.0.0.1/rate?app=com.magic.skigame&platform=StandaloneLinux", Application.openedUrl);
            Assert.Contains("Log Application.OpenURL http://127.0.0.1/rate?app=com.magic.skigame&platform=StandaloneLinux", log);  // the Player prints it
            Assert.False(State.Get<RateAppManager>().ShouldShowRating());
            // what was saved is read back on the next start
            State.Get<UserConfigManager>().MarkForReload();
            Assert.False(((XmlGameUserConfig)State.Get<UserConfigManager>().Config).RateDialog.Enabled);
        }

        [Fact]
        public void RatingShowsAfterTheFibonacciCountOfStartsWhichGrowsWithEachPostponement()
        {
            Open<StateGameMenuFullVersion>();
            var manager = State.Get<RateAppManager>();
            var config = (XmlGameUserConfig)State.Get<UserConfigManager>().Config;
            config.RateDialog.AppStarts = 6;
            manager.A();
            Assert.True(manager.ShouldShowRating()); // 7 starts, never postponed
            manager.PostponeRating();
            config.RateDialog.AppStarts = 12;
            manager.A();
            Assert.False(manager.ShouldShowRating()); // postponed once: 7 + 7 = 14 starts
            config.RateDialog.AppStarts = 13;
            manager.A();
            Assert.True(manager.ShouldShowRating());
        }

        [Fact]
        public void J30FullVersionOpensTheStoreAndCancelCloses()
        {
            var full = Open<StateGameMenuFullVersion>();
            Click("To the store");
            Assert.Equal("http://127.0.0.1/store?app=com.magic.skigame&platform=StandaloneLinux", Application.openedUrl);
            Assert.Contains("Log Application.OpenURL http://127.0.0.1/store?app=com.magic.skigame&platform=StandaloneLinux", log);
            Assert.True(full.IsActive());
            Click("Cancel");
            Assert.False(full.IsActive());
            Assert.DoesNotContain("To the store", EngineLoop.GuiText);
        }

        [Fact]
        public void TheLocationScreenDrawsTheEditionsFlags()
        {
            var location = Open<StateGameMenuLocation>();
            Assert.Contains("Box (x:100, y:80, w:120, h:80)", EngineLoop.GuiText);  // an image draws only with its texture
            Assert.Contains("Box (x:240, y:80, w:120, h:80)", EngineLoop.GuiText);
            Click("Ok");
            Assert.False(location.IsActive());
        }

        [Fact]
        public void J27ScreensWithoutACallerOpenByStateDrawTheirTextsAndTheSponsoredSkiAndSplashClose()
        {
            // the menu help pages through the string table (no button of it closes it: first-commit)
            Open<StateGameMenuHelp>();
            Assert.Contains("Tilt your device to steer and ski through every gate.", EngineLoop.GuiText);
            Click("Next");
            Assert.Contains("Log in to race the qualification and to duel your friends.", EngineLoop.GuiText);
            Click("Previous");
            Assert.Contains("Racing", EngineLoop.GuiText);

            Assert.True(Player.Program.OpenStateAfterBoot("StateGameMobileRaceBuyCredits"));
            Frames(2);
            Assert.Contains(EngineLoop.Gui, d => d.Kind == "Button" && d.Text == "Repair");
            Assert.Contains(EngineLoop.Gui, d => d.Kind == "Button" && d.Text == "Shop");

            var won = State.Get<StateGameMobileRaceSponsoredSki>();
            Assert.True(Player.Program.OpenStateAfterBoot("StateGameMobileRaceSponsoredSki"));
            Frames(2);
            Assert.Contains("You won a pair of sponsored skis!", EngineLoop.GuiText);
            Click("Ok");
            Assert.False(won.IsActive());

            var splash = State.Get<StateGameInitSplashAnimator>();
            Assert.True(Player.Program.OpenStateAfterBoot("StateGameInitSplashAnimator"));
            Frames(3);
            Assert.Contains(EngineLoop.Gui, d => d.Kind == "Texture" && d.Texture == "Splash01");
            Frames(160); // the first image fades in, shows and fades out (3 s); the second fades in
            Assert.Contains(EngineLoop.Gui, d => d.Kind == "Texture" && d.Texture == "Splash02");
            EngineLoop.MouseDown(500, 500);
            EngineLoop.MouseUp(500, 500);
            Frames(2);
            Assert.False(splash.IsActive());
            Assert.Equal(UnityEngine.Color.white, UnityEngine.GUI.color); // the colour from before the splash, not a faded one
            AssertNoErrorSinceBoot();
        }

        [Fact]
        public void ErrorReentersTheSameStateWithItsNewLayoutAndTheMenuBarComesBackWhenHelpCloses()
        {
            var error = Open<StateError>();
            Assert.True(error.CanvasMenuBar.Visible);
            var help = error.OpenState<StateMenuQuickHelp>();
            Frames(2);
            Assert.Contains("Read the error, then press Ok.", EngineLoop.GuiText);
            Assert.False(error.CanvasMenuBar.Visible);
            Click("Ok");
            Assert.False(help.IsActive());
            Assert.True(error.CanvasMenuBar.Visible);

            Click("Ok");
            Assert.False(error.IsActive());
            // reentered, the same state binds the controls of its new layout
            Assert.Same(error, State.Get<MagicApplication>().OpenState<StateError>());
            Frames(2);
            Click("Ok");
            Assert.False(error.IsActive());
            AssertNoErrorSinceBoot();
        }

        [Fact]
        public void J33TheMainMenusAchievementsListTheAchievementsWithTheirProgressAndBackEscapeAndHomeReturn()
        {
            var server = new GameServer.GhostServer();
            server.AddPlayer("Anna", Global.EncodeValue("a1"));  // as the Player's run: --player Anna a1
            var shown = new Dictionary<int, string>();
            RacePlay.BootAndPlay("menu-achievements.txt", 201, frame => shown[frame] = EngineLoop.GuiText, server);

            Assert.Contains("\"Distance in the sun Bronze\"", shown[149]);  // the first entry, the collectible, and its value
            Assert.Contains("\"0.00 km skied\"", shown[149]);
            Assert.Contains("\"Kitzbühel\"", shown[151]);                  // a tap on the second icon: the track's entry
            Assert.Contains("\"Best place: ?\"", shown[151]);
            Assert.Contains("\"Kitzbühel\"", shown[156]);                  // a tap between the rows selects nothing
            Assert.Contains("\"Battlesome\"", shown[161]);                 // the seventh icon: a triggered achievement's progress
            Assert.Contains("\"0 x\"", shown[161]);
            foreach (int back in new[] { 166, 186, 196 })                 // the bar's Back, Escape, the bar's Home
            {
                Assert.Contains("\"Worldcup\"", shown[back]);            // the main menu's content again, no entry's name
                Assert.DoesNotContain("Label (x:500, y:180", shown[back]);
            }
            Assert.Contains("\"Music\"", shown[171]);                    // whose Settings then opens the options
            Assert.Contains("\"Music\"", shown[201]);
            Assert.False(State.Get<StateGameAchievements>().IsActive());
        }

        [Fact]
        public void J18TheRaceStartMenusSkiSettingsAreKeptForTheRun()
        {
            string sum = null;
            RacePlay.BootAndPlay("race-ski.txt", 440, frame => { if (frame == 39) sum = EngineLoop.GuiText; });

            Assert.Contains("\"Sum: 99 of 100\"", sum);                    // carve + twice, speed - once
            Assert.False(State.Get<StateGameSki>().IsActive());             // Back closed them
            ModeGameRace race = State.Get<ModeGameRace>();
            Assert.True(State.Get<StateGameRaceFinished>().IsActive(), "the run finished");
            foreach (RaceControls.SkiSettings ski in new[] { race.GetRaceSettings(), race.RaceWorld.GetPlayerSkier().Session.GetTrack() })
            {
                Assert.Equal(72, ski.FirstValue);   // carve
                Assert.Equal(14, ski.SecondValue);  // grip
                Assert.Equal(13, ski.ThirdValue);   // speed
            }
        }

        [Fact]
        public void J12TheGroupEditorsSearchListsTwoPlayersAndAClickAddsOneAndItsMistakesShowTheirMessages()
        {
            var server = new GameServer.GhostServer();
            foreach (string[] player in new[] { new[] { "Anna", "a1" }, new[] { "Bert", "b1" }, new[] { "Berta", "b2" } })
                server.AddPlayer(player[0], Global.EncodeValue(player[1]));
            // network-account.txt logs Anna in; then the editor opens as --state StateEditGroup does and its input plays
            Player.InputScript search = Player.InputScript.Parse(File.ReadAllLines(Path.Combine(Path.GetDirectoryName(RacePlay.Assets), "Player/examples/menu-search-players.txt")));
            var shown = new Dictionary<int, string>();
            RacePlay.BootAndPlay("network-account.txt", 120, frame =>
            {
                if (frame == 50) Assert.True(Player.Program.OpenStateAfterBoot("StateEditGroup"));
                if (frame >= 50) search.Feed(frame - 50 + 7, TextWriter.Null);  // the example's frames as after the boot's frame 6
                shown[frame - 50 + 6] = EngineLoop.GuiText;
            }, server);

            Assert.Contains("\"Enter at least three letters.\"", shown[25]);      // "Be"
            Assert.Contains("\"No player of that name was found.\"", shown[39]);  // "Zed"
            Assert.Contains("Button (x:250, y:60, w:300, h:50) \"Bert\"", shown[55]);  // "Ber": the result list
            Assert.Contains("Button (x:250, y:120, w:300, h:50) \"Berta\"", shown[55]);
            Assert.Contains("\"Berta\"", shown[60]);                                 // her click added her to the group
            Assert.DoesNotContain("\"Bert\"", shown[60]);
            Assert.Contains("command=setgroupplayer&action=immediate&groupid=0&nick=Berta", server.Received);
        }

        [Fact]
        public void J28TheChampionshipsTrackSelectionListsItsTrackAndTrainingRacesIt()
        {
            RacePlay.BootAndPlay("menu-championship.txt", 400, frame => { });

            Assert.Equal(TrackGroup.CHAMPIONSHIP, ((XmlGameUserConfig)State.Get<UserConfigManager>().Config).TrackGroup);
            ModeGameRace race = State.Get<ModeGameRace>();
            Assert.Equal("Kitzbuehel", race.CurrentTrackName);
            Assert.True(race.IsTraining);
            Assert.True(State.Get<StateGameRaceFinished>().IsActive(), "the finish screen shows");
        }
    }
}
