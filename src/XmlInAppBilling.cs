/*
 * A configuration section that lists billing apps. The lookups find an app by exact Id and return
 * its items or products, expand bundle products into the products or items they reference, and
 * resolve an item's comma-separated Requires list recursively. The products of the first app
 * looked up are cached and returned by later calls while that list is non-empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using ProtoBuf;
using App.Configuration;
using App.Core;

[XmlType("InAppBilling")]
[ProtoContract(Name = "1")]
public class XmlInAppBilling : XmlSection
{
	[ProtoMember(1), XmlArray]
	public XmlIabApp[] Apps;

	private List<XmlInAppProduct> appProduct;

	public XmlInAppBilling()
	{
	}

	public List<XmlInAppItem> GetItemsForApplication(string appId)
	{
		// Apps, and the matched app's Items, must be non-null. An unknown appId gives an empty
		// list.
		var iabApp = Apps.FirstOrDefault(j => j.Id.Equals(appId));
		var item = new List<XmlInAppItem>();
		if (iabApp != null)
		{
			item = iabApp.Items.ToList();
		}
		return item;
	}

	public List<XmlInAppProduct> GetProductsForApplication(string appId)
	{
		// The cache ignores appId: once it holds products, they are returned for any app. An empty
		// result is not cached, so the lookup repeats.
		var target = appProduct;
		if (target != null && target.Count > 0)
		{
			return target;
		}
		appProduct = new List<XmlInAppProduct>();

		var iabApp = Apps.FirstOrDefault(j => j.Id.Equals(appId));
		if (iabApp != null)
		{
			appProduct = iabApp.Products.ToList();
		}
		return appProduct;
	}

	public List<XmlInAppProduct> GetProductsForBundle(string appId, string productId)
	{
		// Only BUNDLE_NON_CONSUMABLE products with exactly this Id are expanded. References to
		// unknown ids are dropped.
		var product = this.GetProductsForApplication(appId).Find(
			j => j.Type == XmlInAppProduct.InAppType.BUNDLE_NON_CONSUMABLE && j.Id.Equals(productId));

		var list = new List<XmlInAppProduct>();
		if (product != null && product.ProductRefs != null)
		{
			list.AddRange(
				from j in product.ProductRefs

					let r = j
					select this.GetProductsForApplication(appId).Find(p => p.Id.Equals(r.Id))
					into j
					where j != null
					select j);
		}

		// Nested bundles are removed from the result and trigger a warning.
		if (list.RemoveAll(j => j.Type == XmlInAppProduct.InAppType.BUNDLE_NON_CONSUMABLE) > 0)
		{
			Global.LogWarning("XmlInAppBilling: bundle " + productId + " containing bundles currently not supported", null);
		}
		return list;
	}

	/// <summary>
	/// Expands a bundle's ItemRefs against the app's items; refs with no matching item are dropped.
	/// </summary>
	public List<XmlInAppItem> GetItemsForBundle(string appId, string productId)
	{
		var product = this.GetProductsForApplication(appId).Find(
			j => j.Type == XmlInAppProduct.InAppType.BUNDLE_NON_CONSUMABLE && j.Id.Equals(productId));

		var list = new List<XmlInAppItem>();
		if (product != null && product.ItemRefs != null)
		{
			list.AddRange(from j in product.ItemRefs

					let r = j
					select GetItemsForApplication(appId).Find(p => p.Id.Equals(r.Id))
					into j
					where j != null
					select j);
		}

		return list;
	}

	/// <summary>
	/// Dependencies come before the item that needs them, depth first. For example, if A requires
	/// "B,C" and B requires "D", the result is D, B, C. Duplicates are kept.
	/// </summary>
	public List<XmlInAppItem> GetRequiredItems(XmlInAppItem item)
	{
		var list = new List<XmlInAppItem>();

		if (string.IsNullOrEmpty(item.Requires))
		{
			return list;
		}

		var itemIds = item.Requires.Split(new[] { ',' });

		if (itemIds == null || itemIds.Length == 0)
		{
			return list;
		}

		// Ids are resolved against the configured section for the running package's app, not
		// against this instance, and are compared ignoring case.
		var appId = State.Get<ApplicationArguments>().Package.ProductIdentifier;
		var itemsForApplication = AppConfig2.GetSection<XmlInAppBilling>().GetItemsForApplication(appId);

		foreach (var itemId in itemIds)
		{
			if (string.IsNullOrEmpty(itemId))
			{
				continue;
			}

			var itemSelected =
				itemsForApplication.FirstOrDefault(j => j.Id.Equals(itemId, StringComparison.CurrentCultureIgnoreCase));

			list.AddRange(GetRequiredItems(itemSelected));
			list.Add(itemSelected);
		}

		return list;
	}
}
