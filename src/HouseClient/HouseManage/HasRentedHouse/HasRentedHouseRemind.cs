/*
 * Carries counts of rented houses due for rent collection and nearing lease end, passed to
 * handlers through the delegate.
 */
namespace HouseClient.HouseManage.HasRentedHouse
{
    /// <summary>
    /// 已出租房源提醒：需要收租的条数、快到租期的条数
    /// </summary>
    public class HasRentedHouseRemind
    {
        public int ChargeCount { get; set; }

        public int MaturityCount { get; set; }
    }

    public delegate void HasRentedHouseRemindHandler(HasRentedHouseRemind hasRentedHouseRemind);
}
