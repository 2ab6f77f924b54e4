/*
 * Shows the on-screen touch controls for a PedalInput. The constructor finds the GUI objects under
 * the "Input" root by name and records each texture's starting alpha in originalAlphas for the
 * fade logic of GuiFadeController. Each Update then mirrors the input's brake and throttle zones:
 * when a zone becomes active its button appears at the touch point, and when it is released the
 * texture starts fading out. Subclasses add steering visuals on top of the protected fields filled
 * in here. They call base.Update first and stop when it returns false.
 */
using App.Core;

using UnityEngine;

namespace RaceControls
{
	public class PedalInputOverlay : GuiFadeController
	{
		protected bool BrakeActive;
		protected bool ThrottleDisabled;

		protected GameObject BrakeButton;
		protected GameObject LeftButton;

		protected GameObject PadButton;
		protected GameObject RightButton;

		protected GameObject InputRoot;
		protected GameObject ThrottleButton;

		protected PedalInput Controller;

		protected GUITexture BrakeTexture;
		protected GUITexture LeftTexture;
		protected GUITexture PadBackground;

		protected GUITexture PadThumb;
		protected GUITexture RightTexture;

		protected GUITexture ThrottleTexture;
		protected bool ThrottleActive;
		protected Transform BrakeTransform;
		protected Transform ThrottleTransform;

		public PedalInputOverlay(PedalInput p_parent)
		{
			Controller = p_parent;
			// When the input supports a separate brake, Update never tracks the throttle zone, so
			// ThrottleActive stays false.
			ThrottleDisabled = p_parent.HasBrake;

			// The whole "Input" subtree is activated before the lookups below because
			// GameObject.Find only returns active objects. Each name must exist, or the
			// GetComponent call on the null result throws.
			InputRoot = GameObject.Find("Input");
			Global.SetActiveRecursive(InputRoot, true);

			PadButton = GameObject.Find("InputPad");

			BrakeButton = GameObject.Find("InputBrake");
			ThrottleButton = GameObject.Find("InputThrottle");

			LeftButton = GameObject.Find("InputLeft");
			RightButton = GameObject.Find("InputRight");

			LeftTexture = GameObject.Find("Left").GetComponent<GUITexture>();
			RightTexture = GameObject.Find("Right").GetComponent<GUITexture>();

			BrakeTexture = GameObject.Find("Brake").GetComponent<GUITexture>();
			ThrottleTexture = GameObject.Find("Throttle").GetComponent<GUITexture>();

			PadBackground = GameObject.Find("InputPadBackground").GetComponent<GUITexture>();
			PadThumb = GameObject.Find("InputPadThumb").GetComponent<GUITexture>();

			originalAlphas.Add(LeftTexture, LeftTexture.color.a);
			originalAlphas.Add(RightTexture, RightTexture.color.a);
			originalAlphas.Add(BrakeTexture, BrakeTexture.color.a);
			originalAlphas.Add(ThrottleTexture, ThrottleTexture.color.a);
			originalAlphas.Add(PadBackground, PadBackground.color.a);
			originalAlphas.Add(PadThumb, PadThumb.color.a);

			BrakeTransform = BrakeButton.transform;
			ThrottleTransform = ThrottleButton.transform;
		}

		public override void ProcessFrame()
		{
			// Deactivates everything under InputRoot and then re-enables only the root, so the
			// buttons stay hidden until Update activates them again.
			Global.SetActiveRecursive(InputRoot, false);
			InputRoot.SetActive(true);
		}

		public override void ApplyFade(float p_x, float p_z)
		{
			base.ApplyFade(p_x, p_z);
			
			ScaleTextureSoftly(LeftTexture, p_x, p_z);
			ScaleTextureSoftly(RightTexture, p_x, p_z);
			
			ScaleTextureSoftly(BrakeTexture, p_x, p_z);
			ScaleTextureSoftly(ThrottleTexture, p_x, p_z);
			
			ScaleTextureSoftly(PadBackground, p_x, p_z);
			ScaleTextureSoftly(PadThumb, p_x, p_z);
		}

		public override bool Update()
		{
			if (!base.Update()) return false;

			// Acts only when the state changes, so a held touch places the button once, at the
			// position read when the zone became active. Later movement of the touch does not move
			// the button.
			if (Controller.BrakeZone.IsActive != BrakeActive)
			{
				BrakeActive = Controller.BrakeZone.IsActive;

				if (BrakeActive)
				{
					EndFadeOut(BrakeTexture);
					Global.SetActiveRecursive(BrakeButton, true);
					var brake = Controller.BrakeZone.normalizedPosition;
					ClampToScreen(BrakeTexture, ref brake);
					BrakeTransform.position = brake;
				}
				else
				{
					BeginFadeOut(BrakeTexture);
				}
			}

			if (!ThrottleDisabled && Controller.ThrottleZone.IsActive != ThrottleActive)
			{
				ThrottleActive = Controller.ThrottleZone.IsActive;

				if (ThrottleActive)
				{
					EndFadeOut(ThrottleTexture);
					Global.SetActiveRecursive(ThrottleButton, true);
					var throttle = Controller.ThrottleZone.normalizedPosition;
					ClampToScreen(ThrottleTexture, ref throttle);
					ThrottleTransform.position = throttle;
				}
				else
				{
					BeginFadeOut(ThrottleTexture);
				}
			}

			return true;
		}
	}
}
