/*
 * Edits three ski values that share a budget of 100: FirstValue for carve, SecondValue for grip
 * and ThirdValue for speed. OnEnter copies originalSki, so SetOriginalSki has to come first, and
 * then loads the GUI and hooks up the buttons and sliders. A slider move always runs Redistribute,
 * and a button press runs it only when the sum exceeds 100; Redistribute spreads the change over
 * the other two values in proportion to their previous sizes. RefreshView then pushes the values
 * to labels, sliders and button enablement. OnExit writes the edit to the profile and the active
 * race mode when it differs from the original and SaveOnExitState is set.
 */
using App.Configuration;
using App.Core;
using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;
using RaceControls;

public class StateGameSki : State
{
    public Button ButtonCarveLess;

    public Button ButtonCarveMore;

    public Button ButtonGripLess;

    public Button ButtonGripMore;

    public Button ButtonSpeedLess;

    public Button ButtonSpeedMore;

    public Label LabelCarve;

    public Label LabelCarveValue;

    public Label LabelGrip;

    public Label LabelGripValue;

    public Label LabelSpeed;

    public Label LabelSpeedValue;

    public Label LabelSum;

    public Slider SliderSkiCarve;

    public Slider SliderSkiGrip;

    public Slider SliderSkiSpeed;

    /// <summary>
    /// Working copy changed by the controls; originalSki stays as passed in and is the baseline for
    /// HasSkiChanged.
    /// </summary>
    protected SkiSettings editedSkiData;

    protected SkiSettings originalSki;

    /// <summary>
    /// Disables every control in RefreshView. OnExit copies it to lockedOnExit for WasLocked and
    /// clears it, so the next entry starts unlocked.
    /// </summary>
    protected bool controlsLocked;

    protected bool lockedOnExit;

    public bool SaveOnExitState = true;

    public SkiSettings EditedSki
    {
        get { return editedSkiData; }
    }

    public bool HasSkiChanged
    {
        get { return !originalSki.Matches(editedSkiData); }
    }

    public void SetControlsLocked(bool locked)
    {
        controlsLocked = locked;
    }

    public void SetOriginalSki(SkiSettings ski)
    {
        originalSki = ski;
    }

    public bool WasLocked
    {
        get { return lockedOnExit; }
    }

    /// <summary>
    /// Only changed edits are written, and only when SaveOnExitState is set.
    /// </summary>
    public override void OnExit()
    {
        if (HasSkiChanged && SaveOnExitState)
        {
            ModeGameRace mode = State.Get<ModeGameRace>();
            XmlDictionary<string> settings = State.Get<ProfileManager>().CurrentProfile.Settings;
            bool wasOnlineSaved = settings.OnlineSaved.HasValue() ? settings.OnlineSaved.GetRawValue() : false;

            // If a race mode is active and the edit is not valid for its game mode, track and
            // weather, the edit is reset to defaults before being applied.
            if (mode.IsActive() && !editedSkiData.IsValid2(mode.CurrentGameMode, mode.CurrentTrackName, mode.CurrentWeather))
            {
                editedSkiData.ResetToDefault();
            }

            // An existing OnlineSaved flag becomes false while the edit still differs from the
            // original. HasSkiChanged is evaluated again here, after any reset to defaults.
            if (wasOnlineSaved)
            {
                settings.OnlineSaved = (NullableValue<bool>)!HasSkiChanged;
            }

            if (mode.IsActive())
            {
                mode.ApplySettings(editedSkiData);
            }

            editedSkiData.SaveToProfile();
        }

        lockedOnExit = controlsLocked;
        controlsLocked = false;
        base.OnExit();
    }

    public override void OnEnter()
    {
        base.OnEnter();
        // Works on a copy, leaving originalSki as the comparison baseline.
        editedSkiData = new SkiSettings(originalSki);
        SetGui(GuiReader.LoadGui(this, "StateGameRaceSkiAdvanced", null));

        ButtonCarveMore.OnClick = OnSkiButtonClick;
        ButtonSpeedMore.OnClick = OnSkiButtonClick;
        ButtonCarveLess.OnClick = OnSkiButtonClick;
        ButtonSpeedLess.OnClick = OnSkiButtonClick;
        ButtonGripLess.OnClick = OnSkiButtonClick;
        ButtonGripMore.OnClick = OnSkiButtonClick;

        SliderSkiSpeed.ValueChanged = OnSkiSliderChanged;
        SliderSkiGrip.ValueChanged = OnSkiSliderChanged;
        SliderSkiCarve.ValueChanged = OnSkiSliderChanged;

        RefreshView();
    }

    // spreads the change of one value over the two others so that the sum stays 100
    private void Redistribute(int changedIndex, SkiSettings previous)
    {
        if (previous == null)
        {
            return;
        }

        int[] values = new int[] { editedSkiData.FirstValue, editedSkiData.SecondValue, editedSkiData.ThirdValue };
        // The other two indices in cyclic order: changing 0 adjusts 1 and 2, changing 1 adjusts 2
        // and 0, and changing 2 adjusts 0 and 1.
        int first = (changedIndex + 1) % 3;
        int second = (changedIndex + 2) % 3;

        int[] oldValues = new int[] { previous.FirstValue, previous.SecondValue, previous.ThirdValue };
        float firstWeight = oldValues[first];
        float secondWeight = oldValues[second];
        // If both other values were 0, they share the change equally.
        if (firstWeight + secondWeight <= 0f)
        {
            firstWeight = secondWeight = 1f;
        }

        // delta is what the changed value gave up (negative when it grew). It is split by the old
        // weights and truncated toward zero: old 50/30/20 with carve raised to 55 gives delta -5,
        // shares -3 and -2, and new values 55/27/18.
        float delta = oldValues[changedIndex] - values[changedIndex];
        int firstDelta = (int)(delta * firstWeight / (firstWeight + secondWeight));
        int secondDelta = (int)(delta * secondWeight / (firstWeight + secondWeight));
        values[first] = oldValues[first] + firstDelta;
        values[second] = oldValues[second] + secondDelta;

        // Truncation can leave the sum off 100. The remainder goes to whichever other value was
        // larger before, or to the first on a tie: old 34/33/33 with carve set to 35 gives
        // 35/33/33, so grip drops to 32.
        if (values[changedIndex] + values[first] + values[second] != 100)
        {
            int target = oldValues[first] >= oldValues[second] ? first : second;
            values[target] += 100 - values[changedIndex] - values[first] - values[second];
        }

        // A negative result is moved onto the other adjusted value and clamped to 0; the changed
        // value itself is not clamped.
        if (values[first] < 0)
        {
            values[second] += values[first];
            values[first] = 0;
        }
        else if (values[second] < 0)
        {
            values[first] += values[second];
            values[second] = 0;
        }

        editedSkiData.FirstValue = values[0];
        editedSkiData.SecondValue = values[1];
        editedSkiData.ThirdValue = values[2];
    }

    private void OnSkiButtonClick(Button button)
    {
        // Snapshot taken before the step and used as the redistribution baseline; index stays 0
        // for carve.
        SkiSettings previous = new SkiSettings(editedSkiData);
        int index = 0;

        if (button == ButtonCarveMore)
        {
            editedSkiData.FirstValue++;
        }
        else if (button == ButtonCarveLess)
        {
            editedSkiData.FirstValue--;
        }
        else if (button == ButtonGripMore)
        {
            editedSkiData.SecondValue++;
            index = 1;
        }
        else if (button == ButtonGripLess)
        {
            editedSkiData.SecondValue--;
            index = 1;
        }
        else if (button == ButtonSpeedMore)
        {
            editedSkiData.ThirdValue++;
            index = 2;
        }
        else if (button == ButtonSpeedLess)
        {
            editedSkiData.ThirdValue--;
            index = 2;
        }

        // Buttons redistribute only when the sum goes over 100, so a Less press leaves the total
        // under 100: 40/30/30 minus one carve gives 39/30/30.
        if (editedSkiData.Sum() > 100)
        {
            Redistribute(index, previous);
        }

        RefreshView();
    }

    private void OnSkiSliderChanged(Slider slider)
    {
        // Reads all three sliders, not only the one that moved, and then always redistributes.
        SkiSettings previous = new SkiSettings(editedSkiData);
        editedSkiData.FirstValue = (int)SliderSkiCarve.Value;
        editedSkiData.SecondValue = (int)SliderSkiGrip.Value;
        editedSkiData.ThirdValue = (int)SliderSkiSpeed.Value;

        int index = 0;
        if (slider == SliderSkiGrip)
        {
            index = 1;
        }
        else if (slider == SliderSkiSpeed)
        {
            index = 2;
        }

        Redistribute(index, previous);
        RefreshView();
    }

    /// <summary>
    /// Plus buttons are enabled below 100 and minus buttons above 0, and everything is disabled
    /// while locked. The sum label text comes from the string table under the label's qualified id,
    /// with %sum% replaced by the current total.
    /// </summary>
    protected virtual void RefreshView()
    {
        LabelCarveValue.SetCaption(editedSkiData.FirstValue.ToString());
        LabelSpeedValue.SetCaption(editedSkiData.ThirdValue.ToString());
        LabelGripValue.SetCaption(editedSkiData.SecondValue.ToString());

        SliderSkiSpeed.Value = editedSkiData.ThirdValue;
        SliderSkiGrip.Value = editedSkiData.SecondValue;
        SliderSkiCarve.Value = editedSkiData.FirstValue;

        ButtonSpeedMore.SetEnabled(editedSkiData.ThirdValue < 100 && !controlsLocked);
        ButtonCarveMore.SetEnabled(editedSkiData.FirstValue < 100 && !controlsLocked);
        ButtonGripMore.SetEnabled(editedSkiData.SecondValue < 100 && !controlsLocked);
        ButtonSpeedLess.SetEnabled(editedSkiData.ThirdValue > 0 && !controlsLocked);
        ButtonCarveLess.SetEnabled(editedSkiData.FirstValue > 0 && !controlsLocked);
        ButtonGripLess.SetEnabled(editedSkiData.SecondValue > 0 && !controlsLocked);

        string sumText = StringTable.Translate(((Control)LabelSum).GetQualifiedId());
        sumText = sumText.Replace("%sum%", editedSkiData.Sum().ToString());
        LabelSum.SetCaption(sumText);

        SliderSkiCarve.SetEnabled(!controlsLocked);
        SliderSkiGrip.SetEnabled(!controlsLocked);
        SliderSkiSpeed.SetEnabled(!controlsLocked);
    }
}
