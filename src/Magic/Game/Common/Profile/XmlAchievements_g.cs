/*
 * Keeps a player's achievement state in two Base64 text fields that the serializers persist.
 * TempTriggered holds the set of triggered achievement ids. Progress holds counters, each
 * addressed by an achievement id and a string key. The public methods first call the
 * Ensure...Loaded methods, which decode these fields into private caches on first use. Progress
 * changes re-encode the whole cache through SaveProgress, which also tells OfflineProfileManager
 * to save its config; AddTriggeredAchievement re-encodes the triggered ids itself.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml.Serialization;
using App.Core;
using Magic.Game.Common.User;
using ProtoBuf;

namespace Magic.Game.Common.Profile
{
	[XmlType("Achievements")]
	[ProtoContract]
	public class XmlAchievements
	{
		[XmlIgnore]
		public const char SEPERATOR_ACH = ',';

		[XmlIgnore]
		public const char SEPERATOR_END = ';';

		[ProtoMember(1)]
		[XmlAttribute]
		public string TempTriggered;

		[ProtoMember(2)]
		[XmlAttribute]
		public string Encoded;

		[XmlAttribute]
		[ProtoMember(3)]
		public string Progress;

		/// <summary>
		/// Decoded form of TempTriggered; null until EnsureTriggeredLoaded builds it.
		/// </summary>
		private HashSet<int> triggeredIds;

		/// <summary>
		/// Decoded form of Progress, mapping achievement id to a key-to-count map in which the
		/// empty string is the default key; null means it has not yet been loaded from Progress.
		/// </summary>
		private Dictionary<int, Dictionary<string, int>> progressById;

		[XmlIgnore]
		public const string DEFAULT_KEY = "";

		/// <summary>
		/// Each new id re-encodes the whole set, e.g. {5, 12} becomes the text "5;12;" before
		/// Base64. An id already present changes nothing. Unlike progress, this neither calls
		/// SaveProgress nor saves the config.
		/// </summary>
		public void AddTriggeredAchievement(int type)
		{
			EnsureTriggeredLoaded();
			if (!triggeredIds.Contains(type))
			{
				triggeredIds.Add(type);
				string text = string.Empty;
				foreach (int item in triggeredIds)
				{
					text = text + item + ';';
				}
				string tempTriggered = Convert.ToBase64String(Encoding.UTF8.GetBytes(text));
				TempTriggered = tempTriggered;
			}
		}

		public void PrintTriggeredProgress()
		{
			EnsureProgressLoaded();
			foreach (int key in progressById.Keys)
			{
				string text = App.Configuration.AppConfig2.GetSection<XmlAppSectionAchievements>().GetTriggered(key).Name;
				if (string.IsNullOrEmpty(text))
				{
					text = key.ToString();
				}
				foreach (string key2 in progressById[key].Keys)
				{
					Global.LogCategoryMessage(LogCat.ACHIEVEMENTS, text + ": key=" + key2 + " value=" + progressById[key][key2]);
				}
			}
		}

		/// <summary>
		/// Adds value to the id's default (empty-string) counter and saves. For an id that already
		/// has an entry it returns the new total, e.g. 3 plus 2 returns 5. For an id with no entry
		/// yet it stores value but returns -1.
		/// </summary>
		public int AddTriggeredProgress(int id, int value)
		{
			EnsureProgressLoaded();
			Dictionary<string, int> value2;
			KeyValuePair<string, int> keyValuePair;
			int num = -1;
			if (progressById.TryGetValue(id, out value2))
			{
				keyValuePair = new KeyValuePair<string, int>(string.Empty, value);
				if (!value2.ContainsKey(keyValuePair.Key))
				{
					value2.Add(keyValuePair.Key, 0);
				}
				num = value2[keyValuePair.Key];
				num += value;
				value2[keyValuePair.Key] = num;
				progressById[id] = value2;
				Global.LogCategoryMessage(LogCat.ACHIEVEMENTS, "Adding progress for " + id + " with default key, value = " + num);
			}
			else
			{
				value2 = new Dictionary<string, int>();
				keyValuePair = new KeyValuePair<string, int>(string.Empty, value);
				value2.Add(keyValuePair.Key, keyValuePair.Value);
				progressById[id] = value2;
				Global.LogCategoryMessage(LogCat.ACHIEVEMENTS, "Adding progress for " + id + " with default key, value = " + value);
			}
			SaveProgress();
			return num;
		}

		/// <summary>
		/// Adds pair.Value to the counter under pair.Key, or creates that counter at pair.Value if
		/// absent. It then saves and returns the key with its resulting total.
		/// </summary>
		public KeyValuePair<string, int> AddTriggeredProgress(int achievementId, KeyValuePair<string, int> pair)
		{
			EnsureProgressLoaded();
			Dictionary<string, int> value;
			KeyValuePair<string, int> result;
			if (progressById.TryGetValue(achievementId, out value))
			{
				if (value.ContainsKey(pair.Key))
				{
					value[pair.Key] += pair.Value;
				}
				else
				{
					value.Add(pair.Key, pair.Value);
				}
				progressById[achievementId] = value;
				result = new KeyValuePair<string, int>(pair.Key, value[pair.Key]);
				Global.LogCategoryMessage(LogCat.ACHIEVEMENTS, "Adding progress for " + achievementId + ", overall Key: " + result.Key + " Value: " + result.Value);
			}
			else
			{
				value = new Dictionary<string, int>();
				result = new KeyValuePair<string, int>(pair.Key, pair.Value);
				value.Add(result.Key, result.Value);
				progressById[achievementId] = value;
				Global.LogCategoryMessage(LogCat.ACHIEVEMENTS, "Adding progress for " + achievementId + ", overall Key: " + result.Key + " Value: " + result.Value);
			}
			SaveProgress();
			return result;
		}

		/// <summary>
		/// Dropping the cache makes the next access reload it from Progress, so in-memory changes
		/// since the last save are lost.
		/// </summary>
		public void ClearTriggered()
		{
			EnsureProgressLoaded();
			progressById = null;
		}

		public void ClearAllProgress()
		{
			ClearTriggered();
			// Progress is emptied after the cache is dropped, so the next lazy load starts from an
			// empty map.
			Progress = string.Empty;
			if (triggeredIds != null)
			{
				triggeredIds.Clear();
			}
		}

		/// <summary>
		/// Returns the cached set itself, so callers see later additions.
		/// </summary>
		public HashSet<int> GetTempTriggeredAchievements()
		{
			EnsureTriggeredLoaded();
			return triggeredIds;
		}

		/// <summary>
		/// Returns the live inner map when the id has one, so edits to it change the cache but
		/// reach Progress only at the next save. A missing id yields a fresh empty map that is not
		/// stored.
		/// </summary>
		public Dictionary<string, int> GetTriggeredProgress(int achievementId)
		{
			EnsureProgressLoaded();
			Dictionary<string, int> value;
			if (progressById.TryGetValue(achievementId, out value))
			{
				return value;
			}
			return new Dictionary<string, int>();
		}

		/// <summary>
		/// Returns the default-key counter, or -1 when the id has none.
		/// </summary>
		public int GetTriggeredProgressDefault(int id)
		{
			EnsureProgressLoaded();
			Dictionary<string, int> triggeredProgress = GetTriggeredProgress(id);
			int value;
			if (triggeredProgress.TryGetValue(string.Empty, out value))
			{
				return value;
			}
			return -1;
		}

		/// <summary>
		/// A missing id or key yields the default pair, whose Key is null and Value is 0.
		/// </summary>
		public KeyValuePair<string, int> GetTriggeredProgress(int achievementId, string achievementKey)
		{
			EnsureProgressLoaded();
			Dictionary<string, int> value;
			KeyValuePair<string, int> result = default(KeyValuePair<string, int>);
			if (progressById.TryGetValue(achievementId, out value) && value.ContainsKey(achievementKey))
			{
				return new KeyValuePair<string, int>(achievementKey, Convert.ToInt32(value[achievementKey]));
			}
			return result;
		}

		public bool HasTriggeredAchievement(int id)
		{
			return GetTempTriggeredAchievements().Contains(id);
		}

		/// <summary>
		/// A null or empty key removes every counter of the id and saves even if the id was absent;
		/// a specific key saves only when it existed. Removing the last key leaves an empty map,
		/// which SaveProgress writes as nothing, so the id is gone after the next reload.
		/// </summary>
		public void RemoveTriggeredProgress(int id, string key = null)
		{
			EnsureProgressLoaded();
			if (string.IsNullOrEmpty(key))
			{
				Global.LogCategoryMessage(LogCat.ACHIEVEMENTS, "removing complete progress for: " + id);
				progressById.Remove(id);
				SaveProgress();
				return;
			}
			if (progressById.ContainsKey(id))
			{
				Dictionary<string, int> dictionary = progressById[id];
				if (dictionary.ContainsKey(key))
				{
					Global.LogCategoryMessage(LogCat.ACHIEVEMENTS, "removing progress for: " + id + " and key: " + key);
					dictionary.Remove(key);
					SaveProgress();
				}
			}
		}

		private void EnsureTriggeredLoaded()
		{
			if (triggeredIds == null)
			{
				triggeredIds = new HashSet<int>();
				LoadTriggered();
			}
		}

		private void EnsureProgressLoaded()
		{
			if (progressById == null)
			{
				progressById = new Dictionary<int, Dictionary<string, int>>();
				LoadProgress();
			}
		}

		private void LoadTriggered()
		{
			triggeredIds.Clear();
			if (string.IsNullOrEmpty(TempTriggered))
			{
				return;
			}
			// The decoded text is ids each followed by ';'. The trailing separator yields an empty
			// segment, which the length check skips.
			string @string = Encoding.UTF8.GetString(Convert.FromBase64String(TempTriggered));
			string[] array = @string.Split(';');
			for (int i = 0; i < array.Length; i++)
			{
				if (array[i].Length > 0)
				{
					triggeredIds.Add(Convert.ToInt32(array[i]));
				}
			}
		}

		private void LoadProgress()
		{
			progressById.Clear();
			if (string.IsNullOrEmpty(Progress))
			{
				return;
			}
			string @string = Encoding.UTF8.GetString(Convert.FromBase64String(Progress));
			string[] array = @string.Split(';');
			foreach (string text in array)
			{
				if (string.IsNullOrEmpty(text))
				{
					continue;
				}
				// A segment is "id,value" for the default key or "id,key,value" otherwise, so
				// "7,3;7,gold,2;" loads as id 7 with {"": 3, "gold": 2}. A segment with only an id
				// stores 0 under the default key, and a repeated id and key keeps the last value.
				string[] array3 = text.Split(',');
				int num = Convert.ToInt32(array3[0]);
				Dictionary<string, int> value = new Dictionary<string, int>();
				if (progressById.ContainsKey(num))
				{
					value = progressById[num];
				}
				string empty = string.Empty;
				int num2 = 0;
				if (array3.Length > 2)
				{
					empty = array3[1];
					num2 = Convert.ToInt32(array3[2]);
				}
				else if (array3.Length == 2)
				{
					num2 = Convert.ToInt32(array3[1]);
				}
				value[empty] = num2;
				progressById[num] = value;
			}
		}

		/// <summary>
		/// Writes the inverse of LoadProgress for the whole cache, so every call rewrites all ids,
		/// then persists through OfflineProfileManager.
		/// </summary>
		private void SaveProgress()
		{
			string text = string.Empty;
			foreach (int key in progressById.Keys)
			{
				Dictionary<string, int> value;
				if (!progressById.TryGetValue(key, out value))
				{
					continue;
				}
				foreach (string key2 in value.Keys)
				{
					string text2 = key2;
					int num = value[key2];
					// Empty keys use the short two-field form so they load back as the default
					// key.
					text = ((!key2.Equals(string.Empty, StringComparison.CurrentCultureIgnoreCase)) ? (text + key + ',' + text2 + ',' + num + ';') : (text + key + ',' + num + ';'));
				}
			}
			Progress = Convert.ToBase64String(Encoding.UTF8.GetBytes(text));
			State.Get<OfflineProfileManager>().SaveConfig();
		}
	}
}
