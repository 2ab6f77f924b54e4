using System.Collections.Generic;
using System.Xml.Serialization;
using ProtoBuf;
using Magic.Game.Common.User;

/// <summary>The ski game's user settings: the loading hints already seen.</summary>
[ProtoContract]
[XmlType("GameUserConfig")]
public class XmlGameUserConfig : XmlUserConfig
{
	[ProtoMember(1)]
	[XmlAttribute]
	public string LastLoadingHint;

	[ProtoMember(2)]
	[XmlArray]
	public List<string> SeenLoadingHints = new List<string>();

	/// <summary>The graphics effects (radial blur, skier particles) are on; the options turn them off on slow devices.</summary>
	[ProtoMember(3, IsRequired = true)]
	[XmlAttribute]
	public bool GraphicsFx = true;

	/// <summary>The race camera shakes with the skier's speed.</summary>
	[ProtoMember(4, IsRequired = true)]
	[XmlAttribute]
	public bool CamJitter = true;

	/// <summary>The rate-app prompt's counters (RateAppManager).</summary>
	[ProtoMember(10)]
	public XmlRateDialog RateDialog = new XmlRateDialog();

	/// <summary>The player's race time summed over all races (milliseconds), reported to the analytics.</summary>
	[ProtoMember(11)]
	[XmlAttribute]
	public long TotalRaceTime;
	/// <summary>The hints of the user interface already shown.</summary>
	[ProtoMember(12)]
	[XmlArray]
	public List<UiHintPair> UiHints = new List<UiHintPair>();

	/// <summary>The licence agreement was accepted (the main menu asks for it until then).</summary>
	[ProtoMember(13)]
	[XmlAttribute]
	public bool AcceptedLicense;

	/// <summary>The track that the track selection activated last.</summary>
	[ProtoMember(14)]
	[XmlAttribute]
	public string LastActivatedTrack = string.Empty;

	/// <summary>The player chose a location (the location screen is not asked again).</summary>
	[ProtoMember(15)]
	[XmlAttribute]
	public bool LocationChosen;

	/// <summary>How often the main menu was shown (-1: not counted).</summary>
	[ProtoMember(16)]
	[XmlAttribute]
	public int MainMenuVisits = -1;

	/// <summary>The race shows the control hint (until the player has raced with it).</summary>
	[ProtoMember(17, IsRequired = true)]
	[XmlAttribute]
	public bool ShowControlHint = true;

	/// <summary>The device vibrates on crashes.</summary>
	[ProtoMember(18, IsRequired = true)]
	[XmlAttribute]
	public bool Vibration = true;

	/// <summary>The group of tracks that the track selection shows (world cup, championship, a mini mode's).</summary>
	[ProtoMember(19)]
	[XmlAttribute]
	public TrackGroup TrackGroup;

	/// <summary>The mini mode chosen in the mode selection.</summary>
	[ProtoMember(20)]
	[XmlAttribute]
	public GameMode SelectedMiniMode;

	/// <summary>The chosen track type is a parallel race (a mini mode of its own).</summary>
	[ProtoMember(21)]
	[XmlAttribute]
	public bool TrackTypeIsParallel;

	/// <summary>The ghost of the race is shown (single ghost mode).</summary>
	[ProtoMember(61, IsRequired = true)]
	[XmlAttribute]
	public bool ShowGhost = true;

	/// <summary>Several ghosts race along (multi ghost mode) instead of one.</summary>
	[ProtoMember(62)]
	[XmlAttribute]
	public bool MultiGhost;

	/// <summary>The multi ghosts are the ones the player chose by name (MultiGhosts), not picked by the server.</summary>
	[ProtoMember(63)]
	[XmlAttribute]
	public bool MultiModeManual;

	/// <summary>The ghosts the player chose by name, each for its kind of race.</summary>
	[ProtoMember(64)]
	[XmlArray]
	public List<XmlReplayGhost> MultiGhosts = new List<XmlReplayGhost>();

	/// <summary>The single ghost mode (a GhostData.GhostModes name) and its parameter (a player's name).</summary>
	[ProtoMember(65)]
	[XmlAttribute]
	public string GhostMode;

	[ProtoMember(66)]
	[XmlAttribute]
	public string GhostParam;

	/// <summary>The race camera is the first person one.</summary>
	[ProtoMember(67)]
	[XmlAttribute]
	public bool FirstPerson;

	/// <summary>The settings sent with the race's tracking events.</summary>
	public Dictionary<string, string> GetTrackingParameters()
	{
		Dictionary<string, string> parameters = new Dictionary<string, string>();
		parameters.Add("camera", FirstPerson ? "firstperson" : "thirdperson");
		parameters.Add("ghost", MultiGhost ? "multi" : ShowGhost ? "single" : "none");
		parameters.Add("vibration", Vibration ? "on" : "off");
		return parameters;
	}
}
