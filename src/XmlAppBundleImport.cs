/*
 * Imports one bundle into a package by Id, which is the element's text, with a deploy type and a
 * bundle level as attributes. The actual bundle definition is looked up by Id and build target in
 * the bundles section of the app configuration.
 */
using System.Xml.Serialization;
using ProtoBuf;
using S = System;

[ProtoContract]
public class XmlAppBundleImport
{
	public enum DeployType
	{
		DEFAULT,
		PRECACHED,
		ONDEMAND,
		LOCALFILE
	}

	[XmlAttribute("BundleLevel")]
	[ProtoMember(3)]
	public int BundleLevel;

	[XmlText]
	[ProtoMember(1)]
	public string Id;

	[ProtoMember(2)]
	[XmlAttribute("DeployType")]
	public DeployType Type;

	public XmlAppBundle GetBundle(MagicBuildTarget buildTarget)
	{
		XmlAppSectionBundles xmlAppSectionBundles = App.Configuration.AppConfig2.GetSection<XmlAppSectionBundles>();
		return xmlAppSectionBundles.GetBundle(buildTarget, Id);
	}

	/// <summary>
	/// An explicit type other than DEFAULT always wins. For DEFAULT, NoTarget and WebPlayerStreamed
	/// give ONDEMAND, the three standalone desktop targets give LOCALFILE, and every other target
	/// gives PRECACHED.
	/// </summary>
	public DeployType GetDeployType(MagicBuildTarget buildTarget)
	{
		if (Type != DeployType.DEFAULT)
		{
			return Type;
		}
		if (buildTarget == MagicBuildTarget.NoTarget || buildTarget == MagicBuildTarget.WebPlayerStreamed)
		{
			return DeployType.ONDEMAND;
		}
		if (buildTarget == MagicBuildTarget.StandaloneWindows || buildTarget == MagicBuildTarget.StandaloneOSXIntel || buildTarget == MagicBuildTarget.StandaloneLinux)
		{
			return DeployType.LOCALFILE;
		}
		return DeployType.PRECACHED;
	}
}
