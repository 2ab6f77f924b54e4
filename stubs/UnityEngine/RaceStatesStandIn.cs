// Stand-in for the Unity engine (UnityEngine.dll): what the race states read and set (cursor lock, any key held,
// animation playing, GUI text size, device vibration); kept as set, nothing is drawn or felt.
namespace UnityEngine
{
	public static partial class Screen
	{
		public static bool lockCursor { get; set; }
		public static bool showCursor { get; set; } = true;
	}

	public static partial class Input
	{
		public static bool anyKey { get { return held.Count > 0; } }
	}

	public sealed partial class Animation
	{
		public bool isPlaying { get { return states.Exists(s => s.enabled); } }
	}

	public sealed partial class GUIText
	{
		public int fontSize { get; set; }
		public float lineSpacing { get; set; } = 1f;
	}

	/// <summary>The handheld device: vibration counts its calls (no device to shake).</summary>
	public static class Handheld
	{
		public static int VibrateCount { get; private set; }

		public static void Vibrate() { VibrateCount++; }
	}

	public static partial class Mathf
	{
		public static float Ceil(float f) { return (float)System.Math.Ceiling(f); }
	}
}
