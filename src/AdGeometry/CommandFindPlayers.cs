/*
 * Searches for players matching a pattern and collects the results as id and name pairs parsed
 * from the first response value.
 */
using System;
using System.Collections.Generic;
using App.Configuration;
using Networking;

namespace AdGeometry
{
	public class FindPlayers : ClientCommand
	{
		public class PlayerEntry
		{
			public string name;

			public int id;

			public bool Parse(string text)
			{
				// Drops the first and last characters when the text starts with '(', then splits
				// on commas: "(42,Bob)" gives id 42 and name "Bob". Parts past the second are
				// ignored, and fewer than two return false.
				if (text[0] == '(' && text.Length >= 2)
				{
					text = text.Substring(1, text.Length - 2);
				}
				string[] array = text.Split(',');
				if (array.Length >= 2)
				{
					id = Convert.ToInt32(array[0]);
					name = array[1];
					return true;
				}
				return false;
			}
		}

		/// <summary>
		/// ParseResponse appends here without clearing first, so parsing twice adds the entries
		/// again.
		/// </summary>
		public List<PlayerEntry> players = new List<PlayerEntry>();

		private string pattern;

		public FindPlayers(State owner, string searchPattern)
			: base(owner, "findplayers")
		{
			pattern = searchPattern;
			AddParameter("pattern", searchPattern);
		}

		public new string GetErrorCode()
		{
			return pattern;
		}

		public override bool ParseResponse()
		{
			if (!HasError())
			{
				int num = GetResponseCount();
				// A reply with no values still succeeds with an empty list, while a token that
				// fails to parse returns false.
				if (num > 0)
				{
					string contents;
					GetResponseAt(0, out contents);
					var reader = new ValueReader(ref contents);
					while (reader.HasMore())
					{
						var token = reader.NextToken();
						var entry = new PlayerEntry();
						var flag = entry.Parse(token);
						if (!flag)
						{
							return false;
						}
						players.Add(entry);
					}
				}
				return true;
			}
			return false;
		}
	}
}
