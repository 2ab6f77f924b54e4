/*
 * An XML section listing consumable items, each with an Id and a Value.
 */
using System.Xml.Serialization;

[XmlType("Voucher")]
public class XmlInAppVoucher : XmlSection
{
	[XmlArray]
	public XmlInAppConsumableItem[] ConsumableItems;
}
