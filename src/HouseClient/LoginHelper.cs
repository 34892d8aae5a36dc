/*
 * Logs in to the company server and afterwards keeps the session marked online. Login posts the
 * credentials and parses the JSON reply. On success it fills HouseGlobal and the SystemNotify and
 * ShareInfo properties. The user name and password it stores are what KeepAlive, LeadManager and
 * ImMessageHelper later send, so those calls need a successful Login first.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Net;
using System.Text;
using System.Web;
using HouseClient.UI;
using HouseCommon;

namespace HouseClient;

/// <summary>
/// 向公司服务器登录与保持在线。登录应答是 JSON：Code 为 200 时带用户资料 User、服务器时间 SrvDateTime、
/// 使用期 En/Et、MaxHouseCount/MaxHouseCountSec、HasAgentInUserArea、系统公告 SystemNotify 与共享提示 ShareInfo，
/// 否则 Msg 为失败原因
/// </summary>
public static class LoginHelper
{
    public const string LoginUrl = "Handler/LoginHandler.ashx";
    public const string KeepAliveUrl = "Handler/KeepAliveHandler.ashx?u={0}&p={1}";

    /// <summary> 登录时的系统公告 </summary>
    public static List<MarqueeItem> SystemNotify { get; private set; } = new List<MarqueeItem>();

    /// <summary> 登录时的共享房源提示 </summary>
    public static string ShareInfo { get; private set; }

    /// <summary>
    /// 登录，成功时填好 HouseGlobal.CurrentUser、SrvDateTime 等，失败时 error 为原因
    /// </summary>
    public static bool Login(string userName, string password, out string error)
    {
        // error stays null on success.
        error = null;
        Hashtable result;
        try
        {
            using (WebClient client = new WebClient())
            {
                NameValueCollection form = new NameValueCollection();
                form["u"] = userName;
                form["p"] = password;
                // UploadValues sends a form-encoded POST, so here the password travels in the body
                // rather than in the URL.
                byte[] body = client.UploadValues(StringResource.ServerHost + LoginUrl, form);
                result = JSON.JsonDecode(Encoding.UTF8.GetString(body)) as Hashtable;
            }
        }
        catch (Exception ex)
        {
            // Only network and decoding failures land here; the content of the reply is checked
            // below.
            LogManager.Error("LoginHelper.Login", ex);
            error = "无法连接服务器，请检查网络后重试";
            return false;
        }
        // A reply that isn't a JSON object, or any Code other than 200, counts as failure.
        if (result == null || Convert.ToInt32(result["Code"]) != 200)
        {
            // Uses the server's Msg when present, otherwise the generic wrong-user text.
            error = result != null && result["Msg"] != null ? (string)result["Msg"] : StringResource.LoginErrorUser;
            return false;
        }
        // From here on, a missing field or a field of another type throws instead of returning
        // false, because only the network call is guarded.
        Hashtable user = (Hashtable)result["User"];
        // Password comes from the input rather than from the reply; later handlers send it in
        // their query strings.
        HouseGlobal.CurrentUser = new HouseUser
        {
            UserId = Convert.ToInt32(user["UserId"]),
            UserName = (string)user["UserName"],
            Password = password,
            DisplayName = (string)user["DisplayName"],
            MobileNO = (string)user["MobileNO"],
            Email = (string)user["Email"],
            OICQ = (string)user["OICQ"],
            City = (string)user["City"],
            CityArea = (string)user["CityArea"],
            RegisterTime = DateTime.Parse((string)user["RegisterTime"]),
            ServerId = Convert.ToInt32(user["ServerId"]),
            SaveModel = (HouseSaveMode)Enum.Parse(typeof(HouseSaveMode), (string)user["SaveModel"]),
            VipUserExpires = Convert.ToInt32(user["VipUserExpires"]),
        };
        // A save mode loaded from local settings overrides the server's SaveModel, unless it is
        // None.
        HouseSaveMode saveMode = SetUserMode.LoadSaveMode();
        if (saveMode != HouseSaveMode.None)
        {
            HouseGlobal.CurrentUser.SaveModel = saveMode;
        }
        HouseGlobal.SrvDateTime = DateTime.Parse((string)result["SrvDateTime"]);
        HouseGlobal.En = Convert.ToInt32(result["En"]);
        HouseGlobal.Et = (string)result["Et"];
        HouseGlobal.MaxHouseCount = Convert.ToInt32(result["MaxHouseCount"]);
        HouseGlobal.MaxHouseCountSec = Convert.ToInt32(result["MaxHouseCountSec"]);
        HouseGlobal.HasAgentInUserArea = (bool)result["HasAgentInUserArea"];
        List<MarqueeItem> notify = new List<MarqueeItem>();
        foreach (object text in (ArrayList)result["SystemNotify"])
        {
            notify.Add(new MarqueeItem { Type = MarqueeItemType.System, Title = (string)text });
        }
        // The list is replaced as a whole, so readers never see it half filled.
        SystemNotify = notify;
        ShareInfo = (string)result["ShareInfo"];
        return true;
    }

    /// <summary>
    /// 告诉服务器当前用户仍在线，服务器不再认可该账户时返回 false
    /// </summary>
    public static bool KeepAlive()
    {
        string url = StringResource.ServerHost + string.Format(KeepAliveUrl, HttpUtility.UrlEncode(HouseGlobal.CurrentUser.UserName), HttpUtility.UrlEncode(HouseGlobal.CurrentUser.Password));
        HttpWebResponse response = (HttpWebResponse)HouseHelper.Instance.doGet(url, url, null, false);
        // Any body other than "1" after trimming, such as "0" or an error page, means the account
        // is no longer accepted.
        return HouseHelper.Instance.GetResponseBody(response).Trim() == "1";
    }
}
