using System.Collections.Generic;
using ProtoBuf;

namespace HouseClient.Domain
{
    /// <summary>Houses of a user to delete (o=d), restore (o=rd) or delete for good (o=pd).</summary>
    [ProtoContract]
    public class DeleteArgs
    {
        [ProtoMember(1)]
        public List<int> List;
        [ProtoMember(2)]
        public int UserId;
        [ProtoMember(3)]
        public string RegDate;
    }
}
