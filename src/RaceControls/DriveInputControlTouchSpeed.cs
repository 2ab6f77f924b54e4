/*
 * Shows the replay speed controls for a ReplaySpeedInput: slower and faster buttons at the bottom
 * corners and a speed readout. The constructor finds the objects while the "Input" hierarchy is
 * active, records their starting alphas for fading, and then hides everything except the "Input"
 * and "Replay" roots. Update activates the buttons on its first successful pass and fades
 * untouched elements after about three units of accumulated frameDelta. From then on it follows
 * the input's zones: a pressed zone shows its button at the touch point, and the readout stays
 * visible while either zone is held.
 */
using App.Core;

using UnityEngine;

namespace RaceControls
{
	public class ReplaySpeedOverlay : GuiFadeController
	{
		public GUIText TextSpeed;

		protected ReplaySpeedInput SpeedInput;
		protected GameObject ButtonFaster;
		protected GameObject ButtonSlower;
		protected GameObject ReplayRoot;
		protected GameObject SpeedRoot;
		protected GUITexture FasterTexture;

		protected GUITexture SlowerTexture;
		protected GUITexture SpeedTexture;

		private bool fasterActive = false;
		private bool slowerActive = false;

		private float elapsed = 0;
		private bool fadeApplied = false;
		private Transform slowerTransform;
		private Transform fasterTransform;
		private bool initialized = false;

		public ReplaySpeedOverlay(ReplaySpeedInput p_parent)
		{
			SpeedInput = p_parent;

			var parent = GameObject.Find("Input");
			// GameObject.Find only sees active objects, so the hierarchy is switched on for the
			// lookups and switched off again at the end of the constructor.
			Global.SetActiveRecursive(parent, true);

			ReplayRoot = GameObject.Find("Replay");

			ButtonSlower = GameObject.Find("ButtonSlower");
			ButtonFaster = GameObject.Find("ButtonFaster");
			SpeedRoot = GameObject.Find("ReplaySpeed");

			SlowerTexture = GameObject.Find("Slower").GetComponent<GUITexture>();
			FasterTexture = GameObject.Find("Faster").GetComponent<GUITexture>();
			SpeedTexture = GameObject.Find("Speed").GetComponent<GUITexture>();
			TextSpeed = GameObject.Find("SpeedText").GetComponent<GUIText>();

			originalAlphas.Add(SlowerTexture, SlowerTexture.color.a);
			originalAlphas.Add(FasterTexture, FasterTexture.color.a);
			originalAlphas.Add(SpeedTexture, SpeedTexture.color.a);
			// The text's starting alpha is read from its material color, unlike the textures
			// above.
			originalAlphas.Add(TextSpeed, TextSpeed.material.color.a);
			
			slowerTransform = ButtonSlower.transform;
			fasterTransform = ButtonFaster.transform;

			slowerTransform.position = new Vector3(0.08f, 0.1f, 0);
			fasterTransform.position = new Vector3(0.92f, 0.1f, 0);

			Global.SetActiveRecursive(parent, false);

			parent.SetActive(true);
			ReplayRoot.SetActive(true);
		}

		public override void ProcessFrame()
		{
			// Hides every child of ReplayRoot while keeping the root itself active; Update
			// re-activates the parts in use.
			Global.SetActiveRecursive(ReplayRoot, false);
			ReplayRoot.SetActive(true);
		}

		public override void ApplyFade(float p_x, float p_z)
		{
			base.ApplyFade(p_x, p_z);
			
			ScaleTextureSoftly(FasterTexture, p_x, p_z);
			ScaleTextureSoftly(SlowerTexture, p_x, p_z);

			ScaleTextureSoftly(SpeedTexture, p_x, p_z);
		}

		public override bool Update()
		{
			if (!base.Update()) return false;

			if (!initialized)
			{
				Global.SetActiveRecursive(ButtonSlower, true);
				Global.SetActiveRecursive(ButtonFaster, true);
				Global.SetActiveRecursive(SpeedRoot, true);
				
				initialized = true;
			}

			elapsed += frameDelta;

			if(!fadeApplied && elapsed >= 3)
			{
				// The readout fades at the three-unit mark only if neither zone is held at that
				// moment.
				if (!SpeedInput.SlowerZone.IsActive && !SpeedInput.FasterZone.IsActive) 
				{
					BeginFadeOut(SpeedTexture);
					BeginFadeOut(TextSpeed);
				}
				if (!SpeedInput.SlowerZone.IsActive) BeginFadeOut(SlowerTexture);
				if (!SpeedInput.FasterZone.IsActive) BeginFadeOut(FasterTexture);

				fadeApplied = true;
			}

			var updateBrakeVisual = false;
			var updateThrottleVisual = false;

			if (SpeedInput.SlowerZone.IsActive != slowerActive)
			{
				updateBrakeVisual = true;
				slowerActive = SpeedInput.SlowerZone.IsActive;

				if (slowerActive)
				{
					EndFadeOut(SlowerTexture);
					Global.SetActiveRecursive(ButtonSlower, true);

					var brake = SpeedInput.SlowerZone.normalizedPosition;
					ClampToScreen(SlowerTexture, ref brake);
					slowerTransform.position = brake;
				}
				else
				{
					BeginFadeOut(SlowerTexture);
				}
			}

			if (SpeedInput.FasterZone.IsActive != fasterActive)
			{
				updateThrottleVisual = true;
				fasterActive = SpeedInput.FasterZone.IsActive;

				if (fasterActive)
				{
					EndFadeOut(FasterTexture);
					Global.SetActiveRecursive(ButtonFaster, true);

					var throttle = SpeedInput.FasterZone.normalizedPosition;
					ClampToScreen(FasterTexture, ref throttle);
					fasterTransform.position = throttle;
				}
				else
				{
					BeginFadeOut(FasterTexture);
				}
			}

			// The readout is re-evaluated only when a zone changed state this frame. It stays
			// shown while either zone is held: releasing slower while faster is still held leaves
			// it visible. It fades once both zones are released.
			if (updateBrakeVisual || updateThrottleVisual)
			{
				if (slowerActive || fasterActive)
				{
					EndFadeOut(TextSpeed);
					EndFadeOut(SpeedTexture);
					Global.SetActiveRecursive(SpeedRoot, true);
				}
				else
				{
					BeginFadeOut(TextSpeed);
					BeginFadeOut(SpeedTexture);
				}
			}

			return true;
		}
	}
}
