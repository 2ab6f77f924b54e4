/*
 * Mobile race HUD built from named scene objects. SetupHud finds each element by GameObject name,
 * and Initialize maps them onto the base Hud slots, loads the time-bar textures and scales layout
 * and fonts to the screen. Race state changes choose the time-bar texture that the player bar
 * shows. OnRaceEvent builds an input overlay that matches the active steering scheme, or a
 * replay-speed overlay. Layout scales against a 960x640 reference, and UpdateFinishedFlag turns
 * taps and replay buttons into HudAction values. ReleaseHud drops every element reference and
 * zeroes the scale so the next UpdateLayout rescales.
 */
using App.Controls;
using App.Core;
using Magic.Game.Common.User;
using RaceControls;
using UnityEngine;

public class MobileHud : Hud 
{
	public Texture2D TextureHudRacing;

	public Texture2D TextureHudTime;

	public Texture2D TextureHudTimeGreen;

	public Texture2D TextureHudTimeRed;

	public Texture2D TextureHudTimeSingle;

	public Texture2D TextureHudExtreme;

    /// <summary>
    /// Padding placed after the nickname colon: leftPad when the text is for the player, rightPad
    /// otherwise.
    /// </summary>
    private string leftPad = "     ";
    private Rect ButtonCameraCoord;
    private Rect ButtonFarCameraCoord;
    private string rightPad = "          ";
    /// <summary>
    /// -1 means not yet captured. UpdateFontSizes records the speed text's authored line spacing
    /// once and scales from that value afterwards.
    /// </summary>
    private float baseLineSpacing = -1f;
    private MobileHud.HudElement HudCameraButton;
    private MobileHud.HudElement HudOnlineTimeGUI;
    private MobileHud.HudElement HudPlayerTotalScoreBar;
    private MobileHud.HudElement HudGhostTotalScoreBar;
    private MobileHud.HudElement HudReplay;
    private MobileHud.HudElement HudSpeedGUIFloat;
    private MobileHud.HudElement SpeedText;
    private MobileHud.HudElement HudAdSpeedGUI;
    private MobileHud.HudElement HudMessageGUI;
    private ReplaySpeedInput replayInput;
    /// <summary>
    /// Current screen-to-reference ratios. UpdateLayout compares against these to skip work when
    /// the screen size has not changed.
    /// </summary>
    private float scaleX;
    private float scaleY;
    /// <summary>
    /// HudState seen on the previous UpdateOrdered, used to detect the STARTING to RACING
    /// transition.
    /// </summary>
    private Hud.HudState previousState;

    public ReplaySpeedOverlay ReplayView
    {
        get
        {
            return this.inputViewPanel as ReplaySpeedOverlay;
        }
    }

    public MobileHud.HudElement MobileHudButtonCam
    {
        get
        {
            return this.HudCameraButton;
        }
    }

    /// <summary>
    /// Resets any existing overlay before replacing it. A replay, or a null view, gets the
    /// replay-speed overlay. Otherwise the active scheme's name chooses the overlay, and an
    /// unmatched name leaves the previous, already reset, panel in place.
    /// </summary>
    public override void OnRaceEvent(PedalInput view)
    {
        base.OnRaceEvent(view);
        ModeGameRace modeGameRace = State.Get<ModeGameRace>();
        if (this.inputViewPanel != null)
        {
            this.inputViewPanel.Reset();
        }
        if (modeGameRace.IsReplay || view == null)
        {
            this.replayInput = new ReplaySpeedInput("Replay");
            this.inputViewPanel = new ReplaySpeedOverlay(this.replayInput);
            this.inputViewPanel.ApplyFade(this.scaleX, this.scaleY);
        }
        else
        {
            // Requires LiveControls to be a ControlSchemeManager. The case labels must match the
            // names built in ControlSchemeManager.BuildSchemes.
            string id = (modeGameRace.LiveControls as ControlSchemeManager).ResetSent().name;
            switch (id)
            {
                case "TiltAuto":
                case "TiltMan":
                    this.inputViewPanel = new BrakeThrottleOverlay(view);
                    break;
                case "PadAuto":
                case "PadMan":
                    this.inputViewPanel = new TouchPadOverlay(view);
                    break;
                case "Digital":
                    this.inputViewPanel = new SplitSteeringOverlay(view);
                    break;
            }
        }
        if (this.inputViewPanel != null)
        {
            this.inputViewPanel.ApplyFade(this.scaleX, this.scaleY);
            if (!modeGameRace.IsReplay)
            {
                // ProcessFrame runs only for live races, not for replays.
                this.inputViewPanel.ProcessFrame();
            }
        }
    }

    public override void ReleaseHud()
    {
        // Zeroing the scale guarantees that the next UpdateLayout sees a change and reapplies
        // scaling to fresh elements.
        this.scaleX = 0f;
        this.scaleY = 0f;
        this.HudSpeedGUIFloat = null;
        this.HudAdSpeedGUI = null;
        this.HudPlayerTotalScoreBar = null;
        this.HudGhostTotalScoreBar = null;
        this.HudOnlineTimeGUI = null;
        this.HudReplay = null;
        this.HudCameraButton = null;
        this.SpeedText = null;
        this.HudMessageGUI = null;
        State.Get<StateIga>().UnregisterState(this);
        base.ReleaseHud();
    }

    protected override void EnterBeforeStarting()
    {
        base.EnterBeforeStarting();
        bool isReplay = State.Get<ModeGameRace>().IsReplay;
        this.HudReplay.SetActive(isReplay);
        // Uses the single-racer bar when there is no ghost and the two-racer bar otherwise.
        this.UpdateTextureHudTime((this.ghostRecord == null) ? this.TextureHudTimeSingle : this.TextureHudTime);
    }

    protected override void EnterCheckpoint(int totalScore, int bestScore)
    {
        base.EnterCheckpoint(totalScore, bestScore);
        if (this.ghostRecord != null)
        {
            // Red when the total is at or above the best, green only when strictly below. For
            // example, 41 against 40 shows red and 39 against 40 shows green.
            bool flag = totalScore >= bestScore;
            this.UpdateTextureHudTime((!flag) ? this.TextureHudTimeGreen : this.TextureHudTimeRed);
        }
    }

    protected override void EnterFinished()
    {
        base.EnterFinished();
        this.HudCameraButton.SetActive(false);
        if (this.ghostRecord != null)
        {
            // Same rule at the finish, applied to the total final times; equal times show red.
            bool flag = this.currentRacer.Session.TotalFinalTime() >= this.ghostRecord.TotalFinalTime();
            this.UpdateTextureHudTime((!flag) ? this.TextureHudTimeGreen : this.TextureHudTimeRed);
        }
    }

    protected override void EnterFocus()
    {
        base.EnterFocus();
        this.UpdateTextureHudTime(this.TextureHudTimeSingle);
    }

    protected override void EnterPreCheckpoint(int bestTime)
    {
        base.EnterPreCheckpoint(bestTime);
        this.UpdateTextureHudTime((this.ghostRecord == null) ? this.TextureHudTimeSingle : this.TextureHudTime);
    }

    protected override void EnterRacing()
    {
        base.EnterRacing();
        this.UpdateTextureHudTime(this.TextureHudRacing);
    }

    protected override void EnterStarting()
    {
        base.EnterStarting();
        // The camera button is hidden when there is no game mode or when the mode is the extreme
        // mini mode.
        this.HudCameraButton.SetActive(this.gameMode != null && this.gameMode.CurrentGameMode != GameMode.MINIMODE_EXTREME);
        this.UpdateTextureHudTime((this.ghostRecord == null) ? this.TextureHudTimeSingle : this.TextureHudTime);
    }

    public override void Initialize()
    {
        base.Initialize();
        // The base Hud works through these slots, so SetupHud must have created the elements
        // before Initialize runs.
        this.HudPlayer = this.HudPlayerTotalScoreBar;
        this.HudGhost = this.HudGhostTotalScoreBar;
        this.HudSpeed = this.HudSpeedGUIFloat;
        this.HudOnlineTime = this.HudOnlineTimeGUI;
        this.HudAdSpeed = this.HudAdSpeedGUI;
        this.HudMessage = this.HudMessageGUI;
        State state = State.Get<ModeGameRace>();
        this.TextureHudTime = (AssetBundleManager.LoadAssetForOwner(state, "Gui/Textures/Hud/HudTime.png") as Texture2D);
        this.TextureHudTimeSingle = (AssetBundleManager.LoadAssetForOwner(state, "Gui/Textures/Hud/HudTimeSingle.png") as Texture2D);
        this.TextureHudTimeRed = (AssetBundleManager.LoadAssetForOwner(state, "Gui/Textures/Hud/HudTimeRed.png") as Texture2D);
        this.TextureHudTimeGreen = (AssetBundleManager.LoadAssetForOwner(state, "Gui/Textures/Hud/HudTimeGreen.png") as Texture2D);
        this.TextureHudRacing = (AssetBundleManager.LoadAssetForOwner(state, "Gui/Textures/Hud/HudRacing.png") as Texture2D);
        this.TextureHudExtreme = (AssetBundleManager.LoadAssetForOwner(state, "Gui/Textures/Hud/HudExtreme.png") as Texture2D);
        // UpdateLayout must come before UpdateFontSizes, because font sizes are derived from the
        // scaleX and scaleY it sets.
        this.UpdateLayout();
        this.UpdateFontSizes();
        State.Get<StateIga>().RegisterState(this);
        // Registers with the ad state first and then refreshes the ad controls under this HUD's
        // root.
        State.Get<StateIga>().RefreshIgaControls(this.RootControl, this.GetAdsObject(), false);
    }

    public override void SetupHud()
    {
        this.HudSpeedGUIFloat = new MobileHud.HudElement("HudSpeed");
        this.HudPlayerTotalScoreBar = new MobileHud.HudElement("HudPlayer");
        this.HudGhostTotalScoreBar = new MobileHud.HudElement("HudGhost");
        this.HudOnlineTimeGUI = new MobileHud.HudElement("HudOnlineTime");
        this.HudReplay = new MobileHud.HudElement("HudReplay");
        this.HudCameraButton = new MobileHud.HudElement("ButtonCamera");
        this.SpeedText = new MobileHud.HudElement("SpeedText");
        this.HudAdSpeedGUI = new MobileHud.HudElement("HudSpeedAd");
        this.HudMessageGUI = new MobileHud.HudElement("HudMessage");
    }

    protected override void SetDeltaTimeText(string barText, bool player)
    {
        GUIText gUIText = this.HudGhostTotalScoreBar.Text;
        if (gUIText != null)
        {
            // Written into the ghost bar as ghost nickname, colon, padding, then the bar text.
            gUIText.text = this.ghostNickname + ":" + ((!player) ? this.rightPad : this.leftPad) + barText;
        }
    }

    protected override void SetDeltaText(string speedText)
    {
        GUIText gUIText = this.HudGhostTotalScoreBar.Text;
        if (gUIText)
        {
            gUIText.text = speedText;
        }
    }

    protected override void SetDistanceText(string speedText)
    {
        // After Initialize, HudSpeed and HudSpeedGUIFloat are the same element. The distance is
        // appended as a second line below the text SetSpeedText wrote, and nothing happens while
        // that element is inactive.
        if (!this.HudSpeed.IsActive())
        {
            return;
        }
        GUIText gUIText = this.HudSpeedGUIFloat.Text;
        gUIText.text = gUIText.text + "\n" + speedText;
    }

    protected override void SetSpeedText(string speedText)
    {
        this.HudSpeedGUIFloat.Text.text = speedText;
    }

    protected override void ShowMessage(string speedText)
    {
        base.ShowMessage(speedText);
        this.HudMessageGUI.Text.text = speedText;
        this.HudMessageGUI.SetActive(true);
    }

    protected override void SetElapsedText(string barText, bool player)
    {
        GUIText gUIText = this.HudPlayerTotalScoreBar.Text;
        // In extreme mode the player bar is cleared and left empty. Outside RACING, the nickname,
        // a colon and padding prefix the bar text; while racing only the bar text is shown.
        bool flag = this.gameMode != null && this.gameMode.CurrentGameMode == GameMode.MINIMODE_EXTREME;
        if (gUIText == null)
        {
            return;
        }
        bool flag2 = this.CurrentState != Hud.HudState.RACING;
        gUIText.text = string.Empty;
        if (flag)
        {
            return;
        }
        if (flag2)
        {
            gUIText.text = gUIText.text + this.playerNickname + ":" + ((!player) ? this.rightPad : this.leftPad);
        }
        gUIText.text += barText;
    }

    public override void OnStatusText(string statusText)
    {
        this.SpeedText.Text.text = statusText;
    }

    protected override void SetOnlineTimeText(string barText)
    {
        GUIText gUIText = this.HudOnlineTimeGUI.Text;
        if (gUIText)
        {
            gUIText.text = barText;
        }
    }

    protected override void UpdateDistance()
    {
        if (!this.HudSpeed.IsActive())
        {
            return;
        }
        base.UpdateDistance();
    }

    public override void UpdateOrdered()
    {
        base.UpdateOrdered();
        if (!this.hudActive)
        {
            return;
        }
        // In the editor the game view can be resized, so layout is rechecked every frame.
        // UpdateLayout returns early when the ratios are unchanged.
        if (Application.isEditor)
        {
            this.UpdateLayout();
        }
        // Requests an ad once, on the frame where the state changes from STARTING to RACING.
        if (this.previousState == Hud.HudState.STARTING && this.CurrentState == Hud.HudState.RACING)
        {
            State.Get<StateIga>().RequestAdForLocation(0);
        }
        this.previousState = this.CurrentState;
    }

    /// <summary>
    /// Returns at most one action per call, checked in order; while paused it always returns None.
    /// A click in the left fifth of the band from 0.8 to 1.0 of the screen height is the camera
    /// button, only while that button is visible. A click in the right half of the same band is
    /// Touch.
    /// </summary>
    public MobileHud.HudAction UpdateFinishedFlag()
    {
		if (!this.gameMode.IsPaused)
		{
    		if (Input.GetMouseButtonDown(0))
    		{
    			if (this.HudCameraButton.IsActive() && this.ButtonFarCameraCoord.Contains(RootNode.MousePosition))
    			{
    				return MobileHud.HudAction.CameraButton;
    			}
    			if (this.ButtonCameraCoord.Contains(RootNode.MousePosition))
    			{
    				return MobileHud.HudAction.Touch;
    			}
    		}
    		if (this.gameMode.IsReplay)
    		{
    			// replayInput is created in OnRaceEvent for replays. Update must run before the
    			// Faster and Slower flags are read.
    			this.replayInput.Update();
    			if (this.replayInput.FasterPressed)
    			{
    				return MobileHud.HudAction.ReplayNext;
    			}
    			if (this.replayInput.SlowerPressed)
    			{
    				return MobileHud.HudAction.ReplayPrevious;
    			}
    		}
    	}
    	return MobileHud.HudAction.None;
    }

    public override void OnHudSuspend()
    {
        base.OnHudSuspend();
        // Keeps the player bar visible while the HUD is suspended.
        this.HudPlayer.SetActive(true);
    }

    public void UpdateLayout()
    {
        // Reference resolution is 960x640. On a 1920x1080 screen, scaleX is 2.0 and scaleY is
        // 1.6875.
        float num = (float)Screen.width / 960f;
        float num2 = (float)Screen.height / 640f;
        if (this.scaleX == num && this.scaleY == num2)
        {
            return;
        }
        this.scaleX = num;
        this.scaleY = num2;
        // Tap areas in screen units, both covering the band from 0.8 to 1.0 of the height: the
        // right half for Touch and the left fifth for the camera button.
        this.ButtonCameraCoord = new Rect((float)Screen.width * 0.5f, (float)Screen.height * 0.8f, (float)Screen.width * 0.5f, (float)Screen.height * 0.2f);
        this.ButtonFarCameraCoord = new Rect(0f, (float)Screen.height * 0.8f, (float)Screen.width * 0.2f, (float)Screen.height * 0.2f);
        this.HudPlayerTotalScoreBar.ApplyScale(this.scaleX, this.scaleY);
        this.HudSpeedGUIFloat.ApplyScale(this.scaleX, this.scaleY);
        this.HudOnlineTimeGUI.ApplyScale(this.scaleX, this.scaleY);
        this.HudCameraButton.ApplyScale(this.scaleX, this.scaleY);
        this.HudReplay.ApplyScale(this.scaleX, this.scaleY);
        this.HudAdSpeedGUI.ApplyScale(this.scaleX, this.scaleY);
        this.HudMessageGUI.ApplyScale(this.scaleX, this.scaleY);
        if (this.inputViewPanel != null)
        {
            this.inputViewPanel.ApplyFade(this.scaleX, this.scaleY);
        }
        if (Application.isEditor)
        {
            this.UpdateFontSizes();
        }
    }

    public void UpdateFontSizes()
    {
        // Captured only once, so repeated calls in the editor always scale from the authored
        // spacing.
        if (this.baseLineSpacing < 0f)
        {
            this.baseLineSpacing = this.HudSpeedGUIFloat.Text.lineSpacing;
        }
        // Base size 18 scaled by width: at scaleX 0.5 this gives 9, and at 2.0 it gives 36.
        int num = 18;
        int num2 = (int)((float)num * this.scaleX);
        int num3 = (int)((float)num * this.scaleX);
        this.HudPlayerTotalScoreBar.Text.fontSize = num2;
        this.HudGhostTotalScoreBar.Text.fontSize = num2;
        this.HudOnlineTimeGUI.Text.fontSize = num2;
        this.HudMessageGUI.Text.fontSize = num2;
        this.HudSpeedGUIFloat.Text.fontSize = num3;
        // The status text is never scaled above 18: it shrinks on small screens but stays at 18
        // when scaleX is 1 or more.
        int num4 = (int)((float)num * ((this.scaleX >= 1f) ? 1f : this.scaleX));
        this.SpeedText.Text.fontSize = num4;
        // Spacing becomes base + base*(1 - scaleX) + base*(scaleY - 1). With base 1, scaleX 2 and
        // scaleY 1.6875, that is 1 - 1 + 0.6875 = 0.6875.
        float num5 = this.baseLineSpacing * (this.scaleX - 1f) * -1f;
        float num6 = this.baseLineSpacing * (this.scaleY - 1f);
        this.HudSpeedGUIFloat.Text.lineSpacing = this.baseLineSpacing + num5 + num6;
    }

    private void UpdateTextureHudTime(Texture2D texture)
    {
        // Does nothing when the player bar has no texture or in batch mode. In the extreme mini
        // mode the extreme texture is used whatever argument is passed.
        if (this.HudPlayerTotalScoreBar.Texture != null && !Global.IsBatchMode())
        {
            if (this.gameMode != null && this.gameMode.CurrentGameMode == GameMode.MINIMODE_EXTREME)
            {
                this.HudPlayerTotalScoreBar.Texture.texture = this.TextureHudExtreme;
            }
            else
            {
                this.HudPlayerTotalScoreBar.Texture.texture = texture;
            }
        }
    }

    /// <summary>
    /// Wraps a scene object found by name, with its first child text and texture. IsActive and
    /// SetActive dereference root, so an object with that name must exist.
    /// </summary>
    public class HudElement : Hud.HudComponent
    {
        public GUITexture Texture;

        /// <summary>
        /// The authored pixel inset, captured once, so ApplyScale always scales from the original
        /// size and never from an already scaled one.
        /// </summary>
        public Rect originalInset;

        public string name;

        public GameObject root;

        public GUIText Text;

        public HudElement(string viewName)
        {
            this.name = viewName;
            this.root = GameObject.Find(viewName);
            if (this.root != null)
            {
                this.Text = this.root.GetComponentInChildren<GUIText>();
                this.Texture = this.root.GetComponentInChildren<GUITexture>();
                if (this.Texture != null)
                {
                    this.originalInset = this.Texture.pixelInset;
                }
            }
        }

        public override bool IsActive()
        {
            return this.root.activeSelf;
        }

        public override void SetActive(bool visibility)
        {
            this.root.SetActive(visibility);
        }

        /// <summary>
        /// Scales the authored size, then places the inset by the texture's viewport x. By default
        /// it extends left of and below the anchor. At x 0.5 it is centered, extending up from the
        /// bottom edge when y is 0 and below the anchor otherwise. At x 0 it extends right and
        /// below. Example: a 100x50 inset at scale 2 and 1.5 becomes 200x75.
        /// </summary>
        public void ApplyScale(float scaleViewportX, float scaleViewportY)
        {
            if (this.Texture != null)
            {
                float num = this.originalInset.width * scaleViewportX;
                float num2 = this.originalInset.height * scaleViewportY;
                this.Texture.pixelInset = new Rect(-num, -num2, num, num2);
                if (this.Texture.transform.position.x == 0.5f)
                {
                    float num3 = (this.Texture.transform.position.y != 0f) ? (-num2) : 0f;
                    this.Texture.pixelInset = new Rect(-num * 0.5f, num3, num, num2);
                }
                else if (this.Texture.transform.position.x == 0f)
                {
                    this.Texture.pixelInset = new Rect(0f, -num2, num, num2);
                }
            }
        }
    }

    public enum HudAction
    {
        None,
        Touch,
        CameraButton,
        ReplayNext,
        ReplayPrevious
    }
}
