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

	/// <summary>The rate-app prompt's counters (RateAppManager).</summary>
	[ProtoMember(10)]
	public XmlRateDialog RateDialog = new XmlRateDialog();
}
