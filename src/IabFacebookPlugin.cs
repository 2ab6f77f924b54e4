/*
 * Bridges the in-app billing layer to Facebook's Graph API and canvas payments for product lists
 * and purchases. UpdateOrdered polls the Facebook plugin each tick. Once the plugin reports ready,
 * one GET request goes out for each configured product that has a Facebook object id. Each reply
 * becomes a semicolon record, is base64-encoded and is appended to a shared accumulator; when all
 * have parsed, they are sent together as one "getProducts;..." string through Callback. A purchase
 * opens a pay dialog for a URL built from the app's configured base address and the SKU, and the
 * payment id comes back as a "purchase;..." string. In the editor, SendCommandInEditor answers
 * with fixed sample data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using App.Configuration;
using App.Core;
using VehiclePhysics;

internal class IabFacebookPlugin : IabPlugin
{
	#region Private fields
	
	private FbPluginManager fbPlugin;
	
	/// <summary>
	/// Collects base64 product records joined by ';' as replies arrive; a failed reply replaces it
	/// with the bare "getProducts;" prefix, which RequestProducts checks as an error marker.
	/// </summary>
	private string loadedProductOriginal = string.Empty;
	
	/// <summary>
	/// SKU of the latest Purchase call; read only by the editor's sample purchase receipt.
	/// </summary>
	private string loadedProduct;
	/// <summary>
	/// SKU of the pending purchase; it goes into the "purchase;..." result and is cleared once the
	/// pay callback runs.
	/// </summary>
	private string selectedProductOriginal = string.Empty;
	/// <summary>
	/// Counted by BuildProductList; the product list is reported once nofOfProductsRetrieved
	/// reaches this value.
	/// </summary>
	private int nofOfProducts = 0;
	/// <summary>
	/// Incremented by GetProductInfo for each reply that parses.
	/// </summary>
	private int nofOfProductsRetrieved = 0;
	
	/// <summary>
	/// Set by UpdateOrdered once the Facebook plugin reports ready; before that RequestProducts
	/// returns at once and Purchase reports "error;".
	/// </summary>
	private bool initialized = false;
	private List<XmlInAppProduct> products;
	
	#endregion
	
	#region Public Constructors
	
	public IabFacebookPlugin()
	{
	}
	
	#endregion
	
	#region Protected methods
	
	/// <summary>
	/// Loads the products configured for the running package, joins their non-empty FbObjectId
	/// values with ';' and counts each one into nofOfProducts. Example: ids "a", "" and "b" give
	/// "a;b" and add 2 to the count.
	/// </summary>
	protected override string BuildProductList()
	{
		var currentAppId = State.GetManager<ApplicationArguments>().Package.ProductIdentifier;
		
		this.products = AppConfig2.GetSection<XmlInAppBilling>().GetProductsForApplication(currentAppId);
		
		var productIds = string.Empty;
		
		foreach (var product in this.products)
		{
			if (!product.FbObjectId.Length.Equals(0))
			{
				this.nofOfProducts++;
				
				if (!productIds.Length.Equals(0))
				{
					productIds += ";";
				}
				productIds += product.FbObjectId;
			}
		}
		
		return productIds;
	}
	
	/// <summary>
	/// In the editor, answers each listed billing command with a fixed onProgress string and a null
	/// return; any other command goes to the base implementation.
	/// </summary>
	protected override string SendCommandInEditor(string method, out string onProgress, params string[] args)
	{
		string priceData;
		string priceData1;
		string priceData2;
		string priceData3;
		string priceData4;
		string priceData5;
		string priceData6;
		string priceData7;
		string priceData8;
		string priceData9;
		string priceData10;
		string priceData11;
		string priceData12;
		string priceData13;
		string priceData14;
		string priceData15;
		string priceData16;
		string priceData17;
		string priceData18;
		string priceData19;

		var random = new Random();
		
		switch (method)
		{
			case "loadInventory":
				onProgress = "loadInventory;";
				return null;

			case METHOD_DELETE:
				onProgress = METHOD_DELETE;
				return null;

			case "saveInventory":
				onProgress = "saveInventory";
				return null;

			case METHOD_INIT:
			case METHOD_GETPRODUCTS:
				// Each record uses the same six ';'-separated positions as GetProductInfo's
				// records and is base64-encoded; the list goes out in the order megapack,
				// armorpack, levelpack, bikepack, then credits_5 down to credits_1.
				priceData = @"credits_1;€ 0,89;0.89;Coins, coins, coins;10.000 coins;0";
				priceData1 = Convert.ToBase64String(Encoding.UTF8.GetBytes(priceData));
				priceData2 = @"credits_2;€ 1,79;1.79;Stack of coins;25.000 coins;0";
				priceData3 = Convert.ToBase64String(Encoding.UTF8.GetBytes(priceData2));
				priceData4 = @"credits_3;€ 2,49;2.49;Pile of coins;40.000 coins;0";
				priceData5 = Convert.ToBase64String(Encoding.UTF8.GetBytes(priceData4));
				priceData6 = @"credits_4;€ 3,49;3.49;Bucket of coins;60.000 coins;0";
				priceData7 = Convert.ToBase64String(Encoding.UTF8.GetBytes(priceData6));
				priceData8 = @"credits_5;€ 5,49;5.49;Chest of coins;100.000 coins;0";
				priceData9 = Convert.ToBase64String(Encoding.UTF8.GetBytes(priceData8));
				priceData10 = @"megapack;€ 5,49;5.49;Mega Pack; Indestructible Titanium Skis and all bonus tracks;0";
				priceData11 = Convert.ToBase64String(Encoding.UTF8.GetBytes(priceData10));
				priceData12 = @"levelpack;€ 6,29;6.29;Level Pack; All 12 levels instantly unlocked;0";
				priceData13 = Convert.ToBase64String(Encoding.UTF8.GetBytes(priceData12));
				priceData14 = @"bikepack;€ 6,29;6.29;Bike Pack; Contains all available bikes;0";
				priceData15 = Convert.ToBase64String(Encoding.UTF8.GetBytes(priceData14));
				priceData16 = @"armorpack;€ 6,29;6.29;Armor Pack; Instant full upgrade of the body armor;0";
				priceData17 = Convert.ToBase64String(Encoding.UTF8.GetBytes(priceData16));
				onProgress = "getProducts;" + priceData11 + ";" + priceData17 + ";" + priceData13 + ";" + priceData15 + ";" + priceData9 + ";" + priceData7 + ";" + priceData5 + ";" + priceData3 + ";" + priceData1;
				return null;

			case "openPurchases":
				onProgress = "openPurchases";
				return null;

			case METHOD_PURCHASE:
				// Random.Next excludes its upper bound, so the order id runs from 0 to 9999998;
				// the receipt carries the SKU from the latest Purchase and is base64-encoded after
				// the "purchase;" prefix.
				priceData18 = string.Empty + random.Next(0, 9999999);
				priceData19 = @"{""orderId"":""" + priceData18 + @""",""packageName"":""com.bratenor.sc"",""productId"":""" + this.loadedProduct + @""",""purchaseTime"":1363175396000,""purchaseState"":0,""developerPayload"":""47e3b6d02ff773ac"",""purchaseToken"":""""}";
				string priceData20 = Convert.ToBase64String(Encoding.UTF8.GetBytes(priceData19));

				onProgress = "purchase;" + priceData20 + ";";

				return null;
			case METHOD_CONSUME_PURCHASES:
				onProgress = "consumePurchases;test.consumable;" + random.Next(0, 9999999);
				return null;

			case METHOD_TERMINATE:
				onProgress = METHOD_TERMINATE;
				return null;

			default:
				break;
		}
		
		return base.SendCommandInEditor(method, out onProgress);
	}
	
	#endregion

	#region Public methods

	public override void RequestProducts()
	{
		if (!this.initialized)
		{
			return;
		}
		
		// Clears the accumulator so records from an earlier request are not reported again.
		this.loadedProductOriginal = string.Empty;
		
		var productIds = this.BuildProductList();
		
		foreach (var productId in productIds.Split(';'))
		{
			// Each request answers through getProductInfoCallback.
			this.retreiveProductInfo(productId);
		}
		
		// If a failed reply has already replaced the accumulator with the bare prefix by the time
		// all requests are issued, the listener gets "error" here as well as the "error;" that the
		// callback already sent.
		if (this.loadedProductOriginal.Contains("getProducts;"))
		{
			this.Callback("error");
			Global.LogMessage("error in reteriveing one of the products");
			return;
		}
	}

	/// <summary>
	/// Clears initialized, so the next UpdateOrdered that sees the plugin ready starts a fresh
	/// product request.
	/// </summary>
	public override void Initialize(IBillingHandler listener)
	{
		this.Listener = listener;
		this.fbPlugin = State.GetManager<FbPluginManager>();
		this.initialized = false;
	}

	#endregion

	#region Update on Tick

	public override void UpdateOrdered()
	{
		base.UpdateOrdered();
		
		if (this.fbPlugin != null && !this.initialized)
		{
			bool fbPluginInitialized = this.fbPlugin.Initialized;
			if (fbPluginInitialized && !this.initialized)
			{
				// Must be true before RequestProducts runs, because RequestProducts returns early
				// otherwise.
				this.initialized = fbPluginInitialized;
				this.RequestProducts();
			}
			this.initialized = fbPluginInitialized;
		}
	}

	#endregion
	
	#region Callback methods

	/// <summary>
	/// Reads "payment_id" from the pay dialog's JSON reply. A reply that is not an object, a
	/// missing key or a null value is logged and gives false with an empty id.
	/// </summary>
	private bool GetPaymentId(string responseString, out string paymentId)
	{
		try
		{
			var d = (Dictionary<string, object>)Facebook.MiniJSON.Json.Deserialize(responseString);
			
			paymentId = d["payment_id"].ToString();
			return true;
		}
		
		catch (System.InvalidCastException err)
		{
			Global.LogCategoryMessage(LogCat.PLUGINS, "InvalidCastException");
			Global.LogCategoryMessage(LogCat.PLUGINS, err.Message);
		}
		
		catch (System.Collections.Generic.KeyNotFoundException err)
		{
			Global.LogCategoryMessage(LogCat.PLUGINS, "KeyNotFoundException");
			Global.LogCategoryMessage(LogCat.PLUGINS, err.Message);
		}
		
		catch (System.NullReferenceException err)
		{
			Global.LogCategoryMessage(LogCat.PLUGINS, "NullReferenceException");
			Global.LogCategoryMessage(LogCat.PLUGINS, err.Message);
		}
		
		paymentId = string.Empty;
		return false;
	}
	
	/// <summary>
	/// Turns a Graph object reply into "id;currency amount;amount in
	/// hundredths;title;description;0". The id is the URL's file name without its extension, so a
	/// url ending in "/credits_2.html" gives "credits_2"; with currency "EUR", an amount of 2.5
	/// gives "EUR 2.50" and 250. Cast, key and null failures are logged and give false with an
	/// empty string.
	/// </summary>
	private bool GetProductInfo(string responseString, out string productInfo)
	{
		try
		{
			var d = (Dictionary<string, object>)Facebook.MiniJSON.Json.Deserialize(responseString);
			
			var data = (List<object>)((Dictionary<string, object>)d["data"])["price"];
			
			string amount = string.Empty;
			string currency = string.Empty;
			// If the price list holds several entries, the last entry's amount and currency are
			// used.
			foreach (var item in data)
			{
				Dictionary<string, object> foo = (Dictionary<string, object>)item;
				amount = foo["amount"].ToString();
				currency = foo["currency"].ToString();
			}
			
			string url = (string)d["url"];
			
			string productID = System.IO.Path.GetFileNameWithoutExtension(url);
			string productPriceLocalized = currency + " " + amount;
			
			int priceValueAmount = (int)(float.Parse(amount) * 100.0f);
			
			StringBuilder value = new StringBuilder();
			value.Append(productID);
			value.Append(";" + productPriceLocalized);
			value.Append(";" + priceValueAmount);
			value.Append(";" + (string)d["title"]);
			value.Append(";" + (string)d["description"]);
			value.Append(";0");
			
			productInfo = value.ToString();
			
			// Counted only here, so failed replies never count toward the completion check.
			nofOfProductsRetrieved++;
			
			return true;
		}

		catch (System.InvalidCastException err)
		{
			Global.LogCategoryMessage(LogCat.PLUGINS, "InvalidCastException");
			Global.LogCategoryMessage(LogCat.PLUGINS, err.Message);
		}
		
		catch (System.Collections.Generic.KeyNotFoundException err)
		{
			Global.LogCategoryMessage(LogCat.PLUGINS, "KeyNotFoundException");
			Global.LogCategoryMessage(LogCat.PLUGINS, err.Message);
		}
		
		catch (System.NullReferenceException err)
		{
			Global.LogCategoryMessage(LogCat.PLUGINS, "NullReferenceException");
			Global.LogCategoryMessage(LogCat.PLUGINS, err.Message);
		}

		productInfo = string.Empty;
		return false;
	}

	/// <summary>
	/// Logs the error and reports "error", without the trailing ';' that the FBResult path uses.
	/// </summary>
	private void getProductInfoCallback(string error)
	{
		Global.LogCategoryError(LogCat.PLUGINS, "Error: " + error, null);
		
		this.Callback("error");
	}

	private void getProductInfoCallback(FBResult result)
	{
		var productInfo = string.Empty;
		if (string.IsNullOrEmpty(result.Error) && this.GetProductInfo(result.Text, out productInfo))
		{
			if (this.loadedProductOriginal.Length > 0)
			{
				this.loadedProductOriginal += ";";
			}
			Global.LogCategoryMessage(LogCat.PLUGINS, "retreiving products from fb: " + productInfo);
			this.loadedProductOriginal += Convert.ToBase64String(Encoding.UTF8.GetBytes(productInfo));
			
			// Reports once every counted product has parsed; with nofOfProducts at 3, the third
			// success sends "getProducts;r1;r2;r3", where each r is a base64 record.
			if (this.nofOfProductsRetrieved >= this.nofOfProducts)
			{
				string result1 = "getProducts;" + loadedProductOriginal;
				this.Callback(result1);
			}
		}
		else
		{
			// A failed reply drops the records gathered so far and leaves the bare prefix as the
			// error marker for RequestProducts.
			this.loadedProductOriginal = "getProducts;";
			this.Callback("error;");
		}
	}

	private void retreiveProductInfo(string id)
	{
		// The id itself is the Graph API path, fetched with GET and no parameters; the reply goes
		// to the FBResult overload of getProductInfoCallback.
		string fbApi = string.Empty + id + string.Empty;
		FB.API(fbApi, Facebook.HttpMethod.GET, getProductInfoCallback, (Dictionary<string, string>) null);
	}

	/// <summary>
	/// Sends "purchase;sku;paymentId;time", where time is UTC milliseconds since the Unix epoch;
	/// for example, 1.5 s after the epoch gives 1500. An error or an unreadable reply sends
	/// "error;", and the pending SKU is cleared in both cases.
	/// </summary>
	private void purchaseItemCallback(FBResult result)
	{
		string paymentId;
		if (string.IsNullOrEmpty(result.Error) && this.GetPaymentId(result.Text, out paymentId))
		{
			long unixTime = (long)(System.DateTime.UtcNow - new System.DateTime(1970, 1, 1)).TotalMilliseconds;
			string result1 = "purchase;" + this.selectedProductOriginal + ";" + paymentId + ";" + unixTime;
			this.Callback(result1);
		}
		else
		{
			this.Callback("error;");
		}

		this.selectedProductOriginal = string.Empty;
	}

	#endregion

	#region Facebook methods

	public override void Purchase(string sku)
	{
		XmlIabApp iabApp;
		string productURL;
		string purchaseURL;
		
		if (!this.initialized)
		{
			this.Callback("error;");
			return;
		}
		
		// loadedProduct feeds the editor receipt; selectedProductOriginal feeds
		// purchaseItemCallback.
		this.loadedProduct = sku;
		this.selectedProductOriginal = sku;
		
		string currentAppId = State.GetManager<ApplicationArguments>().Package.ProductIdentifier;

		iabApp = AppConfig2.GetSection<XmlInAppBilling>().Apps.Where(x => x.Id == currentAppId).FirstOrDefault();

		if (iabApp != null)
		{
			// Adds a missing trailing slash, so a base of ".../shop" or ".../shop/" both give
			// ".../shop/credits_1.html" for SKU credits_1.
			productURL = iabApp.FbUrl.EndsWith("/") ? iabApp.FbUrl : iabApp.FbUrl + "/";
			purchaseURL = productURL + sku + ".html";
		
			Global.LogCategoryMessage(LogCat.PLUGINS, "purchasing fb product: " + purchaseURL);
			
			this.purchaseItem(purchaseURL);
		}
	}

	private void purchaseItem(string productUrl)
	{
		if (productUrl == null)
		{
			this.Callback("error;");
			return;
		}
		
		Facebook.FacebookDelegate callback = new Facebook.FacebookDelegate(this.purchaseItemCallback);
		// Opens the canvas pay dialog with action "purchaseitem" and quantity 1; the result goes
		// to purchaseItemCallback.
		FB.Canvas.Pay(productUrl, "purchaseitem", 1, null, null, null, null, null, callback);
	}
	
	#endregion
}
