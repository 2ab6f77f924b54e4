/*
 * Base type of every configuration section; XmlSerializer maps the xsi:noNamespaceSchemaLocation
 * attribute onto its field.
 */
using System.Xml.Serialization;

[XmlType( "Section" )]
public class XmlSection
{
	[XmlAttribute( "noNamespaceSchemaLocation", Namespace = "http://www.w3.org/2001/XMLSchema-instance" )]
	public string IgnoreThisSchemaLocation;
}
