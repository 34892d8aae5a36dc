// Stand-in for the 0577home listing site (Home0577Post), UTF-8, a management back end.
// login.html (LoginForm[…], captcha default/captcha.html) -> "欢迎回来:" or div.errorMessage. XHR
// house/dynamicEstate.html?term= -> JSON [{id,value,regional_id,street_id}] of the matching estates;
// house/create.html?hasEstate=0|1: form 1 with div.row rows ("物业类型" …, "房源户型图" with parent_id and PHPSESSID);
// house/imageUpload.html takes pictures (Filedata); posting the form (multipart) stores the listing -> "发布成功";
// house/index.html lists the user's listings as view_N.html; house/refresh.html?id= -> "刷新成功"; house/delete.html?id=.
using System.Linq;
using System.Text;
using System.Web;

namespace CrawledSites.Listing;

public class Home0577 : Site
{
    public override string Key => "home0577";
    public override Encoding Encode => Encoding.UTF8;
    public override string PostClass => "Home0577Post";

    static readonly string[] Regions = { "鹿城区", "瓯海区", "龙湾区" };
    static readonly (string Name, int Region, int Street)[] Estates = { ("阳光花园", 1, 11), ("福田花园", 2, 21), ("锦江花园", 3, 31) };

    public override Reply Answer(Request r, Session s)
    {
        string page = r.Path.ToLower();
        if (page == "/default/captcha.html" || page == "/house/captcha.html")
            return Captcha(s);
        if (page == "/login.html")
        {
            if (r.IsPost)
            {
                if (!CodeOk(s, r["LoginForm[verifyCode]"]))
                    return Page("<div class=\"errorMessage\">验证码不正确</div>");
                return Login(s, r["LoginForm[username]"], r["LoginForm[password]"]) ? Page("<p>欢迎回来:" + H(s.User) + "</p><script src=\"/js/main.js\"></script>")
                    : Page("<div class=\"errorSummary\"><ul><li>用户名或密码错误</li></ul></div>");
            }
            return Page("<form method=\"post\" action=\"/login.html\"><input name=\"LoginForm[username]\" /><input type=\"password\" name=\"LoginForm[password]\" />"
                + "<input name=\"LoginForm[verifyCode]\" /><img src=\"/default/captcha.html\" /></form>");
        }
        if (page.StartsWith("/house/view_"))
        {
            Posted v = Store.Get(Key, page.Substring(12).Replace(".html", ""));
            return v == null ? Reply.NotFound() : Page("<h1>" + H(v.Title) + "</h1><div>" + H(v.F("House[content]")) + "</div>");
        }
        if (s.User == null)
            return Page("<h2>用户登陆</h2><a href=\"/login.html\">登录</a>");
        switch (page)
        {
            case "/":
                return Page("<a href=\"/house/index.html\">房源管理</a>");
            case "/notice/readone.html":
                return Reply.Text("", Encode, "text/plain");
            case "/house/dynamicestate.html":
                string term = r["term"] ?? "";
                return Reply.Text("[" + string.Join(",", Estates.Where(e => term.Length > 0 && (e.Name.Contains(term) || term.Contains(e.Name)))
                    .Select(e => "{\"id\":\"" + e.Street + "0\",\"value\":\"" + e.Name + "\",\"regional_id\":\"" + e.Region + "\",\"street_id\":\"" + e.Street + "\"}")) + "]", Encode, "application/json");
            case "/house/dynamicstreet.html":
                int.TryParse(r["regional"], out int region);
                return Reply.Text("<option value=\"\"></option><option value=\"" + region + "1\">街道一</option><option value=\"" + region + "2\">街道二</option>", Encode);
            case "/house/imageupload.html":
                s.Values["images"] = ((s.Values.TryGetValue("images", out string n) ? int.Parse(n) : 0) + r.Files.Count).ToString();
                return Reply.Text("{\"status\":1}", Encode, "application/json");
            case "/house/index.html":
                return Page("<table>" + string.Concat(Store.Of(Key, s.User).Select(l => "<tr><td><a href=\"/house/view_" + l.Id + ".html\">" + H(l.Title) + "</a></td></tr>")) + "</table>");
            case "/house/refresh.html":
                return Page(Store.Refresh(Key, s.User, r["id"]) ? "刷新成功" : "<script>alert('房源不存在');</script>");
            case "/house/delete.html":
                return Page(Store.Delete(Key, s.User, r["id"]) ? "删除成功" : "<script>alert('房源不存在');</script>");
            case "/house/create.html":
                if (r.IsPost)
                {
                    if (string.IsNullOrEmpty(r["House[title]"]) || string.IsNullOrEmpty(r["House[regional_id]"]))
                        return Page("<div class=\"errorSummary\"><ul><li>请填写描述标题并选择区域</li></ul></div>");
                    int images = s.Values.TryGetValue("images", out string count) ? int.Parse(count) : 0;
                    s.Values.Remove("images");
                    Store.Add(Key, s.User, r["House[title]"], r["House[trade]"], r.Form, images);
                    return Reply.Redirect("/house/index.html?msg=" + HttpUtility.UrlEncode("发布成功"));
                }
                string row(string label, string inputs) => "<div class=\"row\"><label>" + label + "</label>" + inputs + "</div>";
                string radios(string name, params string[] texts) => "<input type=\"hidden\" name=\"" + name + "\" value=\"\" />"
                    + string.Concat(texts.Select((t, i) => "<input type=\"radio\" name=\"" + name + "\" value=\"" + (i + 1) + "\" />" + t + " "));
                string input(string name) => "<input type=\"text\" name=\"" + name + "\" />";
                string select(string name, params string[] texts) => "<select name=\"" + name + "\"><option value=\"\"></option>" + string.Concat(texts.Select((t, i) => "<option value=\"" + (i + 1) + "\">" + t + "</option>")) + "</select>";
                string nums(string name) => "<select name=\"" + name + "\">" + string.Concat(Enumerable.Range(0, 10).Select(i => "<option value=\"" + i + "\">" + i + "</option>")) + "</select>";
                return Page("<form method=\"post\" action=\"/house/create.html?hasEstate=" + H(r["hasEstate"]) + "\" enctype=\"multipart/form-data\">"
                    + row("物业类型*", radios("House[type]", "住宅", "二手", "别墅", "商铺")) + row("小区名称*", "<input type=\"hidden\" name=\"House[estate_id]\" />" + input("House[houseName]"))
                    + row("地址*", input("House[address]")) + row("土地性质", select("House[land]", "国有出让", "集体"))
                    + row("所在区域*", select("House[regional_id]", Regions) + "<input type=\"hidden\" name=\"House[street_id]\" />") + row("自定义编号", input("House[code]"))
                    + row("交易类型*", radios("House[trade]", "出售", "出租", "求购", "求租")) + row("建筑面积*", input("House[area]")) + row("单价", input("House[unit_price]"))
                    + row("总价*", input("House[price]")) + row("朝向", input("House[toward]")) + row("房型", nums("House[room]") + "室" + nums("House[hall]") + "厅" + nums("House[toilet]") + "卫")
                    + row("所属小学", select("House[school]", "实验小学", "广场路小学")) + row("所属中学", select("House[middle_school]", "第二中学", "第八中学"))
                    + row("装修情况", radios("House[decoration]", "无装修", "一般", "中档", "高档", "豪华")) + row("描述标题", input("House[title]"))
                    + row("详细描述", "<textarea name=\"House[content]\"></textarea>") + row("所在楼层", radios("House[floor_area]", "低区", "中区", "高区") + input("House[floor]") + "/" + input("House[floor_total]"))
                    + "<div class=\"upload\">房源户型图 <script>var upload={'parent_id':" + s.Id.Length + ",'PHPSESSID':'" + s.Id + "'};</script></div>"
                    + "<input type=\"submit\" name=\"yt2\" value=\"发布\" /></form>");
        }
        return null;
    }
}
