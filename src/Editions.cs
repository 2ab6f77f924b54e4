/*
 * Declares serializable configuration records: game-wide service identifiers and restriction
 * strings, a project option naming an edition, and a project section with a startup edition and an
 * override toggle. The XmlAttribute fields place each value as an attribute of a single element.
 * Of these classes, only the game settings and the project section define protobuf wire tags.
 */
#pragma warning disable 414
using System.Xml.Schema;
using System.Xml.Serialization;
using Magic.Game.Common.User;
using ProtoBuf;
using System.Xml;

[XmlType("GameSettings")]
[XmlDynamicType]
[ProtoContract]
public class XmlGameSettings : XmlGameSettingsBase {
	[ProtoMember(1)]
	[XmlAttribute]
	public string AdMobId = string.Empty;
	[ProtoMember(2)]
	[XmlAttribute]
	public string FbAppId = string.Empty;
	[ProtoMember(3)]
	[XmlAttribute]
	public string FlurryId = string.Empty;
	[ProtoMember(4)]
	[XmlAttribute]
	public string GameId;
	[ProtoMember(5)]
	[XmlAttribute]
	public string HasOffersAdvertiserId;
	[ProtoMember(6)]
	[XmlAttribute]
	public string HasOffersKey;
	[ProtoMember(7)]
	[XmlAttribute]
	public string InAppBillingId;
	[ProtoMember(8)]
	[XmlAttribute]
	public string PushMessageId = string.Empty;
	/// <summary>
	/// Like several fields here, it defaults to empty rather than null, so readers need no null
	/// check when the XML attribute is absent.
	/// </summary>
	[ProtoMember(9)]
	[XmlAttribute]
	public string RestrictedCountries = string.Empty;
}

[XmlType("ProjectOptionsGame")]
public class XmlProjectOptionsGame : XmlSection {
	[XmlAttribute]
	public string Edition;
}

[XmlType("ProjectSectionGame")]
[ProtoContract(Name = @"c")]
public class XmlProjectSectionGame : XmlSection {
	[ProtoMember(1)]
	[XmlAttribute]
	public string BsStartupEdition;
	[ProtoMember(2)]
	[XmlAttribute]
	public bool BsToggleOverrideEdition;
}
