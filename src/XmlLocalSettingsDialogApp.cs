/*
 * Project section with the per-user state of the application settings dialog: build toggles, the
 * selected platform and package, the chosen build config name, simulation and GUI debug options,
 * and the resolved XmlLocalSettingsApp. The user's own build configurations live here, while the
 * shared ones live in XmlLocalSettingsAppShared. Both getters look up the config named by
 * BuildConfig.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using ProtoBuf;
using U = UnityEngine;

[XmlType("ProjectSectionApplication")]
[ProtoContract(Name="a")]
public class XmlLocalSettingsDialogApp : XmlSection
{
	[ProtoMember(1)]
	public bool[] BsAndroidBuildSubtarget;

	/// <summary>
	/// IsRequired makes protobuf write the platform even at the enum's zero value. That way a
	/// stored choice is not replaced by the StandaloneWindows initializer on reading.
	/// </summary>
	[ProtoMember(2, IsRequired=true)]
	public MagicBuildTarget BsPlatform = MagicBuildTarget.StandaloneWindows;

	[ProtoMember(3)]
	public string BsSelectedPackage;

	[ProtoMember(4)]
	public bool BsToggleBuild;

	[ProtoMember(5)]
	public bool BsToggleChangedBundles;

	[ProtoMember(6)]
	public bool BsToggleLoading;

	[ProtoMember(7, IsRequired=true)]
	public bool BsTogglePackage = true;

	[ProtoMember(8)]
	public bool BsTogglePlatform;

	[ProtoMember(9, IsRequired=true)]
	[XmlArray]
	public List<string> BsUnchangedBundles = new List<string>();

	[ProtoMember(10)]
	public string BuildConfig;

	[ProtoMember(11)]
	public XmlBuildConfigArray BuildConfigUser = new XmlBuildConfigArray();

	[ProtoMember(12, IsRequired=true)]
	public int GsEditorMainBundleVersion = 1;

	[ProtoMember(13)]
	public bool GsGuiDebugBorder;

	[ProtoMember(14)]
	public bool GsGuiDebugText;

	[ProtoMember(15)]
	public bool GsGuiHide;

	[ProtoMember(16)]
	public string GsSimulateInvalidBundles;

	[ProtoMember(17)]
	public float GsSimulateLoadDelay;

	[ProtoMember(18)]
	public float GsSimulateNetworkDelay;

	[ProtoMember(19)]
	public bool GsToggleGui;

	[ProtoMember(20)]
	public bool GsToggleLogCategories;

	[ProtoMember(21)]
	public bool GsToggleRuntimeFlags;

	/// <summary>
	/// Starts as a new XmlLocalSettingsApp, whose constructor applies the editor defaults when
	/// running in the Unity editor.
	/// </summary>
	[ProtoMember(22)]
	public XmlLocalSettingsApp Settings = new XmlLocalSettingsApp();

	[ProtoMember(23)]
	public bool ToggleBuildSettings;

	[ProtoMember(24)]
	public bool ToggleGameSettings;

	[ProtoMember(25)]
	public bool GsHudDebugBorder;

	[ProtoMember(26)]
	public bool ToggleBuildSceneOptimizations;

	[ProtoMember(27)]
	public bool ToggleBuildDevOptions;

	/// <summary>
	/// Fetches the shared section, creating it if absent, then looks up BuildConfig without
	/// creating a config. The result is null when no shared config has that name.
	/// </summary>
	public XmlBuildConfig GetBuildConfigShared()
	{
		return App.Configuration.ProjectConfig.GetOrCreateSection<XmlLocalSettingsAppShared>().BuildConfigShared.GetBuildConfig(BuildConfig);
	}

	/// <summary>
	/// Looks up BuildConfig among the user's own configs. Returns null when none matches, and
	/// nothing is added.
	/// </summary>
	public XmlBuildConfig GetBuildConfigUser()
	{
		return BuildConfigUser.GetBuildConfig(BuildConfig);
	}
}
