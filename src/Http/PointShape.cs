/*
 * Collider that SetPoint builds as an engine box of the given size; ShapeFactory hands it out for
 * box requests.
 */
using UnityEngine;
using ProtoBuf;


namespace Http
{
    [ProtoContract, IdForParent(1000)]
    public class PointShape : ColliderShape, IPointShape
    {
        public PointShape() : base()
        {

        }

        /// <summary>
        /// Replaces NativeShape with a new engine box whose size is the given vector.
        /// </summary>
        public void SetPoint(Achievements.Vec3 size)
        {
            this.NativeShape = new Results.BoxCollisionShape(TypeConverter.ToInternalVector(size));
        }
    }
}
