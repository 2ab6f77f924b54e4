/*
 * Shows the base edition chooser only when the settings list no editions or just one. With two or
 * more, it skips base.OnShow and logs a warning instead.
 */
using App.Core;

public class StateGameEditionChooser : StateGameEditionChooserBase
{
    public Magic.Gui.Unity.Controls.Button ButtonAt;
    public Magic.Gui.Unity.Controls.Button ButtonDe;

    public override void OnShow()
    {
        var settings = (XmlGameSettings)State.Get<GameArgumentsBase>().GameSettings;
        var editions = settings.Editions;
        if (editions == null || editions.Length <= 1)
        {
            base.OnShow();
            return;
        }
        Global.LogCategoryWarning(LogCat.DEFAULT, "Edition Chooser not supported", null);
    }
}
