// Stand-in for the masff listing site (MasffPost), UTF-8, www. and sell. hosts sharing the session.
// Login: captcha validateImage.ashx, POST /Ajax/AjaxServer.ashx?action=dologin (username, password, valicode) ->
// "登陆成功" or an alert. post_hire.aspx[?type=N]: the third form holds <p><label> rows ("所在区域" …; for a rent,
// no type or type=1, also "出租方式", the payment select and "配置"), posted back
// as an ASP.NET async postback -> "房源发布成功" with the new listing's key as `data": "key",`.
// /sell/saveUpload.aspx takes a picture (Filedata) -> {"data":"\/path",…}. user/MyHouse.aspx lists the user's
// listings (links ShowHouse.aspx?id=key) and, its third form posted with __EVENTTARGET=doDel, deletes the listing
// named by __EVENTARGUMENT.
using System.Linq;
using System.Text;

namespace CrawledSites.Listing;

public class Masff : Site
{
    public override string Key => "masff";
    public override Encoding Encode => Encoding.UTF8;
    public override string PostClass => "MasffPost";

    public override Reply Answer(Request r, Session s)
    {
        string page = r.Path.ToLower();
        if (page == "/validateimage.ashx")
            return Captcha(s);
        if (page == "/auth/userlogin.aspx")
            return Page("<form method=\"post\" action=\"/Ajax/AjaxServer.ashx?action=dologin\"><input name=\"username\" /><input name=\"password\" type=\"password\" />"
                + "<input name=\"valicode\" /><img src=\"/validateImage.ashx\" /></form>");
        if (page == "/ajax/ajaxserver.ashx" && r["action"] == "dologin")
        {
            if (!CodeOk(s, r["valicode"]))
                return Reply.Text("<script>alert('验证码错误');</script>", Encode);
            return Login(s, r["username"], r["password"]) ? Reply.Text("<script>alert('登陆成功');window.location.href='/';</script>", Encode)
                : Reply.Text("<script>alert('用户名或密码错误');</script>", Encode);
        }
        if (page == "/showhouse.aspx")
        {
            Posted l = Store.Get(Key, r["id"]);
            return l == null ? Reply.NotFound() : Page("<h1>" + H(l.Title) + "</h1><p>" + H(l.F("txtAddress")) + " " + H(l.F("txtPrice")) + "</p><div>" + H(l.F("txtContent")) + "</div>");
        }
        if (s.User == null)
            return Reply.Redirect("http://" + r.Url.Host + "/auth/userLogin.aspx");
        if (page == "/sell/saveupload.aspx")
        {
            if (!r.Files.ContainsKey("Filedata"))
                return Reply.Text("{\"error\":\"no file\"}", Encode);
            s.Values["uploads"] = (s.Values.TryGetValue("uploads", out string n) ? int.Parse(n) : 0) + 1 + "";
            return Reply.Text("{\"data\":\"\\/upload\\/user\\/" + System.Guid.NewGuid().ToString("N") + ".jpg\",\"error\":\"\"}", Encode, "text/plain");
        }
        if (page == "/post_hire.aspx")
        {
            if (r.IsPost)
            {
                if (r["__ASYNCPOST"] != "true" || string.IsNullOrEmpty(r["txtCommunity"]) || string.IsNullOrEmpty(r["ddlArea"]) || r["ddlArea"] == "0")
                    return Reply.Text("0|error|500|请填写完整的房源信息|", Encode, "text/plain");
                int images = (r["filelist"] ?? "").Count(c => c == '$');
                Posted l = Store.Add(Key, s.User, r["txtCommunity"] + " " + r["txtRoom"] + "室" + r["txtHall"] + "厅", r["type"] ?? "0", r.Form, images);
                return Reply.Text("1|#||4|14|pageRedirect||房源发布成功|{\"data\": \"" + l.Id + "\", \"msg\": \"ok\"}|", Encode, "text/plain");
            }
            string p(string label, string inputs) => "<p><label>" + label + "</label>" + inputs + "</p>";
            string text(string name) => "<input type=\"text\" name=\"" + name + "\" />";
            return Page("<form action=\"/search.aspx\"><input name=\"q\" /></form><form action=\"/auth/logout.aspx\"><input type=\"hidden\" name=\"out\" value=\"1\" /></form>"
                + "<form method=\"post\" action=\"post_hire.aspx" + (r["type"] == null ? "" : "?type=" + H(r["type"])) + "\" id=\"form1\">"
                + "<input type=\"hidden\" name=\"__VIEWSTATE\" value=\"dDwz\" /><input type=\"hidden\" name=\"__ASYNCPOST\" value=\"false\" /><input type=\"hidden\" name=\"filelist\" value=\"\" />"
                + p("小区名称：", text("txtCommunity"))
                + p("所在区域：", "<select name=\"ddlArea\"><option value=\"0\">请选择</option><option value=\"1\">花山区</option><option value=\"2\">雨山区</option><option value=\"3\">博望区</option></select>")
                + p("面积：", text("txtArea") + "平米") + p("楼层：", "第" + text("txtFloor") + "层 共" + text("txtFloors") + "层")
                + p("整套户型：", text("txtRoom") + "室" + text("txtHall") + "厅" + text("txtToilet") + "卫")
                + (r["type"] == null || r["type"] == "1" ? p("出租方式：", "<input type=\"radio\" name=\"rdoRent\" value=\"1\" />整租<input type=\"radio\" name=\"rdoRent\" value=\"2\" />合租")
                    + p("价格：", text("txtPrice") + "元/月<select name=\"ddlPay\">" + string.Concat(new[] { "押零付零", "押一付一", "押一付三", "押二付三", "面议" }.Select(x => "<option>" + x + "</option>")) + "</select>")
                    + p("配置：", string.Concat(new[] { "床", "空调", "热水器", "宽带" }.Select((x, i) => "<input type=\"checkbox\" name=\"cbHave" + i + "\" value=\"1\" />" + x)))
                    : p("价格：", text("txtPrice")))
                + p("地址：", text("txtAddress")) + p("房源描述：", "<textarea name=\"txtContent\"></textarea>") + p("手机：", text("txtMobile")) + p("联系人：", text("txtLinkman"))
                + "<p><input type=\"checkbox\" name=\"check2\" value=\"1\" />同意发布协议</p><input type=\"image\" name=\"Submit_fa\" src=\"/images/fabu.gif\" /></form>");
        }
        if (page == "/user/myhouse.aspx")
        {
            if (r.IsPost && r["__EVENTTARGET"] == "doDel")
                Store.Delete(Key, s.User, r["__EVENTARGUMENT"]);
            return Page("<form action=\"/search.aspx\"><input name=\"q\" /></form><form action=\"/auth/logout.aspx\"></form><form method=\"post\" action=\"MyHouse.aspx\">"
                + "<input type=\"hidden\" name=\"__EVENTTARGET\" value=\"\" /><input type=\"hidden\" name=\"__EVENTARGUMENT\" value=\"\" /><ul>"
                + string.Concat(Store.Of(Key, s.User).Select(l => "<li><a href=\"/ShowHouse.aspx?id=" + l.Id + "\">" + H(l.Title) + "</a></li>")) + "</ul></form>");
        }
        return null;
    }
}
