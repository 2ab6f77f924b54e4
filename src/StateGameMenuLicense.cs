using App.Core;
using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;
using Networking;

/// <summary>
/// Zeigt die Lizenz während des Spielstarts an.
/// </summary>
public class StateGameMenuLicense : State
{
    /// <summary>
    /// Der "Akzeptieren"-Knopf.
    /// </summary>
    public Button ButtonOk;

    /// <summary>
    /// Die Ansicht für den Seiteninhalt.
    /// </summary>
    public Canvas CanvasContent;

    /// <summary>
    /// Das Textsteuerelement.
    /// </summary>
    public Canvas CanvasText;

    /// <summary>
    /// Der Animator, mit dem der Lizenztext verschoben wird.
    /// </summary>
    private MomentumSwipeAnimator mSwipeAnimator;

    public override void OnExit()
    {
        State.GetManager<MenuBarManager>().ShowLast(this);
        base.OnExit();
    }

    public override void Enter()
    {
        base.Enter();
        // A missing or empty license text skips the screen without setting AcceptedLicense.
        string text = StringTable.TranslateWithFallback("StateGameMenuLicense.TextLicense", string.Empty);
        if (string.IsNullOrEmpty(text))
        {
            this.Finish();
            return;
        }
        bool standalone = Global.CurrentPlatform() == ApplicationPlatform.STANDALONE;
        // Standalone builds skip the license unless the debug feature is enabled, again without
        // recording acceptance.
        if (standalone && !Global.IsDebugFeatureEnabled())
        {
            this.Finish();
            return;
        }
        // The screen is modal and registered with the menu bar; OnExit restores the menu bar
        // through ShowLast.
        this.IsModal = true;
        State.GetManager<MenuBarManager>().Register(this);
        this.Initialize(GuiReader.LoadGui(this, "StateGameMenuLicense", null));
        // The swipe animator is reactivated on every layout pass of the root control.
        this.RootControl.LayoutCallback = this.RefreshLicense;
        this.mSwipeAnimator = new MomentumSwipeAnimator(this.CanvasText, SwipeAnimatorBase.SwipeAxis.Vertical);
        this.ButtonOk.OnClick = this.OnClickButton;
    }

    public override void UpdateOrdered()
    {
        base.UpdateOrdered();
        // Swipe input is only processed while the content is visible and no other modal state
        // disables this one.
        if (this.mSwipeAnimator != null && this.CanvasContent != null && this.CanvasContent.Visible && !this.IsDisabledByModalState)
        {
            this.mSwipeAnimator.Update();
        }
    }

    /// <summary>
    /// Verarbeitet die Quittierung des Hinweises.
    /// </summary>
    private void AcceptWarning()
    {
        // Acceptance is set and saved before Finish, so it is persisted before the next state
        // starts.
        XmlGameUserConfig userConfig = (XmlGameUserConfig)State.GetManager<UserConfigManager>().Config;
        // zustimmung zur lizenz speichern
        userConfig.AcceptedLicense = true;
        State.GetManager<UserConfigManager>().SaveConfig();
        // starten
        this.Finish();
    }

    /// <summary>
    /// Wird aufgerufen, wenn Bedienelemente aktualisiert werden.
    /// </summary>
    protected void RefreshLicense()
    {
        this.mSwipeAnimator.Activate();
    }

    /// <summary>
    /// Wird aufgerufen, wenn der Spieler auf den Knopf klickt/tippt.
    /// </summary>
    private void OnClickButton(Button button)
    {
        this.AcceptWarning();
    }
}
