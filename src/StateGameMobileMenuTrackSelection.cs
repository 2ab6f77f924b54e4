/*
 * Mobile track-selection menu that adds buying, a shop link and a wallet panel when the edition
 * has in-app billing. OnLateEnable shows either the wallet or the no-wallet canvas, wires the
 * shop, buy and wallet buttons, and creates a WalletPanel, which then receives messages and
 * per-frame updates. Tracks use InventoryTrackAccess, so with billing a track is playable only if
 * the inventory holds it. Locked premium or early-access tracks show a buy canvas with their
 * credit price. Buying looks up the matching in-app item by track name and opens the purchase
 * state, and a successful purchase refreshes the track info.
 */
using System;
using AdGeometry;
using App.Configuration;
using App.Controls;
using Magic.Game.Common.Profile;
using Magic.Game.Common.User;
using Magic.Gui.Unity.Controls;
using UnityEngine;
using Canvas = Magic.Gui.Unity.Controls.Canvas;

public class StateGameMobileMenuTrackSelection : StateGameMenuTrackSelection
{
    public Button ButtonBuy;

    public Button ButtonShop;

    public Button ButtonWallet;

    public Canvas CanvasBuy;

    public Canvas CanvasNoWallet;

    public Canvas CanvasWallet;

    public Label LabelTrackCoins;

    public Label LabelUsernameWallet;

    private EconomyManager m_economyManager;

    private XmlGameEdition m_gameEdition;

    private bool m_redeemCoins;

    private WalletPanel m_iabController;

    protected override void OnPageChanged(int index, int oldIndex)
    {
        // The first track of the page becomes current even when the page is unchanged, and only a
        // real page change refreshes the info. Each page must hold at least one track.
        this.CurrentTrack = this.TrackPages[index].Tracks[0];
        if (index == oldIndex)
        {
            return;
        }
        this.RefreshTrackInfo();
    }

    protected override void OnMenuButton(Button button)
    {
        base.OnMenuButton(button);
        if (button == this.ButtonShop)
        {
            // The menu content is hidden before switching to the shop state.
            this.CanvasContent.Visible = false;
            this.ChangeState(State.Get<StateGameShop>());
        }
    }

    protected override string GetMapExtension()
    {
        return ".png";
    }

    public override void OnTransferCompleted(ControlNode sender)
    {
        base.OnTransferCompleted(sender);
        // When an error state closes while a coin redeem is pending, the flag is cleared and the
        // shop opens. A successful virtual-item purchase refreshes the lock and price display.
        if (sender is StateError && this.m_redeemCoins)
        {
            this.m_redeemCoins = false;
            this.OnMenuButton(this.ButtonShop);
        }
        else if (sender is StateGameBuyVirtualItem)
        {
            StateGameBuyVirtualItem stateGameBuyVirtualItem = sender as StateGameBuyVirtualItem;
            if (stateGameBuyVirtualItem.Success)
            {
                this.RefreshTrackInfo();
            }
        }
    }

    public override void HandleMessage(object sender, ref bool handled)
    {
        base.HandleMessage(sender, ref handled);
        if (this.m_iabController != null)
        {
            this.m_iabController.ReceiveMessage(sender);
        }

        // A shop StateHolder message opens the shop, the same way the Shop button does.
        if (sender is StateGameShop.StateHolder)
        {
            this.OnMenuButton(this.ButtonShop);
            return;
        }
    }

    protected override void OnLateEnable()
    {
        // The edition and the redeem flag are set before the base runs, but the economy manager is
        // fetched only afterwards.
        this.m_gameEdition = (XmlGameEdition)State.Get<GameArgumentsBase>().Edition;
        this.m_redeemCoins = false;
        base.OnLateEnable();
        this.m_economyManager = State.Get<EconomyManager>();

        // Exactly one of the wallet and no-wallet canvases is visible.
        this.CanvasWallet.Visible = this.m_gameEdition.InAppBilling;
        this.CanvasNoWallet.Visible = !this.CanvasWallet.Visible;

        this.ButtonShop.OnClick = this.OnButtonShop;
        this.ButtonShop.Visible = this.m_gameEdition.InAppBilling;

        this.ButtonBuy.OnClick = this.OnButtonBuy;

        this.ButtonWallet.OnClick = this.OnButtonWallet;

        if (this.m_gameEdition.InAppBilling)
        {
            this.m_iabController = new WalletPanel(this.CanvasWallet);
        }

        // Notification scheduling is opened each time this state is late-enabled.
        this.OpenState<StateScheduleNotifications>();
    }

    protected override StateGameMenuTrackSelection.TrackEntry CreateTrackEntry()
    {
        return new InventoryTrackAccess();
    }

    protected override void RefreshTrackInfo()
    {
        // There is nothing to refresh before a track is chosen.
        if (this.CurrentTrack == null)
        {
            return;
        }
        base.RefreshTrackInfo();
        bool isDLC = this.CurrentTrack.Setting.IsEarlyAccess() || this.CurrentTrack.Setting.IsPremium();
        // The lock state is read from the visibility of the lock image, so base.RefreshTrackInfo
        // must run before this line.
        StateGameMenuTrackSelection.TrackLockState lockState = this.CurrentTrack.ImageLocked.Visible ? StateGameMenuTrackSelection.TrackLockState.Locked : StateGameMenuTrackSelection.TrackLockState.Unlocked;
        // The buy canvas is shown only for premium or early-access tracks that are still locked,
        // and the price work below runs only in that case.
        this.CanvasBuy.Visible = isDLC && lockState == StateGameMenuTrackSelection.TrackLockState.Locked;
        if (!this.CanvasBuy.Visible)
        {
            return;
        }

        int trackPrice = this.m_economyManager.GetItemCredits(this.CurrentTrack.Name, string.Empty, 0, true);
        this.LabelTrackCoins.SetCaption(this.m_economyManager.GetInventoryName(trackPrice, false));
        string text = this.TextPremium.GetCaption();
        // The %c% placeholder in the premium text becomes the track's credit price; a price of 250
        // gives "250".
        text = text.Replace("%c%", trackPrice.ToString());
        this.TextPremium.SetCaption(text);
    }

    public override void UpdateOrdered()
    {
        base.UpdateOrdered();
        if (this.m_iabController != null)
        {
            this.m_iabController.Update(Time.deltaTime);
        }
    }

    protected override void RefreshProfileInfo()
    {
        base.RefreshProfileInfo();
        this.LabelUsernameWallet.SetCaption(this.LabelUsername.GetCaption());
    }

    private void OnBuyButton()
    {
        //before trying to buy check if track is DLC(premium or early access)
        bool isDLC = this.CurrentTrack.Setting.IsPremium() || this.CurrentTrack.Setting.IsEarlyAccess();
        if (!isDLC)
        {
            return;
        }

        string productIdentifier = State.Get<ApplicationArguments>().Package.ProductIdentifier;
        // Finds the in-app item whose Id equals the current track's name among the items for this
        // application's product identifier. When nothing matches, no purchase state opens.
        XmlInAppItem xmlInAppItem = AppConfig2.GetSection<XmlInAppBilling>().GetItemsForApplication(productIdentifier).Find(new Predicate<XmlInAppItem>(this.predicateTrackId));
        if (xmlInAppItem != null)
        {
            State.Get<StateGameBuyVirtualItem>().Item = xmlInAppItem;
            this.OpenState<StateGameBuyVirtualItem>();
        }
    }

    private void OnWallet()
    {
        // An idle redeem state goes straight to the shop; any other state shows the wallet status
        // screen.
        IabManager.RedeemState redeemStatus = State.Get<IabManager>().RedeemStatus;
        if (redeemStatus == IabManager.RedeemState.Idle)
        {
            this.OnMenuButton(this.ButtonShop);
        }
        else
        {
            this.OpenState<StateGameMobileWalletStatus>();
        }
    }

    private void OnButtonShop(Button button)
    {
        this.OnMenuButton(button);
    }

    private void OnButtonBuy(Button button)
    {
        this.OnBuyButton();
    }

    private void OnButtonWallet(Button button)
    {
        this.OnWallet();
    }

    private bool predicateTrackId(XmlInAppItem vItem)
    {
        return vItem.Id == this.CurrentTrack.Name;
    }

    /// <summary>
    /// With billing, a track is playable only when the inventory count for its name is above zero;
    /// without billing the base rule applies. NeedsActivation is always the inverse of IsPlayable.
    /// </summary>
    public class InventoryTrackAccess : StateGameMenuTrackSelection.TrackEntry
    {
        private XmlGameEdition m_gameEdition;

        public InventoryTrackAccess()
        {
            this.m_gameEdition = (XmlGameEdition)State.Get<GameArgumentsBase>().Edition;
        }

        public override bool IsPlayable()
        {
            if (this.m_gameEdition.InAppBilling)
            {
                // Relies on Game.IabManager having been set, which MobileGame.OnLateEnable does
                // when billing is enabled.
                InAppInventory inventory = State.Get<Game>().IabManager.Inventory;
                bool flag = inventory.GetItemCounts().GetCount(this.Name) > 0;
                return flag;
            }
            return base.IsPlayable();
        }

        public override bool NeedsActivation()
        {
            return !this.IsPlayable();
        }
    }
}
