/*
 * Describes one app package: signing, build constants, bundle URLs, imported bundles, game
 * settings, platforms, preprocessing, product data, scenes and servers, all serialized as XML and
 * protobuf. GetBundles filters the imported bundles by deploy type and bundle level, then resolves
 * each one to its definition in the app configuration's bundles section.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using ProtoBuf;
using S = System;

[XmlType("Package")]
[ProtoContract]
public class XmlAppPackage
{
	/// <summary>
	/// Not serialized: XmlSerializer skips get-only properties and it has no protobuf tag. Reading
	/// it with a null GameSettings throws NullReferenceException.
	/// </summary>
	public string TemplateId
	{
		get
		{
			return GameSettings.PackageId;
		}
	}

	[ProtoMember(1)]
	public XmlAppAndroidSettings AndroidSettings;

	[ProtoMember(2)]
	[XmlArray]
	[XmlArrayItem("BuildConstant")]
	public XmlBuildConstant[] BuildConstants;

	[ProtoMember(3)]
	[XmlAttribute]
	public string BundleUrlLiveAndTest;

	[ProtoMember(4)]
	[XmlAttribute]
	public string BundleUrlDev;

	[XmlArray]
	[ProtoMember(5)]
	[XmlArrayItem("Bundle")]
	public XmlAppBundleImport[] Bundles;

	[ProtoMember(6)]
	public XmlGameSettingsBase GameSettings;

	[XmlArray]
	[XmlArrayItem("Platform")]
	[ProtoMember(7)]
	public MagicBuildTarget[] Platforms;

	[ProtoMember(8)]
	public XmlAppPreprocessing Preprocessing;

	[ProtoMember(9)]
	public string ProductIdentifier;

	[ProtoMember(10)]
	public string ProductName;

	[ProtoMember(11)]
	[XmlArray]
	[XmlArrayItem("Scene")]
	public XmlAppSceneImport[] Scenes;

	[XmlArrayItem("Server")]
	[ProtoMember(12)]
	[XmlArray]
	public XmlAppServer[] Servers;

	/// <summary>
	/// Always returns a new list, which is empty when Bundles is null. An import whose Id has no
	/// definition for the target is logged as a build error and left out instead of stopping the
	/// loop.
	/// </summary>
	public IEnumerable<XmlAppBundle> GetBundles(MagicBuildTarget buildTarget, S.Predicate<XmlAppBundleImport.DeployType> predicate, int bundleLevel)
	{
		List<XmlAppBundle> list = new List<XmlAppBundle>();
		if (Bundles == null)
		{
			return list;
		}
		XmlAppSectionBundles xmlAppSectionBundles = App.Configuration.AppConfig2.GetSection<XmlAppSectionBundles>();
		// An import is kept when the predicate accepts its resolved deploy type and its level is
		// at most bundleLevel. For example, with bundleLevel 1, imports at levels 0 and 1 pass and
		// one at level 2 is skipped.
		foreach (XmlAppBundleImport item in Bundles.Where((XmlAppBundleImport x) => predicate(x.GetDeployType(buildTarget)) && x.BundleLevel <= bundleLevel))
		{
			XmlAppBundle bundle = xmlAppSectionBundles.GetBundle(buildTarget, item.Id);
			if (bundle == null)
			{
				App.Core.Global.LogCategoryError(LogCat.BUILD, "bundle " + item.Id + " not defined in SectionBundles", null);
			}
			else
			{
				list.Add(bundle);
			}
		}
		return list;
	}
}
