/*
 * Provides a word-wrapping text control for mx:Text nodes whose height can follow the caption.
 * When autoHeight is set, each arrange and each caption change measures the wrapped text at the
 * current width and expands the bounds by the difference, on the side chosen by autoHeight. The
 * normal layout pass is then skipped. After a caption change that alters the height, the parent
 * chain is walked up to the first scroll-enabled Canvas, and GetBottom is called on it.
 */
using System.Xml;

using UnityEngine;

using Magic.Gui.Unity.Reader;

namespace Magic.Gui.Unity.Controls
{
    public class Text : Label
    {
        /// <summary>
        /// This chooses how height changes are applied in calcAutoHeight: "top", "middle", or
        /// anything else for the bottom. Empty turns auto height off.
        /// </summary>
        private string autoHeight; // anchor
        private bool expandParent;
        private string expandParentUntil;

        private Text(State state, XmlNode xml) : base(state, xml, "label")
        {
            // Text always wraps
            this.SetWordWrap(true);

            // XML attributes
            GuiReader.TryGetAttribute(xml, "autoHeight", out autoHeight, string.Empty);
            GuiReader.TryGetBool(xml, "expandParent", out expandParent, false);
            GuiReader.TryGetAttribute(xml, "expandParentUntil", out expandParentUntil, string.Empty);
            // Giving an expandParentUntil value turns expandParent on even if the XML sets it to
            // false.
            if (!string.IsNullOrEmpty(expandParentUntil))
            {
                expandParent = true;
            }

            this.ApplyDefaultSize(30, 18);
        }

        // Copy constructor.
        public Text(Text other) : base(other)
        {
        }

        /// <summary>
        /// Returning zero means FitFontSize in the base class only scales this control's font to
        /// the bounds and never shrinks it to fit content.
        /// </summary>
        public override Vector2 GetContentSize()
        {
            return Vector2.zero;
        }

        /// <summary>
        /// With auto height on, the base layout is skipped, so it does not override the height
        /// computed from the text.
        /// </summary>
        protected override bool ShouldSkipLayout()
        {
            return !string.IsNullOrEmpty(autoHeight);
        }

        /// <summary>
        /// The font size is fitted first, because the wrapped height measured in calcAutoHeight
        /// depends on it.
        /// </summary>
        protected override void ArrangeAt(int width, int height, bool emit = false)
        {
            this.FitFontSize();
            this.calcAutoHeight();
            base.ArrangeAt(width, height, emit);
        }

        /// <summary>
        /// Sets text string
        /// </summary>
        public override void SetCaption(string value)
        {
            // Only a real change reaches the base setter and the height check, so setting the same
            // text again does no layout work.
            if (this.GetCaption() != value)
            {
                base.SetCaption(value);
                if (this.calcAutoHeight())
                {
                    this.grow(this.GetParent());
                }
            }
        }

        public void SetText(string value) { this.SetCaption(value); }

        /// <summary>
        /// Factory method
        /// </summary>
        /// <returns>null | new Text</returns>
        public static Control Create(State state, XmlNode xml)
        {
            return xml != null && xml.Name == "mx:Text" ? new Text(state, xml) : null;
        }

        /// <summary>
        /// Sets Unity GUIStyle wordWrap
        /// </summary>
        public void SetWordWrap(bool state)
        {
            style.wordWrap = state;
        }

        /// <summary>
        /// Recursion climbs one parent per call and stops at the root (null) or at the first Canvas
        /// with scrolling on.
        /// </summary>
        private void grow(Control parent)
        {
            if (parent == null)
            {
                return;
            }
            Canvas canvas = parent as Canvas;

            if (canvas != null && canvas.ScrollEnabled)
            {
                canvas.GetBottom();
                return;
            }

            this.grow(parent.GetParent());
        }

        private bool calcAutoHeight()
        {
            // With an empty caption or no anchor, the bounds are left alone and false is returned,
            // so SetCaption does not walk parents.
            if (!string.IsNullOrEmpty(this.GetCaption()) && !string.IsNullOrEmpty(autoHeight))
            {
                // delta is the wrapped height at the current width minus the current height; it is
                // positive when the text needs more room and negative when it needs less.
                float delta = style.CalcHeight(new GUIContent(this.GetCaption()), Bounds.width) - Bounds.height;
                if (delta != 0)
                {
                    // For example, a needed height of 50 against 30 gives delta 20. "top" passes
                    // (0,-20) and zero, "middle" passes (0,-10) and (0,10), and any other value
                    // passes zero and (0,20).
                    if (autoHeight == "top")
                    {
                        this.ExpandBounds(new Vector2(0, -delta), Vector2.zero, expandParent, expandParentUntil);
                    }
                    else if (autoHeight == "middle")
                    {
                        this.ExpandBounds(new Vector2(0, -delta / 2), new Vector2(0, delta / 2), expandParent, expandParentUntil);
                    }
                    else
                    {
                        this.ExpandBounds(Vector2.zero, new Vector2(0, delta), expandParent, expandParentUntil);
                    }
                    return true;
                }
            }
            return false;
        }
    }
}
