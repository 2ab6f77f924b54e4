/*
 * Gives static access to the single NativeToolsPluginManager and reports memory use: on desktop
 * and editor platforms as the Unity profiler's used heap in kilobytes, elsewhere by asking the
 * native plugin. ConfigureLogging attaches the total-memory query to the log appender when a
 * runtime flag is set, and tells the plugin whether plugin logging is on.
 */
using UnityEngine;

public class NativeToolsPluginManager : PluginManager
{
	private static NativeToolsPluginManager sInstance;

	[System.Runtime.CompilerServices.SpecialName]
	protected override string PluginClassName()
	{
		return "NativeToolsPlugin";
	}

	public void ConfigureLogging()
	{
		if (App.Core.Global.IsRuntimeFlagEnabled(AppConfig.FeatureFlags.aCG))
		{
			App.Core.Global.ExtraLogAppender = new App.Core.Global.ExtraLogAppender2(NativeToolsPluginManager.GetTotalMemoryConsumption);
		}
		else
		{
			App.Core.Global.ExtraLogAppender = null;
		}
		this.SendCommand("EnableLog", new string[1]
		{
			App.Core.Global.IsLogCategoryEnabled(LogCat.PLUGINS) ? "1" : "0"
		});
	}

	/// <summary>
	/// Hides the base check with a lazy accessor that caches the instance from State on first use.
	/// </summary>
	public static new NativeToolsPluginManager HasReturnParams()
	{
		return sInstance ?? (sInstance = State.Get<NativeToolsPluginManager>());
	}

	public static new string LogReturnParams()
	{
		return HasReturnParams().GetNativeMemory("GetMemoryInfo");
	}

	public static string GetTotalMemoryConsumption()
	{
		return HasReturnParams().GetNativeMemory("GetTotalMemoryConsumption");
	}

	private string GetNativeMemory(string methodName)
	{
		switch (Application.platform)
		{
		case RuntimePlatform.OSXEditor:
		case RuntimePlatform.OSXPlayer:
		case RuntimePlatform.WindowsPlayer:
		case RuntimePlatform.OSXWebPlayer:
		case RuntimePlatform.WindowsWebPlayer:
		case RuntimePlatform.WindowsEditor:
		case RuntimePlatform.LinuxPlayer:
			// Integer division gives whole kilobytes; e.g. 5,000,000 bytes give "4882".
			return UnityEngine.Profiler.usedHeapSize / 1024 + string.Empty;
		default:
			return this.RequestValue(methodName);
		}
	}
}
