/*
 * Runs the first-start economy setup against the shop server. If the config already marks the shop
 * server as registered, setup finishes at once. Otherwise it waits for live assets, then pushes
 * the shared transfer state with a device registration, an optional inventory wipe and an
 * inventory fetch. The fetched inventory seeds an empty local inventory; if the server has none, a
 * new initial inventory is uploaded and applied once the server accepts it. Any pending Currency
 * change is then handed to StateApplyInventoryModification, and FinishInit records registration
 * and moves on to push-message setup.
 */
using Magic.Game.Common;
using Magic.Game.Common.User;
using UnityEngine;
using System.Linq;
using System.Collections.Generic;
using App.Core;
using Networking;
using AdGeometry;
using AppConfig;
using GameServerCalls;
using System;

public class StateInitEconomy : State
{
    /// <summary>
    /// When true, an upload of an empty inventory is queued ahead of the fetch.
    /// </summary>
    public bool ClearInventoryOnServer;

    /// <summary>
    /// Once true, OK or Cancel quits the app, and FinishInit no longer switches state.
    /// </summary>
    private bool connectionErrorShown;

    /// <summary>
    /// Created when the server has no inventory, and kept so it can be applied locally after its
    /// upload succeeds.
    /// </summary>
    private ItemCounts initialInventory;

    /// <summary>
    /// Currency string from the fetch reply, applied after the base inventory is in place.
    /// </summary>
    private string pendingModification;

    private LiveAssetManager liveAssetManager;

    private StateNetworkMessage messageState;

    public StateInitEconomy()
    {
    }
    public override void OnControlNodeAdded(ControlNode n)
    {
        base.OnControlNodeAdded(n);
        // The modification child being reported back ends setup, whatever its outcome.
        StateApplyInventoryModification stateApplyInventoryModification = (object)n as StateApplyInventoryModification;
        if (stateApplyInventoryModification != null)
        {
            this.FinishInit();
            return;
        }
        StateNetworkTransferShop stateNetworkTransferShop = (object)n as StateNetworkTransferShop;
        if (stateNetworkTransferShop == null)
        {
            return;
        }
        if (stateNetworkTransferShop.HadConnectionError)
        {
            this.ShowConnectionError();
            return;
        }
        if (stateNetworkTransferShop.HadError)
        {
            IEnumerable<ClientCommand> list = stateNetworkTransferShop.FindCommands<ClientCommand>().Where((ClientCommand n1) => !string.IsNullOrEmpty(n1.GetMessage()));
            string text = list.Select((ClientCommand n1) => n1.GetMessage()).FirstOrDefault<string>();
            this.ShowCommandError(text);
            return;
        }
        // A batch holding both an upload and a fetch, as when ClearInventoryOnServer is set, takes
        // this fetch branch because the fetch is checked first.
        GetInventoryRequest gm = stateNetworkTransferShop.FindCommand<GetInventoryRequest>();
        if (gm != null)
        {
            State.Get<EconomyManagerBase>().GotInventoryFromServer = (true);
            this.pendingModification = gm.Currency;
            IabManager iabManager = State.Get<IabManager>();
            // A non-empty local inventory wins: the server's Items are then ignored, and only the
            // pending change is applied.
            if (!iabManager.Inventory.IsEmpty())
            {
                Global.LogCategoryInfo(LogCat.IN_APP_PURCHASE, "local inventory already existing", null);
                this.ContinueWithModification();
            }
            else
            {
                ItemCounts fS = null;
                if (!string.IsNullOrEmpty(gm.Items))
                {
                    string text2;
                    fS = ItemCounts.Deserialize2(gm.Items, out text2);
                    // Parse problems are reported as a warning, and the parsed result, if any, is
                    // still used.
                    if (!string.IsNullOrEmpty(text2))
                    {
                        State.Get<EconomyManagerBase>().ReportInventoryWarning(text2);
                    }
                }
                if (fS == null)
                {
                    Global.LogCategoryInfo(LogCat.IN_APP_PURCHASE, "empty inventory, creating initial inventory", null);
                    this.initialInventory = State.Get<EconomyManagerBase>().CreateInitialInventory();
                    // The upload runs from a timer callback. When it is reported back, the
                    // SetInventoryRequest branch below applies initialInventory locally.
                    Timer.Add(new System.Action(this.UploadInitialInventory), 1);
                }
                else
                {
                    Global.LogCategoryInfo(LogCat.IN_APP_PURCHASE, "11", null);
                    this.ApplyServerInventory(fS);
                }
            }
        }
        else
        {
            SetInventoryRequest go = stateNetworkTransferShop.FindCommand<SetInventoryRequest>();
            if (go != null)
            {
                this.ApplyServerInventory(this.initialInventory);
            }
        }
    }
    public override void OnShow()
    {
        base.OnShow();
        this.connectionErrorShown = (false);
        XmlUserConfig config = State.Get<UserConfigManager>().Config;
        // A setup completed earlier skips all network work.
        if (config.ShopServerRegistered)
        {
            this.FinishInit();
        }
        else
        {
            this.messageState = this.OpenChild<StateNetworkMessage>();
            this.messageState.OnButtonOkClick = (this.messageState.OnButtonCancelClick = new System.Action(this.OnOkOrCancelClick));
            this.messageState.OnButtonRetryClick = new System.Action(this.OnRetryClick);
            this.messageState.SetText(StringTable.Translate("StateInitEconomy.Text"));
            this.messageState.SetButtons(true, true, (false));
            this.liveAssetManager = State.Get<LiveAssetManager>();
            this.liveAssetManager.StartDownload((new System.Action<bool>(this.OnLiveAssetsLoaded)));
        }
    }
    public override void DrawGui()
    {
        base.DrawGui();
        // Debug-only skip: merges a locally created initial inventory without contacting the
        // server and finishes as if setup had succeeded.
        if (!Global.IsRuntimeFlagEnabled(FeatureFlags.DebugSkipButton))
        {
            return;
        }
        Rect position = new Rect(RootNode.ScreenWidthScaled * 0.25f, 0f, RootNode.ScreenWidthScaled * 0.5f, Screen.height * 0.1f);
        if (GUI.Button(position, "Skip"))
        {
            ItemCounts n = State.Get<EconomyManagerBase>().CreateInitialInventory();
            State.Get<IabManager>().Inventory.GetCounts().Merge(n);
            State.Get<IabManager>().Inventory.Save();
            this.FinishInit();
            if (IsActive())
            {
                this.Close();
            }
        }
    }
    /// <summary>
    /// Merges into the live counts instead of replacing them, saves, and broadcasts a refresh
    /// before the pending-change step.
    /// </summary>
    private void ApplyServerInventory(ItemCounts n)
    {
        State.Get<IabManager>().Inventory.GetCounts().Merge(n);
        State.Get<IabManager>().Inventory.Save();
        ControlNode.Broadcast(new IabManager.RefreshMessage(), true);
        this.ContinueWithModification();
    }
    private void ContinueWithModification()
    {
        if (string.IsNullOrEmpty(this.pendingModification))
        {
            this.FinishInit();
        }
        else
        {
            StateApplyInventoryModification stateApplyInventoryModification = State.Get<StateApplyInventoryModification>();
            stateApplyInventoryModification.InventoryModification = this.pendingModification;
            this.PushChild(stateApplyInventoryModification);
        }
    }
    /// <summary>
    /// The first press shows the connection error, and a press after it has been shown quits.
    /// Presses are ignored once initialization has finished.
    /// </summary>
    private void OnOkOrCancelClick()
    {
        if (State.Get<EconomyManagerBase>().InventoryInitialized)
        {
            return;
        }
        if (this.connectionErrorShown)
        {
            Global.Quit();
        }
        else
        {
            this.ShowConnectionError();
        }
    }
    private void OnRetryClick()
    {
        // Retry restarts the whole sequence from OnShow by switching to this state type again.
        this.SwitchTo<StateInitEconomy>();
    }
    private void OnLiveAssetsLoaded(bool n)
    {
        // A true argument is handled as a failed download.
        if (n)
        {
            this.ShowConnectionError();
            return;
        }
        StateNetworkTransferShop stateNetworkTransferShop = State.Get<StateNetworkTransferShop>();
        stateNetworkTransferShop.AddRegisterPushCommand();
        if (this.ClearInventoryOnServer)
        {
            stateNetworkTransferShop.AddInventoryUploadCommand(new ItemCounts(), string.Empty);
        }
        stateNetworkTransferShop.AddFetchInventoryCommand();
        this.PushChild(stateNetworkTransferShop);
    }
    private void ShowCommandError(string n)
    {
        // Falls back to the connection-failed text when no command carried a message.
        if (string.IsNullOrEmpty(n))
        {
            n = StringTable.Translate("StateNetworkTransfer.Text.ConnectionFailed");
        }
        this.messageState.SetText(n);
        this.messageState.SetButtons(false, true, true);
    }
    private void ShowConnectionError()
    {
        this.connectionErrorShown = (true);
        this.messageState.SetText(StringTable.Translate("StateInitEconomy.Text.ConnectionError"));
        this.messageState.SetErrorButtons(false, Global.BuildTarget() != MagicBuildTarget.iPhone, true);
    }
    /// <summary>
    /// Marks registration and initialization even after an error was shown; in that case the state
    /// does not switch onward.
    /// </summary>
    private void FinishInit()
    {
        UserConfigManager userConfigManager = State.Get<UserConfigManager>();
        XmlUserConfig config = State.Get<UserConfigManager>().Config;
        config.ShopServerRegistered = (true);
        userConfigManager.Save();
        State.Get<EconomyManagerBase>().InventoryInitialized = (true);
        if (this.connectionErrorShown)
        {
            return;
        }
        this.SwitchTo<StateInitPushMessage>();
    }
    private void UploadInitialInventory()
    {
        StateNetworkTransferShop stateNetworkTransferShop = State.Get<StateNetworkTransferShop>();
        string text = State.Get<EconomyManagerBase>().GetInventoryKey();
        stateNetworkTransferShop.AddInventoryUploadCommand(this.initialInventory, text);
        this.PushChild(stateNetworkTransferShop);
    }
}
