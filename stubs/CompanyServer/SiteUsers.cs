// Stand-in for the company's server: adding, changing and deleting the user's own accounts on the
// listing sites (kept in data/siteusers.json, which Sites.cs reads for the site list). A user may
// change the accounts at most 6 times a day, as the client tells its users.
//
// GET Handler/SiteUserHandler.ashx?u=&p=&action=add&siteid=&username=&password=   -> "200"
//     ...&action=edit&id=&username=&password=                                       -> "200"
//     ...&action=delete&id=                                                         -> "200"
//     "401" for a wrong user name or password, "404" for an account that is not the user's,
//     "403" after 6 changes on the same day.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;

namespace CompanyServer;

public static class SiteUsers
{
    static readonly object sync = new object();
    static readonly Dictionary<string, int> changesToday = new Dictionary<string, int>();

    [Handler("Handler/SiteUserHandler.ashx")]
    static byte[] Change(HttpListenerRequest request, byte[] body)
    {
        var account = Accounts.Find(Program.Field(request, body, "u"), Program.Field(request, body, "p"));
        if (account == null)
        {
            return Program.Text("401");
        }
        int userId = (int)account["UserId"];
        string action = Program.Field(request, body, "action");
        lock (sync)
        {
            string day = userId + "/" + DateTime.Today.ToString("yyyyMMdd");
            changesToday.TryGetValue(day, out int count);
            if (count >= 6)
            {
                return Program.Text("403");
            }
            var siteUsers = Program.Json.Deserialize<List<Dictionary<string, object>>>(Program.ReadData("siteusers.json"));
            if (action == "add")
            {
                siteUsers.Add(new Dictionary<string, object>
                {
                    ["Id"] = siteUsers.Select(u => (int)u["Id"]).DefaultIfEmpty(0).Max() + 1,
                    ["UserId"] = userId,
                    ["SiteId"] = int.Parse(Program.Field(request, body, "siteid")),
                    ["SiteUserName"] = Program.Field(request, body, "username"),
                    ["Password"] = Program.Field(request, body, "password"),
                });
            }
            else
            {
                int id = int.Parse(Program.Field(request, body, "id") ?? "0");
                var user = siteUsers.FirstOrDefault(u => (int)u["Id"] == id && (int)u["UserId"] == userId);
                if (user == null)
                {
                    return Program.Text("404");
                }
                if (action == "delete")
                {
                    siteUsers.Remove(user);
                }
                else
                {
                    user["SiteUserName"] = Program.Field(request, body, "username");
                    user["Password"] = Program.Field(request, body, "password");
                }
            }
            File.WriteAllText(Path.Combine(Program.DataPath, "siteusers.json"), Program.Json.Serialize(siteUsers), Encoding.UTF8);
            changesToday[day] = count + 1;
        }
        return Program.Text("200");
    }
}
