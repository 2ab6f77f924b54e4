/*
 * Keeps a player's in-app purchase inventory: store purchases, item counts and a queue of transfer
 * records, all serialized with protobuf. Load must run first, because it puts the IabManager into
 * the static field that every Save uses to serialize the inventory and hand the data over.
 * Purchases enter through AddPurchase and the two AddMissingPurchases overloads, and a
 * non-consumable also shows as a count of 1. Changes made through GrantItem, RedeemVoucher or
 * MergeItems append a TransferRecord and set hasChanges, which StateSendVirtualPurchases and
 * StateSetInventory consume when syncing with the server.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using App.Core;
using ProtoBuf;

namespace AdGeometry
{
	[ProtoContract]
	public class InAppInventory
	{
		public const string AdminSourceId = "admin";

		public const string StoreSourceId = "store";

		/// <summary>
		/// Serialized, so an upload still owed survives a reload; StateSetInventory clears it
		/// before sending counts and sets it again if that fails.
		/// </summary>
		[ProtoMember(4)]
		public bool hasChanges;

		private static IabManager iabManager;

		[ProtoMember(1)]
		private List<IabManager.Purchase> purchases;

		[ProtoMember(3)]
		private List<InAppInventory.TransferRecord> transfers;

		[ProtoMember(2)]
		private ItemCounts itemCounts = new ItemCounts();

		public ItemCounts GetItemCounts()
		{
			return this.itemCounts;
		}

		public ItemCounts GetCounts()
		{
			return this.GetItemCounts();
		}

		/// <summary>Adds a modification that the server already holds (StateApplyInventoryModification uploads the merged
		/// counts first), so unlike MergeItems no transfer is recorded to be sent again.</summary>
		public void Apply(ItemCounts modification)
		{
			this.GetItemCounts().Merge(modification);
		}

		/// <summary>
		/// Creates the list on first use, so callers never see null.
		/// </summary>
		public List<IabManager.Purchase> GetPurchases()
		{
			return this.purchases ?? (this.purchases = new List<IabManager.Purchase>());
		}

		public List<InAppInventory.TransferRecord> GetTransfers()
		{
			return this.transfers ?? (this.transfers = new List<InAppInventory.TransferRecord>());
		}

		public override string ToString()
		{
			string result = string.Empty;
			foreach (IabManager.Purchase purchase in this.GetPurchases())
			{
				result = result + purchase + "\n";
			}
			foreach (string key in this.GetItemCounts().Dictionary.Keys)
			{
				result = result + "Key = " + key + " Value = " + this.GetItemCounts()[key] + "\n";
			}
			return result;
		}

		/// <summary>
		/// A purchase whose OrderId matches a stored non-empty OrderId is refused with false, and
		/// nothing is saved. A non-consumable with no units yet gets one through GrantItem with a
		/// source count of 0, which consumes nothing but still records a transfer. Pass save as
		/// false to batch several additions before one Save.
		/// </summary>
		public bool AddPurchase(IabManager.Purchase purchase, bool save = true)
		{
			IabManager.Purchase existing = this.GetPurchases().Find((IabManager.Purchase candidate) => !string.IsNullOrEmpty(candidate.OrderId) && candidate.OrderId.Equals(purchase.OrderId));
			if (existing != null)
			{
				Global.LogCategoryMessage(LogCat.IN_APP_PURCHASE, "InAppInventory: can't add purchase " + purchase + "13");
				return false;
			}
			Global.LogCategoryMessage(LogCat.IN_APP_PURCHASE, "adding to inventory purchases: " + purchase);
			this.GetPurchases().Add(purchase);
			if (!purchase.IsConsumable() && this.itemCounts.GetCount(purchase.ProductId) == 0)
			{
				Global.LogCategoryMessage(LogCat.IN_APP_PURCHASE, "adding non-consumable purchase to items: " + purchase.ProductId);
				this.GrantItem(string.Empty, 0, purchase.ProductId, 1, false);
			}
			if (save)
			{
				this.Save();
			}
			return true;
		}

		/// <summary>
		/// Records an admin transfer for each incoming key with its count, then merges; a "*" key
		/// makes Merge wipe existing counts first. Nothing is saved here.
		/// </summary>
		public void MergeItems(ItemCounts items)
		{
			foreach (string key in items.Dictionary.Keys)
			{
				int count = items[key];
				this.RecordTransfer(AdminSourceId, 0, key, count);
			}
			this.GetItemCounts().Merge(items);
		}

		/// <summary>
		/// Matches by ProductId, not OrderId: each owned non-consumable product without a stored
		/// purchase gets a new one, and the inventory is saved once if any was added.
		/// </summary>
		public void AddMissingPurchases(List<IabManager.Product> products)
		{
			bool changed = false;
			foreach (IabManager.Product product in products)
			{
				IabManager.Purchase existing = this.GetPurchases().Find((IabManager.Purchase candidate) => candidate.ProductId.Equals(product.ProductId));
				if (existing == null && product.Owned && !product.IsConsumable())
				{
					Global.LogCategoryMessage(LogCat.IN_APP_PURCHASE, "14" + product.ProductId + " " + product.ProductType);
					changed = true;
					this.CreatePurchase(string.Empty, product.ProductType, product.ProductId, string.Empty, false);
				}
			}
			if (changed)
			{
				this.Save();
			}
		}

		/// <summary>
		/// Also matched by ProductId; additions join the list during the loop, so a second store
		/// purchase of the same product is skipped. One Save follows if anything was missing.
		/// </summary>
		public void AddMissingPurchases(List<IabManager.Purchase> storePurchases)
		{
			bool changed = false;
			foreach (IabManager.Purchase purchase in storePurchases)
			{
				IabManager.Purchase existing = this.GetPurchases().Find((IabManager.Purchase candidate) => candidate.ProductId.Equals(purchase.ProductId));
				if (existing == null)
				{
					Global.LogCategoryMessage(LogCat.IN_APP_PURCHASE, "15" + purchase);
					changed = true;
					this.AddPurchase(purchase, false);
				}
			}
			if (changed)
			{
				this.Save();
			}
		}

		/// <summary>
		/// Leaves transfers and hasChanges as they are, and does not save.
		/// </summary>
		public void Reset()
		{
			this.GetItemCounts().ClearAll();
			this.GetPurchases().Clear();
		}

		public List<IabManager.Purchase> GetUnredeemedPurchases()
		{
			return this.GetPurchases().FindAll((IabManager.Purchase purchase) => purchase.IsConsumable() && purchase.RedeemState == IabManager.PurchaseState.NOT_REDEEMED);
		}

		/// <summary>
		/// Any positive count also counts, so a consumable with stock is owned too.
		/// </summary>
		public bool OwnsProduct(string productId)
		{
			bool owned = this.GetPurchases().Find((IabManager.Purchase candidate) => candidate.ProductId.Equals(productId) && !candidate.IsConsumable()) != null;
			if (owned)
			{
				return true;
			}
			return this.itemCounts.GetCount(productId) > 0;
		}

		public bool IsEmpty()
		{
			return (this.purchases == null || this.purchases.Count == 0) && this.GetItemCounts().Dictionary.Count == 0;
		}

		/// <summary>
		/// Empty data or a null deserialization result gives a fresh inventory.
		/// </summary>
		public static InAppInventory Load(IabManager manager, string data = "")
		{
			iabManager = manager;
			Global.LogCategoryMessage(LogCat.IN_APP_PURCHASE, "loading in app inventory");
			InAppInventory inventory = string.IsNullOrEmpty(data) ? null : manager.SecureStorage.Deserialize<InAppInventory>(data);
			if (inventory == null)
			{
				Global.LogCategoryMessage(LogCat.IN_APP_PURCHASE, "16");
				return new InAppInventory();
			}
			foreach (IabManager.Purchase purchase in inventory.GetPurchases())
			{
				Global.LogCategoryMessage(LogCat.IN_APP_PURCHASE, "17" + purchase);
			}
			inventory.LogInventory();
			return inventory;
		}

		public void LogInventory()
		{
			Global.LogCategoryMessage(LogCat.IN_APP_PURCHASE, "----- Inventory -----");
			Global.LogCategoryMessage(LogCat.IN_APP_PURCHASE, this.ToString());
		}

		/// <summary>
		/// Acts only if a stored purchase has this OrderId: marks the passed purchase REDEEMED, and
		/// for each voucher item whose Value parses to a positive count it records a store transfer
		/// and adds the count, then saves. An unknown OrderId returns false with no change.
		/// </summary>
		public bool RedeemVoucher(XmlInAppVoucher voucher, IabManager.Purchase purchase)
		{
			IabManager.Purchase existing = this.GetPurchases().Find((IabManager.Purchase candidate) => candidate.OrderId.Equals(purchase.OrderId));
			if (existing != null)
			{
				purchase.RedeemState = IabManager.PurchaseState.REDEEMED;
				Global.LogCategoryMessage(LogCat.IN_APP_PURCHASE, "18" + voucher.ConsumableItems.Length + " items");
				foreach (XmlInAppConsumableItem item in voucher.ConsumableItems)
				{
					int count = Global.ParseIntOrDefault(item.Value, 0, 10);
					if (count > 0)
					{
						this.RecordTransfer(StoreSourceId, 0, item.Id, count);
						this.AddItemCount(item.Id, count);
					}
				}
				this.Save();
				return true;
			}
			Global.LogCategoryMessage(LogCat.IN_APP_PURCHASE, "19" + purchase + " because transactionId was not found");
			return false;
		}

		public bool RemovePurchase(string transactionId)
		{
			IabManager.Purchase existing = this.GetPurchases().Find((IabManager.Purchase candidate) => candidate.OrderId.Equals(transactionId));
			if (existing != null)
			{
				this.GetPurchases().Remove(existing);
				return true;
			}
			return false;
		}

		/// <summary>
		/// Any exception from serialization or OnPurchaseChanged is logged with its inner message
		/// and swallowed, so callers cannot see a failed save.
		/// </summary>
		public void Save()
		{
			try
			{
				string data = iabManager.SecureStorage.SerializeObject<InAppInventory>(this);
				iabManager.OnPurchaseChanged(data);
			}
			catch (Exception ex)
			{
				Global.LogCategoryErrorWithException(LogCat.IN_APP_PURCHASE, "20", ex, null);
				if (ex.InnerException != null)
				{
					Global.LogCategoryError(LogCat.IN_APP_PURCHASE, "InnerException:\n" + ex.InnerException.Message, null);
				}
			}
		}

		/// <summary>
		/// Trades sourceCount of sourceId for destCount of destId; a sourceCount of 0 is a plain
		/// grant. E.g. with 5 coins, GrantItem("coins", 3, "hat", 1) leaves 2 coins and 1 hat and
		/// records a transfer; with 2 coins it returns false and changes nothing. ConsumeItem saves
		/// by itself, before the save flag is checked.
		/// </summary>
		public bool GrantItem(string sourceId, int sourceCount, string destId, int destCount, bool save = true)
		{
			if (sourceCount == 0 || this.ConsumeItem(sourceId, sourceCount))
			{
				this.AddItemCount(destId, destCount);
				this.RecordTransfer(sourceId, sourceCount, destId, destCount);
				if (save)
				{
					this.Save();
				}
				return true;
			}
			return false;
		}

		/// <summary>
		/// Returns false when destId is already held, so such an item is granted at most once
		/// through this path.
		/// </summary>
		public bool TryGrantItem(string sourceId, int sourceCount, string destId, int destCount, bool save = true)
		{
			if (this.itemCounts.GetCount(destId) > 0)
			{
				return false;
			}
			return this.GrantItem(sourceId, sourceCount, destId, destCount, save);
		}

		private bool CreatePurchase(string sourceId, XmlInAppProduct.InAppType productType, string productId, string orderParameter, bool save = true)
		{
			IabManager.Purchase purchase = new IabManager.Purchase(productId, sourceId, orderParameter);
			purchase.ProductType = productType;
			purchase.RedeemState = IabManager.PurchaseState.NOT_REDEEMED;
			return this.AddPurchase(purchase, save);
		}

		private void AddItemCount(string itemId, int count)
		{
			this.GetItemCounts().AddCount(itemId, count);
			Global.LogCategoryMessage(LogCat.IN_APP_PURCHASE, string.Concat(new object[]
			{
				"21",
				itemId,
				": adding ",
				count,
				" new amount: ",
				this.GetItemCounts().Dictionary[itemId]
			}));
		}

		/// <summary>
		/// Appends to the queue that StateSendVirtualPurchases uploads and removes from, marks
		/// hasChanges and broadcasts the record.
		/// </summary>
		private void RecordTransfer(string sourceId, int sourceCount, string destId, int destCount)
		{
			DateTime epoch = new DateTime(1970, 1, 1);
			InAppInventory.TransferRecord record = new InAppInventory.TransferRecord();
			record.sourceId = sourceId;
			record.sourceCount = sourceCount;
			record.destId = destId;
			record.destCount = destCount;
			// Milliseconds since 1970: a tick is 100 ns, so 10,000 ticks make 1 ms; 10,000,000
			// ticks past the epoch give 1000.
			record.timestamp = (DateTime.UtcNow.Ticks - epoch.Ticks) / 10000L;
			Global.LogCategoryMessage(LogCat.IN_APP_PURCHASE, "Transfer " + record);
			this.GetTransfers().Add(record);
			this.hasChanges = true;
			ControlNode.Broadcast(new IabManager.InventoryMessage
			{
				Item = record
			}, true);
		}

		/// <summary>
		/// Fails without change when the item is absent or short: 3 held and 3 asked leaves 0,
		/// while 2 held fails.
		/// </summary>
		private bool ConsumeItem(string itemId, int count = 1)
		{
			if (this.GetItemCounts().Dictionary.ContainsKey(itemId))
			{
				if (this.GetItemCounts()[itemId] - count >= 0)
				{
					this.GetItemCounts()[itemId] -= count;
					Global.LogCategoryMessage(LogCat.IN_APP_PURCHASE, "22" + itemId + "', new amount = " + this.GetItemCounts()[itemId]);
					this.Save();
					return true;
				}
				Global.LogCategoryMessage(LogCat.IN_APP_PURCHASE, "23" + this.GetItemCounts()[itemId] + " of '" + itemId + "'. Only " + count + " available in stock");
				return false;
			}
			Global.LogCategoryMessage(LogCat.IN_APP_PURCHASE, "24" + itemId + "' was not found");
			return false;
		}

		/// <summary>
		/// One trade as recorded by RecordTransfer; a sourceCount of 0 means nothing was consumed.
		/// </summary>
		[ProtoContract]
		public class TransferRecord
		{
			[ProtoMember(1)]
			public int destCount;

			[ProtoMember(2)]
			public string destId;

			[ProtoMember(3)]
			public int sourceCount;

			[ProtoMember(4)]
			public string sourceId;

			[ProtoMember(5)]
			public long timestamp;

			public override string ToString()
			{
				return string.Concat(new object[]
				{
					"SourceId: ",
					this.sourceId,
					" SourceCount: ",
					this.sourceCount,
					" DestId: ",
					this.destId,
					" DestCount: ",
					this.destCount,
					" Timestamp: ",
					this.timestamp
				});
			}

			// read by the purchase achievements under the names of the older record
			public string m_id { get { return this.destId; } }

			public int m_value { get { return this.destCount; } }

			public string m_store { get { return this.sourceId; } }
		}

		public bool HasPurchase(string productId)
		{
			return this.OwnsProduct(productId);
		}
	}
}
