/*
 * Mobile duel start screen that adds a shop button, visible only with in-app billing. Clicking it,
 * or receiving a shop StateHolder message, switches to the shop in wallet display mode.
 */
using Magic.Gui.Unity.Controls;

public class StateGameMobileRaceStartDuel : StateGameRaceStartDuel
{
    public Button ButtonShop;

    protected override bool InitializeRaceScreen()
    {
        bool flag = base.InitializeRaceScreen();
        // The base screen is initialized first, and its result is returned unchanged.
        ButtonShop.Visible = ((XmlGameEdition)State.Get<GameArgumentsBase>().Edition).InAppBilling;
        ButtonShop.OnClick = ButtonPressedShop;
        return flag;
    }

    protected override void OnButtonClicked(Button button)
    {
        base.OnButtonClicked(button);
        if (button == ButtonShop)
        {
            ChangeState(State.Get<StateGameShop>());
            State.Get<StateGameShop>().SetRaceDisplayMode(StateGameMobileRaceDisplay.DisplayMode.Wallet);
        }
    }

    public override void HandleMessage(object sender, ref bool handled)
    {
        base.HandleMessage(sender, ref handled);
        if (sender is StateGameShop.StateHolder)
        {
            OnButtonClicked(ButtonShop);
        }
    }

    private void ButtonPressedShop(Button vButton)
    {
        OnButtonClicked(vButton);
    }
}
