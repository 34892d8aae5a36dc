// Stand-in for the 98.com listing site (Sjz98Post), GBK.
// XHR /checkusername (username, password) -> empty when right, "no2" for a wrong password, "no" for an unknown user;
// /dologin opens the session. chushou.asp / chuzu.asp …: the form (tr rows labelled by th, "标题" …); XHR
// /getcommunityword -> <a idd code code2> for the matching communities; XHR /getpubinfoi -> "yes"; the form is posted
// as multipart with uploadImg1..5 -> "发布成功" and a "查看信息" link with idd=N, whose page shows the community, address and floors. myuser/info.asp refreshes (only=)
// or deletes (xjone=) a listing.
using System;
using System.Linq;
using System.Text;
using System.Web;

namespace CrawledSites.Listing;

public class Sjz98 : Site
{
    public override string Key => "sjz98";
    public override Encoding Encode => Encoding.GetEncoding("GBK");
    public override string PostClass => "Sjz98Post";

    static readonly string[] Communities = { "福田花园", "阳光小区", "世纪花园", "裕华小区" };

    public override Reply Answer(Request r, Session s)
    {
        string page = r.Path.ToLower();
        switch (page)
        {
            case "/denglu":
            case "/publog.asp":
                return Page("<form method=\"post\" action=\"/dologin\"><input name=\"username\" /><input type=\"password\" name=\"password\" /></form>");
            case "/checkusername":
                if (!Store.CheckAccount(Key, r["username"], r["password"]))
                    return Reply.Text(Store.HasUser(Key, r["username"]) ? "no2" : "no", Encode, "text/plain");
                return Reply.Text("", Encode, "text/plain");
            case "/dologin":
                return Login(s, r["username"], r["password"]) ? Reply.Redirect("/myuser/") : Page("<span class=\"f14\">登录失败</span>");
            case "/fang/view.asp":
                Posted v = Store.Get(Key, r["idd"]);
                return v == null ? Reply.NotFound() : Page("<h1>" + H(v.Title) + "</h1><p>" + H(v.F("xiaoqu")) + " " + H(v.F("dizhi")) + " " + H(v.F("flo")) + "/" + H(v.F("floors")) + "层</p><div>" + H(v.F("content")) + "</div>");
        }
        if (s.User == null)
            return Page("<script>alert('请先登录');location.href='/denglu';</script>");
        switch (page)
        {
            case "/myuser/":
            case "/choose.asp":
                return Page("<a href=\"/chushou.asp\">出售</a> <a href=\"/chuzu.asp\">出租</a>");
            case "/myuser/info.asp":
                if (r["method"] == "only")
                    Store.Refresh(Key, s.User, r["only"]);
                else if (r["method"] == "xjone")
                    Store.Delete(Key, s.User, r["xjone"]);
                return Page("<ul>" + string.Concat(Store.Of(Key, s.User).Select(l => "<li><a href=\"/fang/view.asp?idd=" + l.Id + "\">" + H(l.Title) + "</a> " + l.Refreshed + "</li>")) + "</ul>");
            case "/getcommunityword":
                string word = HttpUtility.UrlDecode(r["word"] ?? "", Encoding.UTF8);
                return Reply.Text(string.Concat(Communities.Select((c, i) => (c, i)).Where(x => word.Length > 0 && (x.c.Contains(word) || word.Contains(x.c)))
                    .Select(x => "<a idd=\"" + (x.i + 1) + "\" code=\"q" + (x.i % 2 + 1) + "\" code2=\"j" + (x.i + 1) + "\">" + x.c + "</a>")), Encode);
            case "/js/area.js":
                return Reply.Text("var areas={items:{}}}}},", Encode, "text/javascript");
            case "/getpubinfoi":
                return Reply.Text("yes", Encode, "text/plain");
        }
        if (!page.EndsWith(".asp") || page.Contains("/"+"myuser"))
            return null;
        if (r.IsPost)
        {
            if (string.IsNullOrEmpty(r["title"]) || string.IsNullOrEmpty(r["wordid"]) && string.IsNullOrEmpty(r["Select4"]))
                return Page("<script>alert('请填写标题和小区');history.back();</script>");
            Posted l = Store.Add(Key, s.User, r["title"], page.Trim('/'), r.Form, r.Files.Count);
            return Page("<p>发布成功！</p><a href=\"/fang/view.asp?idd=" + l.Id + "\">查看信息</a>");
        }
        string row(string label, string inputs) => "<tr><th>" + label + "</th><td>" + inputs + "</td></tr>";
        string input(string name) => "<input type=\"text\" name=\"" + name + "\" />";
        string select(string name, params string[] texts) => "<select name=\"" + name + "\"><option value=\"\">请选择</option>" + string.Concat(texts.Select(t => "<option value=\"" + t + "\">" + t + "</option>")) + "</select>";
        bool rent = page.Contains("chuzu");
        return Page("<form method=\"post\" action=\"" + page.Trim('/') + "?action=save\" enctype=\"multipart/form-data\"><table>"
            + "<input type=\"hidden\" name=\"Select1\" /><input type=\"hidden\" name=\"Select2\" /><input type=\"hidden\" name=\"Select3\" /><input type=\"hidden\" name=\"Select4\" /><input type=\"hidden\" name=\"wordid\" />"
            + row("信息标题", input("title")) + row("房屋户型", input("shi") + "室" + input("ting") + "厅" + input("wei") + "卫" + input("mianji") + "平米")
            + (rent ? row("出租方式", "<input type=\"radio\" name=\"fangshi\" value=\"1\" />整套<input type=\"radio\" name=\"fangshi\" value=\"2\" />单间")
                    + row("房屋类型", select("chaoxiang", "东", "南", "西", "北", "南北") + select("zhuangxiu", "毛", "简", "中", "精", "豪") + select("leixing", "住宅", "公寓", "别墅"))
                    + row("租金", input("zujin") + select("fukuan", "押一付一", "押一付三", "面议")) + row("房屋配置", "<input type=\"checkbox\" name=\"peizhi\" value=\"床\" />床")
                  : row("房屋类型", select("leixing", "住宅", "公寓", "别墅") + select("jiegou", "平层", "复式") + select("chaoxiang", "东", "南", "西", "北", "南北") + select("zhuangxiu", "毛", "简", "中", "精", "豪"))
                    + row("总价", input("zongjia") + "万元 <input type=\"checkbox\" name=\"daikuan\" value=\"1\" />可贷款"))
            + row("建筑年代", input("niandai")) + row("所在楼层", input("flo") + "/" + input("floors")) + row("地段", input("xiaoqu") + input("dizhi"))
            + row("房源描述", "<textarea name=\"content\"></textarea>") + "</table><input type=\"submit\" name=\"btnSubmit\" value=\"立即发布\" /></form>");
    }
}
