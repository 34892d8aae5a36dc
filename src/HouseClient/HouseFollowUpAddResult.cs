using ProtoBuf;

namespace HouseClient
{
    /// <summary>Reply to a saved follow-up: Code 200 is OK.</summary>
    [ProtoContract]
    public class HouseFollowUpAddResult
    {
        [ProtoMember(1)]
        public int Code;
    }
}
