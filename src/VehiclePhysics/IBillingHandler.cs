namespace VehiclePhysics
{
	/// <summary>The game's side of in-app billing (the IabManager): it hears the store plug-in's answers, each as the
	/// answer's fields (field 0 the call it answers), and gives the store the base address of the game's server.</summary>
	public interface IBillingHandler
	{
		/// <summary>"purchase": the product bought, its order and time.</summary>
		bool OnPurchaseResponse(string[] response);

		/// <summary>"getProducts": the products on sale, each base64 of "id;price;...".</summary>
		void OnProductsLoaded(string[] response);

		/// <summary>"terminate": the store session ended.</summary>
		void OnEmptyResponse(string[] response);

		/// <summary>"consumePurchases": the open consumables are consumed, billing is ready.</summary>
		void OnSetupComplete(string[] response);

		/// <summary>"deleteInventory": the stored purchases are gone.</summary>
		void OnInventoryRefresh(string[] response);

		/// <summary>"restore": the purchases the store still knows, each base64 of "id;order;time".</summary>
		void OnRestoreResponse(string[] response);

		/// <summary>"openPurchases": purchases paid but not yet granted, three fields each.</summary>
		void OnOpenPurchasesResponse(string[] response);

		/// <summary>"error": field 1 says what failed.</summary>
		void OnErrorResponse(string[] response);

		/// <summary>The game server's base address, for the store to check receipts against.</summary>
		string GetServerBaseUrl();
	}
}
