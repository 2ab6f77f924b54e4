/*
 * Serializable base of all shapes; here the support point is the zero vector.
 */
using UnityEngine;
using ProtoBuf;

namespace Http
{
    [ProtoContract]
    public class Shape
    {
        public Shape()
        {
        }

        public virtual Achievements.Vec3 GetSupportPoint(float mass)
        {
            return Achievements.Vec3.Zero;
        }
    }
}
