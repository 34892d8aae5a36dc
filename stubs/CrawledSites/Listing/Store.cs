// Stand-in store of the listing sites (see Site.cs): the site accounts of data/site-accounts.json and the listings
// posted to the sites, kept in data/posted.json next to the program, with the houses that other members posted
// (data/houses.json: a sell and a rent house on qd8).
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Text;
using System.Web.Script.Serialization;

namespace CrawledSites.Listing;

public class Posted
{
    public int Id { get; set; }
    public string Site { get; set; }
    public string User { get; set; }
    public string Title { get; set; }
    public string Kind { get; set; }
    public Dictionary<string, string> Fields { get; set; } = new Dictionary<string, string>();
    public int Images { get; set; }
    public DateTime PostedAt { get; set; }
    public DateTime Refreshed { get; set; }

    public string F(string name) => Fields.TryGetValue(name, out string v) ? v : "";
}

public static class Store
{
    static readonly string dir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data");
    static readonly string accountFile = Path.Combine(dir, "site-accounts.json");
    static readonly string postedFile = Path.Combine(dir, "posted.json");
    static List<Posted> listings;

    class Account
    {
        public string Site { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
    }

    static List<Account> Accounts(string site) =>
        new JavaScriptSerializer().Deserialize<List<Account>>(File.ReadAllText(accountFile, Encoding.UTF8)).Where(a => a.Site == site || a.Site == "*").ToList();

    public static bool CheckAccount(string site, string user, string password) => Accounts(site).Any(a => a.UserName == user && a.Password == password);

    public static bool HasUser(string site, string user) => Accounts(site).Any(a => a.UserName == user);

    static List<Posted> All()
    {
        if (listings == null)
        {
            listings = File.Exists(postedFile) ? new JavaScriptSerializer().Deserialize<List<Posted>>(File.ReadAllText(postedFile, Encoding.UTF8)) : new List<Posted>();
            // The houses that other members posted (data/houses.json) are always there.
            var houses = new JavaScriptSerializer().Deserialize<List<Posted>>(File.ReadAllText(Path.Combine(dir, "houses.json"), Encoding.UTF8));
            listings.AddRange(houses.Where(h => !listings.Any(l => l.Site == h.Site && l.Id == h.Id)));
        }
        return listings;
    }

    static void Save() => File.WriteAllText(postedFile, new JavaScriptSerializer().Serialize(listings), Encoding.UTF8);

    public static Posted Add(string site, string user, string title, string kind, NameValueCollection fields, int images)
    {
        lock (dir)
        {
            var l = new Posted { Id = All().Select(x => x.Id).Concat(new[] { 1000 }).Max() + 1, Site = site, User = user, Title = title, Kind = kind, Images = images, PostedAt = DateTime.Now, Refreshed = DateTime.Now };
            foreach (string k in fields.AllKeys.Where(k => k != null))
                l.Fields[k] = fields[k];
            All().Add(l);
            Save();
            return l;
        }
    }

    public static Posted Get(string site, string id)
    {
        lock (dir)
            return All().FirstOrDefault(l => l.Site == site && l.Id.ToString() == id);
    }

    // The user's listings, newest first.
    public static List<Posted> Of(string site, string user)
    {
        lock (dir)
            return All().Where(l => l.Site == site && l.User == user).OrderByDescending(l => l.Id).ToList();
    }

    // All the site's listings, newest first.
    public static List<Posted> Of(string site)
    {
        lock (dir)
            return All().Where(l => l.Site == site).OrderByDescending(l => l.Id).ToList();
    }

    public static bool Delete(string site, string user, string id)
    {
        lock (dir)
        {
            int n = All().RemoveAll(l => l.Site == site && l.User == user && l.Id.ToString() == id);
            Save();
            return n > 0;
        }
    }

    public static bool Refresh(string site, string user, string id)
    {
        lock (dir)
        {
            Posted l = All().FirstOrDefault(x => x.Site == site && x.User == user && x.Id.ToString() == id);
            if (l == null)
                return false;
            l.Refreshed = DateTime.Now;
            Save();
            return true;
        }
    }
}
