/*
 * Holds the achievement lists that XML or protobuf serialization fills; the lookups turn an
 * integer id into its decimal string and return the first entry whose Id equals it, or null when
 * none does.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using App.Core;
using ProtoBuf;

/// <summary>The achievements of the game (app config section): the triggered ones with the value that awards them,
/// the collectibles per weather, the levels of a collectible, the tournament medals and the tracks.</summary>
[XmlType("AppSectionAchievements")]
[ProtoContract]
public class XmlAppSectionAchievements : XmlSection
{
	[XmlArray]
	[XmlArrayItem("Triggered")]
	[ProtoMember(1)]
	public List<XmlAppTriggeredAchievement> Triggered = new List<XmlAppTriggeredAchievement>();

	[XmlArray]
	[XmlArrayItem("Collectible")]
	[ProtoMember(2)]
	public List<XmlAppCollectibleAchievement> Collectibles = new List<XmlAppCollectibleAchievement>();

	[XmlArray]
	[XmlArrayItem("Level")]
	[ProtoMember(3)]
	public List<XmlAppAchievementLevel> Levels = new List<XmlAppAchievementLevel>();

	[XmlArray]
	[XmlArrayItem("Tournament")]
	[ProtoMember(4)]
	public List<XmlAppTournamentAchievement> Tournaments = new List<XmlAppTournamentAchievement>();

	[XmlArray]
	[XmlArrayItem("Track")]
	[ProtoMember(5)]
	public List<XmlAppAchievementTrack> Tracks = new List<XmlAppAchievementTrack>();

	public List<XmlAppTriggeredAchievement> GetAllTriggered()
	{
		// Hands out the list itself, not a copy, so a caller's change alters the section.
		return Triggered;
	}

	public XmlAppTriggeredAchievement GetTriggered(int id)
	{
		// Ids are stored as strings, so id 7 looks for "7" and a stored "07" never matches.
		string key = id.ToString();
		return Triggered.FirstOrDefault(entry => entry.Id == key);
	}

	public XmlAppCollectibleAchievement GetCollectible(int id, int weather)
	{
		string key = id.ToString();
		// Id and weather must both match; among duplicates the earlier entry wins.
		return Collectibles.FirstOrDefault(entry => entry.Id == key && entry.Weather == weather);
	}

	public XmlAppTournamentAchievement GetTournament(int id)
	{
		string key = id.ToString();
		return Tournaments.FirstOrDefault(entry => entry.Id == key);
	}
}
