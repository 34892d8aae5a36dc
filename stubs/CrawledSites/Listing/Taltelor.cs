// Stand-in for the taltelor listing site (PostTaltelor), UTF-8, ASP.NET-style pages.
// {city}.…/member/login.aspx (tr rows "用户名", "密码") -> a redirect to the my. host, or #tipDiv with the error.
// my.…/House_{Sale|Rent}.aspx: the form (tr rows, ids ctl00_ContentPlaceHolder1_…); ajaxpro/…Business.ashx (JSON,
// ajaxpro-method GetListByKeywordNew) -> new Ajax.Web.DataTable(…,[[id,"name","address",0]]); house_uploadpicture.aspx
// takes a picture (FileSaveHousePic) -> #hidPicturePath, #hidPicid; posting the form stores the listing -> "恭喜…成功"
// with a link to house_{sale|rent}Manage.aspx, which links the user's listings as …/house/view/N/ and deletes the
// ids posted in …TextBox11.
using System.Linq;
using System.Text;

namespace CrawledSites.Listing;

public class Taltelor : Site
{
    public override string Key => "taltelor";
    public override Encoding Encode => Encoding.UTF8;
    public override string PostClass => "PostTaltelor";

    const string P = "ctl00$ContentPlaceHolder1$", I = "ctl00_ContentPlaceHolder1_";
    static readonly (int Id, string Name, string Address)[] Communities = { (101, "福田花园", "福华路1号"), (102, "阳光花园", "深南大道88号"), (103, "世纪花园", "滨河路6号") };

    static string Hidden(string id, string value = "") => "<input type=\"hidden\" id=\"" + id + "\" name=\"" + id + "\" value=\"" + value + "\" />";

    public override Reply Answer(Request r, Session s)
    {
        string page = r.Path.ToLower();
        string domain = r.Url.Host.Substring(r.Url.Host.IndexOf('.') + 1);
        if (page == "/member/login.aspx")
        {
            if (r.IsPost)
                return Login(s, r[P + "txtUserName"], r[P + "txtPassword"]) ? Reply.Redirect("http://my." + domain + "/")
                    : Page("<div id=\"tipDiv\">用户名或密码错误</div>");
            return Page("<form method=\"post\" action=\"login.aspx\">" + Hidden("__VIEWSTATE", "dDw3") + "<table><tr><td>用户名：</td><td><input type=\"text\" name=\"" + P + "txtUserName\" /></td></tr>"
                + "<tr><td>密码：</td><td><input type=\"password\" name=\"" + P + "txtPassword\" /></td></tr></table></form>");
        }
        if (page.StartsWith("/house/view/"))
        {
            Posted v = Store.Get(Key, page.Substring(12).Trim('/'));
            return v == null ? Reply.NotFound() : Page("<h1>" + H(v.Title) + "</h1><div>" + H(v.F(I + "house_content")) + "</div>");
        }
        if (s.User == null)
            return Reply.Redirect("http://www." + domain + "/member/login.aspx");
        switch (page)
        {
            case "/":
                return Page("<h2>会员中心</h2>");
            case "/ajaxpro/sw.bs.ajaxui.ajaxprofun,business.ashx":
                string json = Encode.GetString(r.Body);
                string keyword = json.Contains("\"keyword\":\"") ? json.Split(new[] { "\"keyword\":\"" }, System.StringSplitOptions.None)[1].Split('"')[0] : "";
                var found = Communities.Where(c => keyword.Length > 0 && (c.Name.Contains(keyword) || keyword.Contains(c.Name)));
                return Reply.Text("new Ajax.Web.DataTable([[\"id\",\"System.Int32\"],[\"name\",\"System.String\"],[\"address\",\"System.String\"],[\"count\",\"System.Int32\"]],["
                    + string.Join(",", found.Select(c => "[" + c.Id + ",\"" + c.Name + "\",\"" + c.Address + "\",0]")) + "]);/*", Encode, "text/plain");
            case "/house_uploadpicture.aspx":
                if (!r.IsPost)
                    return Page("<form method=\"post\" enctype=\"multipart/form-data\">" + Hidden("__VIEWSTATE", "dDw4") + Hidden("__EVENTVALIDATION", "ZXY5") + "<input type=\"file\" name=\"FileSaveHousePic\" /></form>");
                return r.Files.ContainsKey("FileSaveHousePic")
                    ? Page(Hidden("hidPicturePath", "/pic/" + System.DateTime.Now.Ticks + ".jpg") + Hidden("hidPicid", (System.DateTime.Now.Ticks % 100000).ToString()))
                    : Page(Hidden("hidPicturePath"));
            case "/house_salemanage.aspx":
            case "/house_rentmanage.aspx":
                string kind = page.Contains("sale") ? "sale" : "rent";
                string ids = r.Form.AllKeys.Where(k => k != null && k.Contains("TextBox11")).Select(k => r.Form[k]).FirstOrDefault();
                foreach (string id in (ids ?? "").Split(','))
                    Store.Delete(Key, s.User, id);
                return Page("<form method=\"post\">" + Hidden("__EVENTARGUMENT") + Hidden("__EVENTTARGET") + Hidden("__EVENTVALIDATION", "ZXY5") + Hidden("__LASTFOCUS") + Hidden("__VIEWSTATE", "dDw5")
                    + string.Concat(Store.Of(Key, s.User).Where(l => l.Kind == kind).Select(l => "<a href=\"http://www." + domain + "/house/view/" + l.Id + "/\">" + H(l.Title) + "</a> ")) + "</form>");
            case "/house_sale.aspx":
            case "/house_rent.aspx":
                bool sell = page.Contains("sale");
                if (r.IsPost)
                {
                    if (string.IsNullOrEmpty(r[P + "txtTitle"]) || string.IsNullOrEmpty(r[I + "PropertyID"]))
                        return Page("<div>错误提示：请填写房源标题并选择小区<br/></div>");
                    int images = new[] { I + "hidHousePics", I + "hidModelPics" }.Sum(k => string.IsNullOrEmpty(r[k]) ? 0 : r[k].Split(',').Length);
                    Store.Add(Key, s.User, r[P + "txtTitle"], sell ? "sale" : "rent", r.Form, images);
                    return Page("<div id=\"" + I + "sub_result\">恭喜您，房源发布成功！<a href=\"/house_" + (sell ? "sale" : "rent") + "Manage.aspx\">管理房源</a></div>");
                }
                string row(string label, string inputs) => "<tr><td>" + label + "</td><td>" + inputs + "</td></tr>";
                string input(string name) => "<input type=\"text\" name=\"" + P + name + "\" />";
                string radios(string name, params string[] texts) => string.Concat(texts.Select((t, i) => "<span><input type=\"radio\" name=\"" + P + name + "\" value=\"" + (i + 1) + "\" />" + t + "</span>"));
                string nums(string name) => "<select name=\"" + P + name + "\">" + string.Concat(Enumerable.Range(0, 10).Select(i => "<option value=\"" + i + "\">" + i + "</option>")) + "</select>";
                return Page("<form method=\"post\" action=\"House_" + (sell ? "Sale" : "Rent") + ".aspx\">" + Hidden("__VIEWSTATE", "dDwx") + Hidden(I + "cityid", "3") + Hidden(I + "PropertyID") + "<table>"
                    + row("小区名称：", input("txtCommunity")) + row("小区地址：", input("txtAddress"))
                    + (sell ? row("售价：", input("txtPrice") + "万元") + row("房龄：", input("txtYear")) : row("租金：", input("txtPrice")) + row("付压方式：", "<select name=\"" + P + "ddlPay\"><option>押一付三</option><option>押一付一</option></select>"))
                    + row("建筑面积：", input("txtArea")) + row("楼层：", input("txtFloor") + "/" + input("txtFloors")) + row("户型：", nums("ddlRoom") + nums("ddlHall") + nums("ddlToilet"))
                    + row("房源类型：", radios("rdoType", "普通住宅", "公寓", "别墅", "商住", "住宅")) + row("装修情况：", radios("rdoFitment", "毛坯", "简装", "精装", "豪装"))
                    + row("朝向：", radios("rdoToward", "东", "南", "西", "北", "东南", "东北", "西南", "西北", "东西", "南北")) + row("房源标题：", input("txtTitle"))
                    + row("房源描述：", Hidden(I + "house_content")) + Hidden(I + "Hid_mainpic") + Hidden(I + "hidHousePics") + Hidden(I + "hidPicDescriptions") + Hidden(I + "hidModelPicIds") + Hidden(I + "hidModelPics")
                    + Hidden(I + "CbAgree") + "</table></form>");
        }
        return null;
    }
}
