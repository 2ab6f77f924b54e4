/*
 * Shows a modal health check before a race, with the wallet display opened on top. Initialize
 * leaves through SwitchBack when the economy is inactive or a replay is running. Otherwise it
 * registers with the menu bar manager, which Deactivate later calls with ShowLast. A confirmed
 * shop purchase writes the no-credits variant into the race settings and then returns.
 */
using UnityEngine;
using Magic.Gui.Unity;
using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;
using App.Core;
using RaceControls;

public class StateGameMobileRaceCheckHealth : StateGameMenuBar
{
    public Button ButtonBack;
    public Button ButtonOkay;
    public Button ButtonShop;
    public Button ButtonRepair;

    public Label LabelPrice;
    public Text Text;
    public Text TextDontRepair;

    private bool repair;
    private EconomyManager economy;

    protected override void OnBackRequested()
    {
        // Back switches the parent state to the race start menu; if the parent is not a State,
        // nothing happens.
        if (this.Parent is State)
        {
            ((State) this.Parent).SwitchTo<StateGameRaceStartMenu>();
        }
    }

    public override void OnTransferCompleted(ControlNode sender)
    {
        base.OnTransferCompleted(sender);
        if (sender is StateGameShopConfirm)
        {
            var confirm = sender as StateGameShopConfirm;
            if (confirm.Confirmed)
            {
                // Race settings change only while the economy is active, but the state switches
                // back either way.
                if (this.economy.IsActive())
                {
                    SkiSettings settings = State.Get<ModeGameRace>().GetRaceSettings();
                    settings.Variant = State.Get<EconomyManager>().GetNoCredits();
                    Global.LogCategoryInfo(LogCat.IN_APP_PURCHASE, "1" + settings.Variant, null);

                    State.Get<ModeGameRace>().ApplySettings(settings);
                }
                this.SwitchBack();
            }
        }
    }

    public override void Deactivate()
    {
        // Restores the menu bar for the entry registered in Initialize, before the base teardown
        // runs.
        State.Get<MenuBarManager>().ShowLast(this);

        base.Deactivate();
    }

    public override void Initialize()
    {
        base.Initialize();

        this.economy = State.Get<EconomyManager>();
        this.repair = true;
        this.IsModal = true;

        // This check comes before the menu bar registration and the layout load, so an early exit
        // leaves neither behind.
        if (!this.economy.IsActive() || State.Get<ModeGameRace>().IsReplay)
        {
            this.SwitchBack();
            return;
        }

        State.Get<MenuBarManager>().Register(this);
        this.MapLayoutRootToParent(GuiReader.LoadGui(this, "StateGameRaceCheckHealth", null));

        this.Open<StateGameMobileRaceDisplay>().SetView(StateGameMobileRaceDisplay.DisplayMode.Wallet);
        // The caption key gets the LowHealth or NoHealth suffix from the repair flag, which is set
        // true above.
        this.Text.SetCaption(this.repair ? StringTable.Translate(this.Text.GetQualifiedId() + ".LowHealth") : StringTable.Translate(this.Text.GetQualifiedId() + ".NoHealth"));

        this.ButtonBack.OnClick = this.ButtonBackOnClick;
        this.ButtonOkay.OnClick = this.ButtonOkayOnClick;
        // Okay appears only in the repair case, while Repair and Shop stay hidden.
        this.ButtonOkay.Visible = this.repair;
        this.ButtonRepair.Visible = false;
        this.ButtonShop.Visible = false;
    }

    private void ButtonBackOnClick(Button sender)
    {
        this.OnBackRequested();
    }

    private void ButtonOkayOnClick(Button sender)
    {
        this.SwitchBack();
    }
}
