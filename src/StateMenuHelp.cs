/*
 * Shows the help GUI and hides the mode menu's help button while it is visible, restoring the
 * button on hide.
 */
using Magic.Gui.Unity.Reader;

public class StateMenuHelp : State
{
    #region ImplicitElements
    public override void OnHide()
    {
        Get<ModeMenu>().SetHelpButtonVisible(true);
        base.OnHide();
    }

    public override void OnShow()
    {
        base.OnShow();
        Initialize(GuiReader.LoadGui(this, "StateMenuHelp", null));
        Get<ModeMenu>().SetHelpButtonVisible(false);
    }
    #endregion
}
