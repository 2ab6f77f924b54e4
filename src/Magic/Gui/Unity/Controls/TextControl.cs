/*
 * Base for text-bearing controls. The constructor reads font, alignment, color and per-language
 * font size attributes from XML into a Unity GUIStyle, and the other members keep that style's
 * size, color and caption up to date. Font size comes in three layers: the XML size, a
 * per-language override chosen by setupFont from the current language, and, when scaleFont is on,
 * a size scaled to the bounds by FitFontSize on every arrange and locale change. Captions can be
 * replaced by translations looked up by qualified id, then by plain id.
 */
using System.Xml;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Linq;

using UnityEngine;

using App.Core;
using Magic.Gui.Unity.Reader;

namespace Magic.Gui.Unity.Controls
{
    /// <summary>
    /// Implementation supporting Unity GUI controls which use its expansive
    /// text capabilities such as Text and other classes wrapper
    /// </summary>
    public abstract class TextControl : Control
    {
        protected string fontFamily;
        protected int fontSize;
        protected string fontStyle;
        protected string fontWeight;
        /// <summary>
        /// The XML fontSize is kept here, so setupFont can go back to it when the language has no
        /// override.
        /// </summary>
        private int originalFontSize; // original font size
        /// <summary>
        /// Maps a two-character language code to its font size, parsed from fontSizeLang.
        /// </summary>
        protected Dictionary<string, int> fontSizesByLanguage;
        protected float LeftInset;
        protected float RightInset;
        protected float TopInset;
        protected float BottomInset;
        protected bool scaleFont;
        protected GUIStyle style;
        private string text;

        protected TextControl(State state, XmlNode xml, string baseStyle)
            : base(state, xml)
        {
            // A null node returns before style is assigned, so the members that use style need a
            // control built from XML.
            if (xml == null)
            {
                return;
            }

            style = GuiHelper.GetStyle(baseStyle);

            // XML attributes
            string color;
            string textAlignH;
            string textAlignV;
            GuiReader.TryGetAttribute(xml, "textAlign", out textAlignH, "left");
            GuiReader.TryGetAttribute(xml, "textAlignV", out textAlignV, "top");
            GuiReader.TryGetAttribute(xml, "fontFamily", out fontFamily, "Ubuntu");
            GuiReader.TryGetInt(xml, "fontSize", out fontSize, 10);
            string fontSizeLangStr;
            GuiReader.TryGetAttribute(xml, "fontSizeLang", out fontSizeLangStr, string.Empty);
            GuiReader.TryGetAttribute(xml, "fontWeight", out fontWeight, "normal");
            GuiReader.TryGetAttribute(xml, "fontStyle", out fontStyle, "normal");
            GuiReader.TryGetAttribute(xml, "color", out color, "#000000");
            GuiReader.TryGetBool(xml, "scaleFont", out scaleFont, false);

            // Font
            originalFontSize = fontSize;
            fontSizesByLanguage = new Dictionary<string, int>();

            // For example, fontSizeLang "de:12,fr:11" yields entries de=12 and fr=11. Each code is
            // matched only as two word characters followed by a colon.
            var langMatches = from Match m in Regex.Matches(fontSizeLangStr, @"(\w{2}):([-?\d]*)") select m.Groups;
            foreach (GroupCollection lGroups in langMatches)
            {
                // Dictionary.Add throws if the same language code appears twice in fontSizeLang.
                fontSizesByLanguage.Add(lGroups[1].Value, Global.ParseIntOrDefault(lGroups[2].Value, fontSize, 10));
            }
            // This must run before style.fontSize is set below, so the style starts at the size
            // for the current language.
            this.setupFont();

            // Alignment
            string textAlignVK = textAlignV;
            // Only the three known vertical values set alignment; any other value keeps the base
            // style's alignment. Horizontally, "left" and "center" are matched and anything else
            // counts as right. For example, center with bottom gives LowerCenter.
            switch (textAlignVK)
            {
                case "top":
                case "middle":
                case "bottom":
                    style.alignment = textAlignH == "left"
                                               ? (textAlignVK == "top"
                                                   ? TextAnchor.UpperLeft
                                                   : (textAlignVK == "middle"
                                                       ? TextAnchor.MiddleLeft
                                                       : TextAnchor.LowerLeft))
                                               : (textAlignH == "center"
                                                   ? (textAlignVK == "top"
                                                       ? TextAnchor.UpperCenter
                                                       : (textAlignVK == "middle"
                                                           ? TextAnchor.MiddleCenter
                                                           : TextAnchor.LowerCenter))
                                                   : (textAlignVK == "top"
                                                       ? TextAnchor.UpperRight
                                                       : (textAlignVK == "middle"
                                                           ? TextAnchor.MiddleRight
                                                           : TextAnchor.LowerRight)));
                    break;
            }

            // Font
            if (!string.IsNullOrEmpty(fontFamily))
            {
                style.font = GuiHelper.LoadStyledFont(GetState(), fontFamily, fontWeight, fontStyle);
                // When a font variant for the weight and style exists, FontStyle.Normal is used so
                // no further styling is added on top of it.
                if (style.font != null)
                {
                    style.fontStyle = FontStyle.Normal;
                }
                else
                {
                    // Otherwise the plain family font is loaded, and weight and style are applied
                    // through GUIStyle.fontStyle. A missing font is logged but does not stop
                    // construction.
                    style.font = GuiHelper.LoadFont(GetState(), fontFamily);
                    if (style.font == null)
                    {
                        Global.LogCategoryError(LogCat.GUI, string.Format("Failed to get font '{0}' for label '{1}'", fontFamily, this.GetId()), null);
                    }
                    style.fontStyle = GuiHelper.ParseFontStyle(fontWeight, fontStyle);
                }
            }

            // Style
            style.fontSize = fontSize;
            this.SetTextColor(GuiHelper.ParseColor(color));
            style.wordWrap = false;

            // Label
            if (Global.ShowGuiDebugText())
            {
                string textString;
                GuiReader.TryGetAttribute(xml, "text", out textString, string.Empty);
                if (string.IsNullOrEmpty(textString))
                {
                    GuiReader.TryGetAttribute(xml, "label", out textString, string.Empty);
                }
                if (!string.IsNullOrEmpty(textString))
                {
                    this.SetText(textString);
                }
            }
        }

        // Copy constructor.
        protected TextControl(TextControl other)
            : base(other)
        {
        }

        public void SetFontSize(int value)
        {
            fontSize = value;
        }

        public int GetFontSize()
        {
            return fontSize;
        }

        public string GetCaption()
        {
            return text;
        }

        protected void SetText(string value)
        {
            text = value;
        }

        /// <summary>
        /// Gets Unity's GUIStyle
        /// </summary>
        public GUIStyle GetStyle()
        {
            return style;
        }

        protected override void HandleEvent(object cause, ref bool handled)
        {
            base.HandleEvent(cause, ref handled);

            if (cause is CultureProvider.LocaleTag)
            {
                this.setupFont();
                this.FitFontSize();
            }
        }

        protected override void ArrangeAt(int width, int height, bool emit = false)
        {
            this.FitFontSize();
            base.ArrangeAt(width, height, emit);
        }

        public override void UpdateTooltipText(bool value)
        {
            base.UpdateTooltipText(value);
            if (value || string.IsNullOrEmpty(this.GetCaption()))
            {
                // The caption becomes the translation of the qualified id, or else of the plain
                // id, or else stays as it is. This happens when value is true or when there is no
                // caption yet.
                this.SetText(StringTable.TranslateWithFallback(base.GetQualifiedId(), null) ?? StringTable.TranslateWithFallback(this.GetId(), null) ?? this.GetCaption());
            }
        }

        public void FitFontSize()
        {
            // Scaling applies only when scaleFont is on and default layout is off; otherwise
            // style.fontSize is not touched here.
            if (scaleFont && !UseDefaultLayout)
            {
                // For example, fontSize 10 with bounds width 320 against a screen-rect width of
                // 160 gives 20.
                int size = (int)Mathf.Floor(fontSize * this.GetBounds().width / this.GetScreenRect().width);
                style.fontSize = size;
                float anchorWidth = this.GetContentSize().x;
                float elementWidth = this.GetBounds().width - LeftInset - RightInset;
                // If the content is wider than the inner width, the size shrinks in proportion.
                // For example, content 300 against 240 available gives floor(20*240/300) = 16.
                if (anchorWidth > elementWidth)
                {
                    style.fontSize = (int)Mathf.Floor(size * elementWidth / anchorWidth);
                }
            }
        }

        /// <summary>
        /// Gets Unity's style normal state
        /// </summary>
        public Color GetTextColor()
        {
            return style.normal.textColor;
        }

        /// <summary>
        /// The base returns zero, so the content-width shrink in FitFontSize takes effect only in
        /// subclasses that measure their content.
        /// </summary>
        public virtual Vector2 GetContentSize()
        {
            return Vector2.zero;
        }


        /// <summary>
        /// Set Unity's style normal state text color
        /// </summary>
        public void SetTextColor(Color value)
        {
            // GUIStyleState is a reference, so assigning through state changes style.normal.
            // Normal, hover and active all get the same color.
            GUIStyleState state = style.normal;
            style.hover.textColor = value; // same hover color as normal
            style.active.textColor = state.textColor = value; // same active (clicking) color as normal
        }

        public void SetFontStyle(FontStyle value)
        {
            GuiHelper.SplitFontStyle(value, out fontWeight, out fontStyle);
            // The weight and style fields are always updated. When scaleFont is on, only
            // FitFontSize runs, and style.fontStyle is left unchanged.
            if (scaleFont)
            {
                this.FitFontSize();
            }
            else
            {
                style.fontStyle = value;
            }
        }

        public virtual void SetCaption(string value)
        {
            this.SetText(value);
        }

        private void setupFont()
        {
            string language = StringTable.GetValue("language");
            // The language key comes from the "language" string table entry each time, so a locale
            // change followed by this call picks up the new size.
            if (fontSizesByLanguage.ContainsKey(language))
            {
                this.fontSize = fontSizesByLanguage[language];
            }
            else
            {
                this.fontSize = originalFontSize;
            }
        }
    }
}
