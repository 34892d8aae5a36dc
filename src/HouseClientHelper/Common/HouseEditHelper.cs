using System;
using HouseClient;

namespace HouseClient
{
    /// <summary>
    /// 把一条房源加到主窗口的房源列表
    /// </summary>
    public delegate void AddHouseData(HouseData data);
}

namespace HouseClientHelper.Common
{
    /// <summary>
    /// 房源编辑的公共入口：采集、导入等处得到房源后，经 AddHouseDataHandler 交给主窗口显示
    /// </summary>
    public static class HouseEditHelper
    {
        /// <summary>
        /// 主窗口启动时设置（MainForm.AddDataToGrid）
        /// </summary>
        public static Action<HouseData> AddHouseDataHandler;
    }
}
