/*
 * Protobuf contract for one listing post; the tags 1 to 6, not the field order, identify each
 * value on the wire, so they must stay unchanged.
 */
using ProtoBuf;

namespace HouseClient.Domain
{
    /// <summary>One posting of a house on a listing site.</summary>
    [ProtoContract]
    public class HousePostItem
    {
        [ProtoMember(1)]
        public int HouseId;
        [ProtoMember(2)]
        public int SiteId;
        [ProtoMember(3)]
        public string Title;
        [ProtoMember(4)]
        public string Url;
        [ProtoMember(5)]
        public string DataId;
        [ProtoMember(6)]
        public string AccountName;
    }
}
