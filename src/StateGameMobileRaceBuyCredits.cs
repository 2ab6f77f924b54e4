/*
 * Shows the race buy-credits panel and, once a shop purchase is confirmed, asks the state stack to
 * return to it. With in-app billing, Initialize reads the owned count of one inventory item. That
 * count fills the price label and decides whether the repair canvas is enabled.
 */
using UnityEngine;
using Magic.Gui.Unity;
using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;
using Achievements3;
using Canvas = Magic.Gui.Unity.Controls.Canvas;

public class StateGameMobileRaceBuyCredits : State
{
    public Canvas CanvasRepair;
    public Canvas CanvasBuyCredits;

    public Button ButtonRepair;
    public Button ButtonShop;

    public Image ImageCoin;
    public Label LabelPrice;

    public override void OnTransferCompleted(ControlNode sender)
    {
        base.OnTransferCompleted(sender);

        if (sender is StateGameShopConfirm)
        {
            var confirm = sender as StateGameShopConfirm;
            if (confirm.Confirmed)
            {
                // A ReturnState aimed at this state brings control back here after a confirmed
                // purchase; a declined confirm changes nothing.
                ControlNode.Broadcast(new ReturnState { TargetState = this }, true);
            }
        }
    }

    public override void Initialize()
    {
        base.Initialize();
        this.MapLayoutRootToParent(GuiReader.LoadGui(this, "StateGameRaceBuyCredits", null));

        var edition = (XmlGameEdition) State.Get<GameArgumentsBase>().Edition;
        if (edition.InAppBilling)
        {
            int currentC = State.Get<IabManager>().Inventory.GetCounts().GetCount("c");

            this.LabelPrice.SetCaption(State.Get<EconomyManager>().GetInventoryName(currentC, false));

            this.ButtonRepair.Visible = false;
            this.ButtonShop.Visible = false;
            // A count of zero disables the repair canvas; any positive count enables it.
            this.CanvasRepair.SetEnabled(currentC > 0);
            // Coin opacity follows whether the repair button counts as enabled in the tree: full
            // when enabled, 0.65 when not.
            this.ImageCoin.Tint.a = ((Control)this.ButtonRepair).IsEnabledInTree() ? 1 : 0.65f;
        }
    }
}
