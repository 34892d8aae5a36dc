// Stand-in for the cylafen listing site (PostCylafen), UTF-8.
// www.…/default.aspx lists the cities as links to their sub-domains; {city}.…/member/login.aspx logs in (one dl row
// "E-mail" with the account and password) -> "会员中心", or the error in #Label1. post.…/post/: selectdistrict.aspx
// of the city logged in at (#lbchengqu links, #btnLast) -> selectshangquan.aspx (#lbshangquan "其它") -> postform.aspx,
// the form (ids lbtitle, lbcontent, housetype, lbarea, hiretype, lbprice, TextBox1-4, lbyanzheng with Image.aspx's
// code); uploadfile.aspx takes a picture (upfile) -> parent.setpic('path'); posting the form stores the listing and
// answers a script to result.aspx, which says "成功发布" and points #btnseach at view.aspx?id=N.
using System.Linq;
using System.Text;

namespace CrawledSites.Listing;

/// <summary>
/// Answers a UTF-8 listing site spread over sub-domains: the host's first label names the city and
/// the rest is the domain used in links. The login POST records that label in the session, and
/// selectdistrict lists districts only when its city query value matches it. Pages after login
/// redirect a session with no user to the www default page. The district and business-area pages
/// carry the incoming query string forward to postform. Posting checks the captcha code, title and
/// price, counts filled TextBox1-4 as images, stores the listing and redirects to result.aspx.
/// </summary>
public class Cylafen : Site
{
    public override string Key => "cylafen";
    public override Encoding Encode => Encoding.UTF8;
    public override string PostClass => "PostCylafen";

    public static readonly string[] Cities = { "北京", "上海", "广州", "深圳", "天津", "重庆", "杭州", "南京", "武汉", "成都", "西安", "苏州", "青岛", "大连", "厦门", "宁波", "沈阳", "长沙", "郑州", "济南", "合肥", "福州", "昆明", "哈尔滨", "石家庄", "温州", "无锡", "东莞", "佛山", "安庆", "马鞍山", "延吉" };
    static readonly string[] Districts = { "东城区", "西城区", "朝阳区", "海淀区" };

    public override Reply Answer(Request r, Session s)
    {
        string page = r.Path.ToLower(), sub = r.Url.Host.Split('.')[0];
        string domain = r.Url.Host.Substring(r.Url.Host.IndexOf('.') + 1);
        if (page == "/default.aspx" || page == "/")
            return Page("<div class=\"citys\">" + string.Concat(Cities.Select((c, i) => "<a href=\"http://c" + i + "." + domain + "/\">" + c + "</a> ")) + "</div>");
        if (page == "/member/login.aspx")
        {
            if (r.IsPost)
            {
                s.Values["city"] = sub;
                return Login(s, r["txtEmail"], r["txtPwd"]) ? Page("<h2>会员中心</h2><a href=\"/member/logout.aspx\">退出</a>")
                    : Page("<form method=\"post\"><span id=\"Label1\">用户名或密码错误</span></form>");
            }
            return Page("<form method=\"post\" action=\"login.aspx\"><input type=\"hidden\" name=\"__VIEWSTATE\" value=\"dDw2\" />"
                + "<dl><dt>E-mail：</dt><dd><input type=\"text\" name=\"txtEmail\" /></dd><dd>密码：<input type=\"password\" name=\"txtPwd\" /></dd></dl><input type=\"submit\" name=\"btnLogin\" value=\"登录\" /></form>");
        }
        if (page == "/post/view.aspx")
        {
            Posted l = Store.Get(Key, r["id"]);
            return l == null ? Reply.NotFound() : Page("<h1>" + H(l.Title) + "</h1><div>" + H(l.F("lbcontent")) + "</div>");
        }
        if (s.User == null)
            return Reply.Redirect("http://www." + domain + "/default.aspx");
        string query = r.Url.Query.TrimStart('?');
        switch (page)
        {
            case "/post/selectdistrict.aspx":
                if (r["city"] != s.Values["city"])
                    return Page("<p>请选择您所在的城市</p>");
                return Page("<div id=\"lbchengqu\">" + string.Concat(Districts.Select((d, i) => "<a href=\"selectshangquan.aspx?" + H(query) + "&d=" + (i + 1) + "\">" + d + "</a> ")) + "</div>"
                    + "<input type=\"button\" id=\"btnLast\" value=\"其它区域\" onclick=\"location.href='selectshangquan.aspx?" + H(query) + "&d=0'\" />");
            case "/post/selectshangquan.aspx":
                return Page("<div id=\"lbshangquan\"><a href=\"postform.aspx?" + H(query) + "&q=1\">中心</a> <a href=\"postform.aspx?" + H(query) + "&q=0\">其它</a></div>");
            case "/post/image.aspx":
                return Captcha(s);
            case "/post/uploadfile.aspx":
                return r.Files.ContainsKey("upfile") ? Reply.Text("<script>parent.setpic('/upload/" + System.DateTime.Now.Ticks + ".jpg')</script>", Encode) : Reply.Text("1", Encode);
            case "/post/result.aspx":
                Posted done = Store.Get(Key, r["id"]);
                return done == null ? Reply.NotFound() : Page("<p>恭喜，您已成功发布信息！</p><input type=\"button\" id=\"btnseach\" value=\"查看\" onclick=\"location.href='view.aspx?id=" + done.Id + "'\" />");
            case "/post/postform.aspx":
                if (r.IsPost)
                {
                    if (!CodeOk(s, r["lbyanzheng"]))
                        return Page("<script>alert('验证码错误');history.back();</script>");
                    if (string.IsNullOrWhiteSpace(r["lbtitle"]) || string.IsNullOrEmpty(r["lbprice"]))
                        return Page("<script>alert('请填写标题和价格');</script>");
                    int images = Enumerable.Range(1, 4).Count(i => !string.IsNullOrEmpty(r["TextBox" + i]));
                    Posted l = Store.Add(Key, s.User, r["lbtitle"], r["s"], r.Form, images);
                    return Page("<script>location.href='result.aspx?id=" + l.Id + "';</script>");
                }
                return Page("<form method=\"post\" action=\"postform.aspx?" + H(query) + "\"><input type=\"radio\" id=\"RadioButton1\" name=\"who\" value=\"RadioButton1\" />个人"
                    + "<input type=\"radio\" id=\"RadioButton2\" name=\"who\" value=\"RadioButton2\" />经纪人<input type=\"text\" id=\"lbtitle\" name=\"lbtitle\" /><textarea id=\"lbcontent\" name=\"lbcontent\"></textarea>"
                    + "<select id=\"housetype\" name=\"housetype\"><option value=\"1\">一居</option><option value=\"2\">二居</option><option value=\"3\">三居以上</option></select>"
                    + "<input type=\"text\" id=\"lbarea\" name=\"lbarea\" /><select id=\"hiretype\" name=\"hiretype\"><option value=\"1\">出售</option><option value=\"2\">出租</option></select>"
                    + "<input type=\"text\" id=\"lbprice\" name=\"lbprice\" /><input type=\"text\" id=\"lbyanzheng\" name=\"lbyanzheng\" /><img src=\"Image.aspx\" />" + string.Concat(Enumerable.Range(1, 4).Select(i => "<input type=\"hidden\" id=\"TextBox" + i + "\" name=\"TextBox" + i + "\" value=\"\" />"))
                    + "<input type=\"submit\" name=\"btnPost\" value=\"发布\" /></form>");
        }
        return null;
    }
}
