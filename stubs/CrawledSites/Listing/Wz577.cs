// Stand-in for the 577house listing site (Wz577House), UTF-8, ASP.NET-style pages.
// reg.aspx?type=4 (username, password) -> "我的控制面板" or div.errorMessage; guest/editinfo.aspx keeps the mobile number.
// data/add{sale|rent}home.aspx?typeid=N: the form ("城市：" …); a postback with __EVENTTARGET=…drpCity fills the
// district list of the chosen city; the save (…btnSave) stores the listing and answers "binddata();window.close()".
// editor/ueditor/net/imageUp.ashx takes a picture (upfile) -> {'url':'…'}; data/homeuser.aspx lists the user's
// listings as view.aspx?sid= links.
using System.Linq;
using System.Text;

namespace CrawledSites.Listing;

public class Wz577 : Site
{
    public override string Key => "wz577";
    public override Encoding Encode => Encoding.UTF8;
    public override string PostClass => "Wz577House";

    const string P = "ctl00$ContentPlace$";
    static readonly string[] Cities = { "鹿城区", "龙湾区", "瓯海区" };
    static readonly string[][] Areas = { new[] { "五马街道", "南汇街道" }, new[] { "永中街道", "蒲州街道" }, new[] { "景山街道", "新桥街道" } };

    public override Reply Answer(Request r, Session s)
    {
        string page = r.Path.ToLower();
        if (page == "/reg.aspx")
        {
            if (r.IsPost)
                return Login(s, r["username"], r["password"]) ? Page("<h2>我的控制面板</h2><a href=\"/guest/editinfo.aspx\">修改资料</a>")
                    : Page("<div class=\"errorMessage\">用户名或密码错误</div>");
            return Page("<form method=\"post\" action=\"reg.aspx?type=4\"><input name=\"username\" /><input type=\"password\" name=\"password\" /><input type=\"submit\" value=\"登录\" /></form>");
        }
        if (page == "/view.aspx")
        {
            Posted l = Store.Get(Key, r["sid"]);
            return l == null ? Reply.NotFound() : Page("<h1>" + H(l.Title) + "</h1><div>" + l.F(P + "txtContent") + "</div>");
        }
        if (s.User == null)
            return Reply.Redirect("/reg.aspx?type=4");
        if (page == "/guest/editinfo.aspx")
        {
            if (r.IsPost)
                s.Values["mobile"] = r[P + "txtMobile"];
            return Page("<form method=\"post\" action=\"editinfo.aspx\"><input name=\"" + P + "txtMobile\" value=\"" + H(s.Values.TryGetValue("mobile", out string m) ? m : "") + "\" /><input type=\"submit\" name=\"" + P + "btnOk\" value=\"保存\" /></form>");
        }
        if (page == "/editor/ueditor/net/imageup.ashx")
            return r.Files.ContainsKey("upfile") ? Reply.Text("{'url':'/attach/" + System.DateTime.Now.Ticks + ".jpg','title':'','state':'SUCCESS'}", Encode, "text/plain")
                : Reply.Text("{'state':'no file'}", Encode, "text/plain");
        if (page == "/data/homeuser.aspx")
            return Page("<table>" + string.Concat(Store.Of(Key, s.User).Where(l => l.Kind == r["typeid"]).Select(l => "<tr><td><a href=\"/view.aspx?sid=" + l.Id + "\">" + H(l.Title) + "</a></td></tr>")) + "</table>");
        if (page == "/data/addsalehome.aspx" || page == "/data/addrenthome.aspx")
        {
            bool save = r.IsPost && r[P + "btnSave"] != null;
            if (save)
            {
                if (string.IsNullOrEmpty(r[P + "txtTitle"]) || string.IsNullOrEmpty(r[P + "drpArea"]))
                    return Page("<script>alert('请填写房源标题并选择区域');</script>");
                Store.Add(Key, s.User, r[P + "txtTitle"], r["typeid"], r.Form, 0);
                return Page("<script>alert('保存成功');binddata();window.close();</script>");
            }
            int city = int.TryParse(r[P + "drpCity"], out int c) && c > 0 && c <= Cities.Length ? c : 0;
            string opts(string[] texts, int selected = 0) => string.Concat(texts.Select((t, i) => "<option value=\"" + (i + 1) + "\"" + (i + 1 == selected ? " selected=\"selected\"" : "") + ">" + t + "</option>"));
            string nums(string name) => "<select name=\"" + P + name + "\">" + string.Concat(Enumerable.Range(0, 40).Select(i => "<option value=\"" + i + "\">" + i + "</option>")) + "</select>";
            string input(string name) => "<input name=\"" + P + name + "\" />";
            string select(string name, params string[] texts) => "<select name=\"" + P + name + "\"><option value=\"\">请选择</option>" + opts(texts) + "</select>";
            string row(string label, string inputs) => "<tr><td>" + label + "</td><td>" + inputs + "</td></tr>";
            return Page("<form method=\"post\" action=\"" + page.Substring(6) + "?typeid=" + H(r["typeid"]) + "\"><input type=\"hidden\" name=\"__EVENTTARGET\" value=\"\" /><input type=\"hidden\" name=\"__VIEWSTATE\" value=\"dDw1\" /><table>"
                + row("类型：", "<select name=\"" + P + "drpHouseType\"><option value=\"1\">住宅</option><option value=\"2\">别墅</option><option value=\"3\">商铺</option><option value=\"4\">写字楼</option></select>")
                + row("城市：", "<select name=\"" + P + "drpCity\" onchange=\"__doPostBack('" + P + "drpCity','')\"><option value=\"0\">请选择</option>" + opts(Cities, city) + "</select>"
                    + "<select name=\"" + P + "drpArea\">" + (city == 0 ? "<option value=\"\">请先选城市</option>" : "<option value=\"\">请选择</option>" + opts(Areas[city - 1])) + "</select>")
                + row("房屋地址：", input("txtAddress") + nums("drpRoom") + "室" + nums("drpHall") + "厅" + nums("drpToilet") + "卫")
                + row("建筑面积：", input("txtArea") + "平方米 价格：" + input("txtPrice"))
                + row("所在楼层：", nums("drpFloor") + "/" + nums("drpFloors") + select("drpFitment", "无装修", "一般装修", "中档装修", "高档装修", "顶级装修"))
                + row("建成年份：", input("txtYear") + "朝向：" + select("drpOri", "东", "南", "西", "北"))
                + (page.Contains("sale") ? row("契证年数：", select("drpYears", "未满两年", "已满两年")) + row("证件情况：", select("drpCert", "证件齐全", "证件不全") + select("drpLand", "国有出让", "集体"))
                    : row("付款方式：", select("drpPay", "押一付一", "押一付三", "押一付六", "押一付年") + input("txtPayNote")))
                + row("小学学区：", input("txtSchool") + " 中学学区：" + input("txtMiddleSchool"))
                + row("房源标题：", input("txtTitle")) + row("详细信息：", "<textarea name=\"" + P + "txtContent\"></textarea>")
                + "</table><input type=\"submit\" name=\"" + P + "btnSave\" value=\"确定\" /><input type=\"button\" name=\"btnCancel\" value=\"取消\" /></form>");
        }
        return null;
    }
}
