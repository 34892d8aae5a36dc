// Stand-in for the zshouse listing site (ZsHousePost), gb2312.
// login/login.php (username, passwd) -> document.location="…" or li.login_check. member/house{Sale|Rent}.php: the form
// (tr rows "房屋类型：" …); member/ajax.php?action=getBoroughList -> "name|id" lines of the matching estates, or
// member/addBorough.php + ajax.php?action=saveBorough -> "id|ok" (or "小区已存在" for a name it has); upload_new.php
// takes a picture (Filedata) -> its house/ address; …?action=save stores the listing -> "成功" and
// .location="manage….php", whose second form links the user's listings as d-N.html.
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace CrawledSites.Listing;

public class ZsHouse : Site
{
    public override string Key => "zshouse";
    public override Encoding Encode => Encoding.GetEncoding("gb2312");
    public override string PostClass => "ZsHousePost";

    static readonly List<string> Boroughs = new List<string> { "福田花园", "福田新村", "富华花园", "中山花园" };

    public override Reply Answer(Request r, Session s)
    {
        string page = r.Path.ToLower();
        if (page == "/login/login.php")
        {
            if (r.IsPost)
                return Login(s, r["username"], r["passwd"]) ? Page("<script>document.location=\"http://" + r.Url.Host + "/member/index.php\";</script>")
                    : Page("<ul><li class=\"login_check\">用户名或密码错误</li></ul>");
            return Page("<form method=\"post\" action=\"login.php?action=login\"><input name=\"username\" /><input type=\"password\" name=\"passwd\" /></form>");
        }
        if (page.StartsWith("/sale/d-") || page.StartsWith("/rent/d-"))
        {
            Posted v = Store.Get(Key, page.Substring(8).Replace(".html", ""));
            return v == null ? Reply.NotFound() : Page("<h1>" + H(v.Title) + "</h1><div>" + H(v.F("house_desc")) + "</div>");
        }
        if (s.User == null)
            return Page("<script>alert(\"请先登录\");location.href='/login/login.php';</script>");
        switch (page)
        {
            case "/member/index.php":
                return Page("<a href=\"houseSale.php\">发布出售</a>");
            case "/member/ajax.php":
                // The lookup's q comes as the browser's script sends it, in UTF-8.
                string q = System.Web.HttpUtility.ParseQueryString(r.Url.Query, Encoding.UTF8)["q"] ?? "";
                if (r["action"] == "getBoroughList")
                    return Reply.Text(string.Concat(Boroughs.Select((b, i) => (b, i)).Where(x => q.Length > 0 && x.b.Contains(q)).Select(x => x.b + "|" + (x.i + 1) + "\n")), Encode, "text/plain");
                if (r["action"] == "saveBorough")
                {
                    lock (Boroughs)
                    {
                        if (Boroughs.Contains(r["addBoroughName"]))
                            return Reply.Text("小区已存在", Encode, "text/plain");
                        Boroughs.Add(r["addBoroughName"]);
                    }
                    return Reply.Text(Boroughs.Count + "|ok", Encode, "text/plain");
                }
                return null;
            case "/member/addborough.php":
                return Page("<form method=\"post\" action=\"ajax.php?action=saveBorough\"><input name=\"addBoroughName\" /><select name=\"addBoroughCityarea\"><option value=\"1\">石岐区</option><option value=\"2\">东区</option></select><input name=\"addBoroughAddr\" /></form>");
            case "/upload_new.php":
                return Reply.Text(r.Files.ContainsKey("Filedata") ? "http://" + r.Url.Host + "/upfile/house/" + System.DateTime.Now.Ticks + ".jpg" : "", Encode, "text/plain");
            case "/member/managesale.php":
            case "/member/managerent.php":
                string kind = page.Contains("sale") ? "sale" : "rent";
                return Page("<form action=\"/search.php\"></form><form method=\"post\">" + string.Concat(Store.Of(Key, s.User).Where(l => l.Kind == kind).Select(l => "<a href=\"/" + kind + "/d-" + l.Id + ".html\">" + H(l.Title) + "</a> ")) + "</form>");
            case "/member/housesale.php":
            case "/member/houserent.php":
                bool sell = page.Contains("sale");
                if (r["action"] == "save")
                {
                    if (string.IsNullOrEmpty(r["house_title"]) || string.IsNullOrEmpty(r["borough_id"]))
                        return Page("<script>alert(\"请填写房源标题和小区\");history.back();</script>");
                    Store.Add(Key, s.User, r["house_title"], sell ? "sale" : "rent", r.Form, r.Form.GetValues("house_picture_url[]")?.Length ?? 0);
                    return Page("<script>alert(\"发布成功\");window.location=\"manage" + (sell ? "Sale" : "Rent") + ".php\";</script>");
                }
                string row(string label, string inputs) => "<tr><td>" + label + "</td><td>" + inputs + "</td></tr>";
                string radios(string name, params string[] texts) => string.Concat(texts.Select((t, i) => "<label><input type=\"radio\" name=\"" + name + "\" value=\"" + (i + 1) + "\" />" + t + "</label>"));
                string nums(string name) => "<select name=\"" + name + "\">" + string.Concat(Enumerable.Range(0, 10).Select(i => "<option value=\"" + i + "\">" + i + "</option>")) + "</select>";
                string input(string name) => "<input type=\"text\" name=\"" + name + "\" />";
                return Page("<form method=\"post\" action=\"" + page.Substring(8) + "?action=save\"><input type=\"hidden\" name=\"borough_name\" /><input type=\"hidden\" name=\"borough_id\" /><input type=\"hidden\" name=\"house_drawing\" /><table>"
                    + row("房屋类型：", radios("house_type", "住宅", "别墅", "商铺", "写字楼")) + row("产权：", "<select name=\"belong\"><option value=\"1\">使用权</option><option value=\"2\">集体产权</option><option value=\"3\">商品房</option></select>")
                    + row("楼层：", input("house_floor") + "/" + input("house_topfloor")) + row("户型：", nums("house_room") + nums("house_hall") + nums("house_toilet") + nums("house_veranda"))
                    + row(sell ? "售价：" : "租金：", input("house_price")) + row("面积：", input("house_totalarea")) + row("装修情况：", radios("house_fitment", "毛坯", "简装", "中装", "精装", "豪装"))
                    + row("房源标题：", input("house_title")) + row("房源描述：", "<input type=\"hidden\" name=\"house_desc\" />")
                    + row("房龄：", "<select name=\"house_age\">" + string.Concat(Enumerable.Range(1980, 47).Select(y => "<option value=\"" + y + "\">" + y + "</option>")) + "</select>")
                    + row("朝向：", radios("house_toward", "东", "南", "西", "北", "南北")) + row("房源特色：", string.Concat(new[] { "交通便利", "学区房" }.Select(t => "<label><input type=\"checkbox\" name=\"house_feature[]\" value=\"" + t + "\" />" + t + "</label>")))
                    + "</table></form>");
        }
        return null;
    }
}
