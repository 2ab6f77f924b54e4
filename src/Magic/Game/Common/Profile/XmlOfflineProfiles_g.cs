/*
 * Serializable root of the offline profile store: per-nickname profiles plus a DefaultProfile that
 * OfflineProfileManager clones for new nicknames.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using App.Core;
using ProtoBuf;

namespace Magic.Game.Common.Profile
{
	[XmlType("OfflineProfiles")]
	[ProtoContract(Name = "k")]
	public class XmlOfflineProfiles : XmlSection
	{
		[ProtoMember(2)]
		public XmlOfflineProfile DefaultProfile;

		[ProtoMember(1)]
		public List<XmlOfflineProfile> ProfilList = new List<XmlOfflineProfile>();
	}
}
