/*
 * A shop item for XML and protobuf. Requires holds comma-separated item ids that GetRequiredItems
 * resolves.
 */
using System.Xml.Serialization;
using ProtoBuf;

[ProtoContract, XmlType("Item")]
public class XmlInAppItem
{
	[ProtoMember(1), XmlAttribute]
	public string Id;

	[ProtoMember(2), XmlAttribute]
	public string Image = string.Empty;

	[ProtoMember(3), XmlAttribute]
	public XmlInAppProduct.InAppType Type;

	[ProtoMember(4), XmlAttribute]
	public string Requires = string.Empty;

	[ProtoMember(5), XmlAttribute]
	public bool HideInShop;
}
