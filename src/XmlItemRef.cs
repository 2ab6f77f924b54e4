/*
 * Refers to an XmlInAppItem by Id inside a bundle product.
 */
using System.Xml.Serialization;
using ProtoBuf;

[XmlType("ItemRef"), ProtoContract]
public class XmlItemRef
{
	[ProtoMember(1), XmlAttribute]
	public string Id;
}
