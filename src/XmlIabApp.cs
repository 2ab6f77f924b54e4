/*
 * One application's in-app catalogue, keyed by Id and serialised both to XML and to protobuf with
 * fixed member numbers.
 */
using System.Xml.Serialization;
using ProtoBuf;

[ProtoContract, XmlType("App")]
public class XmlIabApp
{
	[ProtoMember(1), XmlAttribute]
	public string Id;

	[ProtoMember(4), XmlAttribute]
	public string FbUrl;

	[ProtoMember(3), XmlArray]
	public XmlInAppItem[] Items;

	[ProtoMember(2), XmlArray]
	public XmlInAppProduct[] Products;
}
