/*
 * Process-wide fields for the logged-in session: the current user, server time, usage period and
 * house limits, plus server address lists read from app.config when the type is initialized.
 * Nothing here synchronizes access, so readers see whatever was last assigned.
 */
using System;
using System.Configuration;

namespace HouseCommon
{
    /// <summary>
    /// 登录后的全局信息：当前用户、服务器时间、服务器地址等（由登录填写）
    /// </summary>
    public static class HouseGlobal
    {
        /// <summary>
        /// Starts as an empty user, so UserName and City are null until login fills them;
        /// CityManager then falls back to the root folder.
        /// </summary>
        public static HouseUser CurrentUser = new HouseUser();

        /// <summary>
        /// 服务器时间
        /// </summary>
        public static DateTime SrvDateTime = DateTime.Now;

        /// <summary>
        /// 注册后的使用期：Et 为 "m" 时 En 是月数，否则是天数
        /// </summary>
        public static string Et = "d";
        public static int En;

        /// <summary>
        /// 用户所在区域是否已有代理
        /// </summary>
        public static bool HasAgentInUserArea;

        public static int MaxHouseCount;
        public static int MaxHouseCountSec;

        /// <summary>
        /// 云端主服务器、图片/数据服务器（按 ServerId 从 1 起编号）的地址，取自程序配置
        /// </summary>
        public static string[] MainServerIps = GetSetting("MainServerIps");
        /// <summary>
        /// The values are split on commas with empty entries dropped ("a,,b" gives two entries), a
        /// missing key gives an empty array, and they are read only once.
        /// </summary>
        public static string[] ServerIps = GetSetting("ServerIps");

        private static string[] GetSetting(string key)
        {
            return (ConfigurationManager.AppSettings[key] ?? string.Empty).Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
        }
    }

    /// <summary>
    /// 当前登录的用户
    /// </summary>
    public class HouseUser
    {
        public int UserId { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        public string DisplayName { get; set; }
        public string MobileNO { get; set; }
        public string Email { get; set; }
        public string OICQ { get; set; }
        public string City { get; set; }
        public string CityArea { get; set; }
        public DateTime RegisterTime { get; set; }
        /// <summary>
        /// 所在的云端服务器编号（HouseGlobal.ServerIps 的第 ServerId 个）
        /// </summary>
        public int ServerId { get; set; }
        public HouseSaveMode SaveModel { get; set; }
        /// <summary>
        /// VIP 有效天数
        /// </summary>
        public int VipUserExpires { get; set; }
    }
}
