/*
 * Loads the current user's posts and tenant messages from the IM handler into PostInfo and
 * ImMessage objects. Initial builds a new list and swaps it into PostInfos at the end. The
 * credentials come from HouseGlobal.CurrentUser, so login has to run first. On a failure, the
 * posts parsed before it are still kept.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Web;
using HouseClient.IMNetwork;
using HouseCommon;

namespace HouseClient.IMNetwork
{
    /// <summary>
    /// 房客帮帮上的一条房源，以及租客对它的留言
    /// </summary>
    public class PostInfo
    {
        public int Id { get; set; }

        public string Title { get; set; }

        /// <summary>
        /// Starts as an empty list, so a post with no messages still has a list to count and
        /// enumerate.
        /// </summary>
        public List<ImMessage> Messages { get; set; } = new List<ImMessage>();
    }

    public class ImMessage
    {
        public string From { get; set; }

        public DateTime Time { get; set; }

        public string Content { get; set; }
    }
}

namespace HouseClient
{
    /// <summary>
    /// 房客帮帮（IM 服务）：取当前用户在 IM 服务上的房源与租客留言。
    /// Handler/ImMessageHandler.ashx?u=&amp;p= 返回 JSON [{Id, Title, Messages:[{From, Time, Content}]}]
    /// </summary>
    public class ImMessageHelper
    {
        public const string ImMessageUrl = "Handler/ImMessageHandler.ashx?u={0}&p={1}";

        public static readonly ImMessageHelper Instance = new ImMessageHelper();

        public List<PostInfo> PostInfos { get; private set; } = new List<PostInfo>();

        /// <summary>
        /// 取房源与留言；取不到时 PostInfos 为空
        /// </summary>
        public void Initial()
        {
            List<PostInfo> list = new List<PostInfo>();
            try
            {
                using (WebClient client = new WebClient())
                {
                    // Both credentials are URL-encoded, so characters such as & or + in them don't
                    // break the query string.
                    string url = StringResource.ServerHost + string.Format(ImMessageUrl, HttpUtility.UrlEncode(HouseGlobal.CurrentUser.UserName), HttpUtility.UrlEncode(HouseGlobal.CurrentUser.Password));
                    ArrayList result = JSON.JsonDecode(Encoding.UTF8.GetString(client.DownloadData(url))) as ArrayList;
                    // A reply that isn't a JSON array decodes to null here and yields no posts.
                    foreach (Hashtable item in result ?? new ArrayList())
                    {
                        PostInfo info = new PostInfo { Id = Convert.ToInt32(item["Id"]), Title = (string)item["Title"] };
                        // A post without a Messages array throws here; the catch logs it and keeps
                        // the posts added before it.
                        foreach (Hashtable message in (ArrayList)item["Messages"])
                        {
                            // Time is parsed with the current culture's date rules.
                            info.Messages.Add(new ImMessage { From = (string)message["From"], Time = DateTime.Parse((string)message["Time"]), Content = (string)message["Content"] });
                        }
                        list.Add(info);
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are logged, not rethrown, so the caller always gets a list, possibly
                // empty or partial.
                LogManager.Error("ImMessageHelper.Initial", ex);
            }
            PostInfos = list;
        }
    }
}
