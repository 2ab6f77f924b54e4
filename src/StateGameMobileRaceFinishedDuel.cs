/*
 * Mobile end-of-duel screen that adds a shop button, a controls button and an optional share
 * canvas with a gift price label. Initialize shows the shop only with in-app billing, shows
 * sharing only when the duel allows both sharing and online titles, and enables controls only when
 * live controls exist. GetLayoutTags adds a share tag, using the gift variant when the gift item's
 * price is above zero. The share button posts a message describing the duel result. A shop message
 * and the shop button both open the shop in wallet display mode.
 */
using App.Core;
using Magic.Game.Common.Profile;
using Magic.Game.Common.User;
using Magic.Gui.Unity.Controls;
using System;
using System.Collections.Generic;

public class StateGameMobileRaceFinishedDuel : StateGameRaceFinishedDuel
{
    /// <summary>
    /// Optional fields may be absent, so Initialize checks CanvasShare and LabelPrice for null, and
    /// ButtonShare is wired only when CanvasShare exists.
    /// </summary>
    [OptionalField(new MagicPlatform[0])]
    public Button ButtonShare;

    public Button ButtonShop;

    [OptionalField(new MagicPlatform[0])]
    public Canvas CanvasShare;

    [OptionalField(new MagicPlatform[0])]
    public Label LabelPrice;

    public Button ButtonControls;
    /// <summary>
    /// Gift item price, refreshed each time GetLayoutTags runs.
    /// </summary>
    private int giftPrice;

    public StateGameMobileRaceFinishedDuel()
    {
    }

    protected override void OnButtonPressed(Button vButton)
    {
        base.OnButtonPressed(vButton);
        if (vButton == this.ButtonShop)
        {
            this.Show(State.Get<StateGameShop>());
            State.Get<StateGameShop>().SetRaceDisplayMode(StateGameMobileRaceDisplay.DisplayMode.Wallet);
        }
		else if (vButton == this.ButtonControls)
		{
            // Opens the race-controls screen, whose choices ControlSchemeManager.SaveSettings
            // writes to the profile.
            this.Show(State.Get<StateGameMobileRaceControls>());
		}
    }

    protected override List<string> GetLayoutTags()
    {
        List<string> list = base.GetLayoutTags();
        // The share tag is added only when the edition enables the social feature and the
        // profile's network type is NORMAL.
        bool flag = this.AppEdition.IsFacebookEnabled() && State.Get<ProfileManager>().CurrentProfile.Player.SocialNetworkType == FacebookController.SocialNetworkType.NORMAL;
        this.giftPrice = State.Get<EconomyManager>().GetItemCreditsById("gfp");
        if (flag)
        {
            string item = this.giftPrice > 0 ? "fbsharegift" : "fbshare";
            list.Add(item);
        }
        return list;
    }

    public override void Initialize()
    {
        base.Initialize();
        this.ButtonShop.Visible = ((XmlGameEdition)State.Get<GameArgumentsBase>().Edition).InAppBilling;
        this.ButtonShop.OnClick = this.ButtonShopPressed;
        if (CanvasShare != null)
        {
            CanvasShare.Visible = this.RaceMode.Duel.IsFacebookShareEnabled && this.RaceMode.Duel.EnableOnlineTitles;
            ButtonShare.OnClick = ButtonSharePressed;
        }
        if (LabelPrice != null)
        {
            int itemPrice = State.Get<EconomyManager>().GetItemCreditsById("gfp");
            LabelPrice.SetCaption(State.Get<EconomyManager>().GetInventoryName(itemPrice, true));
        }
        ButtonControls.OnClick = ButtonPressedControls;
        // Disabled when the race mode has no live controls.
        ButtonControls.SetEnabled(!(this.RaceMode.LiveControls == null));
    }

    public override void HandleMessage(object sender, ref bool handled)
    {
        base.HandleMessage(sender, ref handled);
        if (sender is Achievements3.ReturnState && handled)
        {
            this.ButtonHome.Visible = true;  // the control settings' tap closed them: the result shows as its Back shows it
            this.ButtonBack.Visible = false;
        }
        if (sender is StateGameShop.StateHolder)
        {
            this.OnButtonPressed(this.ButtonShop);
            return;
        }
    }

    protected void PostFriendDuel()
    {
        // Posts nothing unless race data exists for both sides.
        if (this.OtherRaceData == null || this.OwnRaceData == null)
        {
            return;
        }
        StateFbPost stateFbPost = State.Get<StateFbPost>();
        // Opponent time minus own time, scaled by 0.001 and printed with three decimals. For
        // example, 65400 and 64150 give 1250, shown as 1.250; the value is negative when the own
        // time is larger.
        int num = this.RaceMode.Duel.Opponent.Time - this.OwnRaceData.GetTime();
        float num2 = (float)num * 0.001f;
        stateFbPost.ConfirmMessage = null;
        // The translated template's %p%, %t%, %w% and %s% are replaced by the opponent name, the
        // translated track, the translated weather and the time difference.
        stateFbPost.PostMessage = StringTable.Translate("StateGameRaceFinishedDuel.PostFriendDuel");
        stateFbPost.PostMessage = stateFbPost.PostMessage.Replace("%p%", this.RaceMode.Duel.Opponent.Name);
        stateFbPost.PostMessage = stateFbPost.PostMessage.Replace("%t%", StringTable.Translate(this.RaceMode.CurrentTrackName));
        stateFbPost.PostMessage = stateFbPost.PostMessage.Replace("%w%", StringTable.Translate(this.RaceMode.CurrentWeather.ToString()));
        stateFbPost.PostMessage = stateFbPost.PostMessage.Replace("%s%", num2.ToString("0.000"));
        this.OpenState<StateFbPost>();
    }

    private void ButtonShopPressed(Button vButton)
    {
        this.OnButtonPressed(vButton);
    }

    private void ButtonSharePressed(Button vButton)
    {
        PostFriendDuel();
    }

	private void ButtonPressedControls(Button vButton)
	{
		// Controls open only after this dialog has closed, through the same OnButtonPressed path
		// as the other buttons.
		DialogService.CloseAndRun(this, () => this.OnButtonPressed(vButton));
	}
}
