/*
 * Runs the pre-race duel lobby, which shows both players, a credit countdown and buttons to start,
 * surrender, add the opponent as a friend, or open the settings, ski and avatar screens. EnterRace
 * registers with MenuBarManager, shows an ad, builds the screen through InitializeRaceScreen and
 * queues achievement commands. It calls InitializeRaceScreen either as the InitScene callback or
 * at once. Each UpdateOrdered copies the PauseAudio flag to the ad banner's visibility. While no
 * sub-state is open, it also ticks the countdown, which switches to StateGameRaceSurrenderDuel
 * when time runs out. Start saves the profile and then goes to StateGameRaceRacing; ExitRace hands
 * the race camera back to its parent.
 */
using System;
using System.Collections.Generic;
using App.Configuration;
using App.Core;
using Magic.Game.Common.User;
using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;
using Networking;
using RaceControls;
using UnityEngine;

/// <summary>
/// レース開始直前の動作
/// </summary>
public class StateGameRaceStartDuel : StateGameMenuBar
{
    /// <summary>
    /// Can be null; InitializeRaceScreen checks it before wiring its click handler.
    /// </summary>
    [OptionalField(new MagicPlatform[] { })]
    public Button ButtonAvatar;

    public Button ButtonBack;

    public Button ButtonSettings;

    public Button ButtonSki;

    public Button ButtonStartDuel;

    public Button ButtonSurrender;

    public Button ButtonAddFriend;

    public bool ForceNewGame;

    public Label LabelCountdown;

    public Label LabelP1;

    public Label LabelP2;

    public Label LabelWinsP1;

    public Label LabelWinsP2;

    /// <summary>
    /// Set in EnterRace; ExitRace and UpdateOrdered use it, so both rely on EnterRace having run
    /// first.
    /// </summary>
    private AdMobPluginManager AdMobPluginManagerRef;

    /// <summary>
    /// False until the deadline from ModeGameRace has been copied into CreditExpireTimestamp once;
    /// EnterRace resets it.
    /// </summary>
    private bool CreditCountdownStarted;

    private MenuBarManager MenuBarManagerRef;

    private ModeGameRace ModeGameRaceRef;

    /// <summary>
    /// Wanted visibility of the ad banner, which UpdateOrdered applies whenever the banner differs.
    /// It is true after EnterRace and after a sub-state closes, and false while one is open and
    /// after ExitRace.
    /// </summary>
    private bool PauseAudio;

    /// <summary>
    /// Last seen IsDisabledByModalState value, so MenuBarManager.ShowBar is called only when that
    /// value changes.
    /// </summary>
    private bool PreviousStateDisabled;

    /// <summary>
    /// The race camera and its original parent, saved in InitializeRaceScreen so ExitRace can
    /// reattach it. Both stay null, and the takeover is skipped, when no StartMenuCam object is
    /// found.
    /// </summary>
    private GameObject RaceCam;

    private Transform RaceCamParent;

    private GameObject StartMenuCam;

    public StateGameRaceStartDuel()
    {
    }

    /// <summary>
    /// While a sub-state is open, the back button replaces the surrender button, and PauseAudio
    /// false hides the ad on the next UpdateOrdered.
    /// </summary>
    protected override void OpenSubState(State aPreviousState)
    {
        base.OpenSubState(aPreviousState);
        PauseAudio = false;
        if (GetCurrentState() != null)
        {
            ButtonSurrender.Visible = false;
            ButtonBack.Visible = true;
        }
    }

    /// <summary>
    /// CanReturnFromState has side effects, so this call is where sub-state edits are committed.
    /// The buttons and content swap back only when it returns true.
    /// </summary>
    protected override void UpdateButtonVisibility()
    {
        if (CanReturnFromState())
        {
            if (CanvasContent != null)
            {
                CanvasContent.Visible = true;
            }
            ButtonSurrender.Visible = true;
            ButtonBack.Visible = false;
        }
    }

    public override void OnTransferCompleted(ControlNode aRaisedNode)
    {
        base.OnTransferCompleted(aRaisedNode);
        // StateConfirm carries the surrender question from AskSurrender; only a confirmed answer
        // leads to the surrender state, and a declined one changes nothing.
        if (aRaisedNode is StateConfirm)
        {
            StateConfirm lState = aRaisedNode as StateConfirm;
            if (lState.Confirmed)
            {
                RemoveSelfState<StateGameRaceSurrenderDuel>();
            }
        }
    }

    public override void ExitRace()
    {
        GetState<MenuBarManager>().ShowLast(this);
        base.ExitRace();
        ForceNewGame = false;
        // Undoes the camera takeover from InitializeRaceScreen. The race camera goes back under
        // its saved parent with an identity local pose, then is unpaused, reset and has its
        // transform applied at 0.
        if (StartMenuCam != null)
        {
            StartMenuCam.animation.Stop();
            RaceCam.transform.parent = RaceCamParent;
            RaceCam.transform.localPosition = Vector3.zero;
            RaceCam.transform.localRotation = Quaternion.identity;
            RaceCam.transform.localScale = Vector3.one;
            TargetCameraBase lTargetCameraBase = RaceCam.GetComponent<TargetCameraBase>();
            lTargetCameraBase.Pause = false;
            lTargetCameraBase.Reset();
            lTargetCameraBase.ApplyTransformAt(0f);
        }
        RaceCam = null;
        RaceCamParent = null;
        StartMenuCam = null;

        PauseAudio = false;
        AdMobPluginManagerRef.SetVisible(false);
    }

    public override void EnterRace()
    {
        base.EnterRace();
        CreditCountdownStarted = false;
        MenuBarManagerRef = GetState<MenuBarManager>();
        MenuBarManagerRef.Register(this);
        PreviousStateDisabled = IsDisabledByModalState;
        AdMobPluginManagerRef = GetState<AdMobPluginManager>();

        PauseAudio = true;

        AdMobPluginManagerRef.SetVisible(true);
        GetState<AdMobPluginManager>().RequestNewAd();

        ModeGameRaceRef = GetState<ModeGameRace>();
        ((ModeRace)ModeGameRaceRef).SetTimeScale(1f);
        StateLoading lStateLoading = GetState<StateLoading>();
        // With a loaded scene, the screen is built as the InitScene callback, otherwise straight
        // away. InitializeRaceScreen does nothing and returns false until RaceWorld exists and is
        // ready.
        if (lStateLoading.IsLoaded())
        {
            ModeGameRaceRef.InitScene("InitScene", new i.InitWorldAction(InitializeRaceScreen));
        }
        else
        {
            InitializeRaceScreen();
        }

        if (!ModeGameRaceRef.IsTraining)
        {
            ClientCommand lAchievement = GetState<AchievementManager>().CreateSendCommand();
            if (lAchievement != null)
            {
                GetState<StateNetworkTransfer>().AddCommand(lAchievement);
            }

            List<ClientCommand> lAchievementList = GetState<AchievementManager>().CreateSyncCommands();
            if (lAchievementList.Count > 0)
            {
                GetState<StateNetworkTransfer>().AddCommands(lAchievementList);
            }

            // Send the requests if we have any
            if (lAchievement != null || lAchievementList.Count > 0)
            {
                RemoveSelfState<StateNetworkTransfer>();
            }
        }
    }

    public override void OnBackPressed(ref bool aHiddenFlag)
    {
        // When the menu bar is hidden, the back press is left unhandled. Otherwise it is marked
        // handled and acts like the in-screen back button.
        if (!CanvasMenuBar.Visible)
        {
            return;
        }
        aHiddenFlag = true;
        UpdateButtonVisibility();
    }

    protected override bool CanReturnFromState()
    {
        State lCurState = GetCurrentState();
        // Commits the closing sub-state's edits. Avatar changes refresh the player settings; ski
        // edits are validated, applied and saved to the profile.
        if (base.CanReturnFromState())
        {
            PauseAudio = true;

            if (lCurState is StateGameAvatar)
            {
                ModeGameRaceRef.RefreshPlayerSettings();
            }
            else if (lCurState is StateGameSki)
            {
                StateGameSki lStateGameSki = GetState<StateGameSki>();
                ModeGameRace lModeGameRace = GetState<ModeGameRace>();
                SkiSettings lEditedSki = lStateGameSki.EditedSki;
                XmlDictionary<string> lXmlDicSetting = GetState<ProfileManager>().CurrentProfile.Settings;
                // A missing OnlineSaved value counts as false.
                bool lDefaultOnline = lXmlDicSetting.OnlineSaved.HasValue() ? lXmlDicSetting.OnlineSaved.GetRawValue() : false;

                // A ski setup that is not valid for the current mode, track and weather is
                // replaced by the default before it is applied.
                if (!lEditedSki.IsValid2(lModeGameRace.CurrentGameMode, lModeGameRace.CurrentTrackName, lModeGameRace.CurrentWeather))
                {
                    lEditedSki.ResetToDefault();
                }
                // OnlineSaved only moves from true to false. True with a changed ski becomes
                // false, true with an unchanged ski stays true, and a false or missing value is
                // left alone.
                if (lDefaultOnline == true)
                {
                    lXmlDicSetting.OnlineSaved = (NullableValue<bool>)!lStateGameSki.HasSkiChanged;
                }
                lModeGameRace.ApplySettings(lEditedSki);
                lEditedSki.SaveToProfile();
            }
            return true;
        }
        return false;
    }

    public override void UpdateOrdered()
    {
        base.UpdateOrdered();
        // Keeps the ad banner in step with PauseAudio; SetVisible is called only on a mismatch.
        if (AdMobPluginManagerRef.IsVisible() != PauseAudio)
        {
            AdMobPluginManagerRef.SetVisible(PauseAudio);
        }
        // The bar refresh and the countdown label pause while a sub-state is open. The deadline is
        // absolute, so the time left still shrinks meanwhile.
        if (RootControl != null && GetCurrentState() == null)
        {
            if (PreviousStateDisabled != IsDisabledByModalState)
            {
                bool lDisableButton = !IsDisabledByModalState;
                PreviousStateDisabled = IsDisabledByModalState;
                MenuBarManagerRef.ShowBar(this, lDisableButton);
            }
            CheckRaceCredit();
        }
    }

    protected virtual void ScheduleRaceStart()
    {
        Action lAction = new Action(OnFadeComplete);
        // The race starts from the OnFadeComplete callback after the profile save, not right away.
        SaveProfileThen(lAction, true);
    }

    protected virtual void OnButtonClicked(Button aButton)
    {
        if (CanvasContent != null)
        {
            CanvasContent.Visible = false;
        }

        ButtonClickedFade(aButton);

        if (aButton == ButtonSettings)
        {
            OpenSubState(GetState<StateGameOptions>());
        }
        else if (aButton == ButtonSki)
        {
            GetState<StateGameSki>().SetOriginalSki(GetState<ModeGameRace>().GetRaceSettings());
            OpenSubState(GetState<StateGameSki>());
        }
        else if (aButton == ButtonAvatar)
        {
            OpenSubState(GetState<StateGameAvatar>());
        }
    }

    protected void ReturnToPlay()
    {
        if (!GetState<StateLoading>().IsLoaded())
        {
            GetState<ModePlay>().ReturnToModeMenu();
        }
    }

    protected virtual bool InitializeRaceScreen()
    {
        ModeGameRace lModeGameRace = GetState<ModeGameRace>();
        if (lModeGameRace.RaceWorld == null || !lModeGameRace.RaceWorld.IsReady)
        {
            return false;
        }
        // Setup runs in this order: the race is set up, replay is switched off, a skier is created
        // only for non-parallel tracks, pending race info is committed and the HUD is reset. Only
        // then is the GUI loaded.
        lModeGameRace.SetupRace();
        lModeGameRace.SetReplay(false);
        if (!lModeGameRace.CurrentTrackTypeIsParallel)
        {
            lModeGameRace.CreateSkier();
        }
        lModeGameRace.RaceInfo.CommitPending();
        GetState<Hud>().Reset();

        XmlGameEdition lXGE = (XmlGameEdition)GetState<GameArgumentsBase>().Edition;
        // The tag picks the avatar or non-avatar layout variant of the StateGameRaceStartDuel GUI.
        string tag = lXGE.DressCustomization ? "avatar" : "non-avatar";
        var widget = GuiReader.LoadGui(this, "StateGameRaceStartDuel", new List<string> { tag });
        Resize((GuiLayout)widget);

        MakeForInternalLogo();
        if (ButtonAddFriend != null)
        {
            ButtonAddFriend.OnClick = OnAddFriend;
        }
        ButtonBack.Visible = false;
        ButtonStartDuel.OnClick = OnStartDuel;
        ButtonSurrender.OnClick = OnSurrenderDuel;
        ButtonBack.OnClick = OnEscape;
        ButtonSettings.OnClick = OnMenuConfig;
        if (ButtonAvatar != null)
        {
            ButtonAvatar.OnClick = OnAvatarChanging;
        }
        ButtonSki.OnClick = OnButtonClicked;
        LabelP1.SetCaption(lModeGameRace.Duel.OwnRecord.Nickname);
        LabelP2.SetCaption(lModeGameRace.Duel.OpponentRecord.Nickname);
        // Friend duels show Played and Won; other duel types show the Extra value of each player's
        // record.
        if (lModeGameRace.CurrentRaceType == RaceType.DUEL_FRIEND)
        {
            LabelWinsP1.SetCaption(lModeGameRace.Duel.Played.ToString());
            LabelWinsP2.SetCaption(lModeGameRace.Duel.Won.ToString());
        }
        else
        {
            LabelWinsP1.SetCaption(lModeGameRace.Duel.OwnRecord.Extra.ToString());
            LabelWinsP2.SetCaption(lModeGameRace.Duel.OpponentRecord.Extra.ToString());
        }
        RootControl.InvokeLayout();
        StartMenuCam = GameObject.Find("StartMenuCam");
        if (StartMenuCam != null)
        {
            // The race camera is reparented to StartMenuCam with an identity local pose. It stays
            // paused while StartMenuCam's animation plays until ExitRace clears the pause.
            RaceCam = lModeGameRace.RaceWorld.CachedCamCtrlObj;
            RaceCamParent = RaceCam.transform.parent;
            RaceCam.transform.parent = StartMenuCam.transform;
            RaceCam.transform.localPosition = Vector3.zero;
            RaceCam.transform.localRotation = Quaternion.identity;
            RaceCam.transform.localScale = Vector3.one;
            TargetCameraBase lTargetCameraBase = RaceCam.GetComponent<TargetCameraBase>();
            lTargetCameraBase.Pause = true;
            StartMenuCam.animation.Play();
        }
        GetState<AdMobPluginManager>().SetPosition(AdMobPluginManager.AdToggle.On, AdMobPluginManager.AdAlignment.Right);

        return true;
    }

    private void AddOpponentAsFriend()
    {
        ModeGameRace lModeGameRace = GetState<ModeGameRace>();
        // Does nothing until the race world is ready. Otherwise the opponent's nickname is handed
        // to StateAddFriends before that state opens.
        if (lModeGameRace.RaceWorld == null || !lModeGameRace.RaceWorld.IsReady)
        {
            return;
        }
        string lFriendName = lModeGameRace.Duel.OpponentRecord.Nickname;
        GetState<StateAddFriends>().FriendName = lFriendName;
        RemoveSelfState<StateAddFriends>();
    }

    private void AskSurrender()
    {
        // The confirmation reply comes back through OnTransferCompleted.
        StateConfirm lStateAvatarChanging = RemoveSelfState<StateConfirm>();
        lStateAvatarChanging.Text.SetCaption(StringTable.Translate("Duel.AskSurrender"));
    }

    private void StartRace()
    {
        GotoState<StateGameRaceRacing>();
        // The racing state receives the same deadline the countdown used.
        GetState<StateGameRaceRacing>().TimeOnline = this.CreditExpireTimestamp;
        AssetBundleManager.ReleaseUnusedAssets();
    }

    /// <summary>
    /// カウントダウンを確認して0になっていたら降参する
    /// </summary>
    private void CheckRaceCredit()
    {
        // The deadline is copied once and capped at RaceTimeMax seconds from now. At time 1000
        // with RaceTimeMax 300, a deadline of 1500 becomes 1300, while 1200 is kept.
        if (CreditCountdownStarted == false && ModeGameRaceRef.CreditExpireTimestamp > 0)
        {
            CreditCountdownStarted = true;
            CreditExpireTimestamp = ModeGameRaceRef.CreditExpireTimestamp;
            float lCurrentTime = Global.RealtimeSeconds();
            if (CreditExpireTimestamp > lCurrentTime + ModeGameRaceRef.RaceTimeMax)
            {
                CreditExpireTimestamp = lCurrentTime + ModeGameRaceRef.RaceTimeMax;
            }
        }
        float lSecond = CreditExpireTimestamp - Global.RealtimeSeconds();

        if (lSecond < 0)
        {
            GotoState<StateGameRaceSurrenderDuel>();
            return;
        }

        // The cast binds before the division. With 125.7 seconds left, 125 / 60 gives 2 minutes
        // and (int)(125.7 - 120) gives 5, shown as "2:05".
        int lMinute = (int)lSecond / 60;
        int lLastSecond = (int)(lSecond - lMinute * 60);

        string lTimer = lMinute + ":" + lLastSecond.ToString("00");
        if (LabelCountdown != null)
        {
            LabelCountdown.SetCaption(lTimer);
        }
    }

    private void OnFadeComplete()
    {
        StartRace();
    }

    private void OnAddFriend(Button sender)
    {
        AddOpponentAsFriend();
    }

    private void OnStartDuel(Button sender)
    {
        ScheduleRaceStart();
    }

    private void OnSurrenderDuel(Button sender)
    {
        AskSurrender();
    }

    private void OnEscape(Button sender)
    {
        UpdateButtonVisibility();
    }

    private void OnMenuConfig(Button sender)
    {
        // DialogService.CloseAndRun runs OnButtonClicked through a callback, while the ski button
        // calls it directly.
        DialogService.CloseAndRun(this, () => OnButtonClicked(sender));
    }

    private void OnAvatarChanging(Button sender)
    {
        DialogService.CloseAndRun(this, () => OnButtonClicked(sender));
    }

    /// <summary>
    /// Deadline in Global.RealtimeSeconds units; CheckRaceCredit sets it and StartRace passes it to
    /// StateGameRaceRacing.TimeOnline.
    /// </summary>
    private float CreditExpireTimestamp;
}
