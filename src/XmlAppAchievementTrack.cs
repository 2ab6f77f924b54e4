using System.Xml.Serialization;
using ProtoBuf;

/// <summary>A track shown on the achievements screen, by its game name.</summary>
[ProtoContract]
public class XmlAppAchievementTrack
{
	/// <summary>
	/// Protobuf key 1 and the attribute name fix the stored form.
	/// </summary>
	[XmlAttribute]
	[ProtoMember(1)]
	public string Name;
}
