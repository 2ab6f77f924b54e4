/*
 * Switches a race overlay between a wallet panel and the HUD camera button through SetView. It
 * runs only in editions with in-app billing; otherwise Initialize switches straight back. When the
 * menu bar hides, it shows the HUD view and remembers the previous one, restoring it when the bar
 * returns. Every notification is also passed to the wallet animator. The wallet button either asks
 * for the shop or opens a wallet status screen, depending on the redeem state.
 */
using UnityEngine;
using Magic.Gui.Unity;
using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;
using App.Controls;
using Canvas = Magic.Gui.Unity.Controls.Canvas;

public class StateGameMobileRaceDisplay : State
{
    public Button ButtonWallet;
    public Canvas CanvasWallet;

    public Label LabelColor0;
    public Label LabelColor10;
    public Label LabelColor100;

    public enum DisplayMode { None, Wallet, Hud }

    /// <summary>
    /// This is the current view; it stays None only until Initialize applies the Hud view.
    /// </summary>
    private DisplayMode status;
    /// <summary>
    /// The view to restore when the menu bar reappears; it stays None if the bar is shown before it
    /// was ever hidden.
    /// </summary>
    private DisplayMode cameFrom;
    private WalletPanel walletAnimator;
    private IabManager iab;
    private MobileHud hud;

    public override void Initialize()
    {
        base.Initialize();

        var edition = (XmlGameEdition) State.Get<GameArgumentsBase>().Edition;
        if (!edition.InAppBilling)
        {
            this.SwitchBack();
            return;
        }

        this.MapLayoutRootToParent(GuiReader.LoadGui(this, "StateGameRaceDisplay", null));
        this.iab = State.Get<IabManager>();
        this.walletAnimator = new WalletPanel(this.CanvasWallet);
        this.CanvasWallet.Visible = false;

        this.hud = State.Get<Hud>() as MobileHud;

        this.LabelColor0.Visible = this.LabelColor10.Visible = this.LabelColor100.Visible = false;

        // Starting from None ensures SetView(Hud) differs from the current view and is not
        // skipped.
        this.status = DisplayMode.None;
        this.SetView(DisplayMode.Hud);

        this.ButtonWallet.OnClick = ButtonWalletOnClick;
    }

    public override void OnNotify(object arg, ref bool stopProcessing)
    {
        base.OnNotify(arg, ref stopProcessing);

        if (arg is MenuBarManager.MenuBarArgs)
        {
            var args = arg as MenuBarManager.MenuBarArgs;
            if (!args.IsVisible)
            {
                this.cameFrom = this.status;
                this.SetView(DisplayMode.Hud);
            }
            else
            {
                this.SetView(this.cameFrom);
            }
        }

        if (this.walletAnimator != null)
        {
            this.walletAnimator.SetState(arg);
        }
    }

    public void SetView(DisplayMode newStatus)
    {
        // Requests made while inactive, or for the view already shown, are ignored.
        if (!this.IsActive())
        {
            return;
        }
        if (this.status == newStatus)
        {
            return;
        }

        this.status = newStatus;
        this.walletAnimator.SetActive(this.status == DisplayMode.Wallet);
        if (this.hud != null && this.hud.MobileHudButtonCam != null)
        {
            // The camera button is active only in the Hud view, and only while the race-finished
            // state is not active.
            this.hud.MobileHudButtonCam.SetActive(this.status == DisplayMode.Hud && !State.Get<StateGameRaceFinished>().IsActive());
        }
    }

    public override void OnBackPressed(ref bool stopProcessing)
    {
        // Back presses go to the parent state, if there is one.
        if (this.Parent != null && this.Parent is State)
        {
            ((State) this.Parent).OnBackPressed(ref stopProcessing);
        }
    }

    public override void UpdateOrdered()
    {
        base.UpdateOrdered();

        if (this.status == DisplayMode.Wallet)
        {
            if (this.walletAnimator != null && this.walletAnimator.IsActive())
            {
                // The wallet animation advances with Unity's frame time, and only in the Wallet
                // view.
                this.walletAnimator.Update(Time.deltaTime);
            }
        }
    }

    private void OpenWallet()
    {
        var status = iab.RedeemStatus;

        // An idle redeem state broadcasts a StateHolder, which the race finished and disqualified
        // states answer by opening the shop. Any other redeem state shows the wallet status
        // screen.
        if (status == IabManager.RedeemState.Idle)
        {
            ControlNode.Broadcast(new StateGameShop.StateHolder(), true);
        }
        else
        {
            this.Open<StateGameMobileWalletStatus>();
        }
    }

    private void ButtonWalletOnClick(Button sender)
    {
        this.OpenWallet();
    }
}
