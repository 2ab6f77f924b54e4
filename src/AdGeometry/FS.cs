/*
 * Counts items by string id on top of XmlDictionary<int>, never storing a negative count, and
 * converts them to and from a flat text of "key,count," repeated plus a trailing suffix.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using App.Core;
using ProtoBuf;

namespace AdGeometry
{
	[ProtoContract]
	public class ItemCounts : XmlDictionary<int>
	{
		/// <summary>
		/// A "*" key clears the current counts first and is then added itself: {gold:5} merged with
		/// {"*":0, gems:3} gives {"*":0, gems:3}.
		/// </summary>
		public void Merge(ItemCounts other)
		{
			if (other.Dictionary.ContainsKey("*"))
			{
				this.ClearAll();
			}
			foreach (string key in other.Dictionary.Keys)
			{
				int count = other[key];
				this.AddCount(key, count);
			}
		}

		public void ClearAll()
		{
			this.entries.Clear();
		}

		/// <summary>
		/// Pairs are read while two parts remain; "gold,5,gems,2,k" gives gold 5, gems 2 and rest
		/// "k". "gold,5" leaves no part over, so an error is logged and rest is empty; a count that
		/// fails to parse is logged and its pair skipped.
		/// </summary>
		public static ItemCounts Deserialize2(string data, out string rest)
		{
			ItemCounts items = new ItemCounts();
			string[] parts = data.Split(new char[]
			{
				','
			});
			int i;
			for (i = 0; i + 1 < parts.Length; i += 2)
			{
				string key = parts[i];
				string value = parts[i + 1];
				int count;
				if (!int.TryParse(value, out count))
				{
					Global.LogError("25" + data, null);
				}
				else
				{
					items.Set(key, count);
				}
			}
			if (i >= parts.Length)
			{
				Global.LogError("failed to deserialize InAppInventoryItems '" + data + "26", null);
				rest = string.Empty;
			}
			else
			{
				rest = parts[i];
			}
			return items;
		}

		public int GetCount(string key)
		{
			if (this.entries.ContainsKey(key))
			{
				return this[key];
			}
			return 0;
		}

		/// <summary>
		/// Ordinal match: {car_1:2, car_2:3, bike:1} with "car_" gives 5.
		/// </summary>
		public int GetCountByPrefix(string prefix)
		{
			List<string> list = base.Dictionary.Keys.ToList<string>().FindAll((string key) => key.StartsWith(prefix, StringComparison.Ordinal));
			int total = 0;
			foreach (string current in list)
			{
				total += this[current];
			}
			return total;
		}

		public List<int> GetCountsByPrefix(string prefix)
		{
			List<string> source = base.Dictionary.Keys.ToList<string>().FindAll((string key) => key.StartsWith(prefix, StringComparison.Ordinal));
			return source.Select((string key) => this.entries[key]).ToList<int>();
		}

		public string Serialize(string suffix)
		{
			StringWriter stringWriter = new StringWriter();
			foreach (string current in base.Dictionary.Keys)
			{
				stringWriter.Write(current);
				stringWriter.Write(",");
				stringWriter.Write(base.Dictionary[current]);
				stringWriter.Write(",");
			}
			stringWriter.Write(suffix);
			return stringWriter.ToString();
		}

		public void Set(string key, int count)
		{
			this[key] = count;
		}

		/// <summary>
		/// 3 plus -5 stores 0, and a new key given -4 stores 0.
		/// </summary>
		internal void AddCount(string key, int count)
		{
			if (this.entries.ContainsKey(key))
			{
				this[key] += count;
				if (this[key] < 0)
				{
					this[key] = 0;
				}
			}
			else
			{
				this[key] = ((count >= 0) ? count : 0);
			}
		}
	}
}
