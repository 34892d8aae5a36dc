using System;
using ProtoBuf;

namespace HouseClient
{
    /// <summary>Sets the status of a house of a user.</summary>
    [ProtoContract]
    public class HouseStatusArgs
    {
        [ProtoMember(1)]
        public DateTime CreateDate;
        [ProtoMember(2)]
        public int HouseId;
        [ProtoMember(3)]
        public int UserId;
        [ProtoMember(4)]
        public string Stauts;
    }
}
