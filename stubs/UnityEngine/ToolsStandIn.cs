// Stand-in for the Unity engine (UnityEngine.dll): what the sound groups muted by the launcher pipe call of audio
// sources and clips, Random.Range, and the search for one scene object of a type. An audio source keeps its volume,
// loop, time and rolloff settings and whether it was told to play; it plays nothing. Destroy with a delay destroys the object once that many seconds have passed.
using System;

namespace UnityEngine
{
    public enum AudioRolloffMode
    {
        Logarithmic = 0,
        Linear = 1,
        Custom = 2
    }

    public partial class AudioClip : Object
    {
        /// <summary>Length of the clip in seconds.</summary>
        public float length { get; set; }
    }

    public partial class AudioSource : Behaviour
    {
        private int playsWhenStopped;

        public float volume { get; set; } = 1f;
        public bool loop { get; set; }
        public float time { get; set; }
        public AudioRolloffMode rolloffMode { get; set; }
        public float minDistance { get; set; } = 1f;
        public float maxDistance { get; set; } = 500f;

        /// <summary>True from Play until Stop (nothing is heard, so a clip never ends by itself).</summary>
        public bool isPlaying { get { return PlayCount > playsWhenStopped; } }

        public void Stop()
        {
            playsWhenStopped = PlayCount;
            time = 0f;
        }
    }

    public partial class Component
    {
        public AudioSource audio { get { return GetComponent<AudioSource>(); } }
    }

    public partial class Object
    {
        /// <summary>The first live object of the type, or null.</summary>
        public static Object FindObjectOfType(Type type)
        {
            Object[] found = FindObjectsOfType(type);
            return found.Length > 0 ? found[0] : null;
        }

        /// <summary>Destroys the object once t seconds of game time have passed.</summary>
        public static void Destroy(Object obj, float t)
        {
            if (obj == null) return;
            if (t <= 0f)
            {
                Destroy(obj);
                return;
            }
            GameObject timer = new GameObject("DestroyTimer");
            DelayedDestroy delayed = timer.AddComponent<DelayedDestroy>();
            delayed.target = obj;
            delayed.due = Time.time + t;
        }
    }

    public static partial class Random
    {
        private static readonly System.Random generator = new System.Random();

        /// <summary>A number from min to max (both included).</summary>
        public static float Range(float min, float max)
        {
            return min + (float)generator.NextDouble() * (max - min);
        }
    }

    internal sealed class DelayedDestroy : MonoBehaviour
    {
        internal Object target;
        internal float due;

        private void Update()
        {
            if (Time.time < due) return;
            Destroy(target);
            Destroy(gameObject);
        }
    }
}
