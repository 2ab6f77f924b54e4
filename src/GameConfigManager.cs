/*
 * Keeps one XML config section of type TType, loaded at Initialize from PlayerPrefs on the web
 * player or from an XML file otherwise, and saved back the same way. The Config getter fills gaps:
 * with nothing loaded it clones the AppConfig2 default section, or makes an empty one; a loaded
 * config first gets defaults copied into its null fields and is then saved. Once loading has
 * finished, each update saves this config and the AdManagerIga data.
 */
using System;
using System.IO;
using System.Reflection;
using App.Configuration;
using App.Core;

public class GameConfigManager<TType> : State where TType : XmlSection, new()
{
	protected TType config;

	private bool reloadMarked;

	private bool mergeDefaultsPending = true;

	public TType Config
	{
		get
		{
			if (this.config == null)
			{
				this.LoadDefaultConfig();
				if (this.config == null)
				{
					Global.LogInfo(typeof(TType).Name + ": fallback to empty config", null);
					this.config = Activator.CreateInstance<TType>();
				}
				this.mergeDefaultsPending = false;
			}
			else if (this.mergeDefaultsPending)
			{
				// The flag is cleared before SaveConfig, which reads Config again, so that nested
				// read returns without merging a second time.
				this.mergeDefaultsPending = false;
				if (this.config != null)
				{
					GameConfigManager<TType>.MergeMissingFields(this.config, AppConfig2.GetSection<TType>());
				}
				this.SaveConfig();
			}
			return this.config;
		}
		set
		{
			this.config = value;
		}
	}

	public override void OnUpdate()
	{
		if (State.Get<StateInit>().LoadingFinished)
		{
			State.Get<AdManagerIga>().SaveData(true);
			this.SaveConfig();
		}
		base.OnUpdate();
	}

	public override void Initialize()
	{
		base.Initialize();
		this.LoadConfig();
	}

	public void SaveConfig()
	{
		if (this.UsePlayerPrefs())
		{
			this.SaveToPlayerPrefs();
		}
		else
		{
			XmlTools.SaveXml(this.GetConfigPath() + ".xml", this.Config);
		}
	}

	public void Save() { SaveConfig(); }

	public void WriteMetaData() { SaveConfig(); }

	public void SaveProfiles() { SaveConfig(); }

	public void MarkForReload()
	{
		this.reloadMarked = true;
	}

	/// <summary>
	/// Fills null public instance fields declared on the exact runtime type, skipping
	/// [NonSerialized] ones and recursing into non-null values; inherited fields are not visited,
	/// and value-type fields always keep the stored value.
	/// </summary>
	private static void MergeMissingFields(object target, object defaults)
	{
		if (target == null || defaults == null || target.GetType() != defaults.GetType())
		{
			return;
		}
		FieldInfo[] fields = target.GetType().GetFields(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public);
		for (int i = 0; i < fields.Length; i++)
		{
			FieldInfo fieldInfo = fields[i];
			if (!fieldInfo.IsNotSerialized)
			{
				object value = fieldInfo.GetValue(target);
				object defaultValue = fieldInfo.GetValue(defaults);
				if (defaultValue != null)
				{
					if (value == null)
					{
						fieldInfo.SetValue(target, defaultValue);
					}
					else
					{
						GameConfigManager<TType>.MergeMissingFields(value, defaultValue);
					}
				}
			}
		}
	}

	private string GetConfigPath()
	{
		// In the editor the path is relative; elsewhere it is under Global.DataPath().
		return ((!UnityEngine.Application.isEditor) ? (Global.DataPath() + "/") : string.Empty) + XmlTools.GetXmlTypeName(typeof(TType));
	}

	/// <summary>
	/// When nothing is stored, config stays null, so the getter falls back to defaults.
	/// </summary>
	private void LoadConfig()
	{
		if (this.reloadMarked)
		{
			this.reloadMarked = false;
		}
		if (this.UsePlayerPrefs())
		{
			this.LoadFromPlayerPrefs();
		}
		else
		{
			this.LoadFromFile();
		}
	}

	private void LoadDefaultConfig()
	{
		this.config = XmlTools.Clone<TType>(AppConfig2.GetSection<TType>());
		if (this.config == null)
		{
			Global.LogError("Failed to load default config", null);
		}
	}

	private void LoadFromFile()
	{
		string path = this.GetConfigPath() + ".xml";
		if (File.Exists(path))
		{
			// A file that doesn't load as TType also leaves config null.
			this.config = (XmlTools.LoadXml(path, null, true) as TType);
		}
	}

	private void LoadFromPlayerPrefs()
	{
		string stored = UnityEngine.PlayerPrefs.GetString(typeof(TType).Name, string.Empty);
		if (!string.IsNullOrEmpty(stored))
		{
			this.config = (XmlTools.LoadXmlFromString(stored, null, true, null) as TType);
		}
	}

	/// <summary>
	/// Errors are logged, not thrown.
	/// </summary>
	private void SaveToPlayerPrefs()
	{
		try
		{
			UnityEngine.PlayerPrefs.SetString(typeof(TType).Name, XmlTools.SaveXml(this.Config));
			UnityEngine.PlayerPrefs.Save();
		}
		catch (Exception e)
		{
			Global.LogErrorWithException("Failed to save " + typeof(TType).Name + " to PlayerPrefs", e, null);
		}
	}

	private bool UsePlayerPrefs()
	{
		return UnityEngine.Application.isWebPlayer;
	}
}
