using System;
using System.IO;
using Magic.Gui.Unity.Reader;
using Networking;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>J8 (partly): the tree's GUI pass, the pending GUI action, the GUI helper's parsing rules; J9: the colour picker's HSB colour.</summary>
    public class GuiTests
    {
        /// <summary>A state of the tree whose GUI is one button; a click hands its handler on as RootNode's GUI action.</summary>
        public sealed class ButtonState : State
        {
            public int Clicks;

            public override void DrawGui()
            {
                base.DrawGui();
                if (GUI.Button(new Rect(10f, 20f, 100f, 30f), "Ok"))
                {
                    RootNode.GuiAction = () => Clicks++;
                }
            }
        }

        [Fact]
        public void StateInTheTreeDrawsEachFrameAndAClickRunsItsActionOnce()
        {
            for (string dir = AppContext.BaseDirectory; dir != null; dir = Path.GetDirectoryName(dir))
                if (File.Exists(Path.Combine(dir, "Game.sln"))) Application.dataPath = Path.Combine(dir, "Assets");
            EngineLoop.Reset();
            EngineLoop.StartScene(typeof(RootNode));
            EngineLoop.RunFrame();
            var state = new GameObject("ButtonState").AddComponent<ButtonState>();
            ControlNode.GetRoot().AddChild(state);
            EngineLoop.RunFrame();
            Assert.Contains("Button (x:10, y:20, w:100, h:30) \"Ok\"", EngineLoop.GuiText);

            Assert.True(EngineLoop.Click("Ok"));
            EngineLoop.RunFrame();
            Assert.Equal(0, state.Clicks);   // the action runs on the next update, not inside the GUI pass
            EngineLoop.RunFrame();
            EngineLoop.RunFrame();
            Assert.Equal(1, state.Clicks);

            // a click outside the button does nothing; a deactivated state draws nothing
            EngineLoop.MouseDown(500f, 500f);
            EngineLoop.MouseUp(500f, 500f);
            EngineLoop.RunFrame();
            EngineLoop.RunFrame();
            Assert.Equal(1, state.Clicks);
            state.Deactivate();
            EngineLoop.RunFrame();
            Assert.DoesNotContain("\"Ok\"", EngineLoop.GuiText);
        }

        [Fact]
        public void HsbColorConvertsBothWaysAndLerpsTheShortWayRound()
        {
            HsbColor green = HsbColor.FromColor(new Color(0f, 1f, 0f, 0.5f));
            Assert.Equal(1f / 3f, green.Hue, 4);
            Assert.Equal(1f, green.Saturation);
            Assert.Equal(0.5f, green.Alpha);

            Color orange = new HsbColor(new Color(1f, 0.5f, 0f)).ToColor();
            Assert.Equal(new[] { 1f, 0.5f, 0f }, new[] { orange.r, orange.g, orange.b });

            HsbColor mid = HsbColor.Lerp(new HsbColor(350f / 360f, 1f, 1f), new HsbColor(10f / 360f, 1f, 1f), 0.5f);
            Assert.True(mid.Hue < 0.01f || mid.Hue > 0.99f, "hue " + mid.Hue);
        }

        [Fact]
        public void ColoursParseFromHexWithOptionalAlphaOrByNameAndFontStylesSplitAndJoin()
        {
            Color c = GuiHelper.ParseColor("#FF800040");
            Assert.Equal(1f, c.r, 3);
            Assert.Equal(128f / 255f, c.g, 3);
            Assert.Equal(64f / 255f, c.a, 3);
            Assert.Equal(1f, GuiHelper.ParseColor("#000000").a);
            Assert.Equal(0.5f, GuiHelper.ParseColor("teal").g);
            Assert.Equal(new Color(0f, 0f, 0f, 0f).a, GuiHelper.ParseColor("nocolour").a);
            Assert.Equal(Color.white.r, GuiHelper.ParseColorOrDefault("", Color.white).r);

            string weight, style;
            GuiHelper.SplitFontStyle(FontStyle.BoldAndItalic, out weight, out style);
            Assert.Equal("bold", weight);
            Assert.Equal("italic", style);
            Assert.Equal(FontStyle.BoldAndItalic, GuiHelper.ParseFontStyle(weight, style));
            Assert.Equal(FontStyle.Italic, GuiHelper.ParseFontStyle("normal", "italic"));
        }
    }
}
