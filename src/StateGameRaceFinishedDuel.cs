/*
 * Drives the screen shown after a duel race ends. Initialize reads the race mode to tell public
 * duels from friend duels, loads a GUI layout chosen by tag, wires buttons that lead to the duel
 * menu, a replay or adding a friend, and moves the 3D target camera under an "EndCamera" object.
 * Each ordered update counts down a delay, which is cut short when a lost connection returns, and
 * then shows a pending message, the win/loss result canvas or the menu bar. Public duels also get
 * ranking pages whose rows are built by cloning a template canvas. OnExit restores the camera and
 * resets timers and row state so the screen can be entered again.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Achievements2;
using App.Configuration;
using App.Core;
using GameServerCalls;
using Magic.Game.Common.Profile;
using Magic.Game.Common.User;
using RaceControls;
using Skiing;
using UnityEngine;
using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;

public class StateGameRaceFinishedDuel : StateGameMenuBar {

    /// <summary>
    /// One page of ranking rows plus the index of the row to highlight. An index of -1 highlights
    /// nothing. Null Entries marks a page that has not been loaded yet, which makes
    /// SelectRankingType push StateRaceFbRanking.
    /// </summary>
    private class RankingPage
    {
        public List<GetRankingCommand.RankingEntry> Entries;
        public int HighlightIndex;

        public RankingPage() {
            Entries = null;
            HighlightIndex = -1;
        }

        public RankingPage(List<GetRankingCommand.RankingEntry> ranking, int index) {
            Entries = ranking;
            HighlightIndex = index;
        }
    }

    public Button ButtonBack;
    public Button ButtonHome;
    [OptionalField]
    public Button ButtonNextDuel;
    [OptionalField]
    public Button ButtonNextFriendDuel;
    [OptionalField]
    public Button ButtonNewFriendDuel;
    [OptionalField]
    public Button ButtonNextReplay;
    public Button ButtonAddFriend;
    public Button ButtonRevenge;
    public Button ButtonRanking;
    public Button ButtonReplay;
    public Button ButtonSettings;

    public Canvas CanvasDuelResult;
    [OptionalField]
    public Canvas CanvasNextDuelReplay;
    public Canvas CanvasRank;
    public Canvas CanvasRanking;
    public Canvas CanvasRankingRoot;
    public Canvas CanvasRankingSwitch;
    /// <summary>
    /// Set from outside before Initialize. On a non-public duel a non-null value sets
    /// HasFriendResult, and its Won flag becomes Duel.IsHost. OnExit clears it.
    /// </summary>
    public SendFriendDuelRequest.FriendDuelResult FriendDuelResult;
    private AdMobPluginManager admobManager;

    public Image ImageDuel;
    public Image ImageFb;
    public Image ImageRanking;
    [OptionalField]
    public Label LabelInvitations;
    public Label LabelP1;
    public Label LabelP2;
    public Label LabelRankTitleSub;
    public Label LabelWinsP1;
    public Label LabelWinsP2;

    /// <summary>
    /// Both lists must be assigned before Initialize on a public duel: RankingInt becomes page 0
    /// and Ranking becomes page 1.
    /// </summary>
    public List<GetRankingCommand.RankingEntry> Ranking;
    public List<GetRankingCommand.RankingEntry> RankingInt;

    public List<int> StatusList;

    /// <summary>
    /// Holds the cloned rows only, not the template CanvasRank. Setup rebuilds it and the fade in
    /// UpdateOrdered walks it.
    /// </summary>
    protected List<Canvas> RankCanvases = new List<Canvas>();
    /// <summary>
    /// Seconds to wait before post-race info appears: 5 on the first entry and 8 after each OnExit.
    /// UpdateOrdered sets it to 0 when the connection returns.
    /// </summary>
    private float timeLeft_ = 5f;
    private Transform targetCameraTransform_;
    protected bool IsRankingShown;
    /// <summary>
    /// Set in Awake so UpdateOrdered pushes the content down by the ad height once, as soon as that
    /// height is known.
    /// </summary>
    private bool isAdBannerSizeSetted_;
    /// <summary>
    /// The label alpha ramps over 0.5 s, and a new fade direction is chosen every 3 s.
    /// </summary>
    private const float kFadeHalfLife_ = 0.5f;
    private const float kFadeTime_ = 3.0f;
    private const int kRankingGlobal_ = 0;
    private const int kRankingLocal_ = 1;
    private const int kRankingFacebook_ = 2;

    protected bool IsWaitingOnline = false;
    protected XmlAppEdition AppEdition;
    protected RaceGameData OwnRaceData;
    protected Hud HudController = null;
    protected bool HasFriendResult = false;
    protected bool IsPublicDuel = false;
    protected RaceGameData OtherRaceData;
    protected bool MenuBarWasVisible;
    protected string LocalPlayerName;
    protected Transform EndCameraParent;
    protected ModeGameRace RaceMode;
    /// <summary>
    /// Index into rankingCanvasList_. GetPlayerFlag also reads it, because on page 1 every row
    /// shows the same flag.
    /// </summary>
    protected int CurrentRankingPage = 0;
    private List<RankingPage> rankingCanvasList_;
    protected string PendingMessage;
    private bool hideSocial_;
    /// <summary>
    /// A negative value turns the name/social-name fade off. SelectRankingType sets it to 0 to
    /// start the fade on page 2.
    /// </summary>
    private float currentRankFadeTimer_;
    /// <summary>
    /// Built lazily on first use so IsBlockingOverlayOpen does not create a new delegate on every
    /// frame.
    /// </summary>
    private static Predicate<ControlNode> popupPredicate;

    /// <summary>
    /// When another screen state sits on top, the home button is swapped for a back button that
    /// leads back to this screen.
    /// </summary>
    protected override void Show(State aBackState) {
        base.Show(aBackState);
        if (GetTopScreenState() != null) {
            ButtonHome.Visible = false;
            ButtonBack.Visible = true;
        }
    }

    /// <summary>
    /// While blocked, this restores the content (except in replays) and the home button. Otherwise
    /// it saves the profile and then runs OnFinishRaceHideEmit, which clicks ButtonHome and so
    /// opens the duel menu.
    /// </summary>
    protected override void OnBackPressed() {
        if (IsBlocked()) {
            if (CanvasContent != null && !State.GetRoot<ModeGameRace>().IsReplay) {
                CanvasContent.Visible = true;
            }
            ButtonHome.Visible = true;
            ButtonBack.Visible = false;
        }
        else {
            SaveProfileThen(OnFinishRaceHideEmit, true);
        }
    }

    #region MonoBehaviours callbacks

    /// <summary>
    /// Arms the one-time ad-banner offset that UpdateOrdered applies.
    /// </summary>
    public override void Awake() {
        base.Awake();
        isAdBannerSizeSetted_ = true;
    }

    #endregion MonoBehaviours callbacks

    /// <summary>
    /// Handles the return from StateRaceFbRanking. Positive ids are renumbered to their 1-based
    /// position and the local player is found by nickname. The list is cut to 7 rows when ads are
    /// enabled and to 9 otherwise, and a player beyond the cut replaces the last row. Example: 12
    /// entries, ads on, player at index 10: rows 0–6 are kept, row 6 becomes the player, and the
    /// highlight is 6. If no row has the player's name, playerIndex stays 0 before the cut, and
    /// FindIndex gives -1 after it.
    /// </summary>
    public override void OnTransferCompleted(ControlNode aNode) {
        base.OnTransferCompleted(aNode);
        if (aNode is StateRaceFbRanking) {
            StateRaceFbRanking stateFbRanking = aNode as StateRaceFbRanking;
            if (stateFbRanking.RankingFb != null) {
                int playerIndex = 0;
                for (int i = 0; i < stateFbRanking.RankingFb.Count; i++) {
                    // Ids of 0 or below are left as they are, so Setup shows "--" for them.
                    if (stateFbRanking.RankingFb[i].Id > 0) {
                        stateFbRanking.RankingFb[i].Id = i + 1;
                    }
                    if (stateFbRanking.RankingFb[i].Nickname.Equals(LocalPlayerName)) {
                        playerIndex = i;
                    }
                }
                int maxListSize = admobManager.Enabled ? 7 : 9;
                if (stateFbRanking.RankingFb.Count > maxListSize) {
                    GetRankingCommand.RankingEntry playerRanking = stateFbRanking.RankingFb[playerIndex];
                    stateFbRanking.RankingFb = stateFbRanking.RankingFb.GetRange(0, maxListSize);
                    if (playerIndex >= maxListSize) {
                        stateFbRanking.RankingFb[stateFbRanking.RankingFb.Count - 1] = playerRanking;
                    }
                    playerIndex = stateFbRanking.RankingFb.FindIndex(x => x.Nickname.Equals(LocalPlayerName));
                }
                rankingCanvasList_[2].Entries = stateFbRanking.RankingFb;
                rankingCanvasList_[2].HighlightIndex = playerIndex;
            }
            // A failed load falls back to page 0. The entries are stored only if the list was
            // non-null.
            if (stateFbRanking.WasSuccess) {
                SelectRankingType(2);
            }
            else {
                SelectRankingType(0);
            }
        }
    }

    #region State Callbacks

    /// <summary>
    /// Cancelling all timers also drops the delayed ShowMainDuelCanvas call queued for public
    /// duels.
    /// </summary>
    public override void OnExit() {
        State.GetRoot<MenuBarManager>().ShowLast(this);
        Timer.CancelAll();
        FriendDuelResult = null;
        base.OnExit();
        timeLeft_ = 8.0f;
        IsWaitingOnline = false;
        RankCanvases.Clear();
        isAdBannerSizeSetted_ = false;
        State.GetRoot<AdMobPluginManager>().SetVisible(false);
        // Puts the target camera back under the parent it had before Initialize, with an identity
        // local transform.
        if (targetCameraTransform_ != null && EndCameraParent != null) {
            targetCameraTransform_.parent = EndCameraParent;
            targetCameraTransform_.localPosition = Vector3.zero;
            targetCameraTransform_.localRotation = Quaternion.identity;
            targetCameraTransform_.localScale = Vector3.one;
        }
        targetCameraTransform_ = null;
        EndCameraParent = null;
    }

    /// <summary>
    /// Returns a single layout tag. It is "replay" when a non-public duel is finished. Otherwise it
    /// is "public" or "private", and a private tag gets "next" when invitations are pending or
    /// "new" when none are. Example: a private duel with 3 invitations gives "privatenext".
    /// </summary>
    protected virtual List<string> GetLayoutTags() {
        bool isPublic = State.GetRoot<ModeGameRace>().CurrentRaceType == RaceType.DUEL_PUBLIC;
        string viewKey;
        if (!IsPublicDuel && RaceMode.Duel.IsFinished) {
            viewKey = "replay";
        } else {
            viewKey = isPublic ? "public" : "private";
            if (!IsPublicDuel) {
                int invitationsQty = State.GetRoot<StateGameMenuFriendDuel>().GetInvitationsQty();
                viewKey += invitationsQty > 0 ? "next" : "new";
            }
        }
        return new List<string>() { viewKey };
    }

    /// <summary>
    /// IsPublicDuel, HasFriendResult and IsHost must be computed before the GUI is loaded, because
    /// the layout tags and the button visibility depend on them.
    /// </summary>
    public override void Initialize() {
        base.Initialize();
        Global.LogMessage("StateGameRaceFinishedDuel OnEnable2()");
        AlwaysReceiveEvents = true;

        admobManager = State.GetRoot<AdMobPluginManager>();
        RaceMode = State.GetRoot<ModeGameRace>();

        AppEdition = State.GetRoot<GameArgumentsBase>().Edition;

        State.GetRoot<MenuBarManager>().Register(this);
        RaceMode = State.GetRoot<ModeGameRace>();
        HudController = State.GetRoot<Hud>();
        IsPublicDuel = RaceMode.CurrentRaceType == RaceType.DUEL_PUBLIC;
        HasFriendResult = IsPublicDuel == false && FriendDuelResult != null;
        // The duel counts as active for public duels and for friend duels that have a result.
        RaceMode.Duel.IsActive = IsPublicDuel || HasFriendResult;

        if (FriendDuelResult != null) {
            RaceMode.Duel.IsHost = FriendDuelResult.Won;
            State.GetRoot<StateGameMenuFriendDuel>().SetDuelMatchStatus_(RaceMode.Duel.IsHost);
        }

        PushState<Hud>().ChangeState(Hud.HudState.FINISHED);
        // Loading the layout fills the public control fields. Fields marked OptionalField can stay
        // null, hence the null checks below.
        SetupGui(GuiReader.LoadGui(this, "StateGameRaceFinishedDuel", GetLayoutTags()));
        SetupLocalization();
        if (!IsPublicDuel)
        {
            int invitationsQty = State.GetRoot<StateGameMenuFriendDuel>().GetInvitationsQty();
            if (LabelInvitations != null) {
                // Counts above 99 are shown as "99+".
                LabelInvitations.SetCaption("" + (invitationsQty > 99 ? "99+" : invitationsQty.ToString()));
            }
        }
        if (ButtonNextDuel != null) {
            ButtonNextDuel.OnClick = (_) => {
                OpenDuelMenu(true, false);
            };
        }
        if (ButtonNextFriendDuel != null) {
            ButtonNextFriendDuel.OnClick = (_) => {
                OpenDuelMenu(true, false);
            };
        }
        if (ButtonNewFriendDuel != null) {
            ButtonNewFriendDuel.OnClick = (_) => {
                OpenDuelMenu(true, false);
            };
        }
        // Revenge is offered only in a non-public duel where the local player is not the host,
        // that is, did not win.
        ButtonRevenge.Visible = !IsPublicDuel && !RaceMode.Duel.IsHost;
        ButtonRevenge.OnClick = (_) => {
            OpenDuelMenu(true, true);
        };
        if (ButtonNextReplay != null) {
            // CanvasNextDuelReplay is enabled only once the duel match has ended. It is used
            // whenever ButtonNextReplay exists.
            CanvasNextDuelReplay.SetEnabled(State.GetRoot<StateGameMenuFriendDuel>().IsDuelMatchEnded());
            ButtonNextReplay.OnClick = (_) => {
                OpenDuelMenu(true, false);
            };
        }
        if (ButtonAddFriend != null) {
            ButtonAddFriend.OnClick = (_) => {
                OnAddFriend();
            };
        }
        ButtonReplay.OnClick = (_) => {
            // The profile is saved first, then QuitGame(true) hands the local session to the
            // replay state.
            SaveProfileThen(() => { QuitGame(true); }, true);
        };
        ButtonBack.OnClick = (_) => {
            OnBackPressed();
        };
        ButtonRanking.OnClick = (_) => {
            SelectRankingType(); 
        };
        ButtonSettings.OnClick = (button) => {
            MenuTransition.Run(this, () => { OnButtonPressed(button); });
        };
        ButtonHome.OnClick = (_) => { 
            OpenDuelMenu(false, false);
        };

        // All result content starts hidden, and ShowPostRaceInfo reveals it after the delay.
        ButtonBack.Visible = false;
        ButtonHome.Visible = true;
        CanvasDuelResult.Visible = false;
        CanvasRankingRoot.Visible = false;
        if (!IsPublicDuel) {
            ButtonRanking.Visible = false;
        }
        CanvasMenuBar.Visible = false;
        MenuBarWasVisible = false;
        LocalPlayerName = RaceMode.RaceWorld.GetLocalPlayer().Session.Info.Nickname;
        // The fade stays off until the page-2 ranking is selected.
        currentRankFadeTimer_ = -1;
        // The target camera is paused and moved under EndCamera. Its old parent is kept so OnExit
        // can restore it.
        GameObject endCamera = GameObject.Find("EndCamera");
        if (endCamera != null) {
            RaceMode.RaceWorld.GetRaceUiCameraRig();
            RaceMode.RaceWorld.targetCamera3d.GetComponent<TargetCameraBase>().Pause = true;
            targetCameraTransform_ = RaceMode.RaceWorld.targetCamera3d.transform;
            EndCameraParent = targetCameraTransform_.parent;
            targetCameraTransform_.parent = endCamera.transform;
            targetCameraTransform_.localPosition = Vector3.zero;
            targetCameraTransform_.localRotation = Quaternion.identity;
            targetCameraTransform_.localScale = Vector3.one;
        }
        CanvasContent.Visible = false;
        State.GetRoot<AdManagerIga>().SendIgaData();
        // Replays skip the race data, the ranking pages and the pending message.
        if (RaceMode.IsReplay == false)
        {
            OwnRaceData = RaceMode.RaceWorld.GetPlayer().Session;
            // The opponent is the first player that is not the local player. OtherRaceData stays
            // unset when there is none.
            SkierRun opponent = RaceMode.RaceWorld.GetPlayers().FirstOrDefault(x => x != RaceMode.RaceWorld.GetPlayer());
            if (opponent != null) {
                OtherRaceData = opponent.Session;
            }
            if (IsPublicDuel) {
                rankingCanvasList_ = new List<RankingPage>();
                rankingCanvasList_.Add(new RankingPage(RankingInt, GetTrackLeaderboardIndex(RankingInt)));
                rankingCanvasList_.Add(new RankingPage(Ranking, GetTrackLeaderboardIndex(Ranking)));
                // The third page is added as an empty placeholder only when Facebook is enabled
                // and the profile is linked to Facebook with a non-empty social id.
                if (AppEdition.IsFacebookEnabled() && State.GetRoot<ProfileManager>().CurrentProfile.Player.SocialNetworkType == (int)SocialNetworkType.FACEBOOK 
                    && !string.IsNullOrEmpty(State.GetRoot<ProfileManager>().CurrentProfile.Player.SocialId)) {
                    rankingCanvasList_.Add(new RankingPage());
                }
                SelectRankingType(0);
                LabelRankTitleSub.SetCaption(StringTable.Translate(RaceMode.CurrentTrackName));
            }
            // Duels without a friend result queue the "Sent" text. TrySendPendingMessage later
            // swaps %p% for the opponent's nickname.
            PendingMessage = HasFriendResult ? null : StringTable.Translate("StateGameRaceFinishedDuel.Sent");
        }
    }

    /// <summary>
    /// Works only once the ghost has finished, and passes the opponent's nickname to
    /// StateAddFriends before pushing it.
    /// </summary>
    void OnAddFriend() {
        ModeGameRace raceMode = State.GetRoot<ModeGameRace>();
        if (raceMode.RaceWorld != null && raceMode.RaceWorld.IsGhostFinished) {
            string friendName = raceMode.Duel.OpponentRecord.Nickname;
            State.GetRoot<StateAddFriends>().FriendName = friendName;
            PushState<StateAddFriends>();
        }
    }


    #endregion State Callbacks
    #region Input

    /// <summary>
    /// Drops one key event while IsGuiActionKeyBlocked is set, and clears the flag so the next
    /// event goes through.
    /// </summary>
    public override void OnKeyDown(ref bool n) {
        if (IsGuiActionKeyBlocked) {
            IsGuiActionKeyBlocked = false;
            return;
        }
        base.OnKeyDown(ref n);
    }

		
    /// <summary>
    /// A key release acts as back only while the menu bar is visible, and it marks the event as
    /// handled.
    /// </summary>
    public override void OnKeyUp(ref bool n) {
        if (IsGuiActionKeyBlocked) {
            IsGuiActionKeyBlocked = false;
            return;
        }
        if (CanvasMenuBar.Visible == false) {
            return;
        }
        n = true;
        OnBackPressed();
    }
    #endregion Input
    #region Logic

    public override void UpdateOrdered() {
        base.UpdateOrdered();

        // Shifts the content down by the banner height once. The flag stays set until AdHeight
        // becomes positive.
        if (isAdBannerSizeSetted_ && admobManager != null && admobManager.Enabled && RootControl != null)
        {
            if (admobManager.AdHeight > 0) {
                CanvasContent.SetY(CanvasContent.GetBounds().y + admobManager.AdHeight);
                isAdBannerSizeSetted_ = false;
            }
        }

        // While offline the wait continues. When the connection returns, the remaining delay is
        // dropped, and the next key event may be blocked if back is disabled.
        if (!ConnectionState2.IsConnected()) {
            IsWaitingOnline = true;
        }
        else if (IsWaitingOnline && timeLeft_ > 0) {
            timeLeft_ = 0;
            IsGuiActionKeyBlocked = IsBackDisabled();
        }

        // Once the delay has run out, ShowPostRaceInfo is called on every frame. It returns early
        // after the content becomes visible.
        if (timeLeft_ > 0) {
            timeLeft_ -= Time.deltaTime;
        }
        else {
            ShowPostRaceInfo();
        }
        // Every 3 s the timer restarts at 0 and a direction is picked: if LabelName is fully
        // opaque, the social name fades in; otherwise it fades out. Until the first restart
        // IsRankingShown stays true, so the rows keep the alpha that Setup gave them.
        if (currentRankFadeTimer_ >= 0) {
            currentRankFadeTimer_ += Time.deltaTime;
            if (currentRankFadeTimer_ >= kFadeTime_) {
                IsRankingShown = false;
                currentRankFadeTimer_ = 0.0f;
                hideSocial_ = CanvasRank.GetControlById<Label>("LabelName").GetTextColor().a == 1.0f;
            }
            if (!IsRankingShown) {
                foreach (Canvas rankCanvas in RankCanvases) {
                    ShowWarningIfPlayer(rankCanvas);
                }
                ShowWarningIfPlayer(CanvasRank);
            }
        }
        else {
            // hideSocial_ is reset while the fade is off.
            hideSocial_ = true;
        }

        // The HUD is shown opposite to the menu bar, and only when the menu bar's visibility
        // changes with no state on top.
        if (GetTopScreenState() == null && CanvasMenuBar != null && MenuBarWasVisible != CanvasMenuBar.Visible) {
            MenuBarWasVisible = CanvasMenuBar.Visible;
            HudController.SetVisible(!MenuBarWasVisible);
        }
    }

    /// <summary>
    /// Hides the content before any button action. Settings opens the options through Show, which
    /// swaps in the back button.
    /// </summary>
    protected virtual void OnButtonPressed(Button aButton) {
        if (CanvasContent != null) {
            CanvasContent.Visible = false;
        }
        
        if (aButton == ButtonSettings) {
            Show(State.GetRoot<StateGameOptions>());
        }
    }

    /// <summary>
    /// Stores a DuelInfo for the duel menu, makes that menu the active child, and leaves play mode
    /// only when StateLoading is not busy.
    /// </summary>
    protected void OpenDuelMenu(bool aShowLoading, bool aRevenge) {
        State.GetRoot<StateGameMenuDuel>().NextDuelInfo = new StateGameMenuDuel.DuelInfo(State.GetRoot<ModeGameRace>().CurrentRaceType, aShowLoading, aRevenge);
        State.GetRoot<ModeGameMenu>().SetActiveChild(State.GetRoot<StateGameMenuDuel>());
        if (State.GetRoot<StateLoading>().IsBusy() == false) {
            State.GetRoot<ModePlay>().ReturnToModeMenu();
        }
    }

    protected void RestartRace()
    {
        IsBlocked();
        SetNextScreen<StateGameRaceRestart>();
    }

    /// <summary>
    /// True while a StateMessage or StateFbPost child is open or the result canvas is visible.
    /// Either one stops ShowPostRaceInfo from going further.
    /// </summary>
    protected virtual bool IsBlockingOverlayOpen() {
        if (popupPredicate == null) {
            popupPredicate = IsShowingPopup;
        }
        return GetChild(popupPredicate) || CanvasDuelResult.Visible;
    }


    protected virtual void ShowMessage(string messageToShow) {
        PushState<StateMessage>().Text.SetCaption(messageToShow);
    }


    /// <summary>
    /// Public duels never show the message. Otherwise the message is shown once and then cleared.
    /// Returning true makes ShowPostRaceInfo skip the duel canvas on that frame, and the open
    /// StateMessage blocks the following frames.
    /// </summary>
    protected virtual bool TrySendPendingMessage() {
        ModeGameRace raceMode = State.GetRoot<ModeGameRace>();
        if (raceMode.CurrentRaceType == RaceType.DUEL_PUBLIC) {
            return false;
        }
        if (string.IsNullOrEmpty(PendingMessage) == false) {
            PendingMessage = PendingMessage.Replace("%p%", RaceMode.Duel.OpponentRecord.Nickname);
            ShowMessage(PendingMessage);
            PendingMessage = null;
            return true;
        }
        return false;
    }

    #endregion Logic
    #region GameStateDuelResult

    /// <summary>
    /// Returns the first row whose nickname matches the local player, or -1 so that no row is
    /// highlighted.
    /// </summary>
    private int GetTrackLeaderboardIndex(List<GetRankingCommand.RankingEntry> aRankingList) {
        int index = -1;
        for (int i = 0; i < aRankingList.Count; i++) {
            if (aRankingList[i].Nickname == LocalPlayerName) {
                index = i;
                break;
            }
        }
        return index;
    }

    /// <summary>
    /// Runs 5 s after the result canvas appears in a public duel and swaps it for the rankings.
    /// </summary>
    private void ShowMainDuelCanvas() {
        CanvasDuelResult.Visible = false;
        CanvasRankingRoot.Visible = true;
    }

    /// <summary>
    /// Cross-fades the two labels so their alphas always add up to 1. Example: hideSocial_ true and
    /// timer 0.25 gives the social name 0.5 and the nickname 0.5.
    /// </summary>
    void ShowWarningIfPlayer(Canvas aCanvas) {
        Label socialNameLabel = aCanvas.GetControlById<Label>("LabelSocialname");
        Label playerNameLabel = aCanvas.GetControlById<Label>("LabelName");

        if (socialNameLabel != null && playerNameLabel != null) {
            Color socialColor = socialNameLabel.GetTextColor();
            socialColor.a = Mathf.Clamp01(hideSocial_ ? currentRankFadeTimer_ / kFadeHalfLife_ : 1.0f - currentRankFadeTimer_ / kFadeHalfLife_);
            socialNameLabel.SetTextColor(socialColor);
            socialNameLabel.Visible = true;

            Color nameColor = playerNameLabel.GetTextColor();
            nameColor.a = 1.0f - socialColor.a;
            playerNameLabel.SetTextColor(nameColor);
        }
    }

    /// <summary>
    /// The template CanvasRank shows row 0, and clones stacked by the template's height show rows 1
    /// to count-1. Example: 3 entries, top 100, height 40: clones at 140 and 180. A null page or
    /// null entries leaves the current rows as they are. Old clones are not detached here;
    /// SelectRankingType does that first.
    /// </summary>
    private void Setup(RankingPage aData) {
        if (aData == null || aData.Entries == null) {
            return;
        }
        RankCanvases.Clear();
        int count = aData.Entries.Count;
        CanvasRank.Visible = count > 0;
        // Nullable arithmetic: if GetTop returns null, every rowTop stays null.
        float? rowTop = CanvasRank.GetTop();
        for (int i = 1; i < count; i++) {
            Canvas row = CanvasRank.Clone(true) as Canvas;
            if (row != null) {
                rowTop = rowTop + CanvasRank.GetHeight();
                row.SetTop(rowTop);
                row.SetEnabled(i < count);
                if (row.IsEnabledInTree()) {
                    Setup(row, aData.Entries[i], i == aData.HighlightIndex);
                }
                CanvasRank.GetParent().AddChild(row);
                RankCanvases.Add(row);
            }
        }
        if (count > 0) {
            Setup(CanvasRank, aData.Entries[0], aData.HighlightIndex == 0);
        }
    }

    /// <summary>
    /// Fills one row from an entry, switches between the normal and highlighted background, and
    /// sets the leader badges.
    /// </summary>
    private void Setup(Control aCanvas, GetRankingCommand.RankingEntry aData, bool aIsHighlighted) {
        Image normalImage = aCanvas.GetControlById<Image>("ImageBg");
        Image highlihgtedImage = aCanvas.GetControlById<Image>("ImageBgHl");

        if (normalImage != null && highlihgtedImage != null) {
            normalImage.Visible = aIsHighlighted == false;
            highlihgtedImage.Visible = aIsHighlighted;
        }

        Label label = aCanvas.GetControlById<Label>("LabelRank");
        if (label != null) {
            // Ids of 0 or below show "--" instead of a rank.
            if (aData.Id > 0) {
                label.SetCaption(aData.Id.ToString());
            }
            else {
                label.SetCaption("--");
            }
        }

        Image flag = aCanvas.GetControlById<Image>("ImageFlag");
        if (flag != null) {
            flag.SetTexture(GetPlayerFlag(aData));
        }

        label = aCanvas.GetControlById<Label>("LabelName");
        if (label != null) {
            Color nameColor = label.GetTextColor();
            nameColor.a = 1.0f;
            label.SetTextColor(nameColor);
            // Resets the nickname to full opacity and translates it, falling back to the raw
            // nickname.
            label.SetCaption(StringTable.TranslateWithFallback(aData.Nickname, aData.Nickname));
        }
        // The social name starts hidden, and ShowWarningIfPlayer reveals it during the fade.
        label = aCanvas.GetControlById<Label>("LabelSocialname");
        if (label != null) {
            label.SetCaption(aData.Note);
            label.Visible = false;
        }

        label = aCanvas.GetControlById<Label>("LabelPercent");
        // A negative ratio leaves the layout's caption as it is.
        if (label != null && aData.Ratio >= 0) {
            label.SetCaption(aData.Ratio + "%");
        }

        label = aCanvas.GetControlById<Label>("LabelResult");
        if (label != null) {
            // Values of 0 or below are shown as "0".
            if (aData.Extra > 0) {
                label.SetCaption(aData.Extra.ToString());
            } else {
                label.SetCaption("0");
            }
        }

        Image redImage = aCanvas.GetControlById<Image>("ImageRankRed");
        Image yellowImage = aCanvas.GetControlById<Image>("ImageRankYellow");
        if (redImage != null && yellowImage != null) {
            redImage.Visible = false;
            yellowImage.Visible = false;
        }

        // A red badge shows when the nickname matches the red leader, and a yellow one when it
        // appears among the yellow leaders. Both require RedLeaderData to be set.
        StateWorldLeaders worldLeaders = State.GetRoot<StateWorldLeaders>();
        if (worldLeaders != null && worldLeaders.RedLeaderData != null) {
            GetWorldCupLeadersCommand.WorldCupLeader aYellowLeaderData = worldLeaders.YellowLeadersData.FirstOrDefault(x => { return x.Name == aData.Nickname; });
            bool isRedLeader = worldLeaders.RedLeaderData.Name.Equals(aData.Nickname);
            if (isRedLeader && redImage != null) {
                redImage.Visible = true;
            }
            if (aYellowLeaderData != null && yellowImage != null) {
                yellowImage.Visible = true;
            }
        }
    }

    /// <summary>
    /// In a tournament this returns the tournament id. Otherwise it returns the id of the track
    /// entry whose track, weather and game mode match the current race, or an empty string when
    /// none matches.
    /// </summary>
    private string GetTrackSortedLevel() {
        ModeGameRace raceMode = State.GetRoot<ModeGameRace>();
        if (raceMode.CurrentRaceType == RaceType.TOURNAMENT) {
            return raceMode.CurrentTournamentId.ToString();
        }
        XmlTrackActivatorEntry[] tracks = State.GetRoot<UserConfigManager>().Config.TrackActivation.GetDecoded().Tracks;
        XmlTrackActivatorEntry track = tracks.FirstOrDefault(x => x.TrackId == raceMode.CurrentTrackId && x.WeatherId == (int)raceMode.CurrentWeather && x.RaceClass == (int)raceMode.CurrentGameMode);
        return track != null ? track.Id.ToString() : string.Empty;
    }

    /// <summary>
    /// On page 1 every row uses ImageRanking.GetBottom(). Otherwise the entry's Country picks the
    /// edition and its Flags value is used as the location id. When there is no edition, the INT
    /// flag is used.
    /// </summary>
    private Texture2D GetPlayerFlag(GetRankingCommand.RankingEntry aPlayerEntry) {
        if (CurrentRankingPage == 1) {
            return ImageRanking.GetBottom();
        }
        XmlAppEdition edition = AppConfig2.GetSection<XmlAppSectionEditions>().GetEdition(aPlayerEntry.Country);
        int locationId = aPlayerEntry.Flags;
        if (edition != null) {
            return GetLocationTextureFromEdition_(edition, locationId);
        }

        return AssetBundleManager.LoadAssetForOwner(this, "Gui/Textures/Avatar/Flag/INT.png") as Texture2D;
    }

    /// <summary>
    /// An edition that has locations uses the location's flag, and one without locations uses its
    /// own Flag. An empty name loads the INT flag.
    /// </summary>
    private Texture2D GetLocationTextureFromEdition_(XmlAppEdition anEdition, int aLocationID) {
        string flagName = string.Empty;
        if (anEdition != null) {
            if (anEdition.Locations.Length > 0) {
                flagName = anEdition.GetLocationFlag(aLocationID);
            }
            else {
                flagName = anEdition.Flag;
            }
        }
        return AssetBundleManager.LoadAssetForOwner(this, "Gui/Textures/Avatar/Flag/" + ((flagName.Length > 0 ? flagName : "INT")) + ".png") as Texture2D;
    }

    /// <summary>
    /// With a replay, the local session and rank info go to StateGameRaceStartReplay, which becomes
    /// the next screen. Without one, clicking ButtonHome runs OpenDuelMenu(false, false).
    /// </summary>
    private void QuitGame(bool aShowReplay) {
        IsBlocked();
        if (aShowReplay) {
            ModeGameRace raceMode = State.GetRoot<ModeGameRace>();
            StateGameRaceStartReplay replayState = State.GetRoot<StateGameRaceStartReplay>();
            replayState.ReplayData = raceMode.RaceWorld.GetPlayer().Session;
            replayState.RankInfo = raceMode.RaceInfo.rankInfo;
            SetNextScreen<StateGameRaceStartReplay>();
        }
        else if (ButtonHome != null) {
            ButtonHome.Click();
        }
    }

    /// <summary>
    /// Making the menu bar visible stops ShowPostRaceInfo from reaching this method again.
    /// </summary>
    private void ShowDuelCanvas() {
        State.GetRoot<Hud>().HideAllHudObjects();
        if (IsPublicDuel || HasFriendResult) {
            ShowResultCanvas();
        }
        CanvasMenuBar.Visible = true;
    }
    /// <summary>
    /// The P1Wins or P2Wins background is chosen by IsHost. The winner's count is increased by one
    /// for the race just finished.
    /// </summary>
    private void ShowResultCanvas() {
        ModeGameRace raceMode = State.GetRoot<ModeGameRace>();
        CanvasDuelResult.Visible = true;
        CanvasContent.Visible = true;
        CanvasRankingRoot.Visible = false;

        ImageDuel.SetTexture(AssetBundleManager.LoadAssetForOwner(this, "Gui/Textures/BackgroundDuel" + (RaceMode.Duel.IsHost ? "P1Wins.png" : "P2Wins.png")) as Texture2D);
        LabelP1.SetCaption(raceMode.Duel.OwnRecord.Nickname);
        LabelP2.SetCaption(raceMode.Duel.OpponentRecord.Nickname);

        // Example for a friend duel with Played 2 and Won 1: a host sees "3" against "1", and a
        // non-host sees "2" against "2". Other duels use each record's Extra value in the same
        // way.
        if (raceMode.CurrentRaceType == RaceType.DUEL_FRIEND && FriendDuelResult != null) {
            FriendDuelData duel = raceMode.Duel;
            if (RaceMode.Duel.IsHost) {
                LabelWinsP1.SetCaption(string.Empty + (duel.Played + 1));
                LabelWinsP2.SetCaption(string.Empty + duel.Won);
            }
            else {
                LabelWinsP1.SetCaption(string.Empty + duel.Played);
                LabelWinsP2.SetCaption(string.Empty + (duel.Won + 1));
            }
        }
        else {
            if (RaceMode.Duel.IsHost) {
                LabelWinsP1.SetCaption((raceMode.Duel.OwnRecord.Extra + 1).ToString());
                LabelWinsP2.SetCaption(raceMode.Duel.OpponentRecord.Extra.ToString());
            }
            else {
                LabelWinsP1.SetCaption(raceMode.Duel.OwnRecord.Extra.ToString());
                LabelWinsP2.SetCaption((raceMode.Duel.OpponentRecord.Extra + 1).ToString());
            }
        }
        // In public duels the rankings replace the result canvas after 5 s.
        if (IsPublicDuel) {
            Timer.DelayedCall(ShowMainDuelCanvas, 5d);
        }
    }

    /// <summary>
    /// With a negative argument the pages cycle: with 3 pages, page 2 wraps to 0. An unloaded page
    /// 2 pushes StateRaceFbRanking and returns. OnTransferCompleted then fills the page and selects
    /// it again.
    /// </summary>
    private void SelectRankingType(int n = -1) {
        if (n < 0) {
            CurrentRankingPage = (CurrentRankingPage + 1) % rankingCanvasList_.Count;
        }
        else {
            CurrentRankingPage = n;
        }

        if (CurrentRankingPage == 2 && rankingCanvasList_.Count >= 2 && rankingCanvasList_[2].Entries == null) {
            PushState<StateRaceFbRanking>();
            return;
        }
        switch (CurrentRankingPage) {
        // Page 0 shows the INT flag, page 1 shows the player's location flag, and page 2 shows the
        // Facebook icon and starts the fade.
        case 0:
            ImageRanking.SetTexture(AssetBundleManager.LoadAssetForOwner(this, "Gui/Textures/Avatar/Flag/INT.png") as Texture2D);
            ImageRanking.Visible = true;
            ImageFb.Visible = false;
            currentRankFadeTimer_ = -1;
            break;
        case 1:
            int location = State.GetRoot<ProfileManager>().CurrentProfile.Player.Location;
            ImageRanking.SetTexture(GetLocationTextureFromEdition_(State.GetRoot<GameArgumentsBase>().Edition, location));
            ImageRanking.Visible = true;
            ImageFb.Visible = false;
            currentRankFadeTimer_ = -1;
            break;
        case 2:
            ImageFb.Visible = true;
            ImageRanking.Visible = false;
            currentRankFadeTimer_ = 0.0f;
            IsRankingShown = true;
            break;
        default:
            break;
        }
        // The previous clones are detached before Setup clears the list and builds new ones.
        foreach (Canvas c in RankCanvases) {
            c.Detach();
        }
        Setup(rankingCanvasList_[CurrentRankingPage]);
        // The layout is refreshed only while the screen has not changed.
        if (RootControl.IsScreenChanged() == false) {
            CanvasRanking.RefreshLayout();
        }
    }

    /// <summary>
    /// Splits seconds into minutes and seconds. Example: 75.5 gives "1:15.500".
    /// </summary>
    private string GetTextFormatted(float seconds) {
        int minutes = (int)(seconds / 60);
        seconds -= minutes * 60;
        return minutes + ":" + seconds.ToString("00.000");
    }
    /// <summary>
    /// Runs on every frame once the delay has passed. It first makes sure an ad is visible and
    /// requested, then waits while a popup or the result canvas is open. Replays show only the menu
    /// bar. Other races show the pending message first and then the duel canvas.
    /// </summary>
    private void ShowPostRaceInfo() {
        if (CanvasContent.Visible || GetTopScreenState() != null) {
            return;
        }
        if (admobManager.IsVisible() == false) {
            admobManager.SetVisible(true);
            admobManager.RequestNewAd();
        }
        if (IsBlockingOverlayOpen()) {
            return;
        }
        if (State.GetRoot<ModeGameRace>().IsReplay) {
            CanvasMenuBar.Visible = true;
        }
        else {
            if (TrySendPendingMessage() == false && CanvasMenuBar.Visible == false) {
                ShowDuelCanvas();
            }
        }
    }
    
    #endregion GameStateDuelResult

    void OnFinishRaceHideEmit() {
        QuitGame(false);
    }

    /// <summary>
    /// Message and Facebook-post states count as popups that block the post-race flow.
    /// </summary>
    static bool IsShowingPopup(ControlNode screenState) {
        return screenState is StateMessage || screenState is StateFbPost;
    }
}
