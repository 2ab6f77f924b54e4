/*
 * Shows help text as pages read from the string table. The first show counts pages by probing the
 * keys "<topic id>.Page0", ".Page1" and so on until one translates to empty. The count is kept
 * across later shows because probing only runs while it is zero. Each show returns to page 0.
 * Refresh shows the topic and text of the current page, and both buttons step through the pages.
 */
using App.Core;
using Magic.Gui.Unity.Controls;

/// <summary>
/// Zeigt die Menü-Hilfe an.
/// </summary>
public class StateGameMenuHelp : StateMenuHelp
{
    public Button ButtonNextPage;
    public Button ButtonPrevPage;
    public Label LabelTopic;
    public Text TextHelp;
    private int mPage;
    private int mPageCount;

    public override void OnShow()
    {
        base.OnShow();
        this.ButtonNextPage.OnClick = this.OnClickButton;
        this.ButtonPrevPage.OnClick = this.OnClickButton;
        if (this.mPageCount == 0)
        {
            bool found = false;
            int iPage = 0;
            while (!found)
            {
                string page = StringTable.TranslateWithFallback(this.LabelTopic.GetQualifiedId() + ".Page" + iPage++, string.Empty);
                if (string.IsNullOrEmpty(page))
                {
                    break;
                }
                this.mPageCount++;
            }
        }
        if (this.mPageCount > 0)
        {
            this.mPage = 0;
            this.Refresh();
        }
    }

    /// <summary>
    /// Wird aufgerufen, wenn der Benutzer auf den Nächste- oder Vorherige-Seite-Knopf klickt/tippt.
    /// </summary>
    private void OnClickButton(Button button)
    {
        this.mPage += (button == this.ButtonNextPage) ? 1 : -1;
        // The page is clamped to the top first and then to 0. With three pages on page 2, Next
        // gives 3 and is pulled back to 2.
        this.mPage = this.mPage >= this.mPageCount ? this.mPageCount - 1 : this.mPage;
        this.mPage = this.mPage < 0 ? 0 : this.mPage;
        this.Refresh();
    }

    /// <summary>
    /// Aktualisiert die Anzeige.
    /// </summary>
    private void Refresh()
    {
        this.LabelTopic.SetCaption(StringTable.Translate(this.LabelTopic.GetQualifiedId() + ".Page" + this.mPage));
        this.TextHelp.SetCaption(StringTable.Translate(this.TextHelp.GetQualifiedId() + ".Page" + this.mPage));
        // Each button is disabled at its end of the range, so clicks normally stay in bounds.
        this.ButtonPrevPage.SetEnabled(this.mPage - 1 >= 0);
        this.ButtonNextPage.SetEnabled(this.mPage + 1 < this.mPageCount);
    }
}
