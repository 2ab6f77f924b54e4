/*
 * Sphere collider whose engine shape SetRadius creates; ShapeFactory caches spheres by radius.
 */
using UnityEngine;
using ProtoBuf;

namespace Http
{
    [ProtoContract, IdForParent(1004)]
    public class SphereShape : ColliderShape, ISphereShape
    {
        public SphereShape() : base()
        {

        }

        /// <summary>
        /// Replaces NativeShape, and bodies already created keep their earlier engine sphere.
        /// </summary>
        public void SetRadius(float radius)
        {
            this.NativeShape = new Results.SphereCollisionShape(radius);
        }
    }
}
