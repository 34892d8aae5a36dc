// Stand-in for the 365hf listing site (HF365Post), UTF-8.
// user/login.aspx: the login form (txtUser, txtPass, txtCode; captcha plus/verify.ashx), checked by the XHR
// User/CheckRegister.ashx?act=checklogin -> {"s":true} or {"error":"…"}. Public/House/add{ershoufang|chuzufang}.aspx:
// form 1 with div.form-group rows ("房屋户型" …) and the DiQuanDrop options "team_n"; User/modal_UpLoadTempImage.aspx
// takes a picture (Filedata) -> {"path":"…"}; posting the form stores the listing -> "发布成功" and a "查看信息" link
// to view-N.html, which shows a sell's monthly payment (月供).
using System.Linq;
using System.Text;

namespace CrawledSites.Listing;

public class HF365 : Site
{
    public override string Key => "hf365";
    public override Encoding Encode => Encoding.UTF8;
    public override string PostClass => "HF365Post";

    static readonly string[] Areas = { "蜀山区", "庐阳区", "包河区" };
    static readonly string[][] Circles = { new[] { "三里庵", "琥珀山庄" }, new[] { "四牌楼", "城隍庙" }, new[] { "滨湖新区", "万达" } };

    public override Reply Answer(Request r, Session s)
    {
        string page = r.Path.ToLower();
        if (page == "/plus/verify.ashx")
            return Captcha(s);
        if (page == "/user/login.aspx")
            return Page("<form method=\"post\" action=\"login.aspx\"><input name=\"txtUser\" /><input type=\"password\" name=\"txtPass\" /><input name=\"txtCode\" /><img src=\"/plus/verify.ashx\" /></form>");
        if (page == "/user/checkregister.ashx" && r["act"] == "checklogin")
        {
            if (!CodeOk(s, r["txtCode"]))
                return Reply.Text("{\"error\":\"验证码错误\"}", Encode, "application/json");
            return Login(s, r["txtUser"], r["txtPass"]) ? Reply.Text("{\"s\":true}", Encode, "application/json") : Reply.Text("{\"error\":\"用户名或密码错误\"}", Encode, "application/json");
        }
        if (page.StartsWith("/house/view-"))
        {
            Posted l = Store.Get(Key, page.Substring(12).Replace(".html", ""));
            return l == null ? Reply.NotFound() : Page("<h1>" + H(l.Title) + "</h1><p>月供" + H(l.F("txtMonthPay")) + "元</p><div>" + l.F("ContentInfo") + "</div>");
        }
        if (s.User == null)
            return Reply.Redirect("/user/login.aspx");
        if (page == "/user/modal_uploadtempimage.aspx")
            return Reply.Text(r.Files.ContainsKey("Filedata") ? "{\"path\":\"/temp/" + System.DateTime.Now.Ticks + ".jpg\"}" : "{\"error\":\"no file\"}", Encode, "text/plain");
        if (page == "/public/house/addershoufang.aspx" || page == "/public/house/addchuzufang.aspx")
        {
            bool sell = page.Contains("ershoufang");
            if (r.IsPost)
            {
                if (string.IsNullOrEmpty(r["txtTitle"]) || string.IsNullOrEmpty(r["DiQuanDrop"]))
                    return Page("<script>alert('请填写标题并选择位置');history.back();</script>");
                Posted l = Store.Add(Key, s.User, r["txtTitle"], sell ? "sell" : "rent", r.Form, r.Form.GetValues("hddNewPhotoName")?.Length ?? 0);
                return Page("<p>发布成功！</p><a href=\"/house/view-" + l.Id + ".html\">查看信息</a> <a href=\"" + page + "\">继续发布</a>");
            }
            string group(string label, string inputs) => "<div class=\"form-group\"><div class=\"label\">" + label + "</div><div>" + inputs + "</div></div>";
            string input(string name) => "<input type=\"text\" name=\"" + name + "\" />";
            string select(string name, params string[] texts) => "<select name=\"" + name + "\"><option value=\"\">请选择</option>" + string.Concat(texts.Select((t, i) => "<option value=\"" + (i + 1) + "\">" + t + "</option>")) + "</select>";
            string circles = "<select name=\"DiQuanDrop\"><option value=\"\">请选择</option>" + string.Concat(Circles.SelectMany((c, a) => c.Select((t, i) => "<option id=\"" + (a + 1) + "_" + i + "\" value=\"" + (a + 1) + "0" + i + "\">" + t + "</option>"))) + "</select>";
            return Page("<form method=\"post\" action=\"" + page.Substring(page.LastIndexOf('/') + 1) + "\"><input type=\"hidden\" name=\"dizhi\" /><input type=\"hidden\" name=\"HddMobile\" />"
                + group("小区名称", input("txtCommunity")) + group("所在位置", select("QuYuDrop", Areas) + circles)
                + group("房屋户型", input("txtRoom") + "室" + input("txtHall") + "厅" + input("txtToilet") + "卫" + input("txtArea") + "平米")
                + (sell ? group("总价", input("txtPrice") + "万元 单价" + input("txtUnitPrice")) + group("首付", input("txtFirstPay") + "万元 月供" + input("txtMonthPay"))
                        : group("租金", input("txtPrice") + "元/月") + group("配套设施", "<input type=\"checkbox\" name=\"peitao\" value=\"床\" />床<input type=\"checkbox\" name=\"peitao\" value=\"空调\" />空调"))
                + group("房屋类型", select("LeiXing", "住宅", "公寓", "别墅") + select("JieGou", "平层", "复式") + select("ZhuangXiu", "毛", "简", "中", "精", "豪") + select("ChaoXiang", "东", "南", "西", "北", "南北"))
                + group("产权年限", input("txtYear")) + group("所在楼层", input("txtFloor") + "/" + input("txtFloors")) + group("房源标题", input("txtTitle"))
                + group("一句话广告", input("txtAd")) + group("详细介绍", "<textarea name=\"ContentInfo\"></textarea>") + group("联系人", input("txtLinkman")) + group("联系电话", input("txtTel"))
                + "<input type=\"submit\" name=\"btnSave\" value=\"发布\" /></form>");
        }
        return null;
    }
}
