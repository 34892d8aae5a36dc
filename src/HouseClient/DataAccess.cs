/*
 * Helpers over the Default database: one reads the EnableNotify setting and one deletes rent
 * records by house id.
 */
namespace HouseClient
{
    /// <summary>
    /// 本地库里的设置与出租记录
    /// </summary>
    public static class DataAccess
    {
        /// <summary>
        /// 新房源是否弹窗提醒：设置表没有 EnableNotify 或其值不为 0 时提醒
        /// </summary>
        public static bool IsEnableNotify()
        {
            object value = DbHelper.ExecuteScalar(DBKey.Default, "SELECT Value FROM Setting WHERE Name=@Name", "@Name", "EnableNotify");
            // A missing row gives null and counts as enabled. Only a stored value whose text is
            // "0" disables notification.
            return value == null || value.ToString() != "0";
        }

        /// <summary>
        /// 删除房源的出租记录
        /// </summary>
        public static void DeleteRentHouseInfo(int houseId)
        {
            DbHelper.ExecuteNonQuery(DBKey.Default, "DELETE FROM RentHouseInfo WHERE HouseId=@HouseId", "@HouseId", houseId);
        }
    }
}
