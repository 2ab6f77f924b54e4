using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using App.Core;
using Magic.Gui.Unity.Reader;
using Networking;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>J8: a state's mxml layout loads, draws, binds and takes clicks; controls keep their rules; J9: swipe, fade, HSB colour.</summary>
    [Collection("EngineLoop")]
    public class GuiTests
    {
        /// <summary>
        /// Holds every log line from every boot in this test. Only the entries from index booted on
        /// belong to the opened state.
        /// </summary>
        private readonly List<string> log = new List<string>();

        /// <summary>The log's length once the main menu shows: what the opened state logs comes after it.</summary>
        private int booted;

        /// <summary>Boots RootNode as the Player does and, once the boot has loaded its bundles, opens the state as a child of the root.</summary>
        private T BootAndOpen<T>() where T : State
        {
            string assets = RacePlay.Assets;
            Application.dataPath = assets;
            Application.platform = RuntimePlatform.LinuxPlayer;
            Directory.SetCurrentDirectory(Path.GetDirectoryName(assets));
            EngineLoop.Reset();
            EngineLoop.LogWritten += (type, text) => log.Add(type + " " + text);
            EngineLoop.StartScene(typeof(RootNode));
            // Runs at most 20 frames, stopping as soon as the main menu shows.
            for (int i = 0; i < 20 && !State.Get<StateGameMenuMain>().IsLateEnabled; i++) EngineLoop.RunFrame();  // until the main menu shows
            booted = log.Count;
            T state = State.Get<T>();
            // The boot has already entered the main menu, and it is not added to the root a second
            // time.
            if (state.IsEntered) return state; // the main menu itself is open
            ControlNode.GetRoot().AddChild(state);
            // One frame lets the added state enter and lay itself out.
            EngineLoop.RunFrame();
            return state;
        }

        [Fact]
        public void J8_J9_MenuScreensFromTheMainMenuToggleRefuseAnEmptyFieldSelectARadioAndSwipeTheTrackList()
        {
            string assets = RacePlay.Assets;
            Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "gui-" + Path.GetRandomFileName());
            File.Delete(Path.Combine(assets, "userconfig")); // a guest, as MenuTests boot
            // Destroyed so that the application builds a new table for this boot.
            StringTable.Destroy();
            BootAndOpen<StateGameMenuMain>();
            // Two frames per click: one frame's GUI pass runs the handler, and the next frame
            // draws the result.
            Action frames = () => { EngineLoop.RunFrame(); EngineLoop.RunFrame(); };
            Assert.Contains("Button (x:100, y:80, w:280, h:60) \"Worldcup\"", EngineLoop.GuiText); // the main menu from its mxml

            // the options' toggle button: Music's mark moves between on (520) and off (560)
            Assert.True(EngineLoop.Click("Settings"));
            frames();
            // Reads Music's current mark first, because the saved option may start either on or
            // off.
            bool on = EngineLoop.GuiText.Contains("Box (x:520, y:130, w:30, h:30)");
            Assert.True(EngineLoop.Click("Music"));
            frames();
            Assert.Contains("Box (x:" + (on ? 560 : 520) + ", y:130, w:30, h:30)", EngineLoop.GuiText);
            Assert.True(EngineLoop.Click("Back"));
            frames();
            frames();

            // the login screen refuses while its password is empty; both inputs typed, its Login button takes clicks
            Assert.True(EngineLoop.Click("Login"));
            frames();
            Assert.True(EngineLoop.Click("Login"));
            frames();
            var login = State.Get<StateMenuLogin>();
            // A click on the nickname field gives it focus before typing.
            EngineLoop.MouseDown(400, 170); EngineLoop.MouseUp(400, 170);
            EngineLoop.RunFrame();
            EngineLoop.Type("Anna");
            frames();
            Assert.Equal("Anna", login.TextInputNickname.GetCaption());
            // Next stays disabled while the password is empty.
            Assert.False(((Magic.Gui.Unity.Controls.Control)login.ButtonNext).IsEnabledInTree());
            EngineLoop.MouseDown(400, 240); EngineLoop.MouseUp(400, 240);
            EngineLoop.RunFrame();
            EngineLoop.Type("a1");
            frames();
            Assert.True(((Magic.Gui.Unity.Controls.Control)login.ButtonNext).IsEnabledInTree());
            Assert.True(EngineLoop.Click("Back"));
            frames();
            Assert.True(EngineLoop.Click("Back"));
            frames();

            // Worldcup: the track list's radio button Wengen is chosen; a drag moves the swipe list, release snaps it back
            EngineLoop.MouseDown(240, 110); EngineLoop.MouseUp(240, 110);
            // Gives the track selection 30 frames to open.
            for (int i = 0; i < 30; i++) EngineLoop.RunFrame();
            var tracks = State.Get<StateGameMenuTrackSelection>();
            EngineLoop.MouseDown(370, 180); EngineLoop.MouseUp(370, 180);
            frames();
            Assert.Equal("Wengen", tracks.CurrentTrack.Name);
            float rest = tracks.CanvasSwipeContent.GetBounds().x;
            EngineLoop.MouseDown(200, 200);
            EngineLoop.RunFrame();
            EngineLoop.MouseDrag(240, 200);
            EngineLoop.RunFrame();
            EngineLoop.MouseDrag(300, 200);
            EngineLoop.RunFrame();
            float dragged = tracks.CanvasSwipeContent.GetBounds().x;
            // The mouse moved 100 pixels. The list has to have followed by more than half of that.
            Assert.True(dragged > rest + 50f);
            EngineLoop.MouseUp(300, 200);
            for (int i = 0; i < 40; i++) EngineLoop.RunFrame();
            // There is no page before the first, so the release carries the list back by more than
            // 50 pixels.
            Assert.True(tracks.CanvasSwipeContent.GetBounds().x < dragged - 50f); // no page before the first: it snaps back
            Assert.DoesNotContain(log.Skip(booted), l => l.StartsWith("Exception"));
        }

        [Fact]
        public void J9_J26_AfterSwipesOnTheTrackListTheUserMenuOverTheCardsTakesLogoutAndNoCardBeneathTakesTheClick()
        {
            var server = new GameServer.GhostServer();
            server.AddPlayer("Anna", Global.EncodeValue("a1"));
            string track = null;
            RacePlay.BootAndPlay("menu-swipe-user.txt", 305, frame =>
            {
                // The track is recorded on frame 284, one frame before the Logout click, so the
                // two reads can be compared.
                if (frame == 284) track = State.Get<StateGameMenuTrackSelection>().CurrentTrack.Name;  // before Logout (285)
            }, server);
            Assert.True(State.Get<StateConfirm>().IsActive(), "Logout asks its question");
            Assert.Equal(track, State.Get<StateGameMenuTrackSelection>().CurrentTrack.Name);  // the card under Logout took no click
            RacePlay.Quit();
        }

        [Fact]
        public void ConsoleScreenIsDrawnFromItsMxmlAndItsButtonsRunTheStatesHandlers()
        {
            StateConsole console = BootAndOpen<StateConsole>();

            Assert.Contains("Button (x:60, y:738, w:60, h:30) \"Collapse-\"", EngineLoop.GuiText);
            Assert.Contains("StateConsole", console.Text.GetCaption()); // the log ring buffer shows in the bound text
            // Starting at the newest line means a scroll position above zero.
            float newest = console.CanvasText.ScrollPosition.y; // the log list starts at its newest line
            Assert.True(newest > 0f);
            // The click places the mouse over the list, so the wheel turns the list and nothing
            // else.
            EngineLoop.MouseDown(500, 600);
            EngineLoop.MouseUp(500, 600);
            EngineLoop.RunFrame(); // the wheel turns where the mouse is
            EngineLoop.Wheel(-3);
            EngineLoop.RunFrame();
            // the boot's managers keep logging: each frame's update follows the newest line first, then the wheel turns the list back
            Assert.Equal(console.Text.GetBounds().height - console.CanvasText.GetBounds().height - 60f, console.CanvasText.ScrollPosition.y);
            Assert.True(EngineLoop.Click("Collapse-"));
            EngineLoop.RunFrame(); // the click runs the handler in this frame's GUI pass, the next frame draws the caption
            EngineLoop.RunFrame();
            Assert.Contains("\"Collapse+\"", EngineLoop.GuiText);
            Assert.True(EngineLoop.Click("Close")); // its caption from the string table
            EngineLoop.RunFrame();
            EngineLoop.RunFrame();
            Assert.False(console.IsEntered);
            Assert.DoesNotContain("Collapse", EngineLoop.GuiText);
            // no error since the boot (the game server is not run here: its calls giving up are the network's)
            Assert.DoesNotContain(log.Skip(booted), l => l.StartsWith("Error") && !l.StartsWith("Error NETWORK|"));
        }

        [Fact]
        public void ConsoleAtTheLeftAndRightSideTakesTheClicksOfItsFourButtons()
        {
            StateConsole console = BootAndOpen<StateConsole>();
            Action frames = () => { EngineLoop.RunFrame(); EngineLoop.RunFrame(); };
            foreach (KeyCode side in new[] { KeyCode.LeftArrow, KeyCode.RightArrow })
            {
                EngineLoop.KeyDown(side);
                frames();
                EngineLoop.KeyUp(side);
                // The canvas is 250 wide on either side.
                Assert.Equal(250f, console.Canvas.GetBounds().width);  // SetMode: as wide as its bottom height
                // Each caption is read before clicking, because the pass for the first side leaves
                // both toggles flipped.
                bool collapsed = EngineLoop.GuiText.Contains("\"Collapse+\""), wrapped = EngineLoop.GuiText.Contains("\"Wordwrap+\"");
                Assert.True(EngineLoop.Click(collapsed ? "Collapse+" : "Collapse-"));
                frames();
                Assert.True(EngineLoop.Click(wrapped ? "Wordwrap+" : "Wordwrap-"));
                frames();
                // The buttons keep their row. Only their x changes with the side, 60 on the left
                // and 834 on the right.
                Assert.Contains("Button (x:" + (side == KeyCode.LeftArrow ? 60 : 834) + ", y:738, w:60, h:30) \"Collapse" + (collapsed ? "-" : "+") + "\"", EngineLoop.GuiText);
                Assert.Contains("\"Wordwrap" + (wrapped ? "-" : "+") + "\"", EngineLoop.GuiText);
                Global.LogMessage("before Clear at the side " + side);
                Assert.Contains("before Clear", LogRingBuffer.DumpAll(false));
                Assert.True(EngineLoop.Click("Clear"));
                frames();
                Assert.DoesNotContain("before Clear", LogRingBuffer.DumpAll(false));
                // Close sits 130 to the right of Collapse on both sides, and no other control
                // covers it.
                Assert.Contains("Button (x:" + (side == KeyCode.LeftArrow ? 190 : 964) + ", y:738, w:60, h:30) \"Close\"", EngineLoop.GuiText);  // not covered
            }
            Assert.True(EngineLoop.Click("Close"));
            frames();
            Assert.False(console.IsEntered);
        }

        /// <summary>Runs the action in each frame's update of the state (its timer), as a state's UpdateOrdered runs its animators.</summary>
        private static void EveryFrame(State state, Action action)
        {
            // The tick schedules itself again each time it runs. It never stops on its own and
            // keeps running for as long as the state's timer does.
            Action tick = null;
            tick = () => { action(); state.Timer.AddAfterFrames(tick, 1); };
            state.Timer.AddAfterFrames(tick, 1);
        }

        [Fact]
        public void ListSwipesWithMomentumAndAFadeRollsItsCurtainDownAndUp()
        {
            StateConsole console = BootAndOpen<StateConsole>();
            Magic.Gui.Unity.Controls.Canvas list = console.CanvasText;
            // the application's managers log every frame and the list follows its newest line while the log grows:
            // the ring buffer stops recording while the list is swiped, so that only the swipe moves it
            bool recording = App.Core.LogRingBuffer.IsEnabled;
            App.Core.LogRingBuffer.IsEnabled = false;
            try
            {
                SwipeAndFade(console, list);
            }
            finally
            {
                // The restore sits in finally so that a failed assertion still leaves recording as
                // it was.
                App.Core.LogRingBuffer.IsEnabled = recording;
            }
        }

        private static void SwipeAndFade(StateConsole console, Magic.Gui.Unity.Controls.Canvas list)
        {
            // the log list swiped as the licence screen swipes its text: drag, release, momentum, rest
            var swipe = new MomentumSwipeAnimator(list, SwipeAnimatorBase.SwipeAxis.Vertical);
            swipe.Activate();
            EveryFrame(console, swipe.Update);
            Action frame = () => EngineLoop.RunFrame();
            frame();
            EngineLoop.MouseDown(500, 600);
            frame();
            // The origin is taken after the press frame, so the drag alone accounts for the
            // movement.
            float origin = list.ScrollPosition.y;
            EngineLoop.MouseDrag(500, 640);
            frame();
            float dragged = list.ScrollPosition.y;
            Assert.Equal(SwipeAnimatorBase.SwipePhase.Dragging, swipe.Phase);
            Assert.Equal(origin + 30f, dragged); // the 40 pixels moved less the 10 of the direction lock
            EngineLoop.MouseUp(500, 640);
            frame();
            frame();
            // Two frames after the release, the momentum carries the list on.
            Assert.Equal(SwipeAnimatorBase.SwipePhase.Snapping, swipe.Phase);
            Assert.True(list.ScrollPosition.y > dragged);
            // Sixty frames are enough for the momentum to end at rest.
            for (int i = 0; i < 60; i++) frame();
            Assert.Equal(SwipeAnimatorBase.SwipePhase.Idle, swipe.Phase);

            // a curtain (the list) rolled by a button: down in 0.25 s of frames, up again on a press outside it
            var fade = new FadeTransition(console.ButtonCollapse, list);
            fade.Update(true);
            EveryFrame(console, () => fade.Update(false));
            Action fadeFrame = () => EngineLoop.RunFrame();
            Assert.True(EngineLoop.Click("Collapse-"));
            fadeFrame();
            fadeFrame();
            Assert.True(fade.IsTransitioning());
            for (int i = 0; i < 15; i++) fadeFrame();
            Assert.True(fade.IsFadedIn());
            Assert.Equal(518f, list.GetBounds().y);
            EngineLoop.MouseDown(500, 100);
            EngineLoop.MouseUp(500, 100);
            // The press above the list rolls the curtain back up.
            for (int i = 0; i < 16; i++) fadeFrame();
            Assert.True(fade.IsFadedOut());
            Assert.False(list.Visible);

            // an action through the fade waits for the curtain with the state's input blocked
            bool ran = false;
            // Lowers the curtain again, so FadeAndInvoke has a fade to wait for.
            fade.ToggleTarget();
            for (int i = 0; i < 16; i++) fadeFrame();
            fade.FadeAndInvoke(console, () => ran = true);
            Assert.True(console.IsGuiActionKeyBlocked);
            // Sleeps between frames so that real time passes. It gives up after 1000 rounds, about
            // five seconds.
            for (int i = 0; i < 1000 && !ran; i++) { System.Threading.Thread.Sleep(5); fadeFrame(); }
            Assert.True(ran);
            // Input is unblocked again once the action has run.
            Assert.False(console.IsGuiActionKeyBlocked);
        }

        [Fact]
        public void J9_J23_ATapBesideTheRaceControlsSwipeCardBeforeAnySwipeSnapsToTheCard()
        {
            // the user would see the controls' swipe list freeze on an exception after a tap on its empty edge
            StateConsole console = BootAndOpen<StateConsole>();
            Magic.Gui.Unity.Controls.Control layout = GuiReader.LoadGui(console, "StateGameRaceControls");
            layout.GetControlById<Magic.Gui.Unity.Controls.Canvas>("CanvasControl").SetId("ContentTouch"); // a scheme's card, as BuildLayoutForSchemes names it
            console.RootControl.AddChild(layout);
            console.RootControl.RelayoutPending = true;
            console.RootControl.InvokeLayout();
            var swipe = new SwipeAnimator(layout.GetControlById<Magic.Gui.Unity.Controls.Canvas>("CanvasSwipe"));
            swipe.Activate(); // the card moves right by a third of its width: the viewport's left edge is empty
            EveryFrame(console, swipe.Update);
            EngineLoop.RunFrame();
            // The press lands on the viewport's empty left edge, which no card covers.
            EngineLoop.MouseDown(200, 200);
            EngineLoop.RunFrame();
            EngineLoop.MouseUp(200, 200);
            EngineLoop.RunFrame();
            EngineLoop.RunFrame();
            // The tap must leave the swipe snapping to the card rather than stuck in an earlier
            // phase, and no exception may be logged.
            Assert.Equal(SwipeAnimatorBase.SwipePhase.Snapping, ((SwipeAnimatorBase)swipe).Phase);
            Assert.DoesNotContain(log.Skip(booted), l => l.StartsWith("Exception"));
        }

        [Fact]
        public void J23_TheCameraTiltMarkStaysHiddenWhileTiltIsOffAndItsRowFades()
        {
            // the user would see the camera tilt marked on, though it is off, as the race controls fade its row
            StateConsole console = BootAndOpen<StateConsole>();
            var row = GuiReader.LoadGui(console, "StateGameRaceControls").GetControlById<Magic.Gui.Unity.Controls.Canvas>("CanvasCamTilt");
            var camTilt = new Client.ToggleButton(row);
            camTilt.SetOn(false);
            camTilt.SetOpacity(1f); // as StateGameMobileRaceControls.UpdateCamTilt fades it down
            camTilt.SetOpacity(0.5f);
            // The row's button stays visible at half opacity.
            Assert.True(row.GetControlById<Magic.Gui.Unity.Controls.Button>("ButtonCamTilt").Visible);
            // Tilt is off, so the mark stays hidden even after the opacity changes.
            Assert.False(row.GetControlById<Magic.Gui.Unity.Controls.Image>("ImageCamTilt").Visible);
        }

        /// <summary>Controls made by the reader's factories from mxml elements, placed on the open state's layout.</summary>
        private static T Place<T>(StateConsole state, Func<State, System.Xml.XmlNode, Magic.Gui.Unity.Controls.Control> create, string element)
            where T : Magic.Gui.Unity.Controls.Control
        {
            var doc = new System.Xml.XmlDocument();
            // The wrapper declares the mx prefix, since XmlDocument refuses an element whose
            // prefix is not declared.
            doc.LoadXml("<root xmlns:mx='library://ns.adobe.com/flex/mx'>" + element + "</root>");
            var control = (T)create(state, doc.DocumentElement.FirstChild);
            state.RootControl.AddChild(control);
            // A relayout is requested before InvokeLayout, so that the new control gets its bounds
            // now.
            state.RootControl.RelayoutPending = true;
            state.RootControl.InvokeLayout();
            return control;
        }

        [Fact]
        public void RadioButtonsSelectOneOfTheirGroupSliderMovesAndTextInputKeepsItsRules()
        {
            StateConsole console = BootAndOpen<StateConsole>();
            var fast = Place<Magic.Gui.Unity.Controls.RadioButton>(console, Magic.Gui.Unity.Controls.RadioButton.Create,
                "<mx:RadioButton id='RadioFast' x='10' y='10' width='80' height='30' groupName='Speed' selected='true'/>");
            var slow = Place<Magic.Gui.Unity.Controls.RadioButton>(console, Magic.Gui.Unity.Controls.RadioButton.Create,
                "<mx:RadioButton id='RadioSlow' x='100' y='10' width='80' height='30' groupName='Speed'/>");
            var slider = Place<Magic.Gui.Unity.Controls.Slider>(console, Magic.Gui.Unity.Controls.Slider.Create,
                "<mx:HSlider id='SliderVolume' x='10' y='60' width='200' height='20' minimum='0' maximum='10'/>");
            var name = Place<Magic.Gui.Unity.Controls.TextInput>(console, Magic.Gui.Unity.Controls.TextInput.Create,
                "<mx:TextInput id='TextInputNickname' x='10' y='100' width='200' height='30' minChars='3' maxChars='8' constrain='nickname'/>");
            EngineLoop.RunFrame();

            // (140, 25) lies inside RadioSlow, which covers 100 to 180 across and 10 to 40 down.
            EngineLoop.MouseDown(140, 25);
            EngineLoop.MouseUp(140, 25);
            EngineLoop.RunFrame();
            // Selecting one button of the Speed group clears the other.
            Assert.True(slow.GetBottom());
            Assert.False(fast.GetBottom());

            float before = slider.Value;
            // The slider runs from x 10 to 210, so x 160 is (160 - 10) / 200 = 0.75 of the way,
            // which is 7.5 on the 0 to 10 range.
            EngineLoop.MouseDown(160, 70);
            EngineLoop.RunFrame();
            EngineLoop.MouseUp(160, 70);
            EngineLoop.RunFrame();
            Assert.Equal(7.5f, slider.Value, 2);

            // An empty field is below the minChars of 3 and is refused.
            Assert.False(name.GetBottom()); // empty: below its minimum, refused
            EngineLoop.MouseDown(100, 115);
            EngineLoop.MouseUp(100, 115);
            EngineLoop.RunFrame();
            EngineLoop.Type("Ski!");
            EngineLoop.RunFrame();
            // The nickname rule drops the "!", leaving three characters, which meets the minimum.
            Assert.Equal("Ski", name.GetCaption()); // the nickname rule drops what it does not allow
            Assert.True(name.GetBottom());
            EngineLoop.Type("er_World");
            EngineLoop.RunFrame();
            // maxChars is 8, so "Skier_World" is cut to "Skier_Wo".
            Assert.Equal("Skier_Wo", name.GetCaption()); // cut at its maximum
        }

        [Fact]
        public void OptionSelectorStopsAtItsEndsUnlessItWraps()
        {
            StateConsole console = BootAndOpen<StateConsole>();
            var picked = new List<object>();
            // the console's canvas: its first button steps down, its second up
            var selector = new Client.OptionSelector(console.Canvas, new object[] { "Easy", "Medium", "Hard" }, "Hard", (up, index, value) => picked.Add(value));
            Action click = () => { EngineLoop.RunFrame(); EngineLoop.RunFrame(); };

            // "Hard" is the last option, so stepping up does nothing and nothing is reported to
            // the callback.
            Assert.True(EngineLoop.Click("Collapse-")); // up at the end: disabled
            click();
            Assert.Equal(2, selector.SelectedIndex());
            // Steps down from "Hard" to "Medium".
            Assert.True(EngineLoop.Click("Clear"));
            click();
            Assert.Equal(new object[] { "Medium" }, picked);

            selector.SetWrapping(true);
            Assert.True(EngineLoop.Click("Collapse-"));
            click();
            Assert.True(EngineLoop.Click("Collapse-"));
            click();
            // With wrapping on, "Medium" steps up to "Hard" and then past the end round to "Easy".
            Assert.Equal(new object[] { "Medium", "Hard", "Easy" }, picked);
        }

        [Fact]
        public void LayoutBindsEachIdOnceAndAMissingDocumentLoadsNothing()
        {
            StateConsole console = BootAndOpen<StateConsole>();
            Magic.Gui.Unity.Controls.Button first = console.ButtonClear;

            // a second layout does not take over fields that are already bound
            console.SetLayout(GuiReader.LoadGui(console, "StateConsole"));
            Assert.Same(first, console.ButtonClear);
            // The first binding is kept, and the duplicate id is logged.
            Assert.Contains(log, l => l.Contains("StateConsole: ButtonClear specified multiple times!"));

            // A missing document gives null and a log line, not an exception.
            Assert.Null(GuiReader.LoadGui(console, "NoSuchScreen"));
            Assert.Contains(log, l => l.Contains("failed to load document 'NoSuchScreen'"));
        }

        [Fact]
        public void HsbColorConvertsBothWaysAndLerpsTheShortWayRound()
        {
            HsbColor green = HsbColor.FromColor(new Color(0f, 1f, 0f, 0.5f));
            // Pure green is a hue of 120 degrees, which is 1/3 on the 0 to 1 scale.
            Assert.Equal(1f / 3f, green.Hue, 4);
            Assert.Equal(1f, green.Saturation);
            Assert.Equal(0.5f, green.Alpha);

            Color orange = new HsbColor(new Color(1f, 0.5f, 0f)).ToColor();
            Assert.Equal(new[] { 1f, 0.5f, 0f }, new[] { orange.r, orange.g, orange.b });

            HsbColor mid = HsbColor.Lerp(new HsbColor(350f / 360f, 1f, 1f), new HsbColor(10f / 360f, 1f, 1f), 0.5f);
            // Between 350 and 10 degrees the short way crosses 0, so the midpoint is near 0 or 1
            // and not 0.5, which is 180 degrees.
            Assert.True(mid.Hue < 0.01f || mid.Hue > 0.99f, "hue " + mid.Hue);
        }

        [Fact]
        public void ColoursParseFromHexWithOptionalAlphaOrByNameAndFontStylesSplitAndJoin()
        {
            // The form is #RRGGBBAA: 80 gives 128/255 for green, and 40 gives 64/255 for alpha.
            Color c = GuiHelper.ParseColor("#FF800040");
            Assert.Equal(1f, c.r, 3);
            Assert.Equal(128f / 255f, c.g, 3);
            Assert.Equal(64f / 255f, c.a, 3);
            // Without an alpha pair the colour is opaque.
            Assert.Equal(1f, GuiHelper.ParseColor("#000000").a);
            Assert.Equal(0.5f, GuiHelper.ParseColor("teal").g);
            // An unknown name parses to a colour with zero alpha.
            Assert.Equal(new Color(0f, 0f, 0f, 0f).a, GuiHelper.ParseColor("nocolour").a);
            // An empty string falls back to the default passed in.
            Assert.Equal(Color.white.r, GuiHelper.ParseColorOrDefault("", Color.white).r);

            string weight, style;
            GuiHelper.SplitFontStyle(FontStyle.BoldAndItalic, out weight, out style);
            Assert.Equal("bold", weight);
            Assert.Equal("italic", style);
            // Splitting and then parsing gives back the same style.
            Assert.Equal(FontStyle.BoldAndItalic, GuiHelper.ParseFontStyle(weight, style));
            Assert.Equal(FontStyle.Italic, GuiHelper.ParseFontStyle("normal", "italic"));
        }
    }
}
