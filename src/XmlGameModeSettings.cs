/*
 * The ordered game modes an edition offers and whether the parallel mode is added. XmlGameEdition
 * reads both.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using Magic.Game.Common.User;
using ProtoBuf;


[XmlType("GameModeSettings")]
[ProtoContract]
public class XmlGameModeSettings
{
	[XmlAttribute]
	[ProtoMember(1)]
	public bool ParallelMode;
	
	/// <summary>
	/// Each mode is written as a GameMode element inside the array element.
	/// </summary>
	[ProtoMember(2)]
	[XmlArray]
	[XmlArrayItem("GameMode")]
	public List<Magic.Game.Common.User.GameMode> GameModes = new List<Magic.Game.Common.User.GameMode>();
}
