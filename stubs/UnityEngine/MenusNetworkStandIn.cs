// Stand-in for the Unity engine (UnityEngine.dll): the screen's sleep timeout that the network states set while a
// transfer runs (kept as set; the stand-in's screen never sleeps).
namespace UnityEngine
{
	public sealed class SleepTimeout
	{
		public const int NeverSleep = -1;
		public const int SystemSetting = -2;
	}

	public static partial class Screen
	{
		public static int sleepTimeout = SleepTimeout.SystemSetting;
	}
}
