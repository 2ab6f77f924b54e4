using System.Collections.Generic;

/// <summary>
/// in-app billing through a device's store plug-in (App Store, Google Play): the purchases are kept in the secure
/// storage and the store's products come as "id;price;title;description;type"
/// </summary>
public abstract class IabStoreManager : IabManager
{
    /// <summary>
    /// the purchases are loaded from the secure storage and the store is started before the redemption is queued
    /// </summary>
    public override void RequeueRedeems()
    {
        // The inventory is loaded only once, from key "b", the same key OnPurchaseChanged saves
        // to.
        if (PurchaseInventory == null)
        {
            PurchaseInventory = AdGeometry.InAppInventory.Load(this, SecureStorage.GetString("b"));
        }
        // Initialize comes before queuing: QueueRedeems reads the inventory loaded above, and the
        // plugin gets this manager as its listener.
        Billing.Initialize(this);
        base.RequeueRedeems();
    }

    /// <summary>
    /// the inventory saves itself serialized: it is kept in the secure storage under the key it is loaded from
    /// </summary>
    public override void OnPurchaseChanged(string data)
    {
        SecureStorage.SaveObject("b", data);
    }

    protected override Product FindProduct(string data)
    {
        return ParseStoreProduct(SplitEscapedList(data), data);
    }

    /// <summary>
    /// a store product: "id;price;title;description;type" (type: XmlInAppProduct.InAppType as a number);
    /// the order is the product's place in the config of the package
    /// </summary>
    internal static Product ParseStoreProduct(List<string> fields, string data)
    {
        // Fewer than five fields returns null, which DecodeProducts drops; extra fields are
        // ignored.
        if (fields.Count < 5)
        {
            App.Core.Global.LogCategoryMessage(LogCat.IN_APP_PURCHASE, "FindProduct: invalid product data: " + data);
            return null;
        }
        // A type that cannot be parsed becomes 0.
        Product product = new Product
        {
            ProductId = fields[0],
            Price = fields[1],
            Title = fields[2],
            Description = fields[3],
            ProductType = (XmlInAppProduct.InAppType)App.Core.Global.ParseIntOrDefault(fields[4], 0, 10)
        };
        string package = State.Get<ApplicationArguments>().Package.ProductIdentifier;
        List<XmlInAppProduct> configured = App.Configuration.AppConfig2.GetSection<XmlInAppBilling>().GetProductsForApplication(package);
        // Matched by suffix: store id "pack.gold" takes the index of configured id "gold". The
        // first suffix match wins, and the result is -1 when none matches.
        product.Order = configured.FindIndex(x => product.ProductId.EndsWith(x.Id));
        return product;
    }
}
