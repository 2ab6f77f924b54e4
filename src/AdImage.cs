/*
 * GUI control, read from an mx:Image node carrying an adSlotGuiId, that draws an ad slot's texture
 * inside its layout bounds. Initialization finds the AdSlotGui whose MxmlId matches, first among
 * the AdManager's active slots and then among its unused ones, and takes the slot renderer's
 * shared material. If the AdManager is not ready yet, the lookup is retried on each background
 * draw and the layout is refreshed once it succeeds. On repaint the control reports its bounds to
 * the slot as the visible area and draws the texture, optionally shrinking the bounds to the
 * texture's aspect ratio.
 */
using System;
using System.Linq;
using System.Xml;
using App.Core;
using Magic.Gui.Unity;
using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;
using UnityEngine;

public class AdImage : Control
{
	private static GUIStyle mDebugBorderStyle;

	private static Texture2D mTexActive;

	private static Texture2D mTexInactive;

	private int mAdSlotGuiId;

	private string mHorizontalAlign;

	private bool mInitialized;

	private bool mMaintainAspectRatio;

	private Material mMaterial;

	private string mVerticalAlign;

	private AdImage(State state, XmlNode XmlNode)
		: base(state, XmlNode)
	{
		string text;
		GuiReader.TryGetAttribute(XmlNode, "adSlotGuiId", out text, string.Empty);
		GuiReader.TryGetBool(XmlNode, "maintainAspectRatio", out mMaintainAspectRatio, true);
		GuiReader.TryGetAttribute(XmlNode, "horizontalAlign", out mHorizontalAlign, "left");
		GuiReader.TryGetAttribute(XmlNode, "verticalAlign", out mVerticalAlign, "top");
		// A missing or unparsable id becomes -1, which Init treats as not configured.
		mAdSlotGuiId = Global.ParseIntOrDefault(text, -1, 10);
		// May return without marking the control initialized; DrawBackground then retries.
		Init();
	}

	public AdImage(Image baseImage)
		: base(baseImage)
	{
	}

	public AdSlotGui AdSlotGui { get; private set; }

	protected override void ComputeLayout(float contentWidth, float contentHeight)
	{
		base.ComputeLayout(contentWidth, contentHeight);
		if (!mMaintainAspectRatio || mMaterial == null || mMaterial.mainTexture == null)
		{
			return;
		}
		// Box wider than the texture: keep the height and narrow the width. For 400 by 100 bounds
		// and a 200 by 100 texture the width becomes 200, and "center" moves x right by 100. An
		// unrecognised align value leaves the bounds unchanged.
		if (Bounds.width / Bounds.height > (float)mMaterial.mainTexture.width / (float)mMaterial.mainTexture.height)
		{
			float num = (float)mMaterial.mainTexture.width * Bounds.height / (float)mMaterial.mainTexture.height;
			switch (mHorizontalAlign)
			{
			case "left":
				Bounds.width = num;
				break;
			case "center":
				Bounds.x = Bounds.x + Bounds.width / 2f - num / 2f;
				Bounds.width = num;
				break;
			case "right":
				Bounds.x = Bounds.x + Bounds.width - num;
				Bounds.width = num;
				break;
			}
		}
		else if (Bounds.width / Bounds.height < (float)mMaterial.mainTexture.width / (float)mMaterial.mainTexture.height)
		{
			float num2 = (float)mMaterial.mainTexture.height * Bounds.width / (float)mMaterial.mainTexture.width;
			switch (mVerticalAlign)
			{
			case "top":
				Bounds.height = num2;
				break;
			case "middle":
				Bounds.y = Bounds.y + Bounds.height / 2f - num2 / 2f;
				Bounds.height = num2;
				break;
			case "bottom":
				Bounds.y = Bounds.y + Bounds.height - num2;
				Bounds.height = num2;
				break;
			}
		}
	}

	public override void DrawBackground()
	{
		base.DrawBackground();
		if (!mInitialized)
		{
			Init();
			if (mInitialized)
			{
				RefreshLayout();
			}
		}
		// Nothing is drawn without a slot and group, or for a removable group whose BannerId is 0.
		if (AdSlotGui == null || AdSlotGui.AdGroup == null || (AdSlotGui.AdGroup.Removeable && AdSlotGui.AdGroup.BannerId == 0))
		{
			return;
		}
		// Drawing and the visible-area report happen only in the Repaint event, while the debug
		// border below is issued in every event.
		if (Event.current.type.Equals(EventType.Repaint) && mMaterial != null && mMaterial.mainTexture != null)
		{
			AdSlotGui.UpdateVisibleArea(Bounds);
			Graphics.DrawTexture(Bounds, mMaterial.mainTexture, mMaterial);
		}
		if (!AdSlotGui.SkipThisAd && AdSlotGui.DebugDrawAdRects)
		{
			GUI.Box(Bounds, string.Empty, GetDebugBoarderStyle(AdSlotGui.IsActive));
		}
	}

	public override string ToString()
	{
		// -1 stands for no bound ad group.
		int num = ((AdSlotGui != null && AdSlotGui.AdGroup != null) ? AdSlotGui.AdGroup.Id : (-1));
		return base.ToString() + " adGroupId " + num + " maintainAspectRatio " + mMaintainAspectRatio.ToString().ToLower() + " hAlign " + mHorizontalAlign + " vAlign " + mVerticalAlign;
	}

	public static Control TryCreate(State state, XmlNode XmlNode)
	{
		// Any node that is not an mx:Image with an adSlotGuiId attribute yields null.
		return ((XmlNode != null && XmlNode.Name == "mx:Image" && XmlNode.Attributes != null && XmlNode.Attributes["adSlotGuiId"] != null) ? new AdImage(state, XmlNode) : null);
	}

	private static GUIStyle GetDebugBoarderStyle(bool adSlotIsActive)
	{
		// One shared style and two swatch textures are created lazily; each call resets the shared
		// style's background, so a returned style reflects only the latest call.
		if (mDebugBorderStyle == null)
		{
			mDebugBorderStyle = new GUIStyle();
			mDebugBorderStyle.border.right = (mDebugBorderStyle.border.left = (mDebugBorderStyle.border.bottom = (mDebugBorderStyle.border.top = 1)));
		}
		if (mTexActive == null)
		{
			mTexActive = GuiHelper.CreateSwatch(Color.red);
		}
		if (mTexInactive == null)
		{
			mTexInactive = GuiHelper.CreateSwatch(Color.blue);
		}
		mDebugBorderStyle.normal.background = ((!adSlotIsActive) ? mTexInactive : mTexActive);
		return mDebugBorderStyle;
	}

	private void Init()
	{
		if (mAdSlotGuiId != -1)
		{
			AdManager adManager = State.GetAspect<AdManager>();
			if (!adManager.IsInitialized)
			{
				// Leaves mInitialized false so the lookup is repeated on a later draw.
				return;
			}
			// A matching active slot is preferred over an unused slot with the same MxmlId.
			AdSlotGui = adManager.AdSlots.OfType<AdSlotGui>().Where(IdMatchesWith).FirstOrDefault() ?? adManager.UnusedAdSlots.OfType<AdSlotGui>().Where(UnusedSlotIdMatchesWith).FirstOrDefault();
			if (AdSlotGui != null)
			{
				if (AdSlotGui.gameObject.renderer != null)
				{
					mMaterial = AdSlotGui.gameObject.renderer.sharedMaterial;
				}
			}
			else
			{
				Global.LogCategoryError(LogCat.DIGA, GetId() + ": failed to get AdSlot with mxmlId " + mAdSlotGuiId, null);
			}
		}
		else
		{
			Global.LogCategoryInfo(LogCat.DIGA, GetId() + " AdImage not configured", null);
		}
		if (mMaterial != null && mMaterial.mainTexture != null)
		{
			ApplyDefaultSize(mMaterial.mainTexture.width, mMaterial.mainTexture.height);
		}
		// Set even when the id is -1 or no slot was found, so those cases are not retried.
		mInitialized = true;
	}

	private bool IdMatchesWith(AdSlotGui c)
	{
		return c.MxmlId == mAdSlotGuiId;
	}

	private bool UnusedSlotIdMatchesWith(AdSlotGui c)
	{
		return c.MxmlId == mAdSlotGuiId;
	}
}
