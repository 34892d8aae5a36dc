using System.Collections.Generic;
using ProtoBuf;

namespace HouseClient
{
    /// <summary>One page of a user's houses from the cloud; Req is the request it answers.</summary>
    [ProtoContract]
    public class HouseListPage
    {
        [ProtoMember(1)]
        public HouseListRequest Req;
        [ProtoMember(2)]
        public int RecoredCount;
        [ProtoMember(3)]
        public List<HouseData> List;
    }
}
