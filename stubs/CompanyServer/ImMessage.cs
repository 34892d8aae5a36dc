// Stand-in for the IM service ("房客帮帮"): the user's listings on it and the tenants' messages
// left on each (data/imposts.json: UserId, Id, Title, Messages [{From, Time, Content}]).
//
// GET Handler/ImMessageHandler.ashx?u=&p=  -> JSON [{Id, Title, Messages}] of that user, or "" for a
//     wrong user name or password.
using System.Collections.Generic;
using System.Linq;
using System.Net;

namespace CompanyServer;

public static class ImMessage
{
    [Handler("Handler/ImMessageHandler.ashx")]
    static byte[] Handle(HttpListenerRequest request, byte[] body)
    {
        var account = Accounts.Find(Program.Field(request, body, "u"), Program.Field(request, body, "p"));
        if (account == null)
        {
            return Program.Text("");
        }
        var posts = Program.Json.Deserialize<List<Dictionary<string, object>>>(Program.ReadData("imposts.json"))
                           .Where(p => (int)p["UserId"] == (int)account["UserId"])
                           .Select(p => new { Id = p["Id"], Title = p["Title"], Messages = p["Messages"] });
        return Program.Text(Program.Json.Serialize(posts));
    }
}
