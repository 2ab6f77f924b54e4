/*
 * Base for shapes backed by an engine collision shape, which is held in NativeShape and serialized
 * as protobuf member 1.
 */
using UnityEngine;
using ProtoBuf;

namespace Http
{
    [ProtoContract]
    public class ColliderShape : Shape
    {
        [ProtoMember(1)]
        public Results.CollisionShapeBase NativeShape;

        public ColliderShape()
        {
        }

        /// <summary>
        /// Returns the diagonal (M11, M22, M33) of the inertia matrix that CalculateMassInertia
        /// computes for NativeShape; PhysicsBody.ApplyForce turns it into a diagonal matrix.
        /// </summary>
        public override Achievements.Vec3 GetSupportPoint(float mass)
        {
            Geometry.Vector32 centerOfMass = new Geometry.Vector32();
            Geometry.Matrix4x42 inertia = new Geometry.Matrix4x42();
            Results.CollisionShapeBase.CalculateMassInertia(this.NativeShape, out centerOfMass, out inertia);
            return new Achievements.Vec3(inertia.M11, inertia.M22, inertia.M33);
        }
    }
}
