/*
 * Protobuf message for one follow-up note. HouseFollowUpForm fills HouseId, UserId, Content and
 * CreateTime and leaves Id at 0.
 */
using System;
using ProtoBuf;

namespace HouseClient
{
    /// <summary>One follow-up note on a house.</summary>
    [ProtoContract]
    public class HouseFollowUp
    {
        [ProtoMember(1)]
        public int Id;
        [ProtoMember(2)]
        public int HouseId;
        [ProtoMember(3)]
        public int UserId;
        [ProtoMember(4)]
        public string Content;
        [ProtoMember(5)]
        public DateTime CreateTime;
    }
}
