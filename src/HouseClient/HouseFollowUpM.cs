/*
 * Routes house follow-up saves and list queries to the cloud helper or to the local database
 * helper, choosing again on every call from the current user's save mode.
 */
using HouseCommon;
namespace HouseClient
{
    public class HouseFollowUpM
    {
        /// <summary>
        /// 保存房产跟进信息
        /// </summary>
        /// <param name="args"></param>
        public static HouseFollowUpAddResult SaveHouseFollowUp(HouseFollowUpAddArgs args)
        {
            HouseFollowUpAddResult result = new HouseFollowUpAddResult();
            // In cloud mode the helper's result replaces the empty one built above, so Code is
            // whatever the cloud call returned.
            if (HouseGlobal.CurrentUser.SaveModel == HouseSaveMode.Cloud)
            {
                result = CouldAres.CouldHelper.SaveHouseFollowUp(args);
            }
            else
            {
                // The local path reports success by setting Code to 200 itself; a save that throws
                // reaches the caller rather than changing Code.
                HouseDbHelper.SaveHouseFollowUp(args.HouseFollowUp);
                result.Code = 200;
            }

            return result;
        }

        /// <summary>
        /// 获取房产跟进列表
        /// </summary>
        /// <param name="args"></param>
        /// <returns></returns>
        public static HouseFollowUpSearchResult GetHouseFollowUpList(HouseFollowUpSearchArgs args)
        {
            HouseFollowUpSearchResult result = new HouseFollowUpSearchResult();
            if (HouseGlobal.CurrentUser.SaveModel == HouseSaveMode.Cloud)
            {
                result = CouldAres.CouldHelper.GetHouseFollowUpList(args);
            }
            else
            {
                result = HouseDbHelper.GetHouseFollowUpList(args);
            }

            return result;
        }
    }
}
