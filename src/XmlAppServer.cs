/*
 * A server entry, with its ServerType as an attribute and its URL list as the element's text.
 */
using System.Xml.Serialization;
using ProtoBuf;
using S = System;

[ProtoContract]
[XmlType("Server")]
public class XmlAppServer
{
	[XmlAttribute]
	[ProtoMember(1)]
	public ServerType Type;

	[XmlText]
	[ProtoMember(2)]
	public string UrlList;
}
