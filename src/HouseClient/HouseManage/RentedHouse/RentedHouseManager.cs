/*
 * Talks to the server handler for rented houses: each request is a GET built from the current
 * user's credentials and an action name, and the UTF-8 body is decoded as JSON. GetList runs on
 * the caller's thread, and its network and parse errors reach the caller. Init keeps a static
 * handler and a static timer that calls Remind at once and then every 30 minutes on a thread-pool
 * thread. Remind passes each reminder's text and address to the handler. A later Init replaces
 * both the handler and the timer.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Threading;
using System.Web;
using HouseCommon;

namespace HouseClient.HouseManage.RentedHouse
{
    /// <summary>
    /// 已出租房源：公司服务器保存用户的已出租房源，按收租日、租期到期日给出提醒。
    /// Handler/RentedHouseHandler.ashx?u=&amp;p=&amp;action=list 为房源列表，action=remind 为尚未提醒过的提醒
    /// （JSON：ChargeCount、MaturityCount、Items[{Text, Url}]）
    /// </summary>
    public static class RentedHouseManager
    {
        /// <summary>
        /// The placeholders take the URL-encoded user name, the URL-encoded password and the
        /// action; Request appends the result to StringResource.ServerHost.
        /// </summary>
        public const string RentedHouseUrl = "Handler/RentedHouseHandler.ashx?u={0}&p={1}&action={2}";

        /// <summary> 检查间隔 </summary>
        private const int CheckPeriod = 30 * 60 * 1000;

        /// <summary>
        /// The static field keeps the timer referenced. Disposing the old timer in Init stops a
        /// second Init from leaving two timers running.
        /// </summary>
        private static Timer timer;

        private static Action<string, string> remindHandler;

        /// <summary>
        /// 开始定时向服务器取提醒（立即取一次），每条提醒以（文字，地址）交给 handler
        /// </summary>
        public static void Init(Action<string, string> handler)
        {
            remindHandler = handler;
            if (timer != null)
            {
                timer.Dispose();
            }
            // A due time of 0 runs the first check immediately, and the handler is called on a
            // thread-pool thread rather than the UI thread.
            timer = new Timer(o => Remind(), null, 0, CheckPeriod);
        }

        private static void Remind()
        {
            try
            {
                // A reply that is not a JSON object gives null, and the check ends quietly.
                Hashtable result = Request("remind") as Hashtable;
                if (result == null)
                {
                    return;
                }
                // If "Items" is missing, the cast yields null and foreach throws. The catch below
                // logs that, so one bad reply never stops the timer.
                foreach (Hashtable item in (ArrayList)result["Items"])
                {
                    remindHandler((string)item["Text"], (string)item["Url"]);
                }
            }
            catch (Exception ex)
            {
                LogManager.Error("RentedHouseManager.Remind", ex);
            }
        }

        /// <summary>
        /// 当前用户的已出租房源：每项含 HouseName、Tenant、Rent、ChargeDate、EndDate
        /// </summary>
        public static List<Hashtable> GetList()
        {
            List<Hashtable> list = new List<Hashtable>();
            // A reply that is not a JSON array gives an empty list rather than an error.
            ArrayList result = Request("list") as ArrayList;
            if (result != null)
            {
                foreach (Hashtable item in result)
                {
                    list.Add(item);
                }
            }
            return list;
        }

        private static object Request(string action)
        {
            using (WebClient client = new WebClient())
            {
                string url = StringResource.ServerHost + string.Format(RentedHouseUrl, HttpUtility.UrlEncode(HouseGlobal.CurrentUser.UserName),
                    HttpUtility.UrlEncode(HouseGlobal.CurrentUser.Password), action);
                // The bytes are always decoded as UTF-8, whatever charset the response declares.
                return JSON.JsonDecode(Encoding.UTF8.GetString(client.DownloadData(url)));
            }
        }
    }
}
