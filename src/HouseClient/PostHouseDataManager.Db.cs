/*
 * Fills PostHouseDataManager's two database hooks. LoadDataId fills an item's DataId before a
 * delete or refresh, and SavePost records a successful post. Both log and swallow any exception,
 * so the posting thread goes on to the next item.
 */
using System;

namespace HouseClient
{
    public partial class PostHouseDataManager
    {
        /// <summary>
        /// 记下发布成功的房源（CheckIsPost 据此提示已发布过），云端保存时同时交给云端
        /// </summary>
        partial void LoadDataId(PostItem item)
        {
            try
            {
                item.DataId = HouseDbHelper.GetPostDataId(item.Data.DbId, item.SiteUser.WebSite.SiteId, item.SiteUser.UserName);
            }
            catch (Exception ex)
            {
                LogManager.Error("PostHouseDataManager.LoadDataId", ex);
            }
        }

        partial void SavePost(PostItem item)
        {
            try
            {
                // The last argument is true only when the current user's SaveModel is
                // HouseSaveMode.Net.
                HouseDbHelper.UpdatePost(item.Data.DbId, item.SiteUser.WebSite.SiteId, item.Data.Title, item.Status.Url, item.Status.RemoteKey, item.SiteUser.UserName, DateTime.Now, HouseGlobal.CurrentUser.SaveModel == HouseSaveMode.Net);
            }
            catch (Exception ex)
            {
                LogManager.Error("PostHouseDataManager.SavePost", ex);
            }
        }
    }
}
