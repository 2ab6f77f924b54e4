using System;
using System.Collections.Generic;

using App.Core;
using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;

/// <summary>
/// State that offers the user a bonus and asks
/// him to accept or cancel the related action.
/// </summary>
public class StateGameBonusMessage : State {

    #region Member Variables

    private System.Boolean m_Confirmed;

    /// <summary>
    /// Reference to the accpet button (button 1).
    /// </summary>
    public Magic.Gui.Unity.Controls.Button ButtonAction;

    /// <summary>
    /// Reference to the cancel button (button 2).
    /// </summary>
    public Magic.Gui.Unity.Controls.Button ButtonCancel;

    /// <summary>
    /// Identifier of the type of gift. The
    /// logic of the state depends on the value.
    /// </summary>
    public String GiftId;

    /// <summary>
    /// Reference to the action label.
    /// </summary>
    public Magic.Gui.Unity.Controls.Label LabelAction;

    /// <summary>
    /// Reference to the coins label. Maybe <code>null</code> for
    /// gift actions that do not grant coins, but still show the
    /// contents panel (e.g. connect to Facebook).
    /// </summary>
    [OptionalField]
    public Magic.Gui.Unity.Controls.Label LabelCoins;

    /// <summary>
    /// Reference to the message text panel.
    /// </summary>
    public Magic.Gui.Unity.Controls.Text Text;

    /// <summary>
    /// Descriptive message text.
    /// </summary>
    public System.String Message;

    #endregion

    #region Constructors and Destructor

    /// <summary>
    /// Initializes a new instance of the <see cref="T:StateGameBonusMessage"/>
    /// class.
    /// </summary>
    public StateGameBonusMessage() {
    }

    #endregion
    #region Properties

    /// <summary>
    /// Gets a value indicating whether the user pressed
    /// the action button (btn1).
    /// </summary>
    /// <value>
    /// <c>true</c> if the action button was pressed,
    /// otherwise <c>false</c>.
    /// </value>
    public System.Boolean Confirmed {
        get {
            return this.m_Confirmed;
        }
        private set {
            this.m_Confirmed = value;
        }
    }

    #endregion

    #region Methods

    /// <inheritdoc />
    public override void OnEnter() {
        base.OnEnter();
        this.IsModal = true;

        // Reset on every entry so a confirmation from an earlier showing never carries over;
        // cancel leaves it false.
        this.Confirmed = false;

        // Credits granted by this gift; a value above zero selects the "gift" layout state, which
        // shows the coins label.
        System.Int32 x = State.Store<EconomyManager>().GetItemCreditsById(this.GiftId);

        List<System.String> states = new List<System.String>() {
            x > 0 ? "gift" : "nogift"
        };

        // Must come before the button and label access below, which relies on the loaded layout.
        this.PopulateContentAndComps((GuiLayout) GuiReader.LoadGui(this, "StateBonusMessage", states));

        this.ButtonCancel.OnClick = this.OnBtnCancel;
        this.ButtonAction.OnClick = this.OnBtnAction;

        // LabelCoins is optional and may be null, so it is only touched when the "gift" layout
        // state was requested.
        if (x > 0) {
            this.LabelCoins.SetCaption(State.Store<EconomyManager>().GetInventoryName(x, true));
        }

        // Only "gfc" gets the connect caption; every other id, including "gfp", gets the post
        // caption.
        if (this.GiftId == "gfc") {
            this.LabelAction.SetCaption(                
			StringTable.Translate(this.LabelAction.GetQualifiedId() + ".FbConnect"));
        } else {
            this.LabelAction.SetCaption(                
			StringTable.Translate(this.LabelAction.GetQualifiedId() + ".FbPost"));
        }

        //- Add custom message part
        System.String post = x > 0 ? ".Coins" : ".NoCoins";
        // The key is e.g. "StateBonusMessage.gfp.Coins" when coins are granted; the empty fallback
        // means a missing key adds nothing.
        System.String customCoins = StringTable.TranslateWithFallback("StateBonusMessage." + this.GiftId + post, string.Empty);
        if (!string.IsNullOrEmpty(customCoins)) {
            // Appends to the stored field, so Message must be set afresh before each entry or the
            // suffix repeats.
            this.Message = this.Message + " " + customCoins;
        }

        //- Pass the descriptive text to the message text
        this.Text.SetCaption(this.Message);
    }

    private void OnBtnCancel(Magic.Gui.Unity.Controls.Button comp) {
        this.OnBack();
    }

    private void OnBtnAction(Magic.Gui.Unity.Controls.Button comp) {
        // Set before OnBack so the parent sees true when it is notified of the close.
        this.Confirmed = true;
        this.OnBack();
    }

    #endregion
}
