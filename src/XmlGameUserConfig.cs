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
	[ProtoMember(3)]
	[XmlAttribute]
	public bool GraphicsFx = true;

	/// <summary>The race camera shakes with the skier's speed.</summary>
	[ProtoMember(4)]
	[XmlAttribute]
	public bool CamJitter = true;

	/// <summary>The rate-app prompt's counters (RateAppManager).</summary>
	[ProtoMember(10)]
	public XmlRateDialog RateDialog = new XmlRateDialog();

	/// <summary>The player's race time summed over all races (milliseconds), reported to the analytics.</summary>
	[ProtoMember(11)]
	[XmlAttribute]
	public long TotalRaceTime;
}
