using UnityEngine;
using Magic.Gui.Unity.Controls;
using Magic.Game.Common.Profile;
using Magic.Game.Common.User;
using Magic.Gui.Unity.Reader;
using System.Collections.Generic;
using System.Linq;
using App.Core;
using Achievements2;
using GameServerCalls;
using Networking;

/// <summary>
/// Represents the state of the game's main menu.
/// </summary>
public partial class StateGameMenuMain : StateGameMenuBar
{

        /// <summary>
        /// Button for the achievements.
        /// </summary>
    public Magic.Gui.Unity.Controls.Button ButtonAchievements;

        /// <summary>
        /// Button for the avatars.
        /// </summary>
    public Magic.Gui.Unity.Controls.Button ButtonAvatar;

        /// <summary>
        /// Back button.
        /// </summary>
    public Magic.Gui.Unity.Controls.Button ButtonBack;

        /// <summary>
        /// The Championship button.
        /// </summary>
    public Magic.Gui.Unity.Controls.Button ButtonChampionship;

        /// <summary>
        /// Button for the credits.
        /// </summary>
    public Magic.Gui.Unity.Controls.Button ButtonCredits;

        /// <summary>
        /// The ButtonDuel control.
        /// </summary>
    public Magic.Gui.Unity.Controls.Button ButtonDuel;

        /// <summary>
        /// Button for the profile settings.
        /// </summary>
    public Magic.Gui.Unity.Controls.Button ButtonEdit;

        /// <summary>
        /// Button for exit.
        /// </summary>
    public Magic.Gui.Unity.Controls.Button ButtonExit;

        /// <summary>
        /// Button for connecting with Facebook.
        /// </summary>
    [OptionalField]
    public Magic.Gui.Unity.Controls.Button ButtonFbConnect;

        /// <summary>
        /// Button for Facebook invitations.
        /// </summary>
    [OptionalField]
    public Magic.Gui.Unity.Controls.Button ButtonFbInvite;

        /// <summary>
        /// Button for logins.
        /// </summary>
    public Magic.Gui.Unity.Controls.Button ButtonLogin;

        /// <summary>
        /// Button for logouts.
        /// </summary>
    public Magic.Gui.Unity.Controls.Button ButtonLogout;

        /// <summary>
        /// Mini mode button.
        /// </summary>
    public Magic.Gui.Unity.Controls.Button ButtonMiniModes;

        /// <summary>
        /// Button for the (game) settings.
        /// </summary>
    public Magic.Gui.Unity.Controls.Button ButtonSettings;

        /// <summary>
        /// Button for showing/hiding the user menu.
        /// </summary>
    public Magic.Gui.Unity.Controls.Button ButtonToggleUserMenu;

        /// <summary>
        /// The Worldcup button.
        /// </summary>
    public Magic.Gui.Unity.Controls.Button ButtonWorldcup;

        /// <summary>
        /// Canvas with the number of invitations (duel invitations).
        /// </summary>
    public Magic.Gui.Unity.Controls.Canvas CanvasInvitations;

        /// <summary>
        /// Canvas with components for logged in users.
        /// </summary>
    public Magic.Gui.Unity.Controls.Canvas CanvasLoggedIn;

        /// <summary>
        /// Canvas with components for logged out users.
        /// </summary>
    public Magic.Gui.Unity.Controls.Canvas CanvasLoggedOut;

        /// <summary>
        /// Canvas with all controls which belong to the sub user menu.
        /// </summary>
    public Magic.Gui.Unity.Controls.Canvas CanvasSubUserMenu;

        /// <summary>
        /// The image of the UserMenu button.
        /// </summary>
    public Magic.Gui.Unity.Controls.Image ImageUserUp;

        /// <summary>
        /// The number in the Label of the Invites.
        /// </summary>
    public Magic.Gui.Unity.Controls.Label LabelInvitations;

        /// <summary>
        /// Label for the current user.
        /// </summary>
    public Magic.Gui.Unity.Controls.Label LabelUsername;

        /// <summary>
        /// Current edition.
        /// </summary>
	private XmlGameEdition _edition;

        /// <summary>
        /// Indicates whether the profile property request was already added
        /// to the transfer commands.
        /// </summary>
    private bool _hasInjectedStates;

        /// <summary>
        /// Indicates whether the game is NOT running on an iOS device
        /// and therefore one can use the ButtonExit.
        /// </summary>
    private bool _isUsingDesktop;

        /// <summary>
        /// The <see cref="FadeTransition"/> of the sub user menu.
        /// </summary>
    protected FadeTransition stateNavigator;

        /// <summary>
        /// Used to determine whether the get world leader request must be send.
        /// </summary>
    private bool _updatedWorldLeaders;

                /// <see cref="StateGameMenuBar.HandleBack"/>
    protected override void HandleBack()
    {
        // The main content is shown only when the base confirms a back step; otherwise nothing
        // happens.
        if (CheckBackAvailable()) 
        {
            ShowMainContent();
        }
    }

        /// <see cref="StateGameMenuBar.OnTransferCompleted(ControlNode)"/>
    public override void OnTransferCompleted(ControlNode n)
    {
        // Once the world leaders are loaded, the sync commands follow in one silent transfer.
        if (n is StateWorldLeaders) 
        {
            List<ClientCommand> aCmds = CollectPendingTransfers();
            // The list is empty for the default profile, so no transfer is injected then.
            if (aCmds.Count > 0) 
            {
                State.Get<StateNetworkTransfer>().AddCommands(aCmds);
                State.Get<StateNetworkTransfer>().SilentError = true;
                InjectOverOnce<StateNetworkTransfer>();
            }
        }
        else if (n is StateNetworkTransfer) 
        {
            StateNetworkTransfer aNTS = n as StateNetworkTransfer;
            if (aNTS != null) {
                // Stores the current user data.
                State.Get<AchievementManager>().OnNetworkTransferComplete(aNTS);

                // Applies the received profile data.
                GetPropertyCommand aAResp = aNTS.FindCommand<GetPropertyCommand>();
                // Profile data is applied only when the property command had no error.
                if (aAResp != null && !aAResp.HasError()) {
                    StateMenuLogin.ApplyOnlineProfile(aNTS, aAResp);
                }

                // Updates the invitation count.
                GetNumInvitationsRequest aDuelResp = aNTS.FindCommand<GetNumInvitationsRequest>();
                if (aDuelResp != null && !aDuelResp.HasError()) {
                    // The count lives in StateGameMenuFriendDuel, which every invitation badge
                    // reads.
                    State.Get<StateGameMenuFriendDuel>().NewChallenges = aDuelResp.Count;
                    RefreshInvitations();
                }
            }
        }
        else if (n is StateGameMenuLicense) 
        {
            // Passing true skips the check, so the license state does not reopen at once.
            _openMainSetupLicense(true);
        }
        // Updates the UI after login, registration and profile actions.
        else if (IsAccountState(n)) 
        {
            RefreshProfileState();
            // On success, the achievement list reloads if it is the active child, and a new
            // registration goes on to StateMenuFbConnect.
            if (! HasStateError(n)) 
            {
                if (GetActiveChild() is StateGameAchievements) 
                {
                    State.Get<StateGameAchievements>().Reload();
                }
                if (n is StateMenuRegister)
                {
                    InjectOverOnce<StateMenuFbConnect>();
                }
            }
        }
        else if (n is StateMenuFbConnect)
        {
            RefreshProfileState();
            // The invite state opens only after a successful connect.
            if ((n as StateMenuFbConnect).WasSuccess)
            {
                InjectOverOnce<StateMenuFbInvite>();
            }
        }

        // The base also handles network transfers, which runs any pending save callback.
        base.OnTransferCompleted(n);
    }

        /// <see cref="StateGameMenuBar.ClearReferences"/>
    public override void ClearReferences()
    {
        State.Get<MenuBarManager>().ShowLast(this);
        // Undoes the RegisterState done in OnLateEnable.
        State.Get<StateIga>().UnregisterState(this);
        base.ClearReferences();
        State.Get<ModeGameMenu>().EnabledCameraAds = false;
    }

        /// <see cref="StateGameMenuBar.OnProfileEvent"/>
    public override void HandleMessage(object n, ref bool o)
    {
        if (n is ProfileManager.ProfileRefreshArgs || n is CultureProvider.LocaleTag) 
        {
            // On logout the invitation count is reset to zero before the UI is refreshed.
            if (n is ProfileManager.ProfileRefreshArgs && State.Get<ProfileManager>().CurrentProfile.IsDefaultProfile) {   // User logged out
                State.Get<StateGameMenuFriendDuel>().NewChallenges = 0;
                RefreshInvitations();
            }
            RefreshProfileState();
        }
        else if (n is StateGameMenuLogin.ChallengeNotification) 
        {
            int nNewChallenges = (n as StateGameMenuLogin.ChallengeNotification).challengeCount;
            State.Get<StateGameMenuFriendDuel>().NewChallenges = nNewChallenges;
            RefreshInvitations();
        }
        base.HandleMessage(n, ref o);
    }

        /// <see cref="StateGameMenuBar.OnBackRequested"/>
    public override void OnBackRequested(ref bool b)
    {
        // A hidden back button means the main content is showing. The request is marked handled
        // through b and the exit state opens.
        if (! ButtonBack.Visible) 
        {
            b = true;

            AddOnceDelegate(_doExitInNextFrame, takeover: true);
        }
    }

        /// <see cref="StateGameMenuBar.OnLateEnable"/>
    protected override void OnLateEnable()
    {
        base.OnLateEnable();
        _edition = (XmlGameEdition)State.Get<GameArgumentsBase>().Edition;

        // The edition decides which layout variant of StateMenuMain is loaded.
        string aEditionSpecificResourceKey = _edition.IsFacebookEnabled() ? "facebook" : "non-facebook";
        AddElements((GuiLayout)GuiReader.LoadGui(this, "StateMenuMain", new List<string>() { aEditionSpecificResourceKey }));
        State.Get<MenuBarManager>().Register(this);

        SetupMenuBar();

        State.Get<StateIga>().RegisterState(this);
        State.Get<StateIga>().RefreshIgaControls(RootControl, null, true);


        XmlGameUserConfig aConfig = (XmlGameUserConfig)State.Get<UserConfigManager>().Config;
        // Negative values are never incremented, so a value of -1 stays as it is.
        if (aConfig.MainMenuVisits > -1) 
        {
            aConfig.MainMenuVisits++;
        }

        CanvasInvitations.Visible = false;  // only visible when there are invitations

        stateNavigator = GetButtonSubMenuHandler(ButtonToggleUserMenu, CanvasSubUserMenu, ImageUserUp, null, null);

        if (!_edition.DressCustomization) 
        {
            ButtonAvatar.Visible = false;
        }

        State.Get<ModeGameMenu>().EnabledCameraAds = true;

        RootControl.InvokeLayout();

        // Only iPhone counts as non-desktop, so the exit button shows on every other platform.
        _isUsingDesktop = Application.platform != RuntimePlatform.IPhonePlayer;

        aConfig.TrackGroup = TrackGroup.DEFAULT;    // Resets the track group of the user configuration

        ButtonWorldcup.OnClick = OnPressButtonWorldcup;
        ButtonChampionship.OnClick = OnPressButtonChampionship;

        ButtonMiniModes.OnClick = OnPressButtonMiniModes;
        ButtonDuel.OnClick = OnPressButtonDuel;

        _updateActivatedMiniModes();

        // The main content starts visible, so back is hidden. This is also what routes a back
        // request to the exit state.
        ButtonBack.Visible = false;

        ButtonSettings.OnClick = OnPressButtonSettings;
        ButtonCredits.OnClick = OnPressButtonCredits;
        ButtonEdit.OnClick = OnPressButtonEdit;
        ButtonLogout.OnClick = OnPressButtonLogout;
        ButtonBack.OnClick = OnPressButtonBack;
        ButtonLogin.OnClick = OnPressButtonLogin;
        ButtonAvatar.OnClick = OnPressAnyContentButton;
        ButtonAchievements.OnClick = OnPressAnyContentButton;
        ButtonExit.OnClick = OnPressButtonExit;
        ButtonExit.Visible = _isUsingDesktop;
        // The Fb buttons are optional fields and may be absent from the layout. They are wired
        // only when both exist.
        if (ButtonFbConnect != null && ButtonFbInvite != null)
        {
            ButtonFbConnect.OnClick = OnPressButtonConnect;
            ButtonFbInvite.OnClick = OnPressButtonInvite;
        }

        // Saves the visit count and the track group reset above.
        State.Get<UserConfigManager>().Save();
        State.Get<ProfileManager>().Save();
        RefreshProfileState();
        // Runs after RefreshProfileState. The license state is skipped on iPhone.
        _openMainSetupLicense();
        State.Get<Game>().CheckPendingPts = false;
    }

        /// <summary>
        /// Checks whether the given state is a state which causes any user to be
        /// logged out or logged in.
        /// </summary>
        /// 
        /// <param name="n">The target state to check.</param>
        /// 
        /// <returns><code>true</code> when it in fact is a state which causes
        /// any user to be logged out or logged in, otherwise <code>false</code>.</returns>
    protected virtual bool IsAccountState(ControlNode n) 
    {
        // StateMenuFbConnect is not in this list; OnTransferCompleted handles it separately.
        return (n is StateMenuSignup || n is StateMenuLogin || n is StateMenuRegister || n is StateMenuProfileDelete);
    }

        /// <summary>
        /// Controls button pressing of "content" canvas buttons.
        /// </summary>
        /// 
        /// <param name="n">Button pressed.</param>
    protected virtual void HandleButton(Magic.Gui.Unity.Controls.Button n) 
    {
        // Every content button hides the content and exit button and shows back. ShowMainContent
        // reverses this.
        CanvasContent.Visible = false;
        ButtonBack.Visible = true;
        ButtonExit.Visible = false;
        if (n == ButtonCredits) 
        {
            AddOnceDelegate(_toCreditsInNextFrame, takeover: true);
        }
        else if (n == ButtonSettings) 
        {
            // Camera ads are turned off for settings and avatar. ShowMainContent turns them on
            // again.
            State.Get<ModeGameMenu>().EnabledCameraAds = false;
            OpenAt(State.Get<StateGameOptions>());
        }
        else if (n == ButtonAvatar)
        {
            State.Get<ModeGameMenu>().EnabledCameraAds = false;
            OpenAt(State.Get<StateGameAvatar>());
        }
        else if (n == ButtonAchievements)
        {
            OpenAt(State.Get<StateGameAchievements>());
        }
    }

        /// <summary>
        /// Creates the list of transfering commands. (Add your own commands and
        /// transfer the state in OnTransferCompleted().)
        /// </summary>
        /// 
        /// <returns>The list with commands.</returns>
    protected virtual List<ClientCommand> CollectPendingTransfers()
    {
        // The default profile syncs nothing, not even achievements.
        if (State.Get<ProfileManager>().CurrentProfile.IsDefaultProfile) 
        {
            return new List<ClientCommand>();
        }

        List<ClientCommand> aCmds = State.Get<AchievementManager>().CreateSyncCommands();

        // Profile properties are requested only on the first collection for this instance;
        // invitations are requested on every collection.
        if (!_hasInjectedStates)
        {
            aCmds.Add(new GetPropertyCommand());
        }
        _hasInjectedStates = true;

        // Only check for duels if we are not with the default user.
        if (! State.Get<ProfileManager>().CurrentProfile.IsDefaultProfile) 
        {
            aCmds.Add(new GetNumInvitationsRequest(this));
        }

        return aCmds;
    }

        /// <summary>
        /// Uniformly handles setting up of mode and track selection and subsequent
        /// opening of track selection.
        /// </summary>
        /// 
        /// <param name="n">track group to setup</param>
        /// <param name="o">game mode to setup</param>
    protected void SelectTrackGroup(TrackGroup n, Magic.Game.Common.User.GameMode o)
    {
        XmlGameUserConfig aConfig = State.Get<UserConfigManager>().Config as XmlGameUserConfig;
        // For any other config type it fails and leaves the configuration unchanged.
        if (aConfig == null) {
            Global.Fail("XmlGameUserConfig is null");
            return;
        }
        aConfig.GameMode = o;
        aConfig.TrackGroup = n;
        // Saved before the deferred switch, so track selection reads the new mode and group.
        State.Get<UserConfigManager>().Save();
        AddOnceDelegate(_toTracksInNextFrame, takeover:true);
    }

        /// <summary>
        /// Prepares switching back to this state.
        /// </summary>
    protected override void ShowMainContent() 
    {
        CanvasContent.Visible = true;
        State.Get<ModeGameMenu>().EnabledCameraAds = true;
        ButtonBack.Visible = false;
        // The exit button reappears only on desktop.
        ButtonExit.Visible = _isUsingDesktop;
    }

        /// <summary>
        /// Called when a button was pressed. Handles the button like a
        /// "content" canvas button.
        /// </summary>
        /// 
        /// <param name="n">button instance which has been pressed</param>
    public void PressButton(Magic.Gui.Unity.Controls.Button n) 
    {
        HandleButton(n);
    }

        /// <summary>
        /// Evaluates whether the given state ended with an error or was cancelled.
        /// </summary>
        /// 
        /// <returns><code>true</code> when the state ended with an error or was
        /// cancelled, otherwise <code>false</code>.</returns>
    protected virtual bool HasStateError(ControlNode n) 
    {
        StateMenuLogin aLogin = n as StateMenuLogin;
        if (aLogin != null) 
        { // Returns true in case of a login error.
            return aLogin.HadError;
        }
        StateMenuRegister aRegister = n as StateMenuRegister;
        if (aRegister != null) {  // Returns true in case of a register error.
            return aRegister.HadError;
        }
        StateMenuProfileDelete aProfileDelete = n as StateMenuProfileDelete;
        if (aProfileDelete != null) {  // Returns true if profile deleting is cancelled.
            return aProfileDelete.Cancelled;
        }
        // Any other state counts as failed, so no follow-up step runs.
        return true;
    }

        /// <summary>
        /// Updates the label and canvas showing the number of invitations.
        /// </summary>
    protected virtual void RefreshInvitations()
    {
        // Sets the label with the invitation count.
        int aInvites = State.Get<StateGameMenuFriendDuel>().NewChallenges;
        // Counts above 99 show as "99+".
        LabelInvitations.SetCaption("" + (aInvites > 99 ? "99+" : aInvites.ToString()));
        CanvasInvitations.Visible = aInvites > 0;
    }

         /// <summary>
        /// Updates the user interface handling the user specific controls.
        /// </summary>
    protected virtual void RefreshProfileState()
    {
        XmlProfile aProfile = State.Get<ProfileManager>().CurrentProfile;
        bool aIsLoggedIn = !aProfile.IsDefaultProfile;

        CanvasLoggedIn.Visible = aIsLoggedIn;
        CanvasLoggedOut.Visible = !aIsLoggedIn;
        // Logged-in nicknames are shown as they are. The default profile's nickname is translated,
        // with itself as the fallback.
        LabelUsername.SetCaption((aIsLoggedIn) ? aProfile.Player.Nickname : StringTable.TranslateWithFallback(aProfile.Player.Nickname, aProfile.Player.Nickname));
        if (ButtonFbConnect != null && ButtonFbInvite != null)
        {
            // Connect shows while SocialId is empty and invite otherwise, so exactly one of them
            // is visible.
            ButtonFbConnect.Visible = string.IsNullOrEmpty(State.Get<ProfileManager>().CurrentProfile.Player.SocialId);
            ButtonFbInvite.Visible = !ButtonFbConnect.Visible;
        }
        RefreshInvitations();
        // World leaders are fetched in UpdateOrdered only when logged in and no RedLeaderData has
        // been loaded yet.
        _updatedWorldLeaders = aIsLoggedIn && State.Get<StateWorldLeaders>().RedLeaderData == null;
    }

        /// <summary>
        /// Highlights the Worldcup and Championship buttons when one of their
        /// activated tracks lies within a running competition.
        /// </summary>
    private void _updateActivatedMiniModes()
    {
        List<XmlTrackActivatorEntry> aEntries = State.Get<UserConfigManager>().Config.TrackActivation.GetDecoded().Tracks.ToList();
        XmlGameEdition aEdition = (XmlGameEdition)State.Get<GameArgumentsBase>().Edition;
        List<XmlAppTrack> aChampionshipTracks = aEdition.GetTracksByGroup(TrackGroup.CHAMPIONSHIP);
        // Non-qualifier entries are split by whether their track is in the championship group; all
        // the rest count as Worldcup.
        List<XmlTrackActivatorEntry> aWorldcupEntries = aEntries.FindAll(e => !e.IsQualifier && aChampionshipTracks.Find(t => t.Id == e.TrackId) == null);
        List<XmlTrackActivatorEntry> aChampionshipEntries = aEntries.FindAll(e => !e.IsQualifier && aChampionshipTracks.Find(t => t.Id == e.TrackId) != null);
        foreach (XmlTrackActivatorEntry aEntry in aWorldcupEntries)
        {
            if (State.Get<StateGameMenuActivateTracks>().IsWithinCompetition(aEntry))
            {
                // The texture is only ever switched to the special one; nothing here switches it
                // back.
                ButtonWorldcup.SetTextures("Button3Special", "png");
            }
        }
        foreach (XmlTrackActivatorEntry aEntry in aChampionshipEntries)
        {
            if (State.Get<StateGameMenuActivateTracks>().IsWithinCompetition(aEntry))
            {
                ButtonChampionship.SetTextures("Button3Special", "png");
            }
        }
    }

        /// <summary>
        /// Shows the license state if it was not accepted yet.
        /// </summary>
        /// 
        /// <param name="n"><code>true</code> to skip the license check.</param>
        /// 
        /// <returns><code>true</code> when the license state was shown,
        /// otherwise <code>false</code>.</returns>
    private bool _openMainSetupLicense(bool n = false)
    {
        XmlGameUserConfig aConfig = (XmlGameUserConfig)State.Get<UserConfigManager>().Config;
        // On iPhone the license state is never shown.
        n = n || Application.platform == RuntimePlatform.IPhonePlayer;
        if (!n && !aConfig.AcceptedLicense)
        {
            InjectOverOnce<StateGameMenuLicense>();
            return true;
        }
        return false;
    }

        /// <see cref="StateGameMenuBar.UpdateOrdered"/>
    public override void UpdateOrdered()
    {
        base.UpdateOrdered();
        // Waits until no network transfer is active, then fetches once. The flag is cleared before
        // injecting, so it does not repeat.
        if (_updatedWorldLeaders && !State.Get<StateNetworkTransfer>().IsActive())
        {
            _updatedWorldLeaders = false;
            Global.LogCategoryInfo(LogCat.STATE, GetType().FullName + ": Get world leaders now...", null);
            InjectOverOnce<StateWorldLeaders>();
        }
    }
}
