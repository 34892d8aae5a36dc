/*
 * Wraps one follow-up as protobuf field 1 for HouseFollowUpM.SaveHouseFollowUp.
 */
using ProtoBuf;

namespace HouseClient
{
    /// <summary>A follow-up to save.</summary>
    [ProtoContract]
    public class HouseFollowUpAddArgs
    {
        [ProtoMember(1)]
        public HouseFollowUp HouseFollowUp;
    }
}
