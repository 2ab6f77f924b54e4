using Magic.Game;
using Magic.Gui.Unity;
using Magic.Gui.Unity.Controls;

using Magic.Gui.Unity.Reader;
using App.Core;

/// <summary>
/// asks the user to confirm or cancel
/// </summary>
public class StateConfirm : State
{
    #region Fileds

    /// <summary>
    /// background image
    /// </summary>
    [OptionalField()]
    public Magic.Gui.Unity.Controls.Image ImageBackground;

    /// <summary>
    /// Cancel Button
    /// </summary>
    public Magic.Gui.Unity.Controls.Button ButtonCancel;

    /// <summary>
    /// Ok Button
    /// </summary>
    public Magic.Gui.Unity.Controls.Button ButtonOk;

    /// <summary>
    /// the message text
    /// </summary>
    public Magic.Gui.Unity.Controls.Text Text;

    /// <summary>
    /// true if the Ok button was pressed
    /// </summary>
    private bool confirmed;

    #endregion

    #region Methodes

    /// <summary>
    /// Get's a flag indicating whether the user confirmed the state or not.
    /// </summary>
    public bool Confirmed
    {
        get
        {
            return confirmed;
        }
        private set
        {
            confirmed = value;
        }
    }

    /// <summary>
    /// Leave.
    /// </summary>
    public override void Leave()
    {        
        // Pairs with the Register call in Enter, so the menu bar is handed back before the base
        // leave runs.
        State.Get<MenuBarManager>().ShowLast(this);
        base.Leave();
    }

    /// <summary>
    /// Enter state.
    /// </summary>
    public override void Enter()
    {
        base.Enter();

        // The layout binds ButtonOk and ButtonCancel, so it must load before the buttons are wired
        // below.
        Enter((GuiLayout)GuiReader.LoadGui(this, "StateConfirm", null));
        State.Get<MenuBarManager>().Register(this);
        
        // Both buttons share one handler, which tells them apart by reference.
        this.ButtonOk.OnClick = OnButtonClick;
        this.ButtonCancel.OnClick = OnButtonClick;

        this.IsModal = true;
    }

    /// <summary>
    /// Button clicked
    /// </summary>
    /// <param name="sender">
    /// A <see cref="Button"/>
    /// </param>
    private void OnButtonClick(Button sender)
    {
        // Any sender other than ButtonOk, Cancel included, counts as not confirmed.
        Confirmed = (sender == this.ButtonOk);

        this.LeaveState();
    }

    #endregion
}
