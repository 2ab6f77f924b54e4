using System;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>J23/J24: the controls, the race camera and the HUD during a race started from the main menu.</summary>
    [Collection("EngineLoop")]
    public class RaceControlTests
    {
        // boots to the main menu as the Player does, then feeds Player/examples/race-controls.txt up to the frame `last`
        private static void BootAndRace(int last, Action<int> eachFrame)
        {
            RacePlay.BootAndPlay("race-controls.txt", last, eachFrame);
        }

        [Fact]
        public void J23_TiltAndThrottleFromTheInputSteerThePlayersSkierAndAreRecordedInHisRound()
        {
            // NaN stays if a frame is never reached, and then both the range check and the "> 3"
            // check fail.
            float xBeforeTilt = float.NaN, xAfterTilt = float.NaN;
            BootAndRace(300, frame =>
            {
                ModeGameRace r = State.Get<ModeGameRace>();
                // Frame 239 is sampled before the tilt and 300 after it. Other frames are ignored.
                if (frame == 239) xBeforeTilt = r.RaceWorld.GetPlayerSkier().PhysicsSettings.GetPosition().X;
                if (frame == 300) xAfterTilt = r.RaceWorld.GetPlayerSkier().PhysicsSettings.GetPosition().X;
            });

            ModeGameRace race = State.Get<ModeGameRace>();
            Assert.Equal("TiltAuto", ((App.Controls.ControlSchemeManager)race.LiveControls).ResetSent().name);  // a first start's scheme
            // the tilt (x 0.25, twice at the default sensitivity) is the analog steering, the up key the throttle, both recorded
            // into the player's round at the step the race world ran next
            var events = race.RaceWorld.GetPlayerSkier().Session.CurrentRound().keyEvents.GetEvents();
            var steer = events.Find(e => e.Key == (int)Skiing.ControlInputBase.Controls.STEERING_ANALOG && e.Value != 0f);
            var throttle = events.Find(e => e.Key == (int)Skiing.ControlInputBase.Controls.THROTTLE && e.Value != 0f);
            // 0.25 tilt times 2 at the default sensitivity gives 0.5, compared to 3 decimal
            // places.
            Assert.Equal(0.5f, steer.Value, 3);
            Assert.Equal(1f, throttle.Value);
            // Both inputs must land in the same recorded step, and a step after the first.
            Assert.True(steer.Frame > 0 && steer.Frame == throttle.Frame);
            Assert.InRange(xBeforeTilt, -0.1f, 0.1f);  // straight down the slope's middle (+z) until the tilt
            Assert.True(xAfterTilt > 3f, "the skier turns right: x " + xAfterTilt);
        }

        [Fact]
        public void J24_TheHudsCameraButtonSwitchesTheFollowCameraToFirstPersonAndBackAndTheHudShowsTheSpeed()
        {
            var seen = new System.Collections.Generic.List<string>();
            BootAndRace(230, frame =>
            {
                ModeGameRace r = State.Get<ModeGameRace>();
                // Only these three frames are checked. The expected list below relies on exactly
                // these frames.
                if (frame != 149 && frame != 170 && frame != 230) return;
                Vector3 cam = r.RaceWorld.CameraObject.transform.position;
                Achievements.Vec3 skier = r.RaceWorld.GetPlayerSkier().PhysicsSettings.GetPosition();
                bool firstPerson = r.RaceWorld.GetRaceUiCameraRig().IsFirstPersonActive;
                Assert.Equal(firstPerson, (State.Get<UserConfigManager>().Config as XmlGameUserConfig).FirstPerson);  // kept for the next race
                if (firstPerson) Assert.True(Vector3.Distance(cam, new Vector3(skier.X, skier.Y, skier.Z)) < 2f);  // at the skier's eyes
                else Assert.True(cam.z < skier.Z - 5f && cam.y > skier.Y + 3f);  // the follow camera: behind and above him
                seen.Add(frame + (firstPerson ? " first person" : " follow"));
            });
            Assert.Equal(new[] { "149 follow", "170 first person", "230 follow" }, seen);

            // the HUD shows the player's speed in km/h
            int kmh = (int)Mathf.Abs(State.Get<ModeGameRace>().RaceWorld.GetPlayerSkier().GetSpeed() * 3.6f);
            Assert.True(kmh > 20);
            Assert.Contains("\"" + kmh + " km/h\"", EngineLoop.GuiText);
        }

        [Fact]
        public void J23_TheStartMenusControlsClosedThenStartTheRunRacesToItsFinishAndTheReplayShowsItsSpeed()
        {
            bool finished = false, replaySpeed = false;
            var drawn = new System.Collections.Generic.HashSet<string>();
            RacePlay.BootAndPlay("race-start-controls.txt", 530, frame =>
            {
                foreach (GuiDraw d in EngineLoop.Gui) drawn.Add(d.Texture);
                ModeGameRace r = State.Get<ModeGameRace>();
                // The |= keeps a finish seen in any frame. The replay's own finish is not counted.
                finished |= !r.IsReplay && State.Get<StateGameRaceFinished>().IsActive();
                replaySpeed |= r.IsReplay && EngineLoop.GuiText.Contains("\"1x\"");
            });
            Assert.True(finished, "the run after the Controls races to its finish");
            Assert.True(replaySpeed, "its replay shows \"1x\"");
            Assert.Contains("LoadingBarDh", drawn);     // the textures that the code loads by a built name: the track selection's
            Assert.Contains("Scheme_TiltAuto", drawn);  // discipline, the control settings' first scheme (an image draws only with its texture)
        }

        [Fact]
        public void J21_J23_ThePauseMenusControlsOpenTheControlSettingsAHeldTapClosesThemWithoutARestartAndTheResumedRunFinishes()
        {
            bool controls = false, closed = false, finished = false;
            RacePlay.BootAndPlay("race-pause-controls.txt", 800, frame =>
            {
                controls |= State.Get<StateGameMobileRaceControls>().IsActive() && EngineLoop.GuiText.Contains("HorizontalSlider");
                // the tap held 175-177 above the pause menu's Restart closes the controls; the race stays paused, not restarted
                if (frame == 178) closed = !State.Get<StateGameMobileRaceControls>().IsActive() && State.Get<StateGameRacePaused>().IsActive();
                finished |= State.Get<StateGameRaceFinished>().IsActive();
            });
            Assert.True(controls, "the pause menu's Controls open the control settings");
            Assert.True(closed, "the held tap closes them and does not restart the race");
            Assert.True(finished, "the resumed run finishes");
        }

        [Fact]
        public void J21_OneEscapeDuringALiveRunPausesItThePauseMenuStaysAndTheNextEscapeResumesIt()
        {
            // Player/examples/race-escape.txt: Escape at 200 and at 260 during the training run
            var seen = new System.Collections.Generic.List<string>();
            bool finished = false;
            RacePlay.BootAndPlay("race-escape.txt", 600, frame =>
            {
                string now = State.Get<StateGameRaceResume>().IsActive() ? "resume" : State.Get<StateGameRacePaused>().IsActive() ? "paused" : null;
                // Only changes of state are recorded. A resume before frame 260 would appear as
                // plain "resume" and fail the sequence check.
                if (now != null && (seen.Count == 0 || !seen[seen.Count - 1].StartsWith(now))) seen.Add(now + (frame < 260 ? "" : " at 260"));
                finished |= State.Get<StateGameRaceFinished>().IsActive();
            });
            Assert.Equal(new[] { "paused", "resume at 260" }, seen);  // the first press pauses and the pause menu stays until the second
            Assert.True(finished, "the resumed run finishes");
        }

        [Fact]
        public void J21_J23_TheBackKeyOverThePauseMenusControlsClosesThemSavingTheSchemeAndTheNextResumes()
        {
            // Player/examples/race-pause-escape.txt: twice the pause menu's Controls, a swipe each, closed by Escape
            var seen = new System.Collections.Generic.List<string>();
            var saved = new System.Collections.Generic.List<string>();
            var exceptions = new System.Collections.Generic.List<string>();
            bool wasOpen = false, finished = false;
            Action<LogType, string> onLog = (type, text) => { if (type == LogType.Exception) exceptions.Add(text); };
            // The handler is removed in finally, so later tests in the shared engine loop do not
            // add to this list.
            EngineLoop.LogWritten += onLog;
            try
            {
                RacePlay.BootAndPlay("race-pause-escape.txt", 900, frame =>
                {
                    bool open = State.Get<StateGameMobileRaceControls>().IsActive();
                    // On the frame the controls close, the saved scheme is read from the current
                    // profile.
                    if (wasOpen && !open) saved.Add(State.Get<ProfileManager>().CurrentProfile.Controls["CurrentScheme"]);
                    wasOpen = open;
                    string now = open ? "controls" : State.Get<StateGameRaceResume>().IsActive() ? "resume" : State.Get<StateGameRacePaused>().IsActive() ? "paused" : null;
                    // Repeated frames of one state collapse into a single entry, so the list holds
                    // transitions only.
                    if (now != null && (seen.Count == 0 || seen[seen.Count - 1] != now)) seen.Add(now);
                    finished |= State.Get<StateGameRaceFinished>().IsActive();
                });
            }
            finally { EngineLoop.LogWritten -= onLog; }
            Assert.Equal(new[] { "paused", "controls", "paused", "resume", "paused", "controls", "paused", "resume" }, seen);
            Assert.Equal(new[] { "TiltMan", "Digital" }, saved);  // each Escape saves the scheme that its swipe showed
            Assert.True(finished, "the resumed run finishes");
            Assert.Empty(exceptions);
        }

        [Fact]
        public void J21_J23_TheControlSettingsOpenedAgainInOneRaceEachDrawTheSchemesTakeASwipeAndSaveItAndTheRaceFinishes()
        {
            // Player/examples/race-controls-again.txt: the start menu's Controls, then twice the pause menu's, in one race
            var saved = new System.Collections.Generic.List<string>();
            var drawnAt = new System.Collections.Generic.HashSet<int>();
            var exceptions = new System.Collections.Generic.List<string>();
            int openings = 0;
            bool wasOpen = false, finished = false;
            Action<LogType, string> onLog = (type, text) => { if (type == LogType.Exception) exceptions.Add(text); };
            EngineLoop.LogWritten += onLog;
            try
            {
                RacePlay.BootAndPlay("race-controls-again.txt", 1000, frame =>
                {
                    bool open = State.Get<StateGameMobileRaceControls>().IsActive();
                    if (open && !wasOpen) openings++;
                    // Openings are counted on the rising edge. The set records each opening once,
                    // however many frames draw a scheme.
                    if (open && System.Linq.Enumerable.Any(EngineLoop.Gui, d => d.Texture != null && d.Texture.StartsWith("Scheme_"))) drawnAt.Add(openings);
                    if (wasOpen && !open) saved.Add(State.Get<ProfileManager>().CurrentProfile.Controls["CurrentScheme"]);
                    wasOpen = open;
                    finished |= State.Get<StateGameRaceFinished>().IsActive();
                });
            }
            finally { EngineLoop.LogWritten -= onLog; }
            // All three openings in one race must draw the scheme images, not only the first.
            Assert.Equal(new[] { 1, 2, 3 }, drawnAt);  // each opening draws the schemes
            Assert.Equal(new[] { "TiltMan", "Digital", "TiltMan" }, saved);  // each close saves the scheme that its swipe showed
            Assert.True(finished, "the resumed run finishes");
            Assert.Empty(exceptions);
        }

        [Fact]
        public void J23_J8_TheStartMenusControlsOpenedAgainDrawTheSliderAndCameraTiltWhileTheStartMenuIsHiddenAndSaveTheSchemeChosen()
        {
            // Player/examples/race-start-controls-again.txt: the start menu's Controls four times, closed by a tap or Escape;
            // with Digital shown (no slider) the clicks on Start, Avatar and Settings open nothing
            var saved = new System.Collections.Generic.List<string>();
            var sliderAt = new System.Collections.Generic.HashSet<int>();
            var menuLiveAt = new System.Collections.Generic.HashSet<int>();
            int openings = 0;
            bool wasOpen = false, startMenuLeft = false, menuShownAgain = false;
            RacePlay.BootAndPlay("race-start-controls-again.txt", 372, frame =>
            {
                bool open = State.Get<StateGameMobileRaceControls>().IsActive();
                if (open && !wasOpen) openings++;
                if (open && EngineLoop.GuiText.Contains("HorizontalSlider") && EngineLoop.GuiText.Contains("\"Camera tilt\"")) sliderAt.Add(openings);
                // The menu counts as drawn when any of its three button labels appears in this
                // frame's GUI.
                bool menuDrawn = System.Linq.Enumerable.Any(EngineLoop.Gui, d => d.Text == "Start" || d.Text == "Avatar" || d.Text == "Settings");
                if (open && menuDrawn) menuLiveAt.Add(openings);
                if (wasOpen && !open) saved.Add(State.Get<ProfileManager>().CurrentProfile.Controls["CurrentScheme"]);
                wasOpen = open;
                // Frames before 30 and from 370 on are not checked for leaving the start menu.
                if (frame >= 30 && frame < 370)
                    startMenuLeft |= !State.Get<StateGameRaceStartMenu>().IsActive()
                        || System.Linq.Enumerable.Any(State.Get<StateGameRaceStartMenu>().ChildList, c => c is StateGameAvatar || c is StateGameOptions);
                // By frame 365 the controls are closed and the start menu's buttons are drawn
                // again.
                if (frame == 365) menuShownAgain = !open && menuDrawn;
            });
            // The fourth opening shows Digital, which draws no slider.
            Assert.Equal(new[] { 1, 2, 3 }, sliderAt);  // Digital, the fourth, has no slider
            Assert.Empty(menuLiveAt);  // the start menu's buttons are hidden under each opening
            // Digital is saved twice because the fourth opening closes with Digital still shown.
            Assert.Equal(new[] { "TiltAuto", "TiltMan", "Digital", "Digital" }, saved);  // each close saves the scheme shown
            Assert.False(startMenuLeft, "the clicks on the hidden Start, Avatar and Settings open nothing");
            Assert.True(menuShownAgain, "Escape shows the start menu again");
        }
    }
}
