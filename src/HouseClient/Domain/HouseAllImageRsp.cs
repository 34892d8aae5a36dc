using ProtoBuf;

namespace HouseClient.Domain
{
    /// <summary>Where the cloud already keeps an image with this CRC, and how many houses use it.</summary>
    [ProtoContract]
    public class HouseAllImageRsp
    {
        [ProtoMember(1)]
        public string Crc;
        [ProtoMember(2)]
        public int ServerId;
        [ProtoMember(3)]
        public string CreateDate;
        [ProtoMember(4)]
        public int Number;
    }
}
