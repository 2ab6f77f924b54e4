// Stand-in for the rigid-body physics engine that the game embedded (namespaces Geometry and Results):
// a small working replacement written from the game's calls. This file: the convex collision shapes,
// each described by its support mapping (the farthest point of the shape in a direction, in the shape's
// own frame), with its mass and inertia at density 1. Sizes as the game's shape classes pass them:
// a box by its full size, a capsule by the length of its straight part and its radius, a cylinder by
// its height and radius (ShapeCache.CreateFromCollider passes the capsule's straight length first);
// capsule and cylinder stand along the Y axis, as Unity's colliders do.
using System;
using System.Collections.Generic;
using Geometry;

namespace Results
{
    public abstract class CollisionShapeBase
    {
        /// <summary>The farthest point of the shape in the direction, in the shape's frame.</summary>
        internal abstract void SupportMapping(ref Vector32 direction, out Vector32 result);

        /// <summary>A point inside the shape, in the shape's frame.</summary>
        internal virtual void GetCenter(out Vector32 center)
        {
            center = Vector32.Zero;
        }

        /// <summary>The box around the shape turned by the orientation (not moved), from its support points.</summary>
        internal virtual BoundingBox GetBoundingBox(ref Matrix4x42 orientation)
        {
            BoundingBox box;
            box.Min = new Vector32(-this.Extent(Vector32.NegUnitX, ref orientation), -this.Extent(Vector32.NegUnitY, ref orientation), -this.Extent(Vector32.NegUnitZ, ref orientation));
            box.Max = new Vector32(this.Extent(Vector32.UnitX, ref orientation), this.Extent(Vector32.UnitY, ref orientation), this.Extent(Vector32.UnitZ, ref orientation));
            return box;
        }

        private float Extent(Vector32 worldAxis, ref Matrix4x42 orientation)
        {
            Vector32 local = PhysicsMath.MulTransposed(worldAxis, orientation);
            Vector32 support;
            this.SupportMapping(ref local, out support);
            return Vector32.Dot(PhysicsMath.Mul(support, orientation), worldAxis);
        }

        /// <summary>Mass (= volume at density 1), centre of mass and inertia about it, in the shape's frame.</summary>
        internal virtual float ComputeMassInertia(out Vector32 centerOfMass, out Matrix4x42 inertia)
        {
            return SampleMassInertia(this, out centerOfMass, out inertia);
        }

        /// <summary>The shape's mass at density 1 (its volume), its centre of mass and its inertia tensor.</summary>
        public static float CalculateMassInertia(CollisionShapeBase shape, out Vector32 centerOfMass, out Matrix4x42 inertia)
        {
            if (shape == null)
            {
                throw new ArgumentNullException("shape");
            }
            return shape.ComputeMassInertia(out centerOfMass, out inertia);
        }

        /// <summary>Mass properties of any convex shape by sampling a grid of points in its box and keeping those inside.</summary>
        internal static float SampleMassInertia(CollisionShapeBase shape, out Vector32 centerOfMass, out Matrix4x42 inertia)
        {
            const int n = 12;
            Matrix4x42 identity = Matrix4x42.Identity;
            BoundingBox box = shape.GetBoundingBox(ref identity);
            Vector32 size = box.Max - box.Min;
            Vector32 cell = new Vector32(size.X / n, size.Y / n, size.Z / n);
            float cellVolume = cell.X * cell.Y * cell.Z;
            List<Vector32> inside = new List<Vector32>();
            Vector32 zero = Vector32.Zero;
            for (int i = 0; i < n; i++)
            {
                for (int j = 0; j < n; j++)
                {
                    for (int k = 0; k < n; k++)
                    {
                        Vector32 p = box.Min + new Vector32((i + 0.5f) * cell.X, (j + 0.5f) * cell.Y, (k + 0.5f) * cell.Z);
                        if (CollisionDetector.ContainsPoint(shape, ref identity, ref zero, p))
                        {
                            inside.Add(p);
                        }
                    }
                }
            }
            centerOfMass = Vector32.Zero;
            inertia = default(Matrix4x42);
            if (inside.Count == 0 || cellVolume <= 0f)
            {
                return 0f;
            }
            foreach (Vector32 p in inside)
            {
                centerOfMass = centerOfMass + p;
            }
            centerOfMass = centerOfMass * (1f / inside.Count);
            foreach (Vector32 q in inside)
            {
                Vector32 p = q - centerOfMass;
                inertia.M11 += (p.Y * p.Y + p.Z * p.Z) * cellVolume;
                inertia.M22 += (p.X * p.X + p.Z * p.Z) * cellVolume;
                inertia.M33 += (p.X * p.X + p.Y * p.Y) * cellVolume;
                inertia.M12 -= p.X * p.Y * cellVolume;
                inertia.M13 -= p.X * p.Z * cellVolume;
                inertia.M23 -= p.Y * p.Z * cellVolume;
            }
            inertia.M21 = inertia.M12;
            inertia.M31 = inertia.M13;
            inertia.M32 = inertia.M23;
            return inside.Count * cellVolume;
        }
    }

    /// <summary>A box of the given full size, centred on its origin.</summary>
    public class BoxCollisionShape : CollisionShapeBase
    {
        private readonly Vector32 halfSize;

        public BoxCollisionShape(Vector32 size)
        {
            this.halfSize = new Vector32(Math.Abs(size.X) * 0.5f, Math.Abs(size.Y) * 0.5f, Math.Abs(size.Z) * 0.5f);
        }

        internal override void SupportMapping(ref Vector32 direction, out Vector32 result)
        {
            result.X = direction.X >= 0f ? this.halfSize.X : -this.halfSize.X;
            result.Y = direction.Y >= 0f ? this.halfSize.Y : -this.halfSize.Y;
            result.Z = direction.Z >= 0f ? this.halfSize.Z : -this.halfSize.Z;
        }

        internal override float ComputeMassInertia(out Vector32 centerOfMass, out Matrix4x42 inertia)
        {
            float x = this.halfSize.X * 2f, y = this.halfSize.Y * 2f, z = this.halfSize.Z * 2f;
            float mass = x * y * z;
            centerOfMass = Vector32.Zero;
            inertia = PhysicsMath.Diagonal(mass * (y * y + z * z) / 12f, mass * (x * x + z * z) / 12f, mass * (x * x + y * y) / 12f);
            return mass;
        }
    }

    public class SphereCollisionShape : CollisionShapeBase
    {
        private readonly float radius;

        public SphereCollisionShape(float radius)
        {
            this.radius = Math.Abs(radius);
        }

        internal override void SupportMapping(ref Vector32 direction, out Vector32 result)
        {
            result = PhysicsMath.SafeNormalize(direction) * this.radius;
        }

        internal override float ComputeMassInertia(out Vector32 centerOfMass, out Matrix4x42 inertia)
        {
            float mass = 4f / 3f * (float)Math.PI * this.radius * this.radius * this.radius;
            float i = 0.4f * mass * this.radius * this.radius;
            centerOfMass = Vector32.Zero;
            inertia = PhysicsMath.Diagonal(i, i, i);
            return mass;
        }
    }

    /// <summary>A capsule along Y: a straight part of the given length with half spheres of the radius at its ends.</summary>
    public class CapsuleCollisionShape : CollisionShapeBase
    {
        private readonly float length;

        private readonly float radius;

        public CapsuleCollisionShape(float length, float radius)
        {
            this.length = Math.Abs(length);
            this.radius = Math.Abs(radius);
        }

        internal override void SupportMapping(ref Vector32 direction, out Vector32 result)
        {
            result = PhysicsMath.SafeNormalize(direction) * this.radius;
            result.Y += direction.Y >= 0f ? this.length * 0.5f : -this.length * 0.5f;
        }

        internal override float ComputeMassInertia(out Vector32 centerOfMass, out Matrix4x42 inertia)
        {
            // a cylinder plus a sphere split in two, each half moved out to an end (parallel axis theorem)
            float r = this.radius, h = this.length;
            float cylinder = (float)Math.PI * r * r * h;
            float sphere = 4f / 3f * (float)Math.PI * r * r * r;
            float iyy = cylinder * r * r / 2f + 0.4f * sphere * r * r;
            float halfOffset = h / 2f + 3f * r / 8f;
            float hemisphereOwn = (0.4f - (3f / 8f) * (3f / 8f)) * sphere * r * r;
            float ixx = cylinder * (3f * r * r + h * h) / 12f + hemisphereOwn + sphere * halfOffset * halfOffset;
            centerOfMass = Vector32.Zero;
            inertia = PhysicsMath.Diagonal(ixx, iyy, ixx);
            return cylinder + sphere;
        }
    }

    /// <summary>A cylinder along Y of the given height and radius.</summary>
    public class CylinderCollisionShape : CollisionShapeBase
    {
        private readonly float height;

        private readonly float radius;

        public CylinderCollisionShape(float height, float radius)
        {
            this.height = Math.Abs(height);
            this.radius = Math.Abs(radius);
        }

        internal override void SupportMapping(ref Vector32 direction, out Vector32 result)
        {
            Vector32 side = PhysicsMath.SafeNormalize(new Vector32(direction.X, 0f, direction.Z)) * this.radius;
            result = new Vector32(side.X, direction.Y >= 0f ? this.height * 0.5f : -this.height * 0.5f, side.Z);
        }

        internal override float ComputeMassInertia(out Vector32 centerOfMass, out Matrix4x42 inertia)
        {
            float r = this.radius, h = this.height;
            float mass = (float)Math.PI * r * r * h;
            float ixx = mass * (3f * r * r + h * h) / 12f;
            centerOfMass = Vector32.Zero;
            inertia = PhysicsMath.Diagonal(ixx, mass * r * r / 2f, ixx);
            return mass;
        }
    }

    /// <summary>The convex hull of a set of points (the support point is the point farthest in the direction).</summary>
    public class ConvexHullCollisionShape : CollisionShapeBase
    {
        private readonly Vector32[] points;

        private readonly Vector32 center;

        public ConvexHullCollisionShape(List<Vector32> points)
        {
            if (points == null || points.Count == 0)
            {
                throw new ArgumentException("ConvexHullCollisionShape: no points");
            }
            this.points = points.ToArray();
            Vector32 sum = Vector32.Zero;
            foreach (Vector32 p in this.points)
            {
                sum = sum + p;
            }
            this.center = sum * (1f / this.points.Length);
        }

        internal override void SupportMapping(ref Vector32 direction, out Vector32 result)
        {
            int best = 0;
            float bestDot = Vector32.Dot(ref this.points[0], ref direction);
            for (int i = 1; i < this.points.Length; i++)
            {
                float dot = Vector32.Dot(ref this.points[i], ref direction);
                if (dot > bestDot)
                {
                    bestDot = dot;
                    best = i;
                }
            }
            result = this.points[best];
        }

        internal override void GetCenter(out Vector32 center)
        {
            center = this.center;
        }
    }

    /// <summary>A segment from A to B (a point when they are equal): the probe of a ray cast.</summary>
    internal sealed class SegmentShape : CollisionShapeBase
    {
        internal Vector32 A;

        internal Vector32 B;

        internal override void SupportMapping(ref Vector32 direction, out Vector32 result)
        {
            result = Vector32.Dot(ref this.A, ref direction) >= Vector32.Dot(ref this.B, ref direction) ? this.A : this.B;
        }

        internal override void GetCenter(out Vector32 center)
        {
            center = (this.A + this.B) * 0.5f;
        }
    }
}
