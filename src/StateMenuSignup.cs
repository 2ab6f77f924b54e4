using System.Collections.Generic;

using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;

/// <summary>
/// Modal signup choice. Back cancels, Register goes through the terms state, and Login goes to the
/// login state.
/// </summary>
public class StateMenuSignup : State
{
    /// <summary>
    /// Determines if registration has been cancelled.
    /// </summary>
    public bool Cancelled;

    /// <summary>
    /// The button back
    /// </summary>
    public Button ButtonBack;

    /// <summary>
    /// The button login
    /// </summary>
    [OptionalField(new MagicPlatform[] { })]
    public Button ButtonLogin;

    /// <summary>
    /// The button register
    /// </summary>
    [OptionalField(new MagicPlatform[] { })]
    public Button ButtonRegister;

    /// <summary>
    /// this method is called prior to our state removal to be able to introduce any operation.
    /// </summary>
    public override void Leave()
    {
        State.Get<MenuBarManager>().ShowLast(this);
        base.Leave();
    }

    /// <summary>
    /// Handles the state's activation.
    /// </summary>
    public override void Initialize()
    {
        this.IsModal = true;
        // Reset on every initialize so that an earlier back press does not read as a cancel.
        this.Cancelled = false;  // reset

        State.Get<MenuBarManager>().Register(this);

        this.SetRootControl(GuiReader.LoadGui(this, "StateMenuSignup", this.GetExtraLayoutNames()));
        this.ButtonBack.OnClick = this.onBack;
        // Both optional buttons must exist for either to get a handler. A layout with only one of
        // them leaves it without a click action.
        if (this.ButtonRegister != null && this.ButtonLogin != null)
        {
            this.ButtonRegister.OnClick = this.onRegisterPressed;
            this.ButtonLogin.OnClick = this.onLoginPressed;
        }
    }

    /// <summary>
    /// Gets the list passed to the GUI reader when loading the layout.
    /// </summary>
    /// <returns>the listing.</returns>
    protected virtual List<string> GetExtraLayoutNames()
    {
        // Subclasses return extra layout names; the base adds none.
        return new List<string>();
    }

    /// <summary>
    /// Will be called when ButtonBack has been clicked.
    /// </summary>
    /// <param name="aButton">The sender.</param>
    private void onBack(Button aButton)
    {
        // Set before deactivating so that whoever hears this state leave sees the cancel.
        this.Cancelled = true;
        this.deactivate();
    }

    /// <summary>
    /// Will be called when ButtonRegister has been clicked.
    /// </summary>
    /// <param name="aButton">The sender button.</param>
    private void onRegisterPressed(Button aButton)
    {
        // Reset before switching so that the terms state starts unchanged.
        State.Get<StateMenuAgb>().AgbChanged = false;
        this.switchToState<StateMenuAgb>();
    }

    /// <summary>
    /// Will be called when ButtonLogin has been clicked.
    /// </summary>
    /// <param name="aButton">The sender button.</param>
    private void onLoginPressed(Button aButton)
    {
        this.switchToState<StateMenuLogin>();
    }
}
