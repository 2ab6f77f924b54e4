using Magic.Game;
using UnityEngine;

using Magic.Gui.Unity;
using Magic.Gui.Unity.Controls;

using Magic.Gui.Unity.Reader;
using App.Core;

/// <summary>
/// shows error messages
/// </summary>
public class StateError : State
{
    #region Fileds
    /// <summary>
    /// button exit
    /// </summary>
    public Magic.Gui.Unity.Controls.Button ButtonOk;

    /// <summary>
    /// menu bar state
    /// </summary>
    public Magic.Gui.Unity.Controls.Canvas CanvasMenuBar;

    /// <summary>
    /// control with the error text
    /// </summary>
    public Magic.Gui.Unity.Controls.Text Text;
    #endregion

    #region Methodes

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
        // Here the modal flag is set before the layout loads and base.Enter runs last, after the
        // button is wired.
        this.IsModal = true;
        // Subclasses can load another layout by overriding GuiName. That layout must still provide
        // ButtonOk.
        Enter((GuiLayout)GuiReader.LoadGui(this, GuiName(), null));
        State.Get<MenuBarManager>().Register(this);

        this.ButtonOk.OnClick = OnClickOkButton;
        
        base.Enter();
    }

    /// <summary>
    /// return false to instantiate this state every time it was removed from state machine
    /// otherwise return true to reenter this state
    /// </summary>
    public override void ReEnter(ref bool result)
    {
        // Always true, so the same instance is re-entered instead of being recreated.
        result = true;
    }

    /// <summary>
    /// ok button clicked
    /// </summary>
    protected virtual void OnOk()
    {
        this.LeaveState();
    }

    /// <summary>
    /// name of the gui to load
    /// </summary>
    protected virtual string GuiName()
    {
        return "StateError";
    }

    /// <summary>
    /// ok button pressed
    /// </summary>
    /// <param name="sender">
    /// A <see cref="Button"/>
    /// </param>
    private void OnClickOkButton(Button sender)
    {
        this.OnOk();
    }
    #endregion
}
