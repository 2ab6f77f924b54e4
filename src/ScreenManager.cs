/*
 * Singleton state that follows the window size and mode, derives a pixel scaling relative to a
 * base aspect, and pushes the resulting aspect to every registered CameraFullscreenAspect. Awake
 * takes the base aspect from the last entry of Screen.resolutions on desktop, runs
 * ResolutionStore.Initialize and picks the default fullscreen size. UpdateOrdered polls the screen
 * size, rescales on change and, through CheckForScreenChange, follows mode changes made outside
 * this class. OnRenderObject drives ResolutionStore.Update. ApplyFullscreen and ApplyWindowed
 * first set the camera scale and then ask ResolutionStore for the mode.
 */
using System.Collections.Generic;
using System.Linq;
using AppConfig;
using App.Core;
using UnityEngine;

public class ScreenManager : State
{
	private static ScreenManager m_instance;

	private int m_editorLastWith;

	private int m_editorLastHeight;

	private int m_lastWindowWith;

	private int m_lastWindowHeight;

	protected float BaseAspect;

	private float m_PixelScaling = 1f;

	private int m_HorizontalRes;

	private float m_HorizontalAspect;

	private int m_defaultScreenWidth;

	private int m_defaultScreenHeight;

	private List<CameraFullscreenAspect> m_cameraAspectObjects = new List<CameraFullscreenAspect>();

	/// <summary>
	/// In the editor it returns the live size; elsewhere it returns the size last seen by Awake or
	/// UpdateOrdered, and 0 while no instance exists.
	/// </summary>
	public static int Height
	{
		get
		{
			if (Application.isEditor)
			{
				return Screen.height;
			}

			return (!(m_instance == null)) ? m_instance.m_editorLastHeight : 0;
		}
	}

	public static float PixelScaling => (!(m_instance == null)) ? m_instance.m_PixelScaling : 1f;

	public static int Width
	{
		get
		{
			if (Application.isEditor)
			{
				return Screen.width;
			}

			return (!(m_instance == null)) ? m_instance.m_editorLastWith : 0;
		}
	}

	/// <summary>
	/// The narrowed width when scaling is active, otherwise Width.
	/// </summary>
	public static int WidthScaled
	{
		get
		{
			if (m_instance == null)
			{
				return 0;
			}

			return (m_instance.m_HorizontalRes <= 0) ? Width : m_instance.m_HorizontalRes;
		}
	}

	public override void Awake()
	{
		base.Awake();
		m_instance = this;
		int num = 0;
		int num2 = 0;
		if (Application.platform != RuntimePlatform.IPhonePlayer && Application.platform != RuntimePlatform.Android)
		{
			num = Screen.resolutions.Last().width;
			num2 = Screen.resolutions.Last().height;
			BaseAspect = (float)num / (float)num2;
		}

		OnPreInitialize();
		ResolutionStore.Initialize();
		m_editorLastWith = ResolutionStore.GetWidth();
		m_editorLastHeight = ResolutionStore.GetHeight();
		m_lastWindowWith = m_editorLastWith;
		m_lastWindowHeight = m_editorLastHeight;
		switch (Application.platform)
		{
		case RuntimePlatform.IPhonePlayer:
		case RuntimePlatform.Android:
			// Mobile platforms use the window itself as the base aspect and default size.
			BaseAspect = (float)m_lastWindowWith / (float)m_lastWindowHeight;
			m_defaultScreenWidth = m_lastWindowWith;
			m_defaultScreenHeight = m_lastWindowHeight;
			break;
		default:
			{
				bool flag = ResolutionStore.IsFullscreen();
				// Windowed with known resolutions: the default fullscreen size becomes the last
				// listed resolution. Fullscreen: the stored size is kept, scaled by its aspect
				// over the base, so 1280x1024 (1.25) on a 1920x1080 base (about 1.778) gives a
				// scale of about 0.703.
				if (!flag && Screen.resolutions.Count() > 0)
				{
					m_defaultScreenWidth = num;
					m_defaultScreenHeight = num2;
					break;
				}

				m_defaultScreenWidth = ResolutionStore.GetWidth();
				m_defaultScreenHeight = ResolutionStore.GetHeight();
				float horizontal = (float)m_defaultScreenWidth / (float)m_defaultScreenHeight;
				SetCameraAspectScale(horizontal / BaseAspect, m_defaultScreenWidth, m_defaultScreenHeight);
				break;
			}
		}
	}

	public override void OnActivateStateNode()
	{
		base.OnActivateStateNode();
		// Cameras found on activation get the current override, but only if scaling is not 1.
		this.RegisterAllObjectsOfType(m_cameraAspectObjects, delegate(CameraFullscreenAspect asp)
		{
			SetCameraAspectCorrection(asp);
		}, null);
	}

	public override void UpdateOrdered()
	{
		base.UpdateOrdered();
		switch (Application.platform)
		{
		case RuntimePlatform.IPhonePlayer:
		case RuntimePlatform.Android:
			break;
		default:
			{
				int width = Screen.width;
				int height = Screen.height;
				// On a size change the current scaling is kept, and the narrowed width and aspect
				// are recomputed for the new size.
				if (m_editorLastWith != width || m_editorLastHeight != height)
				{
					SetCameraAspectScale(m_PixelScaling, width, height);
				}

				m_editorLastWith = width;
				m_editorLastHeight = height;
				break;
			}
		}

		CheckForScreenChange();
	}

	public void ApplyWindowed()
	{
		// Windowed mode always uses scale 1, so every camera override is cleared.
		if (!Global.IsDebugFeatureEnabled())
		{
			SetCameraAspectScale(1f, m_lastWindowWith, m_lastWindowHeight);
			ResolutionStore.SetResolution(m_lastWindowWith, m_lastWindowHeight, false);
		}
	}

	public void ApplyFullscreen()
	{
		// Fullscreen is never applied in the editor or with the debug feature on.
		if (Global.IsDebugFeatureEnabled() || Application.isEditor)
		{
			return;
		}

		float horizontal = (float)m_defaultScreenWidth / (float)m_defaultScreenHeight;
		SetCameraAspectScale(horizontal / BaseAspect, m_defaultScreenWidth, m_defaultScreenHeight);
		ResolutionStore.SetResolution(m_defaultScreenWidth, m_defaultScreenHeight, true);
	}

	public static ScreenManager GetInstance()
	{
		// Unity's overloaded bool is false for a destroyed object whose reference is still set;
		// that case fails, and then the instance is looked up again.
		if (m_instance)
		{
			return m_instance;
		}

		if (!ReferenceEquals(m_instance, null))
		{
			Global.Fail("ScreenManager destroyed but singleton left over");
		}

		return m_instance = State.GetSystem<ScreenManager>();
	}

	protected virtual void OnPreInitialize()
	{
	}

	public void OnRenderObject()
	{
		ResolutionStore.Update();
	}

	public float GetAspect()
	{
		// Falls back to Width over Height until an aspect has been computed.
		return (!(m_HorizontalAspect > 0f)) ? ((float)Width / (float)Height) : m_HorizontalAspect;
	}

	public void SetResolution(int width, int height, bool fullscreen)
	{
		// Sets both the windowed and the fullscreen target to the requested size before applying
		// the mode.
		if (!Global.IsDebugFeatureEnabled())
		{
			m_lastWindowWith = width;
			m_lastWindowHeight = height;
			m_defaultScreenWidth = width;
			m_defaultScreenHeight = height;
			if (fullscreen)
			{
				ApplyFullscreen();
			}
			else
			{
				ApplyWindowed();
			}
		}
	}

	public void SyncScreenMode()
	{
		if (Screen.fullScreen)
		{
			ApplyFullscreen();
		}
		else
		{
			ApplyWindowed();
		}
	}

	private void SetCameraAspectCorrection(CameraFullscreenAspect cmr)
	{
		if (m_PixelScaling != 1f)
		{
			cmr.SetAspectOverride(m_HorizontalAspect);
		}
	}

	private void CheckForScreenChange()
	{
		if (Global.IsDebugFeatureEnabled() || Global.CurrentPlatform() != 0 || !ResolutionStore.IsReady())
		{
			return;
		}

		// Acts only when the stored mode differs from the live one. It re-applies the stored size
		// in the live mode if the fullscreen flag changed or the stored mode is windowed; a
		// fullscreen size mismatch alone is left alone.
		if (ResolutionStore.IsFullscreen() != Screen.fullScreen || ResolutionStore.GetHeight() != Screen.height || ResolutionStore.GetWidth() != Screen.width)
		{
			if (ResolutionStore.IsFullscreen() != Screen.fullScreen || !ResolutionStore.IsFullscreen())
			{
				SetResolution(ResolutionStore.GetWidth(), ResolutionStore.GetHeight(), Screen.fullScreen);
			}
		}
	}

	private void SetCameraAspectScale(float scale, int width, int height)
	{
		// A scale of zero or less is ignored, and the previous scaling stays.
		if (!(scale <= 0f))
		{
			m_PixelScaling = scale;
			if (scale == 1f)
			{
				m_HorizontalRes = 0;
				m_HorizontalAspect = (float)width / (float)height;
			}
			else
			{
				// Continuing the example, 1 / 0.703 * 1280 truncates to about 1820, and 1820 /
				// 1024 is about 1.778, the base aspect again.
				m_HorizontalRes = (int)(1f / m_PixelScaling * (float)width);
				m_HorizontalAspect = (float)m_HorizontalRes / (float)height;
			}

			ReportScreenAspectChanged();
		}
	}

	private void ReportScreenAspectChanged()
	{
		// Only cameras registered in OnActivateStateNode are updated.
		foreach (CameraFullscreenAspect cameraAspectObject in m_cameraAspectObjects)
		{
			if (m_PixelScaling != 1f)
			{
				cameraAspectObject.SetAspectOverride(m_HorizontalAspect);
			}
			else
			{
				cameraAspectObject.ClearAspectOverride();
			}
		}
	}
}
