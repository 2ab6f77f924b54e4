/*
 * Modal state showing a translated message with either a Cancel+Retry or a Cancel-only canvas,
 * chosen by CanRetry on Enter. ShowCanvas hides all three canvases, shows one, and wires whichever
 * Ok, Cancel and Retry buttons that canvas contains. Ok and Cancel quit the application. Retry
 * shows in-progress text, switches to the cancel-only canvas and requests a new license check. A
 * LicensedEvent message finishes the state.
 */
using Magic.Game.Common.User;
using App.Core;
using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;
using UnityEngine;

public class StateLicenseFeedback : State
{

	/// <summary>
	/// Read only in Enter, so it must be set before the state is entered.
	/// </summary>
	public bool CanRetry;

	/// <summary>
	/// All three canvases must be non-null before ShowCanvas runs, since it writes Visible on each.
	/// </summary>
	public Magic.Gui.Unity.Controls.Canvas CanvasCancel;

	public Magic.Gui.Unity.Controls.Canvas CanvasCancelRetry;

	public Magic.Gui.Unity.Controls.Canvas CanvasOk;

	public Magic.Gui.Unity.Controls.Text Text;

	public StateLicenseFeedback()
	{
	}

	public override void Enter()
	{
        base.Enter();
        IsModal = true;
        // The shared "StateNetworkTransfer" layout is loaded before Text is used, because the
        // caption depends on it.
        SetLayout( GuiReader.LoadGui( this, "StateNetworkTransfer", null ) );
        this.Text.SetCaption( StringTable.Translate( "StateLicenseFeedback.Text" ) );
        this.ShowCanvas( this.CanRetry ? this.CanvasCancelRetry : this.CanvasCancel );
    }

    public override void HandleMessage(object n, ref bool ok )
	{
		base.HandleMessage( n, ref ok );
		// Other messages are left to the base handler.
		if ( n is LicensePluginManager.LicensedEvent )
		{
            Finish();
            return;
		}
	}

	private void QuitApplication()
	{
        Global.Quit();
	}

    private void RetryLicenseCheck()
	{
		Text.SetCaption( StringTable.Translate( "StateLicenseFeedback.Inprogress.Text" ) );
		// Switching to the cancel-only canvas removes the Retry button while the new check runs.
		ShowCanvas( CanvasCancel );
		Get<LicensePluginManager>().RequestLicenseCheck( false );
	}

	private void ShowCanvas( Magic.Gui.Unity.Controls.Canvas n )
	{
		// Hiding all three first leaves exactly the passed canvas visible.
		CanvasOk.Visible = CanvasCancel.Visible = CanvasCancelRetry.Visible = false;
		n.Visible = true;
		// Buttons are looked up only inside the shown canvas; a missing id is skipped. OnClick is
		// assigned, so each call replaces any earlier handler.
		Magic.Gui.Unity.Controls.Button controlById = n.GetControlById<Magic.Gui.Unity.Controls.Button>( "ButtonOk" );
		if ( controlById != null )
		{
			controlById.OnClick = new System.Action<Magic.Gui.Unity.Controls.Button>( OnOkClicked );
		}
		controlById = n.GetControlById<Magic.Gui.Unity.Controls.Button>( "ButtonCancel" );
		if ( controlById != null )
		{
			controlById.OnClick = new System.Action<Magic.Gui.Unity.Controls.Button>( OnCancelClicked );
		}
		controlById = n.GetControlById<Magic.Gui.Unity.Controls.Button>( "ButtonRetry" );
		if ( controlById != null )
		{
			controlById.OnClick = new System.Action<Magic.Gui.Unity.Controls.Button>( OnRetryClicked );
		}
	}

	private void OnOkClicked( Magic.Gui.Unity.Controls.Button n )
	{
		QuitApplication();
	}

	/// <summary>
	/// Cancel quits just like Ok; neither returns to earlier states.
	/// </summary>
	private void OnCancelClicked(Magic.Gui.Unity.Controls.Button n)
	{
		QuitApplication();
	}

    private void OnRetryClicked(Magic.Gui.Unity.Controls.Button n)
	{
		RetryLicenseCheck();
	}
}
