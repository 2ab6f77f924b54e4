/*
 * Serializable group record holding GroupId and Margin; PhysicsBody uses Margin as the friction of
 * its material.
 */
using ProtoBuf;
using UnityEngine;
using Achievements;

namespace Http
{
    [ProtoContract]
    public class PhysicsGroupInfo
    {
        [ProtoMember(1)]
        public int GroupId;
        [ProtoMember(2)]
        public float Margin;
        /// <summary>
        /// The priority argument becomes GroupId and the speed argument becomes Margin.
        /// </summary>
        public PhysicsGroupInfo(int iPriority, float fSpeed)
        {
            this.GroupId = iPriority;
            this.Margin = fSpeed;
        }
    }
}
