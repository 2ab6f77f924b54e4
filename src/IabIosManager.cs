/// <summary>
/// in-app billing on iOS: the App Store through the iOS billing plug-in; products come as "id;price;title;description;type"
/// </summary>
public class IabIosManager : IabStoreManager
{
    public override void Initialize()
    {
        base.Initialize();
        IabIosPlugin plugin = State.Get<IabIosPlugin>();
        AddChild(plugin);
        // The plugin is a child state and also the Billing service the base calls use.
        Billing = plugin;
    }
}
