using System.Xml.Serialization;
using ProtoBuf;

/// <summary>A tournament medal of a track; the lower Ranking is the better medal.</summary>
[ProtoContract]
public class XmlAppTournamentAchievement
{
	/// <summary>
	/// Matched as text against the decimal id in GetTournament.
	/// </summary>
	[XmlAttribute]
	[ProtoMember(1)]
	public string Id;

	[XmlAttribute]
	[ProtoMember(2)]
	public int Ranking;

	[XmlAttribute]
	[ProtoMember(3)]
	public string Icon;
}
