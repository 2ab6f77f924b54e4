using System;
using Client;
using Networking;
using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;
using Canvas = Magic.Gui.Unity.Controls.Canvas;

/// <summary>
/// The message box of a network step (version check, country check, economy upload): a text in the network
/// transfer's layout with a spinner while busy, a warning on errors, and Cancel, Ok or Cancel and Retry buttons,
/// whose actions the opening state sets.
/// </summary>
public class StateNetworkMessage : State
{
	/// <summary>Busy: the spinner and the Cancel button.</summary>
	public Canvas CanvasCancel;

	/// <summary>Failed with a retry: the Cancel and Retry buttons.</summary>
	public Canvas CanvasCancelRetry;

	/// <summary>A message to close: the Ok button.</summary>
	public Canvas CanvasOk;

	[OptionalField]
	public Image ImageSpinner;

	[OptionalField]
	public Image ImageWarning;

	public Text Text;

	public Action OnButtonOkClick;

	public Action OnButtonCancelClick;

	public Action OnButtonRetryClick;

	private ImageSpinner spinner;
	private string text = string.Empty;
	private bool retry;
	private bool busy;
	private bool showButton = true;
	private bool warning;

	public override void Enter()
	{
		base.Enter();
		IsModal = true;
		// Uses the network transfer's layout, so canvas and control ids must match that layout.
		SetLayout(GuiReader.LoadGui(this, "StateNetworkTransfer", null));
		spinner = new ImageSpinner(ImageSpinner);
		SetButtonAction(CanvasOk, "ButtonOk", OnOk);
		SetButtonAction(CanvasCancel, "ButtonCancel", OnCancel);
		// Cancel does the same on both canvases that carry it.
		SetButtonAction(CanvasCancelRetry, "ButtonCancel", OnCancel);
		SetButtonAction(CanvasCancelRetry, "ButtonRetry", OnRetry);
		ApplyView();
	}

	public override void UpdateOrdered()
	{
		base.UpdateOrdered();
		if (spinner != null)
		{
			spinner.Update();
		}
	}

	public void SetText(string message)
	{
		text = message ?? string.Empty;
		ApplyView();
	}

	/// <summary>Shows the spinner with Cancel (busy) or Ok; without showButton that button is hidden (where the
	/// application may not be left), with warning the warning image shows.</summary>
	public void SetShowButtons(bool busy, bool showButton, bool warning)
	{
		SetView(false, busy, showButton, warning);
	}

	/// <summary>Shows Cancel and Retry; without showButton Cancel is hidden.</summary>
	public void SetShowRetryButtons(bool busy, bool showButton, bool warning)
	{
		SetView(true, busy, showButton, warning);
	}

	/// <summary>
	/// SetButtons and SetFinishedButtons show Cancel or Ok. SetErrorButtons shows Cancel and Retry.
	/// </summary>
	public void SetButtons(bool busy, bool showButton, bool warning) { SetShowButtons(busy, showButton, warning); }

	public void SetFinishedButtons(bool busy, bool showButton, bool warning) { SetShowButtons(busy, showButton, warning); }

	public void SetErrorButtons(bool busy, bool showButton, bool warning) { SetShowRetryButtons(busy, showButton, warning); }

	private void SetView(bool retry, bool busy, bool showButton, bool warning)
	{
		this.retry = retry;
		this.busy = busy;
		this.showButton = showButton;
		this.warning = warning;
		ApplyView();
	}

	/// <summary>Shows the text and the canvas of the current buttons (once the layout is loaded).</summary>
	private void ApplyView()
	{
		// Setters may run before Enter loads the layout. Their values are kept and applied by the
		// ApplyView call in Enter.
		if (RootControl == null)
		{
			return;
		}
		Text.SetCaption(text);
		// an opener that loads the network transfer's layout itself (the version check) would show it unfilled beneath this box
		State opener = Parent as State;
		if (opener != null && opener.RootControl != null && opener.RootControl.GetControlById<Canvas>("CanvasCancelRetry") != null)
		{
			opener.RootControl.Visible = false;
		}
		// Retry wins over busy. Busy alone shows Cancel; otherwise Ok is shown.
		Canvas shown = retry ? CanvasCancelRetry : (busy ? CanvasCancel : CanvasOk);
		// After this, exactly one canvas is visible.
		CanvasCancel.Visible = CanvasCancelRetry.Visible = CanvasOk.Visible = false;
		shown.Visible = true;
		Button cancel = shown.GetControlById<Button>("ButtonCancel");
		if (cancel != null)
		{
			// showButton hides Cancel or Ok but never Retry.
			cancel.Visible = showButton;
		}
		Button ok = shown.GetControlById<Button>("ButtonOk");
		if (ok != null)
		{
			ok.Visible = showButton;
		}
		if (busy)
		{
			spinner.Start();
		}
		else
		{
			spinner.Stop();
		}
		if (ImageWarning != null)
		{
			ImageWarning.Visible = warning;
		}
	}

	private static void SetButtonAction(Canvas canvas, string id, Action<Button> action)
	{
		Button button = canvas.GetControlById<Button>(id);
		if (button != null)
		{
			button.OnClick = action;
		}
	}

	private void OnOk(Button sender)
	{
		Invoke(OnButtonOkClick);
	}

	private void OnCancel(Button sender)
	{
		Invoke(OnButtonCancelClick);
	}

	private void OnRetry(Button sender)
	{
		Invoke(OnButtonRetryClick);
	}

	private static void Invoke(Action action)
	{
		// An action left null makes the click do nothing, and the box stays open.
		if (action != null)
		{
			action();
		}
	}
}
