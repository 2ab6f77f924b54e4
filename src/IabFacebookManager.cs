using System.Collections.Generic;

/// <summary>
/// in-app billing on the web player: Facebook payments (the Facebook billing plug-in, made by the implementation that
/// the game creates); products come as "id;price;price in cents;title;description;type"
/// </summary>
public abstract class IabFacebookManager : IabManager
{
    /// <summary>
    /// the inventory saves itself serialized: it is kept in the secure storage under the key it is loaded from
    /// </summary>
    public override void OnPurchaseChanged(string data)
    {
        SecureStorage.SaveObject("b", data);
    }

    /// <summary>
    /// Needs at least six ';'-separated fields. With fewer, the data is logged and null is
    /// returned. Field 2, the price in cents, is not read. Order is the product's index in the
    /// configured list, or -1 if the id is not configured.
    /// </summary>
    protected override Product FindProduct(string data)
    {
        List<string> fields = SplitEscapedList(data);
        if (fields.Count < 6)
        {
            App.Core.Global.LogCategoryMessage(LogCat.IN_APP_PURCHASE, "FindProduct: invalid product data: " + data);
            return null;
        }
        string package = State.Get<ApplicationArguments>().Package.ProductIdentifier;
        List<XmlInAppProduct> configured = App.Configuration.AppConfig2.GetSection<XmlInAppBilling>().GetProductsForApplication(package);
        return new Product
        {
            ProductId = fields[0],
            Price = fields[1],
            Title = fields[3],
            Description = fields[4],
            ProductType = (XmlInAppProduct.InAppType)App.Core.Global.ParseIntOrDefault(fields[5], 0, 10),
            Order = configured.FindIndex(x => x.Id == fields[0])
        };
    }
}
