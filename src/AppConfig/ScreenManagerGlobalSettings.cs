/*
 * Keeps the window size and fullscreen flag in its own PlayerPrefs keys and deletes the three
 * "Screenmanager" keys the Unity player writes. Save runs first and turns the mechanism on only
 * when enabled, Global.CurrentPlatform() is 0 and no -popupwindow argument is given. Initialize
 * then loads the stored values or seeds them from the live screen. SetResolution requests a change
 * and marks it pending. Update, driven each frame, persists the values once IsReady sees that the
 * change has landed. The getters return the stored fields only while s_useStored is set, otherwise
 * the live Screen values.
 */
using System;
using App.Core;
using UnityEngine;

namespace AppConfig
{
	public class ResolutionStore
	{
		private static readonly string UnityFullscreenKey = "Screenmanager Is Fullscreen mode";

		private static readonly string UnityHeightKey = "Screenmanager Resolution Height";

		private static readonly string UnityWidthKey = "Screenmanager Resolution Width";

		private static readonly string FullscreenKey = "fullscreen";

		private static readonly string HeightKey = "height";

		private static readonly string WidthKey = "width";

		/// <summary>
		/// Last requested or loaded mode, together with s_height and s_width; the getters read
		/// these only while s_useStored is true.
		/// </summary>
		private static bool s_fullscreen;

		private static int s_height;

		/// <summary>
		/// Set only by Save; while false, ClearUnityPrefs, LoadStored and Initialize do nothing,
		/// and StoreValues writes nothing because s_useStored is false too.
		/// </summary>
		private static bool s_enabled;

		/// <summary>
		/// Stays false under -popupwindow even when enabled, so the getters report the live screen.
		/// </summary>
		private static bool s_useStored;

		/// <summary>
		/// Raised whenever Screen.SetResolution is called and lowered by IsReady once the change is
		/// observed.
		/// </summary>
		private static bool s_pendingChange;

		/// <summary>
		/// Raised only on the enabled path; tells Update to write the stored keys after IsReady
		/// passes.
		/// </summary>
		private static bool s_updatePending;

		private static int s_width;

		public static bool IsFullscreen()
		{
			return (!s_useStored) ? Screen.fullScreen : s_fullscreen;
		}

		public static int GetHeight()
		{
			return (!s_useStored) ? Screen.height : s_height;
		}

		public static int GetWidth()
		{
			return (!s_useStored) ? Screen.width : s_width;
		}

		/// <summary>
		/// Disabled, it only waits for Screen.fullScreen to match the request. Enabled, it waits
		/// until the Unity player has written at least one of its keys again, since SetResolution
		/// deleted them. On the macOS player it also waits for the fullscreen flag.
		/// </summary>
		public static bool IsReady()
		{
			if (!s_enabled)
			{
				if (s_pendingChange)
				{
					if (Screen.fullScreen != s_fullscreen)
					{
						return false;
					}

					s_pendingChange = false;
				}

				return true;
			}

			if (s_pendingChange)
			{
				if (!PlayerPrefs.HasKey(UnityFullscreenKey) && !PlayerPrefs.HasKey(UnityWidthKey) && !PlayerPrefs.HasKey(UnityHeightKey))
				{
					return false;
				}

				if (Application.platform == RuntimePlatform.OSXPlayer && Screen.fullScreen != s_fullscreen)
				{
					return false;
				}

				s_pendingChange = false;
			}

			return true;
		}

		public static void ClearIfReady()
		{
			if (IsReady())
			{
				ClearUnityPrefs();
			}
		}

		public static void Save(bool enabled, int width, int height, bool fullscreen)
		{
			// Any platform value other than 0 switches the store off, and the getters fall back to
			// Screen.
			if (!enabled || Global.CurrentPlatform() != 0)
			{
				s_enabled = false;
				s_useStored = false;
				return;
			}

			s_enabled = true;
			s_useStored = true;
			string[] commandLineArgs = Environment.GetCommandLineArgs();
			foreach (string text in commandLineArgs)
			{
				if (text.Contains("-popupwindow"))
				{
					s_useStored = false;
					break;
				}
			}

			// When the stored keys exist, LoadStored has already read them into the fields, so the
			// arguments are ignored; only a first run seeds the keys from them.
			if (s_useStored && !LoadStored())
			{
				PlayerPrefs.SetInt(FullscreenKey, fullscreen ? 1 : 0);
				PlayerPrefs.SetInt(HeightKey, height);
				PlayerPrefs.SetInt(WidthKey, width);
				PlayerPrefs.Save();
			}
		}

		public static void Initialize()
		{
			if (!s_enabled)
			{
				return;
			}

			ClearUnityPrefs();
			if (!s_useStored)
			{
				return;
			}

			// With no stored keys yet, the current screen becomes the stored mode. Otherwise the
			// stored mode is applied, since the getters return the loaded fields here.
			if (!LoadStored())
			{
				s_fullscreen = Screen.fullScreen;
				s_height = Screen.height;
				s_width = Screen.width;
				StoreValues();
			}
			else
			{
				SetResolution(GetWidth(), GetHeight(), IsFullscreen());
			}
		}

		public static void SetResolution(int width, int height, bool fullscreen)
		{
			s_fullscreen = fullscreen;
			s_width = width;
			s_height = height;
			// Disabled: the fields are still updated, but Screen.SetResolution is called only when
			// something differs.
			if (!s_enabled)
			{
				if (Screen.fullScreen == fullscreen && Screen.width == width && Screen.height == height)
				{
					return;
				}

				s_pendingChange = true;
				Screen.SetResolution(width, height, fullscreen);
				return;
			}

			ClearUnityPrefs();
			// Nothing will change on screen, so the values are written at once instead of waiting
			// for Update.
			if (Screen.fullScreen == fullscreen && Screen.width == width && Screen.height == height)
			{
				StoreValues();
				return;
			}

			s_pendingChange = true;
			Screen.SetResolution(width, height, fullscreen);
			s_updatePending = true;
		}

		public static void Update()
		{
			if (!s_enabled || !s_updatePending)
			{
				return;
			}

			if (!IsReady())
			{
				return;
			}

			ClearUnityPrefs();
			StoreValues();
			s_updatePending = false;
		}

		private static void ClearUnityPrefs()
		{
			if (s_enabled)
			{
				PlayerPrefs.DeleteKey(UnityFullscreenKey);
				PlayerPrefs.DeleteKey(UnityHeightKey);
				PlayerPrefs.DeleteKey(UnityWidthKey);
				PlayerPrefs.Save();
			}
		}

		private static bool LoadStored()
		{
			// Reports success when disabled, so callers skip writing keys.
			if (!s_enabled)
			{
				return true;
			}

			if (!PlayerPrefs.HasKey(FullscreenKey) || !PlayerPrefs.HasKey(WidthKey) || !PlayerPrefs.HasKey(HeightKey))
			{
				return false;
			}

			s_fullscreen = PlayerPrefs.GetInt(FullscreenKey) == 1;
			s_height = PlayerPrefs.GetInt(HeightKey);
			s_width = PlayerPrefs.GetInt(WidthKey);
			return true;
		}

		private static void StoreValues()
		{
			if (s_useStored)
			{
				PlayerPrefs.SetInt(FullscreenKey, s_fullscreen ? 1 : 0);
				PlayerPrefs.SetInt(HeightKey, s_height);
				PlayerPrefs.SetInt(WidthKey, s_width);
				PlayerPrefs.Save();
			}
		}
	}
}
