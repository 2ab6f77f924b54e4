using System;
using System.Collections.Generic;
using System.Linq;
using App.Core;
using AppConfig;
using UnityEngine;

namespace RaceControls
{
	/// <summary>
	/// Touch zone for input controllers.
	/// </summary>
	public class TouchZone
	{
		/// <summary>
		/// The id of the finger on the zone. It will be reseted after
		/// finger up or cancel.
		/// It's negative if the zone isn't touched.
		/// </summary>
		public int activeFingerId;

		/// <summary>
		/// The name of the zone.
		/// </summary>
		public string label;

		/// <summary>
		/// The last position, relative to the screen size.
		/// </summary>
		public Vector2 normalizedPosition;

		/// <summary>
		/// The area of the zone in the screen.
		/// </summary>
		public Rect bounds;

		/// <summary>
		/// The last position in the screen.
		/// </summary>
		public Vector2 screenPosition;

		/// <summary>
		/// Construct a zone.
		/// </summary>
		/// <param name="label">The zone name.</param>
		/// <param name="bounds">The zone area in the screen.</param>
		public TouchZone(string label, Rect bounds)
		{
			this.label = label;
			activeFingerId = -1;
			normalizedPosition = Vector2.zero;
			this.bounds = bounds;
		}

		/// <summary>
		/// Whether the zone is touched.
		/// </summary>
		public bool IsActive
		{
			// Finger ids are zero or more; -1 marks a free zone.
			get { return activeFingerId > -1; }
		}

		/// <summary>
		/// Releases the zone if the given finger is the one on it.
		/// </summary>
		public bool TryRelease(int fingerId)
		{
			if (fingerId == activeFingerId)
			{
				activeFingerId = -1;
				return true;
			}
			return false;
		}

		#region Unity events

		/// <summary>
		/// Raises the mouse down event. Mouse index is 0.
		/// </summary>
		/// <param name="mousePos">The mouse position.</param>
		public bool OnMouseDown(Vector2 mousePos)
		{
			if (this.bounds.Contains(mousePos))
			{
				// The mouse acts as finger 0.
				this.activeFingerId = 0;
				this.screenPosition = mousePos;
				this.normalizedPosition = this.screenPosition;
				// Normalizing gives screen fractions: (960, 540) on 1920x1080 becomes (0.5, 0.5).
				this.normalizedPosition.x /= Screen.width;
				this.normalizedPosition.y /= Screen.height;
				return true;
			}
			return false;
		}

		/// <summary>
		/// Raises the mouse up event.
		/// </summary>	
		public bool OnMouseUp()
		{
			// Releases the zone whatever finger holds it, not only the mouse.
			if (this.activeFingerId > -1)
			{
				this.activeFingerId = -1;
				return true;
			}
			return false;
		}

		/// <summary>
		/// Raises the touch event, with a given touch.
		/// It'll match the position at Began event and finger ID for others.
		/// </summary>	
		public bool OnTouch(Touch touch)
		{
			// && binds tighter than ||, so a Began touch inside the bounds claims the zone, even
			// from another finger, and any later phase of the claiming finger updates it wherever
			// it moves.
			bool isMatched = (touch.phase == TouchPhase.Began) && bounds.Contains(touch.position) ||
				(touch.fingerId == activeFingerId);

			if (isMatched)
			{
				this.activeFingerId = touch.fingerId;
				this.screenPosition = touch.position;
				this.normalizedPosition = this.screenPosition;
				this.normalizedPosition.x /= Screen.width;
				this.normalizedPosition.y /= Screen.height;

				return true;
			}
			return false;
		}

		#endregion
	}

	/// <summary>
	/// Base of the touch and keyboard input controllers.
	/// </summary>
	public class TouchInputBase : ICloneable
	{
		/// <summary>
		/// The name of the controller.
		/// </summary>
		public string name;

		/// <summary>
		/// The height of the touch band at the bottom of the screen.
		/// </summary>
		protected float touchBandHeight;

		/// <summary>
		/// Initializes a new instance of the <see cref="RaceControls.TouchInputBase"/> class.
		/// </summary>
		/// <param name="name">The name of the controller.</param>
		public TouchInputBase(string name)
		{
			// Touch positions start at the bottom-left, so zones starting at y 0 cover the band
			// from the bottom up to 80% of the height, 864 px on a 1080 px screen.
			touchBandHeight = Screen.height * 0.8f;
			this.name = name;
		}

		#region ICloneable Members

		/// <summary>
		/// Clone this instance.
		/// </summary>
		public object Clone()
		{
			// Shallow copy: the clone shares the TouchZone objects of derived controllers.
			return this.MemberwiseClone();
		}

		#endregion

		/// <summary>
		/// Called when a finger is lifted or cancelled.
		/// </summary>
		protected virtual void ReleaseTouch(int fingerId)
		{
		}

		/// <summary>
		/// Reads the touches on mobile devices, the keyboard elsewhere.
		/// </summary>
		public virtual void Update()
		{
			// The flag forces the touch path on desktop platforms.
			if (Global.IsRuntimeFlagEnabled(FeatureFlags.ForceTouchInput) ||
			    Application.platform == RuntimePlatform.IPhonePlayer ||
			    Application.platform == RuntimePlatform.Android)
			{
				ProcessTouchInput();
			}
			else
			{
				ProcessKeyboardInput();
			}
		}

		/// <summary>
		/// Reads the keyboard.
		/// </summary>
		protected virtual void ProcessKeyboardInput()
		{
		}

		/// <summary>
		/// Dispatches the current touches.
		/// </summary>
		protected virtual void ProcessTouchInput()
		{
			for (int i = 0; i < RootNode.TouchInputs.Length; i++)
			{
				Touch touch = RootNode.TouchInputs[i];
				int fingerId = touch.fingerId;
				if (touch.phase != TouchPhase.Ended && touch.phase != TouchPhase.Canceled)
				{
					ProcessTouch(touch);
				}
				else
				{
					// Ended and Canceled free the finger; every other phase is forwarded.
					ReleaseTouch(fingerId);
				}
			}
		}

		/// <summary>
		/// Handles a touch that is still on the screen.
		/// </summary>
		protected virtual void ProcessTouch(Touch touch)
		{
		}
	}

	/// <summary>
	/// Fades out GUI elements over time.
	/// </summary>
	public class GuiFadeController
	{
		/// <summary>
		/// The time the elements are shown.
		/// </summary>
		protected const float ShowDuration = 3f;
		/// <summary>
		/// The duration of the fading.
		/// </summary>
		protected const float FadeDuration = 1f;

		/// <summary>
		/// The time of the last frame.
		/// </summary>
		private float elapsed;
		
		/// <summary>
		/// The time passed since the last frame.
		/// </summary>
		protected float frameDelta;

		/// <summary>
		/// The elements fading out, from gui element to remaining time.
		/// </summary>
		protected Dictionary<UnityEngine.GUIElement, float> fadingOut;

		/// <summary>
		/// The original alphas, from gui element to alpha.
		/// </summary>
		protected Dictionary<UnityEngine.GUIElement, float> originalAlphas;

		/// <summary>
		/// The mode game race.
		/// </summary>
		protected ModeGameRace raceMode;

		/// <summary>
		/// Initializes a new instance of the <see cref="RaceControls.GuiFadeController"/> class.
		/// </summary>
		public GuiFadeController ()
		{
			this.elapsed = this.frameDelta = -1f;
			this.fadingOut = new Dictionary<UnityEngine.GUIElement, float>();

			this.raceMode = State.GetState<global::ModeGameRace>();

			this.originalAlphas = new Dictionary<UnityEngine.GUIElement, float>();
		}

		#region Utilities

		/// <summary>
		/// Limit the GUI element in the screen.
		/// </summary>
		/// <param name="gui">GUI.</param>
		/// <param name="pos">Position.</param>
		protected void ClampToScreen(UnityEngine.GUITexture gui, ref Vector2 pos)
		{
			// Half size in screen fractions: a 200 px inset on a 1000 px screen gives 0.1, so x is
			// kept within 0.1 to 0.9.
			float currentHalfWidth = gui.pixelInset.width * 0.5f / Screen.width;
			float currentHalfHeight = gui.pixelInset.height * 0.5f / Screen.height;
					
			if (pos.x - currentHalfWidth < 0)
				pos.x = currentHalfWidth;
			else if (pos.x + currentHalfWidth > 1)
				pos.x = 1 - currentHalfWidth;
					
			if (pos.y - currentHalfHeight < 0)
				pos.y = currentHalfHeight;
			else if (pos.y + currentHalfHeight > 1)
				pos.y = 1 - currentHalfHeight;
		}

		/// <summary>
		/// Resize the texture by the width factor, at most to its own size.
		/// </summary>
		/// <param name="g">The gui texture.</param>
		/// <param name="width">The new width.</param>
		/// <param name="height">The new height.</param>
		protected void ScaleTexture(UnityEngine.GUITexture g, float width, float height)
		{
			if (g != null)
			{
				// The factor is capped at 1, so 0.5 gives half the texture size and 2 gives its
				// native size. Height also uses the width factor, keeping the texture's aspect
				// ratio.
				float rwidth = g.texture.width * (width > 1f ? 1f : width);
				float rheight = g.texture.height * (width > 1f ? 1f : width);
				// A negative half-size offset centres the inset on the element's position.
				g.pixelInset = new Rect(-rwidth * 0.5f, -rheight * 0.5f, rwidth, rheight);
			}
		}

		/// <summary>
		/// Resize the width and height.
		/// </summary>
		/// <param name="g">The gui texture.</param>
		/// <param name="width">The new width.</param>
		/// <param name="height">The new height.</param>
		protected void ScaleTextureSoftly(UnityEngine.GUITexture g, float width, float height)
		{
			if (g != null)
			{
				// Always zoom width
				float new_width = width;

				if (width > 1f)
				{
					// Only half the growth above 1 is applied: 2 becomes 1.5, 3 becomes 2, and
					// factors up to 1 are used as they are.
					float temp = width - 1f;
					temp *= 0.5f;
					new_width = 1f + temp;
				}

				float rwidth = g.texture.width * new_width;
				float rheight = g.texture.height * new_width;
				g.pixelInset = new Rect(-rwidth * 0.5f, -rheight * 0.5f, rwidth, rheight);
			}
		}

		#endregion

		#region Unity events

		/// <summary>
		/// Processes a frame.
		/// </summary>
		public virtual void ProcessFrame()
		{
		}

		/// <summary>
		/// Raises the reset event.
		/// </summary>
		public void Reset()
		{
			this.elapsed = this.frameDelta = -1f;

			foreach (KeyValuePair<UnityEngine.GUIElement, float> pair in originalAlphas)
			{
				(pair.Key as UnityEngine.GUIElement).gameObject.SetActive(true);
				SetElementAlpha(pair.Key, pair.Value);
			}
			fadingOut.Clear();
		}

		/// <summary>
		/// Applies a fade.
		/// </summary>
		public virtual void ApplyFade(float oldResolution, float newResolution)
		{
		}

		/// <summary>
		/// Changes the GUI alpha.
		/// </summary>
		/// <param name="gui">GUI.</param>
		/// <param name="alpha">Alpha.</param>
		protected void SetElementAlpha(UnityEngine.GUIElement gui, float alpha)
		{
			if (gui is UnityEngine.GUITexture)
			{
				UnityEngine.GUITexture tex = gui as UnityEngine.GUITexture;
				Color color = tex.color;
				color.a = alpha;
				tex.color = color;
			}
			else if (gui is UnityEngine.GUIText)
			{
				UnityEngine.GUIText text = (gui as UnityEngine.GUIText);
				Color color = text.material.color;
				color.a = alpha;
				text.material.color = color;
			}
		}

		/// <summary>
		/// Start timed hiding
		/// </summary>
		protected void BeginFadeOut(UnityEngine.GUIElement gui)
		{
			float alpha;
			if (fadingOut.TryGetValue(gui, out alpha))
			{
				// Restarting an element that is already fading gives it the full FadeDuration
				// again.
				fadingOut[gui] = FadeDuration;
			}
			else
			{
				fadingOut.Add(gui, FadeDuration);
			}
		}

		/// <summary>
		/// Cancel timed hiding
		/// </summary>
		protected void EndFadeOut(UnityEngine.GUIElement gui)
		{
			// Restore alpha to original
			float alpha = originalAlphas[gui];
			SetElementAlpha(gui, alpha);

			(gui as UnityEngine.GUIElement).gameObject.SetActive(true);

			fadingOut.Remove(gui);
		}

		/// <summary>
		/// Updates the timed hiding effect.
		/// </summary>	
		public virtual bool Update()
		{
			// On the first frame after construction or Reset, elapsed is seeded with now, so
			// frameDelta is 0 rather than the whole app time.
			if (elapsed < 0.0f)
				elapsed = Global.AppTimeSeconds();

			frameDelta = Global.AppTimeSeconds() - elapsed;
			elapsed = Global.AppTimeSeconds();

			// Time keeps advancing while paused, so after resuming, frameDelta covers one frame,
			// not the pause, and fades resume where they stopped.
			if (raceMode.IsPaused)
				return false;

			// An index loop is used because entries are removed mid-loop, which a foreach over the
			// dictionary would not allow.
			for (int i = 0; i < fadingOut.Count; ++i)
			{
				KeyValuePair<UnityEngine.GUIElement, float> pair = fadingOut.ElementAt(i);
				float remainingTime = fadingOut[pair.Key] - frameDelta;

				if (remainingTime <= 0)
				{
					(pair.Key as UnityEngine.GUIElement).gameObject.SetActive(false);

					// Rewind the index
					--i;

					// Remove the element
					fadingOut.Remove(pair.Key);
				}
				else
				{
					// Every element passed to BeginFadeOut needs an entry in originalAlphas, or
					// this lookup throws.
					float origAlpha = originalAlphas[pair.Key];

					// With FadeDuration 1 and 0.25 seconds left, the element shows at a quarter of
					// its original alpha.
					float ratio = remainingTime / FadeDuration;

					// Adjust alpha
					SetElementAlpha(pair.Key, origAlpha * ratio);

					fadingOut[pair.Key] = remainingTime;
				}
			}

			return true;
		}

		#endregion
	}

	/// <summary>
	/// Throttle and brake input controller.
	/// </summary>
	public class PedalInput : TouchInputBase
	{
		/// <summary>
		/// Whether the throttle is applied by default.
		/// </summary>
		protected bool brakeEnabled;

		/// <summary>
		/// The brake zone.
		/// </summary>
		protected TouchZone brakeZone;

		/// <summary>
		/// The throttle zone.
		/// </summary>
		protected TouchZone throttleZone;

		/// <summary>
		/// The brake input.
		/// </summary>
		protected float brakeInput;

		/// <summary>
		/// The steer input. Negative is left, positive is right.
		/// </summary>
		protected float steerInput;

		/// <summary>
		/// The throttle input.
		/// Positive value means throttle, negative value means brake.
		/// </summary>
		protected float throttleInput;

		/// <summary>
		/// Initializes a new instance of the <see cref="RaceControls.PedalInput"/> class.
		/// </summary>
		/// <param name="_name">The name of the controller.</param>
		/// <param name="_brakeEnabled">Whether the throttle is applied by default.</param>
		public PedalInput(string _name, bool _brakeEnabled) : base(_name)
		{
			this.brakeEnabled = _brakeEnabled;

			this.brakeZone = new TouchZone("Brake", new Rect(0, 0, 0, 0));
			this.throttleZone = new TouchZone("Throttle", new Rect(0, 0, 0, 0));
		}

		public bool HasBrake
		{
			get
			{
				return brakeEnabled;
			}
		}

		/// <summary>
		/// Gets the brake zone.
		/// </summary>
		public TouchZone BrakeZone
		{
			get
			{
				return brakeZone;
			}
		}

		/// <summary>
		/// Gets the throttle zone.
		/// </summary>
		public TouchZone ThrottleZone
		{
			get
			{
				return throttleZone;
			}
		}

		public float BrakeInput
		{
			get
			{
				return brakeInput;
			}
		}

		public float SteerInput
		{
			get
			{
				return steerInput;
			}
		}

		public float ThrottleInput
		{
			get
			{
				return throttleInput;
			}
		}

		protected override void ReleaseTouch(int fingerId)
		{
			base.ReleaseTouch(fingerId);
			// Each zone frees itself only if it holds this finger.
			brakeZone.TryRelease(fingerId);
			throttleZone.TryRelease(fingerId);
		}

		public override void Update()
		{
			// Inputs are cleared each frame before reading, so a released control drops to 0. With
			// brakeEnabled, throttle defaults to 1 and only a brake touch or key changes it.
			throttleInput = 0f;
			brakeInput = 0f;
			steerInput = 0f;
			if (brakeEnabled)
			{
				throttleInput = 1f;
			}
			base.Update();
		}

		protected override void ProcessKeyboardInput()
		{
			steerInput = 0f;
			if (Input.GetKey(KeyCode.LeftArrow))
			{
				steerInput = -1f;
			}
			else if (Input.GetKey(KeyCode.RightArrow))
			{
				steerInput = 1f;
			}
			// Up wins when both Up and Down are held.
			throttleInput = Input.GetKey(KeyCode.UpArrow) ? 1f : Input.GetKey(KeyCode.DownArrow) ? -1f : 0f;
		}

		protected override void ProcessTouchInput()
		{
			// Touches are dispatched first so the zone states read below are current.
			base.ProcessTouchInput();
			// Brake is checked first, so it wins when both zones are held.
			if (brakeZone.IsActive)
			{
				throttleInput = -1f;
			}
			else if (throttleZone.IsActive)
			{
				throttleInput = 1f;
			}
		}

		protected override void ProcessTouch(Touch touch)
		{
			base.ProcessTouch(touch);
			// Both zones see every touch, so overlapping bounds would let one finger hold both.
			brakeZone.OnTouch(touch);
			throttleZone.OnTouch(touch);
		}

		public virtual void ResetControls()
		{
		}

		public virtual bool IsSteeringActive()
		{
			return false;
		}

		public virtual void ApplySettings(PedalInputOverlay overlay)
		{
		}
	}

	/// <summary>
	/// Horizontal race input controller.
	/// </summary>
	public class LeftRightSteeringInput : PedalInput
	{
		/// <summary>
		/// The race steer left.
		/// </summary>
		private TouchZone _raceSteerLeft;

		/// <summary>
		/// The race steer right.
		/// </summary>
		private TouchZone _raceSteerRight;

		/// <summary>
		/// Initializes a new instance of the <see cref="RaceControls.LeftRightSteeringInput"/> class.
		/// </summary>
		/// <param name="_name">The name of the controller name.</param>
		public LeftRightSteeringInput (string _name) : base(_name, true)
		{
			// Left steering covers the left quarter and brake the middle half; right steering
			// starts at three quarters.
			this._raceSteerLeft = new TouchZone("Left", new Rect(0, 0, Screen.width * 0.25f, touchBandHeight));
			this.brakeZone.bounds = new Rect(Screen.width * 0.25f, 0, Screen.width * 0.5f, touchBandHeight);
			this._raceSteerRight = new TouchZone("Right", new Rect(Screen.width * 0.75f, 0, Screen.width, touchBandHeight));
		}

		/// <summary>
		/// Gets the race steer left.
		/// </summary>
		public new TouchZone HasBrake
		{
			get
			{
				return _raceSteerLeft;
			}
		}

		/// <summary>
		/// Gets the race steer right.
		/// </summary>
		public new TouchZone BrakeZone
		{
			get
			{
				return _raceSteerRight;
			}
		}

		#region TOUCH

		protected override void ReleaseTouch(int fingerId)
		{
			base.ReleaseTouch(fingerId);
			_raceSteerRight.TryRelease(fingerId);
			_raceSteerLeft.TryRelease(fingerId);
		}

		protected override void ProcessTouch(Touch touch)
		{
			base.ProcessTouch(touch);
			// With else-if, the right zone never sees a touch the left zone took, so left wins for
			// one finger. Steering is set only for fingers still down, and Update resets it each
			// frame.
			if (_raceSteerLeft.OnTouch(touch))
			{
				steerInput = -1f;
			}
			else if (_raceSteerRight.OnTouch(touch))
			{
				steerInput = 1f;
			}
		}

		#endregion
	}
}
