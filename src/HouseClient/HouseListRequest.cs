using ProtoBuf;

namespace HouseClient
{
    /// <summary>Asks the cloud for the houses of a user of one type and sub-type.</summary>
    [ProtoContract]
    public class HouseListRequest
    {
        [ProtoMember(1)]
        public int UserId;
        [ProtoMember(2)]
        public HouseDataSubType SubType;
        [ProtoMember(3)]
        public HouseDataType Type;
    }
}
