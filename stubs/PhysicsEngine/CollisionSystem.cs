// Stand-in for the rigid-body physics engine that the game embedded (namespaces Geometry and Results):
// a small working replacement written from the game's calls. This file: the collision system. It holds
// the world's bodies, finds the pairs whose boxes overlap (sweep and prune along X), runs the narrow
// phase on them (a multi-shape against a convex one, sub-shape by sub-shape; two multi-shapes are not
// tested) and casts rays: the segment origin .. origin + direction, fraction in [0, 1]; the callback may
// turn a hit down; with closest set the nearest accepted hit wins, else the first accepted one.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Geometry;

namespace Callbacks
{
    /// <summary>Asked for each body that a ray hits: true to accept the hit.</summary>
    public delegate bool RaycastCallback(RigidBody body, Vector32 normal, float fraction);
}

namespace Results
{
    /// <summary>A contact between two bodies: the normal points from Body2 towards Body1.</summary>
    internal sealed class ContactPoint
    {
        internal RigidBody Body1;
        internal RigidBody Body2;
        internal Vector32 Point;
        internal Vector32 Normal;
        internal float Penetration;
        // solver state
        internal Vector32 R1;
        internal Vector32 R2;
        internal float NormalMass;
        internal float TargetVelocity;
        internal float NormalImpulse;
        internal Vector32 TangentImpulse;
        internal float Friction;
    }

    public abstract class CollisionSystem
    {
        protected readonly List<RigidBody> bodies = new List<RigidBody>();

        /// <summary>Runs the narrow phase of the pairs on several threads.</summary>
        public bool UseMultithreading { get; set; }

        internal void AddBody(RigidBody body)
        {
            this.bodies.Add(body);
        }

        internal bool RemoveBody(RigidBody body)
        {
            return this.bodies.Remove(body);
        }

        internal void Clear()
        {
            this.bodies.Clear();
        }

        /// <summary>The pairs of bodies whose boxes overlap.</summary>
        internal abstract void FindPairs(List<KeyValuePair<RigidBody, RigidBody>> pairs);

        /// <summary>The contacts of all overlapping pairs that can collide.</summary>
        internal List<ContactPoint> Detect()
        {
            List<KeyValuePair<RigidBody, RigidBody>> pairs = new List<KeyValuePair<RigidBody, RigidBody>>();
            this.FindPairs(pairs);
            List<ContactPoint> contacts = new List<ContactPoint>();
            if (this.UseMultithreading && pairs.Count > 1)
            {
                Parallel.ForEach(pairs, pair =>
                {
                    List<ContactPoint> found = new List<ContactPoint>();
                    DetectPair(pair.Key, pair.Value, found);
                    lock (contacts)
                    {
                        contacts.AddRange(found);
                    }
                });
            }
            else
            {
                foreach (KeyValuePair<RigidBody, RigidBody> pair in pairs)
                {
                    DetectPair(pair.Key, pair.Value, contacts);
                }
            }
            return contacts;
        }

        internal static bool CanCollide(RigidBody a, RigidBody b)
        {
            if (!a.IsCollidable || !b.IsCollidable)
            {
                return false;
            }
            // at least one of them must be moved by the solver
            return a.IsDynamic || b.IsDynamic;
        }

        private static void DetectPair(RigidBody body1, RigidBody body2, List<ContactPoint> contacts)
        {
            MultiShape multi1 = body1.GetShape() as MultiShape;
            MultiShape multi2 = body2.GetShape() as MultiShape;
            if (multi1 != null && multi2 != null)
            {
                return;
            }
            if (multi1 == null && multi2 == null)
            {
                Vector32 p1 = body1.GetPosition(), p2 = body2.GetPosition();
                Matrix4x42 o1 = body1.GetOrientation(), o2 = body2.GetOrientation();
                Vector32 point, normal;
                float depth;
                if (CollisionDetector.Detect(body1.GetShape(), body2.GetShape(), ref o1, ref o2, ref p1, ref p2, out point, out normal, out depth))
                {
                    contacts.Add(new ContactPoint { Body1 = body1, Body2 = body2, Point = point, Normal = normal, Penetration = depth });
                }
                return;
            }
            RigidBody multiBody = multi1 != null ? body1 : body2;
            RigidBody other = multi1 != null ? body2 : body1;
            MultiShape clone = (multi1 ?? multi2).RequestWorkingClone();
            try
            {
                Vector32 mp = multiBody.GetPosition(), op = other.GetPosition();
                Matrix4x42 mo = multiBody.GetOrientation(), oo = other.GetOrientation();
                BoundingBox local = ToLocal(other.GetBoundingBox(), mp, mo);
                int count = clone.Prepare(ref local);
                for (int i = 0; i < count; i++)
                {
                    clone.SetCurrentShape(i);
                    Vector32 point, normal;
                    float depth;
                    if (CollisionDetector.Detect(clone, other.GetShape(), ref mo, ref oo, ref mp, ref op, out point, out normal, out depth))
                    {
                        contacts.Add(new ContactPoint { Body1 = multiBody, Body2 = other, Point = point, Normal = normal, Penetration = depth });
                    }
                }
            }
            finally
            {
                clone.ReturnWorkingClone();
            }
        }

        // a world box seen from a body's frame
        private static BoundingBox ToLocal(BoundingBox world, Vector32 position, Matrix4x42 orientation)
        {
            Vector32[] corners = new Vector32[8];
            world.GetCorners(corners);
            for (int i = 0; i < 8; i++)
            {
                corners[i] = PhysicsMath.MulTransposed(corners[i] - position, orientation);
            }
            return BoundingBox.CreateFromPoints(corners);
        }

        /// <summary>Casts the segment origin .. origin + direction against the collidable bodies.</summary>
        public bool Raycast(Vector32 origin, Vector32 direction, Callbacks.RaycastCallback callback, out RigidBody body, out Vector32 normal, out float fraction, bool closest)
        {
            body = null;
            normal = Vector32.Zero;
            fraction = float.MaxValue;
            foreach (RigidBody candidate in this.bodies.ToArray())
            {
                if (!candidate.IsCollidable)
                {
                    continue;
                }
                BoundingBox box = candidate.GetBoundingBox();
                if (!box.SegmentIntersects(origin, direction))
                {
                    continue;
                }
                float f;
                Vector32 n;
                if (!RaycastBody(candidate, origin, direction, out f, out n))
                {
                    continue;
                }
                if (f >= fraction)
                {
                    continue;
                }
                if (callback != null && !callback(candidate, n, f))
                {
                    continue;
                }
                body = candidate;
                normal = n;
                fraction = f;
                if (!closest)
                {
                    break;
                }
            }
            return body != null;
        }

        private static bool RaycastBody(RigidBody body, Vector32 origin, Vector32 direction, out float fraction, out Vector32 normal)
        {
            Vector32 position = body.GetPosition();
            Matrix4x42 orientation = body.GetOrientation();
            MultiShape multi = body.GetShape() as MultiShape;
            if (multi == null)
            {
                return CollisionDetector.RaycastConvex(body.GetShape(), ref orientation, ref position, origin, direction, out fraction, out normal);
            }
            // in the body's frame, each sub-shape near the segment
            Vector32 localOrigin = PhysicsMath.MulTransposed(origin - position, orientation);
            Vector32 localDirection = PhysicsMath.MulTransposed(direction, orientation);
            BoundingBox segmentBox = new BoundingBox(localOrigin, localOrigin);
            segmentBox.Extend(localOrigin + localDirection);
            fraction = float.MaxValue;
            normal = Vector32.Zero;
            MultiShape clone = multi.RequestWorkingClone();
            try
            {
                int count = clone.Prepare(ref segmentBox);
                for (int i = 0; i < count; i++)
                {
                    clone.SetCurrentShape(i);
                    float f;
                    Vector32 n;
                    if (clone.RaycastCurrent(localOrigin, localDirection, out f, out n) && f < fraction)
                    {
                        fraction = f;
                        normal = PhysicsMath.Mul(n, orientation);
                    }
                }
            }
            finally
            {
                clone.ReturnWorkingClone();
            }
            return fraction <= 1f;
        }
    }

    /// <summary>Finds overlapping boxes by sorting the bodies along X and sweeping.</summary>
    public class SweepAndPruneCollisionSystem : CollisionSystem
    {
        internal override void FindPairs(List<KeyValuePair<RigidBody, RigidBody>> pairs)
        {
            RigidBody[] sorted = this.bodies.ToArray();
            Array.Sort(sorted, (a, b) => a.GetBoundingBox().Min.X.CompareTo(b.GetBoundingBox().Min.X));
            for (int i = 0; i < sorted.Length; i++)
            {
                BoundingBox boxI = sorted[i].GetBoundingBox();
                for (int j = i + 1; j < sorted.Length; j++)
                {
                    BoundingBox boxJ = sorted[j].GetBoundingBox();
                    if (boxJ.Min.X > boxI.Max.X)
                    {
                        break;
                    }
                    if (boxI.Intersects(ref boxJ) && CanCollide(sorted[i], sorted[j]))
                    {
                        pairs.Add(new KeyValuePair<RigidBody, RigidBody>(sorted[i], sorted[j]));
                    }
                }
            }
        }
    }
}
