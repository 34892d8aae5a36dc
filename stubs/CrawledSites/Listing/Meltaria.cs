// Stand-in for the meltaria listing site (PostMeltaria), UTF-8.
// code/bin/login/login_form.php ("会员登录", login_id, password) -> "登录成功" or "密码错误".
// code/bin/post/choice_cat_geo.php?cattrace=N: "亲爱的" for a member, links to the cities (geo=); a city's page is the
// form (ul rows "标题:" …, "验证码:" with code/bin/verify/captcha.php, phone). code/bin/post/post_action.php?cmd=insert
// (multipart, imagefile[]) stores the listing -> "发布成功" and its address http://w.<site>/house/N.html, or a
// redirect with err/errkey=number for a wrong code; cmd=confirmdel&mid=N deletes it.
using System.Linq;
using System.Text;
using System.Web;

namespace CrawledSites.Listing;

public class Meltaria : Site
{
    public override string Key => "meltaria";
    public override Encoding Encode => Encoding.UTF8;
    public override string PostClass => "PostMeltaria";

    public override Reply Answer(Request r, Session s)
    {
        string page = r.Path.ToLower();
        string domain = r.Url.Host.Substring(r.Url.Host.IndexOf('.') + 1);
        if (page == "/code/bin/verify/captcha.php")
            return Captcha(s);
        if (page == "/code/bin/login/login_form.php")
        {
            if (r.IsPost)
                return Login(s, r["login_id"], r["password"]) ? Page("登录成功，<a href=\"/\">返回</a>") : Page("用户名或密码错误");
            return Page("<h2>会员登录</h2><form method=\"post\" action=\"login_form.php?act=login\"><input name=\"login_id\" /><input type=\"password\" name=\"password\" /></form>");
        }
        if (page.StartsWith("/house/") && page.EndsWith(".html"))
        {
            Posted v = Store.Get(Key, page.Substring(7).Replace(".html", ""));
            return v == null ? Reply.NotFound() : Page("<h1>" + H(v.Title) + "</h1><div>" + H(v.F("body")) + "</div>");
        }
        if (s.User == null)
            return Page("请先<a href=\"/code/bin/login/login_form.php\">登录</a>");
        if (page == "/code/bin/post/choice_cat_geo.php")
        {
            string cat = H(r["cattrace"]);
            if (string.IsNullOrEmpty(r["geo"]))
                return Page("<p>亲爱的" + H(s.User) + "，请选择城市</p>" + string.Concat(Cylafen.Cities.Select((c, i) => "<a href=\"?act=&geotrace=" + i + "&cattrace=" + cat + "&geo=" + (i + 1) + "\">" + c + "</a> ")));
            string row(string label, string inputs) => "<ul><li>" + label + "</li><li>" + inputs + "</li></ul>";
            string input(string name) => "<input type=\"text\" name=\"" + name + "\" />";
            return Page("<p>亲爱的" + H(s.User) + "</p><form method=\"post\" action=\"post_action.php?cmd=insert\" enctype=\"multipart/form-data\"><input type=\"hidden\" name=\"cattrace\" value=\"" + cat + "\" />"
                + "<input type=\"hidden\" name=\"geo\" value=\"" + H(r["geo"]) + "\" />" + row("标题:", input("title")) + row("小区地址:", input("address"))
                + row("价格:", input("price") + "万元") + row("居室:", string.Concat(Enumerable.Range(1, 5).Select(i => "<input type=\"radio\" name=\"room\" value=\"" + i + "\" />" + i + "室")))
                + row("朝向:", "<select name=\"toward\"><option>南北</option><option>东</option><option>南</option><option>西</option><option>北</option></select>")
                + row("是否中介:", "<input type=\"radio\" name=\"agent\" value=\"1\" />个人<input type=\"radio\" name=\"agent\" value=\"2\" />中介")
                + row("补充说明:", "<textarea name=\"body\"></textarea>") + row("手机:", input("phone")) + row("验证码:", input("number") + "<img src=\"/code/bin/verify/captcha.php\" />") + "</form>");
        }
        if (page == "/code/bin/post/post_action.php")
        {
            if (r["cmd"] == "confirmdel")
                return Page(Store.Delete(Key, s.User, r["mid"]) ? "删除成功" : "信息不存在");
            if (r["cmd"] != "insert")
                return null;
            if (!CodeOk(s, r["number"]))
                return Reply.Redirect("/code/bin/post/post_msg.php?err=" + HttpUtility.UrlEncode("验证码不正确") + "&errkey=number");
            if (string.IsNullOrEmpty(r["title"]) || string.IsNullOrEmpty(r["phone"]))
                return Reply.Redirect("/code/bin/post/post_msg.php?err=" + HttpUtility.UrlEncode("请填写标题和电话") + "&errkey=title");
            Posted l = Store.Add(Key, s.User, r["title"], r["cattrace"], r.Form, r.Files.Count);
            return Page("<p>发布成功！</p><a href=\"http://w." + domain + "/house/" + l.Id + ".html\">查看信息</a>");
        }
        if (page == "/code/bin/post/post_msg.php")
            return Page("<p>" + H(r["err"]) + "</p>");
        return null;
    }
}
