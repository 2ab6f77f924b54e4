/*
 * Builds a clickable text control from an mx:Button XML node, reading skins, text colors, an
 * outline color, padding and a click sound into the inherited style and its own fields. Each draw
 * goes from DrawBackground to DrawButton. DrawButton chooses between a disabled box, a passive
 * label and a live Unity button, then draws the optional outline on top. A press goes through
 * Click, which checks OnAfterDraw and, when that allows it, stores DoCallActionIfAny on
 * RootNode.GuiAction instead of calling OnClick at once. SetTextures and SetBackground replace the
 * skins after construction, and DisabledStyle, when set, takes over the drawing while the button
 * is disabled.
 */
using System;
using System.Collections.Generic;
using System.Xml;

using UnityEngine;

using App.Core;
using Magic.Gui.Unity.Reader;

namespace Magic.Gui.Unity.Controls
{
	public class Button : TextControl
	{
		public float Opacity = 1.0f;
		/// <summary>
		/// Action to invoke when the user clicks this button.
		/// </summary>
		public Action<Button> OnClick;
		/// <summary>
		/// Whether to repeatedly invoke the action if the user keeps the button pressed.
		/// </summary>
		protected bool AutoRepeat;
		public bool Interactive = true;
		/// <summary>
		/// The color of the text outline.
		/// </summary>
		protected Color BorderColor;
		/// <summary>
		/// Rebuilt from the current style on every outline draw; it differs only in its normal text
		/// color and its cleared backgrounds.
		/// </summary>
		protected GUIStyle OutlineStyle;
		protected GUIStyle DisabledStyle;
		protected string ClickSound;
		/// <summary>
		/// Set only when textBorderColor is present, and it gates the outline pass in
		/// GetHoverAdjustedStyle.
		/// </summary>
		protected bool HasBorder;
		/// <summary>
		/// Cache whether we've already set correct texture(s) or not.
		/// </summary>
		string CachedTextureName = String.Empty;

		protected Button(State state, XmlNode aNode)
			: base(state, aNode, "button")
		{
			// A null node leaves every attribute-driven setting at its base or field default.
			if (aNode == null) return;

			GuiReader.TryGetBool(aNode, "autoRepeat", out AutoRepeat, false);
			GuiReader.TryGetAttribute(aNode, "clickSound", out ClickSound, string.Empty);

			string align;
			GuiReader.TryGetAttribute(aNode, "textAlign", out align, "center");
			GuiReader.TryGetAttribute(aNode, "fontWeight", out fontWeight, "bold");
			GuiReader.TryGetAttribute(aNode, "fontStyle", out fontStyle, "normal");
			GuiReader.TryGetAttribute(aNode, "fontFamily", out fontFamily, "Ubuntu");

			// Only "left" and "center" are matched, so any other value, such as "right", falls
			// through to MiddleRight.
			style.alignment = (align == "left") ? TextAnchor.MiddleLeft : (align == "center") ? TextAnchor.MiddleCenter : TextAnchor.MiddleRight;
			style.fontStyle = FontStyle.Normal;

			string up, over, down, disabled, over_text_value, onclick_text_value, disabled_text_value, text_border;
			GuiReader.TryGetAttribute(aNode, "upSkin", out up, string.Empty);
			GuiReader.TryGetAttribute(aNode, "overSkin", out over, string.Empty);
			GuiReader.TryGetAttribute(aNode, "downSkin", out down, string.Empty);
			GuiReader.TryGetAttribute(aNode, "disabledSkin", out disabled, string.Empty);
			GuiReader.TryGetAttribute(aNode, "textRollOverColor", out over_text_value, string.Empty);
			GuiReader.TryGetAttribute(aNode, "textSelectedColor", out onclick_text_value, string.Empty);
			GuiReader.TryGetAttribute(aNode, "disabledColor", out disabled_text_value, string.Empty);
			GuiReader.TryGetAttribute(aNode, "textBorderColor", out text_border, string.Empty);

			Dictionary<string, string> borderSkins = new Dictionary<string, string>();
			// Only the up skin goes through LoadTextureSource, which fills borderSkins; those
			// entries then feed ApplyScaleGrid for style.border.
			Texture2D imgUp = GuiHelper.LoadTextureSource(GetState(), up, borderSkins, true);
			Texture2D imgOver = GuiHelper.LoadTexture(GetState(), over, true);
			Texture2D imgDown = GuiHelper.LoadTexture(GetState(), down, true);
			Texture2D imgDisabled = GuiHelper.LoadTexture(GetState(), disabled, true);

			// Missing hover and pressed skins fall back to the up skin, and a missing up skin
			// keeps whatever background the base style had.
			style.normal.background = imgUp ?? style.normal.background;
			style.hover.background = imgOver ?? imgUp ?? style.hover.background;
			style.active.background = imgDown ?? imgUp ?? style.active.background;

			GuiHelper.ApplyScaleGrid(borderSkins, imgUp, style.border);

			// Without a roll-over or selected color, the state copies the normal text color, so
			// hover and press leave the text unchanged.
			style.hover.textColor = (!String.IsNullOrEmpty(over_text_value)) ? GuiHelper.ParseColor(over_text_value) : style.normal.textColor;
			style.active.textColor = (!String.IsNullOrEmpty(onclick_text_value)) ? GuiHelper.ParseColor(onclick_text_value) : style.normal.textColor;

			if (!String.IsNullOrEmpty(text_border))
			{
				HasBorder = true;
				BorderColor = GuiHelper.ParseColor(text_border);
			}

			float? tip, tir, tit, tib;
			GuiReader.TryGetNullableFloat(aNode, "paddingLeft", out tip, null);
			GuiReader.TryGetNullableFloat(aNode, "paddingRight", out tir, null);
			GuiReader.TryGetNullableFloat(aNode, "paddingTop", out tit, null);
			GuiReader.TryGetNullableFloat(aNode, "paddingBottom", out tib, null);
			// The padding values are nullable, so an absent attribute keeps the inset the base
			// constructor set instead of forcing it to zero.
			LeftInset = tip ?? LeftInset;
			RightInset = tir ?? RightInset;
			TopInset = tit ?? TopInset;
			BottomInset = tib ?? BottomInset;

			// Horizontal padding is fixed whatever the insets say. Vertical insets are truncated
			// to whole pixels, so 3.7 becomes 3.
			style.padding.left = -4;
			style.padding.right = 0;
			style.padding.top = (int)TopInset;
			style.padding.bottom = (int)BottomInset;

			// DisabledStyle copies the finished style with the disabled skin on normal and hover,
			// so it inherits alignment, padding and colors unless disabledColor overrides the text
			// color.
			if (imgDisabled != null)
			{
				DisabledStyle = new GUIStyle(style)
				{
					normal = { background = imgDisabled },
					hover = { background = imgDisabled }
				};
				if (!String.IsNullOrEmpty(disabled_text_value))
					DisabledStyle.normal.textColor = DisabledStyle.hover.textColor = GuiHelper.ParseColor(disabled_text_value);
			}

			ApplyDefaultSize(65, 22);
		}

		public Button(Button that)
			: base(that)
		{
		}

		public override Vector2 GetContentSize()
		{
			return style.CalcSize(new GUIContent(GetCaption()));
		}

		public override void DrawBackground()
		{
			base.DrawBackground();

			DrawButton();
		}

		protected override void ArrangeAt(int iWidth, int iHeight, bool adjust_pos)
		{
			base.ArrangeAt(iWidth, iHeight, adjust_pos);

			if (DisabledStyle != null)
			{
				// Off mobile platforms, this keeps the disabled box's font size in step with the
				// size the base layout just set on style.
				if (Global.CurrentMagicPlatform() != MagicPlatform.MOBILE)
					DisabledStyle.fontSize = style.fontSize;
				else DisabledStyle.font = DisabledStyle.font;
			}
		}

		public override String ToString()
		{
			return base.ToString() + (AutoRepeat ? " autorepeat " : String.Empty);
		}

		public static Control Create(State state, XmlNode aNode)
		{
			if (aNode != null && aNode.Name == "mx:Button") return new Button(state, aNode);
			return null;
		}

		protected void GetHoverAdjustedStyle(GUIStyle style)
		{
			// Draws a one-pixel text outline and does nothing unless a text border color was
			// configured.
			if (!HasBorder) return;

			OutlineStyle = new GUIStyle(style);
			OutlineStyle.normal.textColor = BorderColor;
			// Backgrounds are cleared so the offset labels add only text, not extra copies of the
			// skin.
			OutlineStyle.normal.background = null;
			OutlineStyle.hover.background = null;
			OutlineStyle.active.background = null;

			// The caption is stamped at offsets (-1,0), (-1,-1), (0,-1), (1,-1), (1,0), (1,1),
			// (0,1) and (-1,1) in BorderColor. The last two steps then return to (0,0), where the
			// caption is redrawn in the normal text color.
			Rect border = new Rect(Bounds);
			border.x--;
			GUI.Label(border, GetCaption(), OutlineStyle);
			border.y--;
			GUI.Label(border, GetCaption(), OutlineStyle);
			border.x++;
			GUI.Label(border, GetCaption(), OutlineStyle);
			border.x++;
			GUI.Label(border, GetCaption(), OutlineStyle);
			border.y++;
			GUI.Label(border, GetCaption(), OutlineStyle);
			border.y++;
			GUI.Label(border, GetCaption(), OutlineStyle);
			border.x--;
			GUI.Label(border, GetCaption(), OutlineStyle);
			border.x--;
			GUI.Label(border, GetCaption(), OutlineStyle);
			border.x++;
			border.y--;

			OutlineStyle.normal.textColor = style.normal.textColor;
			GUI.Label(border, GetCaption(), OutlineStyle);
		}

		protected virtual void DrawButton()
		{
			// Cleared when the button is disabled but has no disabled skin. That hides its tooltip
			// while it still draws through the normal path.
			bool hasDisabledLook = true;
			if (!((Control)this).IsEnabledInTree() || GetState().IsDisabledByModalState || State.ButtonsDisabled)
			{
				if (DisabledStyle != null)
				{
					// GUI.enabled is forced on so the disabled skin renders at full strength; a
					// Box returns no press, so nothing fires.
					GUI.enabled = true;
					GUI.Box(Bounds, GetCaption(), DisabledStyle);
					return;
				}

				hasDisabledLook = false;
			}

			// An occluded button is drawn as a plain label plus its outline, which cannot register
			// a press.
			if (IsOccluded)
			{
				GUI.enabled = true;
				GUI.Label(Bounds, GetCaption(), style);
				GetHoverAdjustedStyle(style);
				return;
			}

			// Combined with the existing GUI.enabled, so GUI that is already disabled stays
			// disabled.
			GUI.enabled = GUI.enabled && !State.ButtonsDisabled;

			GUI.SetNextControlName(GetId());
			// RepeatButton reports true on each frame the press is held, so AutoRepeat makes Click
			// run repeatedly, while Button reports a single click.
			bool ok = AutoRepeat
				? GUI.RepeatButton(Bounds, new GUIContent(GetCaption(), hasDisabledLook ? GetTooltip() : String.Empty), ((Control)this).GetHoverAdjustedStyle(style))
				: GUI.Button(Bounds, new GUIContent(GetCaption(), hasDisabledLook ? GetTooltip() : String.Empty), ((Control)this).GetHoverAdjustedStyle(style));
			// The outline is drawn after the button so it sits over the button's own caption.
			GetHoverAdjustedStyle(style);

			if (ok && State.ButtonsDeactivated == false)
			{
				Click();

				if (!String.IsNullOrEmpty(ClickSound))
				{
					// ClickSound names a scene GameObject whose own audio clip is played; a
					// missing object, audio source or clip is skipped silently.
					GameObject play_quiz = GameObject.Find(ClickSound);
					if (play_quiz != null && play_quiz.audio != null && play_quiz.audio.clip != null)
						play_quiz.audio.PlayOneShot(play_quiz.audio.clip);
				}
			}
		} //DrawButton

		public void Click()
		{
			// The action is only stored, never run here, and only when OnAfterDraw allows it; a
			// later Click from any button overwrites RootNode.GuiAction.
			if (OnAfterDraw())
				RootNode.GuiAction = DoCallActionIfAny;
		}

		private void DoCallActionIfAny()
		{
			OnClick.Invoke(this);
		}

		public bool OnAfterDraw()
		{
			// The click gate, shared with Canvas's Enter and Esc handling, passes only with a
			// handler attached, the control enabled and visible in its tree, no modal disable, and
			// buttons neither deactivated nor disabled.
			return OnClick != null
				&& ((Control)this).IsEnabledInTree() && IsVisibleInTree()
				&& GetState().IsDisabledByModalState == false
				&& State.ButtonsDeactivated == false
				&& State.ButtonsDisabled == false;
		}

		/// <summary>
		/// One texture goes on all three states, so hover and press no longer look different;
		/// DisabledStyle is left untouched.
		/// </summary>
		public virtual void SetBackground(Texture2D texture)
		{
			style.normal.background = texture;
			style.hover.background = texture;
			style.active.background = texture;
		}

		public virtual void SetTextures(string basename, string extension)
		{
			string goodname = basename + extension;
			// Keyed on basename plus extension with no dot, so repeating the same pair skips
			// reloading.
			if (CachedTextureName.Equals(goodname)) return;

			CachedTextureName = goodname;

			// For basename "Play" and extension "png", the paths are Textures/Play.png,
			// Textures/PlayOver.png, Textures/PlayDown.png and Textures/PlayDisabled.png.
			string texture_path = "Textures/";
			string path_up = texture_path + basename + "." + extension;
			string path_over = texture_path + basename + "Over." + extension;
			string path_down = texture_path + basename + "Down." + extension;
			string path_disabled = texture_path + basename + "Disabled." + extension;

			Texture2D imgUp = GuiHelper.LoadTexture(GetState(), path_up, true);
			Texture2D imgOver = GuiHelper.LoadTexture(GetState(), path_over, false);
			Texture2D imgDown = GuiHelper.LoadTexture(GetState(), path_down, true);
			Texture2D imgDisabled = GuiHelper.LoadTexture(GetState(), path_disabled, false);

			style.normal.background = imgUp ?? style.normal.background;
			style.hover.background = imgOver ?? imgUp ?? style.hover.background;
			style.active.background = imgDown ?? imgUp ?? style.active.background;

			if (imgDisabled != null)
			{
				// Created from the current style when the XML gave no disabled skin, so a disabled
				// texture found here still takes effect.
				if (DisabledStyle == null)
					DisabledStyle = new GUIStyle(style);
				DisabledStyle.normal.background = imgDisabled;
				DisabledStyle.hover.background = imgDisabled;
			}
		}
	} //Button
} //Magic.Gui.Unity.Controls
