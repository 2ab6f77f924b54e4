/*
 * Manages ad content items parsed from an XML configuration, keyed by location id, and fetches a
 * texture for each. LoadConfig builds the item table. StartDownloads loads local textures at once
 * and starts web requests for http resources, which are completed by polling Update. Every item
 * that receives a texture is announced with an AdItemMessage through ControlNode.Broadcast.
 * GetStats reads the items' impression and click counters and ResetStats zeroes them.
 */
using Magic.Game.Common.Profile;
using System.Collections.Generic;
using App.Core;
using AppConfig;
using UnityEngine;

namespace AdGeometry
{
	public class AdManager2
	{
		private const string EditionAttribute = "edition";
		private const string LocationIdAttribute = "locationid";
		private const string ResourceUrlAttribute = "resourceurl";
		private const string ClickUrlAttribute = "clickurl";
		private const string ResourceIdAttribute = "resourceid";
		/// <summary>
		/// Ad items keyed by LocationId; replaced wholesale by every LoadConfig call.
		/// </summary>
		private Dictionary<int, AdContentItem> items = new Dictionary<int, AdContentItem> ();
		/// <summary>
		/// Pending web requests keyed by the same LocationId as items, so a finished request can be
		/// matched back to its item.
		/// </summary>
		private Dictionary<int, WWW> downloads = new Dictionary<int, WWW> ();
		
		public AdManager2 (string config)
		{
			LoadConfig (config);
		}
		
		/// <summary>
		/// Returns null when no item was configured for the location.
		/// </summary>
		public AdContentItem GetItem (int locationId)
		{
			AdContentItem item;
			if (items.TryGetValue (locationId, out item)) {
				return item;
			}
			return null;
		}
		
		public void ResetStats ()
		{
			foreach (KeyValuePair<int, AdContentItem> kvp in items) {
				kvp.Value.Impressions = 0;
				kvp.Value.Clicks = 0;
			}
		}
		
		/// <summary>
		/// Builds one stats entry per configured item from its current Impressions and Clicks, in
		/// dictionary enumeration order.
		/// </summary>
		public List<ProfileStats.LocationStats> GetStats ()
		{
			List<ProfileStats.LocationStats> myDic = new List<ProfileStats.LocationStats> ();
			foreach (KeyValuePair<int, AdContentItem> kvp in items) {
				Global.LogCategoryInfo (LogCat.DIGA, "Getting stats for location id " + kvp.Key + ": " + kvp.Value.Impressions + "/" + kvp.Value.Clicks);
				myDic.Add (kvp.Value.ToStatsItem ());
			}
			return(myDic);
		}
		
		/// <summary>
		/// Must be called repeatedly after StartDownloads. Finished requests are collected first
		/// and removed after the loop, because removing from a Dictionary during enumeration
		/// throws. A failed request is logged and dropped; since the item's Texture stays null, a
		/// later StartDownloads starts it again.
		/// </summary>
		public void Update ()
		{
			List<int> erasable = new List<int> ();
			foreach (KeyValuePair<int, WWW> kvp in downloads) {
				if (kvp.Value.isDone) {
					erasable.Add (kvp.Key);
					if (kvp.Value.error == null) {
						Global.LogCategoryInfo (LogCat.DIGA, "download finished for " + items [kvp.Key].ResourceUrl);
						var myAd = items [kvp.Key];
						// A request without an error can still yield no texture; the item then
						// keeps a null Texture and nothing is broadcast.
						if (kvp.Value.texture == null) {
							Global.LogCategoryError (LogCat.DIGA, "could not create texture from downloaded ad image data");
						} else {
							myAd.Texture = kvp.Value.texture;
							ControlNode.Broadcast (new AdItemMessage (myAd), true);
							Global.LogCategoryInfo (LogCat.DIGA, "ad texture " + myAd.ResourceUrl + ", resourceId = " + myAd.ResourceId);
						}
					} else {
						Global.LogCategoryError (LogCat.DIGA, "download failed for " + items [kvp.Key].ResourceUrl + ", error = " + kvp.Value.error);
					}
				}
			}
			foreach (int locationId in erasable) {
				Global.LogCategoryMessage (LogCat.DIGA, "removing locationId " + locationId + " from downloads");
				downloads.Remove (locationId);
			}
		}
		
		/// <summary>
		/// URLs starting with "http" are fetched asynchronously and completed in Update. Any other
		/// URL is treated as an asset path and loaded synchronously, from asset bundles when
		/// enabled or from "Assets/" + path otherwise, and broadcast immediately.
		/// </summary>
		public void StartDownloads ()
		{
			Global.LogCategoryMessage (LogCat.DIGA, "starting download for " + items.Count + " ad textures");
			foreach (KeyValuePair<int, AdContentItem> kvp in items) {
				if (kvp.Value.ResourceUrl.StartsWith ("http") || kvp.Value.ResourceUrl.StartsWith ("https")) {                    
					// Skips items that are already downloading or already have a texture, so
					// repeated calls start no duplicate requests.
					if (!downloads.ContainsKey (kvp.Value.LocationId) && kvp.Value.Texture == null) {
						Global.LogCategoryMessage (LogCat.DIGA, "starting download of " + kvp.Value.ResourceUrl);
						WWW myWWW = new WWW (kvp.Value.ResourceUrl);
						downloads.Add (kvp.Value.LocationId, myWWW);
					} else {
						Global.LogCategoryMessage (LogCat.DIGA, "download for " + kvp.Value.ResourceUrl + " already sceduled");
					}
				} else {
					Texture2D result;
					if (AssetLoader.UseBundles ()) {
						Global.LogCategoryInfo (LogCat.DIGA, "loading through assetbundlemanager");
						result = AssetBundleManager.LoadAssetForOwner (null, kvp.Value.ResourceUrl) as Texture2D;						
					} else {
						Global.LogCategoryInfo (LogCat.DIGA, "loading platformspecific");
					
						result = AssetLoader.Load ("Assets/" + kvp.Value.ResourceUrl) as Texture2D;
					}
					if (result != null) {
						kvp.Value.Texture = result;
						Global.LogCategoryInfo (LogCat.DIGA, "loaded offline texture " + kvp.Value.ResourceUrl + " resourceId = " + kvp.Value.ResourceId);
						ControlNode.Broadcast (new AdItemMessage (kvp.Value), true);							
					} else {
						Global.LogCategoryError (LogCat.DIGA, "could not load texture " + kvp.Value.ResourceUrl);
					}
				}
			}
		}
		
		/// <summary>
		/// Packs only the RGB bytes of mip level 0 (alpha is dropped), so a 2x2 texture gives 12
		/// bytes. The bytes are hashed and the first four hash bytes are read little-endian: 01 02
		/// 03 04 become 0x04030201, which is then reinterpreted as a signed int.
		/// </summary>
		private int ComputeTextureChecksum (Texture2D texture)
		{
			Color32[] pixels = texture.GetPixels32 (0);
			byte[] data = new byte[pixels.Length * 3];
			for (int i = 0; i < pixels.Length; i++) {
				data [i * 3] = pixels [i].r;
				data [i * 3 + 1] = pixels [i].g;
				data [i * 3 + 2] = pixels [i].b;
			}
			byte[] hash;
			HashUtility.ComputeAltChecksum (out hash, data, data.Length);
			uint checksum = ((uint)(hash [0] & 255) | (uint)(hash [1] & 255) << 8 | (uint)(hash [2] & 255) << 16 | (uint)(hash [3] & 255) << 24);
			return (int)checksum;
		}
		
		public void LoadConfig (string config)
		{
			items = new Dictionary<int, AdContentItem> ();
			GameArgumentsBase gameArgumentsBase = State.Get<GameArgumentsBase> ();
			// An empty string leaves items empty rather than keeping the previous configuration.
			if (config.Length == 0) {
				Global.LogCategoryWarning (LogCat.DIGA, "adcontents string is empty, no configuration loaded");
				return;
			}
			System.Xml.XmlDocument xmlDocument = new System.Xml.XmlDocument ();
			// With no resolver, external resources that the XML references, such as DTDs, are not
			// fetched.
			xmlDocument.XmlResolver = null;
			xmlDocument.LoadXml (config);
			foreach (System.Xml.XmlNode xmlNode in xmlDocument.GetElementsByTagName ("AdContent")) {
				System.Xml.XmlAttributeCollection attributes = xmlNode.Attributes;
				if (attributes == null) {
					Global.LogError ("AdContent attributes are null");
				} else {
					System.Xml.XmlAttribute editionAttr = attributes ["edition"];
					System.Xml.XmlAttribute locationAttr = attributes ["locationid"];
					System.Xml.XmlAttribute urlAttr = attributes ["resourceurl"];
					System.Xml.XmlAttribute clickAttr = attributes ["clickurl"];
					System.Xml.XmlAttribute resourceAttr = attributes ["resourceid"];
					AdContentItem item = new AdContentItem ();
					// An entry is skipped only when edition is present, non-empty and different
					// from the running edition. A missing or empty edition applies to every
					// edition.
					if (editionAttr != null && !editionAttr.InnerText.Equals (gameArgumentsBase.Edition.Id) && editionAttr.InnerText.Length > 0) {
						Global.LogCategoryInfo (LogCat.DIGA, "ignoring adcontent for edition " + editionAttr.InnerText);
					} else if (urlAttr == null || urlAttr.InnerText.Length == 0) {
						Global.LogCategoryError (LogCat.DIGA, "could not parse adcontent, URL is missing");
					} else {
						item.ResourceUrl = urlAttr.InnerText;
						int locationId;
						// locationid and resourceid must both parse as integers, otherwise the
						// entry is logged and dropped. clickurl is optional and defaults to empty.
						if (locationAttr == null || !int.TryParse (locationAttr.InnerText, out locationId)) {
							Global.LogCategoryError (LogCat.DIGA, "could not parse adcontent, locationId is missing for " + item.ResourceUrl);
						} else {
							int resourceId = 0;
							if (resourceAttr == null || !int.TryParse (resourceAttr.InnerText, out resourceId)) {
								Global.LogCategoryError (LogCat.DIGA, "could not parse adcontent, resourceId is missing for " + item.ResourceUrl);
							} else {
								item.LocationId = locationId;
								item.ResourceUrl = urlAttr.InnerText;
								item.ResourceId = resourceId;
								item.ClickUrl = clickAttr != null ? clickAttr.InnerText : string.Empty;
								item.Impressions = 0;
								item.Clicks = 0;
								Global.LogCategoryInfo (LogCat.DIGA, "created AdContent Item location=" + item.LocationId + ", resourceUrl=" + item.ResourceUrl + ", resourceId=" + item.ResourceId + ", clickUrl=" + item.ClickUrl);
								// A second entry with the same locationid makes Dictionary.Add
								// throw, which stops the rest of the parse.
								items.Add (item.LocationId, item);
							}
						}
					}
				}
			}
		}
		
		/// <summary>
		/// One configured ad slot with its loaded texture and its view and click counters.
		/// </summary>
		public class AdContentItem
		{
			public int LocationId;
			public string ResourceUrl;
			public string ClickUrl;
			public int ResourceId;
			public Texture2D Texture;
			public int Impressions;
			public int Clicks;

			public AdContentItem ()
			{
			}
			
			public ProfileStats.LocationStats ToStatsItem ()
			{
				ProfileStats.LocationStats stats = new ProfileStats.LocationStats ();
				stats.LocationId = this.LocationId;
				stats.ResourceId = this.ResourceId;
				stats.ViewCount = this.Impressions;
				stats.ClickCount = this.Clicks;
				return stats;
			}
		}
	}
}
