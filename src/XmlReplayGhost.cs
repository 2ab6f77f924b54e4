using System.Xml.Serialization;
using ProtoBuf;

/// <summary>A ghost that the player chose by name for the multi ghost race (XmlGameUserConfig.MultiGhosts): the
/// player's name and the kind of race it is raced in.</summary>
[ProtoContract]
[XmlType("ReplayGhost")]
public class XmlReplayGhost
{
	[ProtoMember(1)]
	[XmlAttribute]
	public string Name;

	/// <summary>
	/// Stays UNDEFINED when the attribute is missing from the saved ghost.
	/// </summary>
	[ProtoMember(2)]
	[XmlAttribute]
	public ModeRace.GhostType GhostType = ModeRace.GhostType.UNDEFINED;
}
