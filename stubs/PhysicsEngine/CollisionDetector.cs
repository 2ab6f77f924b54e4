// Stand-in for the rigid-body physics engine that the game embedded (namespaces Geometry and Results):
// a small working replacement written from the game's calls. This file: the narrow phase. Two convex
// shapes (a multi-shape acts as its current sub-shape) are tested with Minkowski Portal Refinement on
// their support mappings; on overlap it gives a contact point (midway between the two surfaces), the
// normal (unit, pointing from the second shape towards the first: the way to push the first one out)
// and the penetration depth along it. A ray against a convex shape is found by halving the segment
// until its end touches the surface; the normal there is the one that pushes that point out.
using System;
using Geometry;

namespace Results
{
    public static class CollisionDetector
    {
        private const float PortalTolerance = 1e-6f;

        private const int MaxIterations = 40;

        /// <summary>A shape placed in the world by an orientation and a position.</summary>
        private struct Placed
        {
            public CollisionShapeBase Shape;

            public Matrix4x42 Orientation;

            public Vector32 Position;

            public Placed(CollisionShapeBase shape, Matrix4x42 orientation, Vector32 position)
            {
                this.Shape = shape;
                this.Orientation = orientation;
                this.Position = position;
            }

            public Vector32 Support(Vector32 worldDirection)
            {
                Vector32 local = PhysicsMath.MulTransposed(worldDirection, this.Orientation);
                Vector32 support;
                this.Shape.SupportMapping(ref local, out support);
                return PhysicsMath.Mul(support, this.Orientation) + this.Position;
            }

            public Vector32 Center()
            {
                Vector32 center;
                this.Shape.GetCenter(out center);
                return PhysicsMath.Mul(center, this.Orientation) + this.Position;
            }
        }

        /// <summary>Whether the two placed shapes overlap, and if so where, along which normal (from shape2 towards shape1) and how deep.</summary>
        public static bool Detect(CollisionShapeBase shape1, CollisionShapeBase shape2, ref Matrix4x42 orientation1, ref Matrix4x42 orientation2, ref Vector32 position1, ref Vector32 position2, out Vector32 point, out Vector32 normal, out float penetration)
        {
            if (shape1 == null || shape2 == null)
            {
                throw new ArgumentNullException(shape1 == null ? "shape1" : "shape2");
            }
            Placed a = new Placed(shape1, orientation1, position1);
            Placed b = new Placed(shape2, orientation2, position2);
            return Mpr(ref a, ref b, out point, out normal, out penetration);
        }

        /// <summary>Whether the world point lies inside the placed convex shape.</summary>
        internal static bool ContainsPoint(CollisionShapeBase shape, ref Matrix4x42 orientation, ref Vector32 position, Vector32 point)
        {
            SegmentShape probe = new SegmentShape { A = point, B = point };
            Placed a = new Placed(probe, Matrix4x42.Identity, Vector32.Zero);
            Placed b = new Placed(shape, orientation, position);
            Vector32 p, n;
            float depth;
            return Mpr(ref a, ref b, out p, out n, out depth);
        }

        /// <summary>The first point of the segment origin + t * direction (t in [0, 1]) inside the placed convex shape.</summary>
        internal static bool RaycastConvex(CollisionShapeBase shape, ref Matrix4x42 orientation, ref Vector32 position, Vector32 origin, Vector32 direction, out float fraction, out Vector32 normal)
        {
            fraction = 0f;
            normal = Vector32.Zero;
            SegmentShape probe = new SegmentShape { A = origin, B = origin + direction };
            Placed a = new Placed(probe, Matrix4x42.Identity, Vector32.Zero);
            Placed b = new Placed(shape, orientation, position);
            Vector32 p, n;
            float depth;
            if (!Mpr(ref a, ref b, out p, out n, out depth))
            {
                return false;
            }
            Vector32 back = Vector32.Negate(PhysicsMath.SafeNormalize(direction));
            if (ContainsPoint(shape, ref orientation, ref position, origin))
            {
                // the ray starts inside the shape
                normal = back;
                return true;
            }
            float low = 0f;
            float high = 1f;
            for (int i = 0; i < 26; i++)
            {
                float mid = (low + high) * 0.5f;
                probe.B = origin + direction * mid;
                if (Mpr(ref a, ref b, out p, out n, out depth))
                {
                    high = mid;
                }
                else
                {
                    low = mid;
                }
            }
            fraction = high;
            float length = direction.Length();
            Vector32 inside = origin + direction * Math.Min(1f, high + 1e-3f / Math.Max(length, 1e-6f));
            probe.A = inside;
            probe.B = inside;
            normal = Mpr(ref a, ref b, out p, out n, out depth) ? n : back;
            return true;
        }

        private static void Support(ref Placed a, ref Placed b, Vector32 direction, out Vector32 onA, out Vector32 onB, out Vector32 difference)
        {
            onA = a.Support(Vector32.Negate(direction));
            onB = b.Support(direction);
            difference = onB - onA;
        }

        // Minkowski Portal Refinement on the difference B - A: the origin lies inside it when the shapes overlap.
        private static bool Mpr(ref Placed a, ref Placed b, out Vector32 point, out Vector32 normal, out float penetration)
        {
            point = Vector32.Zero;
            normal = Vector32.Zero;
            penetration = 0f;

            // v0: a point deep inside the difference
            Vector32 v01 = a.Center();
            Vector32 v02 = b.Center();
            Vector32 v0 = v02 - v01;
            if (v0.LengthSquared() < 1e-12f)
            {
                v0 = new Vector32(1e-5f, 0f, 0f);
            }

            // v1: support towards the origin
            Vector32 n = Vector32.Negate(v0);
            Vector32 v11, v12, v1;
            Support(ref a, ref b, n, out v11, out v12, out v1);
            if (Vector32.Dot(v1, n) <= 0f)
            {
                return false;
            }

            n = Vector32.Cross(v1, v0);
            if (n.LengthSquared() < 1e-12f)
            {
                // the origin lies on the line through v0 and v1
                normal = PhysicsMath.SafeNormalize(v1 - v0);
                point = (v11 + v12) * 0.5f;
                penetration = Vector32.Dot(v1, normal);
                return true;
            }

            Vector32 v21, v22, v2;
            Support(ref a, ref b, n, out v21, out v22, out v2);
            if (Vector32.Dot(v2, n) <= 0f)
            {
                return false;
            }

            n = Vector32.Cross(v1 - v0, v2 - v0);
            if (Vector32.Dot(n, v0) > 0f)
            {
                Swap(ref v1, ref v2);
                Swap(ref v11, ref v21);
                Swap(ref v12, ref v22);
                n = Vector32.Negate(n);
            }

            // find a portal (v1, v2, v3) that the ray from v0 through the origin passes
            Vector32 v31, v32, v3;
            int phase1 = 0;
            while (true)
            {
                if (++phase1 > MaxIterations)
                {
                    return false;
                }
                Support(ref a, ref b, n, out v31, out v32, out v3);
                if (Vector32.Dot(v3, n) <= 0f)
                {
                    return false;
                }
                if (Vector32.Dot(Vector32.Cross(v1, v3), v0) < 0f)
                {
                    v2 = v3; v21 = v31; v22 = v32;
                    n = Vector32.Cross(v1 - v0, v3 - v0);
                    continue;
                }
                if (Vector32.Dot(Vector32.Cross(v3, v2), v0) < 0f)
                {
                    v1 = v3; v11 = v31; v12 = v32;
                    n = Vector32.Cross(v3 - v0, v2 - v0);
                    continue;
                }
                break;
            }

            // move the portal out to the surface of the difference
            bool hit = false;
            int phase2 = 0;
            while (true)
            {
                n = Vector32.Cross(v2 - v1, v3 - v1);
                if (n.LengthSquared() < 1e-20f)
                {
                    // a flat portal through the origin: touching
                    normal = PhysicsMath.SafeNormalize(Vector32.Negate(v0));
                    point = (v11 + v12 + v21 + v22 + v31 + v32) * (1f / 6f);
                    penetration = 0f;
                    return true;
                }
                n = PhysicsMath.SafeNormalize(n);
                float distance = Vector32.Dot(n, v1);
                if (distance >= 0f)
                {
                    hit = true;
                }
                Vector32 v41, v42, v4;
                Support(ref a, ref b, n, out v41, out v42, out v4);
                float delta = Vector32.Dot(v4 - v3, n);
                float depth = Vector32.Dot(v4, n);
                if (delta <= PortalTolerance || depth <= 0f || ++phase2 > MaxIterations)
                {
                    if (hit)
                    {
                        normal = n;
                        penetration = Math.Max(0f, depth);
                        point = ContactPoint(n * distance, v1, v2, v3, v11, v21, v31, v12, v22, v32);
                    }
                    return hit;
                }
                Vector32 split = Vector32.Cross(v4, v0);
                if (Vector32.Dot(v1, split) > 0f)
                {
                    if (Vector32.Dot(v2, split) > 0f)
                    {
                        v1 = v4; v11 = v41; v12 = v42;
                    }
                    else
                    {
                        v3 = v4; v31 = v41; v32 = v42;
                    }
                }
                else
                {
                    if (Vector32.Dot(v3, split) > 0f)
                    {
                        v2 = v4; v21 = v41; v22 = v42;
                    }
                    else
                    {
                        v1 = v4; v11 = v41; v12 = v42;
                    }
                }
            }
        }

        // the origin's projection on the portal, in the portal's barycentric coordinates, mapped back onto both shapes
        private static Vector32 ContactPoint(Vector32 projected, Vector32 v1, Vector32 v2, Vector32 v3, Vector32 a1, Vector32 a2, Vector32 a3, Vector32 b1, Vector32 b2, Vector32 b3)
        {
            Vector32 e0 = v2 - v1;
            Vector32 e1 = v3 - v1;
            Vector32 e2 = projected - v1;
            float d00 = Vector32.Dot(e0, e0);
            float d01 = Vector32.Dot(e0, e1);
            float d11 = Vector32.Dot(e1, e1);
            float d20 = Vector32.Dot(e2, e0);
            float d21 = Vector32.Dot(e2, e1);
            float denominator = d00 * d11 - d01 * d01;
            if (Math.Abs(denominator) < 1e-20f)
            {
                return (a1 + a2 + a3 + b1 + b2 + b3) * (1f / 6f);
            }
            float v = (d11 * d20 - d01 * d21) / denominator;
            float w = (d00 * d21 - d01 * d20) / denominator;
            float u = 1f - v - w;
            Vector32 onA = a1 * u + a2 * v + a3 * w;
            Vector32 onB = b1 * u + b2 * v + b3 * w;
            return (onA + onB) * 0.5f;
        }

        private static void Swap(ref Vector32 left, ref Vector32 right)
        {
            Vector32 swap = left;
            left = right;
            right = swap;
        }
    }
}
