/*
 * Asks the company server whether the current user is a VIP and how many days remain, then decides
 * whether to show a renewal reminder. HouseGlobal.CurrentUser must already be set by login.
 * Network and parse errors are not caught here.
 */
using System;
using System.Collections;
using System.Net;
using System.Text;
using System.Web;
using HouseCommon;

namespace HouseClient
{
    /// <summary>
    /// 续费提醒：向公司服务器查询当前用户的 VIP 状态（Handler/RenewHandler.ashx?u=&amp;p=，JSON：IsVip、LeftDays）
    /// </summary>
    public static class LeadManager
    {
        public const string RenewUrl = "Handler/RenewHandler.ashx?u={0}&p={1}";

        /// <summary> VIP 剩余天数不多于此数时提醒续费 </summary>
        public const int RenewDays = 7;

        /// <summary>
        /// 是否提醒续费：VIP 快到期时提醒；不是 VIP 时，alertNotVip 为 true 也提醒（提示成为 VIP）
        /// </summary>
        public static bool IsAlertRenew(bool alertNotVip, out bool isVip, out int days)
        {
            Hashtable result;
            using (WebClient client = new WebClient())
            {
                string url = StringResource.ServerHost + string.Format(RenewUrl, HttpUtility.UrlEncode(HouseGlobal.CurrentUser.UserName), HttpUtility.UrlEncode(HouseGlobal.CurrentUser.Password));
                result = (Hashtable)JSON.JsonDecode(Encoding.UTF8.GetString(client.DownloadData(url)));
            }
            // Only a JSON boolean true counts as VIP; a missing or non-boolean IsVip means not
            // VIP.
            isVip = result["IsVip"] is bool vip && vip;
            // A missing LeftDays converts to 0.
            days = Convert.ToInt32(result["LeftDays"]);
            // A VIP with 5 days left gives 5 <= 7, so true; with 10 days left, false. A non-VIP
            // gets alertNotVip back.
            return isVip ? days <= RenewDays : alertNotVip;
        }
    }
}
