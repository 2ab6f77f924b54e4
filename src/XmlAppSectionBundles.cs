/*
 * Configuration section describing bundles, each either a scene bundle or an asset bundle,
 * readable from XML and from protobuf. XML tells the subtypes apart by element name, SceneBundle
 * or AssetBundle, and protobuf by the ProtoInclude tags 4 and 5 on the base class. Lookups pick a
 * bundle by id and build target, and a scene import by scene id.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using App.Core;
using ProtoBuf;

[XmlType( "AppSectionBundles" )]
[ProtoContract( Name = "3" )]
public class XmlAppSectionBundles : XmlSection
{
	[XmlArray]
	[XmlArrayItem( typeof( XmlAppSceneBundle ), ElementName = "SceneBundle" )]
	[XmlArrayItem( typeof( XmlAppAssetBundle ), ElementName = "AssetBundle" )]
	[ProtoMember( 1 )]
	public XmlAppBundle[] Bundles;

	public XmlAppBundle GetBundle( MagicBuildTarget buildTarget, string bundleId )
	{
		// Returns the first bundle whose Id matches and that supports the target, or null; OfType
		// also skips null array items.
		return Bundles.OfType<XmlAppBundle>().Where( pBundle => pBundle.Id.Equals( bundleId ) && pBundle.IsPlatformSupported( buildTarget ) ).FirstOrDefault();
	}
}// class XmlAppSectionBundles

[ProtoInclude( 4, typeof( XmlAppSceneBundle ) )]
[ProtoInclude( 5, typeof( XmlAppAssetBundle ) )]
[ProtoContract]
public abstract class XmlAppBundle
{
	[XmlAttribute( "Dependency" )]
	[ProtoMember( 1 )]
	public string Dependency;

	/// <summary>
	/// Never read from or written to XML or protobuf.
	/// </summary>
	[XmlIgnore]
	public List<XmlAppBundle> Dependents;

	[XmlAttribute]
	[ProtoMember( 2 )]
	public string Id;

	[XmlArray]
	[XmlArrayItem( "Platform" )]
	[ProtoMember( 3 )]
	public MagicBuildTarget[] Platforms;

	public bool IsPlatformSupported( MagicBuildTarget buildTarget )
	{
		// A bundle without a Platforms list supports every target.
		return Platforms == null || BuildTargetExtensions.Contains( Platforms, buildTarget );
	}
}

[ProtoContract]
[XmlType( "SceneBundle" )]
public class XmlAppSceneBundle : XmlAppBundle
{
	[XmlArray]
	[XmlArrayItem( ElementName = "Scene" )]
	[ProtoMember( 1 )]
	public XmlAppSceneImport[] Scenes;

	public XmlAppSceneImport GetSceneImport( string sceneId )
	{
		// Matches against GetSceneId, so an import without an Id attribute is found by its
		// resource path.
		return Scenes.Where( pScene => pScene.GetSceneId().Equals( sceneId ) ).FirstOrDefault();
	}
}

[ProtoContract]
public class XmlAppAssetBundleDirectory
{
	[XmlText]
	[ProtoMember( 1 )]
	public string Directory;

	[XmlAttribute]
	[ProtoMember( 2 )]
	public bool NoSubdirectories;
}

[XmlType( "AssetBundle" )]
[ProtoContract]
public class XmlAppAssetBundle : XmlAppBundle
{
	[XmlArray( "Files" )]
	[XmlArrayItem( "Directory" )]
	[ProtoMember( 1 )]
	public XmlAppAssetBundleDirectory[] Directories;
}

[ProtoContract]
public class XmlAppSceneImport
{
	[XmlText]
	[ProtoMember( 1 )]
	public string ResourcePath;

	[XmlAttribute( "Id" )]
	[ProtoMember( 2 )]
	public string SceneId;

	/// <summary>
	/// Returns the text after the last '/': "Scenes/Levels/Intro" gives "Intro", and a path without
	/// a slash comes back whole.
	/// </summary>
	public string GetResourceId()
	{
		string path = GetResourcePath();
		int indexOfSlash = path.LastIndexOf( '/' );
		if ( indexOfSlash < 0 )
		{
			return path;
		}

		return path.Substring( indexOfSlash + 1 );
	}

	public string GetResourcePath()
	{
		// ResourcePath and SceneId fall back to each other, so either one alone is enough.
		return ResourcePath ?? SceneId;
	}

	public string GetSceneId()
	{
		return SceneId ?? ResourcePath;
	}
}
