using System.Collections.Generic;
using ProtoBuf;

namespace HouseClient.Domain
{
    /// <summary>Houses shared to the user with the mobile number MobileNo (o=addlist); sent empty to check a mobile number (o=isval).</summary>
    [ProtoContract]
    public class HouseShareAddArgs
    {
        [ProtoMember(1)]
        public string MobileNo;
        [ProtoMember(2)]
        public List<HouseData> List;
    }
}
