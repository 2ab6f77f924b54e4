/*
 * Build configuration settings in which every scalar is a NullableValue, so a config can leave a
 * setting unset. XmlLocalSettingsApp.ApplyBuildConfig merges a user instance and a shared instance
 * of this class, and any set shared value wins. Protobuf tags do not follow declaration order, and
 * ObsoleteBsBuildBundles keeps the XML element name BsBuildBundles. The three arrays start empty,
 * and SetRuntimeFlags rebuilds the flag array with one slot per FeatureFlags value.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using ProtoBuf;
using U = UnityEngine;

[ProtoContract]
[XmlType("BuildConfigSettings")]
public class XmlBuildConfigSettings
{
	[ProtoMember(2)]
	public App.Configuration.NullableValue<bool> BsBuildCreateNewVersion;

	[ProtoMember(3)]
	public App.Configuration.NullableValue<bool> BsBuildMandatoryVersion;

	[ProtoMember(4)]
	public App.Configuration.NullableValue<bool> BsBuildObfuscate;

	[ProtoMember(22)]
	public App.Configuration.NullableValue<int> BsBuildObfuscateType;

	[ProtoMember(5)]
	public string BsBuildVersionPath;

	[ProtoMember(17)]
	public App.Configuration.NullableValue<int> BsBundleLevel;

	[ProtoMember(1)]
	public App.Configuration.NullableValue<int> BsBundleSelection;

	[ProtoMember(6)]
	public App.Configuration.NullableValue<bool> BsDevBuild;

	[ProtoMember(7)]
	public App.Configuration.NullableValue<bool> BsEmptyBundles;

	[ProtoMember(8)]
	public App.Configuration.NullableValue<bool> BsEmulationBuild;

	[ProtoMember(20)]
	public App.Configuration.NullableValue<bool> BsEnableLodRenderers;

	[ProtoMember(9)]
	public App.Configuration.NullableValue<bool> BsProfiling;

	[ProtoMember(21)]
	public App.Configuration.NullableValue<int> BsTextureAtlasSize;

	[ProtoMember(10)]
	public App.Configuration.NullableValue<bool> BsVersionWithChangedMainPackage;

	[ProtoMember(11)]
	public App.Configuration.NullableValue<bool> GsEnableUpdateManager;

	[ProtoMember(15)]
	public App.Configuration.NullableValue<int> GsServer;

	[ProtoMember(16)]
	public App.Configuration.NullableValue<int> GsUpdateServer;

	[ProtoMember(18)]
	[XmlElement("BsBuildBundles")]
	public App.Configuration.NullableValue<bool> ObsoleteBsBuildBundles;

	/// <summary>
	/// Entries are matched by index: the merge in XmlLocalSettingsApp pairs user and shared entries
	/// at the same position.
	/// </summary>
	[ProtoMember(12)]
	public App.Configuration.NullableValue<bool>[] GsLogCategories = new App.Configuration.NullableValue<bool>[0];

	[ProtoMember(13)]
	public App.Configuration.NullableValue<bool>[] GsRuntimeFlags = new App.Configuration.NullableValue<bool>[0];

	[ProtoMember(14)]
	public App.Configuration.NullableValue<int>[] GsRuntimeGroups = new App.Configuration.NullableValue<int>[0];

	/// <summary>
	/// Replaces GsRuntimeFlags with a fresh array that has one slot per FeatureFlags value, in
	/// Enum.GetValues order. A slot gets SetValue(true) only when its flag is in enabledFlags, and
	/// every other slot keeps the element type's default. For example, if only the second enum
	/// value is enabled, just index 1 is set.
	/// </summary>
	public void SetRuntimeFlags(IEnumerable<AppConfig.FeatureFlags> enabledFlags)
	{
		System.Array values = System.Enum.GetValues(typeof(AppConfig.FeatureFlags));
		GsRuntimeFlags = new App.Configuration.NullableValue<bool>[values.Length];
		for (int i = 0; i < values.Length; i++)
		{
			if (enabledFlags.Contains((AppConfig.FeatureFlags)values.GetValue(i)))
			{
				GsRuntimeFlags[i].SetValue(true);
			}
		}
	}
}
