// Stand-in for the company's server: the listing sites the client can post to (data/sites.json)
// with the user's own accounts on them (data/siteusers.json). No site has paid service here: each
// site that is not free is answered as unpaid, its ServiceEndTime the account's RegisterTime (the
// service ended when the account began, with no paid time after it).
//
// GET Handler/GetPostWebSiteHandler.ashx?u=&p=  -> JSON [{SiteId, SiteName, SiteKeyName, SitePic,
//     RegUrl, Free, ServiceEndTime (not free only), Users: [{Id, UserName, Password}]}], or "" for a
//     wrong user name or password.
// GET images/site/<key>.png                     -> a site's icon (SitePic): a blank placeholder.
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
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
            if (!(bool)site["Free"])
            {
                site["ServiceEndTime"] = account["RegisterTime"];
            }
        }
        return Program.Text(Program.Json.Serialize(sites));
    }

    [Handler("images/site/*")]
    static byte[] SitePic(HttpListenerRequest request, byte[] body)
    {
        using var icon = new Bitmap(16, 16);
        using var png = new MemoryStream();
        icon.Save(png, ImageFormat.Png);
        return png.ToArray();
    }
}
