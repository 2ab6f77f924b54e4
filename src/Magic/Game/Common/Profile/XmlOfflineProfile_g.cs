/*
 * Holds one nickname's offline data, its achievements and a received flag. A profile named
 * "DefaultUser" counts as the default one, which OfflineProfileManager can claim and rename.
 */
using System.Xml.Serialization;
using App.Core;
using ProtoBuf;

namespace Magic.Game.Common.Profile
{
	[XmlType("OfflineProfile")]
	[ProtoContract]
	public class XmlOfflineProfile
	{
		[ProtoMember(1)]
		public XmlAchievements Achievements = new XmlAchievements();

		[ProtoMember(2)]
		public string Nickname;

		[ProtoMember(3)]
		public bool ReceivedAchievements;

		public XmlOfflineProfile()
		{
		}

		public XmlOfflineProfile(string nickname)
		{
			Nickname = nickname;
		}

		[XmlIgnore]
		public bool IsDefaultProfile
		{
			get
			{
				return Nickname == "DefaultUser";
			}
		}
	}
}
