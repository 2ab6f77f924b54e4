/*
 * Configuration section holding a list of dependency names, read from XML or protobuf.
 */
using System.Xml.Serialization;
using ProtoBuf;

[ProtoContract( Name = "6" )]
[XmlType( "AppSectionDependencies" )]
public class XmlAppSectionDependencies : XmlSection
{
	[XmlArray]
	[XmlArrayItem( "Dependency" )]
	[ProtoMember( 1 )]
	public string[] Dependencies;
}// class XmlAppSectionDependencies
