// Stand-in for the bxxx listing site (BxxxPost), UTF-8.
// member.php: the second form logs in (userid, userpwd, checkcode from randcode.php) -> "登录成功" or an alert.
// publish.php?action=input&catid=N: the third form holds div.p-line rows ("所属地区：" …); swfupload.php takes a
// picture (Filedata) -> its /attachment/ path; posting the form stores the listing and sends the browser on to
// publish.php?action=ok&id=N&cityid=…; information.php?id=N shows it (the title with its area's name); member/index.php?m=info&ac=del&id=N deletes it.
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace CrawledSites.Listing;

/// <summary>
/// Answers requests by lower-cased path with fixed HTML pages. The captcha, login and listing-view
/// pages need no login; any later path without a session user gets a script alert that sends the
/// browser to member.php. The upload answers with a new /attachment/ path built from the month and
/// a GUID, but it keeps no file. A post needs a title and an areaid. It is then stored through
/// Store with its picture count and redirects to action=ok. member/index.php deletes first, then
/// lists what remains, and unmatched paths return null.
/// </summary>
public class Bxxx : Site
{
    public override string Key => "bxxx";
    public override Encoding Encode => Encoding.UTF8;
    public override string PostClass => "BxxxPost";

    static readonly Dictionary<string, string> Areas = new Dictionary<string, string> { ["990"] = "延吉", ["991"] = "敦化" };

    static string Search => "<form action=\"/search.php\"><input name=\"keywords\" /></form>";

    public override Reply Answer(Request r, Session s)
    {
        string page = r.Path.ToLower();
        if (page == "/randcode.php")
            return Captcha(s);
        if (page == "/member.php")
        {
            if (r.IsPost)
            {
                if (!CodeOk(s, r["checkcode"]))
                    return Page("<script>alert('验证码不正确');history.back();</script>");
                return Login(s, r["userid"], r["userpwd"]) ? Page("登录成功！<a href=\"/member/index.php?m=info\">管理我的信息</a>")
                    : Page("<script>alert('用户名或密码错误');history.back();</script>");
            }
            return Page(Search + "<form method=\"post\" action=\"member.php?action=login&cityid=" + H(r["cityid"]) + "\"><input name=\"userid\" /><input type=\"password\" name=\"userpwd\" />"
                + "<input name=\"checkcode\" /><img src=\"/randcode.php\" /><input type=\"submit\" value=\"登录\" /></form>");
        }
        if (page == "/information.php")
        {
            Posted l = Store.Get(Key, r["id"]);
            return l == null ? Reply.NotFound() : Page("<h1>" + H(l.Title) + "（" + (Areas.TryGetValue(l.F("areaid"), out string area) ? area : "") + "）</h1><div>" + H(l.F("content")) + "</div><p>" + H(l.F("contact_who")) + " " + H(l.F("tel")) + "</p>");
        }
        if (s.User == null)
            return Page("<script>alert('请先登录');location.href='/member.php';</script>");
        if (page == "/swfupload.php")
            return r.Files.ContainsKey("Filedata") ? Reply.Text("/attachment/" + System.DateTime.Now.ToString("yyyyMM") + "/" + System.Guid.NewGuid().ToString("N") + ".jpg", Encode, "text/plain")
                : Reply.Text("no file", Encode, "text/plain");
        if (page == "/member/index.php")
        {
            if (r["ac"] == "del")
                Store.Delete(Key, s.User, r["id"]);
            return Page(Search + "<ul>" + string.Concat(Store.Of(Key, s.User).Select(l => "<li><a href=\"/information.php?id=" + l.Id + "\">" + H(l.Title) + "</a></li>")) + "</ul>");
        }
        if (page == "/publish.php" && r["action"] == "post")
        {
            if (string.IsNullOrEmpty(r["title"]) || string.IsNullOrEmpty(r["areaid"]))
                return Page("<script>alert('请填写标题和所属地区');history.back();</script>");
            Posted l = Store.Add(Key, s.User, r["title"], r["catid"], r.Form, r.Form.GetValues("pic_list[]")?.Length ?? 0);
            return Page("<script>location.href='publish.php?action=ok&id=" + l.Id + "&cityid=" + H(r["cityid"]) + "';</script>");
        }
        if (page == "/publish.php" && r["action"] == "input")
        {
            string line(string label, string input) => "<div class=\"p-line\"><label>" + label + "</label>" + input + "</div>";
            string select(string name, params string[] texts) => "<select name=\"" + name + "\"><option value=\"\">请选择</option>"
                + string.Concat(texts.Select((t, i) => "<option value=\"" + (i + 1) + "\">" + t + "</option>")) + "</select>";
            return Page(Search + "<form action=\"/member.php\"><input name=\"userid\" /></form>"
                + "<form method=\"post\" action=\"publish.php?action=post\"><input type=\"hidden\" name=\"catid\" value=\"" + H(r["catid"]) + "\" />"
                + line("所属地区：", "<input type=\"hidden\" name=\"cityid\" value=\"\" /><select name=\"areaid\">" + string.Concat(Areas.Select(a => "<option value=\"" + a.Key + "\">" + a.Value + "</option>")) + "</select>")
                + line("有效期：", "<select name=\"endtime\"><option value=\"0\">长期</option><option value=\"30\">一个月</option></select>")
                + line("标题：", "<input name=\"title\" />") + line("类型：", select("extra[type]", "住宅", "电梯楼", "地暖楼", "平房", "铺位摊位"))
                + line("价格：", select("extra[price]", "1", "2", "3", "4", "5")) + line("面积：", select("extra[area]", "1", "2", "3", "4", "5"))
                + line("装修：", "<span><input type=\"radio\" name=\"extra[fitment]\" value=\"1\" />毛坯</span><span><input type=\"radio\" name=\"extra[fitment]\" value=\"2\" />简装</span><span><input type=\"radio\" name=\"extra[fitment]\" value=\"3\" />精装</span>")
                + line("朝向：", select("extra[ori]", "东", "南", "西", "北", "南北")) + line("楼层：", "<input name=\"extra[floor]\" />")
                + line("贷款形式：", "<input type=\"radio\" name=\"extra[loan]\" value=\"1\" />一次性 <input type=\"radio\" name=\"extra[loan]\" value=\"2\" />可贷款")
                + "<textarea name=\"content\"></textarea><input name=\"contact_who\" /><input name=\"tel\" /><input type=\"submit\" value=\"发布\" /></form>");
        }
        return null;
    }
}
