/*
 * Uploads a pending inventory change to the shop server and applies it locally only after the
 * server accepts it. OnShow saves the economy's InventoryInitialized flag and clears it. It then
 * opens a modal message child and calls StartUpload, which merges the change into a copy of the
 * current counts and pushes the shared transfer state with that upload. When the transfer state is
 * reported back through OnControlNodeAdded, errors are shown with retry options; otherwise
 * ApplyModification commits the change. OnHide puts the saved flag back.
 */
using UnityEngine;
using System.Linq;
using System.Collections.Generic;
using AdGeometry;
using App.Core;
using Networking;

public class StateApplyInventoryModification : State
{
    public string InventoryModification;

    /// <summary>
    /// Parsed form of InventoryModification. Every StartUpload rebuilds it from the string, so a
    /// retry starts from the string again.
    /// </summary>
    private ItemCounts pendingModification;

    private StateNetworkMessage messageState;

    /// <summary>
    /// OnHide restores this value, so the initialized flag is false only while this state is
    /// showing.
    /// </summary>
    private bool wasInventoryInitialized;

    private bool hasFinished;

    public StateApplyInventoryModification()
    {
    }

    public bool HasFinished
    {
        get
        {
            return this.hasFinished;
        }
        private set
        {
            this.hasFinished = value;
        }
    }

    public override void OnControlNodeAdded(ControlNode n)
    {
        base.OnControlNodeAdded(n);
        StateNetworkTransferShop stateNetworkTransferShop = (object)n as StateNetworkTransferShop;
        if (stateNetworkTransferShop == null)
        {
            return;
        }
        if (stateNetworkTransferShop.HadConnectionError)
        {
            this.ShowConnectionError();
            return;
        }
        if (stateNetworkTransferShop.HadError)
        {
            // Shows the first non-empty message from any command in the batch, or just the heading
            // when no command has a message.
            IEnumerable<ClientCommand> list = stateNetworkTransferShop.FindCommands<ClientCommand>().Where((ClientCommand n1) => !string.IsNullOrEmpty(n1.GetMessage()));
            string text = list.Select((ClientCommand n1) => n1.GetMessage()).FirstOrDefault<string>();
            this.ShowCommandError(text);
            return;
        }
        this.ApplyModification();
    }
    public override void OnHide()
    {
        State.Get<EconomyManagerBase>().InventoryInitialized = this.wasInventoryInitialized;
        base.OnHide();
    }
    public override void OnShow()
    {
        base.OnShow();
        EconomyManagerBase economyManagerBase = State.Get<EconomyManagerBase>();
        this.wasInventoryInitialized = economyManagerBase.InventoryInitialized;
        // With nothing to apply, the state closes at once, and OnHide still restores the flag.
        if (string.IsNullOrEmpty(this.InventoryModification))
        {
            this.Close();
            return;
        }
        State.Get<EconomyManagerBase>().InventoryInitialized = (false);
        this.IsModal = true;
        this.messageState = this.OpenChild<StateNetworkMessage>();
        this.messageState.OnButtonOkClick = new System.Action(this.OnOkClick);
        this.messageState.OnButtonCancelClick = new System.Action(this.OnCancelClick);
        this.messageState.OnButtonRetryClick = new System.Action(this.OnRetryClick);
        this.StartUpload();
    }
    private void OnCancelClick()
    {
        this.Close();
    }
    private void OnOkClick()
    {
        this.Close();
    }
    private void OnRetryClick()
    {
        this.StartUpload();
    }
    private void ShowCommandError(string n)
    {
        n = StringTable.Translate("StateNetworkTransfer.Text.CommandError") + "\n" + n;
        this.messageState.SetText(n);
        this.messageState.SetButtons(false, true, true);
    }
    private void ShowConnectionError()
    {
        this.messageState.SetText(StringTable.Translate("StateNetworkTransfer.Text.ConnectionError"));
        this.messageState.SetErrorButtons(false, true, true);
    }
    /// <summary>
    /// Applies the same parsed change that was uploaded, saves it, and broadcasts a refresh so
    /// listeners update their counts.
    /// </summary>
    private void ApplyModification()
    {
        IabManager iabManager = State.Get<IabManager>();
        iabManager.Inventory.Apply(this.pendingModification);
        iabManager.Inventory.Save();
        this.pendingModification = null;
        this.HasFinished = (true);
        this.messageState.SetText(StringTable.Translate("StateApplyInventoryModification.Text.Finished"));
        this.messageState.SetFinishedButtons(false, false, false);
        ControlNode.Broadcast(new IabManager.RefreshMessage(), true);
    }
    private void StartUpload()
    {
        this.HasFinished = (false);
        this.messageState.SetText(StringTable.Translate("StateApplyInventoryModification.Text"));
        this.messageState.SetButtons(true, true, false);
        string text;
        this.pendingModification = ItemCounts.Deserialize2(this.InventoryModification, out text);
        // Works on a clone so the live inventory stays untouched if the upload fails. The server
        // receives the full merged counts, not only the change.
        ItemCounts fS = Global.ProtoClone<ItemCounts>(State.Get<IabManager>().Inventory.GetCounts());
        fS.Merge(this.pendingModification);
        StateNetworkTransferShop stateNetworkTransferShop = State.Get<StateNetworkTransferShop>();
        string text2 = State.Get<EconomyManagerBase>().GetInventoryKey();
        stateNetworkTransferShop.AddInventoryUploadCommand(fS, text2, true);
        this.PushChild(stateNetworkTransferShop);
    }
}
