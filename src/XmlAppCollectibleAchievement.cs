using System.Xml.Serialization;
using ProtoBuf;

/// <summary>A collectible achievement of one weather; its levels are the section's Levels.</summary>
[ProtoContract]
public class XmlAppCollectibleAchievement
{
	[XmlAttribute]
	[ProtoMember(1)]
	public string Id;

	/// <summary>
	/// Id and Weather together are what GetCollectible matches on.
	/// </summary>
	[XmlAttribute]
	[ProtoMember(2)]
	public int Weather;

	[XmlAttribute]
	[ProtoMember(3)]
	public string Icon;
}
