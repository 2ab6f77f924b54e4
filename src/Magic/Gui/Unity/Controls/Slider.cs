/*
 * Implements a slider control declared by an mx:HSlider or mx:VSlider XML node. The constructor
 * reads the range, value and skin attributes and loads thumb and track textures into Unity styles.
 * ComputeLayout fits and scales the bounds and skins, and DrawBackground renders a Unity
 * horizontal slider every frame. A vertical slider uses the same horizontal slider, with width and
 * height swapped and the control rotated 270 degrees. Mouse drags and arrow keys change Value and
 * raise ValueChanged, and dragging can only start on a fresh press inside the bounds.
 */
using System;
using System.Xml;
using System.Collections.Generic;

using UnityEngine;

using App.Core;
using Magic.Gui.Unity.Reader;

namespace Magic.Gui.Unity.Controls
{
    public class Slider : Control
    {
        /// <summary>
        /// Raised with this slider after a mouse drag or an arrow key changes Value, and only when
        /// the new value differs from the old one.
        /// </summary>
        public Action<Slider> ValueChanged;
        public float Maximum;
        public float Minimum;
        /// <summary>
        /// Step added or subtracted per arrow key in HandleKeyNavigation; zero or less turns arrow
        /// stepping off and passes the key to the base control.
        /// </summary>
        public float SnapInterval;
        public float Value;

        private GUIStyle barStyle;
        private GUIStyle thumbStyle;
        private Vector2 thumbSize;
        private bool dragging;
        /// <summary>
        /// Mouse button state from the previous DrawBackground call, so a press that began outside
        /// the slider cannot start a drag.
        /// </summary>
        private bool bPressed;
        private bool horizontal;
        /// <summary>
        /// A value of -1 marks that no track texture was loaded, and ComputeLayout then leaves
        /// barStyle.fixedHeight unchanged.
        /// </summary>
        private Vector2 barSize = new Vector2(-1, -1);

        #region Initialization
        // Copy constructor.
        public Slider(Slider other)
            : base(other)
        {
        }

        /// <summary>
        /// GUI slider constructor
        /// </summary>
        /// <param name="state">GUI down state running process</param>
        /// <param name="xml">GUI slider declaration XML node</param>
        protected Slider(State state, XmlNode xml)
            : base(state, xml)
        {
            // XML attributes
            Dictionary<string, string> textures = new Dictionary<string, string>();

            // Orientation comes only from the tag name, so mx:VSlider and any other accepted tag
            // are treated as vertical.
            this.SetHorizontal(xml.Name == "mx:HSlider");
            GuiReader.TryGetFloat(xml, "minimum", out Minimum, 0f);
            GuiReader.TryGetFloat(xml, "maximum", out Maximum, 10f);
            GuiReader.TryGetFloat(xml, "snapInterval", out SnapInterval, 0f);
            // This must be read after minimum, because the parsed Minimum is the default value
            // when no value attribute is given.
            GuiReader.TryGetFloat(xml, "value", out Value, Minimum);

            // Skins
            string slider_up;
            string slider_over;
            string slider_down;
            string track;
            GuiReader.TryGetAttribute(xml, "thumbUpSkin", out slider_up, string.Empty);
            GuiReader.TryGetAttribute(xml, "thumbOverSkin", out slider_over, string.Empty);
            GuiReader.TryGetAttribute(xml, "thumbDownSkin", out slider_down, string.Empty);
            GuiReader.TryGetAttribute(xml, "trackSkin", out track, string.Empty);

            // Get styles
            barStyle = GuiHelper.GetStyle("horizontalslider");
            thumbStyle = GuiHelper.GetStyle("horizontalsliderthumb");
            // Without both styles the constructor stops here, so skin textures and
            // ApplyDefaultSize are skipped.
            if (barStyle == null || thumbStyle == null)
            {
                Global.LogCategoryError(LogCat.GUI, "Slider: failed to get styles", null);
                return;
            }

            // Slider
            Texture2D slider_up_texture = GuiHelper.LoadTextureSource(GetState(), slider_up, textures, true);
            Texture2D slider_over_texture = GuiHelper.LoadTextureSource(GetState(), slider_over, textures, true);
            Texture2D slider_down_texture = GuiHelper.LoadTextureSource(GetState(), slider_down, textures, true);
            // A skin that fails to load keeps the style's existing background instead of clearing
            // it.
            thumbStyle.normal.background = slider_up_texture ?? thumbStyle.normal.background;
            thumbStyle.hover.background = slider_over_texture ?? thumbStyle.hover.background;
            thumbStyle.active.background = slider_down_texture ?? thumbStyle.active.background;
            if (slider_up_texture != null)
            {
                thumbSize = new Vector2(slider_up_texture.width, slider_up_texture.height);
            }

            // Track
            Texture2D track_texture = GuiHelper.LoadTextureSource(GetState(), track, textures, true);
            barStyle.normal.background = track_texture ?? barStyle.normal.background;
            // The shared textures dictionary passed to every load is also handed to ApplyScaleGrid
            // with the track texture and the bar border.
            if (track_texture != null)
            {
                GuiHelper.ApplyScaleGrid(textures, track_texture, barStyle.border);
                // The bar is made at least as large as the thumb's normal background in each
                // dimension, so a thumb taller than the track still fits.
                barSize.x = Math.Max(track_texture.width, thumbStyle.normal.background.width);
                barSize.y = Math.Max(track_texture.height, thumbStyle.normal.background.height);
            }

            // The default size is 160x12 for horizontal and 12x160 for vertical, before the
            // vertical layout swap.
            this.ApplyDefaultSize(this.horizontal ? 160 : 12, this.horizontal ? 12 : 160);
        }
        #endregion // Initialization
        #region Getters & Setters
        public bool IsHorizontal() { return this.horizontal; }
        private void SetHorizontal(bool value) { this.horizontal = value; }

        public bool IsDragging() { return this.dragging; }
        #endregion // Getters & Setters
        #region Overrides
        protected override void ComputeLayout(float left, float top)
        {
            base.ComputeLayout(left, top);

            // A vertical slider is laid out as a horizontal one, then rotated. For example, bounds
            // (10,20,12,160) become (10,180,160,12): y moves down by the old height so the
            // rotation around that corner covers the original area.
            if (!this.horizontal)
            {
                Bounds = new Rect(Bounds.x, Bounds.y + Bounds.height,
                    Bounds.height, Bounds.width);
                this.SetRotationDegrees(270, false);
            }

            // The bounds are narrowed to the thumb's height and centred. For example, bounds
            // height 40 with a 20-pixel thumb gives y += 10 and height 20.
            if (thumbStyle.normal.background != null)
            {
                float tickHeight = thumbStyle.normal.background.height * (UseDefaultLayout ? 1.0f : this.GetBounds().height / GetScreenRect().height);
                Bounds.y += 0.5f * Bounds.height - 0.5f * tickHeight;
                Bounds.height = tickHeight;
            }

            if (!UseDefaultLayout)
            {
                // The thumb keeps its aspect ratio and is scaled to the bounds height. For
                // example, a 16x32 thumb in 20-pixel-high bounds gives a scale of 0.625, so 10x20.
                if (thumbSize.x > 0 && thumbSize.y != -1)
                {
                    float scaleFactor = this.GetBounds().height / thumbSize.y;
                    thumbStyle.fixedWidth = thumbSize.x * scaleFactor;
                    thumbStyle.fixedHeight = thumbSize.y * scaleFactor;
                }

                if (barSize.y != -1)
                {
                    // The track height is scaled by the same ratio of bounds height to screen-rect
                    // height that is used for the thumb tick.
                    barStyle.fixedHeight = barSize.y * this.GetBounds().height / GetScreenRect().height;
                }
            }
        }

        public override void Draw()
        {
            // A hidden slider drops any drag in progress, so it is not still dragging when it
            // becomes visible again.
            if (!Visible)
            {
                dragging = false;
            }

            base.Draw();
        }

        public override void DrawBackground()
        {
            base.DrawBackground();

            // An occluded slider is drawn only as two labels, with no input. The thumb is placed
            // at the value's fraction of the free width, and bPressed is cleared so a press that
            // continues after occlusion ends cannot start a drag.
            if (IsOccluded)
            {
                GUI.enabled = true;
                GUI.Label(Bounds, string.Empty, barStyle);
                Rect position = new Rect(Bounds);
                // For example, width 160, thumb width 10, range 0 to 10 and Value 5 give x += 150
                // * 0.5 = 75.
                position.x += (position.width - thumbStyle.fixedWidth) * (Value - Minimum) / (Maximum - Minimum);
                GUI.Label(position, string.Empty, thumbStyle);
                bPressed = false;
                return;
            }

            GUI.SetNextControlName(this.GetId());

            // Left mouse button, read directly from Input rather than from the GUI event.
            bool pressed = Input.GetMouseButton(0);

            // A drag starts only on the frame the button goes down inside the bounds, and then
            // lasts while the button is held and the slider is visible.
            if (!dragging)
            {
                dragging = Visible && pressed && !bPressed && Bounds.Contains(Control.GetMousePosition());
            }
            else
            {
                dragging = Visible && pressed;
            }

            // This stores the current state for the edge test on the next frame.
            bPressed = pressed;

            // Value
            float newValue = GUI.HorizontalSlider(GetBounds(), Value,
                                                 Minimum, Maximum,
                                                 barStyle,
                                                 this.GetHoverAdjustedStyle(thumbStyle));

            // GUI.HorizontalSlider returns the value after this frame's input; the callback fires
            // only on a real change, so redraws without input raise nothing.
            if (Value != newValue)
            {
                Value = newValue;
                if (ValueChanged != null)
                {
                    ValueChanged(this);
                }
            }
        }

        protected override void HandleKeyNavigation(KeyCode keyCode)
        {
            // SnapInterval is used only here, so mouse dragging is never snapped. Only the arrows
            // along the slider's axis are handled: Left/Right when horizontal, Up/Down when
            // vertical.
            if (this.SnapInterval > 0.0f)
            {
                bool arrowHorizontal = (this.horizontal && (keyCode == KeyCode.LeftArrow || keyCode == KeyCode.RightArrow));
                bool arrowVertical = (!this.horizontal && (keyCode == KeyCode.UpArrow || keyCode == KeyCode.DownArrow));

                if (arrowHorizontal || arrowVertical)
                {
                    // Left and Down decrease and the others increase. For example, Value 9.5,
                    // interval 1 and maximum 10 give 10.5, which is clamped to 10. A key pressed
                    // at a range end is consumed and raises nothing.
                    float new_value = Value + ((keyCode == KeyCode.LeftArrow || keyCode == KeyCode.DownArrow) ? -this.SnapInterval : this.SnapInterval);
                    new_value = Mathf.Clamp(new_value, Minimum, Maximum);

                    if (new_value != Value)
                    {
                        Value = new_value;
                        if (ValueChanged != null)
                        {
                            ValueChanged(this);
                        }
                    }
                    return;
                }
            }

            base.HandleKeyNavigation(keyCode);
        }

        public override string ToString()
        {
            return base.ToString() + (this.horizontal ? " horizontal" : " vertical");
        }
        #endregion // Overrides
        #region Factory
        /// <summary>
        /// Creates GUI slider element from XML node if it declares one
        /// </summary>
        public static Control Create(State state, XmlNode xml)
        {
            // Returns null for a null node or any tag other than the two slider tags, so callers
            // can try each control factory in turn.
            return xml != null && (xml.Name == "mx:HSlider" || xml.Name == "mx:VSlider")
                                            ? new Slider(state, xml)
                                            : null;
        }
        #endregion // Factory
    }
}
