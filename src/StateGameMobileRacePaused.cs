/*
 * Extends the race pause menu with a controls button and a shop button. OnEnter enables the
 * controls button only when live controls exist and shows the shop only for in-app-billing
 * editions. Clicks go through OnButtonClicked, which runs the base handling first and then opens
 * the matching sub-state. A shop StateHolder message replays the shop click, so the shop opens
 * again.
 */
using System;
using Magic;
using Magic.Game;
using Magic.Game.Common.User;
using Magic.Gui;
using Magic.Gui.Unity.Controls;
using UnityEngine;
using Magic.Gui.Unity.Reader;

public class StateGameMobileRacePaused : StateGameRacePaused
{
    public Button ButtonControls;
    public Button ButtonShop;
    
    /////////////////////////////////////////////////////////////////////////////

    protected override void OnButtonClicked(Button sender)
    {
        base.OnButtonClicked(sender);
        // Base handling runs first for every button; the two mobile buttons are then checked here.
        if (sender == ButtonControls)
        {
            OpenSubState(State.Get<StateGameMobileRaceControls>());
        }
        else if (sender == ButtonShop)
        {
            OpenSubState(State.Get<StateGameShop>());
        	// After opening the shop sub-state, its race display mode is set to wallet on the same
        	// shared instance.
        	State.Get<StateGameShop>().SetRaceDisplayMode(StateGameMobileRaceDisplay.DisplayMode.Wallet);
        }
    }

    /////////////////////////////////////////////////////////////////////////////

    public override void OnEnter()
    {
        base.OnEnter();
        ModeGameRace modeGameRace = State.Get<ModeGameRace>();

        ButtonControls.OnClick = new Action<global::Magic.Gui.Unity.Controls.Button>(this.ButtonControls_Click);
        // The controls screen needs live controls, so the button stays disabled when none exist.
        ButtonControls.SetEnabled(modeGameRace.LiveControls != null);
        
        ButtonShop.OnClick = ButtonShop_Click;
        ButtonShop.Visible = ((XmlGameEdition)State.Get<GameArgumentsBase>().Edition).InAppBilling;
    }

    
    public override void HandleMessage(object callback, ref bool isBusy)
    {
    	base.HandleMessage(callback, ref isBusy);
    	// A StateGameShop.StateHolder message goes down the same path as a shop click, which
    	// reopens the shop with the wallet view.
    	if (callback is StateGameShop.StateHolder)
    	{
    		OnButtonClicked(this.ButtonShop);
    	}
    }
    
    void ButtonControls_Click(Button sender)
    {
        // The controls click goes through DialogService.CloseAndRun, while the shop click calls
        // OnButtonClicked directly.
        DialogService.CloseAndRun(this, () => this.OnButtonClicked(sender));
    }
    
    void ButtonShop_Click(Button sender)
    {
        this.OnButtonClicked(sender);
    }
}
