/*
 * Base for platform billing managers. Native callbacks deliver products, purchases, restores and
 * errors as string arrays whose element 0 is the call name, and each entry becomes a Product or a
 * Purchase checked against ProductList. Purchases go into PurchaseInventory; non-consumables mark
 * their product owned, and bundles grant their contents. QueueRedeems sends each unredeemed
 * purchase to the game server, UpdateOrdered polls those requests, and a returned voucher is
 * applied to the inventory and broadcast as a RedeemMessage, which HandleMessage turns into
 * popups. Outcomes reach listeners through ControlNode broadcasts, and ProductList must be loaded
 * before any purchase can be created.
 */
using System;
using System.Collections.Generic;
using System.Text;
using App.Configuration;
using App.Core;
using Magic.Game;
using Magic.Game.Common.User;
using UnityEngine;
using ProtoBuf;

/// <summary>
/// base class for all in-app billing (IAB) managers
/// also handles on purchase redemption
/// </summary>
public abstract class IabManager : State, VehiclePhysics.IBillingHandler
{
#region enums / internal reference classes

    /// <summary>
    /// Broadcast to report an outcome; a new instance has Result SUCCESS, the enum's zero value, so
    /// the bare instance that OnSetupComplete broadcasts reports success.
    /// </summary>
    public class IabResultMessage
    {
        public IabResult Result;

        public bool IsFailure() => !IsSuccess();
        public bool IsSuccess() => Result == IabResult.SUCCESS;
    }

    /// <summary>
    /// QueueRedeems sets Pending or Idle, UpdateOrdered moves Pending to Idle once no requests
    /// remain or to Failed on the first error, and ResetRedeems sets Idle or Failed.
    /// </summary>
    public RedeemState RedeemStatus => redeemStatus;

    public enum RedeemState {
        Pending = 0, // not yet started or redemption in progress
        Idle,        // no unredeemed purchases
        Failed       // at least one unredeemed purchase (usually consumables)
    }

    /// <summary>
    /// Store entry built by the subclass's FindProduct; Owned is set by ProcessPurchase and
    /// AddBundleContents, and ProductType decides consumable and bundle handling.
    /// </summary>
    public class Product {
        public string Price;
        public bool Owned;
        public string Title;
        public int Order;
        public string ProductId;
        public string Description;
        public XmlInAppProduct.InAppType ProductType;

        public override string ToString() =>
            ProductId + " - " + ProductType + " - " + Title + " - " + Order + " - " + Description + " - " + Price + " - " + Owned;

        public bool IsBundle() => ProductType == XmlInAppProduct.InAppType.BUNDLE_NON_CONSUMABLE;

        public bool IsConsumable() => ProductType == XmlInAppProduct.InAppType.CONSUMABLE;
    }

    /// <summary>
    /// Outcome codes carried by IabResultMessage; OnErrorResponse maps native error keys onto them,
    /// and the two redeem codes come from failed PendingRedeem requests.
    /// </summary>
    public enum IabResult
    {
        SUCCESS                     =  0,
        ERROR_GENERAL               =  1,
        ERROR_INITIALIZING_FAILED   =  2,
        ERROR_ITEM_ALREADY_OWNED    =  3,
        ERROR_PAYMENT_DISABLED      =  4,
        ERROR_PAYMENT_NOT_AVAILABLE =  5,
        ERROR_ITEMS_ALREADY_RECEIVED=  6,
        ERROR_PURCHASE_NOT_VERIFIED =  7,
        ERROR_CONSUME               =  8,
        ERROR_GET_PRODUCTS          =  9,
        ERROR_REDEEM_CONNECTION     = 10,
        ERROR_REDEEM_XML            = 11,
    }

    public enum PurchaseState
    {
        NOT_REDEEMED = 0,
        REDEEMED = 1
    }

    /// <summary>
    /// protobuf-net matches members by these ProtoMember numbers, so changing a number breaks
    /// reading data written with the old one.
    /// </summary>
    [ProtoContract]
    public class Purchase
    {
        /// <summary>
        /// Parameterless constructor for protobuf-net, which creates the instance before filling
        /// its members.
        /// </summary>
        public Purchase() {}
        public Purchase(string productId, string orderId, string timestamp)
        {
            ProductId = productId;
            OrderId = orderId;
            Timestamp = timestamp;
        }

        [ProtoMember(1)]
        public string OrderId;
        [ProtoMember(2)]
        public XmlInAppProduct.InAppType ProductType;
        [ProtoMember(3)]
        public string ProductId;
        [ProtoMember(4)]
        public PurchaseState RedeemState;
        [ProtoMember(5)]
        public string Timestamp;

        /// <summary>
        /// The exact type check means an instance of a subclass is never equal to a Purchase; the
        /// field comparison itself is done by IsSameAs.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != typeof (Purchase)) return false;
            return IsSameAs((Purchase) obj);
        }

        /// <summary>
        /// Combines the same four fields that IsSameAs compares, so equal purchases hash alike;
        /// RedeemState is left out of both, so a purchase stays equal to its earlier copy after
        /// redemption. unchecked lets the multiply by 397 wrap instead of throwing.
        /// </summary>
        public override int GetHashCode() {
            unchecked
            {
                var num = ProductId != null ? ProductId.GetHashCode() : 0;
                num = num * 397 ^ (Timestamp != null ? Timestamp.GetHashCode() : 0);
                num = num * 397 ^ (OrderId != null ? OrderId.GetHashCode() : 0);
                num = num * 397 ^ ProductType.GetHashCode();
                return num;
            }
        }

        public override string ToString() => ProductId + " - " + OrderId + " - " + Timestamp + " - " + ProductType + " - " + RedeemState;

        public bool IsSameAs(Purchase other)
        {
            if (ReferenceEquals(null, other)) return false;
            if (ReferenceEquals(this, other)) return true;
            return Equals(other.ProductId, ProductId) && Equals(other.Timestamp, Timestamp) && Equals(other.OrderId, OrderId) && Equals(other.ProductType, ProductType);
        }

        public bool IsBundle() => ProductType == XmlInAppProduct.InAppType.BUNDLE_NON_CONSUMABLE;
        public bool IsConsumable() => ProductType == XmlInAppProduct.InAppType.CONSUMABLE;
    }

    public class RefreshMessage {}

    /// <summary>
    /// One server redemption request for one purchase; the WWW download starts in the constructor,
    /// and Update is polled until Result leaves IN_PROGRESS.
    /// </summary>
    public class PendingRedeem
    {
        public Purchase Purchase;
        public RedeemResult Result;
        public XmlInAppVoucher Voucher;
        public WWW Request;

        public enum RedeemResult
        {
            IN_PROGRESS,
            SUCCESS,
            ERROR_XML,
            ERROR_CONNECTION
        }

        public PendingRedeem(string url, Purchase purchase) {
            Request = new WWW(url);
            Purchase = purchase;
            Result = RedeemResult.IN_PROGRESS;
        }

        /// <summary>
        /// Once the download is done, the result is set once: a transport error gives
        /// ERROR_CONNECTION, a body that doesn't load as voucher XML gives ERROR_XML, and anything
        /// else gives SUCCESS with Voucher filled. Request is then cleared, so later calls leave
        /// Result unchanged.
        /// </summary>
        public void Update() {
            if (Request != null && Request.isDone) {
                if (Request.error == null) {
                    global::App.Core.Global.LogCategoryMessage(LogCat.IN_APP_PURCHASE, "31");
                    Voucher = (XmlInAppVoucher) XmlTools.LoadXmlFromString(Request.text, null, true);
                    if (Voucher == null) {
                        global::App.Core.Global.LogCategoryMessage(LogCat.IN_APP_PURCHASE,
                            "InAppRedeem: error reading voucher xml from redeem: " + Request.text);
                        Result = RedeemResult.ERROR_XML;
                    } else
                        Result = RedeemResult.SUCCESS;
                } else {
                    global::App.Core.Global.LogCategoryMessage(LogCat.IN_APP_PURCHASE, "32" + Request.error + ")");
                    Result = RedeemResult.ERROR_CONNECTION;
                }

                Request = null;
            }
        }
    }

    public class InventoryMessage
    {
        public AdGeometry.InAppInventory.TransferRecord Item;
    }

    /// <summary>
    /// Broadcast by OnPurchaseResponse after the purchase is processed and before redemption is
    /// queued.
    /// </summary>
    public class PurchaseMessage
    {
        public Purchase Purchase;
    }

    /// <summary>
    /// Carries every parsed restored purchase, including those the inventory already held.
    /// </summary>
    public class RestoreMessage
    {
        public List<Purchase> Purchases;
    }

    public class RedeemMessage
    {
        public Purchase Purchase;
        public XmlInAppVoucher Voucher;
    }

    /// <summary>
    /// Carries the decoded product list after ProductList has been replaced.
    /// </summary>
    public class ProductsMessage
    {
        public List<Product> Products2;
    }

    public class TextMessage
    {
        public string Text;
    }

#endregion

    /// <summary>
    /// native inventory object
    /// </summary>
    protected AdGeometry.InAppInventory PurchaseInventory;
    public AdGeometry.InAppInventory Inventory => PurchaseInventory;

    /// <summary>
    /// Native billing service; nothing in this class assigns it, and the same holds for
    /// PurchaseInventory and ProductList, so a subclass must set all three before the callbacks and
    /// wrappers run.
    /// </summary>
    protected VehiclePhysics.BillingService Billing;

    /// <summary>
    /// products available in the store
    /// </summary>
    protected List<Product> ProductList;

    public List<Product> Products => ProductList;

    /// <summary>
    /// last purchase received from the native plugin
    /// </summary>
    protected Purchase LastPurchase;

    private RedeemState redeemStatus = RedeemState.Pending;

    /// <summary>
    /// Implements secure local data storage mechanism.
    /// </summary>
    public VehiclePhysics.PersistentStore SecureStorage = new VehiclePhysics.PersistentStore();

    /// <summary>
    /// In-flight redemption requests polled by UpdateOrdered; QueueRedeems appends to it, finished
    /// requests are removed, and any error clears it.
    /// </summary>
    private List<PendingRedeem> pendingRedeems = new List<PendingRedeem>();

    protected IabManager() {}

    /// <summary>
    /// Builds the same base address QueueRedeems uses: server name 2 from the game arguments, with
    /// a '/' appended when it doesn't already end in one.
    /// </summary>
    public string GetServerBaseUrl()
    {
        var arguments = State.Get<GameArgumentsBase>();
        var str = arguments.ServerName(2);
        if (!str.EndsWith("/"))
            str += "/";
        return str;
    }

    // is used to receive a purchase made through the native iab plugin via the bridge and react to it
    public virtual bool OnPurchaseResponse(string[] response) {
        global::App.Core.Global.LogCategoryMessage(LogCat.IN_APP_PURCHASE, "On response Purchase");

        // response[1..3] are product id, order id and timestamp; if the product id isn't in
        // ProductList, ERROR_GENERAL is broadcast and nothing is stored.
        var flag = TryCreatePurchase(response, out LastPurchase);
        if (!flag) {
            ShowResult(IabResult.ERROR_GENERAL);
            return false;
        }

        // The broadcast, the redeem queue and the save run whatever ProcessPurchase returns;
        // QueueRedeems only picks up purchases the inventory reports as unredeemed.
        ProcessPurchase(LastPurchase);

        // on purchase
        ControlNode.Broadcast(new PurchaseMessage {
            Purchase = LastPurchase
        }, true);

        // trigger redemption
        QueueRedeems();
        // save purchases for later sucessful/unsucessful redemptions
        SaveInventory();

        return true;
    }

    /// <summary>
    /// response from the native plugin with the available products.
    /// expects the list as array of base64 encoded strings provided from the native side,
    /// they need to be decoded first to get the available in-game purchase items
    /// </summary>
    public void OnProductsLoaded(string[] response) {
        var list = DecodeProducts(response);
        // ProductList is replaced first because AddOwnedBundleContents reads it, and later
        // purchase lookups depend on it too.
        ProductList = list;
        AddOwnedBundleContents();
        PurchaseInventory.AddMissingPurchases(list);
        ControlNode.Broadcast(new ProductsMessage {
            Products2 = list
        }, true);
    }

    public void OnEmptyResponse(string[] response) {}

    /// <summary>
    /// when this callback is executed, the open purchases from the native side
    /// are added to the inventory object and saved, then redemption is started
    /// </summary>
    public void OnOpenPurchasesResponse(string[] response) {
        // Open purchases arrive as flat triples after the call name; for example [call, idA,
        // orderA, timeA, idB, orderB, timeB] gives two purchases, and unknown product ids are
        // dropped.
        var openPurchases = ParseOpenPurchases(response);
        global::App.Core.Global.LogCategoryMessage(LogCat.IN_APP_PURCHASE,
            "open purchases: " + openPurchases.Count + " non redeemed consumables from inventory");
        // The inventory is saved only when something was added, but QueueRedeems below runs in
        // every case, so the status settles to Pending or Idle from what the inventory already
        // holds.
        if (openPurchases.Count > 0) {
            PurchaseInventory.AddMissingPurchases(openPurchases);
            SaveInventory();
        }

        // initial redemption start attempt
        QueueRedeems();
    }

    public void OnSetupComplete(string[] response) {
        ControlNode.Broadcast(new IabResultMessage(), true);
    }

    // this method expects data in the form of string[] in which array[0] is the call and
    // the rest are the encoded purchases
    public void OnRestoreResponse(string[] response) {
        var restored = ParseRestoredPurchases(response);
        global::App.Core.Global.LogCategoryMessage(LogCat.IN_APP_PURCHASE, restored.Count + " restored purchases");
        // Restored purchases are only added to the inventory here and are not queued for
        // redemption; ProcessPurchase rejects the ones already known.
        if (restored.Count > 0) foreach (var s in restored) ProcessPurchase(s);
        ControlNode.Broadcast(new RestoreMessage {
            Purchases = restored
        }, true);
    }

    public void OnErrorResponse(string[] response) {
        // Element 1 is the native error key; any key not listed, including null, falls through to
        // ERROR_GENERAL.
        var str = response[1];
        if (str != null)
            switch (str) {
                case "init":
                    ShowResult(IabResult.ERROR_INITIALIZING_FAILED);
                    return;
                case "itemalreadyowned":
                    ShowResult(IabResult.ERROR_ITEM_ALREADY_OWNED);
                    return;
                case "paymentdisabled":
                    ShowResult(IabResult.ERROR_PAYMENT_DISABLED);
                    return;
                case "paymentnotavailable":
                    ShowResult(IabResult.ERROR_PAYMENT_NOT_AVAILABLE);
                    return;
                case "itemsalreadyreceived":
                    ShowResult(IabResult.ERROR_ITEMS_ALREADY_RECEIVED);
                    return;
                case "consume":
                    ShowResult(IabResult.ERROR_CONSUME);
                    return;
                case "products":
                    ShowResult(IabResult.ERROR_GET_PRODUCTS);
                    return;
            }

        ShowResult(IabResult.ERROR_GENERAL);
    }

    public void OnInventoryRefresh(string[] response) {
        // The response content is ignored; the inventory is reset only when one exists.
        if (Inventory != null)
            Inventory.Reset();
    }

    public override void HandleMessage(object message, ref bool handled) {
        // Base handling runs first; a RedeemMessage arrives from the broadcast in UpdateOrdered
        // and becomes notification popups.
        base.HandleMessage(message, ref handled);

        // redeemed voucher
        if (message is RedeemMessage) {
            var packet = message as RedeemMessage;
            ShowRedeemNotifications(packet);
        }
    }

    public override void UpdateOrdered() {
        base.UpdateOrdered();

        // Walks backwards so that RemoveAt(i) doesn't shift entries not yet visited.
        for (var i = pendingRedeems.Count - 1; i >= 0; i--) {
            var redeem = pendingRedeems[i];
            redeem.Update();

            if (redeem.Result == PendingRedeem.RedeemResult.IN_PROGRESS) continue;

            if (redeem.Result == PendingRedeem.RedeemResult.SUCCESS) {
                // A finished successful request is removed even when RedeemVoucher returns false;
                // only a true result is broadcast.
                if (PurchaseInventory.RedeemVoucher(redeem.Voucher, redeem.Purchase))
                    // redemeed successfully
                    ControlNode.Broadcast(new RedeemMessage {
                        Purchase = redeem.Purchase,
                        Voucher = redeem.Voucher
                    }, true);
                pendingRedeems.RemoveAt(i);
            } else {
                // error
                ShowResult(redeem.Result == PendingRedeem.RedeemResult.ERROR_XML ? IabResult.ERROR_REDEEM_XML : IabResult.ERROR_REDEEM_CONNECTION);
                // The first failed request reports its error, marks the status Failed and drops
                // every other request, finished or not, ending the pass early so the Idle check
                // below is skipped.
                redeemStatus = RedeemState.Failed;
                pendingRedeems.Clear();
                return;
            }
        }

        // Failed is left as it is; only Pending becomes Idle once no requests remain.
        if (redeemStatus == RedeemState.Pending && pendingRedeems.Count == 0)
            redeemStatus = RedeemState.Idle;
    }

    /// <summary>
    /// this method adds a purchase to the inventory object and, if it is not a consumable,
    /// marks the product as owned and adds the contents of bundles
    /// the return value indicates if the adding to inventory was successful or the purchase was processed
    /// before (could happen if purchase is restored and inventory already knows about it)
    /// </summary>
    protected bool ProcessPurchase(Purchase purchase)
    {
        var flag = PurchaseInventory.AddPurchase(purchase, true);
        if (flag) {
            // The product is looked up by id in ProductList; consumables leave Owned untouched,
            // and only bundles get their contents granted.
            var product = ProductList.Find(x => x.ProductId.Equals(purchase.ProductId));
            if (!purchase.IsConsumable()) {
                product.Owned = true;
                // bundle logic
                if (product.IsBundle()) AddBundleContents(product);
            }

            return true;
        }

        global::App.Core.Global.LogCategoryMessage(LogCat.IN_APP_PURCHASE, "could not add " + purchase + " to invenotry because it already exists");
        return false;
    }

    /// <summary>
    /// create Purchase objects from strings sent from native module
    /// </summary>
    protected bool CreatePurchaseFromParams(string productId, string orderId, string timestamp, out Purchase purchase) {
        // The out value is always set, so a caller gets a Purchase even on failure; its
        // ProductType is copied from the matching store product only on success.
        purchase = new Purchase(productId, orderId, timestamp) {
            RedeemState = PurchaseState.NOT_REDEEMED
        };

        Product r = ProductList.Find(x => x.ProductId.Equals(productId));
        if (r == null) {
            global::App.Core.Global.LogCategoryMessage(LogCat.IN_APP_PURCHASE,
                "CreatePurchaseFromParams: could not find currently bought product '" + purchase.ProductId + "' in ProductList");
            return false;
        }

        purchase.ProductType = r.ProductType;
        return true;
    }

    /// <summary>
    /// Expects the native layout [call, productId, orderId, timestamp].
    /// </summary>
    protected bool TryCreatePurchase(string[] response, out Purchase purchase) => CreatePurchaseFromParams(response[1], response[2], response[3], out purchase);

    /// <summary>
    /// Drops in-flight requests without waiting for them; the status becomes Failed if any purchase
    /// is still unredeemed, otherwise Idle, and never Pending.
    /// </summary>
    public void ResetRedeems() {
        pendingRedeems.Clear();
        var list = PurchaseInventory.GetUnredeemedPurchases();
        redeemStatus = list.Count > 0 ? RedeemState.Failed : RedeemState.Idle;
    }

    public void SaveInventory() {
        Billing.ConsumePurchases();
    }

    public virtual void ResetBillingState() => Billing.DeleteInventory();

    /// <summary>
    /// The result reaches listeners only through this broadcast; nothing is stored here.
    /// </summary>
    protected void ShowResult(IabResult result) => ControlNode.Broadcast(new IabResultMessage {
        Result = result
    }, true);

    public void RefreshBilling() => Billing.RequestProducts();

    public virtual void RequeueRedeems() => QueueRedeems();

    public virtual void SendBillingMessage(string message) => Billing.LoadData(message);

    public virtual void OnUnknownResponse(string[] response) {}

    public void StartBillingSession() => Billing.RestoreTransactions();

    public void ProcessBillingEvent(string message) => Billing.Purchase(message);

    /// <summary>
    /// decodes each base64 string of the response and creates a Product for each of them.
    /// </summary>
    protected virtual List<Product> DecodeProducts(string[] response) {
        var list = new List<Product>();

        // decode from base64 and parse into list

        // 1 based iteration because array[0] is the call name
        for (var i = 1; i < response.Length; i++) {
            var s = response[i];
            // Null or empty entries are skipped; every other entry must be valid base64, or
            // Convert.FromBase64String throws.
            if (string.IsNullOrEmpty(s)) continue;
            var source = Encoding.UTF8.GetString(Convert.FromBase64String(s));

            // FindProduct turns the decoded text into a Product; a null result leaves that entry
            // out.
            var product = FindProduct(source);
            if (product != null) list.Add(product);
        }

        return list;
    }

    /// <summary>
    /// requests the redemption of all unredeemed purchases at the server
    /// </summary>
    public void QueueRedeems() {
        // The status follows the inventory's unredeemed list, so each call replaces an earlier
        // Failed with Pending or Idle.
        var list = PurchaseInventory.GetUnredeemedPurchases();
        redeemStatus = list.Count > 0 ? RedeemState.Pending : RedeemState.Idle;

        foreach (var purchase in list) {
            // skip purchases that are still in here because a previous request is still in progress and has
            // not returned with voucher xml yet
            if (pendingRedeems.Find(x => x.Purchase == purchase) != null) {
                global::App.Core.Global.LogCategoryMessage(LogCat.IN_APP_PURCHASE,
                    "skip adding of " + purchase + " because it's already scheduled for redemption");
                continue;
            }

            var arguments = State.Get<GameArgumentsBase>();
            var str = arguments.ServerName(2);
            if (!str.EndsWith("/"))
                str += "/";
            global::App.Core.Global.LogCategoryMessage(LogCat.IN_APP_PURCHASE, "30" + purchase + " on server: " + str);
            // The query carries the device hash, edition, installation id, item id, escaped order
            // id, a fixed quantity of 1, the timestamp and the server kind; for example, GsServer
            // read as DEV sends server=dev, and any other value sends server=live.
            var stringBuilder = new StringBuilder("?");
            stringBuilder.Append("devicehash=" + global::App.Core.Global.GetServiceHub().GetDeviceHash());
            stringBuilder.Append("&edition=" + State.Get<GameArgumentsBase>().Edition.Id);
            stringBuilder.Append("&installationid=" + global::App.Core.Global.LoadOrCreateInstallationId());
            stringBuilder.Append("&itemid=" + purchase.ProductId);
            stringBuilder.Append("&orderid=" + WWW.EscapeURL(purchase.OrderId));
            stringBuilder.Append("&quantity=1");
            stringBuilder.Append("&timestamp=" + purchase.Timestamp);
            var serverType = (ServerType) global::App.Core.Global.Settings().GsServer;
            var serverName = serverType == ServerType.DEV ? "dev" : "live";
            stringBuilder.Append("&server=" + serverName);
            // playerid, the escaped nickname, is added only when the current profile isn't the
            // default one.
            if (!State.Get<ProfileManager>().CurrentProfile.IsDefaultProfile)
                stringBuilder.Append("&playerid=" + WWW.EscapeURL(State.Get<ProfileManager>().CurrentProfile.Player.Nickname));
            // The request starts as soon as the PendingRedeem is built; UpdateOrdered picks up its
            // result.
            pendingRedeems.Add(new PendingRedeem(str + "IabRedeem.php" + stringBuilder, purchase));
        }
    }

    public virtual void NotifyBillingEvent(string name, string value) {
        Billing.SaveData(name, value);
    }

    public virtual void OnPurchaseChanged(string productId) {}

    public void PersistBilling() {
        Billing.Terminate();
    }

    /// google play could contain delimiters in identifiers, so we need to cope with that
    protected List<string> SplitEscapedList(string text)
    {
        var list = new List<string>();
        var startIndex = 0;
        // A ';' right after a backslash is kept as text, and '\;' is unescaped in each piece; for
        // example a\;b;c gives [a;b, c]. An empty piece between two separators is kept, a trailing
        // ';' adds no empty last piece, and empty input gives an empty list.
        for (var i = 0; i < text.Length; i++) {
            var c = text[i];
            var flag = false;
            if (i > 0) flag = text[i - 1].Equals('\\');
            if (c == ';' && !flag) {
                var str = text.Substring(startIndex, i - startIndex);
                str = str.Replace("\\;", ";");
                list.Add(str);
                startIndex = i + 1;
            }
        }

        if (startIndex < text.Length) {
            var rest = text.Substring(startIndex, text.Length - startIndex);
            rest = rest.Replace("\\;", ";");
            list.Add(rest);
        }

        return list;
    }

    /// <summary>
    /// Each platform subclass builds a Product from one decoded entry here; returning null leaves
    /// the entry out of the list.
    /// </summary>
    protected abstract Product FindProduct(string data);

    /// <summary>
    /// add bundled items/products to inventory.
    /// </summary>
    private void AddBundleContents(Product bundle, bool save = true) {
        // Contents come from the billing config for this package's product identifier: first the
        // products in the bundle, then its items.
        var identifier = State.Get<ApplicationArguments>().Package.ProductIdentifier;
        var bundleItems = AppConfig2.GetSection<XmlInAppBilling>().GetProductsForBundle(identifier, bundle.ProductId);
        if (bundleItems.Count > 0) {
            foreach (var xmlInAppProduct in bundleItems) {
                // One unit is granted only when the inventory holds none, so running this again
                // for an owned bundle adds nothing twice.
                if (Inventory.GetItemCounts().GetCount(xmlInAppProduct.Id) == 0) {
                    global::App.Core.Global.LogCategoryMessage(LogCat.IN_APP_PURCHASE, "adding product from bundle: " + xmlInAppProduct.Id);
                    Inventory.GrantItem(string.Empty, 0, xmlInAppProduct.Id, 1, false);
                }

                // set bundle to owned status - indicating that all items had been added to the inventory
                var purchase = ProductList.Find(x => x.ProductId.Equals(bundle.ProductId));
                if (purchase != null) purchase.Owned = true;
            }
        }

        var bundleProducts = AppConfig2.GetSection<XmlInAppBilling>().GetItemsForBundle(identifier, bundle.ProductId);
        if (bundleProducts.Count <= 0) return;
        foreach (var xmlInAppItem in bundleProducts) {
            if (Inventory.GetItemCounts().GetCount(xmlInAppItem.Id) == 0) {
                global::App.Core.Global.LogCategoryMessage(LogCat.IN_APP_PURCHASE, "adding item from bundle: " + xmlInAppItem.Id);
                Inventory.GrantItem(string.Empty, 0, xmlInAppItem.Id, 1, false);
            }
        }

        // AddOwnedBundleContents passes save=false and saves once after all bundles.
        if (save) Inventory.Save();
    }

    private void AddOwnedBundleContents() {
        // Reapplies the contents of every bundle already marked owned in the new product list,
        // with one save at the end.
        var list = ProductList.FindAll(x => x.IsBundle() && x.Owned);
        foreach (var product in list) AddBundleContents(product, false);
        Inventory.Save();
    }

    /// <summary>
    /// iterate responses from native plugin and create purchase objects
    /// expects array containing callname and base64 encoded purchases with fields separated by ';'
    /// </summary>
    private List<Purchase> ParseRestoredPurchases(string[] response) {
        // Each element after the call name is base64 UTF-8 text 'productId;orderId;timestamp',
        // split on every ';'; entries that don't give exactly three fields, or that name an
        // unknown product, are skipped.
        var list = new List<Purchase>();

        // 1 based iteration because array[0] is the call name
        for (var i = 1; i < response.Length; i++) {
            var s = response[i];
            var source = Encoding.UTF8.GetString(Convert.FromBase64String(s));
            var strArray = source.Split(';');
            if (strArray.Length != 3) continue;
            var productId = strArray[0];
            var orderId = strArray[1];
            var timestamp = strArray[2];
            if (CreatePurchaseFromParams(productId, orderId, timestamp, out var purchase)) {
                global::App.Core.Global.LogCategoryMessage(LogCat.IN_APP_PURCHASE, "purchase successfully created");
                list.Add(purchase);
            }
        }

        return list;
    }

    private List<Purchase> ParseOpenPurchases(string[] response) {
        var list = new List<Purchase>();

        // 1 based iteration because array[0] is the call name
        for (var i = 1; i < response.Length; i += 3) {
            var productId = response[i];
            var orderId = response[i + 1];
            var timestamp = response[i + 2];
            if (CreatePurchaseFromParams(productId, orderId, timestamp, out var purchase)) list.Add(purchase);
        }

        return list;
    }

    private void ShowRedeemNotifications(RedeemMessage message) {
        // One popup is shown per consumable item in the voucher; the translation keys end in the
        // item id, and %x% in the title becomes the inventory name for the item's Value read
        // through ParseIntOrDefault with default 0.
        var instance = State.Get<StateNotificationPopup>();
        foreach (var xmlInAppConsumableItem in message.Voucher.ConsumableItems) {
            var num = global::App.Core.Global.ParseIntOrDefault(xmlInAppConsumableItem.Value, 0, 10);
            var entry = new StateNotificationPopup.NotificationEntry {
                title = StringTable.Translate("StateNotificationPopup.LabelTitle.Redeem." + xmlInAppConsumableItem.Id)
            };
            entry.title = entry.title.Replace("%x%", State.Get<EconomyManagerBase>().GetInventoryName(num, false));
            entry.description = StringTable.Translate("StateNotificationPopup.TextDesc.Redeem." + xmlInAppConsumableItem.Id);
            entry.iconPath = StringTable.Translate("StateNotificationPopup.IconPath.Redeem." + xmlInAppConsumableItem.Id);
            instance.EnqueueEntry(entry);
        }
    }
}
