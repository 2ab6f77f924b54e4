/*
 * Tracks which content version this client may run by combining a version history, taken from a
 * disk cache, a packaged resource or a server download, with a cached version record stored as XML
 * under the data path. Initialize reconciles that record with the running build and safe mode,
 * then loads a local history and starts a download that UpdateOrdered polls, decrypts and adopts.
 * Every adopted history passes through UpdateHistory, which may raise the cached version. On the
 * web player no record is stored and the build's main bundle version is used instead.
 */
using App.Core;
using Achievements;
using System;
using System.IO;
using System.Text;
using System.Xml.Serialization;
using UnityEngine;

/// <summary> main singleton for the dynamic updating system. </summary>
public class UpdateManager : State
{
  #region enums

  /// <summary>
  /// Outcome of SetOnlineMode; NOT_INITIALIZED means no downloaded history has been accepted since
  /// the last ResetDownload.
  /// </summary>
  public enum SetOnlineModeResult
  {
    SUCCESS,
    MAINBUNDLEUPDATE_REQUIRED,
    RESTART_REQUIRED,
    NOT_INITIALIZED
  }

  #endregion

  #region public constants

  public const string DIR_VERSIONS            = "Versions";
  public const string TEST_UPDATE_SERVER_FILE = "TestUpdateServer";
  public const string VERSION_HISTORY_FILE_ENDING = ".txt.bin";
  public const string VERSION_HISTORY_PREFIX = "_";
  public const string VERSION_PREFIX          = "_v";

  #endregion
  #region private constants

  private const string VERSION_FILE_CACHED = "cachedversion.xml";
  /// <summary>
  /// Written with the downloaded bytes as received, before decryption, whenever a download is
  /// accepted off the web player.
  /// </summary>
  private const string VERSION_FILE_HISTORY_CACHED = "CachedVersionHistory.xml";
  /// <summary>
  /// Resources path of the encrypted history shipped with the build, used only when no disk cache
  /// yields a history.
  /// </summary>
  private const string VERSION_HISTORY_DEFAULT = "__VERSIONHISTORY__/clientversionhistory";

  /// <summary>
  /// LIVE and TEST servers share this root and differ by one path segment; DEV uses its own root,
  /// whose host and port AtServerOverride may replace.
  /// </summary>
  private const string UPDATE_SERVER_URL_LIVE = "http://updater.example";
  private const string UPDATE_SERVER_URL_DEV  = "http://203.0.113.8:8000/versions";

  #endregion

  #region private variables

  /// <summary>
  /// Filled lazily from disk by GetCachedVersionInfo or SetCachedVersion and written back to disk
  /// by SetCachedVersion.
  /// </summary>
  private XmlCachedVersionInfo      mCachedVersionInfo = null;               // The currently cached version info
  /// <summary>
  /// Set true only after a downloaded history is accepted in UpdateOrdered; a history loaded from
  /// cache or resources leaves it false.
  /// </summary>
  private bool                      mInitialized= false;                     // Is a version history file available?
  private VersionHistory            mVersionHistory = null;                  // The loaded version file.
  /// <summary>
  /// Non-null from StartDownload until UpdateOrdered handles its completion, which is what
  /// IsDownloadIdle reports.
  /// </summary>
  private WWW                       mVersionHistoryDownload = null;          // The running download of a the version history.

  #endregion

  #region properties

  /// <summary> returns the main bundle / exe version </summary>
  public int ClientVersion
  {
    get
    {
      // On the web player the build's main bundle version is the answer; elsewhere it is the
      // cached record's Id, and a missing record is created with that same main bundle version.
      if (Global.CurrentMagicPlatform () == MagicPlatform.WEBPLAYER) {
        return Get<ApplicationArguments>().BuildInfo.MainBundleVersion;
      }
      return GetCachedVersionInfo(true).Id;
    }
  }

  public bool SafeMode
  {
    get
    {
      if (Global.CurrentMagicPlatform () == MagicPlatform.WEBPLAYER) {
        return false;
      }
      return GetCachedVersionInfo(true).SafeMode;
    }
  }

  public static string UpdateBaseUrl
  {
    get
    {
      ApplicationArguments applicationArguments = Get<ApplicationArguments>();
      // The path is GameId/BuildTargetId, then /live or /test, then PackageTemplateId under the
      // server root, and DEV omits the live/test segment; with ids g, b, p on TEST it is root +
      // /g/b/test/p. An unknown server yields an empty string.
      switch (Global.UpdateServer ()) {
        case MagicUpdateServer.DEV:
          return AtServerOverride(UPDATE_SERVER_URL_DEV) + "/" + applicationArguments.GameId + "/" +
            applicationArguments.BuildTargetId + "/" + applicationArguments.PackageTemplateId;
        case MagicUpdateServer.LIVE:
          return UPDATE_SERVER_URL_LIVE + "/" + applicationArguments.GameId + "/" +
            applicationArguments.BuildTargetId + "/live/" + applicationArguments.PackageTemplateId;
        case MagicUpdateServer.TEST:
          return UPDATE_SERVER_URL_LIVE + "/" + applicationArguments.GameId + "/" +
            applicationArguments.BuildTargetId + "/test/" + applicationArguments.PackageTemplateId;
        default:
          Global.Placeholder ();
          return string.Empty;
      }
    }
  }

  /// <summary>The update server's URL at the address that the game's requests try first (GAME_SERVER or
  /// Config/ServerOverride.xml), when one is set.</summary>
  private static string AtServerOverride(string url)
  {
    string ip;
    int port;
    AppConfig.AssetLoader.A(out ip, out port);
    // A null or empty ip leaves url unchanged; otherwise UriBuilder swaps host and port but keeps
    // the path.
    if (string.IsNullOrEmpty(ip))
    {
      return url;
    }
    System.UriBuilder builder = new System.UriBuilder(url);
    builder.Host = ip;
    builder.Port = port;
    // Trimmed because callers append '/' and Uri adds a trailing slash to an empty path.
    return builder.Uri.ToString().TrimEnd('/');
  }

  public string VersionFileUrl
  {
    get
    {
      ApplicationArguments applicationArguments = Get<ApplicationArguments>();
      XmlBuildInfo        xmlBuildInfo = Get<ApplicationArguments>().BuildInfo;
      // Falls back to UNKNOWN when BuildInfo or its DefaultEdition is null.
      string defaultEdition = "UNKNOWN";
      if (xmlBuildInfo == null) {
        Global.Placeholder ();
      }
      else {
        defaultEdition = xmlBuildInfo.DefaultEdition ?? defaultEdition;
      }
      string packageType =  GetBuildTargetForPackage();
      string queryString;
      // Parameters are r request id, d escaped GetInfo, i installation id, p package type, e
      // edition and h device id; only d is URL-escaped, and p is left out when
      // GetBuildTargetForPackage returns null.
      if (packageType != null) {
        queryString = string.Format ("r={0}&d={1}&i={2}&p={3}&e={4}&h={5}",
          new object[]{UpdateManager.GenerateRequestId(),WWW.EscapeURL(Global.GetServiceHub().GetInfo),Global.LoadOrCreateInstallationId(),packageType,defaultEdition,Global.GetServiceHub().DeviceId});
      }
      else {
        queryString = string.Format("r={0}&d={1}&i={2}&e={3}&h={4}", new object[]
				{
					UpdateManager.GenerateRequestId(),
					WWW.EscapeURL(Global.GetServiceHub().GetInfo),
          Global.LoadOrCreateInstallationId(),
					defaultEdition,
					Global.GetServiceHub().DeviceId
				});
      }
      // Each read calls GenerateRequestId again, so the r value changes between reads.
      string url = UpdateBaseUrl + "/" + VERSION_HISTORY_PREFIX + applicationArguments.PackageTemplateId + VERSION_HISTORY_FILE_ENDING + "?" + queryString;
      return url;
    }
  }

  #endregion

  #region private properties

  private string cachedUpdateRootDir
  {
    get
    {
      return Global.DataPath() + "/UpdateManager";
    }
  }

  private bool isUpdateAvailable
  {
    get
    {
      // True on standalone and mobile when no cached record exists (none is created here) or its
      // BuildId differs from the running build's, meaning the build changed since the record was
      // written.
      switch (Global.CurrentPlatform ()) {
        case ApplicationPlatform.STANDALONE:
        case ApplicationPlatform.MOBILE:
          {
            XmlCachedVersionInfo cachedVersionInfo = GetCachedVersionInfo (false);
            if (cachedVersionInfo == null) {
              return true;
            }
            else {
              return Get<ApplicationArguments> ().BuildInfo.BuildId != cachedVersionInfo.BuildId;
            }
          }
        default:
          return false;
      }
    }
  }
  
  #endregion

  #region StateManagement

  /// <summary> called upon initializing phase of State behaviour </summary>
  public override void Initialize ()
  {
    base.Initialize ();
    // Checked before SafeMode because the rewrite below stores safe mode false, so a changed build
    // leaves safe mode; running the safe-mode rewrite first would restamp BuildId and hide the
    // build change.
    if (isUpdateAvailable) {
      Global.LogCategoryInfo (LogCat.STREAMING, "Main bundle updated!", null);
      SetCachedVersion (Get<ApplicationArguments> ().BuildInfo.MainBundleVersion, false);
    }
    if (SafeMode) {
      Global.LogCategoryInfo (LogCat.STREAMING, "UpdateManager: safe mode active", null);
      // While safe mode is set, each Initialize pins the cached version back to the main bundle
      // version and keeps the flag.
      SetCachedVersion (Get<ApplicationArguments> ().BuildInfo.MainBundleVersion, true);
    }
    if (IsEnabled ()) {
      // A local history is loaded first so bundle lookups work while the download is in flight.
      LoadCachedVersionHistory ();
      ResetDownload ();
    }
  }

  /// <summary> called upon updating phase of State behaviour </summary>
  public override void UpdateOrdered ()
  {
    base.UpdateOrdered ();
    // Polled on every update; a finished download is handled once because the reference is cleared
    // below.
    if (mVersionHistoryDownload != null && mVersionHistoryDownload.isDone) {
      if (mVersionHistoryDownload.error == null) {
        try {
          byte[] data = mVersionHistoryDownload.bytes;
          byte[] versionHistoryData = EncryptedFile.DecryptBytes (data);

          Global.LogCategoryInfo (LogCat.STREAMING, "UpdateManager.UpdateOrdered() - creating VersionHistory from downloaded data\n" + Encoding.UTF8.GetString (versionHistoryData), null);
          VersionHistory downloadedVersionHistory = new VersionHistory(versionHistoryData);

          // A server history whose latest version is older than this build's main bundle is
          // rejected, leaving the current history and mInitialized unchanged.
          if (downloadedVersionHistory.GetLatestVersion().Id < Get<ApplicationArguments>().BuildInfo.MainBundleVersion) {
            Global.LogCategoryError (LogCat.STREAMING, "UpdateManager.UpdateOrdered() - old version file on server, last version " + downloadedVersionHistory.GetLatestVersion().Id, null);
          } else {
            UpdateHistory(downloadedVersionHistory);
            mInitialized = true;
            if (Global.CurrentMagicPlatform() != MagicPlatform.WEBPLAYER) {
              // Store the server's version history file to disk
              Global.WriteFile2 (cachedUpdateRootDir + "/" + VERSION_FILE_HISTORY_CACHED, data);
            }
          }
        } catch (Exception) {
          Global.LogCategoryInfo (LogCat.STREAMING, "UpdateManager.UpdateOrdered() - could not parse downloaded version history", null);
          // If decrypting or parsing throws, the earlier history stays in place and the history
          // counts as not loaded.
          mInitialized = false;
        }
      } else {
        // A failed download is not retried here; mInitialized keeps the false value ResetDownload
        // gave it.
        Global.LogCategoryInfo (LogCat.STREAMING, "UpdateManager.UpdateOrdered() - VersionHistory download failed", null);
      }
      mVersionHistoryDownload = null;
    }
  }

  #endregion

  #region public methods

  public bool TryGetBundle (string bundleName, out string url, out int revision, out int size)
  {
    // Outputs start at null and zero so false returns leave defined values, though a failed lookup
    // may still set revision.
    url = null;
    revision = 0;
    size = 0;
    if (Global.CurrentMagicPlatform () == MagicPlatform.WEBPLAYER) {
      if (mVersionHistory == null) {
        return false;
      }
      XmlBundle xmlBundle = mVersionHistory.FindLatestBundle (bundleName, out revision);
      if (xmlBundle == null) {
        Global.LogCategoryError (LogCat.STREAMING, "bundle " + bundleName + ", version " + revision + " not defined in version history", null);
        return false;
      }
      url = Global.UpdateServer() == MagicUpdateServer.TEST ? xmlBundle.UrlTest : xmlBundle.UrlLive;
      size = (int)xmlBundle.Size;
      return true;
    }

    if (!IsEnabled () || mVersionHistory == null) {
      return false;
    }
    // Off the web player the search starts at the cached version id, and revision is overwritten
    // by whatever FindBundleAtOrBefore returns.
    revision = GetCachedVersionInfo(true).Id;
    XmlBundle bundle = mVersionHistory.FindBundleAtOrBefore (bundleName, revision, out revision);
    if (bundle == null) {
      return false;
    }
    // TEST servers use the bundle's test URL, and every other server uses the live one.
    url = Global.UpdateServer() == MagicUpdateServer.TEST ? bundle.UrlTest : bundle.UrlLive;
    size = (int)bundle.Size;
    return true;
  }

  /// <summary> creates a new random string.
  /// length of randomstring is 12 chars.
  /// uses the current systems date, time, ticks, screen size and the application time in
  /// combination with an XOR function to create a rather random string represented as a hex number.
  /// </summary>
  /// <returns>a rendom string</returns>
  public static string GenerateRequestId ()
  {
    // Each multiplication binds before the XORs, so every date field is scaled first and then
    // folded into one int.
    DateTime now = DateTime.Now;
    int random = now.Millisecond ^ now.Minute * 63 ^ now.Hour * 4095 ^
      now.DayOfYear * 262143 ^ now.Year * 16777215;
    // Each part is hex padded to at least four digits, so values above 0xFFFF or negative values
    // print up to eight, giving 12 to 24 characters.
    return string.Format("{0:x4}{1:x4}{2:x4}", 
      random ^ (int)now.Ticks, 
      random ^ (int)(now.Ticks >> 32), 
      random ^ (int)(Global.RealtimeSeconds() * 0x1FFFF));
  }

  public XmlAppServer[] GetServers2 ()
  {
    if (mVersionHistory == null) {
      return null;
    } else {
      XmlVersion version = mVersionHistory.GetLatestVersion();
      if (version == null) {
        Global.Fail ("GetServers() failed, history without versions");
        return null;
      }
      return version.Servers;
    }
  }

  public bool HasHistory ()
  {
    // True for any history, including cached, packaged or fallback ones; IsHistoryLoaded also
    // requires an accepted download.
    return (mVersionHistory != null);
  }

  public bool IsHistoryLoaded ()
  {
    return mInitialized;
  }

  public bool IsDownloadIdle ()
  {
    return mVersionHistoryDownload == null;
  }

  public void ResetDownload ()
  {
    // Assigning a new download drops the reference to any running one, whose result is then never
    // processed.
    mInitialized = false;
    StartDownload();
  }

  public SetOnlineModeResult SetOnlineMode ()
  {
    if (!IsEnabled ()) {
      Global.LogCategoryInfo(LogCat.STREAMING, "UpdateManager.SetOnlineMode() returns true (UpdateManager disabled)", null);
      return SetOnlineModeResult.SUCCESS;
    }

    SetOnlineModeResult setOnlineModeResult= SetOnlineModeResult.SUCCESS;
    if (IsHistoryLoaded())
    {
      int maxPossibleVersion = mVersionHistory.GetLatestVersion().Id;
      if (Application.isWebPlayer)
      {
        // On the web player online mode requires the server's newest version to match the client
        // version exactly.
        if (maxPossibleVersion != ClientVersion)
        {
          setOnlineModeResult = SetOnlineModeResult.MAINBUNDLEUPDATE_REQUIRED;
        }
      }
      else
      {
        // Calculate the range of allowed versions:

        // Calculate the maximum version which is also available for all bundles
        int maxReachableVersion = GetMaxReachableVersion();

        // Calculate version which will be reachable after restart.
        int maxReachableVersionAfterRestart = GetMaxReachableVersionAfterRestart();

        // Calculate the version number that must be installed, may differ from the latest version if updates are optional and can be postponed.
        int maxMandatoryVersion = mVersionHistory.GetLastMandatoryVersionId();

        // Example: latest 10, last main bundle change 8 and client 5 give an after-restart limit
        // of 7, and a loaded bundle at 3 whose newest revision is 6 caps the current limit at 5.
        // Mandatory 4 gives SUCCESS and caches 5; mandatory 6 or 7 gives RESTART_REQUIRED;
        // mandatory 8 or more needs a main bundle update.
        if (maxReachableVersion >= maxMandatoryVersion)
        {
          // Update to maxReachableVersion isn't mandatory, so stay online:
           setOnlineModeResult = SetOnlineModeResult.SUCCESS;
          // Writing the raised version here also clears safe mode.
          SetCachedVersion(maxReachableVersion, false);
        }
        else if (maxReachableVersionAfterRestart >= maxMandatoryVersion)
        {
          // After tearing down existing bundles online mode is no longer possible, but a restart with an updated version number will fix that. 
          setOnlineModeResult = SetOnlineModeResult.RESTART_REQUIRED;
          // Keeps the current id but clears safe mode and restamps BuildId, so after a restart
          // UpdateHistory may raise the version again.
          SetCachedVersion(ClientVersion, false);
        }
        else
        {
          // One or more bundles required for online mode have not reached their mandatory minimum version. MAINBUNDLEUPDATE_REQUIRED must be presented to the user!
          setOnlineModeResult = SetOnlineModeResult.MAINBUNDLEUPDATE_REQUIRED;
        }
        Global.LogCategoryInfo(LogCat.STREAMING, "UpdateManager.SetOnlineMode() - maxReachableVersion: " + maxReachableVersion + ", maxMandatoryVersion: " + maxMandatoryVersion + ", maxReachableVersionAfterRestart: " + maxReachableVersionAfterRestart, null);
      }
    }
    else
    {
        setOnlineModeResult = SetOnlineModeResult.NOT_INITIALIZED;
    }

    Global.LogCategoryInfo(LogCat.STREAMING, "UpdateManager.SetOnlineMode() - " + setOnlineModeResult, null);
    return setOnlineModeResult;
  }

  public void EnterSafeMode ()
  {
    // Pins the cached version to the current client version with safe mode set; while set,
    // UpdateHistory stops raising it and each Initialize resets it to the main bundle version.
    if (Global.CurrentMagicPlatform() == MagicPlatform.WEBPLAYER) return;
    // Safe Mode must be persistent across restarts until adjusted after next SUCCESS / COMPLETE
    SetCachedVersion(ClientVersion, true);
  }

  public bool IsEnabled ()
  {
    return Global.Settings().GsEnableUpdateManager;
  }

  #endregion

  #region private methods

  /// <summary> Uses WWW class to download version history file from server </summary> 
  private void StartDownload ()
  {
    if (IsEnabled ())
    {
      string url = VersionFileUrl;
      Global.LogCategoryInfo(LogCat.STREAMING, "UpdateManager.Download() - loading version file from: " + url, null);
      mVersionHistoryDownload = new WWW(url);
    }
    else
    {
      mInitialized = false;
    }
  }

  private XmlCachedVersionInfo GetCachedVersionInfo (bool createIfNonExistent)
  {
    // Web player calls report a failure but still get a new, unstored record carrying the main
    // bundle version.
    if (Global.CurrentMagicPlatform () == MagicPlatform.WEBPLAYER) {
      Global.Fail ("GetCachedVersionInfo(): must not be called in webplayer mode");
      return new XmlCachedVersionInfo (){ Id = Get<ApplicationArguments> ().BuildInfo.MainBundleVersion };
    }
    if (mCachedVersionInfo == null) {
      mCachedVersionInfo = LoadCachedVersionInfo ();
    }
    // SetCachedVersion both writes the file and assigns mCachedVersionInfo, which is why the field
    // is returned directly; with createIfNonExistent false the result may be null.
    if (mCachedVersionInfo == null && createIfNonExistent) {
      SetCachedVersion (Get<ApplicationArguments>().BuildInfo.MainBundleVersion, false);
    }
    return mCachedVersionInfo;
  }

  private int GetMaxReachableVersionAfterRestart () // version which will be reachable after restart
  {
    int clientVersion = ClientVersion;
    int maxPossibleVersion = mVersionHistory.GetLatestVersion().Id;

    int maxReachableVersion = maxPossibleVersion;
    // Versions from the last main bundle change onward need a newer main bundle: latest 10, change
    // at 8 and client 5 give 7, while a client at 8 or above reaches 10.
    int desiredVersion = mVersionHistory.GetLastMainBundleChangeId();
    if (desiredVersion > clientVersion && maxReachableVersion > desiredVersion - 1) {
      maxReachableVersion = desiredVersion - 1;
    }
    return maxReachableVersion;
  }

  private int GetMaxReachableVersion ()
  {
    int maxPossibleVersion = mVersionHistory.GetLatestVersion().Id;
    int maxReachableVersion = GetMaxReachableVersionAfterRestart ();
    AssetBundleManager assetBundleManager = State.Get<AssetBundleManager> ();
    // Starts from the after-restart limit and lowers it for each bundle whose version is older
    // than its newest revision, to one below that revision; bundles with a negative reported
    // version are skipped, so the result never exceeds the after-restart value.
    foreach (string bundlenName in mVersionHistory.GetBundleIdsUpTo(maxPossibleVersion)) {
      int currentVersion = assetBundleManager.GetBundleVersion (bundlenName);
      if (currentVersion < 0) {
        continue;
      }
      int desiredVersion;
      mVersionHistory.FindLatestBundle (bundlenName, out desiredVersion);
      if (desiredVersion > currentVersion && (maxReachableVersion > desiredVersion - 1)) {
        maxReachableVersion = desiredVersion - 1;
      }
    }
    return maxReachableVersion;
  }

  /// <summary>
  /// Determine the build target string represnetation for the unity bundle download url.
  /// </summary>
  /// <returns> A string like "StandaloneWindows". Can be null on error.</returns>
  private string GetBuildTargetForPackage ()
  {
    // A null result makes VersionFileUrl leave out the p parameter; unknown targets also hit
    // Global.Placeholder.
    switch (Global.BuildTarget ()) {
      case MagicBuildTarget.WebPlayer:
      case MagicBuildTarget.WebPlayerStreamed:
        return "UnityWebPlayer";
      case MagicBuildTarget.StandaloneOSXIntel:
        return "UnityMac";
      case MagicBuildTarget.StandaloneWindows:
        return "UnityPc";
      case MagicBuildTarget.StandaloneLinux:
        return "UnityLinux";
      case MagicBuildTarget.iPhone:
        return "iPhone";
      case MagicBuildTarget.Android:
        return "Android";
      case MagicBuildTarget.DashboardWidget:
      case MagicBuildTarget.PS3:
      case MagicBuildTarget.XBOX360:
      case MagicBuildTarget.Wii:
      case MagicBuildTarget.StandaloneBroadcom:
      case MagicBuildTarget.StandaloneGLESEmu:
      case MagicBuildTarget.NaCl:
        return null;
      default:
        Global.Placeholder ();
        return null;
    }
  }

  private void LoadCachedVersionHistory ()
  {
    if (Global.CurrentMagicPlatform() == MagicPlatform.WEBPLAYER) {
      return;
    }
    // The disk cache wins over the packaged resource, and when neither exists a history holding
    // one version from AddVersion is used, so local lookups have data before any download.
    string versionFile = cachedUpdateRootDir + "/" + VERSION_FILE_HISTORY_CACHED;
    if (File.Exists (versionFile)) {
      Global.LogCategoryInfo (LogCat.STREAMING, "UpdateManager.UpdateOrdered()" + " - Version History loading from cache, path='" + versionFile + "'", null);
      UpdateHistory(new VersionHistory (versionFile));
    }
    bool isDataLoaded = (mVersionHistory != null);
    if (isDataLoaded == false) {
      TextAsset textAsset = Resources.Load (VERSION_HISTORY_DEFAULT) as TextAsset;
      if (textAsset != null) {
        // Packaged bytes go through the same DecryptBytes step as a download.
        byte[] versionHistoryData = EncryptedFile.DecryptBytes (textAsset.bytes);
        Global.LogCategoryInfo (LogCat.STREAMING, "UpdateManager.UpdateOrdered() - Loading precached version history", null);
        UpdateHistory(new VersionHistory(versionHistoryData));
      }
      else {
        Global.LogError ("UpdateManager.UpdateOrdered() - failed to load precached version history " + VERSION_HISTORY_DEFAULT, null);
        VersionHistory versionHistory = new VersionHistory ();
        versionHistory.AddVersion (true, true, null);
        UpdateHistory(versionHistory);
      }
    }
    if (mVersionHistory == null) {
      Global.LogCategoryInfo (LogCat.STREAMING, "UpdateManager.UpdateOrdered() - No cached version history, UpdateManager not functional.", null);
    }
  }

  private XmlCachedVersionInfo LoadCachedVersionInfo ()
  {
    XmlCachedVersionInfo result = null;
    // Returns null when the directory or file is missing, or when loading throws or yields another
    // type; failures are logged, not thrown.
    if (!Directory.Exists (cachedUpdateRootDir)) {
      return null;
    }
    string cachedVersionFilePath = cachedUpdateRootDir + "/" + VERSION_FILE_CACHED;
    FileInfo cachedVersionFileInfo = new FileInfo (cachedVersionFilePath);
    if (cachedVersionFileInfo.Exists) {
      try {
        Global.LogCategoryInfo (LogCat.STREAMING, "UpdateManager.LoadCachedVersionInfo() - loading cached version info: " + cachedVersionFilePath, null);
        result = (XmlTools.LoadXml (cachedVersionFilePath, null, true) as XmlCachedVersionInfo);
      } catch (Exception) {
        Global.LogCategoryError (LogCat.STREAMING, "UpdateManager.LoadCachedVersionInfo() - unable to read cached version file: " + cachedVersionFilePath, null);
      }
    }
    return result;
  }


  /// <summary> 
  /// store the version that should be available within the file system, which is the new main bundle version.
  /// </summary>
  private void SetCachedVersion (int revision, bool safeMode)
  {
    // Nothing is persisted on the web player, so the main bundle version there stays the build's
    // own.
    if (Application.isWebPlayer) {
      Global.LogError("7", null);
      // never actively update the main bundle version!
      return;
    }
    if (mCachedVersionInfo == null) {
      mCachedVersionInfo = LoadCachedVersionInfo ();
    }
    if (mCachedVersionInfo == null) {
      mCachedVersionInfo = new XmlCachedVersionInfo ();
    }
    // All three fields are overwritten, and BuildId is stamped from the running build so
    // isUpdateAvailable stays false until the build changes.
    mCachedVersionInfo.Id = revision;
    mCachedVersionInfo.SafeMode = safeMode;
    mCachedVersionInfo.BuildId = Get<ApplicationArguments>().BuildInfo.BuildId;
    DirectoryInfo directoryInfo = new DirectoryInfo (cachedUpdateRootDir);
    if (!directoryInfo.Exists) {
      Global.EnsureDirectory (cachedUpdateRootDir);
    }
    string fullFilename = cachedUpdateRootDir + "/" + VERSION_FILE_CACHED;
    Global.LogCategoryInfo (LogCat.STREAMING, "UpdateManager.SetCachedVersion() - saving new cached version info, id: " + mCachedVersionInfo.Id + " to: " + fullFilename, null);
    XmlTools.SaveXml (fullFilename, mCachedVersionInfo);
  }

  private void UpdateHistory (VersionHistory versionHistory)
  {
    mVersionHistory =  versionHistory;
    // Skipped in safe mode so its pinned version holds; reading ClientVersion and SafeMode here
    // may create the record file.
    if (Global.CurrentMagicPlatform () != MagicPlatform.WEBPLAYER && !SafeMode) {
      int newMainbundleVersion = GetMaxReachableVersion ();
      // Only raises, never lowers: client 5 with reachable 7 writes 7, while reachable 4 leaves 5.
      if (newMainbundleVersion > ClientVersion) {
        SetCachedVersion (newMainbundleVersion, false);
      }
      Global.LogCategoryInfo (LogCat.STREAMING, "UpdateManager.UpdateHistory() - maxReachableVersion: " + newMainbundleVersion, null);
    }
  }

  #endregion
}


/// <summary> class holding the information of the cached version,
/// this class represents the structure of the cachedversion.xml file.
/// </summary>
[XmlType ("CachedVersionInfo")]
public class XmlCachedVersionInfo
{
  /// <summary>
  /// Version id stored as an attribute of the CachedVersionInfo element; ClientVersion reads it off
  /// the web player.
  /// </summary>
  [XmlAttribute]
  public int Id
  {
    get
    {
      return mId;
    }
    set
    {
      mId = value;
    }
  }

  /// <summary>
  /// Serialized as a child element and compared with the running build's BuildId to detect a build
  /// change.
  /// </summary>
  public Guid BuildId;

  /// <summary>
  /// Set by SetCachedVersion, and kept across restarts until a later call writes it as false.
  /// </summary>
  [XmlAttribute]
  public bool SafeMode;

  private int mId;
}
