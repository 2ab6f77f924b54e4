/*
 * Steering overlay with left and right buttons plus a centered brake button, built on
 * PedalInputOverlay. The buttons start at fixed bottom positions and are activated on the first
 * Update that gets past the base checks. About three units of frameDelta later, those not being
 * touched start to fade. After that, each button reappears at its zone's position when the zone
 * becomes active and fades out when the zone is released.
 */
using App.Core;
using Achievements;

using UnityEngine;

namespace RaceControls
{
	public class SplitSteeringOverlay : PedalInputOverlay
	{
		private bool fadeApplied = false;

		private bool leftActive = false;

		private bool rightActive = false;
		
		private LeftRightSteeringInput steering;

		private float elapsed = 0;

		private Transform leftTransform;
		private Transform rightTransform;

		private bool initialized = false;

		public SplitSteeringOverlay(PedalInput p_parent)
			: base (p_parent)
		{
			steering = p_parent as LeftRightSteeringInput;

			leftTransform = LeftButton.transform;
			rightTransform = RightButton.transform;

			leftTransform.position = new Vector3(0.08f, 0.1f, 0);
			rightTransform.position = new Vector3(0.92f, 0.1f, 0);
			BrakeTransform.position = new Vector3(0.5f, 0.1f, 0);
		}

		public override bool Update()
		{
			if (!base.Update()) return false;

			if (!initialized)
			{
				Global.SetActiveRecursive(LeftButton, true);
				Global.SetActiveRecursive(RightButton, true);
				Global.SetActiveRecursive(BrakeButton, true);

				initialized = true;
			}

			// elapsed grows only while base.Update succeeds, so frames where it returns false do
			// not advance the fade timer.
			elapsed += frameDelta;

			if (!fadeApplied && elapsed >= 3)
			{
				if (!steering.HasBrake.IsActive)
				{
					BeginFadeOut(LeftTexture);
				}

				if (!steering.BrakeZone.IsActive)
				{
					BeginFadeOut(RightTexture);
				}

				// The cast reads BrakeZone through PedalInput, the same zone the base class uses
				// for the brake texture. The right button reads BrakeZone through
				// LeftRightSteeringInput instead.
				if (!((PedalInput)steering).BrakeZone.IsActive)
				{
					BeginFadeOut(BrakeTexture);
				}

				fadeApplied = true;
			}

			if (steering.BrakeZone.IsActive != rightActive)
			{
				rightActive = steering.BrakeZone.IsActive;

				if (rightActive)
				{
					EndFadeOut(RightTexture);

					Global.SetActiveRecursive(RightButton, true);

					var steeringRight = steering.BrakeZone.normalizedPosition;
					ClampToScreen(RightTexture, ref steeringRight);
					rightTransform.position = steeringRight;
				}
				else
				{
					BeginFadeOut(RightTexture);
				}
			}

			if (steering.HasBrake.IsActive != leftActive)
			{
				leftActive = steering.HasBrake.IsActive;

				if (leftActive)
				{
					EndFadeOut(LeftTexture);

					Global.SetActiveRecursive(LeftButton, true);

					var steeringLeft = steering.HasBrake.normalizedPosition;
					ClampToScreen(LeftTexture, ref steeringLeft);
					leftTransform.position = steeringLeft;
				}
				else
				{
					BeginFadeOut(LeftTexture);
				}
			}

			return true;
		}
	}
}
