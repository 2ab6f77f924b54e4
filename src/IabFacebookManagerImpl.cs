/*
 * Uses the shared IabFacebookPlugin state for billing: Initialize adds it as a child, and
 * RequeueRedeems first loads any absent purchase inventory from secure storage and initializes
 * billing.
 */
using AdGeometry;

public class IabFacebookManagerImpl : IabFacebookManager
{
    public override void RequeueRedeems()
    {
        this.EnsureInventory();
        this.Billing.Initialize(this);
        base.RequeueRedeems();
    }

    private void EnsureInventory()
    {
        if (this.PurchaseInventory == null)
        {
            this.PurchaseInventory = InAppInventory.Load(this, SecureStorage.GetString("b"));
        }
    }

    public override void Initialize()
    {
        base.Initialize();
        IabFacebookPlugin item = State.Get<IabFacebookPlugin>();
        base.AddChild(item);
        this.Billing = item;
    }
}
