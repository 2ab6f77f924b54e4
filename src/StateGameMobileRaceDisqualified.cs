/*
 * Adds controls and shop buttons to the disqualified screen. Both buttons, and the StateHolder
 * notification sent from the race display's wallet button, end in HandleButtonClick. It lets the
 * base class handle the click first and then opens the matching sub-state.
 */
using UnityEngine;
using Magic.Gui.Unity;
using Magic.Gui.Unity.Controls;

public class StateGameMobileRaceDisqualified : StateGameRaceDisqualified
{
    public Button ButtonControls;
    public Button ButtonShop;

    protected override void HandleButtonClick(Button sender)
    {
        base.HandleButtonClick(sender);

        if (sender == this.ButtonControls)
        {
            this.OpenSubState(State.Get<StateGameMobileRaceControls>());
        }
        else if (sender == this.ButtonShop)
        {
            this.OpenSubState(State.Get<StateGameShop>());
            // After the shop opens, its race display is put into the Wallet view.
            State.Get<StateGameShop>().SetRaceDisplayMode(StateGameMobileRaceDisplay.DisplayMode.Wallet);
        }
    }

    public override void Initialize()
    {
        // The delay is assigned before base.Initialize runs.
        this.RestartDelay = 2f;
        base.Initialize();
        var game = State.Get<ModeGameRace>();
        this.ButtonControls.OnClick = this.ButtonControlsOnClick;
        this.ButtonShop.OnClick = this.ButtonShopOnClick;
        // The shop button shows only with in-app billing, and the controls button is enabled only
        // when live race controls exist.
        this.ButtonShop.Visible = ((XmlGameEdition) State.Get<GameArgumentsBase>().Edition).InAppBilling;
        this.ButtonControls.SetEnabled(game.LiveControls != null);
    }

    public override void OnBackPressed(ref bool stopProcessing)
    {
        // Marks the back press as handled, then takes the back action.
        stopProcessing = true;
        this.OnBackRequested();
    }

    public override void OnNotify(object arg, ref bool stopProcessing)
    {
        base.OnNotify(arg, ref stopProcessing);
        if (arg is StateGameShop.StateHolder)
        {
            this.HandleButtonClick(this.ButtonShop);
        }
    }

    private void ButtonControlsOnClick(Button button)
    {
        // The controls click goes through DialogService.CloseAndRun with the handler as callback,
        // while the shop click is handled at once.
        DialogService.CloseAndRun(this, () => this.HandleButtonClick(button));
    }

    private void ButtonShopOnClick(Button button)
    {
        this.HandleButtonClick(button);
    }
}
