/*
 * Shows a modal terms page that the player must accept before moving on to registration. The text
 * pages come from string-table entries and are paged with More and Less when the layout has them;
 * an optional canvas scrolls with a momentum animator that is activated after layout. Accept
 * toggles Next along with the accepted and declined images, and an optional Save copies a file
 * named in the string table to the desktop.
 */
using System;
using System.Collections.Generic;
using App.Core;
using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;
using Networking;

public class StateMenuAgb : State
{
    [OptionalField(new MagicPlatform[] {})]
    public Button ButtonLess;

    [OptionalField(new MagicPlatform[] {})]
    public Button ButtonMore;

    [OptionalField(new MagicPlatform[] {})]
    public Label LabelPages;

    [OptionalField(new MagicPlatform[] {})]
    public Button ButtonSave;

    [OptionalField(new MagicPlatform[] {})]
    public Canvas CanvasText;

    public Canvas CanvasContent;

    public Button ButtonAccept;

    public Button ButtonBack;

    public Button ButtonNext;

    public Image ImageAccepted;

    public Image ImageDeclined;

    public Text Text;

    public bool AgbChanged;

    private MomentumSwipeAnimator m_scrolly;

    private int m_currentIndex;

    private List<KeyValuePair<string, string>> m_entries;


    #region ImplicitElements
    public override void OnHide()
    {
        Get<MenuBarManager>().ShowLast(this);
        base.OnHide();
    }

    public override void OnShow()
    {
        base.OnShow();
        Get<MenuBarManager>().Register(this);
        IsModal = true;

        Initialize(GuiReader.LoadGui(this, "StateMenuAgb", null));
        RootControl.LayoutCallback = OnBuildComplete;
        if(ButtonMore != null)
        {
            // Entries are sorted by key as strings, so keys ending in 1, 10 and 2 appear in that
            // order rather than numerically. m_currentIndex starts at -1 so that ShowIndex(0) is
            // not skipped by its same-index check. With no entries, ShowIndex returns early and
            // the text stays unchanged. ButtonLess is assumed to be present whenever ButtonMore
            // is.
            m_entries = StringTable.FindMatchingEntries("^StateMenuAgb.Text.\\d+");
            m_entries.Sort((n, o) => n.Key.CompareTo(o.Key));
            m_currentIndex = -1;
            ShowIndex(0);
            ButtonMore.OnClick = HandleMorePressed;
            ButtonLess.OnClick = HandleLessPressed;
            ButtonMore.SetEnabled(m_entries.Count > 1);
            ButtonLess.SetEnabled(m_entries.Count > 1);
            if(LabelPages != null && m_entries.Count == 1)
            {
                LabelPages.SetCaption("1/1");
            }
        }
        if(CanvasText != null)
        {
            m_scrolly = new MomentumSwipeAnimator(CanvasText, SwipeAnimatorBase.SwipeAxis.Vertical);
        }
        if (ButtonSave != null)
        {
            var agbFile = StringTable.TranslateWithFallback("AgbFile", string.Empty);
            ButtonSave.OnClick = HandleSavePressed;
            ButtonSave.SetEnabled(!string.IsNullOrEmpty(agbFile));
        }
        ButtonBack.OnClick = HandleBackPressed;
        ButtonNext.OnClick = HandleNextPressed;
        ImageAccepted.Visible = false;
        ImageDeclined.Visible = true;
        ButtonAccept.OnClick = HandleAcceptPressed;
        // Next stays disabled until Accept is pressed, so registration cannot be reached without
        // accepting.
        ButtonNext.SetEnabled(false);
    }

    public override void UpdateOrdered()
    {
        base.UpdateOrdered();
        // Scrolling is not updated while the content canvas is hidden or while a modal state above
        // this one disables it.
        if(m_scrolly == null || CanvasContent == null || !CanvasContent.Visible)
        {
            return;
        }
        if(IsDisabledByModalState)
        {
            return;
        }
        m_scrolly.Update();
    }
    #endregion


    private void OnBuildComplete()
    {
        if(m_scrolly != null)
        {
            m_scrolly.Activate();
        }
    }

    private void SaveFile()
    {
        var path0 = StringTable.TranslateWithFallback("AgbFile", string.Empty);
        if (!string.IsNullOrEmpty(path0))
        {

            var path1 = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Desktop);
            if (!string.IsNullOrEmpty(path1))
            {
                // Keeps the part after the last slash. For "docs/terms.pdf", LastIndexOf gives 4
                // and Substring(5, 9) yields "terms.pdf"; with no slash the index is -1 and the
                // whole string is kept.
                var filename = path0.LastIndexOf("/");
                var file = path0.Substring(filename + 1, path0.Length - filename - 1);
                var path2 = path1 + "/" + file;

                Global.CopyFileCreatingDirs(path0, path2, true);

                var s = OpenState<StateMessage>();
                s.Text.SetCaption(StringTable.Translate("StateMenuAgb.Saved"));
            }
        }
    }

    private void ShowIndex(int index)
    {
        // Same-index and out-of-range requests are ignored, so More on the last page and Less on
        // the first do nothing. A valid change updates the page label and resets scrolling to the
        // top.
        if(index == m_currentIndex)
        {
            return;
        }
        if(index < 0 || index >= m_entries.Count)
        {
            return;
        }
        m_currentIndex = index;

        if(LabelPages != null)
        {
            LabelPages.SetCaption((m_currentIndex + 1) + "/" + m_entries.Count);
        }
        Text.SetCaption(m_entries[m_currentIndex].Value);
        if(CanvasText != null)
        {
            CanvasText.ScrollPosition = UnityEngine.Vector2.zero;
        }
    }


    #region events
    private void HandleMorePressed(Button sender)
    {
        ShowIndex(m_currentIndex + 1);
    }

    private void HandleLessPressed(Button sender)
    {
        ShowIndex(m_currentIndex - 1);
    }

    private void HandleSavePressed(Button sender)
    {
        SaveFile();
    }

    private void HandleBackPressed(Button sender)
    {
        // Backing out with AgbChanged set removes the current profile and persists the profile
        // metadata before returning.
        if (AgbChanged)
        {
            Get<ProfileManager>().RemoveCurrentProfile();
            Get<ProfileManager>().WriteMetaData();
            GotoPreviousState();
        }
        else if (PreviousState is StateMenuSignup)
        {
            GotoState<StateMenuSignup>();
        }
        else
        {
            GotoPreviousState();
        }
    }

    private void HandleNextPressed(Button sender)
    {
        var state = Get<StateMenuRegister>();
        // The register state is told to register only when AgbChanged is false.
        state.Register = !AgbChanged;

        GotoState<StateMenuRegister>();
    }

    private void HandleAcceptPressed(Button sender)
    {
        // Accept works as a toggle: the new state is the inverse of whether Next is currently
        // enabled in the control tree, and the two images always show opposite visibility.
        var accepted = !((Control)ButtonNext).IsEnabledInTree();
        ButtonNext.SetEnabled(accepted);
        ImageAccepted.Visible = accepted;
        ImageDeclined.Visible = !ImageAccepted.Visible;
    }
    #endregion
}
