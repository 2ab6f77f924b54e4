namespace VehiclePhysics
{
	/// <summary>The store's billing as the game drives it (a store plug-in: IabPlugin on Android, iOS, Facebook): it is
	/// started with the handler that hears its answers, lists the products, buys, consumes, restores and ends, and keeps
	/// the game's stored purchase data.</summary>
	public interface BillingService
	{
		/// <summary>
		/// The dispatcher is the handler that hears the store's answers to the requests below.
		/// </summary>
		void Initialize(IBillingHandler dispatcher);

		void RequestProducts();

		void Purchase(string sku);

		void ConsumePurchases();

		void RestoreTransactions();

		void Terminate();

		/// <summary>
		/// Keeps a string under a name; LoadData reads it back by the same name.
		/// </summary>
		void SaveData(string name, string data);

		string LoadData(string name);

		void DeleteInventory();
	}
}
