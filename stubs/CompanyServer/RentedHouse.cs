// Stand-in for the company's server: the user's rented-out houses (data/rentedhouses.json: UserId,
// Id, HouseName, Tenant, Rent, ChargeDay = the day of the month the rent is due, EndDate = the end
// of the lease) and the reminders drawn from them.
//
// GET Handler/RentedHouseHandler.ashx?u=&p=&action=list   -> JSON [{Id, HouseName, Tenant, Rent,
//     ChargeDate (the next one), EndDate}], or "" for a wrong user name or password.
// GET Handler/RentedHouseHandler.ashx?u=&p=&action=remind -> JSON {ChargeCount, MaturityCount,
//     Items: [{Text, Url}]}: rent due within 3 days, leases ending within 30 days; each reminder
//     (house, kind, date) is answered once per run of this server.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;

namespace CompanyServer;

public static class RentedHouse
{
    static readonly HashSet<string> answered = new HashSet<string>();

    [Handler("Handler/RentedHouseHandler.ashx")]
    static byte[] Handle(HttpListenerRequest request, byte[] body)
    {
        var account = Accounts.Find(Program.Field(request, body, "u"), Program.Field(request, body, "p"));
        if (account == null)
        {
            return Program.Text("");
        }
        var today = DateTime.Today;
        var houses = Program.Json.Deserialize<List<Dictionary<string, object>>>(Program.ReadData("rentedhouses.json"))
                            .Where(h => (int)h["UserId"] == (int)account["UserId"])
                            .Select(h => new
                            {
                                Id = (int)h["Id"],
                                HouseName = (string)h["HouseName"],
                                Tenant = (string)h["Tenant"],
                                Rent = h["Rent"],
                                ChargeDate = NextCharge(today, (int)h["ChargeDay"]),
                                EndDate = DateTime.Parse((string)h["EndDate"]),
                            }).ToList();
        if (Program.Field(request, body, "action") == "list")
        {
            return Program.Text(Program.Json.Serialize(houses.Select(h => new { h.Id, h.HouseName, h.Tenant, h.Rent,
                ChargeDate = h.ChargeDate.ToString("yyyy-MM-dd"), EndDate = h.EndDate.ToString("yyyy-MM-dd") })));
        }
        var items = new List<object>();
        int chargeCount = 0, maturityCount = 0;
        foreach (var h in houses)
        {
            string url = Program.Host(request) + "user/rentedhouse.aspx?id=" + h.Id;
            if (h.ChargeDate <= today.AddDays(3) && Once(account, h.Id, "charge", h.ChargeDate))
            {
                chargeCount++;
                items.Add(new { Text = string.Format("{0}（租客{1}）应于{2:yyyy-MM-dd}收租{3}元", h.HouseName, h.Tenant, h.ChargeDate, h.Rent), Url = url });
            }
            if (h.EndDate >= today && h.EndDate <= today.AddDays(30) && Once(account, h.Id, "end", h.EndDate))
            {
                maturityCount++;
                items.Add(new { Text = string.Format("{0}（租客{1}）的租期将于{2:yyyy-MM-dd}到期", h.HouseName, h.Tenant, h.EndDate), Url = url });
            }
        }
        return Program.Text(Program.Json.Serialize(new { ChargeCount = chargeCount, MaturityCount = maturityCount, Items = items }));
    }

    // The next rent day on or after today (a day past the month's end falls on its last day).
    static DateTime NextCharge(DateTime today, int day)
    {
        var month = new DateTime(today.Year, today.Month, 1);
        var date = month.AddDays(Math.Min(day, DateTime.DaysInMonth(month.Year, month.Month)) - 1);
        if (date >= today) return date;
        month = month.AddMonths(1);
        return month.AddDays(Math.Min(day, DateTime.DaysInMonth(month.Year, month.Month)) - 1);
    }

    static bool Once(Dictionary<string, object> account, int id, string kind, DateTime date)
    {
        lock (answered) return answered.Add(account["UserId"] + "|" + id + "|" + kind + "|" + date.ToString("yyyyMMdd"));
    }
}
