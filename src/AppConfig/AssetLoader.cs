using System.Collections.Generic;
using System.Net.NetworkInformation;
using UnityEngine;

namespace AppConfig
{
	/// <summary>Loading of assets outside the asset bundles and the engine facts that loading depends on.</summary>
	public static class AssetLoader
	{
		/// <summary>
		/// Only project paths under this prefix can be loaded. LoadFromAssetDatabaseOrResources
		/// strips the prefix to get the path that Resources expects.
		/// </summary>
		private const string ResourcesFolder = "Assets/Resources/";

		/// <summary>True when log lines carry their time (development builds).</summary>
		public static bool a()
		{
			return Debug.isDebugBuild;
		}

		/// <summary>The server address that every HTTP request tries before the host of its URL (HttpRequest): the
		/// environment's GAME_SERVER ("ip:port"), else Assets/Config/ServerOverride.xml
		/// (&lt;ServerOverride&gt;&lt;Ip/&gt;&lt;Port/&gt;&lt;/ServerOverride&gt;); empty ip when neither is set.</summary>
		public static void A(out string ip, out int port)
		{
			ip = string.Empty;
			port = 0;
			string address = System.Environment.GetEnvironmentVariable("GAME_SERVER");
			if (!string.IsNullOrEmpty(address))
			{
				int colon = address.LastIndexOf(':');
				ip = colon < 0 ? address : address.Substring(0, colon);
				// int.Parse throws on a port that is not a number; nothing here catches it.
				port = colon < 0 ? 80 : int.Parse(address.Substring(colon + 1));
				return;
			}
			string path = System.IO.Path.Combine(Application.dataPath, "Config/ServerOverride.xml");
			if (!System.IO.File.Exists(path))
			{
				return;
			}
			System.Xml.XmlDocument document = new System.Xml.XmlDocument();
			document.Load(path);
			System.Xml.XmlNode ipNode = document.SelectSingleNode("/ServerOverride/Ip");
			System.Xml.XmlNode portNode = document.SelectSingleNode("/ServerOverride/Port");
			// Both nodes must be present. With only one of them, ip stays empty and no override
			// applies.
			if (ipNode != null && portNode != null)
			{
				ip = ipNode.InnerText.Trim();
				port = int.Parse(portNode.InnerText.Trim());
			}
		}

		/// <summary>Stops the application (the editor's play mode, or the player).</summary>
		public static void C()
		{
			Application.Quit();
		}

		/// <summary>The Android texture subtargets, in the order of XmlLocalSettingsDialogApp.BsAndroidBuildSubtarget.</summary>
		public static string[] D()
		{
			return new string[] { "Generic", "DXT", "PVRTC", "ATC", "ETC" };
		}

		/// <summary>The hardware addresses of the machine's network interfaces.</summary>
		public static string[] GetNetworkInterfaces()
		{
			List<string> addresses = new List<string>();
			try
			{
				foreach (NetworkInterface networkInterface in NetworkInterface.GetAllNetworkInterfaces())
				{
					string address = networkInterface.GetPhysicalAddress().ToString();
					// Interfaces without a hardware address give an empty string and are left out.
					if (!string.IsNullOrEmpty(address))
					{
						addresses.Add(address);
					}
				}
			}
			catch (NetworkInformationException)
			{
				// Returns null here, not an empty array, so callers must check for both.
				return null;
			}
			return addresses.ToArray();
		}

		/// <summary>Scenes load blocking where the engine has no asynchronous level loading (Unity without Pro licence).</summary>
		public static bool IsBlockingMode()
		{
			return !Application.HasProLicense();
		}

		public static bool IsLoading()
		{
			return Application.isLoadingLevel;
		}

		/// <summary>True where assets come from the asset bundles: a player, or the editor simulating the bundle loading.</summary>
		public static bool UseBundles()
		{
			return !Application.isEditor || App.Core.Global.IsRuntimeFlagEnabled(FeatureFlags.SimulateBundleLoading);
		}

		/// <summary>The same under the name that the ad manager calls.</summary>
		public static bool UseAssetBundles() { return UseBundles(); }

		/// <summary>Lets the device vibrate (a crash in the race).</summary>
		public static void Vibrate() { UnityEngine.Handheld.Vibrate(); }

		/// <summary>Loads an asset by its project path where the assets are not bundled (the editor's asset database).</summary>
		public static Object Load(string path)
		{
			return LoadFromAssetDatabaseOrResources(path);
		}

		/// <summary>Loads a project path ("Assets/Resources/dir/name.ext") through Resources; null when absent or outside Resources.</summary>
		public static Object LoadFromAssetDatabaseOrResources(string path)
		{
			// The prefix test is exact, so a path under any other folder returns null without
			// calling Resources.
			if (string.IsNullOrEmpty(path) || !path.StartsWith(ResourcesFolder))
			{
				return null;
			}
			string resourcePath = path.Substring(ResourcesFolder.Length);
			int extension = resourcePath.LastIndexOf('.');
			// Only a dot after the last slash counts as an extension.
			// "Assets/Resources/ui/icon.png" becomes "ui/icon", while "ui.v2/icon" keeps its name.
			if (extension > resourcePath.LastIndexOf('/'))
			{
				resourcePath = resourcePath.Remove(extension);
			}
			return Resources.Load(resourcePath);
		}
	}
}
