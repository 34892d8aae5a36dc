using ProtoBuf;

namespace HouseClient
{
    /// <summary>Where an image with a known CRC is stored: CDate (yyMMdd) and ServerId (-1: none).</summary>
    [ProtoContract]
    public class ImageCrcInfo
    {
        [ProtoMember(1)]
        public string CDate;
        [ProtoMember(2)]
        public int ServerId;
    }
}
