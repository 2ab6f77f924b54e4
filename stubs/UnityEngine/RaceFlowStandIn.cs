// Part of the engine stand-in (UnityEngine.dll): the frame's time before Time.timeScale (a paused game's
// deltaTime is 0, as Unity's is, while real time goes on).
namespace UnityEngine
{
    public static partial class Time
    {
        public static float unscaledDeltaTime { get; internal set; }
    }
}
