/*
 * Mobile Game subclass that sets up in-app billing at startup, resets billing and economy state
 * when data is saved, and may open the rate-app screen after entering play mode. OnLateEnable
 * attaches the billing, economy and live-asset managers under the root node only when the edition
 * enables in-app billing. It then routes the country check on to economy initialization.
 * CreateIabManager returns the iOS manager on iPhone and the Android manager on every other
 * platform.
 */
using App.Controls;
using Magic.Game.Common.Profile;
using Magic.Game.Common.User;
using UnityEngine;
using VehiclePhysics;

public class MobileGame : Game
{
    public MobileGame()
    {
    }

    public override void SaveAllData()
    {
        // Profiles and user config are only marked for reload here, not reloaded.
        State.Get<ProfileManager>().MarkForReload();
        State.Get<UserConfigManager>().MarkForReload();
        IabManager iabManager = this.CreateIabManager();
        iabManager.ResetBillingState();
        State.Get<EconomyManager>().ResetState();
        TestExecutionRuntime.AddConsoleCommand(new ExecutionProbe(), new CheckContext());
    }

    public override void OpenPlayMode()
    {
        base.OpenPlayMode();
        if (State.Get<RateAppManager>().ShouldShowRating())
        {
            this.OpenState<StateGameRateApp>();
        }
    }

    protected override void OnLateEnable()
    {
        base.OnLateEnable();
        XmlGameEdition applicationEdition = (XmlGameEdition)State.Get<GameArgumentsBase>().Edition;
        StateCheckCountry stateCheckCountry = State.Get<StateCheckCountry>();
        if (applicationEdition.InAppBilling)
        {
            this.IabManager = this.CreateIabManager();
            ControlNode.GetRoot().AttachNode(this.IabManager);
            this.IabManager.RequeueRedeems();
            ControlNode.GetRoot().AttachNode(State.Get<EconomyManager>());
            ControlNode.GetRoot().AttachNode(State.Get<LiveAssetManager>());
            // Only when billing is enabled does the country check hand over to economy
            // initialization; otherwise its NextState is left untouched.
            stateCheckCountry.NextState = State.Get<StateInitEconomy>();
        }
        this.AttachNode(stateCheckCountry);
    }

    protected IabManager CreateIabManager()
    {
        IabManager instance;
        // Every platform other than iPhone, including desktop and the editor, gets the Android
        // manager.
        if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            instance = State.Get<IabIosManager>();
        }
        else
        {
            instance = State.Get<IabAndroidManager>();
        }
        return instance;
    }
}
