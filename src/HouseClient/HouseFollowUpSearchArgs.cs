using ProtoBuf;

namespace HouseClient
{
    /// <summary>Asks for the follow-ups of a house.</summary>
    [ProtoContract]
    public class HouseFollowUpSearchArgs
    {
        [ProtoMember(1)]
        public int HouseId;
        [ProtoMember(2)]
        public int UserId;
    }
}
