using Google.ProtoBuf;

namespace HouseClient.Domain
{
    /// <summary>Houses shared to another user (o=addlist); sent empty to check a mobile number (o=isval).</summary>
    [ProtoContract]
    public class HouseShareAddArgs
    {
    }
}
