using ProtoBuf;

namespace HouseClient.Domain
{
    /// <summary>Asks the cloud for one house of a user.</summary>
    [ProtoContract]
    public class GetHouseDataArgs
    {
        [ProtoMember(1)]
        public int HouseId;
        [ProtoMember(2)]
        public int UserId;
    }
}
