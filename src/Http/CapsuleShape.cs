/*
 * Capsule collider whose engine shape SetCapsuleSize creates; ShapeFactory caches instances by
 * radius and height.
 */
using UnityEngine;
using ProtoBuf;

namespace Http
{
    [ProtoContract, IdForParent(1006)]
    public class CapsuleShape : ColliderShape, ICapsuleShape
    {
        public CapsuleShape() : base()
        {

        }

        /// <summary>
        /// Each call replaces NativeShape, and bodies already created keep the engine shape they
        /// were built with.
        /// </summary>
        public void SetCapsuleSize(float radius, float height)
        {
            this.NativeShape = new Results.CapsuleCollisionShape(radius, height);
        }
    }
}
