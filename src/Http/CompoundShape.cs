/*
 * Compound collider assembled from transformed child colliders. AddChild and RemoveChild edit a
 * list of engine child entries, and Build turns that list into the engine compound shape stored in
 * NativeShape. PhysicsBody calls Build itself when NativeShape is still null, so changes made
 * after that point do not reach bodies that already exist.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using ProtoBuf;

namespace Http
{
    [ProtoContract, IdForParent(1001)]
    public class CompoundShape : ColliderShape, ICompoundShape
    {
        [ProtoMember(1)]
        private List<Results.CompoundCollisionShape.TransformedShape> children = new List<Results.CompoundCollisionShape.TransformedShape>();

        public CompoundShape() : base()
        {

        }

        /// <summary>
        /// Shapes that are not colliders are ignored. The child's NativeShape is read at this
        /// moment, so the child must already have its engine shape, and later changes to the child
        /// do not reach this entry.
        /// </summary>
        public void AddChild(Shape shape, Achievements.Vec3 position, Achievements.Quat rotation)
        {
            if (shape is ColliderShape)
            {
                ColliderShape child = shape as ColliderShape;
                Geometry.Vector32 localPosition = TypeConverter.ToInternalVector(position);
                Geometry.Matrix4x42 orientation = TypeConverter.QuaternionToMatrix(rotation);
                Results.CompoundCollisionShape.TransformedShape item = new Results.CompoundCollisionShape.TransformedShape(child.NativeShape, orientation, localPosition);
                this.children.Add(item);
            }
        }

        public void RemoveChild(Shape shape)
        {
            if (shape is ColliderShape)
            {
                ColliderShape targetShape = shape as ColliderShape;
                // The matches are copied with ToList before any removal, because removing from a
                // List while enumerating it throws. Every entry holding the target's engine shape
                // is removed, so a child added twice is removed completely.
                foreach (Results.CompoundCollisionShape.TransformedShape item in 
                    (from child in this.children
                    where child.GetShape() == targetShape.NativeShape
                    select child).ToList())
                {
                    this.children.Remove(item);
                }
            }
        }

        public void Build()
        {
            // With no children NativeShape is left as it was, which is null for a fresh compound;
            // PhysicsBody then logs an error and creates no engine body.
            if (this.children.Count > 0)
            {
                this.NativeShape = new Results.CompoundCollisionShape(this.children);
            }
        }
    }
}
