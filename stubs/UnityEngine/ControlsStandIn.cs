// Stand-in for the Unity engine (UnityEngine.dll): what the race controls, HUD and skier scene read (screen dpi,
// grey colour, animation clip frame rate); kept as set, nothing is drawn.
namespace UnityEngine
{
	public static partial class Screen
	{
		/// <summary>Dots per inch of the screen; 0 when the device does not tell it, as in Unity.</summary>
		public static float dpi { get; set; } = 96f;
	}

	public partial struct Color
	{
		public static Color grey { get { return new Color(0.5f, 0.5f, 0.5f, 1f); } }
	}

	public sealed partial class AnimationClip
	{
		public float frameRate { get; set; } = 60f;
	}
}
