// Stand-in for the szxx listing site (SzxxPost): ASP.NET-style login and ad pages, UTF-8.
// Login.aspx (tbUserName, tbPassword) -> a page with the logout link, or an alert;
// AdNew.aspx?ID=30x|40x -> the ad form (table rows labelled "…：", FileUpload1), posted back as multipart ->
// "发布成功"; Control_AdNew.aspx lists the user's ads as AdShow.aspx?ID= links; AdShow.aspx shows one.
using System.Linq;
using System.Text;

namespace CrawledSites.Listing;

public class Szxx : Site
{
    public override string Key => "szxx";
    public override Encoding Encode => Encoding.UTF8;
    public override string PostClass => "SzxxPost";

    public override Reply Answer(Request r, Session s)
    {
        string page = r.Path.TrimStart('/').ToLower();
        if (page == "login.aspx")
        {
            if (r.IsPost)
                return Login(s, r["tbUserName"], r["tbPassword"])
                    ? Page("<a href=\"Control_AdNew.aspx\">会员中心</a> <a href=\"Logout.aspx\">退出登陆</a>")
                    : Alert("用户名或密码错误");
            return Page("<form name=\"form1\" method=\"post\" action=\"Login.aspx\"><input type=\"hidden\" name=\"__VIEWSTATE\" value=\"dDwx\" />"
                + "用户名：<input name=\"tbUserName\" type=\"text\" /> 密码：<input name=\"tbPassword\" type=\"password\" /><input type=\"submit\" name=\"btnLogin\" value=\"登录\" /></form>");
        }
        if (page == "adshow.aspx")
        {
            Posted l = Store.Get(Key, r["ID"]);
            return l == null ? Reply.NotFound() : Page("<h1>" + H(l.Title) + "</h1><div>" + H(l.F("tbContent")) + "</div>");
        }
        if (s.User == null)
            return Reply.Redirect("/Login.aspx");
        if (page == "adnew.aspx")
        {
            if (r.IsPost)
            {
                if (r["__EVENTTARGET"] != "btnSubmit" || string.IsNullOrEmpty(r["tbTitle"]))
                    return Alert("请填写信息标题");
                Store.Add(Key, s.User, r["tbTitle"], r["ID"], r.Form, r.Files.Count);
                return Page("<script>alert('发布成功，请等待审核');location.href='Control_AdNew.aspx';</script>");
            }
            string row(string label, string input) => "<tr><td>" + label + "</td><td>" + input + "</td></tr>";
            string text(string name) => "<input name=\"" + name + "\" type=\"text\" />";
            return Page("<form name=\"form1\" method=\"post\" action=\"AdNew.aspx?ID=" + H(r["ID"]) + "\" enctype=\"multipart/form-data\">"
                + "<input type=\"hidden\" name=\"__EVENTTARGET\" value=\"\" /><input type=\"hidden\" name=\"__VIEWSTATE\" value=\"dDwy\" /><table>"
                + row("发布类型：", "<input type=\"radio\" name=\"rbType\" value=\"0\" checked=\"checked\" />个人信息 <input type=\"radio\" name=\"rbType\" value=\"1\" />商家信息")
                + row("信息标题：", text("tbTitle")) + row("信息内容：", "<textarea name=\"tbContent\"></textarea>") + row("联系人：", text("tbLinkMan"))
                + row("房屋种类：", "<select name=\"ddlKind\"><option value=\"\">请选择</option><option value=\"一室\">一室</option><option value=\"二室\">二室</option><option value=\"三室\">三室</option></select>")
                + row("建成年份：", text("tbYear")) + row("总楼层：", text("tbFloor")) + row("房屋位置：", text("tbPlace")) + row("面积：", text("tbArea"))
                + row("价格：", text("tbPrice")) + row("联系方式：", text("tbTel"))
                + row("所在地区：", "<select name=\"ddlArea\"><option value=\"0\">请选择</option><option value=\"1\">罗湖</option><option value=\"2\">福田</option><option value=\"3\">南山</option></select>")
                + row("广告方案：", "<input type=\"radio\" name=\"rbPlan\" value=\"0\" />普通信息 <input type=\"radio\" name=\"rbPlan\" value=\"1\" />置顶信息")
                + row("图片：", "<input type=\"file\" name=\"FileUpload1\" />") + "</table><input type=\"submit\" name=\"btnSubmit\" value=\"发布\" /></form>");
        }
        if (page == "control_adnew.aspx")
            return Page("<table>" + string.Concat(Store.Of(Key, s.User).Select(l => "<tr><td><a href=\"AdShow.aspx?ID=" + l.Id + "\">" + H(l.Title) + "</a></td></tr>")) + "</table>");
        return null;
    }
}
