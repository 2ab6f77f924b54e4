/*
 * Loads and saves the package's game settings as XML. In the editor the settings come from the
 * package template chosen in the dialog settings for the current build target, so no XML file is
 * read. In players the XML is read from "package.xml" on desktop platforms and from the
 * Assets/Resources path on web and mobile platforms. Saving always writes to the Assets/Resources
 * path and returns that path.
 */
using UnityEngine;
using System.Xml.Serialization;
using App.Core;
using App.Configuration;

namespace AppConfig
{
    public class PackageSettings
    {	
		private const string PackageXmlPath = "Assets/Resources/package.xml";

		public static XmlGameSettingsBase ReadGameSettings() {
			if (Application.isEditor) {
				string selectedPackage = Global.DialogSettings().BsSelectedPackage;
				// Looks up the package template by build target and the package selected in the
				// dialog settings.
				XmlAppPackage package = AppConfig2.GetSection<XmlAppSectionPackages>().GetPackageTemplate(Global.BuildTarget(), selectedPackage);
				return package.GameSettings;
			}  
			XmlGameSettingsBase settings = null;
			switch (Application.platform) {
			case RuntimePlatform.OSXEditor:
			case RuntimePlatform.OSXPlayer:
			case RuntimePlatform.WindowsPlayer:
			case RuntimePlatform.WindowsEditor:
			case RuntimePlatform.LinuxPlayer:
				// The parsed XML must have a root of XmlGameSettingsBase; any other type becomes
				// null through the "as" cast.
				settings = XmlTools.LoadXmlFromString(Global.ReadText("package.xml")) as XmlGameSettingsBase;
				break;
			case RuntimePlatform.OSXWebPlayer:
			case RuntimePlatform.WindowsWebPlayer:
			case RuntimePlatform.IPhonePlayer:
			case RuntimePlatform.Android:
				settings = XmlTools.LoadXmlFromString(Global.ReadText(PackageSettings.PackageXmlPath)) as XmlGameSettingsBase;
				break;
			// Any platform not listed is logged and leaves settings null.
			default:
				Global.LogError("unexpected platform " + Global.CurrentMagicPlatform());
				break;
			}
			// A null result, from an unknown platform or an unparsable file, is passed to
			// MagicApplication.F with a message and is still returned.
			if (settings == null) {
				MagicApplication.F ("PackageInfo.ReadGameSettings failed");
			}
			return settings;
		}

		public static string SaveGameSettings(XmlGameSettingsBase settings) {
			XmlTools.SaveXml (PackageXmlPath, settings);
			return PackageXmlPath;
		}
	}
}
