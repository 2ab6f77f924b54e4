/*
 * Lets the player browse the control schemes as horizontally swipeable pages and tune tilt
 * steering. Initialize builds one page per scheme and hooks up the swipe animator and the cam-tilt
 * toggle. It also registers UpdateSwipePositions as the layout callback that places the pages and
 * picks the current scheme. Swipes and toggles end in SchemeSwipe, which sets targets that
 * UpdateOrdered animates each frame: the rocking car image and the fading tilt-only controls.
 * Deactivate saves the scheme settings, may notify the HUD, and drops the page list.
 */
using Client;
using System.Collections.Generic;
using UnityEngine;
using Magic.Gui.Unity;
using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;
using App.Configuration;
using App.Controls;
using App.Core;
using Achievements3;
using Networking;
using RaceControls;
using Canvas = Magic.Gui.Unity.Controls.Canvas;

public class StateGameMobileRaceControls : State
{
    public Canvas CanvasCamTilt;
    public Canvas CanvasContent;
    public Canvas CanvasSensitivity;
    public Canvas CanvasSwipe;
    public Canvas CanvasSwipeContent;
    /// <summary>
    /// Because SwipeUnit is a struct, this holds a copy of the list entry, but its Canvas, Image
    /// and Scheme fields refer to the same objects.
    /// </summary>
    public SwipeUnit CurrentSwipeUnit;
    public Slider SliderSensitivity;
    public Image ImageDots;
    public Canvas CanvasDots;

    public ToggleButton mButtonCamTilt;

    private bool camTilt;

    /// <summary>
    /// Only the cam-tilt toggle flips this, and only while a tilt steering page is shown.
    /// </summary>
    public bool CamTilt { get { return this.camTilt; } }

    private const float CAM_TILT_DURATION = 0.3f;
    private const float TILT_ANGLE = 20f;
    private const float TILT_DURATION = 0.8f;

    private List<SwipeUnit> swipeUnits;

    public List<SwipeUnit> SwipeUnits { get { return this.swipeUnits; } }

    private ModeGameRace game;
    private ControlSchemeManager scheme;
    private XmlDictionary<string> controls;

    /// <summary>
    /// Read from the profile's OnlineSaved value; an unset value counts as false.
    /// </summary>
    private bool _stateSavingEnabled;

    private SwipeAnimator mUnitySwipe;

    // CAM TILT
    private float camTiltSmooth;
    /// <summary>
    /// Fade target: 1 for tilt steering pages, 0 otherwise. camTiltSmooth holds the current fade
    /// level and eases toward it.
    /// </summary>
    private float oldCamTiltSmooth;

    // CAR TILT
    private float carTilt;
    private bool reverseCarTilt;
    private float lastFrameAt;
    private bool tilt;

    public class ControlsClosedNotice { }

    public override void Deactivate()
    {
        if (this.game.LiveControls != null)
        {
            // SaveSettings returns a flag; only when it is true does the HUD get the reset scheme
            // and a ControlsClosedNotice go out.
            var accelToggleRequested = this.scheme.SaveSettings();
            if (accelToggleRequested)
            {
                State.Get<Hud>().OnRaceEvent(this.scheme.ResetSent());
                ControlNode.Broadcast(new ControlsClosedNotice(), true);
            }

            if (this._stateSavingEnabled)
            {
                // The stored value is the inverse of that flag, and it is written only when saving
                // was already enabled at Initialize.
                this.controls.OnlineSaved = (NullableValue<bool>) !accelToggleRequested;
            }
        }
        // The list is nulled here, so Initialize must rebuild it before this state is used again.
        this.swipeUnits.Clear();
        this.swipeUnits = null;

        base.Deactivate();
    }

    public override void Initialize()
    {
        base.Initialize();
        this.game = State.Get<ModeGameRace>();
        this.scheme = this.game.LiveControls as ControlSchemeManager;
        this.controls = State.Get<ProfileManager>().CurrentProfile.Controls;
        this._stateSavingEnabled = this.controls.OnlineSaved.HasValue() ? this.controls.OnlineSaved.GetRawValue() : false;

        this.MapLayoutRootToParent(GuiReader.LoadGui(this, "StateGameRaceControls", null));
        // Each time the root lays out, UpdateSwipePositions repositions the pages and reselects
        // the current scheme.
        this.RootControl.LayoutCallback = this.UpdateSwipePositions;
        this.mButtonCamTilt = new ToggleButton(this.CanvasCamTilt, this.ButtonCamTiltOnToggled);

        this.CanvasSensitivity.Visible = this.CanvasCamTilt.Visible = false;

        this.camTiltSmooth = 0;

        // The pages must exist before the swipe animator is built over CanvasSwipe.
        this.BuildLayoutForSchemes();

        this.mUnitySwipe = new SwipeAnimator(this.CanvasSwipe,
                                             SwipeAnimatorBase.SwipeAxis.Horizontal,
                                             SwipeAnimator.SnapAlignment.Middle);
        this.mUnitySwipe.IndexChanged = this.OnSwipe;
        this.mUnitySwipe.ItemSelected = this.OnTapped;

        this.reverseCarTilt = false;
        this.carTilt = 0.5f;
        this.lastFrameAt = -1;

        this.camTilt = this.scheme.IsCameraTilted();
        this.mButtonCamTilt.SetOn(this.camTilt);

        this.SliderSensitivity.ValueChanged = this.SliderSensitivityOnChange;
    }

    public override void UpdateOrdered()
    {
        base.UpdateOrdered();

        // The swipe tracks input only while the content is visible and no modal state covers this
        // one.
        if (this.mUnitySwipe != null && this.CanvasContent != null && this.CanvasContent.Visible && !this.IsDisabledByModalState)
        {

            this.mUnitySwipe.Update();
        }

        if (this.lastFrameAt < 0)
        {
            this.lastFrameAt = Global.AppTimeSeconds();
        }

        // On the first frame the delta is zero, because lastFrameAt was just set.
        var deltaTime = Global.AppTimeSeconds() - this.lastFrameAt;
        this.lastFrameAt = Global.AppTimeSeconds();

        this.UpdateTilt(deltaTime);
        this.UpdateCamTilt(deltaTime);
    }

    private void OnSwipe(int endAt, int begunAt)
    {
        // The current unit is recorded even when the swipe ends on its starting page; the scheme
        // UI refreshes only on a real page change.
        this.CurrentSwipeUnit = this.SwipeUnits[endAt];
        if (endAt == begunAt)
        {
            return;
        }
        this.SchemeSwipe();
    }

    private void OnTapped(Control control, Vector2 position)
    {
        if (control != null)
        {
            ControlNode.Broadcast(new ReturnState(), true);
        }
    }

    private void SliderSensitivityOnChange(Slider slider)
    {
        this.SetSensitivity();
    }

    private void BuildLayoutForSchemes()
    {
        // Builds one page per scheme: the hidden CanvasControl template is cloned, given the id
        // "Content" plus the scheme name and that scheme's texture, and paired with a clone of the
        // scheme.
        this.swipeUnits = new List<SwipeUnit>();
        Control rootControl = this.RootControl;
        Canvas canvasDayContent = rootControl.GetControlById<Canvas>("CanvasControl");
        canvasDayContent.Visible = false;
        foreach (PedalInput scheme in this.scheme.Schemes())
        {
            Canvas canvasData = (Canvas) canvasDayContent.Clone(true);
            this.CanvasSwipeContent.AddChild(canvasData);
            canvasData.Visible = true;
            canvasData.SetId("Content" + scheme.name);
            Image imageData = canvasData.GetControlById<Image>("ImageControls");
            imageData.SetTexture(AssetBundleManager.LoadAssetForOwner(this, "Gui/Textures/Scheme_" + scheme.name + ".png") as Texture2D);

            SwipeUnit swipeUnit = new SwipeUnit();
            swipeUnit.Scheme = (PedalInput) scheme.Clone();
            swipeUnit.SchemeName = scheme.name;
            swipeUnit.Canvas = canvasData;
            swipeUnit.Canvas.Visible = true;
            swipeUnit.Image = imageData;
            this.SwipeUnits.Add(swipeUnit);
        }

        Rect rect = this.ImageDots.GetTextureCoords();
        // The dot strip uses a tenth of its texture per scheme, capped at the whole texture; for
        // example, 4 schemes use 0.4 of it.
        rect.width = Mathf.Clamp01(this.swipeUnits.Count * 0.1f);
        this.ImageDots.SetTextureCoords(rect);
    }

    protected void UpdateSwipePositions()
    {
        // The first page is the fallback when no index matches the live scheme, so at least one
        // page must exist.
        SwipeUnit mSwipeUnit = this.SwipeUnits[0];
        for (int a = 0; a < this.SwipeUnits.Count; ++a)
        {
            SwipeUnit s = this.SwipeUnits[a];
            // Pages sit side by side by index; with 200-wide pages they land at x = 0, 200 and
            // 400.
            s.Canvas.SetX(a * s.Canvas.GetBounds().width);
            if (a == this.scheme.CurrentSchemeIndex())
            {
                mSwipeUnit = this.SwipeUnits[a];
            }
        }

        // Centres the cropped dot strip: with a 0.4 crop and a 100-wide image, the offset is 100 ×
        // 0.6 × 0.5 = 30.
        float posX = this.ImageDots.GetBounds().width * (1 - this.ImageDots.GetTextureCoords().width) * 0.5f;
        CanvasDots.SetX(CanvasDots.GetBounds().xMin + posX);

        this.mUnitySwipe.Activate();

        bool isScheme = mSwipeUnit.Scheme is TiltSteering;
        this.CanvasSensitivity.Visible = this.CanvasCamTilt.Visible = isScheme;
        // Snaps the fade straight to its end value for the selected page, without animating.
        this.camTiltSmooth = isScheme ? 1 : 0;

        this.mUnitySwipe.GetItemSize(mSwipeUnit.Canvas);

        SchemeSwipe();
    }

    private void UpdateCamTilt(float deltaTime)
    {
        bool shouldAnimateCamTilt = (this.oldCamTiltSmooth != this.camTiltSmooth);
        if (shouldAnimateCamTilt)
        {
            // Steps toward the target, up when the target is larger and down otherwise. With
            // CAM_TILT_DURATION 0.3 and deltaTime 0.1, the fade moves about 0.33, so a full fade
            // takes 0.3 seconds.
            var direction = this.oldCamTiltSmooth > this.camTiltSmooth ? 1 : -1;
            float newValue = this.camTiltSmooth + deltaTime / CAM_TILT_DURATION * direction;
            this.camTiltSmooth = Mathf.Clamp(newValue, 0, 1);

            this.mButtonCamTilt.SetOpacity(this.camTiltSmooth);
            // The fade value becomes the alpha of the sensitivity panel and all its children.
            SetAlpha(this.CanvasSensitivity, this.camTiltSmooth);
        }
    }

    private void UpdateTilt(float deltaTime)
    {
        if (this.tilt)
        {
            // The image reverses at ±1 and is drawn at up to ±20 degrees, moving 1/0.8 tilt units
            // per second.
            if (this.carTilt == 1 || this.carTilt == -1)
            {
                this.reverseCarTilt = !this.reverseCarTilt;
            }

            float newTilt = this.carTilt + deltaTime / TILT_DURATION * (this.reverseCarTilt ? -1 : 1);
            this.carTilt = Mathf.Clamp(newTilt, -1, 1);

            this.CurrentSwipeUnit.Image.SetRotationDegrees(this.carTilt * TILT_ANGLE, true);
        }
    }

    private void ToggleCamTilt()
    {
        if (this.CurrentSwipeUnit.Scheme is TiltSteering)
        {
            this.camTilt = !this.camTilt;
            this.SchemeSwipe();
        }
    }

    private void SchemeSwipe()
    {
        var controlScheme = CurrentSwipeUnit.Scheme;
        // Setting the target here lets UpdateCamTilt fade the tilt-only controls in or out over
        // the next frames.
        this.oldCamTiltSmooth = (controlScheme is TiltSteering) ? 1 : 0;

        if (controlScheme is TiltSteering)
        {
            // The slider is loaded from the scheme's HasBrake() value.
            this.SliderSensitivity.Value = ((TiltSteering) controlScheme).HasBrake();

            this.tilt = true;
        }
        else
        {
            this.tilt = false;
            // Non-tilt schemes stop rocking and their image is reset upright.
            this.CurrentSwipeUnit.Image.SetRotationDegrees(0, true);
        }
    }

    private void ButtonCamTiltOnToggled()
    {
        this.ToggleCamTilt();
    }

    private void SetSensitivity()
    {
        // Only tilt steering takes a sensitivity, and the value goes to the scheme held by the
        // current page.
        var controlScheme = this.CurrentSwipeUnit.Scheme;
        if (controlScheme is TiltSteering)
        {
            ((TiltSteering) controlScheme).SetSensitivity(this.SliderSensitivity.Value);
        }
    }

    private void SetAlpha(Control control, float value)
    {
        control.Tint.a = value;
        // Recursing keeps one alpha across the whole subtree; any value above 0 keeps a control
        // visible, and 0 hides it.
        control.Visible = value > 0;

        foreach (Control child in control.GetChildren())
        {
            this.SetAlpha(child, value);
        }
    }

    public struct SwipeUnit
    {
        public Canvas Canvas;
        public Image Image;
        public string SchemeName;
        public int Order;
        public PedalInput Scheme;
    }
}
