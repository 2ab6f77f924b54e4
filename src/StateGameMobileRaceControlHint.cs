/*
 * Shows a picture of the active control scheme before a race and, for tilt steering, rocks it back
 * and forth. Initialize loads the scheme texture when the user config allows the hint and live
 * controls exist; otherwise it hides the canvas. UpdateOrdered then advances the rocking from the
 * elapsed app time each frame.
 */
using UnityEngine;
using Magic.Gui.Unity;
using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;
using App.Controls;
using App.Core;
using RaceControls;
using Canvas = Magic.Gui.Unity.Controls.Canvas;

public class StateGameMobileRaceControlHint : State
{
    private const float TILT_ANGLE = 20f;
    private const float TILT_DURATION = 0.8f;

    public Image ImageControls;
    public Canvas CanvasControls;

    /// <summary>
    /// Tilt runs from -1 to 1 and is drawn at tilt × TILT_ANGLE degrees; it starts at 0.5, which is
    /// 10 degrees.
    /// </summary>
    private float tilt;
    private bool reverseTilt;

    private bool tilting;

    private float lastFrameAt;

    public override void Initialize()
    {
        base.Initialize();

        this.reverseTilt = false;
        this.tilt = 0.5f;
        // -1 marks that no frame has been timed yet, so the first update measures a delta of zero.
        this.lastFrameAt = -1;

        this.MapLayoutRootToParent(GuiReader.LoadGui(this, "StateGameRaceControlHint", null));
        var race = State.Get<ModeGameRace>();
        var userConfig = (XmlGameUserConfig) State.Get<UserConfigManager>().Config;
        if (userConfig.ShowControlHint && race.LiveControls != null)
        {
            PedalInput scheme = ((ControlSchemeManager) race.LiveControls).ResetSent();
            // The texture path comes from the scheme name: a scheme named X loads
            // Gui/Textures/Scheme_X.png.
            var texture = AssetBundleManager.LoadAssetForOwner(this, "Gui/Textures/Scheme_" + scheme.name + ".png") as Texture2D;
            this.ImageControls.SetTexture(texture);

            if (scheme is TiltSteering)
            {
                this.tilting = true;
            }
            else
            {
                this.tilting = false;
                this.ImageControls.SetRotationDegrees(0, true);
            }
        }
        else
        {
            this.CanvasControls.Visible = false;
        }
    }

    public override void UpdateOrdered()
    {
        base.UpdateOrdered();

        if (this.lastFrameAt < 0)
        {
            this.lastFrameAt = Global.AppTimeSeconds();
        }

        float deltaTime = Global.AppTimeSeconds() - this.lastFrameAt;
        this.lastFrameAt = Global.AppTimeSeconds();

        if (this.tilting)
        {
            // Direction flips only once the clamp has pinned tilt exactly at an end. A sweep from
            // -1 to 1 covers 2 units at 1/0.8 per second, so it takes 1.6 seconds.
            if (this.tilt == 1 || tilt == -1)
            {
                this.reverseTilt = !this.reverseTilt;
            }

            // Example: at tilt 0.5, going up, with deltaTime 0.08, newTilt = 0.5 + 0.08/0.8 = 0.6,
            // drawn at 12 degrees.
            float newTilt = this.tilt + deltaTime / TILT_DURATION * (this.reverseTilt ? -1 : 1);
            this.tilt = Mathf.Clamp(newTilt, -1, 1);

            this.ImageControls.SetRotationDegrees(this.tilt * TILT_ANGLE, true);
        }
    }
}
