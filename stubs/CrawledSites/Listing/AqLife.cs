// Stand-in for the aqlife listing site (AqLifeZjPost), a forum-style site in gb2312.
// The login page sets the CCFW cookie (read by the class's raw socket request). The third form logs in with
// inajax=1: a wrong password gets the forum's CDATA error; a right one is asked for the seccode ('type':'1' and the
// 'login' address), whose page (form 2, "验证码:", sechash) is posted with the code -> "欢迎您回来".
// misc.php?mod=seccode gives a GIF code, &action=check answers CDATA[succeed]/[invalid].
// house.php?mod=post&action=newthread: "还可以发布N条" and the dl/dt/dd form, posted as multipart with categoryimg[]
// -> a script to house.php?mod=view&tid=N; "尚未登录" when the session has no user.
using System.Drawing.Imaging;
using System.Linq;
using System.Text;

namespace CrawledSites.Listing;

/// <summary>
/// Answers a posting client's requests to a gb2312 forum-style site, choosing the reply by path and
/// by the mod and action query values; unmatched requests give null. Login takes two steps: the
/// first POST checks only the account and, in a CDATA XML reply, asks for a seccode, then the
/// seccode form's POST checks the code against the session before Login. The login page sets the
/// CCFW cookie from a slice of the session id. Posting a house needs a signed-in session and a
/// subject, and redirects by script to the stored listing's view page.
/// </summary>
public class AqLife : Site
{
    public override string Key => "aqlife";
    public override Encoding Encode => Encoding.GetEncoding("gb2312");
    public override string PostClass => "AqLifeZjPost";

    Reply Ajax(string text) => Reply.Text("<?xml version=\"1.0\" encoding=\"gbk\"?><root><![CDATA[" + text + "]]></root>", Encode, "text/xml");

    public override Reply Answer(Request r, Session s)
    {
        string page = r.Path.ToLower(), mod = r["mod"], action = r["action"];
        if (page == "/misc.php" && mod == "seccode")
        {
            if (action == "check")
                return Ajax(s.Code != null && s.Code == r["secverify"] ? "succeed" : "invalid");
            return Captcha(s, ImageFormat.Gif);
        }
        if (page == "/member.php" && mod == "logging")
        {
            if (r.IsPost && r["seccodeverify"] != null)
            {
                if (!CodeOk(s, r["seccodeverify"]))
                    return Ajax("验证码填写错误<script type=\"text/javascript\" reload=\"1\">{'type':'0'}</script>");
                return Login(s, r["username"], r["password"]) ? Ajax("欢迎您回来，" + H(s.User) + "<script type=\"text/javascript\" reload=\"1\">location.href='./';</script>")
                    : Ajax("登录失败，请检查用户名和密码<script type=\"text/javascript\" reload=\"1\">{'type':'0'}</script>");
            }
            if (r.IsPost)
            {
                if (!Store.CheckAccount(Key, r["username"], r["password"]))
                    return Ajax("登录失败，您还可以尝试 4 次<script type=\"text/javascript\" reload=\"1\">{'type':'0'}</script>");
                return Ajax("请输入验证码后继续登录<script type=\"text/javascript\" reload=\"1\">{'type':'1'} showWindow('login', 'member.php?mod=logging&action=login&auth=" + s.Id.Substring(0, 8) + "&seccode=1');</script>");
            }
            var reply = r["seccode"] != null
                ? Page("<form action=\"search.php\"><input name=\"srchtxt\" /></form><form method=\"post\" action=\"member.php?mod=logging&action=login&loginsubmit=yes&loginhash=L" + s.Id.Substring(0, 4) + "\">"
                    + "<input type=\"hidden\" name=\"formhash\" value=\"" + s.Id.Substring(0, 8) + "\" /><input type=\"hidden\" name=\"sechash\" value=\"S" + s.Id.Substring(8, 4) + "\" />"
                    + "<input name=\"username\" /><input type=\"password\" name=\"password\" />验证码: <input name=\"seccodeverify\" /></form>")
                : Page("<form action=\"search.php\"><input name=\"srchtxt\" /></form><form action=\"forum.php\"></form><form method=\"post\" action=\"member.php?mod=logging&action=login&loginsubmit=yes\">"
                    + "<input type=\"hidden\" name=\"formhash\" value=\"" + s.Id.Substring(0, 8) + "\" /><input name=\"username\" /><input type=\"password\" name=\"password\" /></form>");
            reply.Headers.Add("Set-Cookie: CCFW=" + s.Id.Substring(12, 10) + "; path=/");
            return reply;
        }
        if (page == "/house.php" && mod == "view")
        {
            Posted l = Store.Get(Key, r["tid"]);
            return l == null ? Reply.NotFound() : Page("<h1>" + H(l.Title) + "</h1><div>" + H(l.F("message")) + "</div>");
        }
        if (page == "/house.php" && mod == "post")
        {
            if (s.User == null)
                return Page("<div class=\"alert_error\"><p>抱歉，您尚未登录，无法进行此操作</p></div>");
            if (r.IsPost)
            {
                if (string.IsNullOrEmpty(r["subject"]))
                    return Page("<div class=\"alert_error\"><p>抱歉，您尚未输入标题或内容</p></div>");
                Posted l = Store.Add(Key, s.User, r["subject"], r["sortid"], r.Form, r.Files.Count);
                return Page("<script>window.location.href ='house.php?mod=view&tid=" + l.Id + "';</script>发布成功");
            }
            string row(string label, string input) => "<dt>" + label + "</dt><dd>" + input + "</dd>";
            string select(string name, int count) => "<select name=\"" + name + "\">" + string.Concat(Enumerable.Range(0, count + 1).Select(i => "<option value=\"" + i + "\">" + i + "</option>")) + "</select>";
            string input(string name) => "<input name=\"" + name + "\" />";
            return Page("<form method=\"post\" action=\"house.php?mod=post&action=newthread&sortid=" + H(r["sortid"]) + "&cityid=" + H(r["cityid"]) + "&districtid=" + H(r["districtid"]) + "&topicsubmit=yes\" enctype=\"multipart/form-data\">"
                + "<p>选择三级分类 今天还可以发布<b>5</b>条</p><input type=\"hidden\" name=\"coverpic\" value=\"\" /><textarea name=\"message\"></textarea><dl>"
                + row("主题:", input("subject")) + row("小区名称:", input("community")) + row("有效期:", select("expiration", 3)) + row("价格条件:", select("pricecond", 3))
                + row("结构:", select("struct", 5)) + row("出售售价:", input("price")) + row("房屋类型:", select("housetype", 6)) + row("详细地址:", input("address"))
                + row("户型:", select("room", 9) + select("hall", 9) + select("toilet", 9) + select("balcony", 9)) + row("朝向:", select("ori", 8))
                + row("所在楼层:", input("floor") + input("floors")) + row("建筑面积:", input("area")) + row("联系人:", input("linkman")) + row("联系电话:", input("tel"))
                + row("信息来源:", select("source", 2)) + row("装修程度:", select("fitment", 4)) + row("楼型:", select("building", 3)) + row("建筑年份:", select("year", 40))
                + row("房屋产权:", select("property", 3)) + "</dl></form>");
        }
        return null;
    }
}
