/*
 * The economy section of the config, serialized as XML and protobuf. It holds per-ski and per-item
 * lists plus scalar tuning values.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using Magic.Game.Common.User;
using ProtoBuf;
using AdGeometry;

[ProtoContract(Name = "n")]
[XmlType("Economy")]
public class XmlEconomy : XmlSection
{
	/// <summary>
	/// In XML this becomes a Skis element with one Ski child per entry. Items below follows the
	/// same pattern.
	/// </summary>
	[XmlArray("Skis")]
    [XmlArrayItem("Ski")]
    [ProtoMember(1)]
    public List<XmlEconomySki> Skis = new List<XmlEconomySki>();

    [ProtoMember(2)]
    [XmlArray("Items")]
    [XmlArrayItem("Item")]
    public List<XmlEconomyItem> Items = new List<XmlEconomyItem>();

    [XmlAttribute]
    [ProtoMember(3)]
    public int StopFriction;

    /// <summary>
    /// This member has no XmlAttribute, so in XML it is written as a child element.
    /// </summary>
    [ProtoMember(4)]
    public ItemCounts InitialInventory;

    [XmlAttribute]
    [ProtoMember(5)]
    public int SponsoredRankPercentage;

    [XmlAttribute]
    [ProtoMember(6)]
    public double FinishGiftKm0;

    [XmlAttribute]
    [ProtoMember(7)]
    public double FinishGiftDecay;

    [XmlAttribute]
    [ProtoMember(8)]
    public int StartFriction;
}
