/*
 * Resolved application settings with plain values, filled by merging a user and a shared
 * XmlBuildConfigSettings in ApplyBuildConfig. Every Merge overload prefers the shared value when
 * it is set, then the user value, then a default of false, 0 or null. Arrays are merged element by
 * element into a result as long as the longer input. The constructor applies editor-only defaults,
 * and SetRuntimeFlags switches feature flags on by their position in the FeatureFlags enum.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using ProtoBuf;
using U = UnityEngine;

[XmlType("ApplicationSettings")]
[ProtoContract]
public class XmlLocalSettingsApp
{
	[ProtoMember(2)]
	public bool BsBuildCreateNewVersion;

	[ProtoMember(4)]
	public bool BsBuildObfuscate;

	[ProtoMember(22)]
	public int BsBuildObfuscateType;

	[ProtoMember(5)]
	public string BsBuildVersionPath;

	/// <summary>
	/// IsRequired makes protobuf-net write the value even when it is 0. Without it, a stored 0
	/// would be skipped, and reading would keep the constructor's value, such as 99 in the editor.
	/// </summary>
	[ProtoMember(18, IsRequired=true)]
	public int BsBundleLevel;

	[ProtoMember(1, IsRequired=true)]
	public int BsBundleSelection;

	[ProtoMember(6)]
	public bool BsDevBuild;

	[ProtoMember(7)]
	public bool BsEmptyBundles;

	[ProtoMember(8)]
	public bool BsEmulationBuild;

	[ProtoMember(20)]
	public bool BsEnableLodRenderers;

	[ProtoMember(9)]
	public bool BsProfiling;

	[ProtoMember(21)]
	public int BsTextureAtlasSize;

	/// <summary>
	/// When set through SetRuntimeFlags, holds one entry per FeatureFlags value, by position in
	/// Enum.GetValues order.
	/// </summary>
	[ProtoMember(13)]
	public bool[] GsRuntimeFlags;

	[ProtoMember(14)]
	public int[] GsRuntimeGroups;

	[ProtoMember(15, IsRequired=true)]
	public int GsServer;

	[ProtoMember(16, IsRequired=true)]
	public int GsUpdateServer;

	[ProtoMember(19)]
	[XmlElement("BsBuildBundles")]
	public bool ObsoleteBsBuildBundles;

	[ProtoMember(17)]
	public int[] RuntimeFlagsGroup;

	/// <summary>
	/// Defaults to true. IsRequired lets a stored false be written and read back, so the
	/// initializer does not replace it; the same holds for the next two fields.
	/// </summary>
	[ProtoMember(3, IsRequired=true)]
	public bool BsBuildMandatoryVersion = true;

	[ProtoMember(10, IsRequired=true)]
	public bool BsVersionWithChangedMainPackage = true;

	[ProtoMember(11, IsRequired=true)]
	public bool GsEnableUpdateManager = true;

	[ProtoMember(12)]
	public bool[] GsLogCategories = new bool[0];

	/// <summary>
	/// Only inside the Unity editor: turns the update manager off, sets update server 0 and server
	/// 1, and raises the bundle level to 99. Outside the editor, the initializer values stand.
	/// </summary>
	public XmlLocalSettingsApp()
	{
		if (U.Application.isEditor)
		{
			GsEnableUpdateManager = false;
			GsUpdateServer = 0;
			GsServer = 1;
			BsBundleLevel = 99;
		}
	}

	public void ApplyBuildConfig(XmlBuildConfigSettings settingsUser, XmlBuildConfigSettings settingsShared, int[] runtimeFlagsGroup)
	{
		// Stored by reference as given, with no merge.
		RuntimeFlagsGroup = runtimeFlagsGroup;
		BsBundleSelection = Merge(settingsUser.BsBundleSelection, settingsShared.BsBundleSelection);
		BsBuildCreateNewVersion = Merge(settingsUser.BsBuildCreateNewVersion, settingsShared.BsBuildCreateNewVersion);
		BsBuildMandatoryVersion = Merge(settingsUser.BsBuildMandatoryVersion, settingsShared.BsBuildMandatoryVersion);
		BsBuildObfuscate = Merge(settingsUser.BsBuildObfuscate, settingsShared.BsBuildObfuscate);
		BsEmulationBuild = Merge(settingsUser.BsEmulationBuild, settingsShared.BsEmulationBuild);
		BsProfiling = Merge(settingsUser.BsProfiling, settingsShared.BsProfiling);
		BsDevBuild = Merge(settingsUser.BsDevBuild, settingsShared.BsDevBuild);
		BsVersionWithChangedMainPackage = Merge(settingsUser.BsVersionWithChangedMainPackage, settingsShared.BsVersionWithChangedMainPackage);
		// Strings use the two-argument overload: any non-null shared path wins, otherwise the user
		// path, which may be null.
		BsBuildVersionPath = Merge(settingsUser.BsBuildVersionPath, settingsShared.BsBuildVersionPath);
		BsEmptyBundles = Merge(settingsUser.BsEmptyBundles, settingsShared.BsEmptyBundles);
		BsBundleLevel = Merge(settingsUser.BsBundleLevel, settingsShared.BsBundleLevel);
		GsEnableUpdateManager = Merge(settingsUser.GsEnableUpdateManager, settingsShared.GsEnableUpdateManager);
		// The array merges can return null when both inputs are null. That replaces the empty
		// array GsLogCategories starts with.
		GsLogCategories = Merge(settingsUser.GsLogCategories, settingsShared.GsLogCategories);
		GsRuntimeFlags = Merge(settingsUser.GsRuntimeFlags, settingsShared.GsRuntimeFlags);
		GsRuntimeGroups = Merge(settingsUser.GsRuntimeGroups, settingsShared.GsRuntimeGroups);
		GsServer = Merge(settingsUser.GsServer, settingsShared.GsServer);
		GsUpdateServer = Merge(settingsUser.GsUpdateServer, settingsShared.GsUpdateServer);
		BsEnableLodRenderers = Merge(settingsUser.BsEnableLodRenderers, settingsShared.BsEnableLodRenderers);
		BsTextureAtlasSize = Merge(settingsUser.BsTextureAtlasSize, settingsShared.BsTextureAtlasSize);
	}

	/// <summary>
	/// Sets GsRuntimeFlags[i] to true for each FeatureFlags value at position i that is in
	/// enabledFlags. Existing true entries are kept, unless disableAllOther is set or the array is
	/// missing or of the wrong length. In those cases it is first rebuilt as all false. For
	/// example, with three enum values and a stored array of two, a new array of three is made
	/// before setting.
	/// </summary>
	public void SetRuntimeFlags(IEnumerable<AppConfig.FeatureFlags> enabledFlags, bool disableAllOther = false)
	{
		System.Array values = System.Enum.GetValues(typeof(AppConfig.FeatureFlags));
		if (disableAllOther || GsRuntimeFlags == null || GsRuntimeFlags.Length != values.Length)
		{
			GsRuntimeFlags = new bool[values.Length];
		}
		for (int i = 0; i < values.Length; i++)
		{
			if (enabledFlags.Contains((AppConfig.FeatureFlags)values.GetValue(i)))
			{
				GsRuntimeFlags[i] = true;
			}
		}
	}

	/// <summary>
	/// A non-null shared value wins, and a null shared value falls back to the user value.
	/// </summary>
	private string Merge(string userValue, string sharedValue)
	{
		if (sharedValue != null)
		{
			return sharedValue;
		}
		return userValue;
	}

	private bool Merge(App.Configuration.NullableValue<bool> userValue, App.Configuration.NullableValue<bool> sharedValue)
	{
		return Merge(userValue, sharedValue, false);
	}

	private int Merge(App.Configuration.NullableValue<int> userValue, App.Configuration.NullableValue<int> sharedValue)
	{
		return Merge(userValue, sharedValue, 0);
	}

	private bool[] Merge(App.Configuration.NullableValue<bool>[] userValues, App.Configuration.NullableValue<bool>[] sharedValues)
	{
		return Merge(userValues, sharedValues, false);
	}

	private int[] Merge(App.Configuration.NullableValue<int>[] userValues, App.Configuration.NullableValue<int>[] sharedValues)
	{
		return Merge(userValues, sharedValues, 0);
	}

	/// <summary>
	/// Merges by index into a plain array as long as the longer input. Where only one input has an
	/// entry, that entry is merged against an empty value, so an unset entry becomes defaultValue.
	/// Returns null only when both inputs are null. For example, int user [5, unset] and shared
	/// [unset] give [5, 0].
	/// </summary>
	private T[] Merge<T>(App.Configuration.NullableValue<T>[] userValues, App.Configuration.NullableValue<T>[] sharedValues, T defaultValue) where T : struct
	{
		if (userValues == null && sharedValues == null)
		{
			return null;
		}
		int num;
		if (userValues != null && sharedValues != null)
		{
			num = ((userValues.Length <= sharedValues.Length) ? sharedValues.Length : userValues.Length);
		}
		else if (userValues != null)
		{
			num = userValues.Length;
		}
		else
		{
			num = sharedValues.Length;
		}
		T[] array = new T[num];
		for (int i = 0; i < num; i++)
		{
			if (userValues != null && sharedValues != null && i < userValues.Length && i < sharedValues.Length)
			{
				array[i] = Merge(userValues[i], sharedValues[i], defaultValue);
				continue;
			}
			if (userValues != null && i < userValues.Length)
			{
				array[i] = Merge(userValues[i], App.Configuration.NullableValue<T>.Empty(), defaultValue);
				continue;
			}
			// Reached only when userValues is null or i is past its end. Since both being null
			// returned early, sharedValues must be the longer, non-null array here.
			App.Core.Global.Assert(sharedValues != null);
			array[i] = Merge(App.Configuration.NullableValue<T>.Empty(), sharedValues[i], defaultValue);
		}
		return array;
	}

	/// <summary>
	/// Shared wins only when it holds a value, then the user value, then defaultValue.
	/// </summary>
	private T Merge<T>(App.Configuration.NullableValue<T> userValue, App.Configuration.NullableValue<T> sharedValue, T defaultValue) where T : struct
	{
		if (sharedValue.HasValue())
		{
			return sharedValue.GetRawValue();
		}
		if (userValue.HasValue())
		{
			return userValue.GetRawValue();
		}
		return defaultValue;
	}

	/// <summary>
	/// Same precedence for System.Nullable inputs: shared, then user, then defaultValue.
	/// </summary>
	private T Merge<T>(System.Nullable<T> userValue, System.Nullable<T> sharedValue, T defaultValue) where T : struct
	{
		if (sharedValue.HasValue)
		{
			return sharedValue.Value;
		}
		if (userValue.HasValue)
		{
			return userValue.Value;
		}
		return defaultValue;
	}
}
