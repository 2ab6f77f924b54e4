/*
 * Stores a player's login and social-network data and a location that the Location getter keeps
 * valid for the current edition.
 */
using System;
using System.Linq;
using System.Xml.Serialization;
using App.Core;
using ProtoBuf;
using UnityEngine;

namespace Magic.Game.Common.Profile
{
	[ProtoContract]
	[XmlType("Player")]
	public class XmlPlayer
	{
		public const int DEFAULT_LOCATION = 1;

		[XmlAttribute]
		[ProtoMember(2)]
		public string Nickname;

		[ProtoMember(3)]
		[XmlAttribute]
		public bool OnlineSaved;

		[XmlAttribute]
		[ProtoMember(4)]
		public string Password;

		[XmlAttribute]
		[ProtoMember(5)]
		public string SocialId;

		[XmlAttribute]
		[ProtoMember(6)]
		public string SocialName;

		[ProtoMember(8)]
		[XmlAttribute]
		public bool ShowAgb;

		[ProtoMember(7)]
		[XmlAttribute]
		public int SocialNetworkType = -1;

		[XmlElement("Location")]
		[ProtoMember(1, IsRequired = true)]
		public int RawLocation = -1;

		/// <summary>
		/// Reading corrects RawLocation. A value matching no location id of the edition is replaced
		/// by a random one, and with no locations it becomes 1; either change clears OnlineSaved.
		/// The index is Round(NextDouble * (n - 1)), so with 3 locations indexes 0, 1 and 2 take
		/// ranges of width 0.5, 1 and 0.5. The setter stores anything, and the next read corrects
		/// it.
		/// </summary>
		[XmlIgnore]
		public int Location
		{
			get
			{
				XmlAppLocation[] locations = State.Get<GameArgumentsBase>().Edition.Locations;
				if (locations.Length > 0)
				{
					if (!locations.Any((location) => location.Id == RawLocation))
					{
						System.Random random = new System.Random();
						int num = (int)Mathf.Round((float)random.NextDouble() * (float)(locations.Length - 1));
						RawLocation = locations[num].Id;
						OnlineSaved = false;
					}
				}
				else if (RawLocation != 1)
				{
					OnlineSaved = false;
					RawLocation = 1;
				}
				return RawLocation;
			}
			set
			{
				RawLocation = value;
			}
		}
	}
}
