// Stand-in for the qd8 listing site (PostQd8), UTF-8, ASP.NET-style pages on the city's sub-domain.
// users_login.aspx (tr rows "会员名：", "密　码：") -> the member page with "退出登录", or <SCRIPT>alert('…') for a wrong
// password. users/usbaselist/users_jihuoma.aspx: the account is already activated (no "激活码：" row).
// users/{fangwucs|fangwucz|dianpu|xiezilou}/Default.aspx?pid=13&id=N: the form (tr rows "发布区域：" with three selects,
// "信息标题：" …, hidden #Hidden2); users/ajax.ashx (raw body _type=_GetCityList / _GetDistrict&cid=) -> <option>s, the
// city list ending in "$"; users/upload.aspx (__VIEWSTATE, file1) -> uploadsuccess('path'); users/submit/Default.aspx
// stores the listing -> "发布成功" with a "查看该信息" link to /info/N.html, or <script>alert('…') when it lacks a field.
// /info/N.html shows a listing as "…：…" items with its pictures (Hidden2); fangwucs/ and fangwucz/ list the sell and
// rent listings; upload/… answers the pictures kept in data/qd8/upload.
using System;
using System.IO;
using System.Linq;
using System.Text;

namespace CrawledSites.Listing;

public class Qd8 : Site
{
    public override string Key => "qd8";
    public override Encoding Encode => Encoding.UTF8;
    public override string PostClass => "PostQd8";

    static readonly (string Id, string Name)[] Areas = { ("101", "市南区"), ("102", "市北区"), ("103", "崂山区") };
    static readonly (string Id, string Area, string Name)[] Districts = { ("1011", "101", "香港中路"), ("1012", "101", "阳光花园"), ("1021", "102", "台东"), ("1031", "103", "石老人") };

    // The category ids of sell listings (the rest are rent).
    static bool Sell(string id) => new[] { "42", "277", "280" }.Contains(id);

    static string Options(params (string Value, string Text)[] items) => string.Concat(items.Select(o => "<option value=\"" + o.Value + "\">" + o.Text + "</option>"));

    public override Reply Answer(Request r, Session s)
    {
        string page = r.Path.ToLower();
        if (page == "/users_login.aspx")
        {
            if (r.IsPost)
                return Login(s, r["username"], r["password"]) ? Page("<p>欢迎您，" + H(s.User) + "！<a href=\"/users_logout.aspx\">退出登录</a></p>")
                    : Reply.Text("<SCRIPT>alert('用户名或密码错误！');location.href='users_login.aspx';</SCRIPT>", Encode);
            return Page("<form method=\"post\" action=\"users_login.aspx\"><input type=\"hidden\" name=\"__VIEWSTATE\" value=\"dDwtMTI=\" /><table>"
                + "<tr><td>会员名：</td><td><input type=\"text\" name=\"username\" /></td></tr><tr><td>密　码：</td><td><input type=\"password\" name=\"password\" /></td></tr>"
                + "</table><input type=\"submit\" name=\"btnLogin\" value=\"登录\" /></form>");
        }
        if (page.StartsWith("/info/") && page.EndsWith(".html"))
        {
            Posted v = Store.Get(Key, page.Substring(6).Replace(".html", ""));
            string item(string label, string value) => "<li>" + label + "：" + H(value) + "</li>";
            return v == null ? Reply.NotFound() : Page("<h1>" + H(v.Title) + "</h1><ul>" + item("所在区域", Areas.FirstOrDefault(a => a.Id == v.F("area1")).Name) + item("所在小区", v.F("xiaoqu"))
                + item("户型", v.F("shi") + "室" + v.F("ting") + "厅" + v.F("wei") + "卫") + item("建筑面积", v.F("mianji") + "平方米")
                + (Sell(v.Kind) ? item("出售价格", v.F("jiage") + "万元") : item("租金", v.F("zj") + v.F("zujin"))) + item("楼层", v.F("louceng"))
                + item("联系人", v.F("lianxiren")) + item("联系电话", v.F("shouji")) + "</ul><div>" + H(v.F("content")) + "</div>"
                + string.Concat(v.F("Hidden2").Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries).Select(p => "<img src=\"" + H(p) + "\" />")));
        }
        if (page == "/fangwucs/" || page == "/fangwucz/")
            return Page("<ul>" + string.Concat(Store.Of(Key).Where(l => Sell(l.Kind) == page.Contains("cs")).Select(l => "<li><a href=\"/info/" + l.Id + ".html\">" + H(l.Title) + "</a></li>")) + "</ul>");
        string picture = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", Key + page);
        if (page.StartsWith("/upload/") && File.Exists(picture))
            return new Reply { Bytes = File.ReadAllBytes(picture), ContentType = "image/jpeg" };
        if (s.User == null)
            return Reply.Redirect("/users_login.aspx");
        switch (page)
        {
            case "/users/usbaselist/users_jihuoma.aspx":
                return Page("<p>您的账号已激活。</p>");
            case "/users/ajax.ashx":
                if (r["_type"] == "_GetCityList")
                    return Reply.Text(Options(Areas) + "$" + H(r["ctname"]), Encode, "text/plain");
                return Reply.Text(Options(Districts.Where(d => d.Area == r["cid"]).Select(d => (d.Id, d.Name)).ToArray()), Encode, "text/plain");
            case "/users/upload.aspx":
                if (!r.IsPost)
                    return Page("<form method=\"post\" enctype=\"multipart/form-data\"><input type=\"hidden\" id=\"__VIEWSTATE\" name=\"__VIEWSTATE\" value=\"dDwxNTM=\" /><input type=\"file\" name=\"file1\" /></form>");
                return r.Files.ContainsKey("file1") && !string.IsNullOrEmpty(r["__VIEWSTATE"])
                    ? Reply.Text("<script>parent.uploadsuccess('/upload/" + DateTime.Now.Ticks + ".jpg');</script>", Encode)
                    : Reply.Text("<script>alert('请选择图片');</script>", Encode);
            case "/users/submit/default.aspx":
                if (string.IsNullOrEmpty(r["title"]?.Trim()) || string.IsNullOrEmpty(r["area1"]) || r["area1"] == "0")
                    return Reply.Text("<script>alert('请填写信息标题并选择发布区域');history.back();</script>", Encode);
                int images = (r["Hidden2"] ?? "").Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries).Length;
                Posted l = Store.Add(Key, s.User, r["title"].Trim(), r.Query["id"], r.Form, images);
                return Page("<p>信息发布成功！</p><a href=\"/info/" + l.Id + ".html\" target=\"_blank\">查看该信息</a>");
        }
        string[] parts = page.Split('/');
        if (parts.Length != 4 || parts[1] != "users" || parts[3] != "default.aspx" || !new[] { "fangwucs", "fangwucz", "dianpu", "xiezilou" }.Contains(parts[2]))
            return null;
        bool sell = Sell(r.Query["id"]);
        string row(string label, string inputs) => "<tr><td>" + label + "</td><td>" + inputs + "</td></tr>";
        string input(string name) => "<input type=\"text\" name=\"" + name + "\" />";
        string checks(string name, params string[] texts) => string.Concat(texts.Select(t => "<input type=\"checkbox\" name=\"" + name + "\" value=\"" + t + "\" />" + t + " "));
        return Page("<form method=\"post\" action=\"../submit/Default.aspx?pid=13&amp;id=" + H(r.Query["id"]) + "\"><table>"
            + row("发布区域：", "<select name=\"city\"><option value=\"1\">" + H(r.Url.Host.Split('.')[0]) + "</option></select><select name=\"area1\"><option value=\"0\">请选择</option>" + Options(Areas)
                + "</select><select name=\"area2\"><option value=\"0\">请选择</option>" + Options(Districts.Select(d => (d.Id, d.Name)).ToArray()) + "</select>")
            + row("信息类别：", "<select name=\"leibie\">" + Options(("0", "其它"), ("1411", "新房"), ("1414", "二手房")) + "</select>")
            + row("信息标题：", input("title"))
            + (parts[2] == "dianpu" ? row("可经营行业：", input("hangye")) : parts[2] == "xiezilou" ? row("写字楼名称：", input("xzlname")) : "")
            + row("所在小区：", input("xiaoqu")) + row("户 型：", input("shi") + "室" + input("ting") + "厅" + input("wei") + "卫") + row("建筑面积：", input("mianji") + "平方米")
            + (sell ? row("房屋年代：", input("niandai")) + row("出售价格：", input("jiage") + "万元")
                    : row("租 金：", input("zj") + "<select name=\"zujin\">" + Options(("元/月", "元/月"), ("元/天", "元/天")) + "</select>")
                      + row("付款方式：", "<select name=\"zftype\">" + Options(("押一付三", "押一付三"), ("押一付一", "押一付一"), ("面议", "面议")) + "</select>")
                      + row("房屋配置：", checks("peizhi", "床", "热水器", "空调", "电视", "冰箱", "宽带")))
            + row("楼层及朝向：", input("louceng")) + row("装修情况：", "<select name=\"zhuangxiu\">" + Options(("0", "请选择"), ("1", "毛坯"), ("2", "简装"), ("3", "中装"), ("4", "精装"), ("5", "豪装")) + "</select>")
            + row("详细描述：", "<textarea name=\"content\"></textarea>") + row("联系人：", input("lianxiren")) + row("手 机：", input("shouji"))
            + row("E_mail：", input("email")) + row("QQ或MSN：", input("qq"))
            + "</table><input type=\"hidden\" id=\"Hidden2\" name=\"Hidden2\" value=\"\" /><input type=\"submit\" name=\"btnSubmit\" value=\"发布信息\" /></form>");
    }
}
