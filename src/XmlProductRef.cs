/*
 * Refers to another XmlInAppProduct by Id inside a bundle product.
 */
using System.Xml.Serialization;
using ProtoBuf;

[ProtoContract, XmlType("ProductRef")]
public class XmlProductRef
{
	[ProtoMember(1), XmlAttribute]
	public string Id;
}
