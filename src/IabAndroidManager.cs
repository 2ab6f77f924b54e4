/// <summary>
/// in-app billing on Android: Google Play through the Android billing plug-in; products come as "id;price;title;description;type"
/// </summary>
public class IabAndroidManager : IabStoreManager
{
    public override void Initialize()
    {
        base.Initialize();
        // Google Play's billing: the store plug-in's Java class, answering to the Android billing object (it sends the
        // store's public key and the package's products)
        IabPlugin plugin = new UnityEngine.GameObject("IabAndroidPlugin").AddComponent<IabAndroidPlugin>();
        AddChild(plugin);
        // Billing is set only after base.Initialize has run and the plug-in is added as a child,
        // so the base setup runs with no plug-in.
        Billing = plugin;
    }
}
