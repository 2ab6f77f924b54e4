/*
 * Reads the edition's banners.xml from an asset bundle and builds a map from adslot group id to
 * banner entry, which GetBannerId then queries. The constructor loads at once. IsLoaded turns true
 * only when parsing ends with at least one banner kept, or when the file holds no banner elements;
 * it stays false if the asset is missing or empty. Each banner element is filtered by edition and
 * its semicolon-separated slots are collected. An entry for a group seen before is merged into the
 * first one.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;
using App.Core;

namespace AdGeometry
{
	public class BannerLoader
	{
		public const string BannersFileName = "banners.xml";
		public const string EditionAttribute = "edition";
		public const string ProfileAttribute = "profile";
		public const string BannerIdAttribute = "bannerid";
		public const string AdSlotGroupAttribute = "adslotgroup";
		public const string AdSlotsAttribute = "adslots";

		/// <summary>
		/// Keyed by adslot group id, with one entry per group; later duplicates merge their slots
		/// into the existing entry.
		/// </summary>
		private Dictionary<int, BannerEntry> banners = new Dictionary<int, BannerEntry>();
		private bool isLoaded;

		public BannerLoader()
		{
			IsLoaded = false;	// not initialized
			LoadBanners();
		}

		public bool IsLoaded
		{
			get { return isLoaded; }
			private set { isLoaded = value; }
		}

		// Convert an adslot group descriptor to a banner id (used for querying ad banner images from IGA server)
		public int GetBannerId(int groupId, bool silent)
		{
			// A missing group makes the dictionary indexer throw, which is caught and mapped to 0,
			// so 0 means no banner; silent only suppresses the warning.
			try
			{
				BannerEntry entry = banners[groupId];
				return entry != null ? entry.BannerId : 0;
			}
			catch (Exception)
			{
				if (!silent)
				{
					App.Core.Global.LogCategoryWarning(LogCat.DIGA, "could not find bannerId for group " + groupId);
				}
				return 0;
			}
		}

		public void LoadBanners()
		{
			GameArgumentsBase gameArguments = State.Get<GameArgumentsBase>();
			// The path depends on the edition id, e.g. edition X gives Ads/X/banners.xml.
			String storageKey = "Ads/" + gameArguments.Edition.Id + "/" + BannersFileName;
			TextAsset xmlDoc = AssetBundleManager.LoadAssetForOwner(null, storageKey) as TextAsset;
			if (xmlDoc == null)
			{
				App.Core.Global.LogCategoryInfo(LogCat.DIGA, "banners could not be loaded from asset bundle " + storageKey);
				return;
			}
			if (string.IsNullOrEmpty(xmlDoc.text))
			{
				App.Core.Global.LogCategoryError(LogCat.DIGA, "banners file is empty");
				return;
			}

			string edition = gameArguments.Edition.Id;

			XmlDocument xml = new XmlDocument();
			xml.LoadXml(xmlDoc.text);
			XmlNodeList bannerNodes = xml.GetElementsByTagName("banner");
			int bannerCount = 0;
			int bannerLoaded = 0;
			foreach (XmlNode banner in bannerNodes)
			{
				bannerCount++;
				XmlAttributeCollection attributes = banner.Attributes;
				App.Core.Global.Assert(attributes != null);
				XmlAttribute adslotgroup = attributes[AdSlotGroupAttribute];
				XmlAttribute bannerid = attributes[BannerIdAttribute];
				XmlAttribute adslots = attributes[AdSlotsAttribute];
				XmlAttribute bannerEdition = attributes[EditionAttribute];
				XmlAttribute profile = attributes[ProfileAttribute];
				int bannerIdInt;
				int groupInt;
				if (!int.TryParse(adslotgroup.InnerText, out groupInt))
				{
					App.Core.Global.LogCategoryError(LogCat.DIGA, "could not parse groupid from banners.xml");
					continue;
				}
				if (!int.TryParse(bannerid.InnerText, out bannerIdInt))
				{
					App.Core.Global.LogCategoryError(LogCat.DIGA, "could not parse bannerid from banners.xml");
					continue;
				}
				// A missing or empty edition attribute matches every edition; only a differing
				// non-empty value skips the banner.
				if (bannerEdition != null && bannerEdition.InnerText.Length > 0 && bannerEdition.InnerText != edition)
				{
					App.Core.Global.LogCategoryInfo(LogCat.DIGA, "ignoring banner " + bannerIdInt + ", wrong edition");
					continue;
				}
				BannerEntry entry;
				try
				{
					entry = new BannerEntry(bannerIdInt, groupInt);
				}
				catch (Exception)
				{
					App.Core.Global.LogCategoryError(LogCat.DIGA, "could not add banner " + bannerIdInt + " (group=" + groupInt + ") to dictionary");
					continue;
				}
				if (entry != null && profile != null && profile.InnerText.Length > 0)
				{
					entry.Profile = profile.InnerText;
				}
				// Slots are split on ';' and parsed one by one; pieces that don't parse are logged
				// and skipped, and the rest are kept.
				if (entry != null && adslots != null)
				{
					string[] slots = adslots.InnerText.Split(new[] {
		        		';'
		        	});
					bool tvOnly = false;
					foreach (string s in slots)
					{
						int slotInt;
						if (!int.TryParse(s, out slotInt))
						{
							App.Core.Global.LogCategoryError(LogCat.DIGA, "could not parse slotid from banners.xml");
							continue;
						}
						// Slot -1 marks the banner as TV only. Its slots are still collected, but
						// the loop then continues before the dictionary step, so the whole entry
						// is dropped; e.g. "3;5;-1" yields no entry.
						if (slotInt == -1)
						{
							tvOnly = true;
						}
						entry.AdSlots.Add(slotInt);
					}

					if (tvOnly)
					{
						continue;
					}
				}


				// For a repeated group, the first entry keeps its banner id and profile and only
				// gains the new slots. A mismatch is just logged, and bannerLoaded counts distinct
				// groups only.
				if (banners.ContainsKey(groupInt))
				{
					BannerEntry duplicate = banners[groupInt];
					duplicate.AdSlots.AddRange(entry.AdSlots);

					if (duplicate.BannerId != entry.BannerId)
					{
						App.Core.Global.LogCategoryInfo(LogCat.DIGA, "warning, duplicate groups (" + groupInt + ") with different bannerIds found in banners.xml");
					}
					else if (!string.Equals(duplicate.Profile, entry.Profile))
					{
						App.Core.Global.LogCategoryInfo(LogCat.DIGA, "warning, duplicate groups (" + groupInt + ") with different profiles found in banners.xml");
					}
				}
				else
				{
					bannerLoaded++;
					banners.Add(groupInt, entry);
				}
			}
			// When banner elements exist but none were kept (skipped by edition, parse error or
			// TV-only), this returns without setting IsLoaded.
			if (bannerCount > 0 && bannerLoaded == 0)
			{
				App.Core.Global.LogCategoryError(LogCat.DIGA, "error, no banners found for edition " + edition);
				return;
			}

			App.Core.Global.LogCategoryInfo(LogCat.DIGA, "loaded " + bannerCount + " banner definitions, using " + bannerLoaded);

			IsLoaded = true;
		}

		/// <summary>
		/// AdSlots starts empty, and Profile stays null unless the profile attribute is non-empty.
		/// </summary>
		public class BannerEntry
		{
			public List<int> AdSlots = new List<int>();
			public int BannerId;
			public int GroupId;
			public string Profile;
			public BannerEntry(int bannerId, int groupId)
			{
				BannerId = bannerId;
				GroupId = groupId;
			}
		}

	}

}
