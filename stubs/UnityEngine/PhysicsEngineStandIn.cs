// Stand-in for the Unity engine (UnityEngine.dll): the members that the game's own physics layer
// (ShapeCache, ShapeFactory and its shapes) reads from Unity's scene: a mesh's vertices and triangles,
// the collider components (box, capsule, sphere) and a Rigidbody's mass, as plain data that keeps what
// is set on it; Transform.lossyScale and Transform.root are computed from the hierarchy, Vector3.Scale
// multiplies component by component. Unity's own physics (PhysX) does not run here: the game simulates
// with its embedded engine (stubs/PhysicsEngine/).
using System;

namespace UnityEngine
{
    public partial struct Vector3
    {
        /// <summary>Multiplies this vector by the given one, component by component.</summary>
        public void Scale(Vector3 scale)
        {
            this.x *= scale.x;
            this.y *= scale.y;
            this.z *= scale.z;
        }
    }

    public partial class Transform
    {
        /// <summary>The scale in world space: the product of the local scales up to the root (no skew).</summary>
        public Vector3 lossyScale
        {
            get
            {
                Vector3 scale = localScale;
                for (Transform t = parent; t != null; t = t.parent)
                {
                    scale.Scale(t.localScale);
                }
                return scale;
            }
        }

        /// <summary>The topmost transform of the hierarchy (this one when it has no parent).</summary>
        public Transform root
        {
            get
            {
                Transform t = this;
                while (t.parent != null) t = t.parent;
                return t;
            }
        }
    }

    /// <summary>A triangle mesh: vertices and, three indices a triangle, the triangles. Each read returns a copy, as in Unity.</summary>
    public sealed partial class Mesh : Object
    {
        private Vector3[] verticesField = new Vector3[0];
        private int[] trianglesField = new int[0];

        public Vector3[] vertices
        {
            get { return (Vector3[])verticesField.Clone(); }
            set { verticesField = value == null ? new Vector3[0] : (Vector3[])value.Clone(); }
        }

        public int[] triangles
        {
            get { return (int[])trianglesField.Clone(); }
            set
            {
                if (value != null && value.Length % 3 != 0)
                {
                    throw new ArgumentException("Mesh.triangles: the number of indices must be a multiple of 3");
                }
                trianglesField = value == null ? new int[0] : (int[])value.Clone();
            }
        }
    }

    /// <summary>Base of the collider components; keeps whether it is enabled.</summary>
    public partial class Collider : Component
    {
        public bool enabled { get; set; } = true;
    }

    public partial class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;
    }

    public partial class SphereCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
    }

    public partial class CapsuleCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;
        /// <summary>The capsule's axis: 0 = X, 1 = Y, 2 = Z.</summary>
        public int direction { get; set; } = 1;
    }

    public partial class Rigidbody : Component
    {
        public float mass { get; set; } = 1f;
        public bool isKinematic { get; set; }
    }
}
