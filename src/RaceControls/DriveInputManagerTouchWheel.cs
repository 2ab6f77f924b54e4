/*
 * Tilt steering. The device's sideways acceleration, scaled by a sensitivity stored per input name
 * in the current profile, becomes the steering value in brakeInput. Touch zones along the bottom
 * band handle brake and throttle. The sensitivity and its scale are static, so every instance
 * shares them.
 */
using System;
using System.Linq;

using App.Core;

using UnityEngine;

namespace RaceControls
{
	public class TiltSteering : PedalInput
	{
		private const float MinScale = 0.5F;
		private const float MaxScale = 4f;

		public TiltSteering(string p_name, bool p_supportsBrake)
			: base (p_name, p_supportsBrake)
		{
			if (brakeEnabled)
			{
				brakeZone.bounds = new Rect(0, 0, Screen.width, touchBandHeight);
			}
			else
			{
				brakeZone.bounds = new Rect(0, 0, Screen.width * 0.5f, touchBandHeight);
				throttleZone.bounds = new Rect(Screen.width * 0.5f, 0, Screen.width * 0.5f, touchBandHeight);
			}
		}

		private static float sensitivityScale = 1f;
		private static float sensitivity = 0.5F;

		public void SetSensitivity(float value)
		{
			sensitivity = value;

			// map from [0, 1] to [0.5, 4]
			if (value < MinScale)
			{
				var t = value * 2;
				
				sensitivityScale = Mathf.Lerp(MinScale, 1, t);
			}
			else
			{
				// For example, 0.75 gives t 0.5 and a scale of 2.5. Mathf.Lerp clamps t, so values
				// above 1 still give 4.
				var t = (value - 0.5f) * 2;
				
				sensitivityScale = Mathf.Lerp(1, MaxScale, t);
			}
		}

		public new float HasBrake()
		{
			return sensitivity;
		}

		public override void ResetControls()
		{
			base.ResetControls();

			var properties = State.Get<ProfileManager>().CurrentProfile.Controls;
			string value;
			
			if (properties.TryGetValue(name + "Sensitivity", out value))
			{
				SetSensitivity(float.Parse(value));
			}
			else
			{
				// Without a stored value, MinScale 0.5 is used, which maps to a scale of 1.
				SetSensitivity(MinScale);
			}
		}

		public override bool IsSteeringActive()
		{
			var result = base.IsSteeringActive();

			var properties = State.Get<ProfileManager>().CurrentProfile.Controls;
			string value;
			if (properties.TryGetValue(name + "Sensitivity", out value))
			{
				// Returns true when the stored string differs from the current sensitivity or is
				// missing. It then stores the current value, so a second call in a row returns
				// false.
				result = !value.Equals(HasBrake().ToString());
			}
			else
			{
				result = true;
			}
			properties[name + "Sensitivity"] = HasBrake().ToString();

			return result;
		}

		public override void Update()
		{
			base.Update();

			// For example, acceleration 0.3 at scale 1 gives 0.6; at scale 2.5 it gives 1.5, which
			// the lines below clamp to 1.
			brakeInput = (float)(Input.acceleration.x * 2 * sensitivityScale);

			var deadZone = 0f;

			if(Math.Abs(brakeInput) < deadZone) brakeInput = 0f;

			brakeInput = Math.Min(brakeInput - deadZone, 1);
			brakeInput = Math.Max(brakeInput + deadZone, -1);
		}
	}
}
