using System;
using System.Collections.Generic;
using App.Core;
using UnityEngine;

/// <summary>The modal message box of the game: a caption, a message, an optional icon or image and a set of buttons
/// (by the message type, or set by the caller). A click on a button keeps its name in LastClickedButton and closes the
/// box; the state that opened it reads the answer (Confirmed, Retry, LastClickedButton) when it hears the box closed.</summary>
public class StateMultiMessage : State
{
	public enum MessageType
	{
		OK,
		WAIT,
		RETRY,
		Confirm,
		ConfirmNo,
		Error,
		Success,
		MSG_CONFIRMATION
	}

	[Flags]
	public enum eButtons
	{
		BUTTON_NONE = 0,
		BUTTON_LEFT = 1,
		BUTTON_RIGHT = 2,
		BUTTON_CANCEL = 4
	}

	public enum eButtonImage
	{
		BUTTON_IMAGE_NONE,
		BUTTON_IMAGE_RETRY
	}

	public enum eRightButtonImage
	{
		BUTTON_IMAGE_NONE,
		BUTTON_IMAGE_CANCEL
	}

	[Flags]
	public enum EMessageButtons
	{
		None = 0,
		No = 1,
		Yes = 2,
		NoYes = No | Yes
	}

	public enum EMessageIcons
	{
		None,
		Facebook
	}

	public enum EMessageImages
	{
		None,
		Tracker
	}

	public MessageType Type = MessageType.OK;

	private string caption = string.Empty;
	private string message = string.Empty;
	private eButtons buttons;
	private eButtonImage leftImage;
	private eRightButtonImage rightImage;
	private EMessageButtons messageButtons;
	private EMessageIcons icon;
	private EMessageImages image;
	private string lastClickedButton;

	public StateMultiMessage()
	{
		IsModal = true;
	}

	/// <summary>The name of the button that closed the box (null when it was closed without one).</summary>
	public string LastClickedButton
	{
		get { return lastClickedButton; }
	}

	/// <summary>True when the box was closed by its OK or Yes button.</summary>
	public bool Confirmed
	{
		// Confirmed and Retry are both true for ButtonYes, so a Yes answers either question.
		get { return lastClickedButton == "ButtonOk" || lastClickedButton == "ButtonYes"; }
	}

	/// <summary>True when the box was closed by its Retry or Yes button.</summary>
	public bool Retry
	{
		get { return lastClickedButton == "ButtonRetry" || lastClickedButton == "ButtonYes"; }
	}

	public bool IsEntered
	{
		get { return IsActive(); }
	}

	public bool IsOpen()
	{
		return IsActive();
	}

	public bool IsInState()
	{
		return IsActive();
	}

	public void SetMessage(string text)
	{
		message = text ?? string.Empty;
	}

	public void SetText(string text)
	{
		SetMessage(text);
	}

	public void setCaption(string text)
	{
		caption = text ?? string.Empty;
	}

	/// <summary>The buttons of a MSG_CONFIRMATION box: left, right and cancel.</summary>
	public void setButtons(eButtons set)
	{
		buttons = set;
	}

	public void setButtonImage(eButtonImage left)
	{
		leftImage = left;
	}

	public void setButtonImage(eRightButtonImage right)
	{
		rightImage = right;
	}

	/// <summary>Adds Yes and/or No buttons to a ConfirmNo box.</summary>
	public void AddButton(EMessageButtons add)
	{
		messageButtons |= add;
	}

	public void AddIcon(EMessageIcons shown)
	{
		icon = shown;
	}

	public void AddImage(EMessageImages shown)
	{
		image = shown;
	}

	/// <summary>Closes the box without an answer: the state that shows it takes it away (the mobile Facebook post puts
	/// its bonus message in the box's place), so the box's parent hears no answer of it.</summary>
	public void OnBack()
	{
		lastClickedButton = null;
		if (Parent != null)
		{
			Parent.RemoveChild(this);
		}
	}

	public override void Enter()
	{
		base.Enter();
		// Cleared on every entry so that the answer from the previous showing is not read again.
		lastClickedButton = null;
	}

	public override void OnHide()
	{
		base.OnHide();
		// Buttons, icon and image added for one showing are dropped on hide. Caption, message,
		// Type and the setButtons and setButtonImage values stay until set again.
		messageButtons = EMessageButtons.None;
		icon = EMessageIcons.None;
		image = EMessageImages.None;
	}

	/// <summary>The names of the buttons shown, left to right.</summary>
	private List<string> GetButtonNames()
	{
		List<string> names = new List<string>();
		switch (Type)
		{
			case MessageType.WAIT:
				break;
			case MessageType.RETRY:
				names.Add("ButtonRetry");
				names.Add("ButtonCancel");
				break;
			case MessageType.Confirm:
				names.Add("ButtonCancel");
				names.Add("ButtonOk");
				break;
			case MessageType.ConfirmNo:
				// A ConfirmNo box with no AddButton call shows no buttons at all.
				if ((messageButtons & EMessageButtons.No) != 0)
				{
					names.Add("ButtonNo");
				}
				if ((messageButtons & EMessageButtons.Yes) != 0)
				{
					names.Add("ButtonYes");
				}
				break;
			case MessageType.MSG_CONFIRMATION:
				// The left button shows only with the retry image. BUTTON_LEFT without it adds
				// nothing.
				if ((buttons & eButtons.BUTTON_LEFT) != 0 && leftImage == eButtonImage.BUTTON_IMAGE_RETRY)
				{
					names.Add("ButtonRetry");
				}
				if ((buttons & eButtons.BUTTON_CANCEL) != 0)
				{
					names.Add("ButtonCancel");
				}
				if ((buttons & eButtons.BUTTON_RIGHT) != 0)
				{
					names.Add(rightImage == eRightButtonImage.BUTTON_IMAGE_CANCEL ? "ButtonCancelRight" : "ButtonOk");
				}
				break;
			default:
				names.Add("ButtonOk");
				break;
		}
		return names;
	}

	public override void DrawGui()
	{
		base.DrawGui();
		// The box is 60% by 40% of the screen, centred. For example, 1920x1080 gives 1152x432 at
		// (384, 324).
		float width = Screen.width * 0.6f;
		float height = Screen.height * 0.4f;
		Rect box = new Rect((Screen.width - width) * 0.5f, (Screen.height - height) * 0.5f, width, height);
		string picture = icon != EMessageIcons.None ? icon.ToString() : image != EMessageImages.None ? image.ToString() : null;
		// The icon wins over the image. The picture's name goes in brackets before the caption.
		GUI.Box(box, picture == null ? caption : "[" + picture + "] " + caption, GUI.skin.box);
		GUI.Label(new Rect(box.x + 10f, box.y + 40f, box.width - 20f, box.height - 100f), message);
		List<string> names = GetButtonNames();
		// Buttons share the width, with 10 px gaps at both ends and between them. For example,
		// 1152 wide with 2 buttons gives (1152 - 30) / 2 = 561 each. Max(1, ...) avoids a division
		// by zero for a WAIT box, which has no buttons.
		float buttonWidth = (box.width - 10f * (names.Count + 1)) / Mathf.Max(1, names.Count);
		for (int i = 0; i < names.Count; i++)
		{
			Rect rect = new Rect(box.x + 10f + i * (buttonWidth + 10f), box.yMax - 50f, buttonWidth, 40f);
			// The fallback label drops "Button" and "Right", e.g. "ButtonCancelRight" becomes
			// "Cancel".
			string label = StringTable.TranslateWithFallback("StateMultiMessage." + names[i], names[i].Substring("Button".Length).Replace("Right", string.Empty));
			if (GUI.Button(rect, label))
			{
				lastClickedButton = names[i];
				// Returns so that the remaining buttons of the closed box are not drawn.
				Close();
				return;
			}
		}
	}
}
