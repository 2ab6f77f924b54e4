using Magic.Gui.Unity.Reader;
using Networking;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>J8 (partly): the GUI helper's parsing rules; J9: the colour picker's HSB colour.</summary>
    public class GuiTests
    {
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
