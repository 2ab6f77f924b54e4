/*
 * Asks the player to confirm quitting through a confirm child state, then quits the application
 * when confirmed and returns to the previous state otherwise.
 */
using App.Core;
using Magic.Gui.Unity.Controls;

public class StateMenuExit : State
{
    #region ImplicitElements
    public override void OnShow()
    {
        base.OnShow();
        OpenState<StateConfirm>().Text.SetCaption(StringTable.Translate("StateMenuExit.Text"));
    }

    public override void OnChildChanged(ControlNode child)
    {
        base.OnChildChanged(child);
        if (child is StateConfirm)
        {
            var confirm = child as StateConfirm;
            if (confirm.Confirmed)
            {
                Global.Quit();
            }
            else
            {
                GotoPreviousState();
            }
        }
    }
    #endregion
}
