/*
 * Configuration section listing device models with their screen diagonals, and finding a device by
 * model.
 */
using System.Linq;
using System.Xml.Serialization;
using ProtoBuf;

[XmlType( "AppSectionDeviceHardware" )]
[ProtoContract( Name = "7" )]
public class XmlAppSectionDeviceHardware : XmlSection
{
	[XmlArray] [ProtoMember( 1 )] public XmlHardwareDevice[] Devices;

	public XmlHardwareDevice GetDevice( string model )
	{
		// Both sides are lowered so the match ignores case; returns null when no model matches.
		model = model.ToLower();
		return Devices.Where( pDeviceModel => pDeviceModel.Model.ToLower().Equals( model ) ).FirstOrDefault();
	}
}

[ProtoContract]
[XmlType( "Device" )]
public class XmlHardwareDevice
{
	[XmlAttribute]
	[ProtoMember( 1 )]
	public float Diagonal;

	[XmlAttribute]
	[ProtoMember( 2 )]
	public string Model;
}
