/*
 * Protobuf message carrying the list of house follow-ups that a follow-up search returns.
 */
using System.Collections.Generic;
using ProtoBuf;

namespace HouseClient
{
    /// <summary>The follow-ups found.</summary>
    [ProtoContract]
    public class HouseFollowUpSearchResult
    {
        [ProtoMember(1)]
        public List<HouseFollowUp> List;
    }
}
