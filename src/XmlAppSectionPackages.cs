/*
 * Configuration section listing package templates per platform.
 */
using System.Linq;
using System.Xml.Serialization;
using App.Core;
using ProtoBuf;

[ProtoContract( Name = "5" )]
[XmlType( "AppSectionPackages" )]
public class XmlAppSectionPackages : XmlSection
{
	[XmlArray]
	[ProtoMember( 1 )]
	public XmlAppPackage[] Packages;

	public XmlAppPackage GetPackageTemplate( MagicBuildTarget buildTarget, string packageId )
	{
		// Drops the last dot-separated part before matching TemplateId: "game.main.free" is looked
		// up as "game.main", while an id with no dot, or only a leading dot, is used unchanged.
		int indexOfLastPart = packageId.LastIndexOf( '.' );
		if ( indexOfLastPart > 0 )
		{
			packageId = packageId.Remove( indexOfLastPart );
		}

		return Packages.Where( pPackage => BuildTargetExtensions.Contains( pPackage.Platforms, buildTarget ) && pPackage.TemplateId.Equals( packageId ) ).FirstOrDefault();
	}
}
