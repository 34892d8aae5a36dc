// Stand-in for the company's server: the listing sites the client can post to (data/sites.json)
// with the user's own accounts on them (data/siteusers.json). No site has paid service here, so no
// ServiceEndTime is sent and the client keeps its own default for it.
//
// GET Handler/GetPostWebSiteHandler.ashx?u=&p=  -> JSON [{SiteId, SiteName, SiteKeyName, SitePic,
//     RegUrl, Free, Users: [{Id, UserName, Password}]}], or "" for a wrong user name or password.
using System.Collections.Generic;
using System.Linq;
using System.Net;

namespace CompanyServer;

public static class Sites
{
    [Handler("Handler/GetPostWebSiteHandler.ashx")]
    static byte[] SiteList(HttpListenerRequest request, byte[] body)
    {
        var account = Accounts.Find(Program.Field(request, body, "u"), Program.Field(request, body, "p"));
        if (account == null)
        {
            return Program.Text("");
        }
        var sites = Program.Json.Deserialize<List<Dictionary<string, object>>>(Program.ReadData("sites.json"));
        var siteUsers = Program.Json.Deserialize<List<Dictionary<string, object>>>(Program.ReadData("siteusers.json"));
        foreach (var site in sites)
        {
            site["Users"] = siteUsers.Where(u => (int)u["UserId"] == (int)account["UserId"] && (int)u["SiteId"] == (int)site["SiteId"])
                                     .Select(u => new { Id = u["Id"], UserName = u["SiteUserName"], Password = u["Password"] })
                                     .ToList();
        }
        return Program.Text(Program.Json.Serialize(sites));
    }
}
