// Stand-in for the company's server: the web pages the client shows in its list tabs (HouseListForm),
// each for the account given as ?username=&password= (as MainForm.GotoWebSite sends them):
//
// GET partner/coohouse.aspx    same-city cooperation: the houses of data/houselists.json "Coohouse" in the
//                              account's City
// GET partner/customer.aspx    the account's customers ("Customer", by UserId)
// GET user/rentedhouse.aspx[&id=N]  the account's rented-out houses (data/rentedhouses.json, the data of
//                              RentedHouse.cs); house N (the one a reminder points at) is marked
// GET user/sharehouse.aspx     houses shared to the account ("Share", by ToUserId, and those shared through
//                              HouseShareHandler.ashx, Cloud.cs)
//
// A wrong user name or password gets a page asking to log in.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Web;

namespace CompanyServer;

public static class HouseLists
{
    static List<Dictionary<string, object>> Data(string name) =>
        ((System.Collections.ArrayList)Program.Json.Deserialize<Dictionary<string, object>>(Program.ReadData("houselists.json"))[name])
            .Cast<Dictionary<string, object>>().ToList();

    static Dictionary<string, object> Account(HttpListenerRequest request, byte[] body) =>
        Accounts.Find(Program.Field(request, body, "username"), Program.Field(request, body, "password"));

    // A page with a title and a table: header cells, then one row per item.
    static byte[] Page(string title, string[] header, IEnumerable<IEnumerable<object>> rows, Func<int, bool> marked = null)
    {
        var html = new StringBuilder("<html><head><meta charset=\"utf-8\"><title>" + HttpUtility.HtmlEncode(title) + "</title></head><body><h1>"
                                     + HttpUtility.HtmlEncode(title) + "</h1><table border=\"1\"><tr>");
        foreach (var h in header) html.Append("<th>").Append(HttpUtility.HtmlEncode(h)).Append("</th>");
        html.Append("</tr>");
        int i = 0;
        foreach (var row in rows)
        {
            html.Append(marked != null && marked(i++) ? "<tr class=\"remind\" style=\"background:#ffe396\">" : "<tr>");
            foreach (var cell in row) html.Append("<td>").Append(HttpUtility.HtmlEncode(Convert.ToString(cell))).Append("</td>");
            html.Append("</tr>");
        }
        return Program.Text(html.Append("</table></body></html>").ToString());
    }

    static byte[] LoginPage() => Program.Text("<html><head><meta charset=\"utf-8\"><title>请先登录</title></head><body><h1>请先登录</h1></body></html>");

    [Handler("partner/coohouse.aspx")]
    static byte[] Coohouse(HttpListenerRequest request, byte[] body)
    {
        var account = Account(request, body);
        if (account == null) return LoginPage();
        var list = Data("Coohouse").Where(h => (string)h["City"] == (string)account["City"]).ToList();
        return Page("同城合作 - " + account["City"], new[] { "类型", "房源", "价格", "面积", "经纪人", "电话" },
            list.Select(h => new[] { h["Type"], h["Title"], h["Price"], h["Area"], h["Agent"], h["Tel"] }));
    }

    [Handler("partner/customer.aspx")]
    static byte[] Customers(HttpListenerRequest request, byte[] body)
    {
        var account = Account(request, body);
        if (account == null) return LoginPage();
        var list = Data("Customer").Where(c => (int)c["UserId"] == (int)account["UserId"]).ToList();
        return Page("客源管理", new[] { "客户", "电话", "需求" }, list.Select(c => new[] { c["Name"], c["Tel"], c["Need"] }));
    }

    [Handler("user/rentedhouse.aspx")]
    static byte[] Rented(HttpListenerRequest request, byte[] body)
    {
        var account = Account(request, body);
        if (account == null) return LoginPage();
        var list = Program.Json.Deserialize<List<Dictionary<string, object>>>(Program.ReadData("rentedhouses.json"))
                          .Where(h => (int)h["UserId"] == (int)account["UserId"]).ToList();
        string id = request.QueryString["id"];
        return Page("已出租房源", new[] { "编号", "房源", "租客", "租金", "每月收租日", "租期结束" },
            list.Select(h => new[] { h["Id"], h["HouseName"], h["Tenant"], h["Rent"], h["ChargeDay"], h["EndDate"] }),
            i => Convert.ToString(list[i]["Id"]) == id);
    }

    [Handler("user/sharehouse.aspx")]
    static byte[] Shared(HttpListenerRequest request, byte[] body)
    {
        var account = Account(request, body);
        if (account == null) return LoginPage();
        var list = Data("Share").Concat(Cloud.SharedHouses()).Where(h => (int)h["ToUserId"] == (int)account["UserId"]).ToList();
        return Page("共享房源", new[] { "共享人", "类型", "房源", "价格", "面积", "日期" },
            list.Select(h => new[] { h["From"], h["Type"], h["Title"], h["Price"], h["Area"], h["Date"] }));
    }
}
