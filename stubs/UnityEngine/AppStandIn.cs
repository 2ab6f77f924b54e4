// Stand-in for the Unity engine (UnityEngine.dll): what the application classes call: the listener's
// master volume (kept; nothing is played) and GUI.DrawTexture with its scale mode (the draw is recorded as
// a "Texture" draw call, as DrawTextureWithTexCoords records it; nothing is rendered).
namespace UnityEngine
{
    public enum ScaleMode
    {
        StretchToFill = 0,
        ScaleAndCrop = 1,
        ScaleToFit = 2
    }

    public partial class AudioListener
    {
        private static float masterVolume = 1f;

        /// <summary>The master volume of all sounds, 0 to 1.</summary>
        public static float volume
        {
            get { return masterVolume; }
            set { masterVolume = Mathf.Clamp01(value); }
        }
    }

    public static partial class GUI
    {
        public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode)
        {
            TakeName();
            Draw("Texture", position, string.Empty, null, image);
        }
    }
}
