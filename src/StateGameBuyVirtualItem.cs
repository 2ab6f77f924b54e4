using System;

using App.Core;
using AdGeometry;
using Magic.Gui.Unity.Controls;
using UnityEngine;

/// <summary>
/// State responsible to call the In-App Billing when a 
/// Virtual Item is purchased.
/// </summary>
public class StateGameBuyVirtualItem : State {

	#region Member Variables

	private XmlInAppItem m_Item;
	private StateGameShopConfirm.PurchaseBundle m_Bundle;
	private Boolean m_NavigateToShopOnError;

	/// <summary>
	/// Flag showing whether the purchase succeeded.
	/// </summary>
	public Boolean Success;

	#endregion

	#region Constructors and Destructor

	/// <summary>
	/// Initializes a new instance of the <see cref="T:StateGameBuyVirtualItem"/>
	/// class.
	/// </summary>
	public StateGameBuyVirtualItem() {
	}

	#endregion

	#region Properties

	/// <summary>
	/// Gets or sets the item bundle selected for purchase.
	/// </summary>
	/// <value>An item bundle to purchase.</value>
	public StateGameShopConfirm.PurchaseBundle Bundle {
		get {
			return this.m_Bundle;
		}
		set {
			this.m_Bundle = value;
			// Item and Bundle are exclusive: setting one clears the other.
			this.m_Item = null;
		}
	}

	/// <summary>
	/// Gets or sets the item selected for purchase.
	/// </summary>
	/// <value>An item to purchase.</value>
	public XmlInAppItem Item {
		get {
			return this.m_Item;
		}
		set {
			this.m_Item = value;
			this.m_Bundle = null;
		}
	}

	#endregion

	#region Methods

	/// <inheritdoc />
	public override void OnChildClosed(ControlNode comp) {

		object state = null;
	    base.OnChildClosed(comp);

        //- Forwarding the error
        if (comp is StateError && this.m_NavigateToShopOnError) {
            state = new StateGameShop.StateHolder();
            // Cleared so only the error raised by this purchase leads to the shop branch.
            this.m_NavigateToShopOnError = false;
        //- User confirmed purchase
        } else if (comp is StateGameShopConfirm) {

            StateGameShopConfirm shopConfirm = comp as StateGameShopConfirm;
            // After a confirmed purchase a message or error child is opened; returning keeps this
            // state open until that child closes.
            if (shopConfirm.Confirmed) {
                if (shopConfirm.Item != null) {
                    this.TriggerItemPurchase(shopConfirm.Item);
                    return;
                } else if (shopConfirm.Bundle != null) {
                    this.TriggerItemPurchase(shopConfirm.Bundle);
                    return;
                }
            }
        }

        // Cancelled confirmation, closed message or handled error all leave this state.
        this.ExitState();
        if (state != null) {
            ControlNode.Destroy(state, true);
        }
    }


	/// <inheritdoc />
	public override void OnEnter() {
		base.OnEnter();
		// Reset on each entry since the same state instance is reused.
		this.Success = false;
        this.m_NavigateToShopOnError = false;

		// Item is tried first; the setters keep at most one of Item and Bundle set.
		if (this.Item != null) {
			this.TriggerPurchaseWithConfirmation(this.Item);
		} else if (this.Bundle != null) {
			this.TriggerPurchaseWithConfirmation(this.Bundle);
		}
	}

    private void TriggerItemPurchase(StateGameShopConfirm.PurchaseBundle item) {
        this.Success = true;
        foreach (XmlInAppItem bundleItem in item.Items) {
            // &= evaluates the call every time, so all bundle items are still purchased after one
            // fails; an empty bundle counts as success.
            this.Success &= State.Store<EconomyManager>().PurchaseItem(bundleItem,1, this.ExtractOriginStateName());
        }

        if (this.Success) {
            this.RequireState<StateMessage>().Text.SetCaption(StringTable.Translate("StateGameShop.Purchased"));
        } else {
            // Makes closing the error take the shop branch in OnChildClosed.
            this.m_NavigateToShopOnError = true;
            this.RequireState<StateError>().Text.SetCaption(StringTable.Translate("StateGameShop.NotEnoughCredits")); 
        }
    }

    private void TriggerItemPurchase(XmlInAppItem item) {
        this.Success = State.Store<EconomyManager>().PurchaseItem(item, 1, this.ExtractOriginStateName());
        if (this.Success) {
            this.RequireState<StateMessage>().Text.SetCaption(StringTable.Translate("StateGameShop.Purchased"));
        } else {
            this.m_NavigateToShopOnError = true;
            this.RequireState<StateError>().Text.SetCaption(StringTable.Translate("StateGameShop.NotEnoughCredits"));
        }
    }

    private Boolean HasEnoughCreditsToBuyBundle( StateGameShopConfirm.PurchaseBundle bundle) {
        int sumCash = 0;
        foreach (XmlInAppItem item in bundle.Items) {
            // The bundle's price is the sum of its items' credits, e.g. 100 and 250 give 350.
            sumCash += State.Store<EconomyManager>().GetItemCredits(item.Id, string.Empty, 0, true);
        }

        InAppInventory inventory = State.Store<Game>().IabManager.Inventory;

        // has not enough credits (virtual money) to buy this item
        if (sumCash > inventory.GetItemCounts().GetCount("c")) {
            this.m_NavigateToShopOnError = true;
            this.RequireState<StateError>().Text.SetCaption(StringTable.Translate("StateGameShop.NotEnoughCredits"));
            return false;
        }
        return true;
    }



	private Boolean HasEnoughCreditsToBuyItem(String sku) {

        InAppInventory inventory = State.Store<Game>().IabManager.Inventory;

        //- It's a singleton, not a consumable. Is there another instance of it?
        bool hasItem = inventory.GetItemCounts().GetCount(sku) > 0;
        // An item already held isn't bought again: the state is left without confirmation.
        if (hasItem) {
            this.ExitState();
            return false;
        }

        // See if the user has enough credits to buy this item
        int priceCash = State.Store<EconomyManager>().GetItemCredits(sku, string.Empty, 0, true);

        // has not enough credits (virtual money) to buy this item
        if (priceCash > inventory.GetItemCounts().GetCount("c")) {
            this.m_NavigateToShopOnError = true;
            this.RequireState<StateError>().Text.SetCaption(StringTable.Translate("StateGameShop.NotEnoughCredits"));				
			return false;
		}
		return true;
	}

	private void TriggerPurchaseWithConfirmation(XmlInAppItem item) {
        // The confirmation only opens when the credit check passes; otherwise that check has
        // already opened the error or left the state.
        if (this.HasEnoughCreditsToBuyItem(item.Id)) {
            // The item is set on the stored instance before it is shown.
            State.Store<StateGameShopConfirm>().Item = item;
            this.RequireState<StateGameShopConfirm>();
        }
    }

    private void TriggerPurchaseWithConfirmation(StateGameShopConfirm.PurchaseBundle item) {
        if (this.HasEnoughCreditsToBuyBundle(item)) {
            State.Store<StateGameShopConfirm>().Bundle = item;
            this.RequireState<StateGameShopConfirm>();
        }
    }

    private void ExitState() {
        // OnBack runs only while open, so leaving twice in one flow has no further effect.
        if (this.IsOpen()) {
            this.OnBack();
        }
    }

    private String ExtractOriginStateName() {
        // The parent is cast to State; its root control's name identifies the purchase origin, its
        // type name when it has no root control.
        GuiLayout control = ((State)this.Parent).RootControl;

	    if (control != null) {
            return control.GetName();
	    } else {
		    return this.Parent.GetType().Name;
	    }
    }

	#endregion

}
