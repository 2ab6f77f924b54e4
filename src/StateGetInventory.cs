/*
 * Fetches the inventory from the server on protocol index 1. When the reply carries a pending
 * Currency change, it hands that change to StateApplyInventoryModification. The state finishes
 * when that child is reported back, when the change is empty, or when the reply is of an
 * unexpected type.
 */
using Magic.Game.Common;
using App.Core;
using GameServerCalls;
using UnityEngine;

public class StateGetInventory : StateSendSessionless
{
    /// <summary>
    /// Set after a command error that is not a connection error. Later shows then close at once
    /// without sending anything.
    /// </summary>
    private bool failedPermanently;
    public StateGetInventory()
    {
    }
    public override void OnControlNodeAdded(ControlNode n)
    {
        StateApplyInventoryModification stateApplyInventoryModification = (object)n as StateApplyInventoryModification;
        if (stateApplyInventoryModification != null)
        {
            this.Finish();
        }
    }
    protected override void HandleResponse(Networking.ClientCommand n)
    {
        // Any other command type is reported through Global.Fail and ends the state.
        GetInventoryRequest gm = (object)n as GetInventoryRequest;
        if (gm == null)
        {
            Global.Fail("10" + n);
            this.Finish();
            return;
        }
        // Set before the empty check, so a reply with no change still counts as received.
        State.Get<EconomyManagerBase>().GotInventoryFromServer = (true);
        if (string.IsNullOrEmpty(gm.Currency))
        {
            this.Finish();
            return;
        }
        StateApplyInventoryModification stateApplyInventoryModification = State.Get<StateApplyInventoryModification>();
        stateApplyInventoryModification.InventoryModification = gm.Currency;
        this.PushChild(stateApplyInventoryModification);
    }
    public override void OnShow()
    {
        base.OnShow();
        if (this.failedPermanently)
        {
            this.Close();
        }
        else
        {
            this.ProtocolIndex = 1;
            GameArgumentsBase gameArgumentsBase = State.Get<GameArgumentsBase>();
            string id = gameArgumentsBase.Edition.Id;
            this.AddCommand(new GetInventoryRequest(this, id));
            this.Send();
        }
    }
    protected override void Finish()
    {
        base.Finish();
        if (this.HadError && !this.HadConnectionError)
        {
            Global.LogError(base.GetType().Name + " failed, command error", null);
            this.failedPermanently = (true);
        }
    }
}
