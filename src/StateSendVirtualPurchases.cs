/*
 * Uploads the inventory's queued transfer records, one VirtualPurchaseRequest each, for the
 * current edition. Each response removes the oldest pending record from the local copy and the
 * inventory queue, so responses must arrive in command order; an empty queue finishes at once.
 * After a command error, but not a connection error, all records still pending are dropped from
 * the inventory.
 */
using System.Collections.Generic;
using System.Linq;
using AdGeometry;
using App.Core;

public class StateSendVirtualPurchases : StateSendSessionless
{
	private List<InAppInventory.TransferRecord> pendingTransfers;

	public StateSendVirtualPurchases()
	{
	}

	protected override void HandleResponse(Networking.ClientCommand command)
	{
		InAppInventory.TransferRecord transfer = this.pendingTransfers.First<InAppInventory.TransferRecord>();
		this.pendingTransfers.RemoveAt(0);
		State.Get<IabManager>().Inventory.GetTransfers().Remove(transfer);
		if (this.pendingTransfers.Count == 0)
		{
			this.Finish();
		}
	}

	public override void Execute()
	{
		base.Execute();
		this.ProtocolIndex = 1;
		InAppInventory inventory = State.Get<IabManager>().Inventory;
		if (inventory.GetTransfers().Count == 0)
		{
			this.Finish();
			return;
		}
		// A copy, so the inventory list can shrink while this one tracks what is outstanding.
		this.pendingTransfers = new List<InAppInventory.TransferRecord>(inventory.GetTransfers());
		GameArgumentsBase gameArgumentsBase = State.Get<GameArgumentsBase>();
		string id = gameArgumentsBase.Edition.Id;
		foreach (InAppInventory.TransferRecord transfer in this.pendingTransfers)
		{
			this.AddCommand(new GameServerCalls.VirtualPurchaseRequest(this, id, transfer));
		}
		this.Send();
	}

	protected override void Finish()
	{
		base.Finish();
		if (this.HadError && !this.HadConnectionError)
		{
			StateSendVirtualPurchases.RollbackHelper helper = new StateSendVirtualPurchases.RollbackHelper();
			Global.LogError(base.GetType().Name + " failed, command error", null);
			helper.iabManager = State.Get<IabManager>();
			this.pendingTransfers.ForEach(helper.RemoveFromInventory);
		}
	}

	private sealed class RollbackHelper
	{
		internal IabManager iabManager;

		public RollbackHelper()
		{
		}

		internal void RemoveFromInventory(InAppInventory.TransferRecord transfer)
		{
			this.iabManager.Inventory.GetTransfers().Remove(transfer);
		}
	}
}
