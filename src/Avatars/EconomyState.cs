/*
 * Protobuf contract holding the persisted economy state: last update time, spent health and
 * pending ticks.
 */
using System;
using ProtoBuf;

namespace Avatars
{
    [ProtoContract]
    public class EconomyState
    {
        [ProtoMember(2)]
        public int HealthSpent;

        [ProtoMember(3)]
        public int PendingTicks;

        [ProtoMember(1)]
        public DateTime LastUpdateTime;
    }
}
