using Magic.Gui.Unity.Reader;
using Magic.Gui.Unity;
using UnityEngine;
using App.Core;

/// <summary>
/// Modal state that runs a purchase or a restore through the platform's billing manager and shows
/// the outcome in a StateMultiMessage child. Closing that child leaves this state.
/// </summary>
public class StateIab : State
{
    #region Constants

    /// <summary>
    /// message type
    /// </summary>
    protected enum IabState
    {
        Pending,
        Failed,
        Succeeded
    }    

    #endregion

    #region Fields

    /// <summary>
    /// state
    /// </summary>
    protected IabState currentState;

    /// <summary>
    /// manager
    /// </summary>
    private IabManager mImp;

    #endregion

    #region Constructors

    public StateIab()
    {
    }

    #endregion

    #region Properties

    /// <summary>
    /// was an error occured
    /// </summary>
    public bool WasError
    {
        get
        {
            return this.currentState == IabState.Failed;
        }
    }

    #endregion

    #region Methods

    /// <summary>
    /// child finished
    /// </summary>
    /// <param name="child">
    /// A <see cref="ControlNode"/>
    /// </param>
    public override void OnChildFinished(ControlNode child)
    {
        base.OnChildFinished(child);

        // Only the message child ends this state, so dismissing the WAIT, RETRY or OK dialog
        // leaves the whole purchase flow.
        if (child is StateMultiMessage)
        {
            LeaveState();
        }
    }

    /// <summary>
    /// leave
    /// </summary>
    public override void Leave()
    {
        // Undoes the Register call in Enter before the base leave.
        State.Get<MenuBarManager>().ShowLast(this);
        base.Leave();
    }

    /// <summary>
    /// Enter
    /// </summary>
    public override void Enter()
    {
        base.Enter();

        // Paired with ShowLast in Leave.
        this.IsModal = true;
        State.Get<MenuBarManager>().Register(this);
        // The Unity runtime check comes first, so an iPhone player uses the iOS manager whatever
        // the Magic platform says. Every other case that is not the webplayer gets the Android
        // manager.
        if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            this.mImp = State.Get<IabIosManager>();
        }
        else if (Global.CurrentMagicPlatform() == MagicPlatform.WEBPLAYER)
        {
            this.mImp = State.Get<IabFacebookManager>();
        }
        else
        {
            this.mImp = State.Get<IabAndroidManager>();
        }
    }

    /// <summary>
    /// event
    /// </summary>
    /// <param name="evt">
    /// A <see cref="System.Object"/>
    /// </param>
    /// <param name="consumed">
    /// A <see cref="System.Boolean"/>
    /// </param>
    public override void HandleMessage(object evt, ref bool consumed)
    {
        base.HandleMessage(evt, ref consumed);

        // A failed result may leave without any text (see ShouldContinue). A successful result
        // leaves without showing a message.
        if (evt is IabManager.IabResultMessage)
        {
            IabManager.IabResultMessage initialized = evt as IabManager.IabResultMessage;
            if (initialized.IsFailure())
            {                    
                this.OnError(initialized.Result);
            }
            else
            {
                this.OnSucceeded();
            }
        }
        else if (evt is IabManager.PurchaseMessage)
        {
            IabManager.PurchaseMessage purchased = evt as IabManager.PurchaseMessage;
            // Consumable purchases use their own text key.
            string key = purchased.Purchase.IsConsumable() ? "StateIab.Purchased.Consumable" : "StateIab.Purchased";
            string msg = StringTable.Translate(key);
            this.SetState(IabState.Succeeded, msg);
        }
        else if (evt is IabManager.RestoreMessage)
        {
            string msg = StringTable.Translate("StateIab.Restored");
            this.SetState(IabState.Succeeded, msg);
        }
        else if (evt is IabManager.ProductsMessage)
        {
            // A product list arriving counts as success and leaves the state.
            this.OnSucceeded();
        }
    }

    /// <summary>
    /// cancel button pressed
    /// </summary>
    public void ProcessPendingPurchases()
    {
        // Needs Enter to have run, because mImp is only assigned there.
        this.mImp.RefreshBilling();
    }

    /// <summary>
    /// buy
    /// </summary>
    /// <param name="sku">
    /// A <see cref="System.String"/>
    /// </param>
    public void Purchase(string sku)
    {
        // Pending is set first so the WAIT dialog is up before the request starts. The answer
        // comes back as a message in HandleMessage.
        this.SetState(IabState.Pending, StringTable.Translate("StateIab.InProgress"));

        this.mImp.ProcessBillingEvent(sku);
    }

    /// <summary>
    /// restore
    /// </summary>
    public void RestorePurchases()
    {
        // Like Purchase, this shows the WAIT dialog before the billing call.
        this.SetState(IabState.Pending, StringTable.Translate("StateIab.Restoring"));

        this.mImp.StartBillingSession();
    }

    /// <summary>
    /// show a kind of message
    /// </summary>
    /// <param name="level">
    /// A <see cref="IabState"/>
    /// </param>
    /// <param name="message">
    /// A <see cref="System.String"/>
    /// </param>
    protected void SetState(IabState level, string message)
    {
        // Set before UpdateMessageAdapter, which reads it to pick the dialog type.
        this.currentState = level;
        StateMultiMessage msgState = State.Get<StateMultiMessage>();
        // The dialog is opened only once. Later calls reuse it and only change its type and text.
        if (!msgState.IsEntered)
        {
            this.OpenState<StateMultiMessage>();
        }

        this.UpdateMessageAdapter();
        msgState.SetText(message);
    }

    /// <summary>
    /// update multi message
    /// </summary>
    private void UpdateMessageAdapter()
    {
        StateMultiMessage msgState = State.Get<StateMultiMessage>();
        // Pending maps to WAIT, Failed to RETRY, and Succeeded to OK.
        msgState.Type = this.currentState == IabState.Pending ? StateMultiMessage.MessageType.WAIT : this.currentState == IabState.Failed ? StateMultiMessage.MessageType.RETRY : StateMultiMessage.MessageType.OK;
    }

    /// <summary>
    /// pretty prints a result
    /// </summary>
    /// <param name="result">
    /// A <see cref="IabManager.IabResult"/>
    /// </param>
    /// <returns>
    /// A <see cref="System.String"/>
    /// </returns>
    public static string GetResultMessage(IabManager.IabResult result)
    {
        // The key is "StateIab." plus the enum name, e.g. ERROR_CONSUME gives
        // "StateIab.ERROR_CONSUME". Each result needs such an entry in the string table.
        return StringTable.Translate("StateIab." + result);
    }

    /// <summary>
    /// true if the result should not be shown to the user
    /// </summary>
    private bool ShouldContinue(IabManager.IabResult state)
    {
        // These three results leave quietly and never reach the RETRY dialog.
        return state == IabManager.IabResult.ERROR_ITEMS_ALREADY_RECEIVED || state == IabManager.IabResult.ERROR_INITIALIZING_FAILED || state == IabManager.IabResult.ERROR_CONSUME;
    }

    /// <summary>
    /// was an error occured
    /// </summary>
    /// <param name="result">
    /// A <see cref="IabManager.IabResult"/>
    /// </param>
    private void OnError(IabManager.IabResult result)
    {
        if (this.ShouldContinue(result))
        {
            this.LeaveState();
        }
        else
        {
            string msg = StateIab.GetResultMessage(result);
            this.SetState(IabState.Failed, msg);
        }
    }

    /// <summary>
    /// marks the state as succeeded and leaves it
    /// </summary>
    private void OnSucceeded()
    {
        // Set before leaving so that WasError reads false afterwards.
        this.currentState = IabState.Succeeded;
        this.LeaveState();
    }

    #endregion
}
