/*
 * Value record of one contact found by PhysicsWorld.OnObjectAdded, naming the other body and that
 * body's group.
 */
using UnityEngine;
using Achievements;

namespace Http
{
    public struct Contact
    {
        /// <summary>
        /// Receives the penetration depth from the collision detector; ToString prints it under the
        /// label "Interval".
        /// </summary>
        public float Time;

        /// <summary>
        /// The other body's group at detection time, which may be null.
        /// </summary>
        public PhysicsGroupInfo Tag;

        public Achievements.Vec3 Normal;

        public BodyBase Body;

        public Achievements.Vec3 Point;

        public Contact(float _f, Achievements.Vec3 _hp, Achievements.Vec3 _n, BodyBase _obj, PhysicsGroupInfo _pShape)
        {
            this.Time = _f;
            this.Point = _hp;
            this.Normal = _n;
            this.Body = _obj;
            this.Tag = _pShape;
        }

        public override string ToString()
        {
            return "Interval: " + this.Time + " Point: " + this.Point + " Normal: " + this.Normal;
        }
    }
}
