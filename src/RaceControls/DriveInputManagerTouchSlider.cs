/*
 * Thumb-pad steering input. The left half of the touch band is a thumb zone; the right half holds
 * the brake, or brake and throttle when no separate brake is enabled. A touch that begins in the
 * thumb zone sets ThumbPosition as an anchor. Later touches turn their horizontal distance from
 * that anchor into a steering value in brakeInput, scaled by a stick width derived from screen
 * density.
 */
using App.Configuration;
using App.Core;
using Achievements;

using UnityEngine;

namespace RaceControls
{
	public class TouchSteering : PedalInput
	{
		public float ThumbInsetWidth;
		public Vector2 ThumbPosition = Vector2.zero;

		private float thumbTravel = 0.86f; // DPX hardcoded

		private TouchZone thumbZone;
		private float stickWidthPixels = 200f;
		private float stickWidth = 0f;

		public TouchSteering(string p_name, bool p_supportsBrake)
			: base (p_name, p_supportsBrake)
		{
			thumbZone = new TouchZone("Thumb", new Rect(0, 0, Screen.width * 0.5f, touchBandHeight));

			float dpi = Screen.dpi;

			// When Screen.dpi reports 0, density is estimated from the configured diagonal for
			// this device model. For example, 1920 by 1080 pixels has a diagonal of about 2203
			// pixels; with a diagonal of 5 that gives about 440.6, a stick of about 379 pixels,
			// and a stickWidth of about 0.197. Without a configured device, the 200 pixel default
			// is kept.
			if (dpi == 0f)
			{
				var xmlAppSection = AppConfig2.GetSection<XmlAppSectionDeviceHardware>();
				var device = xmlAppSection.GetDevice(DeviceInfo.GetDeviceModel());
				
				if(device != null)
				{
					float diagonal = device.Diagonal;
					Vector2 resolution = new Vector2(Screen.width, Screen.height);

					float length = resolution.magnitude;
			
					dpi = length / diagonal;

					stickWidthPixels = thumbTravel * dpi;
				}
			}
			else
			{
				stickWidthPixels = thumbTravel * dpi;
			}

			stickWidth = stickWidthPixels / Screen.width;

			if (brakeEnabled)
			{
				brakeZone.bounds = new Rect(Screen.width * 0.5f, 0, Screen.width * 0.5f, touchBandHeight);
			}
			else
			{
				// Without a separate brake, throttle takes the first 35% of the band's height from
				// y 0, and brake takes the remaining 65%.
				brakeZone.bounds = new Rect(Screen.width * 0.5f, touchBandHeight * 0.35f, Screen.width * 0.5f, touchBandHeight * 0.65f);
				throttleZone.bounds = new Rect(Screen.width * 0.5f, 0, Screen.width * 0.5f, touchBandHeight * 0.35f);
			}
		}

		public new TouchZone HasBrake()
		{
			return thumbZone;
		}

		protected override void ReleaseTouch(int p_id)
		{
			base.ReleaseTouch(p_id);
			thumbZone.TryRelease(p_id);
		}

		public override void ApplySettings(PedalInputOverlay p_resource)
		{
			if (p_resource != null && p_resource is TouchPadOverlay)
			{
				ThumbInsetWidth = (p_resource as TouchPadOverlay).PadBackgroundTexture().pixelInset.width;
			}
		}

		protected override void ProcessTouch(Touch p_touch)
		{
			base.ProcessTouch(p_touch);

			var touchPosition = p_touch.position;

			if (thumbZone.OnTouch(p_touch))
			{
				// ThumbInsetWidth stays 0 until ApplySettings receives a TouchPadOverlay, so
				// before that no clamping happens.
				if (touchPosition.x < ThumbInsetWidth / 2) touchPosition.x = ThumbInsetWidth / 2;
				if (p_touch.phase == TouchPhase.Began)
				{
					ThumbPosition = touchPosition;
					ThumbPosition.x /= Screen.width;
					ThumbPosition.y /= Screen.height;
				}
				else
				{
					float halfStickWidth = stickWidth / 2;
			
					// With stickWidth 0.2, the half width is 0.1, so a touch 0.05 right of the
					// anchor gives 0.5 before MathUtil.c. The sign is removed for that call and
					// restored afterwards, and the result is then clamped to the range -1 to 1.
					float distance = thumbZone.normalizedPosition.x - ThumbPosition.x;

					float result = distance / halfStickWidth;
					bool negative = result < 0;
					result *= negative ? -1 : 1;
					result = MathUtil.c(result, 1.5f);
					result *= negative ? -1 : 1;
					
					result = result > 1 ? 1 : result;
					result = result < -1 ? -1 : result;
					brakeInput = result;
				}
			}
		}
	}
}
