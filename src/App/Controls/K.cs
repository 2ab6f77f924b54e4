/*
 * Holds the list of steering schemes, picks the active one from the saved profile, and on each
 * input sample copies that scheme's throttle, brake and steer values into CurrentValues slots. The
 * constructor builds the five schemes before LoadSettings, so the saved scheme name can be matched
 * against them. LoadSettings also resets every scheme and reads the camera-tilt flag. On iPhone,
 * on Android or when mobile input is simulated, throttle and brake can go through a five-sample
 * moving average. Elsewhere the values are copied directly and F5 drives slot 3. SaveSettings
 * writes the race-controls screen's choices back to the profile and reloads when anything changed.
 */
using App.Core;
using AppConfig;
using Magic.Game.Common.Profile;
using RaceControls;
using Skiing;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace App.Controls
{
    public class ControlSchemeManager : ControlInputBase
    {
        /// <summary>
        /// The averaging window in UpdateSmoothedTilt is five samples. The array sizes and loop
        /// bounds there are written as the literal 5 as well, so a change must touch all of them.
        /// </summary>
        private const int kAccelerometerFilterCount = 5;

        /// <summary>
        /// Next slot to overwrite in both filter arrays, shared by the throttle and brake buffers.
        /// It wraps from 4 back to 0.
        /// </summary>
        private int accelerometerFilterIndex;

        /// <summary>
        /// Set false in the constructor. While false, UpdateSmoothedTilt skips averaging and the
        /// filter arrays stay at zero.
        /// </summary>
        private bool enableAccelerometerOrientationFilter;

        private bool cameraTilted;

        /// <summary>
        /// Ring buffers of the last five brake samples (this one) and throttle samples
        /// (tiltFilter). They start at zero, so the first averages after enabling are pulled toward
        /// zero: a first throttle sample of 1.0 averages to 0.2.
        /// </summary>
        private float[] accelerationFilter = new float[5];

        private float[] tiltFilter = new float[5];

        public ControlSchemeManager()
        {
            // Order matters: BuildSchemes must fill the list before LoadSettings searches it by
            // name. Index 0, the first scheme, stays selected when no saved name matches.
            this.enableAccelerometerOrientationFilter = false;
            this.LastFrame = 0;
            this.BuildSchemes();
            this.LoadSettings();
        }

        /// <summary>
        /// Returns the active scheme by index into the scheme list, so the index must lie inside
        /// that list.
        /// </summary>
        public PedalInput ResetSent()
        {
            return this.TimingListeners[this.LastFrame];
        }

        public int CurrentSchemeIndex()
        {
            return this.LastFrame;
        }

        public List<PedalInput> Schemes()
        {
            return this.TimingListeners;
        }

        public bool IsCameraTilted()
        {
            return this.cameraTilted;
        }

        public void BuildSchemes()
        {
            // List order defines the scheme indices: 0 and 1 are tilt, 2 is digital, 3 and 4 are
            // touch pad. These names are the strings saved under CurrentScheme and switched on in
            // MobileHud.OnRaceEvent.
            this.TimingListeners = new List<PedalInput>(){new TiltSteering("TiltAuto", true), new TiltSteering("TiltMan", false), new LeftRightSteeringInput("Digital"), new TouchSteering("PadAuto", true), new TouchSteering("PadMan", false)};
        }

        public void LoadSettings()
        {
            XmlDictionary<string> controls = State.Get<ProfileManager>().CurrentProfile.Controls;
            string text = string.Empty;
            // Defaults to untilted when the profile has no CameraTilt entry. bool.Parse throws on
            // any text other than true or false (case-insensitive).
            this.cameraTilted = false;
            if (controls.TryGetValue("CameraTilt", out text))
            {
                this.cameraTilted = bool.Parse(text);
            }
            // If no scheme name equals the value read here, LastFrame keeps its previous value.
            controls.TryGetValue("CurrentScheme", out text);
            for (int i = 0; i < this.TimingListeners.Count; i++)
            {
                PedalInput scheme = this.TimingListeners[i];
                // Every scheme is reset, not only the chosen one, so a scheme selected later
                // starts from reset controls.
                scheme.ResetControls();
                if (scheme.name == text)
                {
                    this.LastFrame = i;
                }
            }
        }

        protected override void SampleInputs()
        {
            if (Global.IsRuntimeFlagEnabled(FeatureFlags.SimulateMobileInput) || Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.Android)
            {
                this.UpdateSmoothedTilt();
            }
            else
            {
                this.UpdateStandardInput();
            }
        }

        protected void UpdateStandardInput()
        {
            this.ResetSent().Update();
            float tilt = this.ResetSent().ThrottleInput;
            float acc = this.ResetSent().BrakeInput;
            float break_ = this.ResetSent().SteerInput;
            // Slot layout: 0 is throttle, 1 is brake, 4 is steer, and 3 is 1 while F5 is held and
            // 0 otherwise. Slot 2 is not written here.
            this.CurrentValues[0] = tilt;
            this.CurrentValues[4] = break_;
            this.CurrentValues[1] = acc;
            this.CurrentValues[3] = ((!Input.GetKey(KeyCode.F5)) ? 0f : 1f);
        }

        public bool SaveSettings()
        {
            // Compares the race-controls screen's current choices with the strings stored in the
            // profile. A missing key counts as a change.
            StateGameMobileRaceControls instance = State.Get<StateGameMobileRaceControls>();
            XmlDictionary<string> controls = State.Get<ProfileManager>().CurrentProfile.Controls;
            bool result = false;
            string text = string.Empty;
            if (controls.TryGetValue("CameraTilt", out text))
            {
                result |= !text.Equals(instance.CamTilt.ToString());
            }
            else
            {
                result = true;
            }
            controls["CameraTilt"] = instance.CamTilt.ToString();
            string text2 = string.Empty;
            if (controls.TryGetValue("CurrentScheme", out text2))
            {
                result |= !text2.Equals(instance.CurrentSwipeUnit.SchemeName);
            }
            else
            {
                result = true;
            }
            controls["CurrentScheme"] = instance.CurrentSwipeUnit.SchemeName;
            foreach (StateGameMobileRaceControls.SwipeUnit current in instance.SwipeUnits)
            {
                PedalInput scheme = current.Scheme;
                // Any scheme reporting active steering also forces the result to true, even when
                // the stored strings are unchanged.
                result |= scheme.IsSteeringActive();
            }
            if (result)
            {
                // Reloads so that cameraTilt and the active index match the values just written.
                this.LoadSettings();
            }
            // The profile config is saved on every call, whether or not anything changed.
            State.Get<ProfileManager>().SaveConfig();
            return result;
        }

        protected void UpdateSmoothedTilt()
        {
            this.ResetSent().Update();
            float tilt = this.ResetSent().ThrottleInput;
            float acc = this.ResetSent().BrakeInput;
            float break_ = this.ResetSent().SteerInput;
            // Steer (slot 4) is always passed through unfiltered; only throttle and brake are
            // averaged.
            if (!this.enableAccelerometerOrientationFilter)
            {
                this.CurrentValues[0] = tilt;
                this.CurrentValues[1] = acc;
            }
            else
            {
                this.tiltFilter[this.accelerometerFilterIndex] = tilt;
                this.accelerationFilter[this.accelerometerFilterIndex] = acc;
                this.accelerometerFilterIndex++;
                if (this.accelerometerFilterIndex >= 5)
                {
                    this.accelerometerFilterIndex = 0;
                }
                float num = 0f;
                float num2 = 0f;
                for (int i = 0; i < 5; i++)
                {
                    num += this.tiltFilter[i];
                    num2 += this.accelerationFilter[i];
                }
                // Example: buffered throttle samples 0.5, 0.5, 0.5, 0 and 0 sum to 1.5 and average
                // to 0.3.
                this.CurrentValues[0] = num / 5f;
                this.CurrentValues[1] = num2 / 5f;
            }
            this.CurrentValues[4] = break_;
        }
    }
}
