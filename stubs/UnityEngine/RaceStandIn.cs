// Stand-in for the Unity engine (UnityEngine.dll): the quaternion and random members that the race's
// cameras call: spherical blend, look rotations, Euler angles, LookAt, a random value, the device's
// acceleration (settable; zero unless a test or the Player's input tilts it), a ray cast against the
// scene's colliders (the colliders' own ray/box hit, nearest first); the legacy Animation component: named
// states over clips that keep their time, weight, speed and enabled flag (nothing is posed or advanced); a mesh collider is a collider; the particle renderer's
// velocity scales and an audio source's doppler level are kept.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public partial struct Quaternion
    {
        /// <summary>The rotation t of the way from a to b along the shorter arc (t held in 0..1).</summary>
        public static Quaternion Slerp(Quaternion a, Quaternion b, float t)
        {
            t = Math.Max(0f, Math.Min(1f, t));
            float dot = a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w;
            if (dot < 0f)
            {
                b = new Quaternion(-b.x, -b.y, -b.z, -b.w);
                dot = -dot;
            }
            float wa;
            float wb;
            if (dot > 0.9995f)
            {
                wa = 1f - t;
                wb = t;
            }
            else
            {
                double theta = Math.Acos(dot);
                double sin = Math.Sin(theta);
                wa = (float)(Math.Sin((1f - t) * theta) / sin);
                wb = (float)(Math.Sin(t * theta) / sin);
            }
            var q = new Quaternion(wa * a.x + wb * b.x, wa * a.y + wb * b.y, wa * a.z + wb * b.z, wa * a.w + wb * b.w);
            float len = (float)Math.Sqrt(q.x * q.x + q.y * q.y + q.z * q.z + q.w * q.w);
            return new Quaternion(q.x / len, q.y / len, q.z / len, q.w / len);
        }

        /// <summary>Makes this the rotation that looks along view with up as near to upwards as it can.</summary>
        public void SetLookRotation(Vector3 view, Vector3 up)
        {
            this = LookRotation(view, up);
        }

        public static Quaternion LookRotation(Vector3 forward) { return LookRotation(forward, Vector3.up); }

        public static Quaternion Euler(float x, float y, float z) { return Euler(new Vector3(x, y, z)); }

        /// <summary>The rotation of Euler angles in degrees, in Unity's order: Z first, then X, then Y.</summary>
        public static Quaternion Euler(Vector3 euler)
        {
            Quaternion qx = AngleAxis(euler.x, new Vector3(1f, 0f, 0f));
            Quaternion qy = AngleAxis(euler.y, new Vector3(0f, 1f, 0f));
            Quaternion qz = AngleAxis(euler.z, new Vector3(0f, 0f, 1f));
            return qy * qx * qz;
        }
    }

    public static partial class Random
    {
        /// <summary>A random number from 0 to 1.</summary>
        public static float value { get { return (float)generator.NextDouble(); } }
    }

    public partial class Transform
    {
        public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }

        /// <summary>Turns the transform so that its forward points at the target, its up as near to world up as it can.</summary>
        public void LookAt(Transform target) { rotation = Quaternion.LookRotation(target.position - position, Vector3.up); }
    }

    public partial struct Vector3
    {
        public static Vector3 left { get { return new Vector3(-1f, 0f, 0f); } }
    }

    public static partial class Mathf
    {
        public static float Asin(float f) { return (float)Math.Asin(f); }
    }

    public static partial class Input
    {
        /// <summary>The device's acceleration in g (x: tilt left/right, y: up/down, z: forward/back).</summary>
        public static Vector3 acceleration { get; set; }
    }

    public partial class Component
    {
        public Rigidbody rigidbody { get { return GetComponent<Rigidbody>(); } }
    }

    public sealed partial class Rigidbody
    {
        public bool freezeRotation { get; set; }
    }

    public static partial class Physics
    {
        /// <summary>The nearest hit of the ray on the active colliders of the scene.</summary>
        public static bool Raycast(Ray ray, out RaycastHit hitInfo)
        {
            hitInfo = default(RaycastHit);
            bool found = false;
            foreach (Collider collider in (Collider[])Object.FindObjectsOfType(typeof(Collider)))
            {
                RaycastHit hit;
                if (collider.enabled && collider.gameObject.activeInHierarchy && collider.Raycast(ray, out hit, float.PositiveInfinity)
                    && (!found || hit.distance < hitInfo.distance))
                {
                    hitInfo = hit;
                    found = true;
                }
            }
            return found;
        }
    }

    public sealed partial class AnimationClip : Object
    {
        public float length { get; set; }
    }

    public sealed partial class AnimationState
    {
        public AnimationClip clip { get; internal set; }
        public string name { get; internal set; }
        public bool enabled { get; set; }
        public float weight { get; set; }
        public float speed { get; set; } = 1f;
        public float time { get; set; }
        public float length { get { return clip == null ? 0f : clip.length; } }
    }

    /// <summary>The legacy animation component: its states by name; Play enables one at full weight and rewinds it.</summary>
    public sealed partial class Animation : Behaviour
    {
        private List<AnimationState> states = new List<AnimationState>();  // not readonly: an instantiated copy keeps the clips

        public AnimationClip clip { get; set; }

        public AnimationState this[string name] { get { return states.Find(s => s.name == name); } }

        public void AddClip(AnimationClip clip, string newName)
        {
            AnimationState state = this[newName];
            if (state == null) { state = new AnimationState { name = newName }; states.Add(state); }
            state.clip = clip;
            if (this.clip == null) this.clip = clip;
        }

        public AnimationClip GetClip(string name) { AnimationState s = this[name]; return s == null ? null : s.clip; }

        public bool IsPlaying(string name) { AnimationState s = this[name]; return s != null && s.enabled; }

        public bool Play() { return clip != null && Play(states.Find(s => s.clip == clip).name); }

        public bool Play(string name)
        {
            AnimationState s = this[name];
            if (s == null) return false;
            foreach (AnimationState other in states) if (other != s) other.enabled = false;
            s.enabled = true;
            s.weight = 1f;
            s.time = 0f;
            return true;
        }

        public void Stop() { foreach (AnimationState s in states) { s.enabled = false; s.time = 0f; } }

        public void Stop(string name) { AnimationState s = this[name]; if (s != null) { s.enabled = false; s.time = 0f; } }
    }

    public partial class Component
    {
        public Animation animation { get { return GetComponent<Animation>(); } }
    }

    public sealed partial class MeshCollider : Collider
    {
    }

    public sealed partial class ParticleSystemRenderer : Renderer
    {
        public float cameraVelocityScale { get; set; }
        public float velocityScale { get; set; }
    }

    public sealed partial class AudioSource
    {
        public float dopplerLevel { get; set; } = 1f;
    }
}
