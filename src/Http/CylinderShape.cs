/*
 * Cylinder collider whose engine shape SetCylinderSize creates; ShapeFactory caches instances by
 * radius and height.
 */
using UnityEngine;
using ProtoBuf;

namespace Http
{
    [ProtoContract, IdForParent(1003)]
    public class CylinderShape : ColliderShape, ICylinderShape
    {
        public CylinderShape() : base()
        {

        }

        /// <summary>
        /// Replaces NativeShape, and bodies already created keep their earlier engine shape.
        /// </summary>
        public void SetCylinderSize(float radius, float height)
        {
            this.NativeShape = new Results.CylinderCollisionShape(radius, height);
        }
    }
}
