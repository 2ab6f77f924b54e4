/*
 * Offers the full version. Cancel closes the screen, and Store opens a store link in Unity's
 * Application.OpenURL. The menu bar is registered on show and its previous state restored on hide.
 */
using System;
using App.Core;

public class StateGameMenuFullVersion : State
{
    public Magic.Gui.Unity.Controls.Button ButtonCancel;
    public Magic.Gui.Unity.Controls.Button ButtonStore;

    public override void OnHide()
    {
        Get<MenuBarManager>().ShowLast(this);
        base.OnHide();
    }

    public override void OnShow()
    {
        base.OnShow();

        Get<MenuBarManager>().Register(this);

        SetLayout(Magic.Gui.Unity.Reader.GuiReader.LoadGui(this, "StateGameMenuFullVersion", null));

        ButtonCancel.OnClick = OnCancelClicked;
        ButtonStore.OnClick = OnStoreClicked;
    }

    /// <summary>
    /// Fills the translated UpdateFullVersionUrl template, replacing %bundleId% with the package's
    /// product identifier and %platform% with the build target's enum name.
    /// </summary>
    private void OpenStore()
    {
        string url_txt = "UpdateFullVersionUrl";
        string url = StringTable.Translate(url_txt);
        url = url.Replace("%bundleId%", Get<ApplicationArguments>().Package.ProductIdentifier);
        url = url.Replace("%platform%", Enum.GetName(typeof(MagicBuildTarget), Global.BuildTarget()));

        Global.LogCategoryInfo(LogCat.WEB, "opening " + url_txt + " " + url, null);
        UnityEngine.Application.OpenURL(url);
    }

    private void OnCancelClicked(Magic.Gui.Unity.Controls.Button button)
    {
        Close();
    }

    private void OnStoreClicked(Magic.Gui.Unity.Controls.Button button)
    {
        OpenStore();
    }
}
