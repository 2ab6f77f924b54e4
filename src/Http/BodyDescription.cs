/*
 * Serializable description of a body: its shape, pose, center offset, collision group, mass and
 * layer, as protobuf members 1 to 7.
 */
using UnityEngine;
using App.Core;
using ProtoBuf;

namespace Http
{
    [ProtoContract]
    public class BodyDescription
    {
        [ProtoMember(1)]
        public Shape Shape;

        [ProtoMember(2)]
        public Achievements.Vec3 Position = Achievements.Vec3.Zero;

        [ProtoMember(3)]
        public Achievements.Quat Rotation;

        [ProtoMember(4)]
        public Achievements.Vec3 CenterOffset = Achievements.Vec3.Zero;

        [ProtoMember(5)]
        public int CollisionGroup;

        [ProtoMember(6)]
        public float Mass;

        [ProtoMember(7)]
        public int Layer;

        /// <summary>
        /// Left empty for deserialization, so Rotation stays the all-zero default and
        /// CollisionGroup and Layer stay 0, unlike in the other constructor.
        /// </summary>
        public BodyDescription()
        {
        }

        public BodyDescription(Shape _providedShape, Achievements.Vec3? _position = null, Achievements.Quat? _orientation = null, Achievements.Vec3? _localOffset = null, float fMass = 0f)
        {
            this.Shape = _providedShape;
            if (_position.HasValue)
            {
                this.Position = _position.Value;
            }
            // A missing orientation becomes the identity quaternion (0,0,0,1).
            this.Rotation = (_orientation.HasValue ? _orientation.Value : new Achievements.Quat(0f, 0f, 0f, 1f));
            if (_localOffset.HasValue)
            {
                this.CenterOffset = _localOffset.Value;
                // The offset is folded into Position: position (1,2,3) with offset (0,1,0) stores
                // (1,3,3). PhysicsSceneObject.LateUpdate subtracts the rotated offset again when
                // it places the transform.
                this.Position += this.CenterOffset;
            }
            this.CollisionGroup = -1;
            this.Mass = fMass;
            this.Layer = -1;
        }
    }
}
