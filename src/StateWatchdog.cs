/*
 * Picks a pipe channel for the running Windows, macOS or Linux player, checks that it is ready,
 * then logs in through it and pumps it on every ordered update. A login that fails after three
 * attempts quits the application. A successful login turns debug on when the "pluginmode"
 * parameter is non-empty. Initialize must run before UpdateOrdered, because it is what creates the
 * channel.
 */
using UnityEngine;
using Achievements;
using App.Core;

public class StateWatchdog : State
{
    public bool IsInitialized;

    public PipeClient WatchdogStub;

    private bool loggedIn;

    public StateWatchdog()
    {
    }

    public override void Initialize()
    {
        if (Application.platform == RuntimePlatform.WindowsPlayer)
        {
            this.WatchdogStub = new WindowsNamedPipeChannel();
        }
        else if (Application.platform == RuntimePlatform.OSXPlayer)
        {
            this.WatchdogStub = new PosixPipeChannel();
        }
        else if (Application.platform == RuntimePlatform.LinuxPlayer)
        {
            this.WatchdogStub = new UnixPipeChannel();
        }

        // On any other platform the channel stays null, so updates skip all pipe work and only
        // IsInitialized gets set.
        if (this.WatchdogStub != null)
        {
            bool flag = this.WatchdogStub.IsReady();
            if (!flag)
            {
                this.WatchdogStub.IsAvailable();
                // A channel that is not ready is dropped here, so UpdateOrdered never touches it.
                this.WatchdogStub = null;
            }
            else
            {
                this.Connect();
                new QuitCommand();
                new SetFullscreenCommand();
                new SetVisibleCommand();
                new SetMuteCommand();
            }
        }

        this.IsInitialized = true;
    }

    public override void UpdateOrdered()
    {
        base.UpdateOrdered();
        if (this.WatchdogStub != null)
        {
            if (!this.loggedIn)
            {
                this.Connect();
            }

            this.WatchdogStub.Update();
        }
    }

    private void Connect()
    {
        if (!this.loggedIn)
        {
            // Makes up to three GetParameters calls, and the first true result stops the loop.
            for (int i = 0; i < 3; i++)
            {
                this.loggedIn = this.WatchdogStub.GetParameters();
                if (this.loggedIn)
                {
                    break;
                }
            }

            if (this.loggedIn)
            {
                string value = this.WatchdogStub.GetParameter("pluginmode");
                // Any non-empty value enables debug, while a null or empty value disables it.
                Global.SetDebugEnabled(!string.IsNullOrEmpty(value));
                return;
            }
            else
            {
                Application.Quit();
            }
        }
    }
}
