/*
 * Adds controls and shop buttons and a race gift notice to the race finished screen. Button clicks
 * and the StateHolder notification go through OnSettingsButton, which lets the base class act
 * first and then opens the controls or shop sub-state. Outside replays, Initialize claims the
 * finish gift and queues a popup when something was granted.
 */
using System;
using UnityEngine;
using Magic.Gui.Unity;
using Magic.Gui.Unity.Controls;
using App.Core;

public class StateGameMobileRaceFinished : StateGameRaceFinished
{
    public Button ButtonControls;
    public Button ButtonShop;
    public bool JustLostSponsoredSki;
    public bool JustWonSponsoredSki;

    protected override void OnSettingsButton(Button sender)
    {
        base.OnSettingsButton(sender);

        if (sender == this.ButtonControls)
        {
            this.OpenSubState(State.Get<StateGameMobileRaceControls>());
        }
        else if (sender == this.ButtonShop)
        {
            this.OpenSubState(State.Get<StateGameShop>());
            State.Get<StateGameShop>().SetRaceDisplayMode(StateGameMobileRaceDisplay.DisplayMode.Wallet);
        }
    }

    public override void Initialize()
    {
        base.Initialize();
        var game = State.Get<ModeGameRace>();
        this.ButtonControls.OnClick = this.ButtonControlsOnClick;
        // Controls stay disabled without live race controls, and the shop button shows only with
        // in-app billing.
        this.ButtonControls.SetEnabled(game.LiveControls != null);
        this.ButtonShop.OnClick = this.ButtonShopOnClick;
        this.ButtonShop.Visible = ((XmlGameEdition) State.Get<GameArgumentsBase>().Edition).InAppBilling;
        if (!game.IsReplay)
        {
            // Gifts are not claimed in replays. ClaimRaceGift returns the granted amount, and only
            // a positive amount produces a popup.
            int x = State.Get<EconomyManager>().ClaimRaceGift();
            if (x > 0)
            {
                var args = new StateNotificationPopup.NotificationEntry();
                args.title = StringTable.Translate("StateNotificationPopup.LabelTitle.GiftRaceFinished");
                // The amount fills the %x% placeholder in the title, so 3 replaces "%x%" with "3".
                args.title = args.title.Replace("%x%", x.ToString());
                args.description = StringTable.Translate("StateNotificationPopup.TextDesc.GiftRaceFinished");
                args.iconPath = StringTable.Translate("StateNotificationPopup.IconPath.GiftRaceFinished");
                State.Get<StateNotificationPopup>().EnqueueEntry(args);
            }
        }
    }

    protected override bool TryShowBonus()
    {
        // Both sponsored-ski flags are cleared before the base bonus logic runs, so values from an
        // earlier attempt do not carry over.
        this.JustLostSponsoredSki = false;
        this.JustWonSponsoredSki = false;
        return base.TryShowBonus();
    }

    public override void OnNotify(object arg, ref bool stopProcessing)
    {
        base.OnNotify(arg, ref stopProcessing);
        if (arg is StateGameShop.StateHolder)
        {
            // Lets the race display's wallet button open the shop here, as if the shop button had
            // been clicked.
            this.ButtonShopOnClick(this.ButtonShop);
        }
    }

    private void ButtonControlsOnClick(Button sender)
    {
        // The controls click goes through DialogService.CloseAndRun, while the shop click is
        // handled at once.
        DialogService.CloseAndRun(this, () => this.OnSettingsButton(sender));
    }

    private void ButtonShopOnClick(Button sender)
    {
        this.OnSettingsButton(sender);
    }
}
