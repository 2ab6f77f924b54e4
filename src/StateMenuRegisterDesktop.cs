using System;
using System.Collections.Generic;
using System.Globalization;
using App.Core;
using AppConfig;
using Achievements2;
using Magic.Game.Common.Profile;
using Magic.Game.Common.User;
using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;
using UnityEngine;

public class StateMenuRegisterDesktop : StateMenuRegister
{
    /// <summary>
    /// The button choose country
    /// </summary>
    public Button ButtonChooseCountry;

    /// <summary>
    /// The button country next
    /// </summary>
    public Button ButtonCountryNext;

    /// <summary>
    /// The button country previous
    /// </summary>
    public Button ButtonCountryPrev;

    /// <summary>
    /// The button fill dev data
    /// </summary>
    public Button ButtonDevFill;

    /// <summary>
    /// The label birth date
    /// </summary>
    public Label LabelBirthDate;

    /// <summary>
    /// The label birth date d
    /// </summary>
    public Label LabelBirthDateD;

    /// <summary>
    /// The label gender
    /// </summary>
    public Label LabelGender;

    /// <summary>
    /// The label last name d
    /// </summary>
    public Label LabelLastNameD;

    /// <summary>
    /// The label name d
    /// </summary>
    public Label LabelNameD;

    /// <summary>
    /// The label nr d
    /// </summary>
    public Label LabelNrD;

    /// <summary>
    /// The label place d
    /// </summary>
    public Label LabelPlaceD;

    /// <summary>
    /// The label postcode d
    /// </summary>
    public Label LabelPostcodeD;

    /// <summary>
    /// The label sel country
    /// </summary>
    public Label LabelSelCountry;

    /// <summary>
    /// The label street d
    /// </summary>
    public Label LabelStreetD;

    /// <summary>
    /// The radio button gender f
    /// </summary>
    public RadioButton RadioButtonGenderF;

    /// <summary>
    /// The radio button gender m
    /// </summary>
    public RadioButton RadioButtonGenderM;

    /// <summary>
    /// The text hint
    /// </summary>
    public Text TextHint;

    /// <summary>
    /// The text input birth day
    /// </summary>
    public TextInput TextInputBirthDay;

    /// <summary>
    /// The text input birth month
    /// </summary>
    public TextInput TextInputBirthMonth;

    /// <summary>
    /// The text input birth year
    /// </summary>
    public TextInput TextInputBirthYear;

    /// <summary>
    /// The text input last name
    /// </summary>
    public TextInput TextInputLastName;

    /// <summary>
    /// The text input name
    /// </summary>
    public TextInput TextInputName;

    /// <summary>
    /// The text input nr
    /// </summary>
    public TextInput TextInputNr;

    /// <summary>
    /// The text input place
    /// </summary>
    public TextInput TextInputPlace;

    /// <summary>
    /// The text input postcode
    /// </summary>
    public TextInput TextInputPostcode;

    /// <summary>
    /// The text input street
    /// </summary>
    public TextInput TextInputStreet;

    /// <summary>
    /// The _de
    /// </summary>
    private static readonly CultureInfo _de = new CultureInfo("de-DE");

    /// <summary>
    /// The _min birthdate
    /// </summary>
    private static readonly DateTime _minBirthdate = new DateTime(1900, 1, 1);

    /// <summary>
    /// The _country keys
    /// </summary>
    private List<KeyValuePair<string, string>> _countryKeys;

    /// <summary>
    /// The _selected country
    /// </summary>
    private int _selectedCountry;

    /// <summary>
    /// SUBMIT the form data. This method can be overwritten by subclasses if more data is required and / or to handle special data validation before submitting.
    /// </summary>
    protected override void OnRegisterSubmit()
    {
        base.OnRegisterSubmit();
        RegistrationData formDataRegister = this.CreateRegistrationRequest();
        // Registering sends a register command. Otherwise the data goes out as a register-data
        // update. In both cases the base OnChildChanged re-runs the version check once the
        // transfer reports back.
        if (this.Register)
        {
            State.Get<StateNetworkTransfer>().AddRegisterCommand(formDataRegister);
        }
        else
        {
            State.Get<StateNetworkTransfer>().AddCommand(new SetRegisterDataRequest(null, formDataRegister));
        }

        this.gotoState<StateNetworkTransfer>();
    }

    /// <summary>
    /// Gets the form data. This method can be overwritten by subclasses if more data is required.
    /// </summary>
    /// <returns>The new form data.</returns>
    public override RegistrationData CreateRegistrationRequest()
    {
        UserConfigManager um = State.Get<UserConfigManager>();
        ProfileManager pm = State.Get<ProfileManager>();

        // Country keys are "Country" plus a number, for example "Country12" gives 12. Missing
        // controls give empty strings. Without a country list the country is 0.
        RegistrationData data = new RegistrationData
        {
            Nickname = this.TextInputNickname != null ? this.TextInputNickname.GetCaption() : string.Empty,
            Password = base.GetRegistrationPassword(),
            Email = this.TextInputEmail != null ? this.TextInputEmail.GetCaption() : string.Empty,
            FirstName = this.TextInputName != null ? this.TextInputName.GetCaption() : string.Empty,
            LastName = this.TextInputLastName != null ? this.TextInputLastName.GetCaption() : string.Empty,
            Day = this.TextInputBirthDay != null ? this.TextInputBirthDay.GetCaption() : string.Empty,
            Month = this.TextInputBirthMonth != null ? this.TextInputBirthMonth.GetCaption() : string.Empty,
            Year = this.TextInputBirthYear != null ? this.TextInputBirthYear.GetCaption() : string.Empty,
            Country = this._countryKeys != null ? Convert.ToInt32(this._countryKeys[this._selectedCountry].Key.Replace("Country", string.Empty)) : (int?)0,
            Street = this.TextInputStreet != null ? this.TextInputStreet.GetCaption() : string.Empty,
            StreetNumber = this.TextInputNr != null ? this.TextInputNr.GetCaption() : string.Empty,
            Place = this.TextInputPlace != null ? this.TextInputPlace.GetCaption() : string.Empty,
            ZipCode = this.TextInputPostcode != null ? this.TextInputPostcode.GetCaption() : string.Empty,
            IsMale = this.RadioButtonGenderM != null ? this.RadioButtonGenderM.GetBottom() : true,
            Location = pm.CurrentProfile.Player.Location,
            ClientEdition = State.Get<GameArgumentsBase>().Edition.Id,
            Language = um.Config.Language,
            InfoMode = base.GetAcceptedInfoIndices()
        };

        return data;
    }

    /// <summary>
    /// Handles the network request's server reply.
    /// </summary>
    /// <param name="aRequestingState">a state that had issued a network request.</param>
    public override void OnChildChanged(ControlNode aRequestingState)
    {
        base.OnChildChanged(aRequestingState);

        StateNetworkTransfer nt = aRequestingState as StateNetworkTransfer;
        if (nt != null && !nt.HadError)
        {
            GetRegisterDataCommand data = nt.FindCommand<GetRegisterDataCommand>();
            if (data != null)
            {
                this.TextInputName.SetCaption(data.Email);
                this.TextInputLastName.SetCaption(data.FirstName);
                this.TextInputEmail.SetCaption(data.Nickname);
                this.RadioButtonGenderM.SetEnabled(data.HasConsent);
                this.RadioButtonGenderF.SetEnabled(!data.HasConsent);
                this.TextInputBirthDay.SetCaption(data.Birthday.Day.ToString());
                this.TextInputBirthMonth.SetCaption(data.Birthday.Month.ToString());
                this.TextInputBirthYear.SetCaption(data.Birthday.Year.ToString());
                this.TextInputStreet.SetCaption(data.Country);
                this.TextInputNr.SetCaption(data.Gender);
                this.TextInputPlace.SetCaption(data.OptionalFields);
                this.TextInputPostcode.SetCaption(data.StreetNumber);
                this.SetInfoFlags(data.ZipCode);

                // Selects the country whose key matches the server's id. If none matches, the
                // current selection stays.
                for (int i = 0; i < this._countryKeys.Count; i++)
                {
                    KeyValuePair<string, string> countryPair = this._countryKeys[i];
                    if (countryPair.Key == "Country" + data.CountryId)
                    {
                        this.LabelSelCountry.SetCaption(this._countryKeys[this._selectedCountry = i].Value);
                        break;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Handles the state's activation.
    /// </summary>
    public override void Initialize()
    {
        base.Initialize();

        this._countryKeys = StringTable.FindMatchingEntries("^Country\\d+$");
        // "Country5" is always placed after every other entry. The rest sort by their displayed
        // name.
        this._countryKeys.Sort(
            (pair1, pair2) =>
            {
                if (pair1.Key == "Country5") return 1;
                if (pair2.Key == "Country5") return -1;
                return pair1.Value.CompareTo(pair2.Value);
            });

        // "Country1" is the default selection. If it is absent, _selectedCountry keeps its
        // previous value, 0 on first use.
        for (int i = 0; i < this._countryKeys.Count; i++)
        {
            KeyValuePair<string, string> countryPair = this._countryKeys[i];
            if (countryPair.Key == "Country1")
            {
                this.LabelSelCountry.SetCaption(this._countryKeys[this._selectedCountry = i].Value);
                break;
            }
        }

        this.ButtonCountryPrev.OnClick = this.onCountryPrev;
        this.ButtonCountryNext.OnClick = this.onCountryNext;
        this.ButtonChooseCountry.OnClick = this.onCountrySelect;

        // password textfield
        this.CanvasPasswordVisible.Visible = this.TextInputPassword.Visible = this.TextInputConfirm.Visible = this.Register;
        this.CanvasPasswordInvisible.Visible = !this.Register;   // show a "change password" button instead

        // "change" password button
        this.ButtonChangePwd.OnClick = this.onChangePwd;

        //dev hint
        this.ButtonDevFill.Visible = this.TextHint.Visible = Global.IsRuntimeFlagEnabled(FeatureFlags.DevMode);
        this.TextHint.SetCaption("Dev-Mode: press '#' or use button below to fill inputs.");
        this.ButtonDevFill.OnClick = this.onFillPressed;

        // When changing data the nickname cannot be edited, and the stored data is requested so
        // the form can be filled from the server reply.
        if (!this.Register)
        {
            ProfileManager pm = State.Get<ProfileManager>();
            this.TextInputNickname.SetCaption(pm.CurrentProfile.Player.Nickname);
            this.TextInputNickname.SetEnabled(false);
            this.LabelNicknameD.Visible = false;

            this.LabelTitel.SetCaption(StringTable.Translate(this.LabelTitel.GetQualifiedId() + ".Change"));

            State.Get<StateNetworkTransfer>().AddCommand(new GetRegisterDataCommand(null));

            // request form data update from server
            this.gotoState<StateNetworkTransfer>();

        }
    }

    /// <summary>
    /// Shows the country of the index.
    /// </summary>
    /// <param name="aIndex">Index of the country.</param>
    public override void OnRegistrationStepChanged(int aIndex)
    {
        // Wraps both ways, for example with 10 countries -1 becomes 9 and 10 becomes 0. The wrap
        // holds only for indices from -Count upward.
        this._selectedCountry = (aIndex + _countryKeys.Count) % _countryKeys.Count;
        LabelSelCountry.SetCaption(_countryKeys[_selectedCountry].Value);
    }

    /// <summary>
    /// Method to update logic which requires the controls already updated and before the displaying update. Intentionally called up one frame later as Update() is.
    /// </summary>
    public override void UpdateOrdered()
    {
        base.UpdateOrdered();

        // only debuggers are allowed to fill in test data:
        if (Global.IsRuntimeFlagEnabled(FeatureFlags.DevMode) && ConnectionState2.IsDebugger() && Input.inputString == "#")
            this.fillFormWithValues();
    }

    /// <summary>
    /// Determines whether all input contents are valid.
    /// </summary>
    /// <returns>
    /// <c>true</c> if instance is valid; otherwise, <c>false</c>.
    /// </returns>
    protected override bool ValidateForm()
    {
        bool nameValid = this.TextInputName.GetBottom();
        this.LabelNameD.SetTextColor(nameValid ? StateMenuRegister.ValidColor : StateMenuRegister.ErrorColor);
        bool lastNameValid = this.TextInputLastName.GetBottom();
        this.LabelLastNameD.SetTextColor(lastNameValid ? StateMenuRegister.ValidColor : StateMenuRegister.ErrorColor);
        // The parts are joined as "d.M.yyyy" in de-DE, for example 1, 1 and 1980 give "1.1.1980".
        // The date must fall strictly after 1900-01-01 and before now.
        bool dateValid = this.TextInputBirthDay.GetBottom() && this.TextInputBirthMonth.GetBottom() && this.TextInputBirthYear.GetBottom() &&
            DateTime.TryParseExact(this.TextInputBirthDay.GetCaption() + "." + this.TextInputBirthMonth.GetCaption() + "." + this.TextInputBirthYear.GetCaption(), "d.M.yyyy", _de, DateTimeStyles.None, out DateTime birthdate) && birthdate < DateTime.Now && birthdate > _minBirthdate;
        this.LabelBirthDateD.SetTextColor(dateValid ? StateMenuRegister.ValidColor : StateMenuRegister.ErrorColor);

        bool genderValid = this.RadioButtonGenderF.GetBottom() || this.RadioButtonGenderM.GetBottom();
        this.LabelGender.SetTextColor(genderValid ? StateMenuRegister.ValidColor : StateMenuRegister.ErrorColor);

        bool streetValid = this.TextInputStreet.GetBottom();
        this.LabelStreetD.SetTextColor(streetValid ? StateMenuRegister.ValidColor : StateMenuRegister.ErrorColor);
        bool nrValid = this.TextInputNr.GetBottom();
        this.LabelNrD.SetTextColor(nrValid ? StateMenuRegister.ValidColor : StateMenuRegister.ErrorColor);
        bool placeValid = this.TextInputPlace.GetBottom();
        this.LabelPlaceD.SetTextColor(placeValid ? StateMenuRegister.ValidColor : StateMenuRegister.ErrorColor);
        bool postcodeValid = this.isPostCodeValid();
        this.LabelPostcodeD.SetTextColor(postcodeValid ? StateMenuRegister.ValidColor : StateMenuRegister.ErrorColor);

        // All field checks run before the result is combined, so every label colour is refreshed
        // on each frame.
        return base.ValidateForm() && nameValid && lastNameValid && dateValid && genderValid && streetValid && nrValid && placeValid && postcodeValid;
    }

    /// <summary>
    /// Fills the form with values.
    /// </summary>
    private void fillFormWithValues()
    {
        this.checkAndFillInputTextFieldWithValue(this.TextInputPassword, "123456");
        this.checkAndFillInputTextFieldWithValue(this.TextInputConfirm, "123456");
        this.TextInputPassword.IsPassword = false;
        this.TextInputConfirm.IsPassword = false;
        this.checkAndFillInputTextFieldWithValue(this.TextInputName, "123456");
        this.checkAndFillInputTextFieldWithValue(this.TextInputLastName, "123456");
        this.checkAndFillInputTextFieldWithValue(this.TextInputEmail, "123456@testmail.example");
        if (!this.RadioButtonGenderM.GetBottom() && !this.RadioButtonGenderF.GetBottom())
            this.RadioButtonGenderM.SetEnabled(true);
        this.checkAndFillInputTextFieldWithValue(this.TextInputBirthDay, "1");
        this.checkAndFillInputTextFieldWithValue(this.TextInputBirthMonth, "1");
        this.checkAndFillInputTextFieldWithValue(this.TextInputBirthYear, "1980");
        this.checkAndFillInputTextFieldWithValue(this.TextInputStreet, "123456");
        this.checkAndFillInputTextFieldWithValue(this.TextInputNr, "123456");
        this.checkAndFillInputTextFieldWithValue(this.TextInputPlace, "123456");
        this.checkAndFillInputTextFieldWithValue(this.TextInputPostcode, "123456");
    }

    /// <summary>
    /// Checks the and fill input text field with value.
    /// </summary>
    /// <param name="aTextField">The text field.</param>
    /// <param name="aValue">The value.</param>
    private void checkAndFillInputTextFieldWithValue(TextControl aTextField, string aValue)
    {
        // Only empty fields are filled, so anything already typed stays.
        if (string.IsNullOrEmpty(aTextField.GetCaption()))
        {
            aTextField.SetCaption(aValue);
        }
    }

    /// <summary>
    /// Determines whether post code is valid.
    /// </summary>
    /// <returns>
    ///     <c>true</c> if post code is valid; otherwise, <c>false</c>.
    /// </returns>
    private bool isPostCodeValid()
    {
        string postCode = this.TextInputPostcode.GetCaption();
        bool postErrorCheck = false;
        if (postCode != null)
            postErrorCheck = System.Text.RegularExpressions.Regex.IsMatch(postCode, "^[A-Za-z0-9\\s\\-]{3,12}$");
        bool checkPostCode = postErrorCheck && this.TextInputPostcode.GetBottom();
        return checkPostCode;
    }

    /// <summary>
    /// Will be called when ButtonCountryPrev has been clicked.
    /// </summary>
    /// <param name="aButton">The button that trigged the event.</param>
    private void onCountryPrev(Button aButton)
    {
        // The index may go to -1 or Count here. OnRegistrationStepChanged wraps it back into
        // range.
        this.OnRegistrationStepChanged(--this._selectedCountry);
    }

    /// <summary>
    /// Will be called when ButtonCountryNext has been clicked.
    /// </summary>
    /// <param name="aButton">The button that trigged the event.</param>
    private void onCountryNext(Button aButton)
    {
        this.OnRegistrationStepChanged(++this._selectedCountry);
    }

    /// <summary>
    /// Will be called when ButtonChooseCountry has been clicked.
    /// </summary>
    /// <param name="aButton">The button that trigged the event.</param>
    private void onCountrySelect(Button aButton)
    {
        // The selection state gets the same sorted list, so indices chosen there match
        // _countryKeys.
        State.Get<StateMenuSelCountry>().Countries = this._countryKeys;
        this.gotoState<StateMenuSelCountry>();
    }

    /// <summary>
    /// Will be called when ButtonChangePwd has been clicked.
    /// </summary>
    /// <param name="aButton">The button that trigged the event.</param>
    private void onChangePwd(Button aButton)
    {
        // show text fields instead:
        this.CanvasPasswordVisible.Visible = this.TextInputPassword.Visible = this.TextInputConfirm.Visible = true;
        this.CanvasPasswordInvisible.Visible = false;

        // empty them:
        this.TextInputPassword.SetCaption(string.Empty);
        this.TextInputConfirm.SetCaption(string.Empty);
    }

    /// <summary>
    /// Will be called when the "fill inputs" button has been clicked.
    /// </summary>
    /// <param name="aButton">The button that trigged the event.</param>
    private void onFillPressed(Button aButton)
    {
        this.fillFormWithValues();
    }
}
