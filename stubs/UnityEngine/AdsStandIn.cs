// Stand-in for the Unity engine (UnityEngine.dll): what the ad slots' trackers use: the camera that renders now
// (Camera.current, set while a camera renders; nothing renders here, so it stays null unless set), a transform's
// local-to-world matrix, the component-wise minimum and maximum of two vectors, and the side of a plane a point is on.
namespace UnityEngine
{
    public partial class Camera
    {
        /// <summary>The camera rendering now (during OnWillRenderObject and the other render callbacks); null otherwise.</summary>
        public static Camera current { get; set; }
    }

    public partial class Transform
    {
        /// <summary>The matrix from this transform's local space to world space (position, rotation and world scale).</summary>
        public Matrix4x4 localToWorldMatrix
        {
            get { return Matrix4x4.TRS(position, rotation, lossyScale); }
        }
    }

    public partial struct Vector3
    {
        public static Vector3 Min(Vector3 a, Vector3 b) { return new Vector3(Mathf.Min(a.x, b.x), Mathf.Min(a.y, b.y), Mathf.Min(a.z, b.z)); }

        public static Vector3 Max(Vector3 a, Vector3 b) { return new Vector3(Mathf.Max(a.x, b.x), Mathf.Max(a.y, b.y), Mathf.Max(a.z, b.z)); }
    }

    public partial struct Plane
    {
        /// <summary>True when the point is on the side the normal points to.</summary>
        public bool GetSide(Vector3 point) { return Vector3.Dot(normal, point) + distance > 0f; }
    }
}
