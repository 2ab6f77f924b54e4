/*
 * Health point settings for the ski named by Id: a maximum, per-crash, per-credit and per-hour
 * amounts, and a threshold. All are stored as XML attributes and protobuf fields.
 */
using System.Xml.Serialization;
using ProtoBuf;

[ProtoContract]
public class XmlEconomySki
{
	[XmlAttribute]
	[ProtoMember(1)]
	public int HealthPointsMax;

	[XmlAttribute]
	[ProtoMember(2)]
	public int HealthPointsPerCrash;

	[XmlAttribute]
	[ProtoMember(3)]
	public int HealthPointsPerCredit;

	[XmlAttribute]
	[ProtoMember(4)]
	public int HealthPointsPerHour;

	[XmlAttribute]
	[ProtoMember(5)]
	public int HealthPointsThreshold;

	[XmlAttribute]
	[ProtoMember(6)]
	public string Id;
}
