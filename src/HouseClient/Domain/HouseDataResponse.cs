using System.Collections.Generic;
using ProtoBuf;

namespace HouseClient.Domain
{
    /// <summary>Reply of the cloud to a house request: the house and where it was posted.</summary>
    [ProtoContract]
    public class HouseDataResponse
    {
        [ProtoMember(1)]
        public HouseData Data;
        [ProtoMember(2)]
        public List<HousePostItem> PostItems;
    }
}
