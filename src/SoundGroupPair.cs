using System.Xml.Serialization;
using ProtoBuf;

/// <summary>The volume of one sound group in the user config (Id is the group's name, Value 0..1).</summary>
[ProtoContract]
[XmlType("SoundGroup")]
public class SoundGroupPair
{
	/// <summary>
	/// Protobuf field numbers. Keep them unchanged, or stored user configs will no longer
	/// deserialize into these fields.
	/// </summary>
	[ProtoMember(1)]
	[XmlAttribute]
	public string Id;

	[ProtoMember(2)]
	[XmlAttribute]
	public float Value;
}
