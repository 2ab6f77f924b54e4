/// <summary>
/// Wraps the native billing plugin: each public call forwards a named command with string arguments
/// through SendCommand, and answers come back as one semicolon-separated message. Initialize must
/// run first, since it stores the handler that every recognized answer is routed to. Callback
/// splits an answer into ReturnParams, and its first field picks the handler method. LoadData is
/// the one call that returns a value directly instead of through a callback.
/// </summary>
public class IabPlugin : PluginManager, VehiclePhysics.BillingService
{
	public const string METHOD_CONSUME_PURCHASES = "consumePurchases";

	public const string METHOD_DELETE = "deleteInventory";

	public const string METHOD_GETPRODUCTS = "getProducts";

	public const string METHOD_INIT = "init";

	public const string METHOD_LOAD_DATA = "loadData";

	public const string METHOD_PURCHASE = "purchase";

	public const string METHOD_SAVE_DATA = "saveData";

	public const string METHOD_TERMINATE = "terminate";

	public const string METHOD_RESTORE = "restore";

	/// <summary>
	/// Set by Initialize and read for every recognized answer, so it must be set before any answer
	/// arrives.
	/// </summary>
	protected VehiclePhysics.IBillingHandler Listener;

	public virtual void Initialize(VehiclePhysics.IBillingHandler dispatcher)
	{
		Listener = dispatcher;
		this.SendCommand(METHOD_INIT, new string[0]);
	}

	public virtual void Purchase(string sku)
	{
		App.Core.Global.LogCategoryMessage(LogCat.PLUGINS, "purchasing " + sku);
		string buildParams = UnityEngine.SystemInfo.deviceUniqueIdentifier;
		this.SendCommand(METHOD_PURCHASE, new string[2]
		{
			sku, buildParams
		});
	}

	public virtual void RequestProducts()
	{
		string buildParams = BuildProductList();
		this.SendCommand(METHOD_GETPRODUCTS, new string[1]
		{
			buildParams
		});
	}

	public void ConsumePurchases()
	{
		this.SendCommand(METHOD_CONSUME_PURCHASES, new string[0]);
	}

	public void Terminate()
	{
		App.Core.Global.LogCategoryMessage(LogCat.PLUGINS, "terminating IAB");
		this.SendCommand(METHOD_TERMINATE, new string[0]);
	}

	public void RestoreTransactions()
	{
		App.Core.Global.LogCategoryMessage(LogCat.PLUGINS, "restoring transactions");
		this.SendCommand(METHOD_RESTORE, new string[0]);
	}

	public void SaveData(string name, string data)
	{
		this.SendCommand(METHOD_SAVE_DATA, new string[2]
		{
			name, data
		});
	}

	public string LoadData(string name)
	{
		return this.RequestValue(METHOD_LOAD_DATA, new string[1]
		{
			name
		});
	}

	public void DeleteInventory()
	{
		this.SendCommand(METHOD_DELETE, new string[0]);
	}

	[System.Runtime.CompilerServices.SpecialName]
	protected override string PluginClassName()
	{
		return "IabPlugin";
	}

	protected override void Callback(string message)
	{
		App.Core.Global.LogCategoryMessage(LogCat.PLUGINS, "Callback received: " + message);
		// Empty messages are dropped without notifying the listener.
		if (!string.IsNullOrEmpty(message))
		{
			this.ReturnParams = message.Split(';');
			this.HasReturnParams();
		}
	}

	/// <summary>
	/// Returns an empty list here; the iOS subclass overrides it, and both RequestProducts and that
	/// subclass's Initialize send whatever it yields.
	/// </summary>
	protected virtual string BuildProductList()
	{
		return string.Empty;
	}

	/// <summary>
	/// The first field names the command being answered, and the whole array, that field included,
	/// goes to the matching listener method; unrecognized names are ignored. Consume answers reach
	/// OnSetupComplete and delete answers reach OnInventoryRefresh. Because this is declared new, a
	/// call through a PluginManager reference reaches the base boolean check instead.
	/// </summary>
	protected new virtual void HasReturnParams()
	{
		if (this.ReturnParams != null)
		{
			switch (this.ReturnParams[0])
			{
			case METHOD_PURCHASE:
				Listener.OnPurchaseResponse(this.ReturnParams);
				break;
			case METHOD_GETPRODUCTS:
				Listener.OnProductsLoaded(this.ReturnParams);
				break;
			case METHOD_TERMINATE:
				Listener.OnEmptyResponse(this.ReturnParams);
				break;
			case METHOD_CONSUME_PURCHASES:
				Listener.OnSetupComplete(this.ReturnParams);
				break;
			case METHOD_DELETE:
				Listener.OnInventoryRefresh(this.ReturnParams);
				break;
			case METHOD_RESTORE:
				Listener.OnRestoreResponse(this.ReturnParams);
				break;
			case "openPurchases":
				Listener.OnOpenPurchasesResponse(this.ReturnParams);
				break;
			case "error":
				Listener.OnErrorResponse(this.ReturnParams);
				break;
			}
		}
	}
}
