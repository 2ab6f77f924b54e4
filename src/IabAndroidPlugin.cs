/*
 * Android billing front end. Initialize stores the listener, builds a product list for the current
 * package from configuration and sends it with KeyStore.PublicKey as Init. In the editor,
 * SendCommandInEditor answers each known command with a canned reply string and reuses the product
 * id recorded by Purchase in a generated receipt. Other commands go to the base class.
 */
using App.Configuration;
using App.Core;
using System;

public class IabAndroidPlugin : IabPlugin
{
	private string purchasedProductId;
	/// <summary>
	/// Joins each product as id;type, with ';' between products. Ids A (type 0) and B (type 1) give
	/// "A;0;B;1", or "test_A;0;test_B;1" when the runtime flag is on. No products yields an empty
	/// string.
	/// </summary>
	protected override string BuildProductList()
	{

		{
			string productIdentifier = State.Get<ApplicationArguments>().Package.ProductIdentifier;
			System.Collections.Generic.List<XmlInAppProduct> list = AppConfig2.GetSection<XmlInAppBilling>().GetProductsForApplication(productIdentifier);
			string prefix = string.Empty;
			if (Global.IsRuntimeFlagEnabled(AppConfig.FeatureFlags.aCk))
			{
				prefix = "test_";
			}
			string text = string.Empty;
			foreach (XmlInAppProduct current in list)
			{
				if (text.Length > 0)
				{
					text += ";";
				}
				text = text + prefix + current.Id + ";";
				text += (int)current.Type;
			}
			return text;
		}
	}
	protected override string SendCommandInEditor(string command, out string response, params string[] args)
	{
		// Every handled case returns null and puts the reply in response, starting with the
		// command name and followed by ';'-separated fields.
		System.Random random = new System.Random();
		switch (command)
		{
		case "loadInventory":
			response = "loadInventory;";
			return null;
		case METHOD_DELETE:
			response = METHOD_DELETE;
			return null;
		case "saveInventory":
			response = "saveInventory";
			return null;
		case METHOD_INIT:
		case METHOD_GETPRODUCTS:
			// Each product record is ';'-joined text starting with the package name and a dot. It
			// is then Base64-encoded, so its own ';' characters cannot be confused with the
			// separators of the reply.
			string packageName = State.Get<ApplicationArguments>().Package.ProductIdentifier + ".";
			string credits1 = System.Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(packageName + "credits1;€ 0,89;Stack of coins;5.000 coins;0"));
			string credits2 = System.Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(packageName + "credits2;€ 1,79;Pile of coins;12.500 coins;0"));
			string credits3 = System.Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(packageName + "credits3;€ 2,69;Chest of coins;20.000 coins;0"));
			string megaPack = System.Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(packageName + "megapack;€ 7,99;Mega Pack; All tracks and outfits;0"));
			string christmasPack = System.Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(packageName + "christmaspack;€ 1,79;Christmas Pack; 2 bonus tracks;0"));
			string newYearPack = System.Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(packageName + "newyearpack;€ 1,79;New Year's Pack;New Year's Pack; 2 bonus tracks;0"));
			string worldCupPack = System.Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(packageName + "worldcuppack;€ 4,49;Worldcup Pack;Instantly unlocked all worldcup tracks;0"));
			string outfitPack = System.Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(packageName + "outfitpack;€ 1,79;Outfit Pack;All outfits;0"));
			string decryptor = System.Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(packageName + "decryptor;€ 1,79;Ski decryptor;Decrypting your opponent's ski;0"));
			response = "getProducts;" + megaPack + ";" + worldCupPack + ";" + christmasPack + ";" + newYearPack + ";" + outfitPack + ";" + decryptor + ";" + credits3 + ";" + credits2 + ";" + credits1;
			return null;
		case "openPurchases":
			response = "openPurchases";
			return null;
		case METHOD_PURCHASE:
			// Random.Next excludes its upper bound, so the order id runs from 0 to 9999998. The
			// JSON receipt carries purchasedProductId and is Base64-encoded before being placed in
			// the reply.
			string orderId = string.Empty + random.Next(0, 9999999);
			string receipt = "{\"orderId\":\"" + orderId + "\",\"packageName\":\"com.bratenor.sc\",\"productId\":\"" + this.purchasedProductId + "\",\"purchaseTime\":1363175396000,\"purchaseState\":0,\"developerPayload\":\"47e3b6d02ff773ac\",\"purchaseToken\":\"\"}";
			string encodedReceipt = System.Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(receipt));
			response = "purchase;" + encodedReceipt + ";";
			return null;
		case METHOD_CONSUME_PURCHASES:
			response = "consumePurchases;test.consumable;" + random.Next(0, 9999999);
			return null;
		case METHOD_RESTORE:
			string restorePackage = State.Get<ApplicationArguments>().Package.ProductIdentifier + ".";
			string restored = System.Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(restorePackage + "credits2;34049430;112343545"));
			response = "restore;" + restored;
			return null;
		case METHOD_TERMINATE:
			response = METHOD_TERMINATE;
			return null;
		}
		// Unhandled commands reach the base with an empty argument array, not the caller's
		// arguments.
		return base.SendCommandInEditor(command, out response, new string[0]);
	}
	public override void Initialize(VehiclePhysics.IBillingHandler listener)
	{
		this.Listener = listener;
		string billingItems = this.BuildProductList();
		Global.LogCategoryMessage(LogCat.PLUGINS, "initializing with items: " + billingItems);
		this.SendCommand(METHOD_INIT, new string[]
		{
			KeyStore.PublicKey,
			billingItems
		});
	}
	public override void Purchase(string productId)
	{
		// Recorded before the base call so the editor purchase reply can name the product.
		this.purchasedProductId = productId;
		base.Purchase(productId);
	}
}
