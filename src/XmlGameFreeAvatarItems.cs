/*
 * Avatar item defaults for an edition: the default dress and shirt texture, a shirt list, and a
 * count for each item kind. Every count defaults to 1.
 */
using System.Xml.Serialization;
using Magic.Game.Common.User;
using ProtoBuf;

[XmlType("FreeAvatarItems")]
[ProtoContract]
public class XmlGameFreeAvatarItems
{
	/// <summary>
	/// IsRequired makes protobuf always write this value. A 0 therefore round-trips as 0 instead of
	/// being skipped and leaving the -1 initializer in place.
	/// </summary>
	[XmlAttribute]
	[ProtoMember(1, IsRequired = true)]
	public int DefaultDressId = -1;

	[XmlAttribute]
	[ProtoMember(2)]
	public string DefaultShirtTextureId;

	/// <summary>
	/// Each entry is written as a Shirt element, after XmlGameShirt's XML type name.
	/// </summary>
	[XmlArray]
	[ProtoMember(3)]
	public XmlGameShirt[] Shirts;

	[XmlAttribute]
	[ProtoMember(4)]
	public int DressCount = 1;

	[XmlAttribute]
	[ProtoMember(5)]
	public int HelmetCount = 1;

	[XmlAttribute]
	[ProtoMember(6)]
	public int BootsCount = 1;

	[XmlAttribute]
	[ProtoMember(7)]
	public int GlovesCount = 1;

	[XmlAttribute]
	[ProtoMember(8)]
	public int SkisCount = 1;

	[XmlAttribute]
	[ProtoMember(9)]
	public int BindingsCount = 1;

	[XmlAttribute]
	[ProtoMember(10)]
	public int GenderCount = 1;

	[XmlAttribute]
	[ProtoMember(11)]
	public int SkinToneCount = 1;

}
