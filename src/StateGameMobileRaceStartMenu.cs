/*
 * Extends the race start menu with controls and shop buttons, both routed through HandleMenuButton
 * after the base handling. The shop appears only in in-app-billing editions, and a shop
 * StateHolder message opens the shop again.
 */
using System;
using Magic.Game;
using Magic.Game.Common.User;
using Magic.Gui;
using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;
using UnityEngine;

public class StateGameMobileRaceStartMenu : StateGameRaceStartMenu
{
    
    public Button ButtonControls;
    public Button ButtonShop;

    public StateGameMobileRaceStartMenu()
    {
    }

    protected override void HandleMenuButton(Button n)
    {
        // Base handling runs first; the mobile buttons are then checked against the sender.
        base.HandleMenuButton(n);
        if (n == this.ButtonControls)
        {
            this.OpenSubState(State.Get<StateGameMobileRaceControls>());
        }
        else if (n == ButtonShop)
        {
            this.OpenSubState(State.Get<StateGameShop>());
        	State.Get<StateGameShop>().SetRaceDisplayMode(StateGameMobileRaceDisplay.DisplayMode.Wallet);
        }
    }

    protected override bool SetupStartMenu()
    {
		
        // If the base setup fails, the mobile buttons are not wired and the failure is passed on.
        if (!base.SetupStartMenu())
        {
            return false;
        }
        
        ButtonControls.OnClick = new Action<global::Magic.Gui.Unity.Controls.Button>(this.HandleMenuButton);

        ButtonShop.OnClick = new Action<global::Magic.Gui.Unity.Controls.Button>(this.HandleMenuButton);
        // The shop button shows only when the edition has in-app billing, but its handler is wired
        // either way.
        ButtonShop.Visible = ((XmlGameEdition)State.Get<GameArgumentsBase>().Edition).InAppBilling;

        return true;
    }
    
    public override void HandleMessage(object callback, ref bool isBusy)
    {
        base.HandleMessage(callback, ref isBusy);
        // A StateGameShop.StateHolder message goes down the same path as a shop click, which
        // reopens the shop with the wallet view.
        if (callback is StateGameShop.StateHolder)
        {
            this.HandleMenuButton(this.ButtonShop);
        }
    }
}
