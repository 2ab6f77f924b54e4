/// <summary>The build targets of the Magic build pipeline, numbered as Unity's BuildTarget.</summary>
public enum MagicBuildTarget
{
	/// <summary>
	/// Values 2, 3 and 16 have no member; casting them gives unnamed values.
	/// </summary>
	NoTarget = -2,
	DashboardWidget = 1,
	StandaloneOSXIntel = 4,
	StandaloneWindows = 5,
	WebPlayer = 6,
	WebPlayerStreamed = 7,
	Wii = 8,
	iPhone = 9,
	PS3 = 10,
	XBOX360 = 11,
	StandaloneBroadcom = 12,
	Android = 13,
	StandaloneGLESEmu = 14,
	NaCl = 15,
	StandaloneLinux = 17
}
