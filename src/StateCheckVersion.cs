/*
 * Decides at startup whether the player may go online by polling the update manager until its
 * download is idle and then asking it to switch to online mode. Enter leaves at once when the
 * update manager is disabled in settings; otherwise it shows a wait screen, starts a timer and
 * begins polling, and UpdateOrdered keeps polling until a result clears updateManager. Results
 * that need the user go through ShowNetworkMessage, whose retry action is
 * HandleSetOnlineModeResult or OnRetryButtonPress. Any finished child leaves the state, and
 * callers read CanPlayOnline afterwards.
 */
using Magic.Game;
using System;
using Magic.Gui.Unity;

using Magic.Gui.Unity.Reader;
using App.Core;
using Magic.Gui.Unity.Controls;
using UnityEngine;

/// <summary>
/// checks online if a newer version is available
/// </summary>
public class StateCheckVersion : State
{
    #region Fileds

    /// <summary>
    /// true if user could update and is now online
    /// </summary>
    public bool CanPlayOnline;

    /**
     * True, if the update attempt failed. This suppressed to update check again.
     */
    private bool hasUpdateBeenAttempted;

    /// <summary>
    /// network message state
    /// </summary>
    private StateNetworkMessage networkMessageState;

    /// <summary>
    /// the update manager
    /// </summary>
    private UpdateManager updateManager;

    #endregion

    #region Methodes

    /// <summary>
    /// a child finished
    /// </summary>
    /// <param name="child"></param>
    public override void OnChildFinished(ControlNode child)
    {
        // Whichever child finishes, the check ends and CanPlayOnline keeps the value it had at
        // that moment.
        base.OnChildFinished(child);

        // continue
        LeaveState();
    }

    /// <summary>
    /// Leave.
    /// </summary>
    public override void Leave()
    {
        State.Get<MenuBarManager>().ShowLast(this);
        // Stopping all timers keeps a pending InitializeUpdateManager call from firing after the
        // state is gone.
        Timer.StopAll();
        base.Leave();
    }

    /// <summary>
    /// Enter state.
    /// </summary>
    public override void Enter()
    {
        base.Enter();

        networkMessageState = State.Get<StateNetworkMessage>();
        // Reset on each entry, so a re-entered state again gets one ResetDownload attempt before
        // it reports a missing version history.
        this.hasUpdateBeenAttempted = false;

        // if we do not want online support, continue
        if (Global.Settings().GsEnableUpdateManager == false)
        {
            this.CanPlayOnline = true;
            LeaveState();
            return;
        }

        // hide ok buttons
        this.ShowWaitScreen(true);
        this.CanPlayOnline = false;

        // set online mode
        this.updateManager = State.Get<UpdateManager>();
        // If polling has not reached a result when this timer fires, InitializeUpdateManager shows
        // the network message with no retry action; any message shown earlier cancels this timer
        // through Timer.StopAll.
        Timer.Start(this.InitializeUpdateManager, 0.5);
        // Polled once right away, so an idle manager with a loaded history is handled without
        // waiting for UpdateOrdered.
        this.UpdateUpdateManagerStatus();
    }

    /// <summary>
    /// Updates the ordered.
    /// </summary>
    public override void UpdateOrdered()
    {
        base.UpdateOrdered();
        this.UpdateUpdateManagerStatus();
    }

    public void ShowNetworkMessage(Action retry = null)
    {        
        // Cancels every timer, including the delayed InitializeUpdateManager call, so that call
        // cannot reopen the message later.
        Timer.StopAll();

        // check if the state is entered
        if (!this.IsEntered)
        {
            return;
        }

        // add network description if not already open
        if (!networkMessageState.IsEntered)
        {
            // The message state is shared through State.Get, so it is added only if it is not
            // already entered.
            this.AddChild(networkMessageState);
        }

        // set button functions        
        networkMessageState.OnButtonCancelClick = OnButtonCancelClick;
        // OK and Cancel both mark the player as offline and leave.
        networkMessageState.OnButtonOkClick = OnButtonCancelClick;
        networkMessageState.OnButtonRetryClick = retry;

        // Check whether the state has not been already entered.
        if (this.RootControl == null)
        {
            // The StateNetworkTransfer layout is loaded only the first time a message is needed;
            // later calls reuse RootControl.
            base.Enter((GuiLayout)GuiReader.LoadGui(this, "StateNetworkTransfer", null));

            Global.Assert(null != this.RootControl);
        }

        // show description
        State.Get<MenuBarManager>().Register(this);
        // A retry action selects the retry button set; without one the plain buttons are shown.
        if (retry != null)
        {
            networkMessageState.SetShowRetryButtons(false, true, false);
        }
        else
        {
            networkMessageState.SetShowButtons(false, true, false);
        }

        // show it
        if (this.RootControl != null)
        {
            this.RootControl.ApplyRecursive();
        }

        this.ShowWaitScreen(false);
    }

    /// <summary>
    /// OK Button
    /// </summary>
    private void OnButtonCancelClick()
    {
        this.CanPlayOnline = false;

        // continue
        LeaveState();
    }

    /// <summary>
    /// Runs as the message's retry action. A required main bundle update opens the store page on
    /// mobile and ends offline, a required restart restarts the app, and other results do nothing.
    /// </summary>
    private void HandleSetOnlineModeResult(UpdateManager.SetOnlineModeResult result)
    {
        if (result == UpdateManager.SetOnlineModeResult.MAINBUNDLEUPDATE_REQUIRED)
        {
            switch (Global.CurrentMagicPlatform())
            {
                case MagicPlatform.MOBILE:
                    string appStoreUrlKey = "UpdateUrl";
                    string appStoreUrl = StringTable.Translate(appStoreUrlKey);
                    // The translated template gets the product identifier in place of %bundleId%
                    // and the enum name of the build target in place of %platform%.
                    appStoreUrl = appStoreUrl.Replace("%bundleId%", State.Get<ApplicationArguments>().Package.ProductIdentifier);
                    appStoreUrl = appStoreUrl.Replace("%platform%", Enum.GetName(typeof(MagicBuildTarget), Global.BuildTarget()));

                    Global.LogCategoryInfo(LogCat.WEB, "opening url " + appStoreUrlKey + " = " + appStoreUrl, null);
                    Application.OpenURL(appStoreUrl);
                    break;

                case MagicPlatform.WEBPLAYER:
                    Global.LogError("StateCheckVersion: MAINBUNDLEUPDATE_REQUIRED handling missing!", null);
                    break;

                default:
                    Global.LogError("StateCheckVersion: MAINBUNDLEUPDATE_REQUIRED handling missing!", null);
                    break;
            }

            this.CanPlayOnline = false;
            this.LeaveState();
        }
        else if (result == UpdateManager.SetOnlineModeResult.RESTART_REQUIRED)
        {
            MagicApplication.Restart();
        }
    }

    /// <summary>
    /// retry button was hit
    /// </summary>
    private void OnRetryButtonPress()
    {
        this.GetChild<StateCheckVersion>();
        this.ShowNetworkMessage(null);
    }

    /// <summary>
    /// Updates the update manager status.
    /// </summary>
    private void UpdateUpdateManagerStatus()
    {
        // There is nothing to decide while a download runs or after a result has cleared
        // updateManager.
        if (this.updateManager == null
            || !this.updateManager.IsDownloadIdle())
        {
            return;
        }

        if (this.updateManager.IsHistoryLoaded())
        {
            // Every branch below is followed by clearing updateManager, so this is reached once
            // and later polls return early.
            var updateResult = updateManager.SetOnlineMode();
            switch (updateResult)
            {
                case UpdateManager.SetOnlineModeResult.SUCCESS:
                    this.CanPlayOnline = true;
                    this.LeaveState();
                    break;

                case UpdateManager.SetOnlineModeResult.MAINBUNDLEUPDATE_REQUIRED:
                    this.ShowNetworkMessage(
                        () =>
                        {
                            this.HandleSetOnlineModeResult(updateResult);
                        });
                    var platformText = Global.CurrentMagicPlatform() == MagicPlatform.MOBILE
                        ? Global.BuildTarget().ToString()
                        : Global.CurrentMagicPlatform().ToString();

                    // The text key ends with the build target on mobile and with the platform name
                    // elsewhere.
                    networkMessageState.SetText(StringTable.Translate("StateCheckVersion." + updateResult + "." + platformText));
                    break;

                case UpdateManager.SetOnlineModeResult.RESTART_REQUIRED:
                    this.ShowNetworkMessage(
                        () =>
                        {
                            this.HandleSetOnlineModeResult(updateResult);
                        });

                    networkMessageState.SetText(StringTable.Translate("StateCheckVersion." + updateResult + "." +
                                                             Global.CurrentMagicPlatform()));
                    break;

                default:
                    Global.Fail("StateCheckVersion: UpdateManager.SetOnlineMode error");
                    break;
            }
            
            this.updateManager = null;
            return;
        }

        if (this.hasUpdateBeenAttempted == false)
        {
            // On the first idle poll without a history, the download is restarted once and polling
            // continues.
            this.updateManager.ResetDownload();
            this.hasUpdateBeenAttempted = true;
        }
        else
        {
            // On the second idle poll without a history, polling stops and a retry is offered.
            this.updateManager = null;
            this.CanPlayOnline = false;
            this.ShowNetworkMessage(OnRetryButtonPress);
            networkMessageState.SetText(StringTable.Translate("StateCheckVersion.NotLatestVersionHistory"));
        }
    }

    private void InitializeUpdateManager()
    {
        this.ShowNetworkMessage();
    }

    #endregion
}
