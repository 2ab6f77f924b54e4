using System.Collections.Generic;
using App.Core;
using App.Configuration;
using Magic.Gui.Unity.Controls;

/// <summary>
/// State used to change player's avatar.
/// </summary>
public class StateGameMobileAvatar : StateGameAvatar {

	#region Constructors and Destructor

	/// <summary>
	/// Initializes a new instance of the <see cref="T:StateGameMobileAvatar"/>
	/// class.
	/// </summary>
	public StateGameMobileAvatar() {
	}

    /// <summary>
    /// Opens the Shop State to buy the current AvatarFeature
    /// </summary>
    protected override void OnPurchaseRequested() {
        // The item is set on the buy state before that state is required, so it is in place when
        // the state opens.
        State.Store<StateGameBuyVirtualItem>().Item = this.SelectedItem.InAppItem;
        this.RequireState<StateGameBuyVirtualItem>();
    }

    public override void OnChildClosed(ControlNode comp) {

		// Only the buy state closing matters here; other children are ignored.
		if(comp == State.Store<StateGameBuyVirtualItem>()) {
			this.SelectedItem.RefreshBoughtState();
            this.SelectedItem.AvatarFeatureDescriptor.RefreshRandomlySelectables(this);
            // The second argument is true only when the selected item has an in-app item.
            this.CloseFeature(this.CurrentFeature, this.SelectedItem.InAppItem != null);
		}
	}

    /// <inheritdoc />
    protected override void OnPrepareFlow() {
        //- Avatar features
        string bundleId = State.Store<ApplicationArguments>().Package.ProductIdentifier; 
        
        XmlInAppBilling inAppStore = AppConfig2.GetSection<XmlInAppBilling>();
        
        // Falls back to an empty list when no billing section is configured, so InAppItems is
        // never null after this.
        this.InAppItems = inAppStore != null ? inAppStore.GetItemsForApplication ( bundleId ) : new List<XmlInAppItem>(); 
    }

    #endregion

}
