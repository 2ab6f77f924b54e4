/*
 * Serves in-game ad content and gathers per-location view and click counts for upload to a server.
 * Initialize queues an edition-specific bundle, starts a download of the online ad-content XML,
 * points the stats store at the current profile and opens a server connection. When HandleMessage
 * receives a BundleLoadedMessage, Init reads the bundled offline XML, and Update later turns a
 * finished download into the online content set. Lookups try online content first and fall back to
 * offline content. Stats are sent as a StatsIgaCommand, and a successful result clears the stored
 * data.
 */
using System;
using System.Collections.Generic;
using AdGeometry;
using UnityEngine;
using App.Core;
using AppConfig;
using Geometry;
using Magic.Game.Common.Profile;
using Magic.Game;
using Networking;
using Http;
using Achievements2;

public class AdManagerIga : State
{
	/// <summary>
	/// Profile-backed store that keeps the statistics and builds the upload command; it is rebound
	/// whenever the active profile changes.
	/// </summary>
	private ProfileManager2 mOfflineDataSource = null;
	/// <summary>
	/// Built in Init on both of its paths, and read without a null check by the lookups and Update,
	/// which all return early until IsInitialized is true.
	/// </summary>
	private AdManager2 mOfflineAdContents = null;
	/// <summary>
	/// Stays null until the download completes without error and parses, so every use checks it
	/// first.
	/// </summary>
	private AdManager2 mOnlineAdContents = null;
	private GhostServerProtocol mIgaSender = null;
	/// <summary>
	/// Pending download; Update sets it to null once it is done, whether it succeeded or not, so
	/// the response is handled only once.
	/// </summary>
	private WWW mWwwDownloadAdContents = null;
	/// <summary>
	/// Bundle path prefix for the edition; for example, edition id 7 gives "Iga/7/".
	/// </summary>
	private string mIgaFolder = "";
	/// <summary>
	/// When set, Init returns before IsInitialized is set, so every guarded method keeps giving its
	/// not-initialized result.
	/// </summary>
	private bool mErrorLoadingAdContents = false; // avoid crash if something goes wrong
	
	private const string sAdContentsFileName = "AdContent.xml";
	
	/// <summary>
	/// Set only in Init, and checked by GetTexture, GetAdContentAtLocation, GetLocations and
	/// Update.
	/// </summary>
	public bool IsInitialized { get; private set; }
	
	public AdManagerIga()
		: base()
	{
		this.IsInitialized = false;
	}
	
	public override void Initialize()
	{
		base.Initialize();
		
		Global.LogCategoryInfo(LogCat.DIGA, "initializing IGA AdManager", null);
		
		mOfflineDataSource = new ProfileManager2();
		
		// the configuration is initialized in HandleMessage once the bundle has finished loading
		
		Global.LogCategoryInfo(LogCat.DIGA, "loading bundle Iga_" + State.Get<GameArgumentsBase>().Edition.Id, null);
		// The load result comes back either as a BundleLoadedMessage in HandleMessage or through
		// OnBundleError.
		this.AddBundleToLoad("Iga_" + State.Get<GameArgumentsBase>().Edition.Id);
		
		this.mIgaFolder = "Iga/" + State.Get<GameArgumentsBase>().Edition.Id + "/";
		
		// download AdContents.xml
		string url = UpdateManager.UpdateBaseUrl + "/" + sAdContentsFileName;
		// The request starts now but is polled only in Update, which does nothing until Init has
		// run.
		mWwwDownloadAdContents = new WWW(url);
		Global.LogCategoryInfo(LogCat.DIGA, "sending request for " + url + " file", null);
		
		// init profile
		XmlProfile profile = State.Get<ProfileManager>().CurrentProfile;
		// A missing or default profile keys the stats by installation id with false; a signed-in
		// player uses the nickname with true. HandleMessage repeats this rule on a profile
		// refresh.
		if (profile == null || profile.IsDefaultProfile)
		{
			this.mOfflineDataSource.SwitchProfile(Global.LoadOrCreateInstallationId(), false);
		}
		else
		{
			this.mOfflineDataSource.SwitchProfile(profile.Player.Nickname, true);
		}
		
		// create sender
		GameArgumentsBase args = State.Get<GameArgumentsBase>();
		HttpConnection handler = new HttpConnection(this);
		// Uses server name index 0. SendIgaData rebuilds this sender if HandleMessage has dropped
		// it after a connection event.
		mIgaSender = new GhostServerProtocol(handler, args.ServerName( 0 ), 0, args.Edition.FacebookGame);
		this.mIgaSender.Open(false);
	}
	
	protected override void OnBundleError(string name)
	{
		// Failures of any bundle whose name does not start with "Iga" go to the base handling
		// unchanged.
		if (name.StartsWith("Iga") == false)
		{
			base.OnBundleError(name);
			return;
		}
		
		// not all editions have an IGA bundle; mark it as loaded and skip the configuration
		Global.LogWarning("no IGA bundle defined, could not initialize AdManager", null);
		// The bundle is reported as loaded so loading is not held up, and the flag makes Init skip
		// the configuration.
		this.BundleLoaded(name);
		this.mErrorLoadingAdContents = true;
		return;
	}

	/**
	 * Public interface
	 */
	
	/**
	 * Returns the texture to show at a point in the game.
	 * @param	id	locationId of the ad to show
	 * @return	texture that can be applied to a material
	 */
	 
	public Texture2D GetTexture(int id)
	{	
		// Before Init there is no content yet, so the result is null.
		if (this.IsInitialized == false)
		{
			Global.LogCategoryWarning(LogCat.DIGA, "Error, acessing AdManagerIga before initialization has finished", null);
			return null;
		}
		
		Texture2D returnTexture = null;
		
		// first try online
		if (this.mOnlineAdContents != null)
		{
			// An online item may exist while its texture is still null; in that case the offline
			// item below is tried.
			AdManager2.AdContentItem location = this.mOnlineAdContents.GetItem(id);
			if (location != null)
			{
				returnTexture = location.Texture;
			}
			else
			{
				Global.LogCategoryInfo(LogCat.DIGA, "location id " + id + " not defined in online AdContents.xml", null);
			}
		}
		
		// next try offline
		if (returnTexture == null)
		{
			// Offline content always exists once IsInitialized is true, so no null check is needed
			// here.
			AdManager2.AdContentItem location = this.mOfflineAdContents.GetItem(id);
			
			if (location != null)
			{
				returnTexture = location.Texture;
				Global.LogCategoryInfo(LogCat.DIGA, "could not load online ad texture for locationid " + id + ", using offline texture", null);
			}
			else
			{
				Global.LogCategoryInfo(LogCat.DIGA, "error, accessing ad location that is not defined in AdContents.xml: " + id, null);
			}
		}
		
		if (returnTexture == null)
		{
			Global.LogCategoryInfo(LogCat.DIGA, "could not load offline ad texture for locationid " + id, null);
		}
		
		Global.LogCategoryInfo(LogCat.DIGA, "request for texture with adid " + id + " succeeded", null);
		return returnTexture;
	}

	/**
	 * returns the url to the ad to display
	 * @param	id	location id of the ad view to return the click url for
	 * @return	string	that can be used in where the ads rectangle is
	 */
	public string GetLocationText(int id)
	{
		// Empty string when no item is found or before Init; otherwise the ClickUrl of the item
		// GetAdContentAtLocation picks.
		AdManager2.AdContentItem location = this.GetAdContentAtLocation(id);
			
		if (location != null)
		{
			return location.ClickUrl;
		}
		
		return string.Empty;
	}

	/// <summary>
	/// An online item counts only when its texture is loaded, the same fallback rule GetTexture
	/// uses. For example, if id 3 is defined online but its image is missing, the offline item for
	/// 3 is returned, so counts go to the item whose texture is shown.
	/// </summary>
	private AdManager2.AdContentItem GetAdContentAtLocation(int id)
	{
		if (this.IsInitialized == false)
		{
			Global.LogCategoryWarning(LogCat.DIGA, "accessing AdManagerIga before initialization has finished", null);
			return null;
		}
		
		AdManager2.AdContentItem location = null;
		
		// first try online
		if (this.mOnlineAdContents != null)
		{
			location = this.mOnlineAdContents.GetItem(id);
			
			// it could happen that the download of the adContents.xml file fails. Then the online
			// version has no texture
			if (location != null && location.Texture == null)
			{
				location = null;
			}
		}
		
		// next try offline
		if (location == null)
		{
			location = this.mOfflineAdContents.GetItem(id);
		}
		return location;
	}

	public void CountView(int id)
	{
		AdManager2.AdContentItem location = this.GetAdContentAtLocation(id);
		
		if (location != null)
		{
			// These counters are what GetStats reports in GetLocations.
			location.Impressions++;
			Global.LogCategoryInfo(LogCat.DIGA, "CountView: counting view of location " + id, null);
		}
		else
		{
			Global.LogCategoryInfo(LogCat.DIGA, "CountView: location id " + id + " not found", null);
		}
		
	}

	public void CountClick(int id)
	{
		AdManager2.AdContentItem location = this.GetAdContentAtLocation(id);
		
		if (location != null)
		{
			location.Clicks++;
			Global.LogCategoryInfo(LogCat.DIGA, "CountClick: counting click on location " + id, null);
		}
		else
		{
			Global.LogCategoryInfo(LogCat.DIGA, "CountClick: location id " + id + " not found", null);
		}
	}
	
	/**
	 * returns the location stats of all Ads managed by the Manager, offline and online
	 */
	public List<ProfileStats.LocationStats> GetLocations()
	{
		if (this.IsInitialized == false)
		{
			Global.LogCategoryWarning(LogCat.DIGA, "error, accessing AdManagerIga before initialization finished", null);
			return new List<ProfileStats.LocationStats>();
		}
		
		// first get offline locations
		List<ProfileStats.LocationStats> result = mOfflineAdContents.GetStats();
		
		// then add online locations
		if (this.mOnlineAdContents != null)
		{
			// Online stats are appended after the offline ones, so a location defined in both
			// lists appears twice.
			result.AddRange(mOnlineAdContents.GetStats());
		}
		
		return result;
	}
	
	/**
	 * Private methods
	 */


	private Texture2D LoadTexture(string texName)
	{
		Texture2D tempTexture;
		if (AssetLoader.UseBundles() == false)
		{
			// Without bundles, assets load by path under "Assets/"; otherwise they are looked up
			// in bundles, with this state passed as owner.
			tempTexture = AssetLoader.Load("Assets/" + texName) as Texture2D;
		}
		else
		{
			tempTexture = AssetBundleManager.LoadAssetForOwner(this, texName) as Texture2D;
		}
		return tempTexture;
	}

	/**
	 * Initialize configuration
	 */

	private void Init()
	{
		if (this.mErrorLoadingAdContents)
		{
			return;
		}
		
		// Set before the file is read, so a missing file still ends in an initialized manager with
		// empty offline content.
		this.IsInitialized = true;
		
		string fileAndPath = this.mIgaFolder + sAdContentsFileName;
		TextAsset file = LoadTextAsset(fileAndPath);
		
		// load offline file
		if (file != null)
		{
			this.mOfflineAdContents = new AdManager2(file.text);
			// StartDownloads is called on each content set once it is built, and Update drives
			// both sets every frame after that.
			this.mOfflineAdContents.StartDownloads();
		}
		else
		{
			Global.LogCategoryWarning(LogCat.DIGA, "local adcontents file '" + fileAndPath + "' could not be read", null);
			// Empty content keeps the field non-null, so lookups and Update can use it without
			// checks.
			mOfflineAdContents = new AdManager2(string.Empty);
		}
	}
	
	public override void Shutdown()
	{
		base.Shutdown();
	}
	
	public override void HandleMessage(object message, ref bool messageIsHandled)
	{	
		// make sure initial configuration is already loaded
		if (message is BundleLoadedMessage)
		{
			Global.LogCategoryInfo(LogCat.DIGA, "bundle finished loading, initializing configuration", null);
			// The offline configuration can only be read once the Iga bundle requested in
			// Initialize has been loaded.
			Init();
		}
		
		if (message is ProfileManager.ProfileRefreshArgs)
		{
			// A profile change rebinds the stats store with the same rule as Initialize.
			XmlProfile profile = State.Get<ProfileManager>().CurrentProfile;
			if (profile == null || profile.IsDefaultProfile)
			{
				this.mOfflineDataSource.SwitchProfile(Global.LoadOrCreateInstallationId(), false);
			}
			else
			{
				this.mOfflineDataSource.SwitchProfile(profile.Player.Nickname, true);
			}
		}
		
		// remove sender after use
		if (this.mIgaSender != null
			&& (message is ConnectionFailedEvent 
			|| message is ConnectionClosedEvent
			|| message is ConnectionErrorEvent 
			|| message is ErrorEvent)
			)
		{
			// On a failure, close or error event, the sender is closed, its connection is removed
			// from the connection manager and the field is set to null.
			this.mIgaSender.Close();
			
			State.Get<StateConnectionManager>().RemoveByConnection(((ProtocolBase)this.mIgaSender).GetConnection());
			
			this.mIgaSender = null;
		}
		
		// Base handling runs for every message, after the handling above.
		base.HandleMessage(message, ref messageIsHandled);
	}

	public override void HandleCommandResult(object result)
	{
		// The cast throws if a result is not a ClientCommand; results of other command types are
		// ignored.
		ClientCommand command = (ClientCommand)result;
		if (command is StatsIgaCommand)
		{
			if (command.HasError() == false)
			{
				Global.LogCategoryInfo(LogCat.DIGA, "IGA command succeeded, clearing data", null);
				// Only a successful send clears the stored stats. SaveData(false) runs either way,
				// so after a failure the unsent stats stay saved for a later attempt.
				this.ClearIgaData();
			}
			this.SaveData(false);
		}
	}
	
	/**
	 * call this method whenever the IGA features are not used any more
	 */
	public void ClearAdContents()
	{
		// Resets only the per-item counters of both content sets; the profile store is left
		// untouched.
		if (mOfflineAdContents != null)
		{
			mOfflineAdContents.ResetStats();
		}
		if (mOnlineAdContents != null)
		{
			mOnlineAdContents.ResetStats();
		}
	}
	
	public void ClearIgaData()
	{
		Global.LogCategoryInfo(LogCat.DIGA, "clearing stored IGA data", null);
		this.mOfflineDataSource.RefreshStats();
	}

	public StatsIgaCommand GetPendingCommand()
	{
		// A stopped state returns null, so SendIgaData sends nothing.
		if (this.IsRunning() == false)
		{
			return null;
		}
		
		StatsIgaCommand iga = this.mOfflineDataSource.CreateProfileCommand(this);
		
		// With this flag on, the command is built and then dropped, and the store is refreshed as
		// if it had been sent.
		if (Global.IsRuntimeFlagEnabled(FeatureFlags.AD_GROUP_DISABLE))
		{
			string s1 = "Returning ";
			string s2 = ( iga != null ) ? "" : "empty ";
			Global.LogCategoryInfo(LogCat.DIGA, s1 + s2 + "IGA command - DEV MODE -> not sending IGA data", null);
			this.mOfflineDataSource.RefreshStats();
			return null;
		}
		else
		{
			// iga may be null when there is nothing pending; it is returned as is.
			string s = ( iga != null ) ? "Returning IGA command" : "Returning empty IGA command";
			
			Global.LogCategoryInfo(LogCat.DIGA, s, null);
			return iga;
		}
	}
	
	public ProfileManager2 GetIgaData()
	{
		return this.mOfflineDataSource;
	}
	
	public void OnApplicationPause()
	{
		// Pausing saves both the stats and the user config.
		this.SaveData();
	}
	
	public void SaveData(bool skipProfileSave=false)
	{
		if (this.IsRunning() == false)
		{
			return;
		}
		
		Global.LogCategoryInfo(LogCat.DIGA, "IGA: saving stored data to profile", null);
		
		// The stats are always saved; skipProfileSave only skips UserConfigManager.SaveConfig.
		this.mOfflineDataSource.SaveStats();
		
		if (skipProfileSave == false)
		{
			UserConfigManager userConfigManager = State.Get<UserConfigManager>();
			userConfigManager.SaveConfig();
		}
	}
	
	public void SendIgaData()
	{
		Global.LogCategoryInfo(LogCat.DIGA, "AdManagerIga sending IGA data", null);
		
		// get command
		StatsIgaCommand cmd = this.GetPendingCommand();
		// With nothing pending, no connection is opened.
		if (cmd == null)
		{
			return;
		}
		
		// regenerate igasender if needed
		if (mIgaSender == null)
		{
			GameArgumentsBase args = State.Get<GameArgumentsBase>();
			HttpConnection handler = new HttpConnection(this);
			mIgaSender = new GhostServerProtocol(handler, args.ServerName( 0 ), 0, args.Edition.FacebookGame);
		}
		// Whether it was rebuilt or reused, the sender is closed and reopened before each send.
		mIgaSender.Close();
		
		mIgaSender.Open(false);
		((ProtocolBase)this.mIgaSender).SendCommand(cmd);
	}
	
	public void Update()
	{
		if (this.IsInitialized == false)
		{
			return;
		}
		
		// ADCONTENT.XML DOWNLOAD
		// first check if download has finished in case it was issued
		if (this.mWwwDownloadAdContents != null && this.mWwwDownloadAdContents.isDone)
		{
			// A null error marks a successful download.
			if (this.mWwwDownloadAdContents.error == null)
			{
				string adContent = null;
				try
				{
					adContent = this.mWwwDownloadAdContents.text;
					Global.LogCategoryMessage(LogCat.DIGA, "download of AdContent.xml file succeeded");
					// Reading and parsing happen inside the try, so an exception there leaves
					// mOnlineAdContents null and lookups keep using offline content.
					this.mOnlineAdContents = new AdManager2(adContent);
					this.mOnlineAdContents.StartDownloads();
				}
				catch (Exception e)
				{
					Global.LogCategoryInfo(LogCat.DIGA, "download of AdContent.xml file failed, exception = " + e.Message, null);
				}
			}
			else
			{
				Global.LogCategoryInfo(LogCat.DIGA, "there was an error downloading the AdContent.xml file: " + this.mWwwDownloadAdContents.error, null);
			}
			
			this.mWwwDownloadAdContents = null;
		}
		
		// Offline content is driven every frame once initialized.
		mOfflineAdContents.Update();
		
		if (mOnlineAdContents != null)
		{
			mOnlineAdContents.Update();
		}
	}
	
	private static TextAsset LoadTextAsset(string file)
	{
		if (AssetLoader.UseBundles() == false)
		{
			Global.LogCategoryInfo(LogCat.DIGA, "loading textasset from Assets/" + file + " by platformspecific", null);
			return AssetLoader.Load("Assets/" + file) as TextAsset;
		}
		else
		{
			// bundled by unity bundler
			Global.LogCategoryInfo(LogCat.DIGA, "loading textasset from " + file + " by assetbundlemanager", null);
			// Unlike LoadTexture, the lookup here passes no owner.
			return AssetBundleManager.LoadAssetForOwner(null, file) as TextAsset;
		}
	}
}
