/*
 * Holds launch arguments: the chosen edition, a version hash and, on the Windows player, game
 * settings supplied by the launcher. There, unless flag aCC is set, LoadSettings reads game and
 * edition from a watchdog stub, or else from command-line arguments gated by -magic, and quits
 * outside the editor when neither is available. Base loading then runs and GameId is copied from
 * the settings. The version hash is stored only on the Windows player and derived elsewhere.
 * SetEdition must succeed before the track lookups, which read Edition.
 */
using System.Linq;
using Magic.Game.Common.Game;
using App.Configuration;
using App.Core;

public class GameArgumentsBase : ApplicationArguments
{
	public XmlAppEdition Edition;

	private bool versionHashValid;

	private string versionHash;

	/// <summary>
	/// Off the Windows player this is always true.
	/// </summary>
	public bool ValidVersionHash
	{
		get
		{
			return Global.CurrentMagicPlatform() != ApplicationRuntimePlatform.WindowsPlayer || this.versionHashValid;
		}
		set
		{
			this.versionHashValid = value;
		}
	}

	public string VersionHash
	{
		// Flag aCC gives a fixed developer hash; off Windows the hash is GameId, client version
		// and package template id joined by dots; on Windows it is the stored hash, or empty until
		// marked valid.
		get
		{
			if (Global.IsRuntimeFlagEnabled(AppConfig.FeatureFlags.aCC))
			{
				return "developer.1.developer";
			}
			if (Global.CurrentMagicPlatform() != ApplicationRuntimePlatform.WindowsPlayer)
			{
				return this.GameId + "." + State.Get<UpdateManager>().ClientVersion + "." + this.PackageTemplateId;
			}
			return (this.ValidVersionHash ? this.versionHash : string.Empty);
		}
		set
		{
			if (Global.CurrentMagicPlatform() == ApplicationRuntimePlatform.WindowsPlayer)
			{
				this.versionHash = value;
			}
		}
	}

	public override void LoadSettings()
	{
		if (Global.CurrentMagicPlatform() == ApplicationRuntimePlatform.WindowsPlayer && !Global.IsRuntimeFlagEnabled(AppConfig.FeatureFlags.aCC))
		{
			StateWatchdog stateWatchdog = State.Get<StateWatchdog>();
			if (stateWatchdog.WatchdogStub != null)
			{
				Global.LogMessage("get watchdog info...");
				string game = stateWatchdog.WatchdogStub.GetParameter("game");
				string edition = stateWatchdog.WatchdogStub.GetParameter("edition");
				string installation = stateWatchdog.WatchdogStub.GetParameter("installation");
				string language = stateWatchdog.WatchdogStub.GetParameter("language");
				string testServer = stateWatchdog.WatchdogStub.GetParameter("testserver");
				Global.LogMessage(string.Concat(new string[]
				{
					"watchdoginfo: gamid=",
					game,
					" edition=",
					edition,
					" installationid:",
					installation,
					" language:",
					language,
					" testserver:",
					testServer
				}));
				// Installation and language are only logged; game and edition become the settings,
				// and a numeric testserver picks the server.
				this.GameSettings = new XmlGameSettings();
				this.GameSettings.PackageId = edition;
				((XmlGameSettings)this.GameSettings).GameId = game;
				this.GameSettings.Editions = new string[]
				{
					edition
				};
				int server;
				if (!string.IsNullOrEmpty(testServer) && int.TryParse(testServer, out server))
				{
					Global.Settings().GsServer = server;
				}
			}
			else
			{
				// Without a watchdog, command-line settings are taken only when -magic equals the
				// text of the key bytes; this path also validates and sets the version hash.
				string magicArg = Global.GetCommandLineArg("-magic");
				byte[] magicKey = new byte[]
				{
					0x00,
					0x00
				};
				if (!string.IsNullOrEmpty(magicArg) && magicArg == Global.BytesToText(magicKey))
				{
					string editionArg = Global.GetCommandLineArg("-edition");
					string gameArg = Global.GetCommandLineArg("-game");
					string versionHashArg = Global.GetCommandLineArg("-versionhash");
					string testServerArg = Global.GetCommandLineArg("-testserver");
					this.GameSettings = new XmlGameSettings();
					this.GameSettings.PackageId = editionArg;
					((XmlGameSettings)this.GameSettings).GameId = gameArg;
					this.GameSettings.Editions = new string[]
					{
						editionArg
					};
					State.Get<GameArgumentsBase>().ValidVersionHash = true;
					State.Get<GameArgumentsBase>().VersionHash = versionHashArg;
					int server;
					if (!string.IsNullOrEmpty(testServerArg) && int.TryParse(testServerArg, out server))
					{
						Global.Settings().GsServer = server;
					}
				}
				else
				{
					Global.LogError("Please start the Application with the Updater. Exiting ...", null);
					// Outside the editor, empty settings are assigned before quitting; in the
					// editor nothing changes.
					if (!UnityEngine.Application.isEditor)
					{
						this.GameSettings = new XmlGameSettings();
						UnityEngine.Application.Quit();
					}
				}
			}
		}
		base.LoadSettings();
		// The cast needs GameSettings to be an XmlGameSettings after base loading.
		this.GameId = ((XmlGameSettings)this.GameSettings).GameId;
	}

	/// <summary>
	/// Gives -1 when no track has the name; FindTrackNameById gives an empty string in the matching
	/// case.
	/// </summary>
	public int FindTrackIdByName(string trackName)
	{
		return this.Edition.GetTracks().Where(delegate(XmlAppTrack track)
		{
			return track.Name == trackName;
		}).Select(delegate(XmlAppTrack track)
		{
			return track.Id;
		}).DefaultIfEmpty(-1).First<int>();
	}

	public string FindTrackNameById(int trackId)
	{
		return this.Edition.GetTracks().Where(delegate(XmlAppTrack track)
		{
			return track.Id == trackId;
		}).Select(delegate(XmlAppTrack track)
		{
			return track.Name;
		}).DefaultIfEmpty(string.Empty).First<string>();
	}

	/// <summary>
	/// An empty id or a missing editions section is reported through MagicApplication.F and leaves
	/// Edition unchanged; an unknown id sets Edition to null before reporting.
	/// </summary>
	public void SetEdition(string editionId)
	{
		if (string.IsNullOrEmpty(editionId))
		{
			MagicApplication.F("can not set empty edition");
			return;
		}
		XmlAppSectionEditions xmlAppSectionEditions = AppConfig2.GetSection<XmlAppSectionEditions>();
		if (xmlAppSectionEditions == null)
		{
			MagicApplication.F("could not obtain XmlAppSectionEditions");
			return;
		}
		this.Edition = xmlAppSectionEditions.GetEdition(editionId);
		if (this.Edition == null)
		{
			MagicApplication.F(string.Concat(new string[]
			{
				"Edition ",
				editionId,
				" specified in GameSettings for package ",
				this.Package.TemplateId,
				" is not defined"
			}));
		}
	}
}
