// Stand-in for the company's billing server: the user's VIP status for the renewal reminder. The
// payments can't be had here, so every account is answered as unpaid (not VIP, no days left).
//
// GET Handler/RenewHandler.ashx?u=&p=  -> JSON {IsVip: false, LeftDays: 0}, or "" for a wrong user
//     name or password.
using System.Net;

namespace CompanyServer;

public static class Renew
{
    [Handler("Handler/RenewHandler.ashx")]
    static byte[] Handle(HttpListenerRequest request, byte[] body)
    {
        var account = Accounts.Find(Program.Field(request, body, "u"), Program.Field(request, body, "p"));
        if (account == null)
        {
            return Program.Text("");
        }
        return Program.Text(Program.Json.Serialize(new { IsVip = false, LeftDays = 0 }));
    }
}
