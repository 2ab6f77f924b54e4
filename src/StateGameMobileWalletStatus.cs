/*
 * Keeps a multi message dialog open while virtual currency redeems are processed and mirrors the
 * manager's redeem status in it. Refresh runs on entry and on every ordered update: an idle status
 * closes this state, a failed one offers retry and cancel, a pending one shows progress with
 * cancel. Button clicks in the dialog queue the redeems again, reset them, or close this state.
 */
using App.Core;
using Magic.Gui.Unity.Controls;

/// <summary>
/// State used to indicate the processing of virtual currency verification 
/// by Google Play or by the game server.
/// </summary>
public class StateGameMobileWalletStatus : State {
    private IabManager m_IabManager;

    private StateMultiMessage m_Message;

    #region Constructors and Destructor

    /// <summary>
    /// Initializes a new instance of the <see cref="T:StateGameMobileWalletStatus"/>
    /// class.
    /// </summary>
    public StateGameMobileWalletStatus() { }

    /// <inheritdoc />
    public override void OnExit() {

        // Clearing the manager makes any later Refresh return at once.
        this.m_IabManager = null;
        base.OnExit();
    }

    /// <inheritdoc />
    public override void OnEnter() {
        base.OnEnter();

        this.m_IabManager = State.Store<IabManager>();
        this.m_Message = State.Store<StateMultiMessage>();
        // The shared dialog is set to the confirmation type before Refresh opens it.
        this.m_Message.Type = StateMultiMessage.MessageType.MSG_CONFIRMATION;	

        this.Refresh();
    }

    /// <summary>
    /// Polling on each ordered update picks up status changes made by the manager.
    /// </summary>
    public override void UpdateOrdered() {
        base.UpdateOrdered();
        this.Refresh();
    }

    public override void OnChildChanged(ControlNode comp) {
        base.OnChildChanged(comp);
        if (comp is StateMultiMessage) {
            StateMultiMessage mm = comp as StateMultiMessage;

            // Any button other than retry and the right cancel button closes this state.
            if (mm.LastClickedButton == "ButtonRetry") {
                this.m_IabManager.QueueRedeems();
            } else if (mm.LastClickedButton == "ButtonCancelRight") {
                this.m_IabManager.ResetRedeems();
            } else {
                this.OnBack();
            }
            return;
        }
    }
    #endregion

    #region Methods

    private void Refresh() {

        if (this.m_IabManager == null) {
            return;
        }

        // Reopens the dialog on each refresh if it was closed.
        if (!this.m_Message.IsOpen()) {
            this.RequireState(this.m_Message);
        }

        IabManager.RedeemState status = this.m_IabManager.RedeemStatus;

        // Only Pending uses the progress text; Failed and any other non idle status use the error
        // text.
        string msg = status == IabManager.RedeemState.Pending ? "StateGameMobileWalletStatus.Progress"
                                                                : "StateGameMobileWalletStatus.Error";

        // switch content and button set
        switch (status) {
            // verificationresult is ok - close this message
        case IabManager.RedeemState.Idle:
            // Idle closes the state and returns, so no caption is set.
            this.OnBack();
            return;

            // verification error - offer retry
            case IabManager.RedeemState.Failed:
			this.m_Message.setButtonImage(StateMultiMessage.eRightButtonImage.BUTTON_IMAGE_CANCEL);
            this.m_Message.setButtonImage(StateMultiMessage.eButtonImage.BUTTON_IMAGE_RETRY);
            this.m_Message.setButtons(StateMultiMessage.eButtons.BUTTON_RIGHT | StateMultiMessage.eButtons.BUTTON_LEFT);
            break;

                // verfication during execution - just indicate status
        case IabManager.RedeemState.Pending:
				this.m_Message.setButtonImage(StateMultiMessage.eRightButtonImage.BUTTON_IMAGE_CANCEL);
            this.m_Message.setButtonImage(StateMultiMessage.eButtonImage.BUTTON_IMAGE_NONE);
            this.m_Message.setButtons(StateMultiMessage.eButtons.BUTTON_RIGHT | StateMultiMessage.eButtons.BUTTON_CANCEL);
            break;
        }

        // set caption
        this.m_Message.setCaption(StringTable.Translate(msg));
    }

    #endregion
}
