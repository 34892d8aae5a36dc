// Stand-in for the company's server: log in and keep-alive, checked against the accounts kept in
// data/accounts.json (one object per account: the user's profile, its password, En/Et, the paid
// service length in months ("m") or days counted from RegisterTime, 0 for an unpaid account, and
// the account's limits MaxHouseCount/MaxHouseCountSec and HasAgentInUserArea).
//
// POST Handler/LoginHandler.ashx   form u, p   -> JSON {Code: 200, User: {profile}, SrvDateTime,
//      En, Et, MaxHouseCount, MaxHouseCountSec, HasAgentInUserArea,
//      SystemNotify: [text], ShareInfo}  or {Code: 401, Msg} for a wrong user name or password.
// GET  Handler/KeepAliveHandler.ashx?u=&p=   -> "1" while the account is valid, else "0".
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;

namespace CompanyServer;

public static class Accounts
{
    static readonly string[] NotProfile = { "Password", "En", "Et", "MaxHouseCount", "MaxHouseCountSec", "HasAgentInUserArea" };

    public static List<Dictionary<string, object>> All() => Program.Json.Deserialize<List<Dictionary<string, object>>>(Program.ReadData("accounts.json"));

    // The account whose user name and password match, or null.
    public static Dictionary<string, object> Find(string userName, string password)
    {
        return All().FirstOrDefault(a => string.Equals((string)a["UserName"], userName, StringComparison.OrdinalIgnoreCase)
                                        && (string)a["Password"] == password);
    }

    [Handler("Handler/LoginHandler.ashx")]
    static byte[] Login(HttpListenerRequest request, byte[] body)
    {
        var account = Find(Program.Field(request, body, "u"), Program.Field(request, body, "p"));
        if (account == null)
        {
            return Program.Text(Program.Json.Serialize(new { Code = 401, Msg = "用户名或密码错误" }));
        }
        var user = account.Where(kv => !NotProfile.Contains(kv.Key)).ToDictionary(kv => kv.Key, kv => kv.Value);
        return Program.Text(Program.Json.Serialize(new Dictionary<string, object>
        {
            ["Code"] = 200,
            ["User"] = user,
            ["SrvDateTime"] = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"),
            ["En"] = account["En"],
            ["Et"] = account["Et"],
            ["MaxHouseCount"] = account["MaxHouseCount"],
            ["MaxHouseCountSec"] = account["MaxHouseCountSec"],
            ["HasAgentInUserArea"] = account["HasAgentInUserArea"],
            ["SystemNotify"] = Program.ReadData("notices.txt").Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries),
            ["ShareInfo"] = "",
        }));
    }

    [Handler("Handler/KeepAliveHandler.ashx")]
    static byte[] KeepAlive(HttpListenerRequest request, byte[] body)
    {
        var account = Find(Program.Field(request, body, "u"), Program.Field(request, body, "p"));
        return Program.Text(account == null ? "0" : "1");
    }
}
