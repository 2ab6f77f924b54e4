/*
 * A text field control built from an "mx:TextInput" XML node. It reads masking, length limits,
 * character constraint, colors, padding and skins into the style when constructed. Each GUI pass,
 * DrawBackground draws the field, writes edits back through SetText, filters and truncates them,
 * and fires TextChanged once keyboard focus leaves the field after an edit. ArrangeAt resolves the
 * "enterState" id to a Button once, and Return in the edited field then queues that button's
 * OnClick on RootNode.GuiAction. Focus arms a one-shot restore of the saved cursor and selection
 * on the next draw.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Xml;
using App.Core;
using Magic.Gui.Unity.Reader;
using UnityEngine;

namespace Magic.Gui.Unity.Controls
{
    public class TextInput : TextControl
    {
        // ===========================================================================
        //                           Constructor/Destructor
        // ===========================================================================
        /// <exclude />
        private TextInput(State state, XmlNode node)
            : base(state, node, "textfield")
        {
            // A null node leaves every XML-derived field at its default and skips the style setup.
            if (node == null)
            {
                // Initializing dummy object
                return;
            }
            ourControlId = GUIUtility.GetControlID(FocusType.Keyboard);

            // Defaults apply when an attribute is absent: no masking, no enter button, MinChars 0,
            // MaxChars int.MaxValue and no constraint.
            GuiReader.TryGetBool(node, "displayAsPassword", out IsPassword, false);
            GuiReader.TryGetAttribute(node, "enterState", out stateToEnter, string.Empty);
            GuiReader.TryGetInt(node, "minChars", out MinChars, 0);
            GuiReader.TryGetInt(node, "maxChars", out MaxChars, int.MaxValue);
            GuiReader.TryGetAttribute(node, "constrain", out Constraint, string.Empty);

            string selectedColorStr;
            GuiReader.TryGetAttribute(node, "selectedColor", out selectedColorStr, string.Empty);
            string cursorColorStr;
            GuiReader.TryGetAttribute(node, "cursorColor", out cursorColorStr, string.Empty);
            string selectionColorStr;
            GuiReader.TryGetAttribute(node, "selectionColor", out selectionColorStr, string.Empty);

            // Moves the text to vertical middle: UpperLeft becomes MiddleLeft, UpperCenter becomes
            // MiddleCenter, and any other anchor becomes MiddleRight.
            style.alignment = style.alignment == TextAnchor.UpperLeft ? TextAnchor.MiddleLeft :
                style.alignment == TextAnchor.UpperCenter ? TextAnchor.MiddleCenter : TextAnchor.MiddleRight;

            // One selected color is applied to the onNormal, focused and hover states; state2
            // refers to the hover state object, so setting its textColor changes style.hover.
            if (string.IsNullOrEmpty(selectedColorStr) == false)
            {
                GUIStyleState state2;
                state2 = style.hover;
                Color color;
                color = GuiHelper.ParseColor(selectedColorStr);
                style.onNormal.textColor = color;
                style.focused.textColor = color;
                state2.textColor = color;
            }
            if (string.IsNullOrEmpty(cursorColorStr) == false)
            {
                _cursorColor = GuiHelper.ParseColor(cursorColorStr);
            }
            if (string.IsNullOrEmpty(selectionColorStr) == false)
            {
                _selectionColor = GuiHelper.ParseColor(selectionColorStr);
            }
            
            float? paddingLeft;
            GuiReader.TryGetNullableFloat(node, "paddingLeft", out paddingLeft, null);
            float? paddingRight;
            GuiReader.TryGetNullableFloat(node, "paddingRight", out paddingRight, null);

            // An absent padding keeps the style's value; a given one is truncated to int, so 4.7
            // becomes 4.
            style.padding.left = (int)(paddingLeft ?? style.padding.left);
            style.padding.right = (int)(paddingRight ?? style.padding.right);

            // Both skin loads below write their Embed key='value' pairs into this one dictionary,
            // so a key from focusSkin replaces the same key from borderSkin before the scale grid
            // is applied.
            var settings = new Dictionary<string, string>();
            string borderSkin;
            GuiReader.TryGetAttribute(node, "borderSkin", out borderSkin, string.Empty);
            string focusSkin;
            GuiReader.TryGetAttribute(node, "focusSkin", out focusSkin, string.Empty);

            Texture2D borderSkinTexture = GuiHelper.LoadTextureSource(GetState(), borderSkin, settings);
            Texture2D focusSkinTexture = GuiHelper.LoadTextureSource(GetState(), focusSkin, settings);

            // A skin that fails to load yields null, and the style's existing background is kept
            // for that state.
            style.normal.background = borderSkinTexture ?? style.normal.background;
            style.hover.background = focusSkinTexture ?? style.hover.background;
            style.focused.background = focusSkinTexture ?? style.focused.background;
            style.onNormal.background = focusSkinTexture ?? style.onNormal.background;

            if (borderSkinTexture != null)
            {
                // Scale-grid keys from the Embed settings become the border insets, so the border
                // texture can stretch without distorting its edges.
                GuiHelper.ApplyScaleGrid(settings, borderSkinTexture, style.border);
            }

            ApplyDefaultSize(160f, 22f);
        }

        /// <summary>
        /// Copies configuration only. TextChanged, the resolved button, the cursor positions and
        /// the editor are not copied, and the copy gets its own keyboard control id.
        /// </summary>
        public TextInput(TextInput other)
            :
                base(other)
        {
            IsPassword = other.IsPassword;
            Constraint = other.Constraint;
            MaxChars = other.MaxChars;
            MinChars = other.MinChars;
            stateToEnter = other.stateToEnter;
            _cursorColor = other._cursorColor;
            _selectionColor = other._selectionColor;
            ourControlId = GUIUtility.GetControlID(FocusType.Keyboard);
        }

        /// <exclude />
        public Action<TextInput> TextChanged;

        /// <summary>
        /// Password editing mode
        /// </summary>
        public bool IsPassword;

        /// <summary>
        /// Allowed characters: "digits", "nickname", "email" or "zip"
        /// </summary>
        public string Constraint;

        /// <summary>
        /// Max char count
        /// </summary>
        public int MaxChars;

        /// <summary>
        /// Min chars count for success validation
        /// </summary>
        public int MinChars;

        /// <summary>
        /// Masks of up to this length are cut from this constant; longer text gets a mask built on
        /// demand.
        /// </summary>
        private const string StarsMask = "***************************************";
        /// <summary>
        /// Resolved in ArrangeAt from stateToEnter, or set directly through SetEnterButton.
        /// </summary>
        private Button button;
        private string stateToEnter;
        /// <exclude />
        private Color? _cursorColor;
        /// <exclude />
        private int? _enterControlId;
        /// <summary>id of text field</summary>
        private int ourControlId;

        /// <summary>
        /// position of cursor
        /// </summary>
        private int _pos;

        /// <exclude />
        private bool _selectAll;

        /// <exclude />
        private Color? _selectionColor;

        /// <summary>
        /// selection to (usually same as _pos)
        /// </summary>
        private int _selectPos;

        private TextEditor _textEditor;

        // ===========================================================================
        //                           Events
        // ===========================================================================
        protected override bool ShouldDrawFrame()
        {
            return false;
        }

        protected override void Focus()
        {
            base.Focus();

            // Read by the next DrawBackground, which focuses the field and restores _pos and
            // _selectPos into the TextEditor.
            _selectAll = true;
        }

        protected override void Unfocus()
        {
            base.Unfocus();

            if (this._textEditor != null)
            {
                this._textEditor.OnLostFocus();
            }
        }

        public override void DrawBackground()
        {
            base.DrawBackground();

            // When inactive, the text is drawn as a plain label with the mask still applied.
            // GUI.enabled is forced on so the label is drawn without the disabled tint.
            if (IsOccluded || !((Control)this).IsEnabledInTree() || GetState().IsDisabledByModalState)
            {
                GUI.enabled = true;
                GUI.Label(Bounds, GetDisplayText(IsPassword, GetCaption()), style);
                return;
            }

            Color? oldCursorColor = null;
            Color? oldSelectionColor = null;

            // Skin colors are global, so the custom cursor and selection colors are swapped in
            // just for this field and restored below. Both old values are captured together, so
            // the restore runs exactly when either custom color is set.
            if (this._cursorColor != null || this._selectionColor != null)
            {
                oldCursorColor = MagicApplication.ae().GuiSkin.settings.cursorColor;
                oldSelectionColor = MagicApplication.ae().GuiSkin.settings.selectionColor;

                GUI.skin.settings.cursorColor = _cursorColor ?? GUI.skin.settings.cursorColor;
                GUI.skin.settings.selectionColor = _selectionColor ?? GUI.skin.settings.selectionColor;
            }

            if (GetCaption() == null)
            {
                // Gives the text field a non-null string and keeps the comparison with the
                // returned text below meaningful.
                SetText(string.Empty);
            }

            // set current name for focus control
            GUI.SetNextControlName(GetId());

            // The control name set just above lets GUI.FocusControl(GetId()) find this field.
            string text = IsPassword ? GUI.PasswordField(Bounds, GetCaption(), '*', GetHoverAdjustedStyle(style)) : GUI.TextField(Bounds, GetCaption(), GetHoverAdjustedStyle(style));
            
            if (_selectAll)
            {
                _selectAll = false;
                GUI.FocusControl(GetId());
                // The editor state belongs to the focused keyboard control, so it is fetched only
                // after FocusControl has made this field the focused one.
                _textEditor = (TextEditor)GUIUtility.GetStateObject(typeof(TextEditor), GUIUtility.keyboardControl);
                this._textEditor.SelectNone();
                this._textEditor.pos = _pos;
                this._textEditor.selectPos = _selectPos;
            }

            if (text != GetCaption())
            {
                // After an edit, the saved cursor and selection move to the end of the new text.
                _pos = text.Length;
                _selectPos = text.Length;
                SetText(text);

                if (_enterControlId == null)
                {
                    _enterControlId = GUIUtility.keyboardControl;
                }

                // Filtering runs before truncation. With MaxChars 5, typing "abcdef" is stored as
                // "abcde".
                GuiValidateByRegexp();

                if (GetCaption() != null && GetCaption().Length > MaxChars)
                {
                    SetText(GetCaption().Substring(0, MaxChars));
                }
            }
            else if (_enterControlId != null)
            {
                // No text change this pass and focus has left the edited control, so the edit is
                // considered finished; TextChanged fires once here rather than on every keystroke.
                if (GUIUtility.keyboardControl != _enterControlId.GetValueOrDefault())
                {
                    _enterControlId = null;
                    if (TextChanged != null)
                    {
                        TextChanged(this);
                    }
                }
            }

            if (oldCursorColor != null && oldSelectionColor != null)
            {
                GUI.skin.settings.cursorColor = oldCursorColor.GetValueOrDefault();
                GUI.skin.settings.selectionColor = oldSelectionColor.GetValueOrDefault();
            }

            // Return triggers the button only when the field has been edited since focus last left
            // it, since only then does _enterControlId match the keyboard control. The click is
            // queued on RootNode.GuiAction instead of being run during drawing.
            if (button != null && ((Control)button).IsEnabledInTree() && button.Visible && button.OnClick != null && _enterControlId == GUIUtility.keyboardControl && Event.current.type == EventType.KeyDown && Event.current.keyCode == KeyCode.Return)
            {
                RootNode.GuiAction = EnterKeyState;
            }

            if (IsFocused())
            {
                Event current = Event.current;
                if (current != null)
                {
                    EventType eventType = current.GetTypeForControl(ourControlId);
                    if (eventType == EventType.KeyDown)
                    {
                        // Up and Down are consumed so the field ignores them and handed to key
                        // navigation; the early return comes after the skin colors are restored.
                        if (current.keyCode == KeyCode.DownArrow || current.keyCode == KeyCode.UpArrow)
                        {
                            Event.current.Use();
                            HandleKeyNavigation(current.keyCode);
                            return;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Masking conditions
        /// </summary>
        /// <param name="isMasked">Is masked</param>
        /// <param name="text">Origin string</param>
        /// <returns>Password mask</returns>
        private string GetDisplayText(bool isMasked, string text)
        {
            // Masking keeps the text length, so "abc" shows as "***".
            if (!isMasked || text == null)
            {
                return text;
            }
            return text.Length <= StarsMask.Length ? StarsMask.Substring(0, text.Length) : new string('*', text.Length);
        }

        protected override void ArrangeAt(int x, int y, bool force)
        {
            base.ArrangeAt(x, y, force);

            // The id lookup is attempted only once: stateToEnter is cleared even when no button is
            // found, so a failed lookup is logged once and not retried.
            if (button == null && string.IsNullOrEmpty(stateToEnter) == false)
            {
                button = GetRootControl().GetControlById<Button>(stateToEnter);
                if (button == null)
                {
                    Global.LogCategoryError(LogCat.GUI, string.Format("Failed to set '{0}' as button enter for input '{1}'", stateToEnter, GetId()), null);
                }
                stateToEnter = string.Empty;
            }
        }
        // ===========================================================================
        // Public members
        // ===========================================================================
        public override string ToString()
        {
            return base.ToString() + " password " + IsPassword.ToString().ToLower() + (stateToEnter.Length == 0 ? string.Empty : " enter " + stateToEnter);
        }

        /// <summary>
        /// Returns null for a missing node or any element name other than "mx:TextInput".
        /// </summary>
        public static Control Create(State state, XmlNode node)
        {
            if (node == null || node.Name != "mx:TextInput")
            {
                return null;
            }
            return new TextInput(state, node);
        }

		/// <summary>
		/// Length check only, with both bounds inclusive. With MinChars 3, "ab" fails, "abc"
		/// passes, and null text fails.
		/// </summary>
		public bool GetBottom()
        {
            return GetCaption() != null && GetCaption().Length >= this.MinChars && GetCaption().Length <= this.MaxChars;
        }

        /// <summary>
        /// A null argument leaves the current enter button in place.
        /// </summary>
        public void SetEnterButton( Button button )
        {
            if( button != null)
            {
                this.button = button;
            }
        }

		private void GuiValidateByRegexp()
        {
            if (string.IsNullOrEmpty(GetCaption()))
            {
                return;
            }

            // Apart from "digits", each constraint checks only the last character, on the
            // assumption that one character was typed. For "nickname", "ab!" becomes "ab".
            char last = GetCaption()[GetCaption().Length - 1];

            if (this.Constraint == "digits")
            {
                // "digits" filters the whole text, so a pasted "12-34" becomes "1234".
                SetText(Regex.Replace(GetCaption(), @"\D", string.Empty));
            }
            else if (this.Constraint == "nickname")
            {
                bool isLettersOrDigit = (last >= '0' && last <= '9') || (last >= 'a' && last <= 'z') || (last >= 'A' && last <= 'Z') || last == '_';
                if (isLettersOrDigit == false)
                {
                    SetText(GetCaption().Substring(0, GetCaption().Length - 1));
                }
            }
            else if (this.Constraint == "email")
            {
                bool isEmailSymbols = (last >= '0' && last <= '9') || (last >= 'a' && last <= 'z') || (last >= 'A' && last <= 'Z') || last == '-' || last == '_' || last == '@' || last == '.';
                if (isEmailSymbols == false)
                {
                    SetText(GetCaption().Substring(0, GetCaption().Length - 1));
                }
            }
            else if (this.Constraint == "zip")
            {
                bool isZipSymbols = (last >= '0' && last <= '9') || (last >= 'a' && last <= 'z') || (last >= 'A' && last <= 'Z') || last == '-' || last == ' ';
                if (isZipSymbols == false)
                {
                    SetText(GetCaption().Substring(0, GetCaption().Length - 1));
                }
            }
            else
            {
                //replace default enter symbol with blank string
                SetText(GetCaption().Replace("\n", string.Empty));
            }
        }

        private void EnterKeyState()
        {
            // Runs later from RootNode.GuiAction; the button's presence and enabled state were
            // checked when the action was queued.
            this.button.OnClick(this.button);
            return;
        }    
    }
}
