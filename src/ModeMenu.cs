/*
 * Runs the main menu state that leads into play mode. Showing the menu picks a platform-specific
 * register state and disables level of detail; late enable turns it back on and loads the menu
 * GUI. Continuing to play first pushes unsaved profile settings to the server when needed. It then
 * detaches the first child state, opens a loading state and fires GotoModePlayAction, keeping
 * ReAttachGui as a one-shot callback that restores the menu if loading fails.
 */
using System;
using Achievements2;
using App.Core;
using GameServerCalls;
using Magic.Game.Common.Profile;
using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;
using System.Linq;

public class ModeMenu : State
{
    [OptionalField(new MagicPlatform[] {})]
    public Button ButtonHelp;

    [OptionalField(new MagicPlatform[] {})]
    public Label LabelProfileName;

    public Action GotoModePlayAction;

    /// <summary>
    /// OnChildChanged runs this one-shot callback when a loading child reports failure, then clears
    /// it so a second failure notice does nothing.
    /// </summary>
    private Action m_mainStateCallback;

    protected ControlNode ActiveChild;

    private StartTournamentModeRequest.TournamentData m_tournamentInfo;

    /// <summary>
    /// Tournament data is tied to the profile that was current when it was set. The setter stamps
    /// the current nickname into Note, writing into the passed object itself, and the getter
    /// returns null once a different profile is current.
    /// </summary>
    public StartTournamentModeRequest.TournamentData TournamentInfo
    {
        get
        {
            return m_tournamentInfo != null && m_tournamentInfo.Note == Get<ProfileManager>().CurrentProfile.Player.Nickname ?
                m_tournamentInfo : null;
        }
        set
        {
            if ((m_tournamentInfo = value) != null)
            {
                m_tournamentInfo.Note = Get<ProfileManager>().CurrentProfile.Player.Nickname;
            }
        }
    }


    public override void OnChildChanged(ControlNode child)
    {
        var loading = child as StateLoading;
        if (loading != null && loading.LoadingFailed)
        {
            if (m_mainStateCallback != null)
            {
                m_mainStateCallback();
                m_mainStateCallback = null;
            }
        }

        var r = child as StateNetworkTransfer;
        // A finished transfer that carries a SetPropertyRequest is the settings upload started by
        // CheckSettingsAndContinue. Its outcome records whether the settings are saved online, and
        // then the same continue-to-play sequence runs.
        if (r != null && r.FindCommand<SetPropertyRequest>() != null)
        {
            Get<ProfileManager>().CurrentProfile.Settings.OnlineSaved = !r.HadError;
            ActiveChild = ChildList.OfType<State>().FirstOrDefault();
            DetachNode(ActiveChild);
            m_mainStateCallback = ReAttachGui;
            OpenState<StateLoading>();
            InvokeGotoModePlay();
        }

        base.OnChildChanged(child);
    }

    public override void OnShow()
    {
        base.OnShow();
        NavigateToRegister();
        LevelOfDetail.Enabled = false;
    }

    protected virtual void NavigateToRegister()
    {
        if(Global.CurrentMagicPlatform() != MagicPlatform.MOBILE)
        {
            Get<StateMenuRegisterDesktop>();
        }
        else
        {
            Get<StateMenuRegisterMobile>();
        }
    }

    protected override void OnLateEnable()
    {
        base.OnLateEnable();
        LevelOfDetail.CameraTransform = null;
        LevelOfDetail.Enabled = true;

        Initialize(GuiReader.LoadGui(this, "ModeMenu", null));
        if(ButtonHelp != null)
        {
            ButtonHelp.OnClick = HandleHelpPressed;
        }
    }

    /// <summary>
    /// GotoModePlayAction must be assigned before continuing, because it is called without a null
    /// check.
    /// </summary>
    protected virtual void InvokeGotoModePlay()
    {
        GotoModePlayAction();
    }

    public virtual void CheckSettingsAndContinue()
    {
        var profile = Get<ProfileManager>().CurrentProfile;
        // Default profiles and settings that are already saved skip the upload. Otherwise the
        // method returns here, and OnChildChanged resumes once the silent transfer completes.
        if (!profile.IsDefaultProfile && profile.Settings.OnlineSaved == false)
        {
            var transfer = Get<StateNetworkTransfer>();
            transfer.AddCommand(new SetPropertyRequest(Property.APPEARANCE, profile.Settings.ToString()));
            transfer.SilentError = true;
            RunChildState(transfer);
            return;
        }

        // The GUI child is detached before the loading state opens, and ReAttachGui is stored so
        // that a failed load can return to this menu.
        ActiveChild = ChildList.OfType<State>().FirstOrDefault();
        DetachNode(ActiveChild);
        m_mainStateCallback = ReAttachGui;
        OpenState<StateLoading>();
        AssetBundleManager.ReleaseUnusedAssets();
        GC.Collect();
        InvokeGotoModePlay();
    }

    public void SetActiveChild(State s)
    {
        ActiveChild = s;
    }

    public virtual void SetHelpButtonVisible(bool visible)
    {
        if (ButtonHelp != null)
        {
            ButtonHelp.Visible = visible;
        }
    }

    public virtual void SetRootVisible(bool visible)
    {
        RootControl.Visible = visible;
    }

    public void LoginProfile(XmlProfile profile)
    {
        Get<StateMenuLogin>().SetCredentials(profile.Player.Nickname, profile.Player.Password);
        OpenState<StateMenuLogin>();
    }

    private void SwitchModeMenuChildState<T>() where T : State
    {
        var child = ChildList.OfType<State>().FirstOrDefault();
        if (child != null)
        {
            child.OpenState<T>();
        }
    }

    private void HandleHelpPressed(Button sender)
    {
        SwitchModeMenuChildState<StateMenuQuickHelp>();
    }

    private void ReAttachGui()
    {
        SwitchToState(this);

        var loading = Get<StateLoading>();
        loading.NoDelay = true;
        AttachNode(loading);
        loading.RemoveParent = false;
    }
}
