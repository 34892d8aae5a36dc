using System.Collections.Generic;
using ProtoBuf;

namespace HouseClient.Domain
{
    /// <summary>Reply of the cloud to a saved house: its id there and its images as stored.</summary>
    [ProtoContract]
    public class HouseSaveResponse
    {
        [ProtoMember(1)]
        public int Id;
        [ProtoMember(2)]
        public List<HouseImage> Images;
    }
}
