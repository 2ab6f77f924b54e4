/*
 * Tracks the game's ad slots, loads each scene's ad placement data (protobuf or XML), puts each
 * edition's texture on the slot materials, and ranks banners by their share of the ad area visible
 * in each frame. Start creates the banner loader and stats store, passes AdSlots with TryAddAdSlot
 * and TryRemoveAdSlot to AdSlotsEnter, builds the banner index map and opens a server connection.
 * On a BundleLoadedMessage, InitializeScenes binds scene objects to AdGroups through LoadSceneAds,
 * and then ApplyAdTextures sets their textures. m_GroupIndexes maps each banner id to a slot in
 * m_BannerAreas, which Update fills every frame. SendDigaData sends the stored stats, and
 * HandleCommand clears them when the reply reports no error and then saves.
 */
using UnityEngine;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ProtoBuf;
using Magic.Game.Common.Profile;
using AdGeometry;
using AppConfig;
using App.Core;
using Geometry;
using Http;
using Networking;

public class AdManager : State
{
	public const string PROTOBUF_EXTENSION = "ad.protobuf.bytes";
	public const string XML_EXTENSION = "ad.xml";

	/// <summary>
	/// Slots under tracking; Update walks this list every frame, and TryAddAdSlot moves slots that
	/// fail to register into UnusedAdSlots.
	/// </summary>
	public List<AdSlotBase> AdSlots = new List<AdSlotBase>();

	/// <summary>
	/// Holds slots rejected by TryAddAdSlot; TryRemoveAdSlot takes them out again.
	/// </summary>
	public List<AdSlotBase> UnusedAdSlots = new List<AdSlotBase>();
	
	/// <summary>
	/// InitGroupIndexes creates this empty, with a capacity of AdSlots.Count.
	/// </summary>
	public List<int> AdSlotTextureIds;

	/// <summary>
	/// InitializeScenes sets this to true on entry, before checking whether banner data is loaded.
	/// </summary>
	public bool IsInitialized { get; private set; }

	/// <summary>
	/// These static prefixes are shared by every caller of ApplyTexturesToSlots and are set only
	/// through SetTextureReplacement; the replacement runs only when both are non-empty.
	/// </summary>
	private static string m_EditionPrefix;
	private static string m_SceneAdsPrefix;
	private BannerLoader m_BannerLoader;
	/// <summary>
	/// Maps a banner id to its index in m_BannerAreas; RemoveAdSlotFromDigaSystem renumbers the
	/// values so they stay dense from 0 to m_BannerCount - 1.
	/// </summary>
	private Dictionary<int, int> m_GroupIndexes;
	/// <summary>
	/// Shared materials that received an ad texture, each listed once, so that ReleaseMaterials can
	/// clear them.
	/// </summary>
	private List<Material> m_ClearMats;
	private ProfileManager2 m_Stats;
	/// <summary>
	/// Set to null after any connection failure event; SendDigaData creates a new one when it is
	/// null.
	/// </summary>
	private GhostServerProtocol m_WebRequest;
	/// <summary>
	/// Visible ad area summed per banner index for the current frame; its length is at least
	/// m_BannerCount + 1 when allocated.
	/// </summary>
	private float[] m_BannerAreas;
	private int m_BannerCount;

	/// <summary>
	/// Keeps the "GuiAds" object, if one exists, alive across scene loads.
	/// </summary>
	public override void Awake ()
	{
		base.Awake();
		GameObject respawner = GameObject.Find("GuiAds");
		if (respawner != null)
		{
			Global.LogCategoryInfo(LogCat.DIGA, "Don't destroy GuiAds", null);
            Object.DontDestroyOnLoad(respawner);
		}
	}

	public override void ReleaseMaterials()
	{
		base.ReleaseMaterials();

		// After the list is set to null, ApplyAdTextures passes null as the material list, and
		// materials are no longer recorded.
		if(m_ClearMats != null)
		{
			foreach(Material mat in m_ClearMats)
			{
				// The Unity bool conversion skips materials that have already been destroyed.
				if(mat)
				{
					mat.mainTexture = null;
				}
			}

			m_ClearMats = null;
		}
	}

	/// <summary>
	/// Start this instance.
	/// </summary>
	public override void Start ()
	{
        base.Start();

		m_BannerLoader = new BannerLoader();
		m_Stats = new ProfileManager2();
		m_ClearMats = new List<Material>();

		Global.LogCategoryInfo(LogCat.DIGA, "initializing DIGA AdManager", null);

		// Attempt to cache the local player name. Will be updated when a profile is available.
		XmlProfile profile = State.GetState<ProfileManager>().CurrentProfile;
		// A missing or default profile keys the stats by installation id; otherwise the player's
		// nickname is used.
		if (profile == null || profile.IsDefaultProfile)
		{
			m_Stats.SwitchProfile(Global.LoadOrCreateInstallationId(), false);
		}
		else
		{
			m_Stats.SwitchProfile(profile.Player.Nickname, true);
		}
        
		AdSlotsEnter(AdSlots, TryAddAdSlot, TryRemoveAdSlot);
		
		// InitGroupIndexes returns the number of distinct banner ids plus one, so three banners
		// give an array of four areas.
		int amountOfSlots = InitGroupIndexes();
		m_BannerAreas = new float[amountOfSlots];

		GameArgumentsBase gameargs = State.GetState<GameArgumentsBase>();
		HttpConnection connection = new HttpConnection(this);
		// Connects to the first server URL; HandleMessage drops this object if the connection
		// fails.
		m_WebRequest = new GhostServerProtocol(connection, gameargs.GetServerUrl(0), 0, gameargs.Edition.FacebookGame);
		m_WebRequest.Open(false);
	}

	public override void HandleMessage (object msg, ref bool consumed)
	{
		// Scene ad data must be loaded first, because LoadSceneAds assigns the AdGroups that
		// ApplyAdTextures reads textures from.
		if (msg is BundleLoadedMessage)
		{
			InitializeScenes();
			ApplyAdTextures();
		}

		// Switches the stats store to the new profile, using the same rule as Start.
		if (msg is ProfileManager.ProfileRefreshArgs)
		{
			XmlProfile profile = State.GetState<ProfileManager>().CurrentProfile;
			if (profile == null || profile.IsDefaultProfile)
			{
				m_Stats.SwitchProfile(Global.LoadOrCreateInstallationId(), false);
			}
			else
			{
				m_Stats.SwitchProfile(profile.Player.Nickname, true);
			}
		}
		if (msg is ConnectionFailedEvent || msg is ConnectionClosedEvent
			|| msg is ConnectionErrorEvent || msg is ErrorEvent)
		{
			// Closes the protocol, unregisters its connection and clears the field, so the next
			// SendDigaData builds a new connection.
			if (m_WebRequest != null)
			{
				m_WebRequest.Close();
				StateConnectionManager mgr = State.GetState<StateConnectionManager>();
				mgr.RemoveByConnection(((ProtocolBase)m_WebRequest).GetConnection());
				m_WebRequest = null;
			}
		}
		// Every message is passed on to the base state; this method never sets consumed.
		base.HandleMessage(msg, ref consumed);
	}
	
	public override void HandleCommand (object context)
	{
		// retrieve Response
		ClientCommand response = (ClientCommand)context;
		
		// Only SendStats replies are handled; the stats are saved in both cases, so data from a
		// failed send stays stored for a later attempt.
		if (response is SendStats)
		{
			// if all is well, clear DIGA data
			if (!response.HasError())
			{
				Global.LogCategoryInfo(LogCat.DIGA, "command succeeded, clearing data", null);
				ClearStoredData();
			}
			
			// store IGA data to file
			SaveData(false);
		}
	}
	
	/// <summary>
	/// Clears the live Diga Data
	/// </summary>
	public void ClearLiveData()
	{
		Global.LogCategoryInfo(LogCat.DIGA, "clearing live data", null);
		
		// Resets only each slot's live samples; the stored stats in m_Stats are left unchanged.
		foreach (AdSlotBase adslot in AdSlots)
		{
			adslot.ResetAdSamples();
		}
	}
	/// <summary>
	/// Clears the stored Diga Data
	/// </summary>
	public void ClearStoredData()
	{
		Global.LogCategoryInfo(LogCat.DIGA, "clearing stored data", null);
		m_Stats.RefreshStats();
	}

	/// <summary>
	/// Returns a new Diga command built from the stored data, or null
	/// </summary>
	public SendStats BuildDigaCommand()
	{
		// An inactive state returns no command, and nothing is sent.
		if (!IsActive())
		{
			return null;
		}
		
		SendStats command = m_Stats.CreateIgaCommand(this);
		
		// In dev mode the command is still built, but the stored stats are then discarded and null
		// is returned, so dev sessions never upload.
		if (Global.IsRuntimeFlagEnabled(FeatureFlags.DEV_MODE))
		{
			Global.LogCategoryInfo(LogCat.DIGA, "Returning "+(command == null ? "empty " : "")+"diga command - DEV MODE -> not sending DIGA data", null);
			m_Stats.RefreshStats();
			return null;						// don't return command if in dev mode
		}
		
		Global.LogCategoryInfo(LogCat.DIGA, (command == null ? "Returning empty diga command" : "Returning diga command"), null);
		return command;
	}

	/// <summary>
	/// Gets the stored data.
	/// </summary>
	/// <returns>
	/// The stored data.
	/// </returns>
	public ProfileManager2 GetStoredData()
	{
		return m_Stats;
	}

	/// <summary>
	/// Static, so it works without a manager instance; returns false when the scene has no ad data,
	/// no objects can be found, or an AdGroup cannot be created.
	/// </summary>
	public static bool LoadSceneAds(string sceneName)
	{
		XmlAdScene scene = GetXmlScene(sceneName);
		if (scene == null)
		{
			return false;
		}
		
		// first fetch a list of all AdSlot containing gameobjects
		GameObject[] gameObjects = FindObjectsOfType(typeof(GameObject)) as GameObject[];
		if (gameObjects == null)
		{
			return false;
		}

		// An object with several slot components for this scene is added once per component; the
		// path dictionary below drops the repeats.
		List<GameObject> promisingAdContainers = new List<GameObject>(gameObjects.Length);
		
		foreach (GameObject go in gameObjects)
		{
			AdSlotBase[] adSlots = go.GetComponents<AdSlotBase>();
			if (adSlots == null)
				continue;

			foreach (AdSlotBase adSlot in adSlots)
			{
				if (!string.IsNullOrEmpty(adSlot.SceneName) && adSlot.SceneName.Equals(sceneName))
				{
					promisingAdContainers.Add(go);
				}
			}
		}

        Dictionary<string, GameObject> gameObjectPaths = new Dictionary<string, GameObject>(promisingAdContainers.Count);
		foreach (GameObject go in promisingAdContainers)
		{
			// Build up the actual path, e.g. Dynamic|something|track03b_middlewall_right
			string path = sceneName + "|" + go.name;
			for (Transform parent = go.transform.parent; parent != null; parent = parent.parent)
			{
				path = parent.name + "|" + path;
			}
			
			// The same object seen again is ignored; a different object with the same path is
			// logged, and the first object keeps the path.
			if (!gameObjectPaths.ContainsKey(path))
			{
				gameObjectPaths.Add(path, go);
			}
			else if (gameObjectPaths[path] != go)
			{
				Global.LogError("Unexpected error. Please investigate.", null);
			}
		}
		
		foreach (XmlAdGroup xmlAdGroup in scene.Groups)
		{
			// One AdGroup is created per XML group and shared by every slot listed in it.
			AdGroup adGroup = ScriptableObject.CreateInstance(typeof(AdGroup)) as AdGroup;
			if (!adGroup)
			{
				Global.LogCategoryError(LogCat.DIGA, "Could not instantiate AdGroup.", null);
				return false;
			}
			
			adGroup.AdrectUv0.x = xmlAdGroup.AdrectU0;
			adGroup.AdrectUv0.y = xmlAdGroup.AdrectV0;
			adGroup.AdrectUv1.x = xmlAdGroup.AdrectU1;
			adGroup.AdrectUv1.y = xmlAdGroup.AdrectV1;
			adGroup.Editions = xmlAdGroup.Editions;
			adGroup.Textures = xmlAdGroup.Textures;
			adGroup.Id = xmlAdGroup.Id;
			adGroup.Name = xmlAdGroup.Name;
			adGroup.name = xmlAdGroup.Name;
			adGroup.Removeable = xmlAdGroup.Removeable;
			
			foreach (XmlAdSlot xmlAdSlot in xmlAdGroup.Slots)
			{
				GameObject adObject;
				// The XML ObjectName must match the full hierarchy path built above exactly.
				if (!gameObjectPaths.TryGetValue(xmlAdSlot.ObjectName, out adObject) || adObject == null)
				{
					Global.LogCategoryWarning(LogCat.DIGA, "GameObject at '" + xmlAdSlot.ObjectName + "' not found.", null);
					continue;
				}
				
				AdSlotBase[] adSlots = adObject.GetComponents<AdSlotBase>();
				if (adSlots == null)
				{
					Global.LogCategoryWarning(LogCat.DIGA, "No AdSlots found on '" + adObject.name + "'.", adObject);
					continue;
				}
				
				foreach (AdSlotBase adSlot in adSlots)
				{
					// Only a component that still has Id -1 and is disabled can be claimed, and
					// enabling it marks it as taken, so several XML entries for one object fill
					// its free components in order.
					if (adSlot.Id == -1 && !adSlot.enabled)
					{
						adSlot.Id = xmlAdSlot.Id;
						adSlot.DebugDrawAdRects = xmlAdSlot.DebugDrawAdRects;
						adSlot.AdGroup = adGroup;
						
						AdSlot meshSlot = adSlot as AdSlot;
						if (meshSlot != null)
						{
							// AdRects is a flat float list read in triplets as Vector3s; 12 floats
							// make four vectors, so 24 floats give eight.
							if (xmlAdSlot.AdRects.Count % 12 != 0)
							{
								Global.LogCategoryWarning(LogCat.DIGA, "XmlAdSlot '" + xmlAdSlot.ObjectName + "' has an invalid AdRect Count of " + xmlAdSlot.AdRects.Count + " (should be a multiple of 12)", null);
								// This continue moves to the next component on the object; the
								// current one keeps the Id and group set above but stays disabled.
								continue;
							}
							
							meshSlot.AdRects = new List<Vector3>(xmlAdSlot.AdRects.Count / 3);
							for (int i = 0; i < xmlAdSlot.AdRects.Count; i += 3)
							{
								Vector3 v = new Vector3(xmlAdSlot.AdRects[i], xmlAdSlot.AdRects[i + 1], xmlAdSlot.AdRects[i + 2]);
								meshSlot.AdRects.Add(v);
							}
						}
						
						adSlot.enabled = true;
						break;
					}
				}
			}
		}

		return true;
	}
	
	/// <summary>
	/// Loads the ad data of all scenes that contain ad slots.
	/// </summary>
	/// <returns><c>false</c> if the game objects could not be searched; otherwise, <c>true</c>.</returns>
	public bool InitializeScenes()
	{
        // When banners are not loaded yet this returns true with no scene data loaded; a later
        // BundleLoadedMessage runs it again.
        IsInitialized = true;
		if (!m_BannerLoader.IsLoaded)
		{
			return true;
		}

        // Holds scene names already passed to LoadSceneAds, so each scene is loaded once per call
        // even when many slots name it.
        List<string> checkedSceneNames = new List<string>();
        
        GameObject[] gameObjects = FindObjectsOfType(typeof(GameObject)) as GameObject[];
        if (gameObjects == null)
        {
            return false;
        }

        foreach (GameObject go in gameObjects)
        {
            AdSlotBase[] adSlots = go.GetComponents<AdSlotBase>();
            if (adSlots == null)
                continue;

            foreach (AdSlotBase adSlot in adSlots)
            {
                string sceneName = adSlot.SceneName;
                if (!string.IsNullOrEmpty(sceneName) && !checkedSceneNames.Contains(sceneName))
                {
                    LoadSceneAds(sceneName);
                    checkedSceneNames.Add(sceneName);
                }
            }
        }
        
        // Runs the edition and texture consistency check over all AdGroups, in the editor only.
        if (Application.isEditor)		// check if AdGroups are correctly defined
        {
            AdManagerEditorHelper();
        }
		
		return true;
	}
	
	/// <summary>
	/// Raises the application pause event.
	/// </summary>
	public void OnApplicationPause()
	{		
		Global.LogCategoryInfo(LogCat.DIGA, "application goes to background, saving DIGA data", null);
		SaveData(false);
	}
	
	/// <summary>
	/// Stores the diga data.
	/// </summary>
	public void SaveData(bool bNoPlayerStateUpdate=false)
	{
		// An inactive state saves nothing.
		if (!IsActive())
		{
			return;
		}
				
		Global.LogCategoryInfo(LogCat.DIGA, "DIGA: saving stored data to profile", null);
		
		m_Stats.SaveStats();
		
		// Leaving the default of false also saves the profile and player settings through
		// UserConfigManager.
		if (bNoPlayerStateUpdate == false)
		{
			UserConfigManager cfgmgr = State.GetState<UserConfigManager>();
			cfgmgr.SaveProfileAndPlayerSettings();
		}
	}

	/// <summary>
	/// Sends diga data to the web server
	/// </summary>
	public void SendDigaData()
	{
		Global.LogCategoryInfo(LogCat.DIGA, "AdManager.SendDigaData()", null);

		SendStats command = BuildDigaCommand();
		if (command == null)
			return;
		
		// Rebuilds the protocol if a connection error cleared it.
		if (m_WebRequest == null)
		{
			GameArgumentsBase gameargs = State.GetState<GameArgumentsBase>();
			HttpConnection connection = new HttpConnection(this);
			m_WebRequest = new GhostServerProtocol(connection, gameargs.GetServerUrl(0), 0, gameargs.Edition.FacebookGame);
		}

		// Closing before opening makes each send start on a new connection; the reply arrives in
		// HandleCommand.
		m_WebRequest.Close();
		m_WebRequest.Open(false);
		((ProtocolBase)m_WebRequest).SendCommand(command);
    }
	
	/// <summary>
	/// Should be called when the game has loaded its environment. Will apply any pending ad textures
	/// </summary>
	public bool ApplyAdTextures()
	{
		// Returns true without changing anything while banners are not loaded; it returns false
		// only when game arguments are missing.
		if(!m_BannerLoader.IsLoaded)
		{
			return true;
		}

		GameArgumentsBase args = State.GetState<GameArgumentsBase>();
		if(args == null)
		{
			Global.LogError("AdManager.SetAdTextures failed, args == null", null);
			return false;
		}

		ApplyTexturesToSlots(args.Edition.Id, AdSlots, m_BannerLoader, m_ClearMats);
		return true;
	}

	/// <summary>
	/// Static so it can be called without a manager; outMaterialList is optional and gets each
	/// textured material once.
	/// </summary>
	public static void ApplyTexturesToSlots(string currentEdition, IEnumerable<AdSlotBase> adSlots, BannerLoader bannerLoader, List<Material> outMaterialList = null)
	{		
		if (adSlots == null)
			return;
		
		// assign textures to adslots via their current AdGroup
		foreach (AdSlotBase adSlot in adSlots)
		{
			GameObject adSlotGameObject = adSlot.gameObject;
			// The texture goes on the shared material, so every renderer using that material shows
			// it.
			if (!adSlotGameObject || !adSlotGameObject.renderer || !adSlotGameObject.renderer.sharedMaterial || !adSlot.AdGroup)
				continue;

			IList<string> editions = adSlot.AdGroup.Editions;
			if (editions == null)
				continue;

			// find coupled texture	and apply to texture of sharedMaterial
			int editionIndex = -1;
			// The edition's position in Editions picks the texture at the same position: Editions
			// ["a","b"] with Textures ["t1","t2"] and edition "b" gives "t2".
			for (int j = 0; j < editions.Count; j++)
			{
				if (editions[j] == currentEdition)
				{
					editionIndex = j;
					break;
				}
			}

			// If the edition is missing or has no matching texture entry, the texture is left as
			// it is, but the banner id below is still looked up.
			if (editionIndex >= 0 && editionIndex < adSlot.AdGroup.Textures.Count)
			{
				Texture t = null;
				if (!string.IsNullOrEmpty(m_EditionPrefix) && !string.IsNullOrEmpty(m_SceneAdsPrefix))
				{
					string fileNameEditionAdTexture = adSlot.AdGroup.Textures[editionIndex];
					// string.Replace swaps every occurrence of the edition prefix, not only the
					// first.
					fileNameEditionAdTexture = fileNameEditionAdTexture.Replace(m_EditionPrefix, m_SceneAdsPrefix);
					
					// Attempt to load a texture from the base edition to replace the adslot with
					if (!AssetLoader.UseAssetBundles())
					{
						t = AssetLoader.Load("Assets/" + fileNameEditionAdTexture) as Texture;
					}
					else
					{
						t = AssetBundleManager.LoadAssetForOwner(adSlot, fileNameEditionAdTexture) as Texture;
					}
				}

				// If prefix replacement is off or its texture did not load, the texture path is
				// loaded unchanged.
				if (t == null)						// fallback - load the texture without prefix replacement
				{
					if (!AssetLoader.UseAssetBundles())
					{
						t = AssetLoader.Load("Assets/" + adSlot.AdGroup.Textures[editionIndex]) as Texture;
					}
					else
					{
						t = AssetBundleManager.LoadAssetForOwner(adSlot, adSlot.AdGroup.Textures[editionIndex]) as Texture;
					}
				}

				if (t != null)
				{
					adSlotGameObject.renderer.sharedMaterial.mainTexture = t;
					// Each material is recorded once, so ReleaseMaterials clears it exactly once.
					if (outMaterialList != null && !outMaterialList.Contains(adSlotGameObject.renderer.sharedMaterial) )
					{
						outMaterialList.Add(adSlotGameObject.renderer.sharedMaterial);
					}
				}
				else
				{
					// Separates a missing texture entry from a path that failed to load.
					if (string.IsNullOrEmpty(adSlot.AdGroup.Textures[editionIndex]))
					{
						Global.LogCategoryError(LogCat.DIGA, string.Format("error, Ad Group '{0}' (Id: {1}): No Texture was assigned for '{2}'", adSlot.AdGroup.name, adSlot.AdGroup.Id, currentEdition), null);
					}
					else
					{
						Global.LogCategoryError(LogCat.DIGA, string.Format("error, Ad Group '{0}' (Id: {1}): Could not load '{2}'", adSlot.AdGroup.name, adSlot.AdGroup.Id, adSlot.AdGroup.Textures[editionIndex]), null);
					}
				}
			}

			// The banner id is overwritten on every call, even when no texture was applied.
			if (bannerLoader != null)
				adSlot.AdGroup.BannerId = bannerLoader.GetBannerId(adSlot.AdGroup.Id, adSlot.AdGroup.Removeable);		// look up the banner id after setting the texture
		}
	}
	
	/// <summary>
	/// Affects only later ApplyTexturesToSlots calls; textures already applied are not changed.
	/// </summary>
	public static void SetTextureReplacement(string editionPrefix, string sceneAdsPrefix)
	{
		m_EditionPrefix = editionPrefix;
		m_SceneAdsPrefix = sceneAdsPrefix;
	}

	/// <summary>
	/// enables an ad slot once needed , eg. after controls were initialized
	/// </summary>
	/// <param name='slot'>Slot.</param>
	public void TryAddAdSlot(AdSlotBase slot)
	{				
		if (slot == null)
		{
			Global.LogCategoryError(LogCat.DIGA, "TryAddAdSlot: slot is null", null);
			return;
		}

		// A rejected slot leaves AdSlots; a removable group hides its renderer, and otherwise the
		// texture on its shared material is cleared.
		if (!AddAdSlotToDigaSystem(slot))
		{
			// remove garbage
			AdSlots.Remove(slot);
			UnusedAdSlots.Add(slot);	// add to unused list, otherwise, the detection of double GUI ad slots in the editor wouldnt find all usages
			
			if (slot.gameObject.renderer)
			{
				if (slot.AdGroup != null && slot.AdGroup.Removeable)
				{
					slot.gameObject.renderer.enabled = false;
				}
				else
				{
					Material mat = slot.gameObject.renderer.sharedMaterial;
					if (mat != null)
					{
						mat.mainTexture = null;
					}
				}
			}
		}
	}

	public void TryRemoveAdSlot(AdSlotBase slot)
	{
		if (slot == null)
		{
			Global.LogCategoryError(LogCat.DIGA, "TryRemoveAdSlot: slot is null", null);
			return;
		}

		// A slot that never registered fully has its samples reset and is taken off the unused
		// list.
		if (!RemoveAdSlotFromDigaSystem(slot))
		{
			// remove garbage
			slot.ResetAdSamples();
			UnusedAdSlots.Remove(slot);
		}
	}

	private bool AddAdSlotToDigaSystem(AdSlotBase adSlot)
	{
		// Every slot is rejected until banner data has loaded.
		if (!m_BannerLoader.IsLoaded)
		{
			return false;
		}

		if (adSlot.AdGroup == null)
		{
			Global.LogCategoryWarning(LogCat.DIGA, "error, adgroup for slot " + adSlot.Id + " is null", adSlot.gameObject);
			return false;
		}
		
		// look up banner id (one time only)
		if (adSlot.AdGroup.BannerId == 0)
		{
			adSlot.AdGroup.BannerId = m_BannerLoader.GetBannerId(adSlot.AdGroup.Id, adSlot.AdGroup.Removeable);
			if (adSlot.AdGroup.BannerId == 0)
			{
				if (!adSlot.AdGroup.Removeable)
				{
					Global.LogCategoryWarning(LogCat.DIGA, "error, no banner found for non-removeable slot " + adSlot.Id + ", group " + adSlot.AdGroup.Id, adSlot.gameObject);
				}
				return false;
			}
		}
        
		// for sending visibility per banner , not per adslot		
		if (!m_GroupIndexes.ContainsKey(adSlot.AdGroup.BannerId))
		{
			m_GroupIndexes.Add(adSlot.AdGroup.BannerId, m_BannerCount);
			m_BannerCount++;
			m_BannerAreas = new float[m_BannerCount+1];
		}

		// The reference count is raised before the checks below, so it also counts slots those
		// checks reject.
		adSlot.AdGroup.AdRefCount++;
					
		// Duplicate slot ids are only logged here; they do not stop registration.
		AdManagerEditorHelper(AdSlots);		        // check each time whether all id's are unique
		
		if (!AdManagerEditorHelperMulti(adSlot))	// Check for multiple slots
		{
			// already exists, abort
			return false;
		}

		// A GUI slot's renderer is hidden once the slot is accepted.
		if(adSlot is AdSlotGui && adSlot.renderer != null)
		{
			adSlot.renderer.enabled = false;
		}

		return true;
	}

	/// <summary>
	/// Inits the group indexes.
	/// </summary>
	/// <returns>The group indexes.</returns>
	private int InitGroupIndexes()
	{
		// Every slot in AdSlots must have an AdGroup, because BannerId is read without a check; a
		// banner id of 0 gets an index as well.
		AdSlotTextureIds = new List<int>(AdSlots.Count);

		m_GroupIndexes = new Dictionary<int, int>();
		m_BannerCount = 0;
	
		foreach (AdSlotBase adSlot in AdSlots)
		{
			if (!m_GroupIndexes.ContainsKey(adSlot.AdGroup.BannerId))
			{
				m_GroupIndexes.Add(adSlot.AdGroup.BannerId, m_BannerCount);
				m_BannerCount++;
			}

			adSlot.AdGroup.AdRefCount++;
		}

		// The extra element beyond the banner count is included in the size returned.
		return m_BannerCount + 1;
	}

	/// <summary>
	/// Checks if all AdGroups have the same number of Editions and Textures
	/// </summary>
	private static void AdManagerEditorHelper()
	{
		// Check if all AdGroups have the same number of Editions and Textures
		AdGroup[] foundAdGroups = FindObjectsOfType(typeof(AdGroup)) as AdGroup[];
		// Every group is compared with the first one found, and only the first mismatch is logged;
		// edition names are compared by position, and only when the counts match.
		if (foundAdGroups != null && foundAdGroups.Length > 0)
		{
			bool isOk = true;
			for (int i = 0; i < foundAdGroups.Length; i++)
			{
				AdGroup foundAdGroup = foundAdGroups[i];
                
				if (foundAdGroup.Textures.Count != foundAdGroups[0].Textures.Count)
				{
					isOk = false;
				}
				
				if (foundAdGroup.Editions.Count != foundAdGroups[0].Editions.Count)
				{
					isOk = false;
				}
				
				if (isOk)
				{
					for (int j = 0; j < foundAdGroup.Editions.Count; j++)
					{
						if (!foundAdGroup.Editions[j].Equals(foundAdGroups[0].Editions[j]))
						{
							isOk = false;
						}
					}
				}
				
				if (!isOk)
				{
					Global.LogError("AdGroups have inconsistent Texture/Editions data. E.g. AdGroup " 
							+ foundAdGroups[0].Id + " and " + foundAdGroups[i].Id + ". Please investigate!", null);
					break;
				}
			}
		}
	}

	/// <summary>
	/// Determines whether there is a multiple.
	/// </summary>
	/// <returns><c>false</c> if there is a conflicting usage of the gameobject that the given slot is attached to; otherwise, <c>true</c>.</returns>
	/// <param name="adSlot">Ad slot.</param>
	private bool AdManagerEditorHelperMulti(AdSlotBase adSlot)
	{
		if (adSlot == null)
			return false;
		
		GameObject adSlotGameObject = adSlot.gameObject;
		if (adSlotGameObject == null)
			return false;
		
		AdSlotBase[] adSlots = adSlot.gameObject.GetComponents<AdSlotBase>();
		if (adSlots == null)
			return false;
		
		// Every other slot component on the same object must have a different AdGroup with the
		// same texture and edition lists in the same order; a null group on either slot also
		// fails.
		foreach (AdSlotBase item in adSlots.Where(candidate => candidate != adSlot))			// iterate over all adslots except the current one
		{
			if (adSlot.AdGroup != null && item.AdGroup != null)
			{
				if (adSlot.AdGroup == item.AdGroup)
				{
					Global.LogCategoryError(LogCat.DIGA, "Identical AdGroup used by multiple slots on '" + adSlot.gameObject.name + "'.", adSlot.gameObject);
					return false;
				}
				
				if(adSlot.AdGroup.Textures.Count == item.AdGroup.Textures.Count && adSlot.AdGroup.Editions.Count == item.AdGroup.Editions.Count)
				{
					// The indexed Where compares the two lists element by element; any difference
					// rejects the slot.
					if(adSlot.AdGroup.Textures.Where((s, idx) => !(s.Equals(item.AdGroup.Textures[idx]))).Any())
					{
						Global.LogCategoryError(LogCat.DIGA, "Multiple AdSlots on '" + adSlot.gameObject.name + "' use AdGroups with non matching Textures.", adSlot.gameObject);
						return false;
					}
					
					if(adSlot.AdGroup.Editions.Where((s, idx) => !(s.Equals(item.AdGroup.Editions[idx]))).Any())
					{
						Global.LogCategoryError(LogCat.DIGA, "Multiple AdSlots on '" + adSlot.gameObject.name + "' use AdGroups with non matching Editions.", adSlot.gameObject);
						return false;
					}
				}
				else
				{
					Global.LogCategoryError(LogCat.DIGA, "Multiple AdSlots on '" + adSlot.gameObject.name + "' use AdGroups with a non matching amount of Editions or Textures.", adSlot.gameObject);
					return false;
				}
			}
			else
			{
				return false;
			}
		}
		
		return true;
	}
	
	private static void AdManagerEditorHelper(IList<AdSlotBase> AdSlots)
	{
		// Checks every pair once and logs each matching pair, so three slots that share an id give
		// three errors.
		for (int i = 0; i < AdSlots.Count; i++)
		{
			for (int j = i + 1; j < AdSlots.Count; j++)
			{
				if (AdSlots[i].Id == AdSlots[j].Id)
				{
					Global.LogCategoryError(LogCat.DIGA, string.Format("ERROR: duplicate adslot IDs ({0}) found on gameobjects '{1}' and '{2}'"
                        , AdSlots[i].Id
                        , AdSlots[i].gameObject.name
                        , AdSlots[j].gameObject.name)
                        , null);
				}
			}
		}
	}

	private static XmlAdScene GetXmlScene(string sceneName)
	{
		// For scene "track03" the protobuf asset is "Ads/Tracks/track03.ad.protobuf.bytes".
		string adsPath = "Ads/Tracks/" + sceneName;

		// Builds outside the editor, and batch runs, try protobuf first; a missing asset, a failed
		// deserialization or a null result falls through to XML.
		if (!Application.isEditor || Global.IsBatchMode())
		{
			string path = adsPath + ".ad.protobuf.bytes";
			TextAsset textAsset = GetTextAsset(path);
			if (textAsset == null)
			{
				Global.LogWarning("could not load '" + path + "', loading xml instead", null);
			}
			else
			{
				using (MemoryStream memoryStream = new MemoryStream(textAsset.bytes))
				{
                    try
                    {
                        XmlAdScene adScene = Serializer.Deserialize<XmlAdScene>(memoryStream);
                        if (adScene != null)
                        {
                            return adScene;
                        }
                    }
                    catch (System.Exception ex)
                    {
                        Global.LogError("deserialization of '" + path + "' failed, exception " + ex + " " + ex.InnerException, null);
                    }
				}
			}
		}

		if (Application.isEditor)
		{
			// In the editor the XML is read straight from disk under Assets.
			string xmlPath = "Assets/" + adsPath + ".ad.xml";

			byte[] buffer = Global.ReadFileBytes(new FileInfo(xmlPath));
			if (buffer == null)
			{
				return null;
			}
			
			string xmlText = System.Text.Encoding.UTF8.GetString(buffer);
			if (xmlText == null)
			{
				Global.LogError("could not load '" + xmlPath + "'", null);
				return null;
			}
			
			return XmlTools.LoadXmlFromString(xmlText, null, true, null) as XmlAdScene;
		}
		else
		{
			// Outside the editor the XML is loaded as an asset; its path gets the "Assets/" prefix
			// only when asset bundles are off.
			TextAsset xmlData;
			if (!AssetLoader.UseAssetBundles())
			{
				xmlData = AssetLoader.Load("Assets/Ads/Tracks/" + sceneName + ".ad.xml") as TextAsset;
			}
			else
			{
				xmlData = AssetBundleManager.LoadAssetForOwner(null, "Ads/Tracks/" + sceneName  + ".ad.xml") as TextAsset;
			}
			
			if (xmlData == null)
			{
				return null;
			}

			return XmlTools.LoadXmlFromString(xmlData.text, null, true, null) as XmlAdScene;
		}
	}

	/// <summary>
	/// loads a text asset from an asset bundle or the asset loader
	/// </summary>
	/// <returns>found text asset, or null</returns>
	/// <param name="assetPath">asset's path</param>
	private static TextAsset GetTextAsset(string assetPath)
	{
		// Bundle paths are used as given; the asset loader needs the "Assets/" prefix.
		if (AssetLoader.UseAssetBundles())
		{
			return AssetBundleManager.LoadAssetForOwner(null, assetPath) as TextAsset;
		}
		else
		{
			return AssetLoader.Load("Assets/" + assetPath) as TextAsset;
		}
	}

    /// <summary>
    /// Removes an adslot from the diga system.
    /// </summary>
    /// <param name="adSlot"></param>
    /// <returns>false if slot was not yet fully initialized</returns>
	private bool RemoveAdSlotFromDigaSystem(AdSlotBase adSlot)
	{
		// A slot with no group, or a removable group that never got a banner, was never
		// registered, so false is returned and nothing is counted.
		if (adSlot.AdGroup == null || (adSlot.AdGroup.Removeable && adSlot.AdGroup.BannerId == 0))
		{
			return false;
		}
        
		// The group is hidden in the current profile's stats before its reference count drops.
		m_Stats.GetCurrentProfile().HideGroup(adSlot);
		adSlot.AdGroup.AdRefCount--;
		
		// When the last slot of a banner leaves, its index is removed and higher indexes shift
		// down: {10:0, 20:1, 30:2} without 20 becomes {10:0, 30:1}; m_BannerAreas keeps its
		// length.
		if (adSlot.AdGroup.AdRefCount == 0)
		{
			int idx;
			if (!m_GroupIndexes.TryGetValue(adSlot.AdGroup.BannerId, out idx))
			{
				Global.LogCategoryError(LogCat.DIGA, string.Format("banner {0} not found in groupindex list, list size = {1}", adSlot.AdGroup.BannerId, m_GroupIndexes.Count), null);
				// Returns true even when the banner was not indexed, so the caller does not treat
				// the slot as unregistered.
				return true;
			}

			m_GroupIndexes.Remove(adSlot.AdGroup.BannerId);
			
			Dictionary<int, int> newIdx = new Dictionary<int, int>(m_GroupIndexes.Count);
			foreach (KeyValuePair<int, int> pair in m_GroupIndexes)
			{
				int key = pair.Key;
				int value = pair.Value;
				if (value > idx)
				{
					value--;
				}
				
				newIdx.Add(key, value);
			}
			m_GroupIndexes = newIdx;

			m_BannerCount--;
		}

		return true;
	}

	/// <summary>
	/// Update this instance.
	/// </summary>
	public void Update()
	{
		// Visible area is summed over all slots, including those without a banner; when the total
		// is zero, ranking is skipped.
		float m_totalArea = 0.0f;
		
		foreach (AdSlotBase obj in AdSlots)
		{
			m_totalArea += obj.VisibleArea;
		}
		
		if (m_totalArea > 0.0f)
		{
			for (int l = 0; l < m_BannerAreas.Length; ++l)
			{
				m_BannerAreas[l] = 0.0f;
			}
			
			// Adds each ready slot's visible area to its banner's total, so slots that share a
			// banner pool their area.
			foreach (AdSlotBase adSlot in AdSlots.Where(IsReadyForQueueing))
			{
				int idx;
				if (!m_GroupIndexes.TryGetValue(adSlot.AdGroup.BannerId, out idx))
				{
					Global.LogCategoryInfo(LogCat.DIGA, "groupindex " + adSlot.AdGroup.BannerId + " not found for banner", null);
					continue;
				}
				
				m_BannerAreas[idx] += adSlot.VisibleArea;
			}
			
			foreach (AdSlotBase adSlot in AdSlots.Where(IsReadyForRanking))
			{	
				int idx;
				if (!m_GroupIndexes.TryGetValue(adSlot.AdGroup.BannerId, out idx))
				{
					continue;
				}

				// The rank is the banner's share of the total times 5, capped at 4: a share of 0.5
				// gives 2 and a full share gives 4, so ranks run from 0 to 4.
				float val = m_BannerAreas[idx] / m_totalArea * 5.0f;
				if (val >= 5.0f)
				{
					val = 4.0f;
				}
				
				adSlot.NotifyNearInstances((int)val);
			}
		}
		
		// Every slot's visibility is reset after ranking, whether or not any area was seen.
		foreach (AdSlotBase item in AdSlots)
		{
			item.ResetVisibility();
		}
	}

	/// <summary>
	/// A slot is counted only when its group has a banner id and some area is visible.
	/// </summary>
	private static bool IsReadyForQueueing(AdSlotBase adSlot)
	{
		return adSlot.AdGroup.BannerId != 0 && adSlot.VisibleArea > 0.0f;
	}

	/// <summary>
	/// Uses the same test as IsReadyForQueueing: a non-zero banner id and visible area above zero.
	/// </summary>
	private static bool IsReadyForRanking(AdSlotBase adSlot)
	{
		return adSlot.AdGroup.BannerId != 0 && adSlot.VisibleArea > 0.0f;
	}
}
