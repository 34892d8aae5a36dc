// Stand-in for the sytatec listing site (PostSytatec), gb2312, ASP.NET-style pages on www. and the city sub-domains.
// login.aspx (tr rows "用户名", "密　码") -> "登录成功", or div#houseMain with the span "错误提示：…".
// blogadmin_pubhouse.aspx?id=<user>&TopicType=MA==|MQ== (sale|rent): the form (tr rows "小区名称", "选择片区" with
// select#BoroughID and the community select, … "标　　题", hidden #HouseContent, #newuploadfile, #upfilename), or a
// redirect to login.aspx; posting it stores the listing and redirects to blogadmin_housemag.aspx, the user's list
// (links with AddCompare to view_house.aspx?id=N), which deletes (delHouseID=) and refreshes (optiontype=updateHouse,
// checkbox0). search_auto.aspx (inputval = a 片区 id) -> <response> per community; tool/VerifyImagePage.aspx is
// the code image; upfile_house.aspx checks the code (YZM, YZMAction=ok) and then takes pictures (upfiletype=multi,
// multiFiledata) -> "tempupfile/N.jpg*".
using System;
using System.Linq;
using System.Text;

namespace CrawledSites.Listing;

public class Sytatec : Site
{
    public override string Key => "sytatec";
    public override Encoding Encode => Encoding.GetEncoding("gb2312");
    public override string PostClass => "PostSytatec";

    static readonly (int Id, string Name)[] Areas = { (11, "东门"), (12, "华强北"), (13, "阳光花园"), (14, "蛇口") };
    static readonly (int Area, string Name)[] Communities = { (11, "东门花园"), (12, "华强花园"), (13, "阳光花园"), (13, "阳光花园二期"), (14, "蛇口新村") };

    public override Reply Answer(Request r, Session s)
    {
        string page = r.Path.ToLower();
        string domain = r.Url.Host.Substring(r.Url.Host.IndexOf('.') + 1);
        string row(string label, string inputs) => "<tr><td>" + label + "</td><td>" + inputs + "</td></tr>";
        string input(string name, string type = "text") => "<input type=\"" + type + "\" id=\"" + name + "\" name=\"" + name + "\" value=\"\" />";
        string select(string name, params (string Value, string Text)[] options) => "<select id=\"" + name + "\" name=\"" + name + "\">"
            + string.Concat(options.Select(o => "<option value=\"" + o.Value + "\">" + o.Text + "</option>")) + "</select>";
        (string, string)[] nums(int from, int to) => Enumerable.Range(from, to - from + 1).Select(i => (i.ToString(), i.ToString())).ToArray();
        switch (page)
        {
            case "/login.aspx":
                if (r.IsPost)
                    return Login(s, r["UserName"], r["UserPass"]) ? Page("<p>登录成功</p><a href=\"/\">返回首页</a>")
                        : Page("<div id=\"houseMain\"><span class=\"red\">错误提示：用户名或密码错误</span><a href=\"login.aspx\">返回</a></div>");
                return Page("<form method=\"post\" action=\"login.aspx\"><input type=\"hidden\" name=\"__VIEWSTATE\" value=\"dDwx\" /><table>"
                    + row("用户名：", input("UserName")) + row("密　码：", input("UserPass", "password")) + "</table><input type=\"submit\" name=\"Submit\" value=\"登录\" /></form>");
            case "/view_house.aspx":
                Posted v = Store.Get(Key, r["id"]);
                return v == null ? Reply.NotFound() : Page("<h1>" + H(v.Title) + "</h1><div>" + H(v.F("HouseContent")) + "</div>");
            case "/tool/verifyimagepage.aspx":
                return Captcha(s);
        }
        if (s.User == null)
            return Reply.Redirect("http://www." + domain + "/login.aspx");
        switch (page)
        {
            case "/search_auto.aspx":
                int.TryParse(r["inputval"], out int area);
                return Reply.Text("<results>" + string.Concat(Communities.Where(c => c.Area == area).Select(c => "<response>" + c.Name + "</response>")) + "</results>", Encode, "text/xml");
            case "/upfile_house.aspx":
                if (r["upfiletype"] == "multi")
                {
                    bool ok = r.Files.ContainsKey("multiFiledata") && s.Values.TryGetValue("yzm", out string yzm) && yzm == r.Query["YZM"];
                    return Reply.Text(ok ? "tempupfile/" + DateTime.Now.Ticks + ".jpg*\r\n" : "error\r\n", Encode, "text/plain");
                }
                if (r.IsPost && r["YZMAction"] == "ok" && CodeOk(s, r["YZM"]))
                {
                    s.Values["yzm"] = r["YZM"];
                    return Page("<div id=\"upfile\">请选择要上传的图片（最多9张）</div>");
                }
                return Page((r.IsPost ? "<p>验证码错误</p>" : "") + "<form method=\"post\">请输入验证码：<input name=\"YZM\" /><img src=\"/tool/VerifyImagePage.aspx?id=upfile\" />"
                    + "<input type=\"hidden\" name=\"YZMAction\" value=\"ok\" /><input type=\"submit\" name=\"Submit\" value=\"下一步\" /></form>");
            case "/blogadmin_housemag.aspx":
                if (r["delHouseID"] != null)
                    Store.Delete(Key, s.User, r["delHouseID"]);
                if (r.IsPost && r["optiontype"] == "updateHouse")
                    Store.Refresh(Key, s.User, r["checkbox0"]);
                return Page("<form method=\"post\"><table>" + string.Concat(Store.Of(Key, s.User).Select(l => "<tr><td><input type=\"checkbox\" name=\"checkbox0\" value=\"" + l.Id + "\" /></td><td>"
                    + "<a href=\"/view_house.aspx?id=" + l.Id + "\" target=\"_blank\" onclick=\"AddCompare('" + l.Id + "')\">" + H(l.Title) + "</a></td><td>" + l.Refreshed + "</td></tr>")) + "</table></form>");
            case "/blogadmin_pubhouse.aspx":
                bool rent = r["TopicType"] == "MQ==";
                if (r.IsPost)
                {
                    if (string.IsNullOrEmpty(r["HouseTitle"]) || string.IsNullOrEmpty(r["BoroughID"]))
                        return Page("<div>错误提示：请填写标题并选择片区</div>");
                    int images = (r["newuploadfile"] ?? "").Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries).Length;
                    Store.Add(Key, s.User, r["HouseTitle"], rent ? "rent" : "sale", r.Form, images);
                    return Reply.Redirect("/blogadmin_housemag.aspx?id=" + Uri.EscapeDataString(s.User) + "&TopicType=" + (rent ? "1" : "0"));
                }
                return Page("<form method=\"post\"><table>" + row("小区名称：", input("HouseGroup"))
                    + row("选择片区：", select("BoroughID", new[] { ("", "请选择") }.Concat(Areas.Select(a => (a.Id.ToString(), a.Name))).ToArray())
                        + select("SmallBorough", new[] { ("", "请选择小区") }.Concat(Communities.Select(c => (c.Name, c.Name))).ToArray()))
                    + row("房屋类型：", select("HouseType", ("0", "普通住宅"), ("2", "商铺"), ("3", "别墅"), ("5", "写字楼"), ("6", "厂房仓库"), ("7", "车位")))
                    + row("户　　型：", select("HouseRoom", nums(0, 6)) + "室" + select("HouseHall", nums(0, 4)) + "厅" + select("HouseToilet", nums(0, 4)) + "卫")
                    + row("建筑面积：", input("HouseArea") + "平方米") + row("价　　格：", input("HouseMoney") + (rent ? "元/月" : "万元"))
                    + row("楼　　层：", "第" + input("HouseFloor") + "层 共" + input("HouseFloors") + "层")
                    + row("装修状况：", select("HouseFitment", ("毛坯", "毛坯"), ("简装", "简装"), ("精装", "精装"), ("豪华", "豪华")) + " 朝向："
                        + select("HouseToward", ("东", "东"), ("南", "南"), ("西", "西"), ("北", "北"), ("南北", "南北"), ("东西", "东西")))
                    + (rent ? row("租赁类型：", select("RentType", ("整", "整租"), ("合", "合租")))
                        : row("产　　权：", select("HouseProperty", ("1", "商品房"), ("2", "经济适用房"), ("3", "房改房")) + " 建成年份：" + select("HouseYear", nums(1980, DateTime.Now.Year))))
                    + row("标　　题：", input("HouseTitle")) + row("房源描述：", input("HouseContent", "hidden") + "<div id=\"editor\"></div>")
                    + row("房源图片：", input("newuploadfile", "hidden") + input("upfilename", "hidden") + "<iframe src=\"upfile_house.aspx\"></iframe>")
                    + "</table><input type=\"submit\" name=\"Submit\" value=\"发布房源\" /></form>");
        }
        return null;
    }
}
