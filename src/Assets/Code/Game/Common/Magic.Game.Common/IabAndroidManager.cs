using System.Collections.Generic;

/// <summary>
/// in-app billing on Android: Google Play through the Android billing plug-in; products come as "id;price;title;description;type"
/// </summary>
public class IabAndroidManager : IabManager
{
    public override void Initialize()
    {
        base.Initialize();
        // Google Play's billing: the store plug-in's Java class, answering to the Android billing object (the
        // IabAndroidPlugin of the first commit adds the store's public key, KeyStore, which does not build yet)
        IabPlugin plugin = new UnityEngine.GameObject("IabAndroidPlugin").AddComponent<IabPlugin>();
        AddChild(plugin);
        Billing = plugin;
    }

    /// <summary>
    /// the purchases are loaded from the secure storage and the store is started before the redemption is queued
    /// </summary>
    public override void RequeueRedeems()
    {
        if (PurchaseInventory == null)
        {
            PurchaseInventory = AdGeometry.InAppInventory.Load(this, SecureStorage.GetString("b"));
        }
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
        return IabIosManager.ParseStoreProduct(SplitEscapedList(data), data);
    }
}
