/*
 * Lays out a container control from an mx:Canvas or mx:Application node, with optional scrolling,
 * aspect-ratio fitting, Enter and Esc default buttons, initial focus, and a camera viewport that
 * follows its bounds. ArrangeAt drives most of this. It sizes the scroll bars, optionally grows to
 * fit its children, and recomputes the scrollable extent through GetBottom and SetBottom. It also
 * resolves the button id lists once, chooses focus on the first pass and moves the camera.
 * DrawBackground opens a Unity scroll view only when children reach past the bounds, and
 * OnAfterDraw closes it under the same IncludeOffscreen test, so the two must stay paired.
 * HandleEvent sends Enter and Esc to the first resolved button whose OnAfterDraw gate passes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

using UnityEngine;

using App.Core;
using Magic.Gui.Unity.Reader;

namespace Magic.Gui.Unity.Controls
{
	public class Canvas : Control
	{
		public bool AutoExpand;
		public Vector2 ScrollPosition = Vector2.zero;
		public bool ScrollEnabled;
		/// Root level comma-separated list of button IDs to invoke the action of when the user clicks Enter.
		private List<string> ListingDefaultButtonEnterClick;
		/// Root level comma-separated list of button IDs to invoke the action of when the user clicks Esc.
		private List<string> ListingDefaultButtonEscClick;

		/// <summary>
		/// These hold the Button objects resolved from the enter and esc id lists, and ArrangeAt
		/// fills them once.
		/// </summary>
		private List<Button> RerenderedButtonEnters;
		private List<Button> RerenderedButtonEscs;
		private Camera UsePerspective;
		private bool EnableScroll;
		private string SetFocusId;
		/// <summary>
		/// SetBottom sets this when any visible child reaches past this canvas's bounds. It gates
		/// the scroll view, child pivot offsets, Focus and Unfocus.
		/// </summary>
		private bool IncludeOffscreen;
		private string SetMaintainAspectRatio;
		private GUIStyle ScrollH;
		private GUIStyle ScrollV;
		private GUIStyle ScrollThumbV;
		private GUIStyle ScrollThumbH;
		/// <summary>
		/// This rectangle covers every visible child. It is passed as the scroll view's content
		/// area, and OffsetX and OffsetY move it with the canvas.
		/// </summary>
		private Rect ScrollingArea;
		/// <summary>
		/// Scroll bar thickness in texture pixels from the skins, or -1 when none was loaded, in
		/// which case ArrangeAt leaves the bar sizes alone.
		/// </summary>
		private int ScrollThumbLengthH = -1;
		private int ScrollThumbLengthV = -1;

		protected Canvas(State state, XmlNode aNode) : base(state, aNode)
		{
			if (aNode == null) return;

			string scroll_h, scroll_v;
			GuiReader.TryGetAttribute(aNode, "horizontalScrollPolicy", out scroll_h, "off");
			GuiReader.TryGetAttribute(aNode, "verticalScrollPolicy", out scroll_v, "off");

			ListingDefaultButtonEnterClick = new List<string>();
			RerenderedButtonEscs = new List<Button>();
			string buttons_on_enter;
			// Both attributes are comma-separated lists of ids whose entries are not trimmed, so
			// "a, b" yields "a" and " b".
			GuiReader.TryGetAttribute(aNode, "enterState", out buttons_on_enter, String.Empty);
			if (!String.IsNullOrEmpty(buttons_on_enter))
				ListingDefaultButtonEnterClick = buttons_on_enter.Split(',').ToList();
			ListingDefaultButtonEscClick = new List<string>();
			RerenderedButtonEnters = new List<Button>();
			string buttons_on_esc;
			GuiReader.TryGetAttribute(aNode, "exitState", out buttons_on_esc, String.Empty);
			if (!String.IsNullOrEmpty(buttons_on_esc))
				ListingDefaultButtonEscClick = buttons_on_esc.Split(',').ToList();

			GuiReader.TryGetAttribute(aNode, "focus", out SetFocusId, String.Empty);
			GuiReader.TryGetAttribute(aNode, "maintainAspectRatio", out SetMaintainAspectRatio, String.Empty);

			string camera_path;
			GuiReader.TryGetAttribute(aNode, "camera", out camera_path, String.Empty);
			GuiReader.TryGetBool(aNode, "autoExpand", out AutoExpand, false);

			// "swipe" on either axis turns on swipe mode and counts as scrolling enabled; "on"
			// enables plain scrolling; any other value, including the default "off", leaves both
			// off.
			EnableScroll = scroll_h == "swipe" || scroll_v == "swipe";
			ScrollEnabled = scroll_h == "on" || scroll_v == "on" || EnableScroll;

			ScrollH = GuiHelper.GetStyle("horizontalscrollbar");
			ScrollV = GuiHelper.GetStyle("verticalscrollbar");
			ScrollThumbV = GuiHelper.GetStyle("verticalscrollbarthumb");
			ScrollThumbH = GuiHelper.GetStyle("horizontalscrollbarthumb");
			if (EnableScroll)
			{
				ScrollH.fixedWidth = ScrollH.fixedHeight = ScrollV.fixedWidth = ScrollV.fixedHeight = 0;
			}
			if (ScrollEnabled)
			{
				Dictionary<string, string> border_textures = new Dictionary<string, string>();
				border_textures.Clear();
				Texture2D thumb_h_up = LoadNamedTexture(aNode, "horizontalScrollBarStyleName", "thumbUpSkin", border_textures);
				Texture2D thumb_h_ov = LoadNamedTexture(aNode, "horizontalScrollBarStyleName", "thumbOverSkin", border_textures);
				Texture2D thumb_h_dn = LoadNamedTexture(aNode, "horizontalScrollBarStyleName", "thumbDownSkin", border_textures);
				if (thumb_h_up != null || thumb_h_ov != null || thumb_h_dn != null)
				{
					ScrollThumbH.normal.background = thumb_h_up ?? ScrollThumbH.normal.background;
					ScrollThumbH.hover.background = thumb_h_ov ?? thumb_h_up ?? ScrollThumbH.hover.background;
					ScrollThumbH.active.background = thumb_h_dn ?? thumb_h_up ?? ScrollThumbH.active.background;
					GuiHelper.ApplyScaleGrid(border_textures, thumb_h_up, ScrollThumbH.border);
					// Horizontal thickness starts at the thumb's height and is raised to the
					// track's height if that is larger; a 12-pixel thumb and a 16-pixel track give
					// 16.
					ScrollThumbLengthH = ScrollThumbH.normal.background.height;
					ScrollThumbH.padding.bottom = ScrollThumbH.padding.top = ScrollThumbH.padding.right = ScrollThumbH.padding.left = 0;
					ScrollThumbH.overflow.bottom = ScrollThumbH.overflow.top = ScrollThumbH.overflow.right = ScrollThumbH.overflow.left = 0;
				}
				// The track is the background.
				Texture2D track_h = LoadNamedTexture(aNode, "horizontalScrollBarStyleName", "trackSkin", border_textures);
				if (track_h != null)
				{
					ScrollH.normal.background = track_h;
					GuiHelper.ApplyScaleGrid(border_textures, track_h, ScrollH.border);
					ScrollThumbLengthH = Math.Max(track_h.height, ScrollThumbLengthH);
				}

				// The border entries are cleared before the vertical skins so horizontal
				// scale-grid settings don't carry over.
				border_textures.Clear();
				Texture2D thumb_v_up = LoadNamedTexture(aNode, "verticalScrollBarStyleName", "thumbUpSkin", border_textures);
				Texture2D thumb_v_ov = LoadNamedTexture(aNode, "verticalScrollBarStyleName", "thumbOverSkin", border_textures);
				Texture2D thumb_v_dn = LoadNamedTexture(aNode, "verticalScrollBarStyleName", "thumbDownSkin", border_textures);
				if (thumb_v_up != null || thumb_v_ov != null || thumb_v_dn != null)
				{
					ScrollThumbV.normal.background = thumb_v_up ?? ScrollThumbV.normal.background;
					ScrollThumbV.hover.background = thumb_v_ov ?? thumb_v_up ?? ScrollThumbV.hover.background;
					ScrollThumbV.active.background = thumb_v_dn ?? thumb_v_up ?? ScrollThumbV.active.background;
					GuiHelper.ApplyScaleGrid(border_textures, thumb_v_up, ScrollThumbV.border);
					ScrollThumbLengthV = ScrollThumbV.normal.background.width;
					ScrollThumbV.padding.bottom = ScrollThumbV.padding.top = ScrollThumbV.padding.right = ScrollThumbV.padding.left = 0;
					ScrollThumbV.overflow.bottom = ScrollThumbV.overflow.top = ScrollThumbV.overflow.right = ScrollThumbV.overflow.left = 0;
				}
				border_textures.Clear();
				Texture2D track_v = LoadNamedTexture(aNode, "verticalScrollBarStyleName", "trackSkin", border_textures);
				if (track_v != null)
				{
					ScrollV.normal.background = track_v;
					GuiHelper.ApplyScaleGrid(border_textures, track_v, ScrollV.border);
					ScrollThumbLengthV = Math.Max(track_v.width, ScrollThumbLengthV);
				}

			}

			// A missing object, or one without a Camera component, is logged and leaves
			// UsePerspective null, so ArrangeAt skips the viewport step.
			if (!String.IsNullOrEmpty(camera_path))
			{
				GameObject camera_actual = GameObject.Find(camera_path);
				if (camera_actual != null)
					UsePerspective = camera_actual.GetComponent<Camera>();
				if (UsePerspective == null)
					Global.LogCategoryError(LogCat.GUI, "Failed to get camera '" + camera_path + "' for canvas '" + GetId() + "'", null);
			}
		} // Canvas

		public Canvas(Canvas that) : base(that)
		{
		}

		public Rect ShouldDrawFrame()
		{
			return ScrollingArea;
		}

		public override void OffsetX(float d)
		{
			base.OffsetX(d);

			// ScrollingArea shifts with the bounds so the content rectangle keeps its place
			// relative to the canvas.
			ScrollingArea.x += d;
		}

		public override void OffsetY(float d)
		{
			base.OffsetY(d);

			ScrollingArea.y += d;
		}

		protected override bool ShouldSkipLayout()
		{
			// Reports AutoExpand to the base class; with it on, ArrangeAt sizes the canvas around
			// its children instead.
			return AutoExpand;
		}

		protected override void ComputeLayout(float iMaxWidth, float iMaxHeight)
		{
			base.ComputeLayout(iMaxWidth, iMaxHeight);

			// Keeps the canvas at the screen rect's aspect ratio. "height" keeps the height and
			// derives the width, "width" does the reverse, and "both" picks by comparing the
			// parent's ratio with the screen rect's. A 1600x900 screen rect and a 450-high canvas
			// give a width of 800; a horizontalCenter anchor then moves x right by half the width
			// lost, and a right anchor by all of it. With "both" and equal ratios, neither branch
			// runs.
			if (!String.IsNullOrEmpty(SetMaintainAspectRatio) && !UseDefaultLayout)
			{
				float ratio_from = GetScreenRect().width / GetScreenRect().height;
				float ratio_to = GetParent().GetBounds().width / GetParent().GetBounds().height;

				if (SetMaintainAspectRatio == "height" || (SetMaintainAspectRatio == "both" && ratio_to > ratio_from))
				{
					float width = (GetScreenRect().width / GetScreenRect().height) * GetBounds().height;
					if (GetHorizontalCenter() != null)
					{
						Bounds.x = Bounds.x + Bounds.width / 2.0f - width / 2.0f;
					}
					else if (GetRight() != null)
					{
						Bounds.x = Bounds.x + Bounds.width - width;
					}
					Bounds.width = width;
				}
				else if (SetMaintainAspectRatio == "width" || (SetMaintainAspectRatio == "both" && ratio_to < ratio_from))
				{
					float height = (GetScreenRect().height / GetScreenRect().width) * GetBounds().width;

					if (GetVerticalCenter() != null)
					{
						Bounds.y = Bounds.y + Bounds.height / 2.0f - height / 2.0f;
					}
					else if (base.GetBottom() != null)
					{
						Bounds.y = Bounds.y + Bounds.height - height;
					}
					Bounds.height = height;
				}

			}
		}

		protected override void HandleEvent(object current, ref Boolean do_use)
		{
			// Nothing reacts while action keys are blocked or a modal state disables the GUI.
			if (!GetState().IsGuiActionKeyBlocked && !GetState().IsDisabledByModalState)
			{
				// Esc acts only while the state's ChildList is empty, and Enter reacts to any
				// KeyCodeBinding. In each case the first resolved button whose gate passes is
				// clicked and do_use is set.
				if (current is EscapeKeyBinding && GetState().ChildList.Count == 0)
				{
					Button def = RerenderedButtonEscs.FirstOrDefault(b => b.OnAfterDraw());
					if (def != null)
					{
						do_use = true;
						def.Click();
					}
				}
				if (current is KeyCodeBinding)
				{
					Button def = RerenderedButtonEnters.FirstOrDefault(b => b.OnAfterDraw());
					if (def != null)
					{
						do_use = true;
						def.Click();
					}
				}
			}
		}

		public override void DrawBackground()
		{
			base.DrawBackground();

			// Custom thumb styles go into the global skin only for the BeginScrollView call and
			// are restored right after it.
			if (IncludeOffscreen)
			{

				GUIStyle oldH = GUI.skin.horizontalScrollbarThumb;
				GUIStyle oldV = GUI.skin.verticalScrollbarThumb;

				GUI.skin.horizontalScrollbarThumb = ScrollThumbH ?? oldH;
				GUI.skin.verticalScrollbarThumb = ScrollThumbV ?? oldV;

				if (EnableScroll)
				{
					GUI.skin.horizontalScrollbarThumb.fixedWidth = GUI.skin.horizontalScrollbarThumb.fixedHeight =
					GUI.skin.verticalScrollbarThumb.fixedWidth = GUI.skin.verticalScrollbarThumb.fixedHeight = 0;
				}
				Vector2 scrolled = GUI.BeginScrollView(Bounds, ScrollPosition, ScrollingArea,
					ScrollH, ScrollV);

				if (!GetState().IsDisabledByModalState)
				{
					// In swipe mode the scroll view's result is discarded and the position is
					// reset to zero on each draw; otherwise the user's scroll is kept. A modal
					// state freezes it.
					if (EnableScroll)
					{
						ScrollPosition = new Vector2(0, 0);
					}
					else
					{
						ScrollPosition = scrolled;
					}
				}

				GUI.skin.horizontalScrollbarThumb = oldH;
				GUI.skin.verticalScrollbarThumb = oldV;
			}

			// DrawChildren draws nothing itself; it only copies ScrollPosition into every
			// descendant's PivotOffset.
			DrawChildren(this);
		}

		protected override void OnAfterDraw()
		{
			base.OnAfterDraw();

			if (IncludeOffscreen)
			{
				// Ends the scroll view begun in DrawBackground, so IncludeOffscreen must not
				// change between the two calls.
				GUI.EndScrollView();
			}
		}

		protected override void ArrangeAt(int iWidth, int iHeight, bool adjust_pos)
		{
			if (!UseDefaultLayout)
			{
				// Bar thickness is scaled by bounds over screen rect, using the bounds as they
				// stand before base.ArrangeAt. A 20-pixel skin on a canvas 540 high with a
				// 1080-high screen rect gives 10.
				if (ScrollThumbLengthH != -1)
				{
					if (ScrollThumbH != null) ScrollThumbH.fixedHeight = (float)ScrollThumbLengthH * GetBounds().height / GetScreenRect().height;
					if (ScrollH != null) ScrollH.fixedHeight = (float)ScrollThumbLengthH * GetBounds().height / GetScreenRect().height;
				}
				if (ScrollThumbLengthV != -1)
				{
					if (ScrollThumbV != null) ScrollThumbV.fixedWidth = (float)ScrollThumbLengthV * GetBounds().width / GetScreenRect().width;
					if (ScrollV != null) ScrollV.fixedWidth = (float)ScrollThumbLengthV * GetBounds().width / GetScreenRect().width;
				}
			}

			// UseDefaultLayout is read before base.ArrangeAt, and the focus choice below runs only
			// when it was set on entry.
			bool was_init = UseDefaultLayout;
			base.ArrangeAt(iWidth, iHeight, adjust_pos);

			if (AutoExpand)
			{
				// These are offsets from the canvas edges to the children's extent. A child
				// starting at x 80 in a canvas at x 100 gives topLeft.x -20, and one ending 30
				// past the right edge gives bottomRight.x 30.
				Vector2 boundsMin = new Vector2(Single.MaxValue, Single.MaxValue);
				Vector2 boundsMax = new Vector2(Single.MinValue, Single.MinValue);
				GetChildBounds(this, ref boundsMin, ref boundsMax, false);
				Vector2 topLeft = boundsMin - new Vector2(Bounds.x, Bounds.y);
				Vector2 bottomRight = boundsMax - new Vector2(Bounds.x + Bounds.width, Bounds.y + Bounds.height);

				ExpandBounds(topLeft, bottomRight, true, String.Empty);
			}

			// Recomputes IncludeOffscreen, ScrollingArea and a default ScrollPosition on every
			// arrangement, after any expansion.
			GetBottom();

			// Ids are looked up from the root control once, after which the id list is cleared.
			// Unknown ids are dropped, and an error naming the first id is logged only when none
			// resolve.
			if (RerenderedButtonEnters.Count == 0 && ListingDefaultButtonEnterClick.Count > 0)
			{
				ListingDefaultButtonEnterClick.ForEach(s =>
				{
					Button b = GetRootControl().GetControlById<Button>(s);
					if (b != null)
						RerenderedButtonEnters.Add(b);
				});
				if (RerenderedButtonEnters.Count == 0) Global.LogCategoryError(LogCat.GUI, String.Format("Failed to set '{0}' as button enter for canvas '{1}'", ListingDefaultButtonEnterClick[0], GetId()), null);
				ListingDefaultButtonEnterClick.Clear();
			}

			if (RerenderedButtonEscs.Count == 0 && ListingDefaultButtonEscClick.Count > 0)
			{
				ListingDefaultButtonEscClick.ForEach(s =>
				{
					Button b = GetRootControl().GetControlById<Button>(s);
					if (b != null)
						RerenderedButtonEscs.Add(b);
				});
				if (RerenderedButtonEscs.Count == 0) Global.LogCategoryError(LogCat.GUI, String.Format("Failed to set '{0}' as button esc for canvas '{1}'", ListingDefaultButtonEscClick[0], GetId()), null);
				ListingDefaultButtonEscClick.Clear();
			}

			if (was_init)
			{
				Control result = null;
				if (!String.IsNullOrEmpty(SetFocusId))
				{
					result = GetRootControl().GetControlById<Control>(SetFocusId);
					// An id matching no control is cleared, so the topmost-button fallback
					// applies.
					if (result == null) SetFocusId = String.Empty;
				}

				/// Focus on the topmost button.
				if (String.IsNullOrEmpty(SetFocusId))
				{
					// Topmost means the smallest y among focusable buttons, and on a tie the first
					// one enumerated wins.
					float depth = float.MaxValue;

					LinkedList<Button> buttons = GetAllControlsByType<Button>();
					foreach (Button button in buttons)
					{
						if ((button.IsFocusable() && button.GetBounds().y < depth))
						{
							result = button;
							depth = button.GetBounds().y;
						}
					}
				}

				/// Set global focus to the button we found.
				if (result != null && result.IsFocusable())
					result.SetFocused(true);

			}

			if (UsePerspective != null)
			{
				UsePerspective.orthographic = true;
				// Unity viewports are normalized with their origin at the bottom, so y is flipped.
				// Bounds y 100 and height 200 on a 1000-pixel screen give a viewport y of 0.7.
				UsePerspective.rect = new Rect(Bounds.x / Screen.width,
					1 - (Bounds.y + Bounds.height) / Screen.height,
					Bounds.width / Screen.width,
					Bounds.height / Screen.height);
			}
		}

		public override string ToString()
		{
			return base.ToString() + " scrolling " + ScrollEnabled.ToString().ToLower()
				+ " maintainAR " + SetMaintainAspectRatio.ToLower();
		}

		public static Control Create(State state, XmlNode aNode)
		{
			if (aNode != null && (aNode.Name == "mx:Canvas" || aNode.Name == "mx:Application")) return new Canvas(state, aNode);
			return null;
		}

		public void Focus()
		{
			// Scrolls to the bottom of the content. Bounds y 0 and height 300 with children
			// spanning 0 to 1000 give ScrollPosition.y 700.
			if (!IncludeOffscreen) return;

			Vector2 boundsMax = new Vector2(Single.MinValue, Single.MinValue);
			Vector2 boundsMin = new Vector2(Single.MaxValue, Single.MaxValue);
			GetChildBounds(this, ref boundsMin, ref boundsMax, true);
			ScrollPosition.y = GetBounds().y - boundsMin.y + (boundsMax.y - boundsMin.y) - GetBounds().height;
		}

		public void Unfocus()
		{
			// Scrolls back so the content's top meets the canvas's top, giving 0 when they already
			// start together.
			if (!IncludeOffscreen) return;

			Vector2 boundsMax = new Vector2(Single.MinValue, Single.MinValue);
			Vector2 boundsMin = new Vector2(Single.MaxValue, Single.MaxValue);
			GetChildBounds(this, ref boundsMin, ref boundsMax, true);
			ScrollPosition.y = GetBounds().y - boundsMin.y;
		}

		public void GetBottom()
		{
			SetBottom((Vector2?)null);
		}

		public void SetBottom(Vector2? position)
		{
			// A null position defaults to the offset from the content's top-left to the canvas's
			// top-left. When nothing overflows, ScrollPosition and ScrollingArea keep their
			// previous values.
			if (!ScrollEnabled) return;

			Vector2 boundsMax = new Vector2(Single.MinValue, Single.MinValue);
			Vector2 boundsMin = new Vector2(Single.MaxValue, Single.MaxValue);
			// Passing true skips the canvas's own far edges, so the maximum comes only from
			// descendants while the minimum still includes the canvas origin.
			GetChildBounds(this, ref boundsMin, ref boundsMax, true);

			IncludeOffscreen = GetBounds().x > boundsMin.x || GetBounds().y > boundsMin.y || GetBounds().x + GetBounds().width < boundsMax.x || GetBounds().y + GetBounds().height < boundsMax.y;

			if (IncludeOffscreen)
			{
				ScrollPosition = position ?? new Vector2(GetBounds().x - boundsMin.x, GetBounds().y - boundsMin.y);
				ScrollingArea = new Rect(boundsMin.x, boundsMin.y, boundsMax.x - boundsMin.x, boundsMax.y - boundsMin.y);
			}
		}

		private void DrawChildren(Control parent)
		{
			foreach (Control child in parent.GetChildren())
			{
				if (IncludeOffscreen)
				{
					child.PivotOffset = ScrollPosition;
				}

				DrawChildren(child);
			}
		}

		private static void GetChildBounds(Control parent, ref Vector2 boundsMin, ref Vector2 boundsMax, bool ignoreHyperMe)
		{
			// Invisible controls and their whole subtrees are skipped. Starting from the MaxValue
			// and MinValue seeds, the first visible control sets both extents.
			if (!parent.Visible) return;

			boundsMin.x = Mathf.Min(parent.GetBounds().x, boundsMin.x);
			boundsMin.y = Mathf.Min(parent.GetBounds().y, boundsMin.y);
			if (!ignoreHyperMe)
			{
				boundsMax.x = Mathf.Max(parent.GetBounds().x + parent.GetBounds().width, boundsMax.x);
				boundsMax.y = Mathf.Max(parent.GetBounds().y + parent.GetBounds().height, boundsMax.y);
			}

			foreach (Control child in parent.GetChildren())
			{
				GetChildBounds(child, ref boundsMin, ref boundsMax, false);
			}

		}

		/// <summary>
		/// Reads a style-name attribute such as horizontalScrollBarStyleName, takes the entry named
		/// by what from it with ReadStyleValue, and loads that texture, adding any scale-grid
		/// entries to imgSkins. It returns null when TryGetAttribute reports the attribute absent.
		/// </summary>
		private Texture2D LoadNamedTexture(XmlNode aNode, string type, string what, Dictionary<string, string> imgSkins)
		{
			string style;
			if (GuiReader.TryGetAttribute(aNode, type, out style, String.Empty))
			{
				string path;
				GuiReader.ReadStyleValue(style, what, out path);
				return GuiHelper.LoadTextureSource(GetState(), path, imgSkins, true);
			}
			return null;
		}

	} //Canvas
} //Magic.Gui.Unity.Controls
