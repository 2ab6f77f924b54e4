using System.Xml.Serialization;
using ProtoBuf;

/// <summary>A level of a collectible achievement: its id (the level number), its place in the detail view and its medal icon.</summary>
[ProtoContract]
public class XmlAppAchievementLevel
{
	/// <summary>
	/// Protobuf member numbers are the stored keys; keep them when editing fields.
	/// </summary>
	[XmlAttribute]
	[ProtoMember(1)]
	public string Id;

	[XmlAttribute]
	[ProtoMember(2)]
	public int Index;

	[XmlAttribute]
	[ProtoMember(3)]
	public string Icon;
}
