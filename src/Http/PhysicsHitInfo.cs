/*
 * Result of PhysicsWorld.Raycast: the hit body, its group, the hit point, the normalized surface
 * normal and the fraction along the ray.
 */
using Achievements;
using UnityEngine;

namespace Http
{
    public struct PhysicsHitInfo
    {
        /// <summary>
        /// 0 at the ray's start and 1 at its end, because the ray direction is end minus start.
        /// </summary>
        public float Fraction;

        public PhysicsGroupInfo Tag;

        public Achievements.Vec3 Normal;

        public BodyBase Body;

        public Achievements.Vec3 Point;

        public PhysicsHitInfo(float _f, Achievements.Vec3 _hp, Achievements.Vec3 _n, BodyBase _obj, PhysicsGroupInfo _pShape)
        {
            this.Fraction = _f;
            this.Point = _hp;
            this.Normal = _n;
            this.Body = _obj;
            this.Tag = _pShape;
        }
    }
}
