/*
 * Protobuf contract carrying a single float physics value under tag 2.
 */
#define DEBUG_LOG
#define DEBUG_WARNING
#define DEBUG_ERROR

using ProtoBuf;

namespace Achievements3
{
    [ProtoContract]
    public class PhysicsData
    {
        [ProtoMember(2)]
        public float Physics;
    }
}
