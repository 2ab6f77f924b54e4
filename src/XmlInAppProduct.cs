/*
 * A product for XML and protobuf. Bundle products point to other products and items by Id through
 * ProductRefs and ItemRefs.
 */
using System;
using System.Xml.Serialization;
using ProtoBuf;

[XmlType("Product"), ProtoContract]
public class XmlInAppProduct
{
	[ProtoMember(1), XmlAttribute]
	public string Id;

	[ProtoMember(2), XmlAttribute]
	public XmlInAppProduct.InAppType Type;

	[ProtoMember(4), XmlAttribute]
	public string Image = string.Empty;

	[ProtoMember(3), XmlArray]
	public XmlProductRef[] ProductRefs;

	[ProtoMember(5), XmlArray]
	public XmlItemRef[] ItemRefs;

	[ProtoMember(6), XmlAttribute]
	public string FbObjectId = string.Empty;

	[ProtoMember(7), XmlAttribute]
	public string Alias = string.Empty;

	/// <summary>
	/// Reordering these members changes their numeric values, which protobuf stores on the wire.
	/// </summary>
	public enum InAppType
	{
		NON_CONSUMABLE,
		CONSUMABLE,
		BUNDLE_NON_CONSUMABLE
	}
}
