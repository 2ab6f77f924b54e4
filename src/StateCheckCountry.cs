using Magic.Game;
using System;
using UnityEngine;

using App.Core;
using AppConfig;

/// <summary>
/// checks if the app may be used in the player's country
/// </summary>
public class StateCheckCountry : State
{
    #region Constants

    /**
     * Key for cache.
     */
    private const string keyCountry = "c";

    #endregion

    #region Fileds

    /// <summary>
    /// the country code
    /// </summary>
    public string Country;

    /// <summary>
    /// Next state to go to on success.
    /// </summary>
    public State NextState;

    /// <summary>
    /// true if message was updated to failure message
    /// </summary>
    private bool isFailed;

    /// <summary>
    /// network message state
    /// </summary>
    private StateNetworkMessage networkMessageState;

    /// <summary>
    /// true if the country wasn't found
    /// </summary>
    private bool needCountryNotFoundMessage;

    #endregion

    #region Methodes

    /// <summary>
    /// a child state finished
    /// </summary>
    /// <param name="child"></param>
    public override void OnChildFinished(ControlNode child)
    {
        base.OnChildFinished(child);

        StateGetCountry getCountry = child as StateGetCountry;
        if (getCountry != null)
        {
            // The connection error is checked before HadError, so it gets its own message and sets
            // isFailed instead of showing server text.
            if (getCountry.HadConnectionError)
            {
                ShowConnectionErrorMessage();
                return;
            }
            if (getCountry.HadError)
            {
                string error = getCountry.FinishedBatchRequest.GetErrorMessage();
                ShowFailureMessage(error);
                return;
            }

            // check country
            SetCountry(getCountry.Country);
        }
    }

    /// <summary>
    /// Enter state.
    /// </summary>
    public override void Enter()
    {
        base.Enter();

        networkMessageState = AddState<StateNetworkMessage>();
        // OK and Cancel share one handler; what it does depends on isFailed and
        // needCountryNotFoundMessage.
        networkMessageState.OnButtonOkClick = networkMessageState.OnButtonCancelClick = this.OnButtonCancelClick;
        networkMessageState.OnButtonRetryClick = OnButtonRetryClick;
        networkMessageState.SetText(StringTable.Translate("StateCheckCountry.Text"));
        networkMessageState.SetShowButtons(true, true, false);

        // check cache
        PlayerStorage dss = new PlayerStorage();
        this.Country = dss.LoadString(keyCountry);

        // An empty cache, or a cached country that is not allowed, falls through to a fresh
        // lookup.
        if (!string.IsNullOrEmpty(this.Country)
            && this.IsCountryAllowed())
        {
            this.OnContinue();
            return;
        }

        this.AddState<StateGetCountry>();
    }

    /// <summary>
    /// Updates the controls.
    /// </summary>
    public override void DrawGui()
    {
        // The Skip button appears only when the Debug or Build flag is set. It covers the middle
        // half of the scaled width and the top tenth of the screen height.
        if (Global.IsRuntimeFlagEnabled(FeatureFlags.Debug) == false
            && Global.IsRuntimeFlagEnabled(FeatureFlags.Build) == false)
        {
            return;
        }

        if (GUI.Button(new Rect(RootNode.ScreenWidthScaled * 0.25f, 0, RootNode.ScreenWidthScaled * 0.5f, Screen.height * 0.1f), "Skip"))
        {
            this.OnContinue();
        }
    }

    public void SetCountry(string country)
    {
        this.Country = country;

        // save country	
        PlayerStorage dss = new PlayerStorage();
        // The country is saved even when it is not allowed, so the next Enter looks it up again.
        dss.SaveString(keyCountry, country);

        if (this.IsCountryAllowed())
        {
            this.OnContinue();
        }
        else
        {
            needCountryNotFoundMessage = true;
            networkMessageState.SetText(StringTable.Translate("StateCheckCountry.NotAllowed"));
            // The second button flag is false on iPhone builds.
            networkMessageState.SetShowButtons(false, !(Global.BuildTarget() == MagicBuildTarget.iPhone), true);
        }
    }

    /// <summary>
    /// back button hit
    /// </summary>
    private void OnButtonCancelClick()
    {
        // The first cancel during the check sets isFailed and shows the connection error. A cancel
        // after a failure or a refused country quits the app.
        if (isFailed || this.needCountryNotFoundMessage)
        {
            Global.Quit();
        }
        else
        {
            ShowConnectionErrorMessage();
        }
    }

    /// <summary>
    /// retry button hit
    /// </summary>
    private void OnButtonRetryClick()
    {
        GetChild<StateCheckCountry>();
    }

    /// <summary>
    /// checks if the country is allowed to access the app
    /// </summary>
    /// <returns>true if access is allowed</returns>
    private bool IsCountryAllowed()
    {
        XmlGameSettings gs = (XmlGameSettings)State.Get<GameArgumentsBase>().GameSettings;
        // A null or empty RestrictedCountries list allows every country.
        if (string.IsNullOrEmpty(gs.RestrictedCountries))
        {
            return true;
        }

        // Entries are compared case-insensitively as written, without trimming; "de, at" yields
        // the entry " at".
        string[] restricted = gs.RestrictedCountries.Split(new char[] { ',' });
        foreach (string countryCode in restricted)
        {
            if (countryCode.Equals(Country, StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// show message for messages received from server
    /// </summary>
    /// <param name="message"></param>
    private void ShowFailureMessage(string message)
    {
        // The server gave no text, so the generic connection text is shown. isFailed stays
        // unchanged here.
        if (String.IsNullOrEmpty(message))
        {
            message = StringTable.Translate("StateNetworkTransfer.Text.ConnectionFailed");
        }

        networkMessageState.SetText(message);
        networkMessageState.SetShowButtons(false, true, true);      // modal level 0
    }

    /// <summary>
    /// show message in case of connection error
    /// </summary>
    private void ShowConnectionErrorMessage()
    {
        isFailed = true;

        networkMessageState.SetText(StringTable.Translate("StateCheckCountry.Text.ConnectionError"));
        networkMessageState.SetShowRetryButtons(false, !(Global.BuildTarget() == MagicBuildTarget.iPhone), true); // modal level 0
    }

    private void OnContinue()
    {
        // Calls that arrive after the state left, such as the Skip button or a late lookup, are
        // ignored.
        if (!this.IsEntered)
        {
            return;
        }

        // When a NextState is set it is entered instead of leaving.
        if (NextState != null)
        {
            AddState(NextState);
            return;
        }

        LeaveState();
    }

    #endregion
}
