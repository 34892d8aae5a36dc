// Stand-in for the company's server: the web pages that the menu opens in the browser (pay, password,
// profile, default house picture, referral, help, suggestions, agent application, room chart tool).
// Each answers with a plain page naming the signed-in account; the pay pages answer as for an unpaid
// account and take no payment.
using System.Net;
using System.Web;

namespace CompanyServer;

public static class Pages
{
    [Handler("user/userpay.aspx")]
    [Handler("user/pay.aspx")]
    static byte[] Pay(HttpListenerRequest request, byte[] body) => Page(request, "在线支付", "当前账号未付费；这里不能付款。");

    [Handler("user/UpdatePwd.aspx")]
    static byte[] Password(HttpListenerRequest request, byte[] body) => Page(request, "修改密码", "请在公司网站修改密码。");

    [Handler("user/Updateuserinfo.aspx")]
    static byte[] UserInfo(HttpListenerRequest request, byte[] body) => Page(request, "修改资料", "请在公司网站修改资料。");

    [Handler("user/sethousepic.aspx")]
    static byte[] HousePic(HttpListenerRequest request, byte[] body) => Page(request, "房源默认图片", "请在公司网站上传房源默认图片。");

    [Handler("user/invite/RecommendReward.aspx")]
    static byte[] Reward(HttpListenerRequest request, byte[] body) => Page(request, "推荐奖励", "暂无推荐记录。");

    [Handler("help/index.aspx")]
    static byte[] Help(HttpListenerRequest request, byte[] body) => Page(request, "使用帮助", "使用帮助");

    [Handler("help/jianyi.aspx")]
    static byte[] Suggest(HttpListenerRequest request, byte[] body) => Page(request, "意见建议", "意见建议");

    [Handler("agent.aspx")]
    static byte[] Agent(HttpListenerRequest request, byte[] body) => Page(request, "申请代理", "城市：" + HttpUtility.HtmlEncode(request.QueryString["city"]));

    [Handler("draw")]
    static byte[] Draw(HttpListenerRequest request, byte[] body) => Page(request, "户型图绘制", "户型图绘制");

    static byte[] Page(HttpListenerRequest request, string title, string text)
    {
        var account = Accounts.Find(request.QueryString["username"], request.QueryString["password"]);
        string who = account == null ? "未登录" : HttpUtility.HtmlEncode((string)account["UserName"]);
        return Program.Text("<html><head><meta charset=\"utf-8\"><title>" + title + "</title></head><body><h1>" + title + "</h1><p>" + who + "</p><p>" + text + "</p></body></html>");
    }
}
