/*
 * Holds server settings, read from the application configuration when the type is first used, plus
 * fixed user-facing messages. Field initialisers run from top to bottom, so ServerHost must stay
 * above OnlinePayBySiteIdUrl, which is built from it. A missing setting reads as null, and the URL
 * then keeps only its relative part.
 */
using System.Configuration;

namespace HouseCommon
{
    /// <summary>
    /// 服务器地址与提示文字
    /// </summary>
    public static class StringResource
    {
        /// <summary>
        /// 公司网站/账户服务器，以 "/" 结尾，取自程序配置
        /// </summary>
        public static string ServerHost = ConfigurationManager.AppSettings["ServerHost"];

        /// <summary>
        /// 按站点续费的页面，{0} 为 SiteId
        /// </summary>
        public static string OnlinePayBySiteIdUrl = ServerHost + "user/pay.aspx?siteid={0}";

        public static string ServicePhone = ConfigurationManager.AppSettings["ServicePhone"];

        public static string FormError = "发布失败，网站返回的信息无法识别，请稍后再试。";
        public static string LoginErrorUser = "登录失败，请检查用户名和密码是否正确。";
        public static string LoginTooOftenError = "登录过于频繁，请稍后再试。";
        public static string CommonNameError = "没有找到对应的小区名称，请检查小区名称。";
        public static string WymcError = "没有找到对应的区域，请检查区域（物业名称）。";
        public static string AreaError = "没有找到对应的区域，请检查房源的区域设置。";
        /// <summary>
        /// {0} 为网站名称
        /// </summary>
        public static string CheckMobileInfo = "{0}账户绑定的手机号与本软件中填写的不一致，请检查。";
    }
}
