// Stand-in for the rigid-body physics engine that the game embedded (namespaces Geometry and Results):
// a small working replacement written from the game's calls. This file: the shapes made of many
// sub-shapes (a compound of transformed convex shapes, a triangle mesh indexed by an octree or a grid).
// A caller asks for a working clone, Prepares it with a box in the shape's frame (the sub-shapes whose
// boxes touch it are picked), then SetCurrentShape(i) makes the clone act as the i-th picked sub-shape
// for the collision detector; ReturnWorkingClone hands the clone back to the shape's pool.
using System;
using System.Collections.Generic;
using Geometry;
using ProtoBuf;

namespace Results
{
    public abstract class MultiShape : CollisionShapeBase
    {
        private readonly Stack<MultiShape> clones = new Stack<MultiShape>();

        private MultiShape owner;

        private readonly List<int> picked = new List<int>();

        /// <summary>A copy that shares the geometry and has its own picked sub-shapes (from a pool).</summary>
        public MultiShape RequestWorkingClone()
        {
            MultiShape clone;
            lock (this.clones)
            {
                clone = this.clones.Count > 0 ? this.clones.Pop() : this.CreateWorkingClone();
            }
            clone.owner = this;
            return clone;
        }

        /// <summary>Gives a working clone back to the pool of the shape it came from.</summary>
        public void ReturnWorkingClone()
        {
            MultiShape from = this.owner;
            if (from == null)
            {
                throw new InvalidOperationException("ReturnWorkingClone: this shape is not a working clone");
            }
            this.owner = null;
            this.picked.Clear();
            lock (from.clones)
            {
                from.clones.Push(this);
            }
        }

        /// <summary>Picks the sub-shapes whose boxes touch the box (in the shape's frame); returns how many.</summary>
        public int Prepare(ref BoundingBox box)
        {
            this.picked.Clear();
            this.CollectSubShapes(ref box, this.picked);
            return this.picked.Count;
        }

        /// <summary>Makes the shape act as the index-th sub-shape picked by Prepare.</summary>
        public void SetCurrentShape(int index)
        {
            if (index < 0 || index >= this.picked.Count)
            {
                throw new ArgumentOutOfRangeException("index", "SetCurrentShape: " + index + " of " + this.picked.Count + " picked sub-shapes");
            }
            this.SelectSubShape(this.picked[index]);
        }

        internal abstract MultiShape CreateWorkingClone();

        internal abstract void CollectSubShapes(ref BoundingBox box, List<int> result);

        internal abstract void SelectSubShape(int subShape);

        /// <summary>The box around all sub-shapes, in the shape's frame.</summary>
        internal abstract BoundingBox LocalBounds { get; }

        /// <summary>Ray cast of the current sub-shape, in the shape's frame: origin + fraction * direction, fraction in [0, 1].</summary>
        internal abstract bool RaycastCurrent(Vector32 origin, Vector32 direction, out float fraction, out Vector32 normal);

        internal override BoundingBox GetBoundingBox(ref Matrix4x42 orientation)
        {
            Vector32 zero = Vector32.Zero;
            return this.LocalBounds.Transformed(ref orientation, ref zero);
        }

        internal override float ComputeMassInertia(out Vector32 centerOfMass, out Matrix4x42 inertia)
        {
            // a mesh has no inside: its box stands in for it
            BoundingBox box = this.LocalBounds;
            Vector32 size = box.Max - box.Min;
            float mass = Math.Max(size.X, 1e-3f) * Math.Max(size.Y, 1e-3f) * Math.Max(size.Z, 1e-3f);
            centerOfMass = (box.Min + box.Max) * 0.5f;
            inertia = PhysicsMath.Diagonal(mass * (size.Y * size.Y + size.Z * size.Z) / 12f, mass * (size.X * size.X + size.Z * size.Z) / 12f, mass * (size.X * size.X + size.Y * size.Y) / 12f);
            return mass;
        }
    }

    /// <summary>Convex shapes, each turned and moved within the compound's frame.</summary>
    public class CompoundCollisionShape : MultiShape
    {
        /// <summary>A child of a compound: its shape, orientation and position in the compound's frame.</summary>
        public class TransformedShape
        {
            private readonly CollisionShapeBase shape;

            internal readonly Matrix4x42 Orientation;

            internal readonly Vector32 Position;

            internal readonly BoundingBox Bounds;

            public TransformedShape(CollisionShapeBase shape, Matrix4x42 orientation, Vector32 position)
            {
                if (shape == null)
                {
                    throw new ArgumentNullException("shape");
                }
                if (shape is MultiShape)
                {
                    throw new ArgumentException("a compound's child must be convex, not " + shape.GetType().Name);
                }
                this.shape = shape;
                this.Orientation = orientation;
                this.Position = position;
                Matrix4x42 o = orientation;
                BoundingBox box = shape.GetBoundingBox(ref o);
                this.Bounds = new BoundingBox(box.Min + position, box.Max + position);
            }

            public CollisionShapeBase GetShape()
            {
                return this.shape;
            }
        }

        private readonly TransformedShape[] children;

        private readonly BoundingBox bounds;

        private TransformedShape current;

        public CompoundCollisionShape(List<TransformedShape> children)
        {
            if (children == null || children.Count == 0)
            {
                throw new ArgumentException("CompoundCollisionShape: no children");
            }
            this.children = children.ToArray();
            this.bounds = BoundingBox.Empty();
            foreach (TransformedShape child in this.children)
            {
                this.bounds.Extend(child.Bounds.Min);
                this.bounds.Extend(child.Bounds.Max);
            }
            this.current = this.children[0];
        }

        private CompoundCollisionShape(CompoundCollisionShape source)
        {
            this.children = source.children;
            this.bounds = source.bounds;
            this.current = source.children[0];
        }

        internal override MultiShape CreateWorkingClone()
        {
            return new CompoundCollisionShape(this);
        }

        internal override BoundingBox LocalBounds
        {
            get { return this.bounds; }
        }

        internal int ChildCount
        {
            get { return this.children.Length; }
        }

        internal override void CollectSubShapes(ref BoundingBox box, List<int> result)
        {
            for (int i = 0; i < this.children.Length; i++)
            {
                BoundingBox childBox = this.children[i].Bounds;
                if (childBox.Intersects(ref box))
                {
                    result.Add(i);
                }
            }
        }

        internal override void SelectSubShape(int subShape)
        {
            this.current = this.children[subShape];
        }

        internal override void SupportMapping(ref Vector32 direction, out Vector32 result)
        {
            Vector32 local = PhysicsMath.MulTransposed(direction, this.current.Orientation);
            Vector32 support;
            this.current.GetShape().SupportMapping(ref local, out support);
            result = PhysicsMath.Mul(support, this.current.Orientation) + this.current.Position;
        }

        internal override void GetCenter(out Vector32 center)
        {
            Vector32 local;
            this.current.GetShape().GetCenter(out local);
            center = PhysicsMath.Mul(local, this.current.Orientation) + this.current.Position;
        }

        internal override bool RaycastCurrent(Vector32 origin, Vector32 direction, out float fraction, out Vector32 normal)
        {
            Matrix4x42 o = this.current.Orientation;
            Vector32 p = this.current.Position;
            return CollisionDetector.RaycastConvex(this.current.GetShape(), ref o, ref p, origin, direction, out fraction, out normal);
        }

        internal override float ComputeMassInertia(out Vector32 centerOfMass, out Matrix4x42 inertia)
        {
            // each child's inertia turned into the compound's frame and moved to the common centre (parallel axis theorem)
            float total = 0f;
            Vector32 weighted = Vector32.Zero;
            float[] masses = new float[this.children.Length];
            Vector32[] centers = new Vector32[this.children.Length];
            Matrix4x42[] tensors = new Matrix4x42[this.children.Length];
            for (int i = 0; i < this.children.Length; i++)
            {
                TransformedShape child = this.children[i];
                Vector32 c;
                Matrix4x42 t;
                masses[i] = child.GetShape().ComputeMassInertia(out c, out t);
                centers[i] = PhysicsMath.Mul(c, child.Orientation) + child.Position;
                tensors[i] = PhysicsMath.Multiply(PhysicsMath.Multiply(Matrix4x42.Transpose(child.Orientation), t), child.Orientation);
                total += masses[i];
                weighted = weighted + centers[i] * masses[i];
            }
            centerOfMass = total > 0f ? weighted * (1f / total) : Vector32.Zero;
            inertia = default(Matrix4x42);
            for (int i = 0; i < this.children.Length; i++)
            {
                Vector32 d = centers[i] - centerOfMass;
                float m = masses[i];
                Matrix4x42 t = tensors[i];
                inertia.M11 += t.M11 + m * (d.Y * d.Y + d.Z * d.Z);
                inertia.M22 += t.M22 + m * (d.X * d.X + d.Z * d.Z);
                inertia.M33 += t.M33 + m * (d.X * d.X + d.Y * d.Y);
                inertia.M12 += t.M12 - m * d.X * d.Y;
                inertia.M13 += t.M13 - m * d.X * d.Z;
                inertia.M23 += t.M23 - m * d.Y * d.Z;
            }
            inertia.M21 = inertia.M12;
            inertia.M31 = inertia.M13;
            inertia.M32 = inertia.M23;
            return total;
        }
    }

    /// <summary>The triangles of a mesh as sub-shapes; shared by the octree and the grid mesh shapes.</summary>
    internal sealed class TriangleSet
    {
        internal readonly ITriangleIndex Index;

        private Vector32 a;

        private Vector32 b;

        private Vector32 c;

        internal TriangleSet(ITriangleIndex index)
        {
            this.Index = index;
        }

        internal void Select(int triangle)
        {
            Octree.TriangleIndices t = this.Index.Triangles[triangle];
            this.a = this.Index.Vertices[t.I0];
            this.b = this.Index.Vertices[t.I1];
            this.c = this.Index.Vertices[t.I2];
        }

        internal void Support(ref Vector32 direction, out Vector32 result)
        {
            float da = Vector32.Dot(ref this.a, ref direction);
            float db = Vector32.Dot(ref this.b, ref direction);
            float dc = Vector32.Dot(ref this.c, ref direction);
            result = da >= db ? (da >= dc ? this.a : this.c) : (db >= dc ? this.b : this.c);
        }

        internal Vector32 Center
        {
            get { return (this.a + this.b + this.c) * (1f / 3f); }
        }

        /// <summary>Möller-Trumbore, both faces; the normal is the face's, turned against the ray.</summary>
        internal bool Raycast(Vector32 origin, Vector32 direction, out float fraction, out Vector32 normal)
        {
            fraction = 0f;
            normal = Vector32.Zero;
            Vector32 e1 = this.b - this.a;
            Vector32 e2 = this.c - this.a;
            Vector32 p = Vector32.Cross(direction, e2);
            float det = Vector32.Dot(e1, p);
            if (Math.Abs(det) < 1e-12f)
            {
                return false;
            }
            float inv = 1f / det;
            Vector32 s = origin - this.a;
            float u = Vector32.Dot(s, p) * inv;
            if (u < 0f || u > 1f)
            {
                return false;
            }
            Vector32 q = Vector32.Cross(s, e1);
            float v = Vector32.Dot(direction, q) * inv;
            if (v < 0f || u + v > 1f)
            {
                return false;
            }
            float t = Vector32.Dot(e2, q) * inv;
            if (t < 0f || t > 1f)
            {
                return false;
            }
            fraction = t;
            normal = PhysicsMath.SafeNormalize(Vector32.Cross(e1, e2));
            if (Vector32.Dot(normal, direction) > 0f)
            {
                normal = Vector32.Negate(normal);
            }
            return true;
        }
    }

    /// <summary>A triangle mesh: its sub-shapes are the triangles of its set, the one selected is the current one.</summary>
    public abstract class TriangleSetShape : MultiShape
    {
        internal TriangleSet triangles;

        internal override BoundingBox LocalBounds
        {
            get { return this.triangles.Index.Bounds; }
        }

        internal override void CollectSubShapes(ref BoundingBox box, List<int> result)
        {
            this.triangles.Index.Query(ref box, result);
        }

        internal override void SelectSubShape(int subShape)
        {
            this.triangles.Select(subShape);
        }

        internal override void SupportMapping(ref Vector32 direction, out Vector32 result)
        {
            this.triangles.Support(ref direction, out result);
        }

        internal override void GetCenter(out Vector32 center)
        {
            center = this.triangles.Center;
        }

        internal override bool RaycastCurrent(Vector32 origin, Vector32 direction, out float fraction, out Vector32 normal)
        {
            return this.triangles.Raycast(origin, direction, out fraction, out normal);
        }
    }

    /// <summary>A triangle mesh whose triangles are found through an octree.</summary>
    public class TriangleMeshCollisionShape : TriangleSetShape
    {

        public TriangleMeshCollisionShape(Octree octree)
        {
            if (octree == null)
            {
                throw new ArgumentNullException("octree");
            }
            this.triangles = new TriangleSet(octree);
        }

        private TriangleMeshCollisionShape(TriangleSet source)
        {
            this.triangles = new TriangleSet(source.Index);
        }

        internal override MultiShape CreateWorkingClone()
        {
            return new TriangleMeshCollisionShape(this.triangles);
        }
    }

    /// <summary>A triangle mesh whose triangles are found through a uniform grid (the track's shape);
    /// it can be saved with protobuf (vertices, triangle indices and the grid's cell size).</summary>
    [ProtoContract]
    public class CollisionShape : TriangleSetShape
    {
        [ProtoMember(1)]
        private Vector32[] vertices;

        [ProtoMember(2)]
        private int[] indices;

        [ProtoMember(3)]
        private float cellSize;

        public CollisionShape(TriangleGrid grid)
        {
            if (grid == null)
            {
                throw new ArgumentNullException("grid");
            }
            this.vertices = grid.Vertices;
            this.indices = new int[grid.Triangles.Length * 3];
            for (int i = 0; i < grid.Triangles.Length; i++)
            {
                this.indices[i * 3] = grid.Triangles[i].I0;
                this.indices[i * 3 + 1] = grid.Triangles[i].I1;
                this.indices[i * 3 + 2] = grid.Triangles[i].I2;
            }
            this.cellSize = grid.CellSize;
            this.triangles = new TriangleSet(grid);
        }

        // for protobuf: the grid is built again after the fields are read
        private CollisionShape()
        {
        }

        [ProtoAfterDeserialization]
        private void Rebuild()
        {
            Vector32[] points = this.vertices ?? new Vector32[0];
            int[] list = this.indices ?? new int[0];
            Octree.TriangleIndices[] tris = new Octree.TriangleIndices[list.Length / 3];
            for (int i = 0; i < tris.Length; i++)
            {
                tris[i] = new Octree.TriangleIndices(list[i * 3], list[i * 3 + 1], list[i * 3 + 2]);
            }
            this.triangles = new TriangleSet(new TriangleGrid(points, tris, this.cellSize));
        }

        internal override MultiShape CreateWorkingClone()
        {
            CollisionShape clone = new CollisionShape();
            clone.vertices = this.vertices;
            clone.indices = this.indices;
            clone.cellSize = this.cellSize;
            clone.triangles = new TriangleSet(this.triangles.Index);
            return clone;
        }
    }
}
