using System;
using System.IO;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>The application's mode switching (the framework of J2) and the loading that a mode opens.</summary>
    [Collection("EngineLoop")]
    public class AppTests
    {
        /// <summary>
        /// This is an empty mode used at level 0.
        /// </summary>
        public class BaseMode : State
        {
        }

        /// <summary>
        /// This mode counts its Cleanup calls and keeps the name it is told on a mode change.
        /// </summary>
        public class OverlayMode : State
        {
            public int CleanedUp;
            public string LastMode;
            public override void Cleanup() { CleanedUp++; }
            protected override void OnModeChanged(string mode) { LastMode = mode; }
        }

        private static MagicApplication Boot()
        {
            Application.dataPath = RacePlay.Assets;
            Application.platform = RuntimePlatform.LinuxPlayer;
            // The player reads package.xml from its working folder.
            Directory.SetCurrentDirectory(Path.GetDirectoryName(Application.dataPath));  // package.xml's folder
            EngineLoop.Reset();
            EngineLoop.StartScene(typeof(RootNode));
            EngineLoop.RunFrame();
            for (int i = 0; i < 20 && !State.Get<StateGameMenuMain>().IsLateEnabled; i++) EngineLoop.RunFrame();  // until the main menu shows
            return State.Get<MagicApplication>();
        }

        [Fact]
        public void GotoModeLeavesTheModesFromItsLevelUpAndKeepsTheOnesBelow()
        {
            MagicApplication app = Boot();
            BaseMode play = app.GotoMode<BaseMode>(0);
            OverlayMode overlay = app.GotoMode<OverlayMode>(1);  // over the play mode
            Assert.True(play.IsActive() && overlay.IsActive());
            // The mode change passes the type's name.
            Assert.Equal(typeof(OverlayMode).Name, overlay.LastMode);

            Assert.Same(play, app.GotoMode<BaseMode>(0));  // back to the bottom: the overlay is cleaned up and leaves
            Assert.Equal(1, overlay.CleanedUp);
            Assert.False(overlay.IsActive());
            Assert.Null(overlay.Parent);
            Assert.True(play.IsActive());  // the same mode is not restarted
            Assert.Same(app, play.Parent);
        }

        [Fact]
        public void LoadingLeavesItsParentWhenDoneUnlessTheModeKeepsIt()
        {
            MagicApplication app = Boot();
            BaseMode play = app.GotoMode<BaseMode>(0);
            StateLoading loading = play.OpenState<StateLoading>();
            // At most 20 frames, so a loading that never ends fails the assert instead of hanging.
            for (int i = 0; i < 20 && !loading.IsLoaded(); i++) EngineLoop.RunFrame();
            Assert.True(loading.IsLoaded());
            Assert.Null(loading.Parent);  // done: it left the mode, which heard of it

            loading = play.OpenState<StateLoading>();
            loading.RemoveParent = false;  // the mode closes the loading screen itself (as ModePlay.ReturnToModeMenu does)
            for (int i = 0; i < 20 && !loading.IsLoaded(); i++) EngineLoop.RunFrame();
            Assert.Same(play, loading.Parent);
            Assert.True(loading.IsActive());
        }

        [Fact]
        public void J2_TheTrackSelectionStartsThePlayModeWhichGoesBackToTheMenuMode()
        {
            MagicApplication app = Boot();
            ModeMenu menu = State.Get<ModeMenu>();
            ModePlay play = State.Get<ModePlay>();
            var modes = new System.Collections.Generic.List<string>();
            Action toPlay = menu.GotoModePlayAction, toMenu = play.GotoModeMenuAction;
            // Each switch records which mode is active at that moment; "?" marks any other state,
            // so the sequence assert fails on it.
            menu.GotoModePlayAction = () => { modes.Add(menu.IsActive() ? "menu" : "?"); toPlay(); };
            play.GotoModeMenuAction = () => { modes.Add(play.IsActive() && !menu.IsActive() ? "play" : "?"); toMenu(); modes.Add(menu.IsActive() && !play.IsActive() ? "menu" : "?"); };
            Player.InputScript input = Player.InputScript.Parse(File.ReadAllLines(Path.Combine(Path.GetDirectoryName(Application.dataPath), "Player/examples/menu-play-menu.txt")));
            // Script frames are absolute, so the run starts at the frame after the boot's last
            // one.
            for (int frame = Time.frameCount + 1; frame <= 30; frame++)
            {
                // Events are fed before the frame runs, so the frame sees them.
                input.Feed(frame, TextWriter.Null);
                EngineLoop.RunFrame();
            }
            Assert.Equal(new[] { "menu", "play", "menu" }, modes);
            Assert.IsType<ModeGameMobileRace>(play);  // the game's race, not the validator's mode
            Assert.Same(app, menu.Parent);
            Assert.True(State.Get<StateGameMenuMain>().IsActive());  // the main menu again
        }

        [Fact]
        public void InputWhileFeedsTheEventsOfItsOwnFrameOnceItPassesAndReleasesTheKeysItHeld()
        {
            Boot();
            string shown = EngineLoop.GuiText.Split('\n')[0];  // a draw call of the booted screen: the "while" waits on it
            // All three lines belong to frame 1; F2 waits behind the "while".
            Player.InputScript input = Player.InputScript.Parse(new[] { "1 key F1", "1 while " + shown, "1 key F2" });
            string[] guis = { shown, "", "", "" };  // frame 2 no longer shows it: the frames after count from there
            var held = new System.Collections.Generic.List<string>();
            for (int frame = 1; frame <= 4; frame++)
            {
                input.Feed(frame, TextWriter.Null);
                EngineLoop.RunFrame();
                // The frame's drawn text goes to the script after the frame, so the "while" can
                // see whether its text is still shown.
                input.Drawn(guis[frame - 1]);
                held.Add((Input.GetKey(KeyCode.F1) ? "F1" : "") + (Input.GetKey(KeyCode.F2) ? "F2" : ""));
            }
            Assert.Equal(new[] { "F1", "F1", "F1F2", "" }, held);  // F2 after the hold, and both released
        }
    }
}
