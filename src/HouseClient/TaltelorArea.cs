/*
 * Declares a CommunityInfo subtype that only passes its key and handler to the base.
 */
namespace HouseClient
{
    public class TaltelorArea : CommunityInfo
    {
        public TaltelorArea(string key, GetCommunityInfoListHandler getCommunityInfoListHandler) : base(key, getCommunityInfoListHandler)
        {
        }
    }
}
