/*
 * Physics manager that runs a sweep-and-prune collision system and a dynamics world, and maps each
 * engine RigidBody back to its BodyBase. IsReady creates the engine, Close tears it down and Reset
 * does both, so bodies must be added after IsReady. AddObject puts dynamic bodies into the engine
 * world and the bodies map, while static bodies go only into staticBodies. OnObjectAdded gathers
 * the contacts a new body has with dynamic bodies already in the world. Raycast and its filter
 * resolve engine hits back through the bodies map.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace Http
{
    public class PhysicsWorld : PhysicsManager
    {
        /// <summary>
        /// Holds dynamic bodies only. OnObjectAdded, Raycast and RaycastFilter look bodies up here,
        /// and the indexer throws KeyNotFoundException for an engine body that is missing from it.
        /// </summary>
        private Dictionary<Geometry.RigidBody, BodyBase> bodies = new Dictionary<Geometry.RigidBody, BodyBase>();

        /// <summary>
        /// Static bodies are tracked here but never added to the engine world.
        /// </summary>
        private Dictionary<Geometry.RigidBody, BodyBase> staticBodies = new Dictionary<Geometry.RigidBody, BodyBase>();

        private Results.CollisionSystem collisionSystem;

        private Geometry.DynamicsWorld nativeWorld;

        public PhysicsWorld(float stepRate)
        {
            // Shapes gets the caching ShapeFactory before Configure runs.
            this.Shapes = new ShapeFactory();
            this.Configure(stepRate);
        }

        [CompilerGenerated]
        [SpecialName]
        public Geometry.DynamicsWorld GetNativeWorld()
        {
            return this.nativeWorld;
        }

        [CompilerGenerated]
        [SpecialName]
        protected void SetNativeWorld(Geometry.DynamicsWorld world)
        {
            this.nativeWorld = world;
        }

        /// <summary>
        /// Until IsReady has created the engine world, nothing happens beyond the base call.
        /// Dictionary.Add throws ArgumentException if the same engine body is added twice.
        /// </summary>
        public override void AddObject(BodyBase body)
        {
            base.AddObject(body);
            if (this.GetNativeWorld() != null && body is PhysicsBody)
            {
                PhysicsBody physicsBody = body as PhysicsBody;
                if (physicsBody.NativeBody != null)
                {
                    if (physicsBody.IsStatic())
                    {
                        this.staticBodies.Add(physicsBody.NativeBody, physicsBody);
                        return;
                    }
                    this.GetNativeWorld().AddBody(physicsBody.NativeBody);
                    this.bodies.Add(physicsBody.NativeBody, physicsBody);
                }
            }
        }

        /// <summary>
        /// Rebuilds body.Contacts from scratch. For each non-static engine body whose bounding box
        /// overlaps this body's box on X, Z and Y, a collision test runs, and each hit is added
        /// with the other body and its group. The other body must be in the bodies map, or the
        /// lookup throws.
        /// </summary>
        public override void OnObjectAdded(BodyBase body)
        {
            base.OnObjectAdded(body);
            if (body is PhysicsBody)
            {
                PhysicsBody physicsBody = body as PhysicsBody;
                Geometry.RigidBody nativeBody = physicsBody.NativeBody;
                body.HasContacts = false;
                body.Contacts.Clear();
                foreach (Geometry.RigidBody other in this.GetNativeWorld().GetBodies())
                {
                    if (!other.IsStatic())
                    {
                        if (other.BoundingBox.Min.X <= nativeBody.BoundingBox.Max.X && other.BoundingBox.Max.X >= nativeBody.BoundingBox.Min.X)
                        {
                            if (other.BoundingBox.Min.Z <= nativeBody.BoundingBox.Max.Z && other.BoundingBox.Max.Z >= nativeBody.BoundingBox.Min.Z)
                            {
                                if (other.BoundingBox.Min.Y <= nativeBody.BoundingBox.Max.Y && other.BoundingBox.Max.Y >= nativeBody.BoundingBox.Min.Y)
                                {
                                    // When either shape is a MultiShape, only its sub-shapes near
                                    // the other body are tested.
                                    bool bodyIsMultiShape = nativeBody.GetShape() is Results.MultiShape;
                                    bool otherIsMultiShape = other.GetShape() is Results.MultiShape;
                                    if (bodyIsMultiShape || otherIsMultiShape)
                                    {
                                        bool swapped = false;
                                        Geometry.RigidBody multiBody;
                                        Geometry.RigidBody otherBody;
                                        // If the other body's shape is a MultiShape, that body
                                        // takes the multi role even when both are; swapped records
                                        // this so the normal can be flipped back to this body's
                                        // side.
                                        if (other.GetShape() is Results.MultiShape)
                                        {
                                            swapped = true;
                                            multiBody = other;
                                            otherBody = nativeBody;
                                        }
                                        else
                                        {
                                            otherBody = other;
                                            multiBody = nativeBody;
                                        }
                                        Results.MultiShape multiShape = multiBody.GetShape() as Results.MultiShape;
                                        // Works on a clone. The clone is returned on both the
                                        // empty and the non-empty path, together with the pooled
                                        // corner array.
                                        multiShape = multiShape.RequestWorkingClone();
                                        Geometry.Vector32 multiPosition = multiBody.GetPosition();
                                        Geometry.Matrix4x42 multiOrientation = multiBody.GetOrientation();
                                        // For a rotation matrix the transpose is its inverse, so
                                        // this maps world vectors into the multi body's frame.
                                        Geometry.Matrix4x42 inverseOrientation = Geometry.Matrix4x42.Transpose(multiOrientation);
                                        Geometry.Vector32 otherPosition = otherBody.GetPosition();
                                        Geometry.Matrix4x42 otherOrientation = otherBody.GetOrientation();
                                        Geometry.Vector32[] corners = Geometry.BoundingBox.CornerPool.Rent();
                                        otherBody.GetBoundingBox().GetCorners(corners);
                                        // The 8 corners of the other body's box are moved into the
                                        // multi body's local frame: subtract its position, then
                                        // rotate by the inverse. The box around them selects the
                                        // candidate sub-shapes. With the multi body at (10,0,0)
                                        // and no rotation, the corner (11,1,0) becomes (1,1,0).
                                        for (int i = 0; i < 8; i++)
                                        {
                                            Geometry.Vector32.SubtractInto(ref corners[i], ref multiPosition, out corners[i]);
                                            Geometry.Vector32.TransformInto(ref corners[i], ref inverseOrientation, out corners[i]);
                                        }
                                        Geometry.BoundingBox localBox = Geometry.BoundingBox.CreateFromPoints(corners);
                                        // Returns how many sub-shapes overlap the local box; each
                                        // is selected in turn with SetCurrentShape before it is
                                        // tested.
                                        int subShapeCount = multiShape.Prepare(ref localBox);
                                        if (subShapeCount == 0)
                                        {
                                            Geometry.BoundingBox.CornerPool.Return(corners);
                                            multiShape.ReturnWorkingClone();
                                        }
                                        else
                                        {
                                            for (int index = 0; index < subShapeCount; index++)
                                            {
                                                multiShape.SetCurrentShape(index);
                                                Geometry.Vector32 point;
                                                Geometry.Vector32 normal;
                                                float penetration;
                                                if (Results.CollisionDetector.Detect(multiShape, otherBody.GetShape(), ref multiOrientation, ref otherOrientation, ref multiPosition, ref otherPosition, out point, out normal, out penetration))
                                                {
                                                    body.HasContacts = true;
                                                    if (swapped)
                                                    {
                                                        // Flipped so that the normal reads as if this body
                                                        // were the first shape.
                                                        normal = Geometry.Vector32.Negate(normal);
                                                    }
                                                    // Time receives the penetration depth.
                                                    body.Contacts.Add(new Contact(penetration, TypeConverter.FromInternalVector(point), TypeConverter.FromInternalVector(normal), this.bodies[other], this.bodies[other].GetGroup()));
                                                }
                                            }
                                            Geometry.BoundingBox.CornerPool.Return(corners);
                                            multiShape.ReturnWorkingClone();
                                        }
                                    }
                                    else
                                    {
                                        // Plain case: both shapes are tested directly with their
                                        // world poses.
                                        Geometry.Vector32 bodyPosition = nativeBody.GetPosition();
                                        Geometry.Matrix4x42 bodyOrientation = nativeBody.GetOrientation();
                                        Geometry.Vector32 otherPosition = other.GetPosition();
                                        Geometry.Matrix4x42 otherOrientation = other.GetOrientation();
                                        Geometry.Vector32 point;
                                        Geometry.Vector32 normal;
                                        float penetration;
                                        if (Results.CollisionDetector.Detect(nativeBody.GetShape(), other.GetShape(), ref bodyOrientation, ref otherOrientation, ref bodyPosition, ref otherPosition, out point, out normal, out penetration))
                                        {
                                            body.HasContacts = true;
                                            body.Contacts.Add(new Contact(penetration, TypeConverter.FromInternalVector(point), TypeConverter.FromInternalVector(normal), this.bodies[other], this.bodies[other].GetGroup()));
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                return;
            }
        }

        /// <summary>
        /// Clears and drops the engine world and the collision system. Until IsReady runs again,
        /// AddObject and RemoveObject skip engine work and Step skips the engine step.
        /// </summary>
        public override bool Close()
        {
            base.Close();
            if (this.GetNativeWorld() != null)
            {
                this.GetNativeWorld().Clear();
            }
            this.SetNativeWorld(null);
            this.collisionSystem = null;
            return true;
        }

        /// <summary>
        /// The body gets the current engine world; a body created before IsReady gets null, which
        /// only ApplyImpulse uses.
        /// </summary>
        public override BodyBase CreateObject(Shape shape, bool isFrozen, bool isStatic = false)
        {
            return new PhysicsBody(shape, isFrozen, this.GetNativeWorld(), isStatic);
        }

        /// <summary>
        /// Builds a single-threaded sweep-and-prune system and a new dynamics world around it, with
        /// an allowed penetration of 0.1. Each call replaces the previous world, so bodies added
        /// earlier are not in the new one.
        /// </summary>
        public override bool IsReady()
        {
            base.IsReady();
            this.collisionSystem = new Results.SweepAndPruneCollisionSystem();
            this.collisionSystem.UseMultithreading = false;
            this.SetNativeWorld(new Geometry.DynamicsWorld(this.collisionSystem));
            this.GetNativeWorld().GetContactSettings().SetAllowedPenetration(0.1f);
            return true;
        }

        /// <summary>
        /// Engine removal happens before the base call, the reverse of the order in AddObject.
        /// </summary>
        public override void RemoveObject(BodyBase body)
        {
            if (this.GetNativeWorld() != null && body is PhysicsBody)
            {
                PhysicsBody physicsBody = body as PhysicsBody;
                if (physicsBody.NativeBody != null)
                {
                    if (physicsBody.IsStatic())
                    {
                        this.staticBodies.Remove(physicsBody.NativeBody);
                    }
                    else
                    {
                        this.GetNativeWorld().RemoveBody(physicsBody.NativeBody);
                        this.bodies.Remove(physicsBody.NativeBody);
                    }
                }
            }
            base.RemoveObject(body);
        }

        /// <summary>
        /// Close followed by IsReady leaves an empty engine world, so bodies must be added again.
        /// </summary>
        public override bool Reset()
        {
            base.Reset();
            this.Close();
            this.IsReady();
            return true;
        }

        /// <summary>
        /// The engine step, scaled by GetUnitScale, runs between SleepAll and the base Step, with
        /// WakeAll last. Without a world the engine step is skipped, but the other calls still run.
        /// </summary>
        public override void Step()
        {
            this.SleepAll();
            if (this.GetNativeWorld() != null)
            {
                this.GetNativeWorld().Step(this.GetUnitScale(), false);
            }
            base.Step();
            this.WakeAll();
        }

        /// <summary>
        /// Requires IsReady first, because collisionSystem is null before it. The mask and filter
        /// are stored on the manager before the query, so they are set while RaycastFilter runs.
        /// The ray direction is end minus start, so the fraction maps onto the segment: start
        /// (0,0,0), end (10,0,0) and fraction 0.3 give the point (3,0,0). Hits beyond fraction 1
        /// are rejected.
        /// </summary>
        public override bool Raycast(out PhysicsHitInfo hitInfo, Achievements.Vec3 start, Achievements.Vec3 end, uint mask, PhysicsManager.CollisionFilter filter, bool option = true)
        {
            this.CollisionMask = mask;
            Geometry.Vector32 origin = TypeConverter.ToInternalVector(start);
            Geometry.Vector32 direction = TypeConverter.ToInternalVector(end - start);
            this.Filter = filter;
            Geometry.RigidBody hitBody;
            Geometry.Vector32 hitNormal;
            float fraction;
            bool result = this.collisionSystem.Raycast(origin, direction, new Callbacks.RaycastCallback(this.RaycastFilter), out hitBody, out hitNormal, out fraction, option);
            // hitInfo is always assigned, as an out parameter must be, and on a miss it keeps all
            // default values.
            hitInfo = new PhysicsHitInfo();
            if (result && hitBody != null && fraction <= 1f)
            {
                hitInfo.Fraction = fraction;
                hitInfo.Normal = TypeConverter.FromInternalVector(hitNormal);
                hitInfo.Normal.Normalize();
                hitInfo.Point = TypeConverter.FromInternalVector(origin + direction * fraction);
                // The hit body must be a dynamic body registered in bodies.
                hitInfo.Body = this.bodies[hitBody];
                hitInfo.Tag = hitInfo.Body.GetGroup();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Called by the collision system for each candidate body: it maps the engine body back to
        /// its BodyBase and defers to CanCollide with the converted normal and the fraction.
        /// </summary>
        private bool RaycastFilter(Geometry.RigidBody body, Geometry.Vector32 normal, float fraction)
        {
            BodyBase target = this.bodies[body];
            return this.CanCollide(target, TypeConverter.FromInternalVector(normal), fraction);
        }
    }
}
