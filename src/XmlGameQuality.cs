using System.Xml.Serialization;
using ProtoBuf;

/// <summary>The ski game's quality of a device: besides the level, whether the low materials are used (1), not (0) or
/// left to the level (-1); the options start the graphics effects off so.</summary>
[ProtoContract]
[XmlType("GameQuality")]
public class XmlGameQuality : XmlAppQuality
{
	/// <summary>
	/// A file without this attribute keeps -1, which leaves the choice to the level.
	/// </summary>
	[XmlAttribute]
	[ProtoMember(1)]
	public int UseLowMaterial = -1;
}
