using System.Xml.Serialization;
using ProtoBuf;

/// <summary>An achievement awarded by a trigger class (Class, an AchievementTri) when the watched value reaches TriggerAtValue.</summary>
[ProtoContract]
public class XmlAppTriggeredAchievement
{
	/// <summary>
	/// Text, looked up by GetTriggered with the int id's decimal form.
	/// </summary>
	[XmlAttribute]
	[ProtoMember(1)]
	public string Id;

	[XmlAttribute]
	[ProtoMember(2)]
	public string Name;

	[XmlAttribute]
	[ProtoMember(3)]
	public string Class;

	[XmlAttribute]
	[ProtoMember(4)]
	public string Icon;

	[XmlAttribute]
	[ProtoMember(5)]
	public int TriggerAtValue;
}
