using ProtoBuf;

namespace HouseClient.Domain
{
    /// <summary>Names a stored image (Crc, CreateTime, ServerId, UserId, HouseId); the reply carries its bytes.</summary>
    [ProtoContract]
    public class UploadImageArgs
    {
        [ProtoMember(1)]
        public string Crc;
        [ProtoMember(2)]
        public string CreateTime;
        [ProtoMember(3)]
        public int ServerId;
        [ProtoMember(4)]
        public int UserId;
        [ProtoMember(5)]
        public int HouseId;
        [ProtoMember(6)]
        public byte[] Buffer;
    }
}
