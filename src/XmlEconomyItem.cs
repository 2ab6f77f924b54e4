/*
 * An item id with its credits and level, stored as XML attributes and protobuf fields.
 */
using System.Xml.Serialization;
using ProtoBuf;

[ProtoContract]
public class XmlEconomyItem
{
	[XmlAttribute]
	[ProtoMember(1)]
	public string Id;

	[XmlAttribute]
	[ProtoMember(2)]
	public int Credits;

	[XmlAttribute]
	[ProtoMember(3)]
	public int Level;
}
