using System;
using HouseClient;

namespace WorkerRemind
{
    /// <summary>
    /// 一条工作提醒：到 RemindTime 时提醒一次
    /// </summary>
    public class WorkerRemindItem
    {
        /// <summary> 提醒时间 </summary>
        public DateTime RemindTime { get; set; }

        /// <summary> 提醒时要做的事（如"带客户看房"） </summary>
        public string TimeRemindPointDes { get; set; }

        public string CustomerName { get; set; }

        /// <summary> 客户的交易类型：出售、出租 </summary>
        public HouseDataType TradeType { get; set; }

        public string HouseName { get; set; }

        /// <summary> 已提醒过 </summary>
        public bool IsReminded { get; set; }
    }

    public static class HouseDataExtend
    {
        /// <summary>
        /// 交易类型的显示文字
        /// </summary>
        public static string ToDisplayString(this HouseDataType tradeType)
        {
            return tradeType == HouseDataType.Rent ? "出租" : "出售";
        }
    }
}
