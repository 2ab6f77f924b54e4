using App.Configuration;
using AppConfig;
using Achievements;

/// <summary>What the application was started with: the package's game settings (package.xml), the build info
/// (__VERSION__.txt) and the package template of the app config that they name.</summary>
public class ApplicationArguments : State
{
	private XmlBuildInfo buildInfo;
	private XmlAppPackage package;

	public string GameId { get; set; }

	/// <summary>The platform that the application runs on (the engine's).</summary>
	public UnityEngine.RuntimePlatform platform
	{
		get { return UnityEngine.Application.platform; }
	}

	/// <summary>The launcher's parameters when a launcher started the game on its pipe (StateWatchdog's channel), else null.</summary>
	public XmlWatchdog WatchdogStub
	{
		get
		{
			PipeClient channel = State.Get<StateWatchdog>().WatchdogStub;
			// Each read wraps the pipe in a new XmlWatchdog.
			return channel != null ? new XmlWatchdog(channel) : null;
		}
	}

	public XmlGameSettingsBase GameSettings { get; set; }

	public XmlBuildInfo BuildInfo
	{
		// Built once on first use and kept.
		get { return buildInfo ?? (buildInfo = VersionInfo.GetBuildInfo()); }
	}

	/// <summary>The package id of the game settings, read on first use.</summary>
	public string PackageTemplateId
	{
		get
		{
			if (GameSettings == null)
			{
				// If loading still leaves no settings, the result is null and the load is tried
				// again on every read.
				LoadSettings();
			}
			return GameSettings == null ? null : GameSettings.PackageId;
		}
	}

	/// <summary>The build target's name as the update server's folders name it.</summary>
	public string BuildTargetId
	{
		get { return App.Core.Global.BuildTarget().ToString(); }
	}

	/// <summary>The package template of the app config for this build target and package id.</summary>
	public XmlAppPackage Package
	{
		get
		{
			// The lookup repeats on every read while it finds nothing. LoadSettings drops the
			// cached package so the next read looks it up again.
			if (package == null && PackageTemplateId != null && AppConfig2.HasSection<XmlAppSectionPackages>())
			{
				package = AppConfig2.GetSection<XmlAppSectionPackages>().GetPackageTemplate(App.Core.Global.BuildTarget(), PackageTemplateId);
			}
			return package;
		}
	}

	/// <summary>The index-th game server URL of the package for the server type of the settings (GsServer: DEV, LIVE),
	/// from the comma-separated list of its Servers entry; null when the package names none.</summary>
	public string ServerName(int index)
	{
		if (Package == null || Package.Servers == null)
		{
			return null;
		}
		ServerType type = (ServerType)App.Core.Global.Settings().GsServer;
		foreach (XmlAppServer server in Package.Servers)
		{
			// The first entry of the matching type with a non-empty list wins; later entries of
			// the same type are ignored.
			if (server.Type == type && !string.IsNullOrEmpty(server.UrlList))
			{
				string[] urls = server.UrlList.Split(',');
				// An index outside the list gives null, which ends the loop in Get. Entries are
				// trimmed, and "a,,b" yields "" at index 1.
				return index >= 0 && index < urls.Length ? urls[index].Trim() : null;
			}
		}
		return null;
	}

	public string GetServerUrl(int index) { return ServerName(index); }

	public string GetServerHost(int index) { return ServerName(index); }

	/// <summary>True when the package names game server URLs for the server type of the settings.</summary>
	public bool Contains()
	{
		return ServerName(0) != null;
	}

	/// <summary>The package's game server URLs for the server type of the settings, each at the address that the
	/// game's HTTP requests try before the host of their URL (AssetLoader.A: GAME_SERVER or Config/ServerOverride.xml)
	/// when one is set.</summary>
	public System.Collections.Generic.List<string> Get()
	{
		string ip;
		int port;
		AssetLoader.A(out ip, out port);
		System.Collections.Generic.List<string> urls = new System.Collections.Generic.List<string>();
		// The loop stops at the first index without a URL.
		for (int index = 0; ServerName(index) != null; index++)
		{
			// UriBuilder throws on a URL it cannot parse.
			System.UriBuilder url = new System.UriBuilder(ServerName(index));
			if (!string.IsNullOrEmpty(ip))
			{
				// The override replaces host and port only; scheme and path stay. A GAME_SERVER
				// without a colon brings port 80.
				url.Host = ip;
				url.Port = port;
			}
			urls.Add(url.Uri.ToString());
		}
		return urls;
	}

	/// <summary>Reads the game settings of the package.</summary>
	public virtual void LoadSettings()
	{
		// Settings are read once and kept, but the package is always dropped so it is recomputed
		// from them.
		if (GameSettings == null)
		{
			GameSettings = PackageSettings.ReadGameSettings();
		}
		package = null;
	}
}
