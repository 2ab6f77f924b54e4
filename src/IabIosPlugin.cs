/// <summary>
/// Sends the iOS billing plugin its setup data: the package identifier, a product list built from
/// the in-app billing configuration for that package, and the handler's server base URL. The
/// inherited RequestProducts sends the same list.
/// </summary>
public class IabIosPlugin : IabPlugin
{
    protected override string BuildProductList()
    {
        string package = State.Get<ApplicationArguments>().Package.ProductIdentifier;
        var products = App.Configuration.AppConfig2.GetSection<XmlInAppBilling>().GetProductsForApplication(package);
        string buildParams = string.Empty;
        foreach (XmlInAppProduct product in products)
        {
            // Separators go only between products, so the result alternates id and numeric type;
            // e.g. products a (type 0) and b (type 1) give "a;0;b;1".
            if (buildParams.Length > 0) buildParams += ";";
			
            buildParams += product.Id + ";";
                                   
            buildParams += (int)product.Type;
        }

        return buildParams;
    }

    public override void Initialize(VehiclePhysics.IBillingHandler dispatcher)
    {
        Listener = dispatcher;
        string package = State.Get<ApplicationArguments>().Package.ProductIdentifier;
        string buildParams = BuildProductList();
        App.Core.Global.LogCategoryMessage(LogCat.PLUGINS, "initializing with items: " + buildParams);
        this.SendCommand(METHOD_INIT, new string[3]
		{
			package, buildParams, dispatcher.GetServerBaseUrl()
		});
    }
}
