using System;
using System.Linq;
using System.Xml;
using Magic.Gui.Unity.Reader;
using UnityEngine;

namespace Magic.Gui.Unity.Controls
{
    /// <summary>
    /// A control representing a mutually exclusive buttons group item.
    /// </summary>
    public class RadioButton : Button
    {
        /// <summary>
        /// The name of the radiobutton group the button belongs to.
        /// </summary>
        public string GroupName;

        /// <summary>
        /// Flag that indicates if the button is the only one of its group.
        /// </summary>
        public bool isSingleInGroup;

        /// <summary>
        /// Selected state.
        /// </summary>
        private bool isSelected;

        /// <summary>
        /// Skin definition object for radio button selected state.
        /// </summary>
        private GUIStyle selectedSkin;

        /// <summary>
        /// Creates a new <see cref="RadioButton"/> instance via XML definition.
        /// </summary>
        ///
        /// <param name="state">
        /// Complete GUI reference for this control instance.
        /// </param>
        /// <param name="node">
        /// The node containing the RadioButton definition.
        /// </param>
        ///
        /// <exception cref="System.ArgumentException">
        /// If the groupName attribute is invalid.
        /// </exception>
        private RadioButton(State state, XmlNode node)
            : base(state, node)
        {
            // Without groupName the button counts as alone in its group once arranged. Selection
            // defaults to off.
            GuiReader.TryGetAttribute(node, "groupName", out this.GroupName, string.Empty);
            GuiReader.TryGetBool(node, "selected", out this.isSelected, false);

            // read selected skin
            string selectedSkin;
            GuiReader.TryGetAttribute(node, "selectedSkin", out selectedSkin, string.Empty);

            // read selected color string
            string selectedColor;
            // selectedColor is only applied when a selectedSkin texture loads.
            GuiReader.TryGetAttribute(node, "selectedColor", out selectedColor, string.Empty);

            // load selected background texture
            Texture2D selectedBackground = GuiHelper.LoadTexture(this.GetState(), selectedSkin, true);

            // create empty TextControl based on the selected skin
            this.selectedSkin =
                new GUIStyle(this.style)
                    {
                        normal = {
                                background =
                                    this.style.active.background
                                }, 
                        hover = {
                                background =
                                    this.style.active.background
                                }
                    };

            // apply appearance of selected skin, if exists
            if (selectedBackground != null)
            {
                // By default the selected look is the style's active background for both normal
                // and hover; a loaded selectedSkin texture replaces it.
                this.selectedSkin.normal.background = selectedBackground;
                this.selectedSkin.hover.background = selectedBackground;
                if (!string.IsNullOrEmpty(selectedColor))
                {
                    this.selectedSkin.hover.textColor = this.selectedSkin.normal.textColor = GuiHelper.ParseColor(selectedColor);
                }
            }
        }

        /// <summary>
        /// Creates a new <see cref="RadioButton"/> instance via another instance (copy constructor).
        /// </summary>
        ///
        /// <param name="radioButton">
        /// The RadioButton definition to copy.
        /// </param>
        public RadioButton(RadioButton radioButton)
            : base(radioButton)
        {
        }

        /// <summary>
        /// Gets the on/off state.
        /// </summary>
        /// <returns>
        /// <c>true</c> if the button is selected.
        /// </returns>
        public bool GetBottom()
        {
            // Reports the selection state; drawing uses it to choose selectedSkin.
            return this.isSelected;
        }

        /// <summary>
        /// Sets the on/off state.
        /// </summary>
        /// <param name="value">
        /// The new state.
        /// </param>
        public void SetEnabled(bool value)
        {
            // Only a change has effect. Selecting deselects the other buttons of the group from
            // the root down. Deselecting touches no other button, so the recursion goes just one
            // level.
            if (this.isSelected != value)
            {
                this.isSelected = value;

                // deselect all other radiobuttons in the same group unless this button is the only one of its group
                if (this.isSelected && !this.isSingleInGroup)
                {
                    this.SelectInActiveGroup(this.GetRootControl());
                }
            }
        }

        /// <summary>
        /// Is called to draw the control.
        /// </summary>
        protected override void DrawButton()
        {
            // Stays true unless the button is disabled and has no DisabledStyle; in that case the
            // tooltip is left out.
            bool initialHoverCheck = true;

            // in case if disabled
            if (!((Control)this).IsEnabledInTree() || this.GetState().IsDisabledByModalState || State.ButtonsDisabled)
            {
                // use disabled skin
                if (this.DisabledStyle != null)
                {
                    // The disabled look is drawn as a plain box with GUI.enabled on, so its own
                    // skin shows undimmed and it takes no clicks.
                    UnityEngine.GUI.enabled = true;
                    UnityEngine.GUI.Box(this.Bounds, this.GetCaption(), this.DisabledStyle);
                    return;
                }

                initialHoverCheck = false;
            }

            // in case if plain text
            if (this.IsOccluded)
            {
                // Occluded buttons are drawn as a label and cannot be clicked.
                UnityEngine.GUI.enabled = true;
                UnityEngine.GUI.Label(this.Bounds, this.GetCaption(), this.style);
                this.GetHoverAdjustedStyle(this.style);
                return;
            }

            // Global deactivation greys the button on top of any disabled scope already in
            // GUI.enabled.
            UnityEngine.GUI.enabled = UnityEngine.GUI.enabled && !State.ButtonsDeactivated;
            // The Unity control is named after the id, so focus can be queried or set by it.
            UnityEngine.GUI.SetNextControlName(this.GetId());
            // The selected skin wins over the hover-adjusted style whenever the button is
            // selected.
            bool buttonHit = UnityEngine.GUI.Button(
                this.Bounds, 
                new GUIContent(this.GetCaption(), initialHoverCheck ? this.GetTooltip() : string.Empty), 
                this.GetBottom() ? this.selectedSkin : ((Control)this).GetHoverAdjustedStyle(this.style));
            this.GetHoverAdjustedStyle(this.style);

            if (buttonHit && !State.ButtonsDeactivated)
            {
                // change isSelected state 
                // a button that is alone in its group may be toggled off again
                var hit = buttonHit && !this.GetBottom() || this.isSingleInGroup;
                // && binds tighter than ||. A grouped button that is already selected stays
                // selected when clicked, while a button alone in its group toggles. A click also
                // counts when RootNode.GuiAction is already set and the pointer is over the
                // button.
                if (hit || RootNode.GuiAction != null && this.IsMouseOver())
                {
                    this.SetEnabled(!this.GetBottom());
                    if (this.OnClick != null)
                    {
                        // The click handler does not run during drawing. Clicked is queued in
                        // RootNode.GuiAction and passes this button to OnClick.
                        RootNode.GuiAction = this.Clicked;
                    }

                    if (!string.IsNullOrEmpty(this.ClickSound))
                    {
                        // ClickSound names a scene object; the sound plays only if that object has
                        // an audio source with a clip.
                        var soundObject = GameObject.Find(this.ClickSound);
                        if (soundObject != null && soundObject.audio != null && soundObject.audio.clip != null)
                        {
                            soundObject.audio.PlayOneShot(soundObject.audio.clip);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Arranges the button and determines whether it is the only one of its group.
        /// </summary>
        /// <param name="x">
        /// Horizontal position.
        /// </param>
        /// <param name="y">
        /// Vertical position.
        /// </param>
        /// <param name="apply">
        /// Flag passed on to the base implementation.
        /// </param>
        protected override void ArrangeAt(int x, int y, bool apply)
        {
            base.ArrangeAt(x, y, apply);
            // This is recomputed on every arrangement. A button is alone when it has no group
            // name, or when no other radio button with the same name exists below the root,
            // selected or not.
            this.isSingleInGroup = string.IsNullOrEmpty(this.GroupName) || !this.IsSelectedInActiveGroup(this, this.GetRootControl());
        }

        /// <summary>
        /// Sets the textures of the button including the one for the selected state.
        /// </summary>
        /// <param name="name">
        /// The base name of the textures.
        /// </param>
        /// <param name="extension">
        /// The file extension of the textures.
        /// </param>
        public override void SetTextures(string name, string extension)
        {
            base.SetTextures(name, extension);
            // This is rebuilt from the current style, so a selectedColor read from XML does not
            // carry over.
            this.selectedSkin = new GUIStyle(this.style);
            string folder = "Textures/";
            // Example: name "ok" and extension "png" look for "Textures/okSelected.png"; without
            // that texture the active background is used.
            string path = folder + name + "Selected." + extension;
            Texture2D selectedTexture = GuiHelper.LoadTexture(this.GetState(), path, false);
            this.selectedSkin.normal.background = selectedTexture ?? this.style.active.background;
            this.selectedSkin.hover.background = selectedTexture ?? this.style.active.background;
        }

        /// <summary>
        /// Provides a string representation of this instance.
        /// </summary>
        ///
        /// <returns>
        /// The name of this instance plus the group name.
        /// </returns>
        public override string ToString()
        {
            return base.ToString() + " groupName " + this.GroupName;
        }

        /// <summary>
        /// Tries to create and fill a new <see cref="RadioButton"/>.
        /// </summary>
        ///
        /// <remarks>
        /// If the XML node does not represent a <see cref="RadioButton"/> <c>null</c> is returned.
        /// </remarks>
        ///
        /// <param name="state">
        /// Complete GUI reference for this control instance.
        /// </param>
        /// <param name="node">
        /// The node containing the RadioButton definition.
        /// </param>
        ///
        /// <returns>
        /// The <see cref="RadioButton"/> that was built or <c>null</c>.
        /// </returns>
        ///
        /// <exception cref="System.ArgumentException">
        /// If an attribute is invalid.
        /// </exception>
        public static Control Create(State state, XmlNode node)
        {
            return node != null && node.Name == "mx:RadioButton" ? new RadioButton(state, node) : null;
        }

        /// <summary>
        /// Determines whether the control or any of its descendants is another
        /// <see cref="RadioButton"/> of the same group.
        /// </summary>
        /// <param name="current">
        /// The RadioButton whose group is searched for.
        /// </param>
        /// <param name="control">
        /// The control to analyze.
        /// </param>
        /// <returns>
        /// true if another <see cref="RadioButton"/> of the same group was found; otherwise, false.
        /// </returns>
        private bool IsSelectedInActiveGroup(RadioButton current, Control control)
        {
            RadioButton radioButton = control as RadioButton;
            // The search is depth-first and Any stops at the first match. The button itself is
            // skipped by reference.
            return (radioButton != null && radioButton != current && radioButton.GroupName == current.GroupName) ||
                   control.GetChildren().Any(x => this.IsSelectedInActiveGroup(current, x));
        }

        /// <summary>
        ///  Deselects all other <see cref="RadioButton"/>s of this group below the specified control.
        /// </summary>
        /// <param name="control">
        /// The control to analyze.
        /// </param>
        private void SelectInActiveGroup(Control control)
        {
            // Nothing happens without a group name or for a button alone in its group. Otherwise
            // the whole subtree is walked and only selected buttons of the group are switched off.
            if (control != null && !string.IsNullOrEmpty(this.GroupName) && !this.isSingleInGroup)
            {
                foreach (var childControl in control.GetChildren())
                {
                    RadioButton button = childControl as RadioButton;
                    if (button != null && button != this && button.GetBottom() && button.GroupName == this.GroupName)
                    {
                        button.SetEnabled(false);
                    }

                    // call recursively
                    this.SelectInActiveGroup(childControl);
                }
            }
        }

        /// <summary>
        /// Calls the action reference method.
        /// </summary>
        private void Clicked()
        {
            // OnClick was checked for null before Clicked was queued.
            this.OnClick(this);
        }
    }
}
