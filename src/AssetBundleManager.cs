/*
 * Tracks the asset bundles and scene bundles that states request, and moves each one through a
 * download or a local pseudo-download on every ordered update. Once a bundle is ready, it fires
 * the request callbacks or starts the scene loads. RequestBundle, LoadScene and
 * SchedulePostLoadingAction turn calls into requests: the first two attach to a BundleEntry keyed
 * by name in m_AssetBundles, and the third is queued as a post-loading action. UpdateOrdered
 * starts Unloaded entries up to a limit, polls Downloading ones and handles the requests of Loaded
 * ones. It gathers removals and callbacks so they run after the dictionary loops, then runs queued
 * post-loading actions once no bundle requests remain. Separate static per-owner reference counts
 * let ReleaseUnusedAssets unload loose assets that no owner still holds.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

using App.Configuration;
using App.Core;
using AppConfig;
using Geometry;
using Utilities;
using i;

/// <summary>
/// Other code reaches this manager through State.Get&lt;AssetBundleManager&gt;(). Request
/// bookkeeping is instance state, while the asset reference counts are static and survive
/// ResetBundles.
/// </summary>
public class AssetBundleManager : State
{
	public enum LoadPhase
	{
		Idle = 0,
		Active = 1,
		Finished = 2
	}
	
	/// <summary>
	/// Lifecycle of a BundleEntry: Unloaded until SelectAssetBundlesToBeginDownload starts it,
	/// Downloading while UpdateBundleDownload polls it, and Loaded once the bundle or
	/// pseudo-download is ready; only Loaded entries have their requests handled.
	/// </summary>
	private enum LoadState
	{
		Unloaded = 0,
		Downloading = 1,
		Loaded = 2
	}
	
	/// <summary>
	/// Shared shape of every request: the owning state and a done/fail callback pair. isProcessed
	/// marks a request whose outcome is decided, so later passes skip it and ProcessBundleRequests
	/// removes it.
	/// </summary>
	private class BaseRequest
	{
		public System.Action failCallback;
		public bool isProcessed;
		public System.Action doneCallback;
		public State owner;
		
		protected BaseRequest(State owner, System.Action doneCallback, System.Action failCallback)
		{
			this.owner = owner;
			this.doneCallback = doneCallback;
			this.failCallback = failCallback;
		}
	}	
	
	/// <summary>
	/// One record per requested bundle name. isPrecached means the content comes from Resources or
	/// the asset database instead of a WWW download; isCached means the requested version was
	/// already in the download cache and is left out of byte progress.
	/// </summary>
	private class BundleEntry
	{
	    public AssetBundle assetBundle;
		public string bundleName;
		public int bundleSize;
		public bool isCached;
		public bool isPrecached;
		public double requestTime;
		public LoadState loadState;
		public double downloadStartTime;
		public string downloadUrl;
		public WWW download;
		/// <summary>
		/// Requests waiting on this entry; several states may share one entry, each with its own
		/// callbacks.
		/// </summary>
		public List<BundleRequest> callbacks = new List<BundleRequest>();
		/// <summary>
		/// A negative version makes AllocateAssetBundle use an unversioned WWW download instead of
		/// the versioned cache.
		/// </summary>
		public int version = -1;
		
		public BundleEntry(string bundleName)
		{
			this.bundleName = bundleName;
			this.loadState = LoadState.Unloaded;
		}
	}

	/// <summary>
	/// A plain bundle request completes in the first update after its entry becomes Loaded.
	/// </summary>
	private class BundleRequest : BaseRequest
	{
		public BundleRequest(State owner, System.Action doneCallback, System.Action failCallback) : 
			base(owner, doneCallback, failCallback)
		{			
		}
	}
	
	/// <summary>
	/// Wraps an InitWorldAction whose bool result picks the done or the fail callback; these run
	/// only after bundle loading has gone quiet.
	/// </summary>
	private class PostLoadingAction : BaseRequest
	{		
		public InitWorldAction loadFunc;
		
		public PostLoadingAction(State owner, InitWorldAction loadFunc, System.Action doneCallback, System.Action failCallback) :
			base(owner, doneCallback, failCallback)
		{
			this.loadFunc = loadFunc;
		}
	}
	
	/// <summary>
	/// Entry for a scene bundle, keyed by the bundle Id. When its last scene request finishes,
	/// ProcessBundleRequests drops its AssetBundle and the entry instead of keeping them.
	/// </summary>
	private class SceneBundleEntry : BundleEntry
	{
		public XmlAppSceneBundle sceneBundle;
		
		public SceneBundleEntry(XmlAppSceneBundle sceneBundle) : base(sceneBundle.Id)
		{
			this.sceneBundle = sceneBundle;
		}
	}
	
	/// <summary>
	/// Two-stage request: isStarted is set once the level load begins, and the request finishes
	/// when its asyncOperation reports isDone, or one frame after a blocking load.
	/// </summary>
	private class SceneRequest : BundleRequest
	{
		public bool isStarted;
		public bool isAdditive;
		
		public AsyncOperation asyncOperation;
		public string levelName;
		public XmlAppSceneImport sceneImport;
		
		public double loadStartTime;
		
		public SceneRequest(State owner, System.Action doneCallback, System.Action failCallback, XmlAppSceneImport sceneImport, bool isAdditive) : 
			base(owner, doneCallback, failCallback)
		{
			this.sceneImport = sceneImport;
			this.isAdditive = isAdditive;
		}
	}
	
	/// <summary>
	/// Holds a fixed copy of the names; each GetProgress call recomputes the value from the
	/// manager's current entries.
	/// </summary>
	public class BundleProgress
	{
		public string[] bundleNames;
		
		public BundleProgress(IEnumerable<string> bundleNames)
		{
			this.bundleNames = bundleNames.ToArray();
		}
		
		public float GetProgress()
		{
			return State.Get<AssetBundleManager>().GetLoadingProgress(bundleNames);
		}
	}
	
	/// <summary>
	/// GetAsset searches loaded bundles for this prefix plus "/" plus the asset name.
	/// </summary>
	public const string BUNDLED_ASSET_PREFIX = "__BUNDLED_ASSET__";
	
	// maximum number of bundles downloaded at once
	const int MAX_SYNPARALLEL_BUNDLE_DOWNLOADS = 1;
	/// <summary>
	/// Start value for m_AllowedParallelSceneLoads in ResetState.
	/// </summary>
	const int MAX_SYNPARALLEL_SCENE_LOADS = 1;
	
	/// <summary>
	/// With "Assets/Resources/" stripped, this becomes the Resources.Load root for precached assets
	/// and for the "&lt;bundle&gt;__INDEX__" files.
	/// </summary>
	public const string PRECACHED_ASSETS_PATH = "Assets/Resources/__PRECACHED_BUNDLES__";
	/// <summary>
	/// Read outside the editor by the PrecachedBundles property.
	/// </summary>
	public const string PRECACHED_BUNDLES_XML = "Assets/Resources/__PRECACHED_BUNDLES__.xml";
	
	// extra string to identify buildin levels included in .unity3d files
	public const string PRECACHED_SUFFIX = "__PRECACHED__";
	
	// maximum number of levels loaded at once
	private int m_AllowedParallelSceneLoads;
	
	/// <summary>
	/// Scene bundles finished and removed during the current loading round. GetLoadingCounts adds
	/// it to both done and total, so completed scenes still count after their entries are gone; it
	/// resets to 0 when a round ends.
	/// </summary>
	private int m_PermanentScenesCount;
	
	/// <summary>
	/// Time the last loading round ended; only entries requested at or after it count in
	/// GetLoadingCounts.
	/// </summary>
	private float m_RestartRequestTime;
	
	/// <summary>
	/// While true, UpdateOrdered does nothing. Every new request clears it, and
	/// ProcessPostLoadingActions sets it again once all post-loading actions are processed.
	/// </summary>
	private bool m_LoadingIdle;
	
	/// <summary>
	/// Set by a non-additive LoadScene until that request finishes, fails or is cancelled. It
	/// rejects a second non-additive LoadScene and holds back starts of additive scenes, so every
	/// fail path also clears it.
	/// </summary>
	private bool m_NonAdditiveSceneLoading;
	
	/// <summary>
	/// Consecutive updates in which no entry had pending requests; post-loading actions wait until
	/// this exceeds 2, that is, the third such update in a row.
	/// </summary>
	private int m_NumNeedlessScheduledFrames;
	
	private XmlPrecachedBundles m_XmlPrecachedBundles;
	private XmlAppSceneImport m_CurrentlyLoadedScene;

	// records all asset bundles that have been requested by the application
	private Dictionary<string, BundleEntry> m_AssetBundles = new Dictionary<string, BundleEntry>();
	
	// postloading actions that are executed after all bundles are loaded
	private List<PostLoadingAction> m_PendingPostLoadingActions = new List<PostLoadingAction>();
	
	/// <summary>
	/// Total reference count per asset across all owners; ReleaseUnusedAssets unloads entries whose
	/// count is zero or below.
	/// </summary>
	private static Dictionary<UnityEngine.Object, int> m_UsedAssets = new Dictionary<UnityEngine.Object, int>();
	/// <summary>
	/// Per-owner counts, kept so ReleaseOwnerAssets can subtract exactly what that owner added.
	/// </summary>
	private static Dictionary<MagicBehaviour, Dictionary<UnityEngine.Object, int>> m_ObjectOwners = new Dictionary<MagicBehaviour, Dictionary<UnityEngine.Object, int>>();
	
    public XmlAppSceneImport CurrentlyLoadedScene {
    	get {
			return m_CurrentlyLoadedScene;
    	}
		private set {
			m_CurrentlyLoadedScene = value;
		}
    }
	
	public XmlPrecachedBundles PrecachedBundles {
		get
		{
			// Loaded once, lazily, outside the editor only; in the editor this stays null, and
			// callers treat null as "nothing precached".
			if(!Application.isEditor && m_XmlPrecachedBundles == null) {
				m_XmlPrecachedBundles = XmlTools.LoadXml<XmlPrecachedBundles>(PRECACHED_BUNDLES_XML, true);
			}
			
			return m_XmlPrecachedBundles;
		}
	}
	
	public static bool UseAssetDatabase {
		get
		{
			// True only in the editor with the update manager disabled; entries then count as
			// precached and assets load from the asset database.
			if(!Application.isEditor) {
				return false;
			}
			return !Global.Settings().GsEnableUpdateManager; 	
		}		
	}
	
	protected bool IsCachingSupported
	{
		get {
			return Global.CurrentMagicPlatform() != MagicPlatform.WEBPLAYER;
		}
	}
	
	private bool UseAssetBundleCaching
	{
		get {
			// False on MOBILE, where DestroyAssetBundleAfterDelayIfNeeded unloads at once instead
			// of one frame later.
			return Global.CurrentMagicPlatform() != MagicPlatform.MOBILE;			
		}
	}
	
	public override void ResetBundles()
	{
		// Drops scheduled Timer callbacks, such as deferred CompleteSceneLoad calls and delayed
		// unloads, before the entries they refer to are discarded.
		Timer.Clear();
	
		base.ResetBundles();
        
		// delete all leftover AssetBundle instances
		foreach (var assetBundleEntry in m_AssetBundles.Values)
		{
			if (assetBundleEntry.assetBundle != null)
			{
				// Unload(true) also destroys objects already loaded from the bundle.
				assetBundleEntry.assetBundle.Unload(true);
			}
		}
		// Pending requests are discarded without calling their done or fail callbacks.
		m_AssetBundles.Clear();
		
		m_PendingPostLoadingActions.Clear();
	}
	
	public override void ResetState()
	{
		base.ResetState();
		
		// Restores scheduling counters only; m_AssetBundles and m_PermanentScenesCount are left as
		// they are.
		m_AllowedParallelSceneLoads = MAX_SYNPARALLEL_SCENE_LOADS;
		m_RestartRequestTime = 0f;
		m_LoadingIdle = true;
		m_NonAdditiveSceneLoading = false;
		m_NumNeedlessScheduledFrames = 0;
	}
	
	public override void UpdateOrdered()
	{
		base.UpdateOrdered();
		
		if(m_LoadingIdle) {
			return;
		}
		
		UpdateManager updateManager = State.Get<UpdateManager>();
		// Requests keep queuing, but nothing advances until the UpdateManager reports ready.
		if(!((ControlNode)updateManager).IsReady()) {
			return;
		}
		
		var completedActions = new List<System.Action>();
		var removedAssetBundles = new List<string>();
		
		// Download polling runs before request handling, so an entry that turns Loaded in this
		// update has its requests handled in the same pass.
		List<BundleEntry> downloading = SelectAssetBundlesToBeginDownload(removedAssetBundles);
		foreach(var entry in downloading) {
			UpdateBundleDownload(entry, removedAssetBundles);
		}
		
		foreach(var entry in m_AssetBundles.Values) {
			ProcessBundleRequests(entry, completedActions, removedAssetBundles);
		}
		
		// Removals and callbacks wait until the loops end, because a callback may issue a new
		// request that adds to m_AssetBundles, and changing a Dictionary during enumeration
		// throws. Removal happens first, so a callback that re-requests the same name gets a fresh
		// entry.
		removedAssetBundles.ForEach(RemoveBundle);
		completedActions.ForEach(action => action());
		
		// Runs after the callbacks, so the idle-frame count sees the requests already cleared in
		// this update.
		ProcessPostLoadingActions();
	}
	
    public void SchedulePostLoadingAction(State state, string reason, InitWorldAction loadFunc, System.Action completedAction, System.Action failedAction)
    {           
		// Reopens the update pump; the action runs later, after three consecutive updates with no
		// pending bundle requests.
		m_LoadingIdle = false;
		Global.LogCategoryInfo(LogCat.STREAMING, "State '" + state + "' scheduled PostLoadingAction " + reason, null);
		
		m_PendingPostLoadingActions.Add(new PostLoadingAction(state, loadFunc, completedAction, failedAction));
    }
	
	public string[] GetBundleContents(string assetBundleName, bool reportErrors = true)
	{
		// Returns the asset names listed for a bundle. The asset-database mode and precached
		// bundles in the editor build the list from bundles.xml directories. Precached bundles in
		// a player read "<bundle>__INDEX__" from Resources, and downloaded bundles read
		// "__INDEX__.xml" inside the bundle. Any missing piece returns null.
		if(UseAssetDatabase) {
			return GetBundleContentEditor(assetBundleName, reportErrors);
		}
		
		BundleEntry entry;
		if(!m_AssetBundles.TryGetValue(assetBundleName, out entry)) {
			if(reportErrors) {
				Global.LogCategoryError(LogCat.STREAMING, "GetBundleContent: bundle '" + assetBundleName + "' not known", null);
			}
			return null;
		}
		
		TextAsset indexAsset;
		
		if(entry.isPrecached) {
			if(Application.isEditor) {
				return GetBundleContentEditor(assetBundleName, reportErrors);
			} else {
				indexAsset = Resources.Load(PRECACHED_ASSETS_PATH.Replace("Assets/Resources/", string.Empty) + "/" + entry.bundleName + "__INDEX__") as TextAsset;
			}
		} else {
			if(entry.assetBundle == null) {
				if(reportErrors) {
					Global.LogCategoryError(LogCat.STREAMING, "GetBundleContent: bundle '" + assetBundleName + "' not loaded", null);
				}
				return null;
			}
			
			indexAsset = entry.assetBundle.Load("__INDEX__.xml") as TextAsset;
		}
		
		if(indexAsset == null) {
			if(reportErrors) {
				Global.LogCategoryError(LogCat.STREAMING, "GetBundleContent: bundle '" + assetBundleName + "' does not contain an index", null);
			}
			return null;
		}
		
		var contents = XmlTools.LoadXmlFromString(indexAsset.text, null, true, null) as XmlAssetBundleContent;
		
		if(contents == null) {
			if(reportErrors) {
				Global.LogCategoryError(LogCat.STREAMING, "GetBundleContent: bundle '" + assetBundleName + "' could not deserialize index", null);
			}
			return null;
		}
		
		return contents.Names;
	}
	
	public int GetBundleVersion(string assetBundleName)
	{
		BundleEntry entry;
		if(!m_AssetBundles.TryGetValue(assetBundleName, out entry)) {
			// -1 for an unknown bundle, which matches the default of an unversioned entry.
			return -1;
		}
		
		return entry.version;
	}
	
	public void GetLoadingCounts(out int bundlesLoadedCount, out int bundlesLoadedTotal, out int bundlesLoadsDone, out int bundlesLoadsTotal)
	{
		// Produces two measures. The Done/Total pair counts finished requests: entries with no
		// requests left, completed scenes and processed post-loading actions. The Count/Total pair
		// sums bytes for entries that are neither cached nor precached.
		bundlesLoadedCount = 0;
		bundlesLoadedTotal = 0;
		bundlesLoadsDone = m_PermanentScenesCount;
		bundlesLoadsTotal = m_PermanentScenesCount;

		int requiredBundlesLoaded = 0;
		int requiredBundlesLoadedTotal = 0;
		
		foreach(BundleEntry entry in m_AssetBundles.Values.Where(k => IsRequestedSinceLastLoad(k)))
		{
			bool noCallbacks = entry.callbacks == null || entry.callbacks.Count == 0;
			// "required" holds only for an entry whose requests are all gone while its download
			// object still exists; its bytes are kept apart.
			bool required = noCallbacks && entry.download != null;
			
			bundlesLoadsTotal++;
			if(noCallbacks) {
				bundlesLoadsDone++;
			}
			
			if(!entry.isCached && !entry.isPrecached) {
				int bundleProgress = 0;
				if(entry.download != null) {
					// Example: progress 0.25 on a bundleSize of 4000 gives 1000 bytes.
					bundleProgress = (int)(entry.download.progress * entry.bundleSize);
				} else if(entry.loadState == LoadState.Loaded) {
					bundleProgress = entry.bundleSize;
				}
				
				if(required) {
					requiredBundlesLoadedTotal += entry.bundleSize;
					requiredBundlesLoaded += bundleProgress;
				} else {
					bundlesLoadedTotal += entry.bundleSize;
					bundlesLoadedCount += bundleProgress;
				}
			}
		}
		
		// The kept-apart bytes are added only while the other bytes are unfinished; if the rest is
		// complete, including 0 of 0, they stay out of the totals.
		if(bundlesLoadedTotal != bundlesLoadedCount) {
			bundlesLoadedTotal += requiredBundlesLoadedTotal;
			bundlesLoadedCount += requiredBundlesLoaded;
		}
		
		foreach(var pending in m_PendingPostLoadingActions) {
			bundlesLoadsTotal++;
			if(pending.isProcessed) {
				bundlesLoadsDone++;
			}
		}
	}
	
	public float GetLoadingProgress(string[] assetBundleNames)
	{
		// Averages per-bundle progress: a bundle with an AssetBundle counts 1, an active download
		// counts its progress, anything else counts 0. Example: one loaded bundle and one at 0.5
		// give 0.75. Unknown names are skipped, and if none remain the result is 1.
		float ret = 0f;
		int bundleCount = 0;
		
		foreach(string name in assetBundleNames)
		{
			BundleEntry entry;
			if(!m_AssetBundles.TryGetValue(name, out entry)) {
				Global.Assert(false);
				continue;
			}
			
			if(entry.assetBundle != null) {
				ret += 1;
			} else if(entry.download != null) {
				ret += entry.download.progress;
			}
			bundleCount++;
		}
		
		if(bundleCount == 0) {
			return 1f;
		}
		
		return ret / bundleCount;
	}
	
	public static UnityEngine.Object LoadAssetForOwner(MagicBehaviour source, string assetname)
	{
		// Tries the full name first, and any asset found is recorded for the owner in the
		// reference counts.
		UnityEngine.Object o = State.Get<AssetBundleManager>().GetAsset(assetname);
		if(o != null) {
			TrackAssetUsage(o, source);
			return o;
		}
		
		if(!AppConfig2.HasSection<XmlAppSectionDependencies>()) {
			return null;
		}
		
		// Fallback for configured dependencies: the name splits at the first '/', and each
		// dependency is tried in order. Example: "ui/icons/a.png" with dependency "common" tries
		// "ui/common/icons/a.png".
		int pos = assetname.IndexOf('/');
		if(pos < 0) {
			return null;
		}
		
		string bundlePart = assetname.Remove(pos);
		string assetPart = assetname.Substring(pos + 1);
		
		var section = AppConfig2.GetSection<XmlAppSectionDependencies>();
		
		foreach(string dependency in section.Dependencies) {
			o = State.Get<AssetBundleManager>().GetAsset(bundlePart + "/" + dependency + "/" + assetPart);
			if(o != null) {
				TrackAssetUsage(o, source);
				return o;
			}
		}
		
		return null;
	}
	
	public void LoadScene(State state, string sceneBundleName, System.Action completedAction, System.Action failedAction, bool additive)
	{
		XmlAppSceneBundle sceneBundle;
		// Resolution order: a scene imported by the package itself becomes a one-scene bundle;
		// otherwise the configured scene bundle containing the id is used; failing both, an import
		// is made with the id as resource path and scene id.
		XmlAppSceneImport sceneImport = State.Get<ApplicationArguments>().Package.Scenes
			.FirstOrDefault(e => e.GetSceneId().Equals(sceneBundleName));

		if(sceneImport != null) {
			sceneBundle = new XmlAppSceneBundle() { Id = sceneBundleName, Scenes = new XmlAppSceneImport[] { sceneImport } };
		} else if(GetSceneBundle(sceneBundleName, out sceneBundle)) {
			sceneImport = sceneBundle.GetSceneImport(sceneBundleName);
		} else {
			Global.LogCategoryWarning(LogCat.STREAMING, "LoadScene, sceneId '" + sceneBundleName + "' not configured, check packages.xml / bundles.xml", null);
			sceneImport = new XmlAppSceneImport()
				{
					ResourcePath = sceneBundleName,
					SceneId = sceneBundleName
				};
			
			sceneBundle = new XmlAppSceneBundle() { Id = sceneBundleName, Scenes = new XmlAppSceneImport[] { sceneImport } };
		}
		
		// Only one non-additive load may be pending; the flag is set before scheduling, and
		// ScheduleLoadLevel clears it again if the entry cannot be created.
		if(!additive) {
			if(m_NonAdditiveSceneLoading) {
				Global.LogCategoryError(LogCat.STREAMING, "LoadScene additive=false was called while another non-additive scene was still not done loading.", null);
				return;
			}
			
			m_NonAdditiveSceneLoading = true;
		}
		
		ScheduleLoadLevel(sceneBundle, 
				new SceneRequest(state, completedAction, failedAction, sceneImport, additive));
	}
	
	public void RequestBundle(State state, string bundleName, System.Action completedAction, System.Action failedAction)
	{
		// Repeated requests for one name share a single entry; each request gets its own
		// callbacks.
		AddBundleRequest(bundleName, new BundleRequest(state, completedAction, failedAction));
	}
	
	public static string ResolveFileMapping(string filename, bool getOriginalPath = false)
	{
		// Looks in the selected package's FileMappings for the first mapping whose Target equals
		// the file name and whose platform list is empty or contains the current build target, and
		// returns its Source.
		string packageId = Global.DialogSettings().BsSelectedPackage;
	 	XmlAppPackage package = AppConfig2.GetSection<XmlAppSectionPackages>().GetPackageTemplate(Global.BuildTarget(), packageId);
		
		if(package == null || package.Preprocessing == null || package.Preprocessing.FileMappings == null) {
			return getOriginalPath ? filename : null;
		}
		
		string mapping = package.Preprocessing.FileMappings
			.Where(m => m.Target.Equals(filename) && (m.Platforms == null || BuildTargetExtensions.Contains(m.Platforms, Global.BuildTarget())))
			.Select(m => m.Source)
			.FirstOrDefault();
		
		// With getOriginalPath, a missing or empty source falls back to the file name; without it
		// the result is null or the source as found.
		return getOriginalPath && string.IsNullOrEmpty(mapping) ? filename : mapping;
	}
	
	#region Asset Bundle Bookkeeping
	public static void ReleaseOwnerAssets(MagicBehaviour state)
	{
		// Subtracts this owner's counts from the global ones but unloads nothing. Assets that
		// reach zero stay in m_UsedAssets until ReleaseUnusedAssets runs.
		if(m_ObjectOwners.ContainsKey(state)) {
			Dictionary<UnityEngine.Object, int> degreeOfOwnershipByObject = m_ObjectOwners[state];	
			foreach(KeyValuePair<UnityEngine.Object, int> entry in degreeOfOwnershipByObject) {
				UnityEngine.Object obj = entry.Key;
				if(m_UsedAssets.ContainsKey(obj)) {
					m_UsedAssets[obj] -= entry.Value;
				}
			}
			m_ObjectOwners.Remove(state);
		}
	}
	
	public static void TrackAssetUsage(UnityEngine.Object asset, MagicBehaviour owner)
	{
		// Null arguments are ignored, and GameObjects are rejected with a warning, so only
		// non-GameObject assets are counted.
		if(asset == null || owner == null) {
			return;
		}
		
		if(asset is GameObject) {
			Global.LogWarning("SetUsedAsset: " + asset.name + " owned by " + owner + " is a GameObject. Don't keep track of this in AssetBundleManager", null);
			return;
		}
		
		if(!m_ObjectOwners.ContainsKey(owner)) {
			var degreeOfOwnershipByObject = new Dictionary<UnityEngine.Object, int>();
			degreeOfOwnershipByObject.Add(asset, 1);
			m_ObjectOwners.Add(owner, degreeOfOwnershipByObject);
		} else {
			if(!m_ObjectOwners[owner].ContainsKey(asset)) {
				m_ObjectOwners[owner].Add(asset, 1);
			} else {
				m_ObjectOwners[owner][asset]++;
			}
		}
		
		if(m_UsedAssets.ContainsKey(asset)) {
			m_UsedAssets[asset]++;
		} else {
			m_UsedAssets.Add(asset, 1);
		}
	}
	#endregion
	
	public void CancelBundleRequest(State state, string assetBundleName)
	{	
		// Cancels only while the entry is still Unloaded, meaning no download has started; entries
		// that are downloading or loaded are left untouched.
		if(UseAssetDatabase) {
			return;
		}
		
		BundleEntry entry;
		if(!m_AssetBundles.TryGetValue(assetBundleName, out entry)) {
			return;
		}
			
		if(entry.loadState == LoadState.Unloaded) {
			// Find returns only the first request owned by the state, so a state with several
			// requests on one entry must cancel each of them.
			BundleRequest pending = entry.callbacks.Find(k => k.owner == state);
			if(pending != null) {
				entry.callbacks.Remove(pending);
				var sceneRequest = pending as SceneRequest;
				if(sceneRequest != null && !sceneRequest.isAdditive) {
					m_NonAdditiveSceneLoading = false;
				}
				pending.failCallback();
				
				if(entry.callbacks.Select(k => !k.isProcessed).Count() == 0) {
					m_AssetBundles.Remove(assetBundleName);
				}
			}
			return;
		}
	}
	
	public void StopLoadingScene2(State state, string sceneId)
	{
		XmlAppSceneBundle sceneBundle;
		if(!GetSceneBundle(sceneId, out sceneBundle)) {
			return;
		}
		
		if(UseAssetDatabase) {
			return;
		}
			
		BundleEntry entry;
		if(!m_AssetBundles.TryGetValue(sceneBundle.Id, out entry)) {
			return;
		}
			
		var sceneBundleEntry = entry as SceneBundleEntry;
		if(sceneBundleEntry == null) {
			// Reached when the name belongs to a plain BundleEntry, for example one created
			// through RequestBundle.
			Global.Fail("StopLoadingScene(" + ((object)state).GetType().Name + "," + sceneId + "): SceneBundleEntry expected");
			return;
		}
		
		if(sceneBundleEntry.loadState == LoadState.Downloading || sceneBundleEntry.loadState == LoadState.Unloaded) {
			bool isDownloading = false;
			if(sceneBundleEntry.download != null) {
				isDownloading = true;
			}
			
			BundleRequest pendingForState = sceneBundleEntry.callbacks.OfType<SceneRequest>()
				.Where(k => k.owner == state && k.sceneImport.GetSceneId().Equals(sceneId))
				.FirstOrDefault();
			if(pendingForState != null) {
				sceneBundleEntry.callbacks.Remove(pendingForState);
				var sceneRequest = pendingForState as SceneRequest;
				if(sceneRequest != null && !sceneRequest.isAdditive) {
					m_NonAdditiveSceneLoading = false;
				}
				pendingForState.failCallback();
								
				if(sceneBundleEntry.callbacks.Select(k => !k.isProcessed).Count() == 0 && !isDownloading) {
					Global.LogCategoryInfo(LogCat.STREAMING, "removing bundle " + sceneBundle.Id, null);
					bool success = m_AssetBundles.Remove(sceneBundle.Id);
					Global.Assert(success);
				}
			}
			return;
		}
	}
	
	public void StopPostLoadingAction(InitWorldAction action)
	{
		// Matched by delegate equality; the action is removed from the queue and its fail callback
		// runs immediately.
		var pending = m_PendingPostLoadingActions.FirstOrDefault(k => k.loadFunc == action);
		
		if(pending == null) {
			Global.LogCategoryError(LogCat.STREAMING, "StopPostLoadingAction: action not found", null);
			return;
		}
		
		m_PendingPostLoadingActions.Remove(pending);
		pending.failCallback();
	}
	
	public void UnloadBundle2(string bundleName)
	{
		BundleEntry entry;
		
		if(!m_AssetBundles.TryGetValue(bundleName, out entry)) {
			Global.LogCategoryWarning(LogCat.STREAMING, "UnloadBundle(" + bundleName + "): asset bundle not loaded", null);
			return;
		}
		
		// DestroyAssetBundle refuses while any request on the entry is still unprocessed.
		DestroyAssetBundle(entry);
	}
	
	public static void ReleaseUnusedAssets()
	{
		// Candidates are gathered first and removed afterwards, because removing from m_UsedAssets
		// while enumerating it would throw. Assets with a positive count are logged and kept.
		List<UnityEngine.Object> destroyed = new List<UnityEngine.Object>();
		foreach(var entry in m_UsedAssets) {
			if(entry.Value > 0) {
				Global.LogCategoryInfo(LogCat.ASSET_REFCOUNTING, "could not delete asset " + entry.Key + ", ref count = " + entry.Value, null);
			}
			
			if(entry.Value <= 0) {
				destroyed.Add(entry.Key);
			}
		}
		
		Global.LogCategoryMessage(LogCat.ASSET_REFCOUNTING, "removing " + destroyed.Count + " assets");
		
		foreach(var o in destroyed) {
			m_UsedAssets.Remove(o);
			Resources.UnloadAsset(o);
		}		
	}
	
	#region Asset Bundles
	private void FailAssetBundle(BundleEntry entry, List<string> removedAssetBundles)
	{
		// Fails every request of the entry and clears the list; the name is only queued here, and
		// the removal happens after the update loops finish.
		foreach(var item in entry.callbacks) {
			var sceneRequest = item as SceneRequest;
			if(sceneRequest != null && !sceneRequest.isAdditive) {
				m_NonAdditiveSceneLoading = false;
			}
			
			item.failCallback();
		}
		entry.callbacks.Clear();
		
		removedAssetBundles.Add(entry.bundleName);		
	}
	
	private void UpdateBundleDownload(BundleEntry entry, List<string> removedAssetBundles)
	{
		// The delay is 0 unless the SimulateBundleLoading flag is set, so precached entries
		// normally finish on their first poll.
		double simulatedDelay = 0d;
		if(Global.IsRuntimeFlagEnabled(FeatureFlags.SimulateBundleLoading)) {
			simulatedDelay = Global.DialogSettings().GsSimulateLoadDelay;
		}
		
		// Example: with a 2 s delay, a start at 10.0 and the current time 11.5, the entry stays
		// Downloading.
		double elapsed = Global.RealtimeSeconds() - entry.downloadStartTime;
		
		if(entry.isPrecached) {
			if(elapsed >= simulatedDelay) {
				if(Application.isEditor) {
					XmlAppSectionBundles bundles = AppConfig2.GetSection<XmlAppSectionBundles>();
					// In the editor, a precached bundle missing from bundles.xml fails the way a
					// download error would.
					if(bundles.GetBundle(Global.BuildTarget(), entry.bundleName) == null) {
						Global.LogCategoryInfo(LogCat.STREAMING, "assetbundle " + entry.bundleName + " pseudo-download failed, not defined in bundles.xml", null);
						FailAssetBundle(entry, removedAssetBundles);
						return;
					}
				}
				
				entry.loadState = LoadState.Loaded;
				double duration = Global.RealtimeSeconds() - entry.downloadStartTime;
				Global.LogCategoryInfo(LogCat.STREAMING, "assetbundle " + entry.bundleName + " pseudo-downloaded in " + duration.ToString("0.000") + "s", null);
			}
			return;
		}
		
		string url = entry.download.url;
		bool success = true;
		
		// A download that has neither an error nor isDone is still running; its entry keeps its
		// state until a later poll.
		if(entry.download.error != null) {
			Global.LogCategoryInfo(LogCat.STREAMING, "AssetBundleManager: could not download asset " + entry.bundleName + ", version=" + entry.version + ": " + entry.download.error + " (url=" + url + ")", null);
			entry.download = null;
			success = false;
		} else if(entry.download.isDone) {
			entry.assetBundle = entry.download.assetBundle;
			// A null bundle is only logged here. A non-scene entry then fails the index check
			// below, while a scene entry still becomes Loaded.
			if(entry.assetBundle == null) {
				Global.LogCategoryError(LogCat.STREAMING, "AssetBundleManager: could not instantiate assetbundle for asset " + entry.bundleName + ", version=" + entry.version + ", url=" + url, null);
			}
			entry.download = null;
		}
		
		if(entry.download == null) {
			if(success && !(entry is SceneBundleEntry)) {
				// With reportErrors false, this call only checks that the bundle exists and has a
				// readable index.
				string[] contents = GetBundleContents(entry.bundleName, false);
				if(contents == null) {
					Global.LogCategoryInfo(LogCat.STREAMING, "AssetBundleManager: could not download asset " + entry.bundleName + ", version=" + entry.version + ": empty bundle (download may failed)", null);
					success = false;
				}
			}
			
			if(success) {
				entry.loadState = LoadState.Loaded;
				double duration = Global.RealtimeSeconds() - entry.downloadStartTime;
				Global.LogCategoryInfo(LogCat.STREAMING, "assetbundle " + entry.bundleName + " downloaded in " + duration.ToString("0.00") + "s from " + url, null);
			} else {
				FailAssetBundle(entry, removedAssetBundles);
			}
		}
	}
	
	private void ProcessPostLoadingActions()
	{
		// An entry counts as busy only while it has requests.
		bool idle = true;
		foreach(var entry in m_AssetBundles.Values) {
			if(entry.callbacks.Count > 0) {
				idle = false;
			}
		}
		
		if(idle) {
			m_NumNeedlessScheduledFrames++;
		} else {
			m_NumNeedlessScheduledFrames = 0;
		}
		
		if(m_NumNeedlessScheduledFrames <= 2) {
			return;
		}
		
		// At most one action runs per update, so queued actions are spread across frames.
		PostLoadingAction action = m_PendingPostLoadingActions.FirstOrDefault(k => !k.isProcessed);
		if(action != null) {
			double beginTime = Global.RealtimeSeconds();
			Global.LogCategoryInfo(LogCat.STREAMING, "starting postloading action for State " + action.owner, null);
			// Marked processed before running, and loadFunc runs synchronously inside this update.
			action.isProcessed = true;
			bool success = action.loadFunc();
			Global.LogCategoryInfo(LogCat.STREAMING, "finished postloading action for State " + action.owner + " in " + (Global.RealtimeSeconds() - beginTime).ToString("0.00") + "s", null);
			
			if(success) {
				action.doneCallback();
			} else {
				action.failCallback();
			}
			m_PendingPostLoadingActions.RemoveAt(0);
		}
		
		// All() is true for an empty list, so a round without post-loading actions also ends here,
		// after the idle updates. Ending a round marks the manager idle, records the restart time
		// used by GetLoadingCounts, broadcasts BundleLoadedMessage and resets the scene count.
		if(m_PendingPostLoadingActions.All(k => k.isProcessed)) {
			m_LoadingIdle = true;
			m_PendingPostLoadingActions.Clear();
			m_RestartRequestTime = Global.RealtimeSeconds();
			ControlNode.Broadcast(new BundleLoadedMessage(), true);
			m_PermanentScenesCount = 0;
			return;
		}
	}
	
	private void ProcessBundleRequests(BundleEntry entry, List<System.Action> completedActions, List<string> removedAssetBundles)
	{
		// Requests are handled only once the entry is Loaded; until then they just wait.
		if(entry.loadState != LoadState.Loaded) {
			return;
		}
		
		foreach(BundleRequest request in entry.callbacks) {
			if(request.isProcessed) {
				continue;
			}
			
			if(Application.isEditor || Global.IsRuntimeFlagEnabled(FeatureFlags.SimulateBundleLoading)) {
				// In the editor, or while bundle loading is simulated, names listed in
				// InvalidBundleNames fail instead of completing.
				if(Global.InvalidBundleNames != null && Global.InvalidBundleNames.Contains(entry.bundleName)) {
					completedActions.Add(request.failCallback);
					request.isProcessed = true;
					continue;
				}
			}
			
			var sceneRequest = request as SceneRequest;
			if(sceneRequest == null) {
				completedActions.Add(request.doneCallback);
				request.isProcessed = true;
			} else if(!sceneRequest.isStarted) {
				// Additive starts are held back while a non-additive load is pending; they are
				// retried on later updates.
				if(sceneRequest.isAdditive && m_NonAdditiveSceneLoading) {
					continue;
				}
				
				sceneRequest.loadStartTime = Global.RealtimeSeconds();
				if(entry.isPrecached && !Application.isEditor) {
					// Precached scenes in a player load under their resource id plus
					// PRECACHED_SUFFIX.
					sceneRequest.levelName = sceneRequest.sceneImport.GetResourceId() + PRECACHED_SUFFIX;
				} else {
					sceneRequest.levelName = sceneRequest.sceneImport.GetResourceId();
				}
				
				if(AssetLoader.IsBlockingMode()) {
					LoadSceneBlocking(sceneRequest);
				} else if(m_AllowedParallelSceneLoads > 0) {
					BeginAsyncSceneLoad(sceneRequest, completedActions);
				}
			} else if(sceneRequest.asyncOperation != null && sceneRequest.asyncOperation.isDone) {
				// The done callback is deferred to the caller's list, while FinishSceneLoad marks
				// the request processed.
				FinishSceneLoad(sceneRequest);
				completedActions.Add(sceneRequest.doneCallback);
			}
		}
		
		// Blocking loads are marked processed only by the deferred CompleteSceneLoad, so they stay
		// in the list until then.
		entry.callbacks.RemoveAll(k => k.isProcessed);
		
		// Once a scene bundle has no requests left, its AssetBundle is released, the entry is
		// queued for removal, and it is counted toward the finished scenes of this round.
		if(entry.callbacks.Count == 0 && entry is SceneBundleEntry) {
			DestroyAssetBundleAfterDelayIfNeeded(entry.assetBundle);
			entry.assetBundle = null;
			removedAssetBundles.Add(entry.bundleName);
			m_PermanentScenesCount++;
		}
	}
	
	// find a bundle from which we can load the asset
	private UnityEngine.Object GetAsset(string name)
	{
		// Lookup order: the asset database in that mode; then Resources by name without extension;
		// then the first loaded bundle containing the prefixed path; then the editor asset
		// database; finally the precached Resources folder.
		if(UseAssetDatabase) {
			return LoadAssetOrLocal("Assets/" + name);
		}
		
		string nameWithoutExtension = name;
		int extensionPos = name.LastIndexOf('.');
		// A dot at index 0 is not treated as an extension; "tex/a.png" becomes "tex/a".
		if(extensionPos > 0) {
			nameWithoutExtension = name.Remove(extensionPos);
		}
		
    	string assetPath = BUNDLED_ASSET_PREFIX + "/" + name;
		
		// load single asset resource by resourceName (removes extension)
		UnityEngine.Object singleAsset = Resources.Load(nameWithoutExtension);
		if(singleAsset != null)  {
			return singleAsset;
		}
		
		var entry = m_AssetBundles.Values
					.Where(e => e.assetBundle != null && e.assetBundle.Contains(assetPath))
					.FirstOrDefault();
		
		if(entry != null)  {
			return entry.assetBundle.Load(assetPath);
		}
		
		if(Application.isEditor) {
			// editor loading
			return LoadAssetOrLocal("Assets/" + name);
		}

		string path = PRECACHED_ASSETS_PATH + "/" + nameWithoutExtension;
		path = path.Replace("Assets/Resources/", string.Empty);
		
		return Resources.Load(path);
	}
	
	private string[] GetBundleContentEditor(string name, bool reportErrors = true)
	{
		// Builds the editor-side list: the bundle must be imported by the package and be an
		// XmlAppAssetBundle in bundles.xml. Files under its directories are then listed, .meta
		// files dropped and "Assets/" stripped, so "Assets/UI/a.png" becomes "UI/a.png".
		var package = State.Get<ApplicationArguments>().Package;
		
		if(package == null) {
			Global.LogCategoryError(LogCat.STREAMING, "AssetBundleManager.GetBundleContent('" + name + "'): package is null", null);
			return null;
		}
		
		if(package.Bundles == null) {			
			Global.LogCategoryError(LogCat.STREAMING, "AssetBundleManager.GetBundleContent('" + name + "'): no bundles defined for package " + package.TemplateId, null);
			return null;
		}
		
		bool found = false;
		
		foreach(var b in package.Bundles) {
			if(b.Id.Equals(name)) {
				found = true;
			}
		}
		
		if(!found) {
			if(reportErrors) {
				Global.LogCategoryError(LogCat.STREAMING, "AssetBundleManager.GetBundleContent('" + name + "'): bundle not defined for package " + package.TemplateId, null);
			}
			
			return null;
		}
		
		XmlAppBundle bundle = AppConfig2.GetSection<XmlAppSectionBundles>().GetBundle(Global.BuildTarget(), name);

		var assetBundle = bundle as XmlAppAssetBundle;
		
		if(assetBundle == null) {
			if(reportErrors) {
				Global.LogCategoryError(LogCat.STREAMING, "bundle " + name + " is not an asset bundle", null);
			}
			return null;
		}

		var list = new List<string>();
			
		foreach(XmlAppAssetBundleDirectory entry in assetBundle.Directories) {
			string prefix = "Assets/";
			
			list.AddRange(Global.ListDirectoryEntries(prefix + entry.Directory, entry.NoSubdirectories)
					.Where(n => !n.EndsWith(".meta"))
					.Select(n => n.Substring(prefix.Length)));
		}
		
		return list.ToArray();
	}
	
	void GetAssetBundleBundlePath(string bundleName, out string bundleURL, out int bundleSize)
	{
		// The base is the local data folder, or in the web player the page URL without its query
		// string and last path segment, so ".../game/player.unity3d?x=1" becomes ".../game".
		string appDataPath = "file://" + Application.dataPath;
		
		if(Application.isWebPlayer) {
			appDataPath = Application.absoluteURL;
	
			int match = appDataPath.IndexOf('?');
			if(match > 0) {
				appDataPath = appDataPath.Remove(match);
			}
			
			match = appDataPath.LastIndexOf('/');
			
			if(match < 0) {
				Global.Fail("could not parse Application.absoluteURL");
				appDataPath = string.Empty;
			} else {
				appDataPath = appDataPath.Remove(match);
			}
		}
		
		string bundlePath = State.Get<ApplicationArguments>().PackageTemplateId + ".Bundles";
		
		string format;
		
		if(Application.isWebPlayer) {
			format = "../" + bundlePath;
		} else {
			// A "bundlepath" command-line value is used as given; otherwise the
			// "<PackageTemplateId>.Bundles" folder is expected three levels up on Mac and two
			// elsewhere.
			format = Global.GetCommandLineArg("bundlepath");
			if(string.IsNullOrEmpty(format)) {
				format = Global.IsMacPlatform() ? "../../../" + bundlePath : "../../" + bundlePath;
			}
		}
		
		// This path gives no real size, so a fixed value serves as the bundle's weight in byte
		// progress.
		bundleSize = 10485760;
		
		appDataPath = appDataPath + "/" + format;

		bundleURL = appDataPath + "/" + bundleName + ".unity3d";
    }
	
	private bool ShouldLoadAssetBundleFromResources(string bundleName)
	{
		// In the editor, a bundle counts as precached when its package import has the PRECACHED
		// deploy type; in a player, when it is listed in the precached XML.
		if(Application.isEditor) {
			XmlAppSectionPackages packagesSection = AppConfig2.GetSection<XmlAppSectionPackages>();
			var package = packagesSection.GetPackageTemplate(Global.BuildTarget(), State.Get<ApplicationArguments>().PackageTemplateId); 
			return package.Bundles.Any(b => b.Id.Equals(bundleName) && b.GetDeployType(Global.BuildTarget()) == XmlAppBundleImport.DeployType.PRECACHED);
		}
		
		if(PrecachedBundles == null || !PrecachedBundles.AssetBundles.Contains(bundleName)) {
			return false;
		}
			
		return true;
	}
	
	private bool GetSceneBundle(string sceneId, out XmlAppSceneBundle sceneBundle)
	{		
		XmlAppSectionBundles bundles;
		
		sceneBundle = null;
		
		var package = State.Get<ApplicationArguments>().Package;
		
		if(package == null) {
			Global.LogCategoryWarning(LogCat.STREAMING, "GetSceneBundle: package " + State.Get<ApplicationArguments>().PackageTemplateId + " not configured", null);
			return false;
		}
		
		bundles = AppConfig2.GetSection<XmlAppSectionBundles>();
		
		// Picks the first configured scene bundle that the current package imports, that supports
		// the build target, and that contains the scene id.
		sceneBundle = bundles.Bundles.OfType<XmlAppSceneBundle>()
			.SelectMany(b => package.Bundles, (b, bundleImport) => new { Bundle = b, Import = bundleImport })
			.Where(p => p.Bundle.Id.Equals(p.Import.Id)
				&& p.Bundle.IsPlatformSupported(Global.BuildTarget())
				&& p.Bundle.Scenes.Any(s => s.GetSceneId().Equals(sceneId)))
			.Select(p => p.Bundle)
			.FirstOrDefault();
		
		return sceneBundle != null;
	}
	
	private bool IsPrecachedZipBundle(XmlAppSceneBundle scene)
	{
		if(PrecachedBundles == null || PrecachedBundles.Scenes == null) {
			return false;
		}
		
		// Every scene must be precached; a bundle with an empty Scenes list passes.
		return scene.Scenes.All(IsPrecachedZipLevelName);
	}
	
	private bool IsPrecachedZipLevelName(XmlAppSceneImport entry)
	{
		return PrecachedBundles.Scenes.Any(s => s.GetSceneId().Equals(entry.GetSceneId()));
	}
	
	private UnityEngine.Object LoadAssetOrLocal(string path)
	{
		// A mapped source takes precedence; if it cannot be loaded, a warning is logged and the
		// original path is tried.
		string replacementPath = ResolveFileMapping(path, false);
		if(replacementPath != null) {
			UnityEngine.Object asset = AssetLoader.LoadFromAssetDatabaseOrResources(replacementPath);
			if(asset != null) {
				return asset;
			}
			
			Global.LogCategoryWarning(LogCat.STREAMING, "asset '" + path + "': file mapping source " + replacementPath + " could not be found", null);
		}
		
		return AssetLoader.LoadFromAssetDatabaseOrResources(path);
	}
	
	private void CompleteSceneLoad(SceneRequest request)
	{
		// Runs one frame after a blocking load and calls doneCallback directly, not through the
		// deferred list of UpdateOrdered.
		FinishSceneLoad(request);
		request.doneCallback();
	}
	
	private void AddBundleRequest(string name, BundleRequest request)
	{
		// Reopens the update pump even when the request fails immediately below.
		m_LoadingIdle = false;
		
		BundleEntry entry;
		if(!m_AssetBundles.TryGetValue(name, out entry)) {
			
			entry = new BundleEntry(name);
			
			// An entry is stored only if its source can be resolved; on failure the fail callback
			// runs at once and nothing is kept.
			if(InitializeBundleEntry(entry)) {
				m_AssetBundles.Add(name, entry);
			} else {
				request.failCallback();
				return;
			}
		}
		
		// Each request refreshes requestTime, so the entry counts toward the current round in
		// GetLoadingCounts.
		entry.requestTime = Global.RealtimeSeconds();
		entry.callbacks.Add(request);
	}
	
	// schedules a level to be loaded
	private void ScheduleLoadLevel(XmlAppSceneBundle sceneBundle, SceneRequest request)
	{
		// Mirrors AddBundleRequest but creates a SceneBundleEntry; if an entry with this Id
		// already exists, the request simply joins it.
		m_LoadingIdle = false;
		
		BundleEntry entry;
		if(!m_AssetBundles.TryGetValue(sceneBundle.Id, out entry)) {
			
			entry = new SceneBundleEntry(sceneBundle);
			
			if(InitializeBundleEntry(entry)) {
				m_AssetBundles.Add(sceneBundle.Id, entry);
			} else {
				if(!request.isAdditive) {
					m_NonAdditiveSceneLoading = false;
				}
				request.failCallback();
				return;
			}
		}
		
		entry.requestTime = Global.RealtimeSeconds();
		entry.callbacks.Add(request);
	}
	
	private bool InitializeBundleEntry(BundleEntry entry)
	{
		if(!ShouldUseAssetBundle(entry)) {
			return false;
		}
		
		if(!entry.isPrecached && IsCachingSupported) {
			// A version already in the download cache makes the entry cached, which removes it
			// from byte progress.
			entry.isCached = Caching.IsVersionCached(entry.downloadUrl, entry.version);
		}
		
		return true;
	}
	
	private bool ShouldUseAssetBundle(BundleEntry entry)
	{
		// Resolves where an entry's data comes from and fills downloadUrl, version and bundleSize;
		// false means the bundle cannot be loaded at all.
		if(UseAssetDatabase) {
			entry.isPrecached = true;
			return true;
		}
		
		bool useUpdateManager = Global.Settings().GsEnableUpdateManager;
		
		var sceneBundleEntry = entry as SceneBundleEntry;
		if(sceneBundleEntry != null) {
			if(IsPrecachedZipBundle(sceneBundleEntry.sceneBundle)) {
				if(useUpdateManager){
					UpdateManager updateManager = State.Get<UpdateManager>();
					bool updateManagerHasData = updateManager.TryGetBundle(entry.bundleName, out entry.downloadUrl, out entry.version, out entry.bundleSize);
					
					// download precached because update manager does not have data or update is older than precached bundle version
					entry.isPrecached = !updateManagerHasData || entry.version < 0 || 
													entry.version <= State.Get<ApplicationArguments>().BuildInfo.MainBundleVersion;
				} else {
					entry.isPrecached = true;
				}
				
				return true;
			}
			
			if(useUpdateManager) {
				UpdateManager updateManager = State.Get<UpdateManager>();
				bool updateManagerHasData = updateManager.TryGetBundle(entry.bundleName, out entry.downloadUrl, out entry.version, out entry.bundleSize);
					
				if(!updateManagerHasData) {
					// Without update manager data, a scene bundle falls back to precached only in
					// the editor; in a player the request fails.
					if(Application.isEditor) {
						entry.isPrecached = true;
					} else {
						Global.LogCategoryError(LogCat.STREAMING, "ondemand scene bundle " + entry.bundleName + " could not be loaded, UpdateManager.GetBundleInfo failed", null);
						return false;
					}
				}
			} else {
				GetAssetBundleBundlePath(entry.bundleName, out entry.downloadUrl, out entry.bundleSize);
			}
			
			return true;
		}
		
		if(useUpdateManager) {
			UpdateManager updateManager = State.Get<UpdateManager>();
			bool updateManagerHasData = updateManager.TryGetBundle(entry.bundleName, out entry.downloadUrl, out entry.version, out entry.bundleSize);
			
			int buildVersion = State.Get<ApplicationArguments>().BuildInfo.MainBundleVersion;
			// The same version rule applies to asset bundles. If the bundle is not precached but
			// the update manager has data, the remote URL is kept even at an older version.
			if(!updateManagerHasData || entry.version <= buildVersion) {
				if(ShouldLoadAssetBundleFromResources(entry.bundleName)) {
					entry.version = buildVersion;
					entry.isPrecached = true;
				} else if(!updateManagerHasData) {
					Global.LogCategoryError(LogCat.STREAMING, "ondemand asset bundle " + entry.bundleName + " could not be loaded, UpdateManager.GetBundleInfo failed", null);
					return false;
				}
				
				if(Application.isEditor) {
					entry.isPrecached = true;
				}
			}
			
			return true;
		}
		
		// Without the update manager, versions are not used; -1 leads to a plain WWW download.
		entry.version = -1;
		if(ShouldLoadAssetBundleFromResources(entry.bundleName)) {
			entry.isPrecached = true;
		} else {
			GetAssetBundleBundlePath(entry.bundleName, out entry.downloadUrl, out entry.bundleSize);
		}
		
		return true;
	}
	
    private void FinishSceneLoad(SceneRequest request)
    {
		// Clears the non-additive gate, releases a scene-load slot and marks the request
		// processed, so the next ProcessBundleRequests pass removes it.
		if(!request.isAdditive) {
			m_NonAdditiveSceneLoading = false;
		}
	
		CurrentlyLoadedScene = null;
		m_AllowedParallelSceneLoads++;
		
		double duration = Global.RealtimeSeconds() - request.loadStartTime;
		Global.LogCategoryInfo(LogCat.STREAMING, "scene " + request.sceneImport.GetResourceId() + " loaded in " + duration.ToString("0.000") + "s", null);
		
		request.isProcessed = true;
	}
    
    private void BeginAsyncSceneLoad(SceneRequest request, List<System.Action> completedActions)
    {
		CurrentlyLoadedScene = request.sceneImport;
		
		// A null operation means the level could not be started; the request then fails through
		// the deferred list instead of taking a slot.
		request.asyncOperation = request.isAdditive ? Application.LoadLevelAdditiveAsync(request.levelName) : Application.LoadLevelAsync(request.levelName);
		
		if(request.asyncOperation == null) {
			CurrentlyLoadedScene = null;
			request.isProcessed = true;
			Global.LogCategoryInfo(LogCat.STREAMING, "Application.LoadLevel[Additive]Async failed", null);

			completedActions.Add(request.failCallback);
						
			if(!request.isAdditive) {
				m_NonAdditiveSceneLoading = false;
			}
		} else {
			request.isStarted = true;
			// Taking a slot here can drop the download limit in SelectAssetBundlesToBeginDownload
			// to 0 until FinishSceneLoad returns the slot.
			m_AllowedParallelSceneLoads--; // number of remaining scene loads
	        Global.LogCategoryInfo(LogCat.STREAMING, "starting async loading of scene '" + request.levelName + "'", null);
		}
    }
	
	private bool AllocateAssetBundle(BundleEntry entry)
	{
		entry.downloadStartTime = Global.RealtimeSeconds();
		entry.loadState = LoadState.Downloading;
		
		// Precached entries only get a start time; UpdateBundleDownload completes them after the
		// simulated delay.
		if(entry.isPrecached) {
			Global.LogCategoryInfo(LogCat.STREAMING, "starting to pseudo-download " + entry.bundleName, null);
		} else {
			Global.LogCategoryInfo(LogCat.STREAMING, "starting to download " + entry.downloadUrl + ", version=" + entry.version, null);
			
			if(entry.version < 0 || !IsCachingSupported) {
				entry.download = new WWW(entry.downloadUrl);
			} else {
				entry.download = WWW.LoadFromCacheOrDownload(entry.downloadUrl, entry.version);
			}
		}
		
		return true;
	}	
	
	private List<BundleEntry> SelectAssetBundlesToBeginDownload(List<string> removedAssetBundles)
	{
		// Returns all entries already downloading, plus newly started Unloaded ones up to the
		// limit.
		List<BundleEntry> ret = m_AssetBundles.Values.Where(k => k.loadState == LoadState.Downloading).ToList();
		
		// The limit is the smaller of the download cap and the free scene-load slots. Example: cap
		// 1 with one scene loading asynchronously gives 0, so no new downloads start; one active
		// download also leaves num at 0.
		int maxAllowed = MAX_SYNPARALLEL_BUNDLE_DOWNLOADS < m_AllowedParallelSceneLoads ? MAX_SYNPARALLEL_BUNDLE_DOWNLOADS : m_AllowedParallelSceneLoads;
		
		int num = maxAllowed - ret.Count(); // number of bundles still to be started
		
		if(num > 0) {
			foreach(BundleEntry entry in m_AssetBundles.Values.Where(k => k.loadState == LoadState.Unloaded).Take(num)) {
				if(AllocateAssetBundle(entry)) {
					ret.Add(entry);
				} else {
					foreach(var item in entry.callbacks) {
						var sceneRequest = item as SceneRequest;
						if(sceneRequest != null && !sceneRequest.isAdditive) {
							m_NonAdditiveSceneLoading = false;
						}
						
						item.failCallback();
					}
					
					entry.callbacks.Clear();
					removedAssetBundles.Add(entry.bundleName);
				}
			}
		}
		
		return ret;
	}
	
    private void LoadSceneBlocking(SceneRequest request)
    {		
		// Loads synchronously but defers completion by one frame through the Timer. Meanwhile the
		// request is started but not processed, so ProcessBundleRequests leaves it alone.
		request.isStarted = true;
		double beginTime = Global.RealtimeSeconds();
		CurrentlyLoadedScene = request.sceneImport;

		if(request.isAdditive) {
			Application.LoadLevelAdditive(request.levelName);
		} else {
			Application.LoadLevel(request.levelName);
		}
		double timeNeeded = Global.RealtimeSeconds() - beginTime;
		
		Global.LogCategoryInfo(LogCat.STREAMING, "State '" + request.owner + "' requested scene '" + request.levelName + "', loaded from AssetDatabase or Assets/Resources (blocking) in " + timeNeeded.ToString("0.000") + "s", null);
		
		Timer.AddAfterFrames(() => CompleteSceneLoad(request), 1);
    }
	
	private void DestroyAssetBundleAfterDelayIfNeeded(AssetBundle bundle)
	{
		if(bundle == null) {
			return;
		}
		
		// In the editor, Unload also destroys the objects loaded from the bundle; in a player
		// those objects stay.
		System.Action action = () => bundle.Unload(Application.isEditor);
		
		if(UseAssetBundleCaching) {
			Timer.AddAfterFrames(action, 1);
		} else {
			action();
		}
	}
	
	private void DestroyAssetBundle(BundleEntry entry)
	{
		// Refuses while any request is unprocessed, so a bundle is never unloaded under a pending
		// request.
		if(entry.callbacks.Count != 0) {
			if(!entry.callbacks.All(k => k.isProcessed)) {
				Global.LogCategoryError(LogCat.STREAMING, "UnloadBundle(" + entry.bundleName + "): asset bundle still loading", null);
				return;
			}
		}
		
		if(entry.assetBundle != null) {
			entry.assetBundle.Unload(Application.isEditor);
		}
		
		m_AssetBundles.Remove(entry.bundleName);
	}
	
	private void RemoveBundle(string bundleName)
	{
		// Called only after the update loops, when changing the dictionary no longer disturbs an
		// enumeration.
		m_AssetBundles.Remove(bundleName);
	}
	
	private bool IsRequestedSinceLastLoad(BundleEntry entry)
	{
		// Entries requested before the last round ended are left out of progress counts.
		return entry.requestTime >= m_RestartRequestTime;
	}
	#endregion
}
