using System.Xml.Serialization;
using ProtoBuf;

/// <summary>An ad texture that an edition replaces for a location or for players of a country.</summary>
[ProtoContract]
[XmlType("AdOverride")]
public class XmlAppAdOverride
{
	/// <summary>
	/// Keys 1–4 are the protobuf wire keys; renumbering breaks stored data.
	/// </summary>
	[ProtoMember(1)]
	[XmlAttribute]
	public string CountryFromIp;

	[ProtoMember(2)]
	[XmlAttribute]
	public int LocationId;

	[ProtoMember(3)]
	[XmlAttribute]
	public string PathOriginal;

	[ProtoMember(4)]
	[XmlAttribute]
	public string PathOverride;
}
