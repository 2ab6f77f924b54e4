/*
 * Brake and throttle overlay without a steering visual. When the input has a separate brake, only
 * the brake button is placed and activated, at the bottom left. Otherwise brake sits at the bottom
 * left and throttle at the bottom right. About three units of frameDelta after the first
 * successful Update, buttons whose zones are not held start fading.
 */
using App.Core;

using UnityEngine;

namespace RaceControls
{
	public class BrakeThrottleOverlay : PedalInputOverlay
	{
		private bool fadeApplied = false;
		private bool hasBrake;
		private float elapsed = 0;

		private bool initialized = false;

		public BrakeThrottleOverlay(PedalInput p_parent)
			: base (p_parent)
		{
			hasBrake = p_parent.HasBrake;

			if (hasBrake)
			{
				BrakeButton.transform.position = new Vector3(0.08f, 0.1f, 0);
			}
			else
			{
				BrakeButton.transform.position = new Vector3(0.08f, 0.1f, 0);
				ThrottleButton.transform.position = new Vector3(0.92f, 0.1f, 0);
			}
		}

		public override bool Update()
		{
			if (!base.Update()) return false;

			if (!initialized)
			{
				Global.SetActiveRecursive(BrakeButton, true);
				Global.SetActiveRecursive(ThrottleButton, !hasBrake);

				initialized = true;
			}
			
			elapsed += frameDelta;

			if (!fadeApplied && elapsed >= 3)
			{
				if (!Controller.BrakeZone.IsActive) BeginFadeOut(BrakeTexture);
				if (!Controller.ThrottleZone.IsActive) BeginFadeOut(ThrottleTexture);

				fadeApplied = true;
			}

			return true;
		}
	}
}
