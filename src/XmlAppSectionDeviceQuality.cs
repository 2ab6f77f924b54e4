/*
 * Configuration section that picks a quality setting for a device, either by exact model name or
 * by matching its CPU name and resolution, or its clock speed, against an ordered list of specs.
 */
using System.Linq;
using System.Xml.Serialization;
using ProtoBuf;

[XmlType( "AppSectionDeviceQuality" )]
[ProtoContract( Name = "8" )]
public class XmlAppSectionDeviceQuality : XmlSection
{
	[XmlArray]
	[ProtoMember( 1 )]
	public XmlAppQualityByDevice[] Devices;

	[XmlArray]
	[ProtoMember( 2 )]
	public XmlAppQualityBySpecs[] Specs;

	public XmlAppQuality GetQualityByDevice( string model )
	{
		if ( Devices == null )
		{
			return null;
		}

		model = model.ToLower();
		return Devices.Where( pDeviceModel => pDeviceModel.Model.ToLower().Equals( model ) ).Select( pDevice => pDevice.Quality ).FirstOrDefault();
	}

	public XmlAppQuality GetQualityBySpecs( string cpu, int cpufreq, int width, int height )
	{
		if ( Specs == null )
		{
			return null;
		}

		// Compared as total pixel count, so 1080x1920 and 1920x1080 both give 2073600.
		int resolution = width * height;
		XmlAppQuality result = null;

		// Specs are tried in order and the loop stops at the first match, so result is still null
		// when set and the Level comparisons always take that first match.
		foreach ( XmlAppQualityBySpecs specs in Specs )
		{
			int specResolution = specs.Width * specs.Height;

			// A CPU-name match also needs the spec's pixel count to be at most the device's: a
			// 1280x720 spec (921600) matches a 1920x1080 device (2073600).
			if ( !string.IsNullOrEmpty( specs.Cpu ) && specs.Cpu.Equals( cpu ) && specResolution <= resolution )
			{
				if ( result == null || specs.Quality.Level < result.Level )
				{
					result = specs.Quality;
				}

				break;
			}

			// A frequency match needs both clocks positive and the device faster than the spec, so
			// a spec with CpuFreq 0 never matches this way.
			if ( specs.CpuFreq > 0 && cpufreq > 0 && specs.CpuFreq < cpufreq )
			{
				if ( result == null || specs.Quality.Level > result.Level )
				{
					result = specs.Quality;
				}

				break;
			}
		}

		return result;
	}
}

[ProtoContract]
[XmlType( "Quality" )]
public class XmlAppQuality
{
	/// <summary>
	/// -1 is kept when the attribute is absent.
	/// </summary>
	[XmlAttribute] [ProtoMember( 1 )] public int FpsLimit = -1;

	[XmlAttribute] [ProtoMember( 2 )] public int Level;
}

[ProtoContract]
[XmlType( "Device" )]
public class XmlAppQualityByDevice
{
	[XmlAttribute]
	[ProtoMember( 1 )]
	public string Model;

	[ProtoMember( 2 )]
	public XmlAppQuality Quality;
}

[XmlType( "Spec" )]
[ProtoContract]
public class XmlAppQualityBySpecs
{
	[XmlAttribute]
	[ProtoMember( 1 )]
	public string Cpu;

	[XmlAttribute]
	[ProtoMember( 2 )]
	public int CpuFreq;

	[XmlAttribute]
	[ProtoMember( 3 )]
	public string Gfx;

	[XmlAttribute]
	[ProtoMember( 4 )]
	public int Height;

	[ProtoMember( 5 )]
	public XmlAppQuality Quality;

	[XmlAttribute]
	[ProtoMember( 6 )]
	public int Width;
}
