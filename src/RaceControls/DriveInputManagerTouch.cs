/*
 * Virtual thumb-pad overlay for a TouchSteering input. The pad background and thumb start at a
 * fixed spot on the left, with the brake and throttle buttons on the right, and untouched elements
 * fade after about three units of frameDelta. While the zone returned by HasBrake() is held, the
 * pad is drawn at the input's ThumbPosition anchor. The thumb is drawn at the current touch
 * position, limited horizontally to stay inside the pad.
 */
using App.Core;
using Achievements;

using UnityEngine;

namespace RaceControls
{
	public class TouchPadOverlay : PedalInputOverlay
	{
		private bool fadeApplied = false;
		private bool padActive = false;
		protected TouchSteering Steering;
		protected Transform PadTransform;

		private Vector2 thumbSize;
		protected Transform ThumbTransform;
		private float elapsed = 0;
		private bool initialized = false;

		public TouchPadOverlay(PedalInput p_parent)
			: base (p_parent)
		{
			PadTransform = PadBackground.transform;
			ThumbTransform = PadThumb.transform;

			// Thumb size as a fraction of the screen. For example, a 100 by 100 pixel inset on a
			// 1000 by 800 screen gives (0.1, 0.125).
			thumbSize = new Vector2(PadThumb.pixelInset.width / Screen.width, PadThumb.pixelInset.height / Screen.height);

			Steering = p_parent as TouchSteering;

			var position = new Vector3(0.25f, 0.2f, 0f);

			PadButton.transform.position = position;
			PadTransform.position = position;
			ThumbTransform.position = position;

			if (p_parent.HasBrake)
			{
				BrakeButton.transform.position = new Vector3(0.92f, 0.1f, 0f);
			}
			else
			{
				BrakeButton.transform.position = new Vector3(0.92f, 0.3f, 0f);
				ThrottleButton.transform.position = new Vector3(0.92f, 0.1f, 0f);
			}
		}

		public GUITexture PadBackgroundTexture()
		{
			return PadBackground;
		}

		public override bool Update()
		{
			if (!base.Update()) return false;

			if (!initialized)
			{
				Global.SetActiveRecursive(BrakeButton, true);
				// The cast selects PedalInput's HasBrake flag; on TouchSteering itself, HasBrake()
				// is a method that returns the thumb zone.
				Global.SetActiveRecursive(ThrottleButton, !((PedalInput)Steering).HasBrake);
				Global.SetActiveRecursive(PadButton, true);
				initialized = true;
			}

			elapsed += frameDelta;

			if (!fadeApplied && elapsed >= 3)
			{
				if (!Steering.BrakeZone.IsActive)
				{
					BeginFadeOut(BrakeTexture);
				}

				if (!Steering.ThrottleZone.IsActive)
				{
					BeginFadeOut(ThrottleTexture);
				}

				if (!Steering.HasBrake().IsActive)
				{
					BeginFadeOut(PadThumb);
					BeginFadeOut(PadBackground);
				}

				fadeApplied = true;
			}

			if (Steering.HasBrake().IsActive != padActive)
			{
				padActive = Steering.HasBrake().IsActive;

				if (padActive)
				{
					EndFadeOut(PadBackground);
					EndFadeOut(PadThumb);

					Global.SetActiveRecursive(PadButton, true);
				}
				else
				{
					BeginFadeOut(PadBackground);
					BeginFadeOut(PadThumb);
				}
			}

			if (padActive)
			{
				var throttle = Steering.ThumbPosition;
				var steering = Steering.HasBrake().normalizedPosition;

				UnityEngine.Rect padRect = PadBackground.pixelInset;
				float halfWidthBase = padRect.width * 0.5f / Screen.width;
				UnityEngine.Rect thumbRect = PadThumb.pixelInset;

				float halfWidthThumb = thumbRect.width * 0.5f / Screen.width;

				// Keeps the pad center at least half a thumb height from the bottom and top of the
				// screen. With thumbSize.y at 0.125, y is held between 0.0625 and 0.9375.
				float halfHeight = thumbSize.y * 0.5f;
				float halfHeightComplement = 1f - thumbSize.y * 0.5f;

				// height clipping
				if (throttle.y < halfHeight)
				{
					throttle.y = halfHeight;
				}
				else if (throttle.y > halfHeightComplement)
				{
					throttle.y = halfHeightComplement;
				}

				PadTransform.position = new Vector3(throttle.x, throttle.y, 0);
		
				// temp is the pad center minus the touch position. The thumb may sit at most
				// halfWidthBase - halfWidthThumb from the center: a 200 pixel pad and a 50 pixel
				// thumb on a 1000 pixel wide screen allow 0.075.
				var temp = throttle - steering;
				if (MathUtil.A(temp.x) > (halfWidthBase - halfWidthThumb))
				{
					// Pins the thumb to the limit on its own side of the pad center. With the pad
					// at 0.3 and the touch at 0.1, thumb x becomes 0.225. The pad was already
					// placed, so changing throttle here only affects the thumb.
					steering.x = throttle.x += temp.x > 0 ? -(halfWidthBase - halfWidthThumb) : (halfWidthBase - halfWidthThumb);
				}
				steering.y = throttle.y;
		
				ThumbTransform.position = new Vector3(steering.x, steering.y, 0);
			}

			return true;
		}
	}
}
