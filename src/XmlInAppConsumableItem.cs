/*
 * An XML-only record pairing an item Id with a string Value.
 */
using System.Xml.Serialization;

[XmlType("Item")]
public class XmlInAppConsumableItem
{
	[XmlAttribute]
	public string Id;

	[XmlAttribute]
	public string Value;
}
