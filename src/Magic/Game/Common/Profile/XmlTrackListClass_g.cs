/*
 * Keeps a list of track ids encoded as a comma-separated string in Encoded, decoded into trackIds
 * on first use. AddTrack and RemoveTrack change only the list and clear OnlineSaved; Save must be
 * called to write the list back into Encoded.
 */
using System.Collections.Generic;
using System.Text;
using System.Xml.Serialization;
using App.Core;
using ProtoBuf;

namespace Magic.Game.Common.Profile
{
	[XmlType("TrackList")]
	[ObfuscatorSkipXmlType]
	[ProtoContract]
	public class TrackListClass
	{
		[ProtoMember(1)]
		[XmlAttribute]
		public string Encoded;

		[XmlAttribute]
		[ProtoMember(2)]
		public bool OnlineSaved;

		[XmlIgnore]
		private List<int> trackIds;

		/// <summary>
		/// Joins the ids with commas, e.g. [4, 9] gives "4,9", and passes the text through
		/// Global.EncodeUtf8ToBase64; LoadTracks reverses this.
		/// </summary>
		public override string ToString()
		{
			EnsureLoaded();
			StringBuilder stringBuilder = new StringBuilder();
			foreach (int item in trackIds)
			{
				if (stringBuilder.Length > 0)
				{
					stringBuilder.Append(",");
				}
				stringBuilder.Append(item);
			}
			string s = stringBuilder.ToString();
			return Global.EncodeUtf8ToBase64(s);
		}

		/// <summary>
		/// A duplicate id is refused with false and leaves OnlineSaved unchanged.
		/// </summary>
		public bool AddTrack(int id)
		{
			EnsureLoaded();
			if (!trackIds.Contains(id))
			{
				trackIds.Add(id);
				OnlineSaved = false;
				return true;
			}
			return false;
		}

		protected virtual void EnsureLoaded()
		{
			if (trackIds == null)
			{
				trackIds = LoadTracks();
			}
		}

		/// <summary>
		/// An empty Encoded gives an empty list. Each segment is parsed with -1 passed as the
		/// fallback for text that does not parse.
		/// </summary>
		protected virtual List<int> LoadTracks()
		{
			List<int> list = new List<int>();
			if (!string.IsNullOrEmpty(Encoded))
			{
				string text = Global.DecodeBase64ToUtf8(Encoded);
				string[] array = text.Split(',');
				foreach (string s in array)
				{
					list.Add(Global.ParseIntOrDefault(s, -1, 10));
				}
			}
			return list;
		}

		public bool HasTrack(int id)
		{
			EnsureLoaded();
			return trackIds.Contains(id);
		}

		public bool RemoveTrack(int id)
		{
			EnsureLoaded();
			if (trackIds.Contains(id))
			{
				trackIds.Remove(id);
				OnlineSaved = false;
				return true;
			}
			return false;
		}

		public void Save()
		{
			Encoded = ToString();
		}
	}
}
