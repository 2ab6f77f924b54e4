using System;
using App.Configuration;
using App.Core;
using AppConfig;
using ProtoBuf;
using Magic.Game.Common.User;

/// <summary>Keeps the user config: read on first use from the player storage (encrypted), or made from the
/// app config's UserConfig section when the user has none yet; Save writes it back.</summary>
public class UserConfigManager : State
{
	/// <summary>
	/// Key under which PlayerStorage keeps the user config; changing it leaves configs saved under
	/// the old key unread.
	/// </summary>
	public const string StorageKey = "userconfig";

	private XmlUserConfig config;

	public XmlUserConfig Config
	{
		get
		{
			if (config == null)
			{
				Load();
			}
			return config;
		}
	}

	public void Save()
	{
		// Goes through Config, not the field, so a config never loaded is read or made first and
		// the log line below never sees null.
		new PlayerStorage().SaveObject<XmlUserConfig>(StorageKey, Config);
		Global.LogCategoryInfo(LogCat.STATE, "UserConfigManager: saved, language " + config.Language, null);
	}

	public void SaveConfig() { Save(); }

	public void SaveProfileAndPlayerSettings() { Save(); }

	/// <summary>The config is read again on its next use.</summary>
	public void MarkForReload()
	{
		config = null;
	}

	private void Load()
	{
		config = new PlayerStorage().LoadObject<XmlUserConfig>(StorageKey);
		if (config != null)
		{
			Global.LogCategoryInfo(LogCat.STATE, "UserConfigManager: read the saved config, language " + config.Language, null);
			return;
		}
		if (AppConfig2.IsLoaded() && AppConfig2.HasSection<XmlUserConfig>())
		{
			// A copy, so later edits to the user config leave the app config's own section
			// unchanged.
			config = Serializer.DeepClone(AppConfig2.GetSection<XmlUserConfig>());
		}
		else
		{
			// Without an app config section, the defaults are a fresh instance of the type
			// Global.FindLeafTypeInAssembly returns for XmlUserConfig.
			config = (XmlUserConfig)Activator.CreateInstance(Global.FindLeafTypeInAssembly(typeof(XmlUserConfig)));
		}
		Global.LogCategoryInfo(LogCat.STATE, "UserConfigManager: no saved config, defaults with language " + config.Language, null);
	}
}
