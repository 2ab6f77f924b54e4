/*
 * Pairs a dress id with a shirt texture id, as listed in the free avatar items.
 */
using System.Xml.Serialization;
using ProtoBuf;

[XmlType("Shirt")]
[ProtoContract]
public class XmlGameShirt
{
	[XmlAttribute]
	[ProtoMember(1)]
	public int DressId;

	[XmlAttribute]
	[ProtoMember(2)]
	public string TextureId;
}
