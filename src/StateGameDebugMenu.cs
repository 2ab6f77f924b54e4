/*
 * Debug screen that adds buttons for granting coins, printing or resetting the inventory, clearing
 * the user config, and printing or clearing achievement progress, plus an economy sub-screen. The
 * economy canvas is shown in place of the menu canvas, and GoBack closes it before it leaves the
 * screen.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Magic.Game.Common.Profile;
using Magic.Game.Common;
using Magic.Game.Common.User;
using Magic.Gui.Unity.Controls;
using AdGeometry;
using App.Configuration;
using App.Core;

public class StateGameDebugMenu : StateDebugMenuImpl
{
    public Magic.Gui.Unity.Controls.Canvas CanvasEconomy;

    public override void Enter()
    {
        base.Enter();

        AddFunctionButton("Add 60k Coins", button => OnAdd60kCoins());
        AddFunctionButton("Print Inventory", button => OnPrintInventory());
        // The Reset Inventory button runs OnAdd0Coins, which performs the full inventory reset.
        AddFunctionButton("Reset Inventory", button => OnAdd0Coins());
        AddFunctionButton("Clear Config", button => ResetUserConfig());
        AddFunctionButton("Print Ach Progress", button => PrintAchievementProgress());
        AddFunctionButton("Remove Ach Progress", button => OnRemoveAchProgress());
        AddMenuButton("Economy", button => OpenEconomy());

        // The economy canvas is hidden on each entry, so the button list shows first.
        CanvasEconomy.Visible = false;
    }
    
    protected void PrintAchievementProgress()
    {
        XmlOfflineProfile profile = State.Get<OfflineProfileManager>().CurrentProfile;
        Global.LogMessage("achievement progress for "+profile.Nickname);
        profile.Achievements.PrintTriggeredProgress();
    }

    /// <summary>
    /// Puts the listed user config fields back to their first-run values and saves the config. The
    /// null check after saving only logs an error.
    /// </summary>
    protected virtual void ResetUserConfig()
    {
        XmlGameUserConfig c = (XmlGameUserConfig)State.Get<UserConfigManager>().Config;
        c.UiHints = new List<UiHintPair>();
        c.AcceptedLicense = false;
        c.LastActivatedTrack = string.Empty;
        c.LocationChosen = false;
        c.MainMenuVisits = -1;
        c.SeenLoadingHints = new List<string>();
        c.ShowControlHint = true;
        State.Get<UserConfigManager>().Save();
        if(State.Get<UserConfigManager>().Config==null) Global.LogError("empty config", null);
    }

    private void OnRemoveAchProgress()
    {
        XmlOfflineProfile profile = State.Get<OfflineProfileManager>().CurrentProfile;
        profile.Achievements.ClearAllProgress();
        PrintAchievementProgress();
    }

    /// <summary>
    /// Resets the billing state, then serializes the starting inventory from the economy section
    /// and prefixes it with the modification header. It hands that string to the state that applies
    /// inventory changes and activates that state.
    /// </summary>
    private void OnResetInventory()
    {
        State.Get<Game>().IabManager.ResetBillingState();
        StateApplyInventoryModification state = State.Get<StateApplyInventoryModification>();
        XmlEconomy economy = AppConfig2.GetSection<XmlEconomy>();
        ItemCounts initial = economy.InitialInventory;
        string m = initial.Serialize(string.Empty);
        state.InventoryModification = "*,1,"+m;
        ActivateState(state);
    }

    private void OnAdd60kCoins()
    {
        State.Get<IabManager>().Inventory.GrantItem(string.Empty, 0, "c", 60000, true);
    }
    
    private void OnAdd0Coins()
    {
        OnResetInventory();
    }
    
    private void OnPrintInventory()
    {
        State.Get<IabManager>().Inventory.LogInventory();
    }
    
    public void OpenEconomy()
    {
        CanvasEconomy.Visible = true;
        CanvasMenu.Visible = false;
        // The broadcast tells other nodes that the economy menu is now open.
        ControlNode.Broadcast(new EconomyMenuState(), true);
    }

    /// <summary>
    /// Back first closes the economy canvas and shows the menu again. Only a second back leaves the
    /// screen.
    /// </summary>
    public override void GoBack()
    {
        if (CanvasEconomy.Visible) {
            CanvasEconomy.Visible = false;
            CanvasMenu.Visible = true;
        } else {
            base.GoBack();
        }
    }

    public class EconomyMenuState
    {
    }
}
