// Stand-in for the Unity engine (UnityEngine.dll): the members that the game's physics, spline and
// curve code calls, beyond the other stand-in files. Math is computed for real (Quaternion.LookRotation,
// Transform.up); GameObject.SetActive sends OnEnable/OnDisable as Unity does; Gizmos draws nothing and
// only keeps its colour and the last line asked for; AddComponentMenu is an editor marker. Time's scale and
// fixed/maximum step keep what is set (Unity's defaults to start).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static partial class Time
    {
        public static float timeScale { get; set; } = 1f;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float maximumDeltaTime { get; set; } = 1f / 3f;
    }

    public partial struct Quaternion
    {
        /// <summary>The rotation that turns +Z to forward and +Y as near to upwards as it can.</summary>
        public static Quaternion LookRotation(Vector3 forward, Vector3 upwards)
        {
            Vector3 f = forward.normalized;
            if (f.sqrMagnitude < 1e-10f) return identity;
            Vector3 r = Vector3.Cross(upwards, f);
            if (r.sqrMagnitude < 1e-10f)
            {
                // up parallel to forward: any right angle to forward will do
                r = Vector3.Cross(Mathf.Abs(f.y) < 0.9f ? Vector3.up : Vector3.right, f);
            }
            r = r.normalized;
            Vector3 u = Vector3.Cross(f, r);
            // rotation matrix with columns r, u, f
            float m00 = r.x, m01 = u.x, m02 = f.x;
            float m10 = r.y, m11 = u.y, m12 = f.y;
            float m20 = r.z, m21 = u.z, m22 = f.z;
            float trace = m00 + m11 + m22;
            Quaternion q;
            if (trace > 0f)
            {
                float s = (float)Math.Sqrt(trace + 1f) * 2f;
                q = new Quaternion((m21 - m12) / s, (m02 - m20) / s, (m10 - m01) / s, 0.25f * s);
            }
            else if (m00 > m11 && m00 > m22)
            {
                float s = (float)Math.Sqrt(1f + m00 - m11 - m22) * 2f;
                q = new Quaternion(0.25f * s, (m01 + m10) / s, (m02 + m20) / s, (m21 - m12) / s);
            }
            else if (m11 > m22)
            {
                float s = (float)Math.Sqrt(1f + m11 - m00 - m22) * 2f;
                q = new Quaternion((m01 + m10) / s, 0.25f * s, (m12 + m21) / s, (m02 - m20) / s);
            }
            else
            {
                float s = (float)Math.Sqrt(1f + m22 - m00 - m11) * 2f;
                q = new Quaternion((m02 + m20) / s, (m12 + m21) / s, 0.25f * s, (m10 - m01) / s);
            }
            return q;
        }
    }

    public partial class Transform
    {
        /// <summary>The object's up axis in world space.</summary>
        public Vector3 up { get { return rotation * Vector3.up; } }
    }

    public sealed partial class GameObject
    {
        /// <summary>Activates or deactivates the object; behaviours below it that change state get OnEnable or OnDisable
        /// (and Awake, the first time they become active).</summary>
        public void SetActive(bool value)
        {
            if (active == value) return;
            bool before = activeInHierarchy;
            active = value;
            bool after = activeInHierarchy;
            if (before != after) NotifyActive(after);
        }

        private void NotifyActive(bool nowActive)
        {
            foreach (Component c in new List<Component>(components))
            {
                var b = c as MonoBehaviour;
                if (b == null || b.destroyed) continue;
                if (nowActive)
                {
                    if (!b.awake) b.Awaken();
                    else if (b.enabled) b.Call("OnEnable");
                }
                else if (b.awake && b.enabled)
                {
                    b.Call("OnDisable");
                }
            }
            foreach (Transform child in new List<Transform>(transform.children))
            {
                if (child.gameObject.activeSelf) child.gameObject.NotifyActive(nowActive);
            }
        }
    }

    /// <summary>Editor gizmos: nothing is drawn; the colour and the last line asked for are kept.</summary>
    public static partial class Gizmos
    {
        public static Color color { get; set; } = Color.white;

        internal static Vector3 LastLineFrom;
        internal static Vector3 LastLineTo;

        public static void DrawLine(Vector3 from, Vector3 to)
        {
            LastLineFrom = from;
            LastLineTo = to;
        }
    }

    /// <summary>Editor marker: where the component appears in the Add Component menu.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed partial class AddComponentMenuAttribute : Attribute
    {
        public readonly string componentMenu;

        public AddComponentMenuAttribute(string menuName)
        {
            componentMenu = menuName;
        }
    }
}
