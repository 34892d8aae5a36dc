// Stand-in for the eldavex listing site (PostEldavexx), GBK, JSP-style pages on the city's sub-domain and a member host.
// {city}.…/ -> script var domain (the member host) and the citycode input; …/user/login.jsp: form 2 (username, password)
// -> a redirect to IndexAction.do?optiontype=index, or an alert with "用户名或密码错误". …/user/js/{citycode}.js:
// Districts=[{text:'…',value:N}] and Area[N]=["id,name"]. base.UploadExecuteAction.do (multipart disfile) ->
// hxText.value='path'. {Sale|Rent}HouseYAction.do: add…Page is form 2 of the first step (table rows "标    题" …),
// posted to optiontype=next -> form 2 of the second step (row "房屋信息", FCKeditor_Basic, #picUrl, #hxText, keycode),
// posted to optiontype=save -> stores the listing, "已成功发布" and "您的信息<a href=" its page /house/N.html;
// optiontype=deleteSaleHouse deletes the ids posted in del.
using System;
using System.Collections.Specialized;
using System.Linq;
using System.Text;

namespace CrawledSites.Listing;

public class Eldavexx : Site
{
    public override string Key => "eldavexx";
    public override Encoding Encode => Encoding.GetEncoding("GBK");
    public override string PostClass => "PostEldavexx";

    static readonly (string Name, string[] Areas)[] Districts = { ("福田", new[] { "车公庙", "香蜜湖", "阳光花园" }), ("南山", new[] { "蛇口", "科技园" }) };

    static string Hidden(string name, string value = "") => "<input type=\"hidden\" id=\"" + name + "\" name=\"" + name + "\" value=\"" + H(value) + "\" />";
    static string Input(string name) => "<input type=\"text\" id=\"" + name + "\" name=\"" + name + "\" />";
    static string Select(string name, params string[] texts) => "<select id=\"" + name + "\" name=\"" + name + "\">" + string.Concat(texts.Select(t => "<option value=\"" + t + "\">" + t + "</option>")) + "</select>";
    static string Nums(string name) => Select(name, "0", "1", "2", "3", "4", "5", "6");
    static string Row(string label, string inputs) => "<table><tr><td>" + label + "</td><td>" + inputs + "</td></tr></table>";

    public override Reply Answer(Request r, Session s)
    {
        string page = r.Path.Substring(r.Path.LastIndexOf('/') + 1), lower = page.ToLower(), option = (r["optiontype"] ?? "").ToLower();
        string domain = r.Url.Host.Substring(r.Url.Host.IndexOf('.') + 1), code = H(r["citycode"]);
        const string search = "<form action=\"/search.jsp\"><input name=\"keyword\" /></form>";
        if (r.Path == "/")
            return Page("<script>var domain = \"http://my." + domain + "\";</script><form action=\"/search.jsp\">" + Hidden("citycode", r.Url.Host.Split('.')[0]) + "<input name=\"keyword\" /></form>");
        if (lower == "login.jsp")
        {
            if (r.IsPost)
                return Login(s, r["username"], r["password"]) ? Reply.Redirect(new Uri(r.Url, "../../eldavex.user.system.IndexAction.do?optiontype=index&cityCode=" + code).ToString())
                    : Alert("用户名或密码错误，请重新登录");
            return Page(search + "<form method=\"post\" action=\"login.jsp?citycode=" + code + "\">用户名：<input name=\"username\" />密码：<input type=\"password\" name=\"password\" /></form>");
        }
        if (r.Path.StartsWith("/house/"))
        {
            Posted v = Store.Get(Key, page.Replace(".html", ""));
            return v == null ? Reply.NotFound() : Page("<h1>" + H(v.Title) + "</h1><p>" + H(v.F("houseName")) + " " + H(v.F("address")) + "</p><div>" + H(v.F("FCKeditor_Basic")) + "</div>");
        }
        if (s.User == null)
            return Alert("请先登录");
        if (lower.EndsWith(".js") && r.Path.Contains("/js/"))
            return Reply.Text("var Districts=[" + string.Join(",", Districts.Select((d, i) => "{text:'" + d.Name + "',value:" + i + "}")) + "];\n"
                + string.Concat(Districts.Select((d, i) => "Area[" + i + "]=[" + string.Join(",", d.Areas.Select((a, j) => "\"" + (i * 100 + j + 1) + "," + a + "\"")) + "];\n")), Encode, "text/javascript");
        if (lower == "base.uploadexecuteaction.do")
            return r.Files.ContainsKey("disfile") ? Page("<script>parent.document.form1.hxText.value='/upload/houseInfoImg/" + DateTime.Now.Ticks + ".jpg';</script>")
                : Alert("请选择图片");
        if (lower == "eldavex.user.system.indexaction.do")
            return Page("<h2>会员中心</h2><a href=\"?optiontype=publish5in1\">发布房源</a>");
        if (lower != "eldavex.user.system.salehouseyaction.do" && lower != "eldavex.user.system.renthouseyaction.do")
            return null;
        bool sell = lower.Contains("sale");
        if (option == "deletesalehouse")
        {
            foreach (string id in (r["del"] ?? "").Split(','))
                Store.Delete(Key, s.User, id);
            return Page("删除成功");
        }
        if (option == "next")
        {
            if (string.IsNullOrEmpty(r["title"]) || string.IsNullOrEmpty(r["district"]))
                return Alert("请填写标题并选择区域");
            foreach (string k in r.Form.AllKeys.Where(k => k != null))
                s.Values[k] = r.Form[k];
            return Page(search + "<form method=\"post\" action=\"" + page + "?optiontype=save&citycode=" + code + "\">"
                + Row("房屋信息", (sell ? "" : Input("buildArea") + "平米") + Select("fitment", "毛坯", "简装", "中装", "精装", "豪装") + Select("buildYear", "2000以前", "2000-2005", "2006-2010", "2010以后")
                    + Select("houseType", "住宅", "公寓", "别墅", "商住"))
                + (sell ? Row("房屋特色", string.Concat(new[] { "晚年居所", "投资佳园", "四世同堂", "学区房" }.Select(t => "<input type=\"checkbox\" name=\"houseStyle\" value=\"" + t + "\" />" + t)))
                    : Row("房屋配套", string.Concat(new[] { "床", "热水器", "空调", "宽带" }.Select(t => "<input type=\"checkbox\" name=\"houseHave\" value=\"" + t + "\" />" + t))))
                + Row("房源描述", "<textarea name=\"FCKeditor_Basic\"></textarea>") + Row("房源图片", Hidden("picUrl") + Hidden("picTitle") + Hidden("hxText") + Hidden("promulgator", "1"))
                + Row("登录密码", "<input type=\"password\" name=\"keycode\" />") + "</form>");
        }
        if (option == "save")
        {
            if (s.Values.Count == 0)
                return Alert("请先填写房源基本信息");
            if (!Store.CheckAccount(Key, s.User, r["keycode"]))
                return Alert("密码错误");
            var fields = new NameValueCollection(r.Form);
            foreach (var kv in s.Values)
                fields[kv.Key] = kv.Value;
            s.Values.Clear();
            Posted l = Store.Add(Key, s.User, fields["title"], sell ? "sale" : "rent", fields, (r.Form.GetValues("picUrl") ?? new string[0]).Count(p => p.Length > 0));
            return Page("<p>恭喜，房源已成功发布！您的信息<a href=\"http://" + r.Url.Host + "/house/" + l.Id + ".html\">" + H(l.Title) + "</a></p>");
        }
        return Page(search + "<form method=\"post\" action=\"" + page + "?optiontype=next&citycode=" + code + "\">" + Hidden("district") + Hidden("district2")
            + Row("标    题", Input("title")) + Row("小区名称", Input("houseName")) + Row("地    址", "<input type=\"text\" id=\"input_ADDRESS\" name=\"address\" />")
            + Row("房    型", Nums("room") + "室" + Nums("hall") + "厅" + Nums("toilet") + "卫") + Row("楼    层", Input("floor") + "/" + Input("topFloor"))
            + Row("房屋信息", Input("buildArea") + "平米") + Row("朝    向", Select("direction", "东", "南", "西", "北", "南北", "东西")) + Row("产    权", Select("houseProp", "个人产权", "单位产权", "使用权"))
            + (sell ? Row("出售价格", Input("price") + "万元 单价" + Input("unitPrice"))
                : Row("出租价格", Input("price") + "元/月 押" + Nums("deposit") + "付" + Nums("pay")) + Row("出租方式", "<input type=\"radio\" name=\"rentType\" value=\"1\" />整租<input type=\"radio\" name=\"rentType\" value=\"2\" />合租")
                    + Row("合租方式", Select("shareRoom", "主卧", "次卧", "床位") + Select("shareLimit", "男女不限", "限男", "限女")))
            + Row("联 系 人", Input("linkman")) + Row("手    机", Input("mobile")) + "</form>");
    }
}
