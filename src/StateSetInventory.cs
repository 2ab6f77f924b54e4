/*
 * Uploads the inventory's full item counts, serialized with the economy inventory key as suffix,
 * in one SetInventoryRequest. hasChanges is cleared before sending so that changes made during the
 * request set it again, and any error sets it back to true. After a command error, later runs
 * close instead of sending.
 */
using AdGeometry;
using App.Core;

public class StateSetInventory : StateSendSessionless
{
	private bool commandFailed;

	public StateSetInventory()
	{
	}

	protected override void HandleResponse(Networking.ClientCommand command)
	{
		// Any response type other than SetInventoryRequest is reported through Global.Fail; the
		// state finishes either way.
		GameServerCalls.SetInventoryRequest response = command as GameServerCalls.SetInventoryRequest;
		if (response == null)
		{
			Global.Fail("12" + command);
		}
		this.Finish();
	}

	public override void Execute()
	{
		base.Execute();
		if (this.commandFailed)
		{
			this.Close();
		}
		else
		{
			State.Get<IabManager>().Inventory.hasChanges = false;
			this.ProtocolIndex = 1;
			GameArgumentsBase gameArgumentsBase = State.Get<GameArgumentsBase>();
			InAppInventory inventory = State.Get<IabManager>().Inventory;
			string id = gameArgumentsBase.Edition.Id;
			string inventoryKey = State.Get<EconomyManagerBase>().GetInventoryKey();
			string serializedItems = inventory.GetItemCounts().Serialize(inventoryKey);
			this.AddCommand(new GameServerCalls.SetInventoryRequest(this, id, serializedItems, false));
			this.Send();
		}
	}

	protected override void Finish()
	{
		base.Finish();
		if (this.HadError)
		{
			State.Get<IabManager>().Inventory.hasChanges = true;
			if (!this.HadConnectionError)
			{
				Global.LogError(base.GetType().Name + " failed, command error", null);
				this.commandFailed = true;
			}
		}
	}
}
