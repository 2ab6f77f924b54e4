namespace AppConfig
{
	/// <summary>Runtime feature flags: XmlLocalSettingsApp.GsRuntimeFlags holds one bool per value, in this order
	/// (Global.IsRuntimeFlagEnabled / SetRuntimeFlag).</summary>
	public enum FeatureFlags
	{
		/// <summary>
		/// The bool array is indexed by position, so new members go at the end. The aliases at the
		/// bottom share the slot of the member they name and add no entry.
		/// </summary>
		aCF,
		aCj,
		SimulateBundleLoading,
		EDITOR,
		ShowStats,
		aCG,
		aCC,
		PerfHalfAdvert,
		AD_GROUP_DISABLE,
		ShowServerInfo,
		USER_CONFIG_EDITOR,
		AdTesting,
		DEV_MODE,
		ShowRepeatedAchievements,
		AddServerTimeOffset,
		DIAG_FPS,
		DebugMode,
		DebugSkipButton,
		DebugTime,
		DebugTools,
		ForceTouchInput,
		IgnoreCrashMapErrors,
		Raceresults,
		SimulateMobileInput,
		UnlockAllTracks,
		aCa,
		aCk,
		// the same flags under the names that the game's checks use
		Debug = aCj,
		Build = aCC,
		DevMode = DEV_MODE
	}
}
