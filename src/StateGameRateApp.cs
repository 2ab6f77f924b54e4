/*
 * Modal rating prompt with four choices that all go through OnBtnClick, which updates the rating
 * manager, may open the store page or a feedback mail, and then closes the state. The state
 * registers with the menu bar manager on entry and calls ShowLast on exit.
 */
using App.Core;
using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;
using UnityEngine;

/// <summary>
/// State used to rate the App.
/// </summary>
public class StateGameRateApp : State {

	#region Member Variables

    /// <inheritdoc />
    public Button ButtonCancel;

    /// <inheritdoc />
    public Button ButtonLater;

    /// <inheritdoc />
    public Button ButtonNo;

    /// <inheritdoc />
    public Button ButtonYes;

    /// <inheritdoc />
    public Magic.Gui.Unity.Controls.Canvas CanvasContent;

	#endregion


	#region Constructors and Destructor

	/// <summary>
	/// Initializes a new instance of the <see cref="T:StateGameRateApp"/>
	/// class.
	/// </summary>
	public StateGameRateApp() {
	}

	#endregion
	#region Methods

    /// <inheritdoc />
	public override void OnExit() {
        // The menu bar manager is told before the base exit, matching the Register call in
        // OnEnter.
        State.Store<MenuBarManager>().ShowLast(this);
        base.OnExit();
    }

    /// <inheritdoc />
    public override void OnEnter() {
        base.OnEnter();
        this.IsModal = true;

        this.PopulateContentAndComps((GuiLayout) GuiReader.LoadGui(this, "StateGameRateApp", null));

        State.Store<MenuBarManager>().Register(this);

        // Each handler forwards to OnBtnClick, which tells the buttons apart by reference.
        this.ButtonYes.OnClick = this.OnBtnYes;
        this.ButtonNo.OnClick = this.OnBtnNo;
        this.ButtonLater.OnClick = this.OnBtnLater;
        this.ButtonCancel.OnClick = this.OnBtnCancel;
    }

    private void OnBtnClick(Button comp) {
        if (comp == this.ButtonYes) {
            State.Store<RateAppManager>().DisableRating();

            string url = StringTable.Translate("RateAppUrl");
            // The store URL template gets the product identifier and the build target's enum name
            // filled in.
            url = url.Replace("%bundleId%", State.Store<ApplicationArguments>().Package.ProductIdentifier);
            url = url.Replace("%platform%", System.Enum.GetName(typeof(MagicBuildTarget), Global.BuildTarget()));

            Global.LogCategoryInfo(LogCat.WEB, "opening url " + url, null);
            Application.OpenURL(url);
        } else if (comp == this.ButtonNo) {
            State.Store<RateAppManager>().DisableRating();
            this.OpenMail();
        } else if (comp == this.ButtonLater) {
            // Only Later postpones the rating; Yes, No and Cancel all disable it.
            State.Store<RateAppManager>().PostponeRating();
        } else if (comp == this.ButtonCancel) {
            State.Store<RateAppManager>().DisableRating();
        }
        // Every choice, including an unmatched button, closes the state.
        this.OnBack();
    }

    private void OpenMail() {

        string mailTarget = StringTable.Translate("FeedbackMail");
        string mailSubject = StringTable.Translate("FeedbackSubject");

        // A missing body text falls back to empty, leaving nothing to replace.
        string mailBody = StringTable.TranslateWithFallback("FeedbackBody", string.Empty);
        mailBody = mailBody.Replace("%product%", State.Store<ApplicationArguments>().Package.ProductIdentifier);
        mailBody = mailBody.Replace("%platform%", System.Enum.GetName(typeof(MagicBuildTarget), Global.BuildTarget()));
        mailBody = mailBody.Replace("%device%", DeviceInfo.GetDeviceModel());
        mailBody = mailBody.Replace("%version%", State.Store<UpdateManager>().ClientVersion.ToString());

        mailBody = WWW.EscapeURL(mailBody);
        mailSubject = WWW.EscapeURL(mailSubject);
        mailBody = mailBody.Replace("+", "%20");
        mailSubject = mailSubject.Replace("+", "%20");

        // The address is used unescaped; only subject and body are encoded.
        string url = "mailto:" + mailTarget + "?subject=" + mailSubject + "&body=" + mailBody;
        Global.LogCategoryInfo(LogCat.DEFAULT, "triggering send mail " + url, null);
        Application.OpenURL(url);
    }

    private void OnBtnYes(Button comp) {
        this.OnBtnClick(comp);
    }

    private void OnBtnNo(Button comp) {
        this.OnBtnClick(comp);
    }

    private void OnBtnLater(Button comp) {
        this.OnBtnClick(comp);
    }

    private void OnBtnCancel(Button comp) {
        this.OnBtnClick(comp);
    }

	#endregion
}
