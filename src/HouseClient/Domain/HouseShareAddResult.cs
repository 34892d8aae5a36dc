using ProtoBuf;

namespace HouseClient.Domain
{
    /// <summary>Reply of the cloud to a share: Code 200 is OK.</summary>
    [ProtoContract]
    public class HouseShareAddResult
    {
        [ProtoMember(1)]
        public int Code;
    }
}
