// Stand-in for the listing sites that the personal-listing spiders crawl (NhaiduSpider, FfwSpider,
// XmhouseSpider and XiaomayiSpider). The client reaches it as its HTTP proxy (appSettings HttpProxy):
// each GET for a site's address is answered with a list page or a detail page built from the listings of
// data/listings.json (re-read whenever the file changes, so listings can be added while it runs).
// Which addresses a spider asks for, the page encodings and every marker the spiders look for are taken from
// the built client at run time: its spiders make their own start addresses, and the markers are the
// spiders' own hidden strings decoded by the client's own decoder.
//
// It listens with a TcpListener on 127.0.0.1: Mono's HttpListener bound to 127.0.0.1 rejects (400) proxy
// requests, whose host is the site's, and a wildcard prefix would listen on every interface.
// Each answer closes its connection and says so in Proxy-Connection too: through a proxy, Mono's client reads
// that header, not Connection, and would otherwise send its next request on the closed connection.
//
// The listing sites that the posting classes post to are answered by Listing/*.cs in the same process.
//
// Run: mono CrawledSites.exe [port, default 8091] [path of the built HouseClient.exe or .dll]
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;
using System.Web.Script.Serialization;

namespace CrawledSites;

public static class Program
{
    const string Sentinel = "zqkwzq";
    const int PageSize = 10;
    static Assembly client;
    static readonly List<Route> routes = new List<Route>();
    static string dataFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", "listings.json");
    static DateTime loaded;
    static List<Dictionary<string, object>> listings = new List<Dictionary<string, object>>();

    // A spider's list address: the one without a keyword (Exact), and the parts around the keyword, or
    // around the page number for a spider that counts its pages itself (Paged).
    class Route
    {
        public string Site, Exact, Prefix, Suffix;
        public bool Rent, Paged;
        public Encoding Encode, KeyEncode;
    }

    public static void Main(string[] args)
    {
        int port = args.Length > 0 ? int.Parse(args[0]) : 8091;
        string path = args.Length > 1 ? args[1] : FindClient();
        client = Assembly.LoadFrom(path);
        Listing.Sites.Load(client);
        // XmhouseSpider serves one city only: the user's city is set to the one it knows.
        var areas = (IDictionary)Spider("XmhouseSpider").GetField("AreaRootUrls", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
        object user = client.GetType("HouseCommon.HouseGlobal").GetField("CurrentUser").GetValue(null);
        user.GetType().GetProperty("City").SetValue(user, areas.Keys.Cast<string>().First());
        foreach (bool rent in new[] { true, false })
        {
            AddRoute("nhaidu", "NhaiduSpider", rent ? "RentInfo" : "SellInfo", rent, false);
            AddRoute("ffw", "FfwSpider", rent ? "RentInfo" : "SellInfo", rent, false);
            AddRoute("xmhouse", "XmhouseSpider", rent ? "RentInfo" : "SellInfo", rent, false);
            AddRoute("xiaomayi", "XiaomayiSpider", rent ? "GetRentUrl" : "GetSellUrl", rent, true);
        }
        var listener = new TcpListener(IPAddress.Loopback, port);
        listener.Start();
        Console.WriteLine("crawled-sites stand-in on 127.0.0.1:" + port + ", " + routes.Count + " list addresses, data " + dataFile);
        while (true)
        {
            TcpClient tcp = listener.AcceptTcpClient();
            ThreadPool.QueueUserWorkItem(_ => Answer(tcp));
        }
    }

    static string FindClient()
    {
        string bin = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../../bin/Debug/net48"));
        string exe = Path.Combine(bin, "HouseClient.exe");
        return File.Exists(exe) ? exe : Path.Combine(bin, "HouseClient.dll");
    }

    static Type Spider(string name) => client.GetType("HouseClient.WebInfoExtracter.Website." + name, true);

    static string D(string s) => (string)client.GetType("TextDecoder").GetMethod("DecodeBase64Unicode", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, new object[] { s });

    static void AddRoute(string site, string spiderClass, string spiderType, bool rent, bool paged)
    {
        Type type = Spider(spiderClass);
        object kind = Enum.Parse(client.GetType("HouseClient.SpiderType"), spiderType);
        Type baseType = client.GetType("HouseClient.WebInfoExtracter.Spider");
        Encoding encode = null;
        string Url(string key, int pageNo)
        {
            object spider = Activator.CreateInstance(type, site, kind, key);
            encode = (Encoding)baseType.GetField("_encode", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(spider);
            object context = baseType.GetField("_context", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(spider);
            context.GetType().GetField("PageNO").SetValue(context, pageNo);
            return (string)type.GetMethod("GetStartPageUrl", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(spider, null);
        }
        string exact = Url("", 0);
        string marked = paged ? Url("", 776) : Url(Sentinel, 0);
        string mark = paged ? "777" : Sentinel;
        if (string.IsNullOrEmpty(exact) || marked.IndexOf(mark) < 0)
        {
            Console.WriteLine(site + " " + spiderType + ": the spider makes no list address (blank in its code)");
            return;
        }
        int i = marked.IndexOf(mark);
        var route = new Route { Site = site, Rent = rent, Paged = paged, Exact = exact, Prefix = marked.Substring(0, i), Suffix = marked.Substring(i + mark.Length), Encode = encode };
        route.KeyEncode = Url("房", 0).Contains(HttpUtility.UrlEncode("房", encode)) ? encode : Encoding.UTF8;
        routes.Add(route);
    }

    static void Answer(TcpClient tcp)
    {
        try
        {
            using (tcp)
            using (NetworkStream stream = tcp.GetStream())
            {
                var request = Listing.Request.Read(stream);
                string requestLine = request.RequestLine;
                // The listing sites that the posting classes post to (Listing/*.cs).
                Listing.Reply reply = Listing.Sites.Answer(request);
                if (reply != null)
                {
                    Console.WriteLine(requestLine + " -> " + reply.Status);
                    reply.Write(stream);
                    return;
                }
                string[] parts = requestLine.Split(' ');
                int status = 404;
                Encoding encode = Encoding.UTF8;
                string page = "not found";
                if (parts.Length > 1 && parts[0] == "GET")
                {
                    string built = Page(parts[1], ref encode);
                    if (built != null)
                    {
                        status = 200;
                        page = built;
                    }
                }
                Console.WriteLine(requestLine + " -> " + status);
                byte[] body = encode.GetBytes(page);
                byte[] head = Encoding.ASCII.GetBytes("HTTP/1.1 " + status + (status == 200 ? " OK" : " Not Found") + "\r\nContent-Type: text/html; charset=" + encode.WebName
                    + "\r\nContent-Length: " + body.Length + "\r\nConnection: close\r\nProxy-Connection: close\r\n\r\n");
                stream.Write(head, 0, head.Length);
                stream.Write(body, 0, body.Length);
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine("failed: " + ex.Message);
        }
    }

    static List<Dictionary<string, object>> Listings()
    {
        lock (routes)
        {
            if (File.GetLastWriteTimeUtc(dataFile) != loaded)
            {
                loaded = File.GetLastWriteTimeUtc(dataFile);
                listings = new JavaScriptSerializer().Deserialize<List<Dictionary<string, object>>>(File.ReadAllText(dataFile, Encoding.UTF8));
            }
            return listings;
        }
    }

    static string F(Dictionary<string, object> listing, string name) => listing.TryGetValue(name, out object v) && v != null ? v.ToString() : "";

    // The page for an address, or null.
    static string Page(string url, ref Encoding encode)
    {
        var all = Listings();
        // Detail pages are served only at /standin/<site>/<n>.html addresses made by this program,
        // not at a site's own detail addresses. n is the listing's 1-based position in
        // listings.json, and the listing's Site must match: /standin/ffw/3.html gives the third
        // listing only if its Site is "ffw", and any other case gets 404.
        Match detail = Regex.Match(url, @"^http://[^/]+/standin/(\w+)/(\d+)\.html$");
        if (detail.Success)
        {
            int id = int.Parse(detail.Groups[2].Value);
            Route route = routes.FirstOrDefault(r => r.Site == detail.Groups[1].Value);
            if (route == null || id < 1 || id > all.Count || F(all[id - 1], "Site") != route.Site)
                return null;
            encode = route.Encode;
            return DetailPage(route.Site, all[id - 1]);
        }
        // Further list pages come from a standin_page parameter that this program appends to the
        // list address, not from a site's own paging. Its value is the 1-based page number, and an
        // address without it is page 1.
        int pageNo = 1;
        Match more = Regex.Match(url, @"[?&]standin_page=(\d+)$");
        if (more.Success)
        {
            pageNo = int.Parse(more.Groups[1].Value);
            url = url.Substring(0, more.Index);
        }
        foreach (Route route in routes)
        {
            string key;
            if (string.Equals(url, route.Exact, StringComparison.OrdinalIgnoreCase) && !route.Paged)
                key = "";
            else if (url.Length >= route.Prefix.Length + route.Suffix.Length && url.StartsWith(route.Prefix, StringComparison.OrdinalIgnoreCase) && url.EndsWith(route.Suffix, StringComparison.OrdinalIgnoreCase))
                key = HttpUtility.UrlDecode(url.Substring(route.Prefix.Length, url.Length - route.Prefix.Length - route.Suffix.Length), route.KeyEncode);
            else
                continue;
            if (route.Paged)
            {
                if (!int.TryParse(key, out pageNo))
                    continue;
                key = "";
            }
            var found = new List<(int Id, Dictionary<string, object> Listing)>();
            for (int i = 0; i < all.Count; i++)
            {
                var l = all[i];
                // Listings come only from listings.json. A keyword matches by a case-sensitive
                // substring test on Title, District and Address run together, so "西溪" matches a
                // listing whose District is 西溪 even when its title lacks it; an empty keyword
                // matches every listing of that site and type.
                if (F(l, "Site") == route.Site && (F(l, "Type") == "Rent") == route.Rent
                    && (key.Length == 0 || (F(l, "Title") + F(l, "District") + F(l, "Address")).Contains(key)))
                    found.Add((i + 1, l));
            }
            string host = new Uri(route.Exact).GetLeftPart(UriPartial.Authority);
            var items = found.Skip((pageNo - 1) * PageSize).Take(PageSize)
                .Select(f => (Url: host + "/standin/" + route.Site + "/" + f.Id + ".html", f.Listing)).ToList();
            // The next link appears only while listings remain. With PageSize 10, 23 matches give
            // pages 1 to 3: page 2 links to page 3 since 23 > 20, and page 3 has no link since 23
            // ≤ 30. Paged routes never get one, because their page number comes from the address
            // itself.
            string next = !route.Paged && found.Count > pageNo * PageSize ? url + (url.Contains("?") ? "&" : "?") + "standin_page=" + (pageNo + 1) : null;
            encode = route.Encode;
            return ListPage(route.Site, items, next);
        }
        return null;
    }

    static string Html(string body) => "<html><head><title>listings</title></head><body>" + body + "</body></html>";

    static string ListPage(string site, List<(string Url, Dictionary<string, object> Listing)> items, string next)
    {
        string a = D("YQA="), nextLink = next == null ? "" : "<" + a + " href=\"" + next + "\">" + D("C04ATnWY") + "</" + a + ">";
        var sb = new StringBuilder();
        switch (site)
        {
            case "nhaidu":
                string h3 = D("aAAzAA==");
                sb.Append("<div id=\"" + D("YwBhAHQAZQBnAG8AcgB5AFQAYQBiAHMALQAxAA==") + "\">");
                foreach (var item in items)
                    sb.Append("<" + h3 + "><" + a + " href=\"" + item.Url + "\">" + HttpUtility.HtmlEncode(F(item.Listing, "Title")) + "</" + a + "></" + h3 + ">");
                return Html(sb.Append("</div>" + nextLink).ToString());
            case "ffw":
                sb.Append("<" + D("ZABpAHYA") + " class=\"" + D("aQB0AGUAbQBfAGMAbwBuAHQAZQBuAHQA") + "\">");
                foreach (var item in items)
                    sb.Append("<" + a + " class=\"" + D("YgBsAHUAZQAyAA==") + "\" href=\"" + item.Url + "\">" + HttpUtility.HtmlEncode(F(item.Listing, "Title")) + "</" + a + ">");
                return Html(sb.Append("</" + D("ZABpAHYA") + ">" + nextLink).ToString());
            case "xmhouse":
                string dl = D("ZABsAA==");
                sb.Append("<" + D("ZABpAHYA") + " class=\"" + D("bABpAHMAdABIAGEAdgBlAFAAaQBjACAAYQBWAGkAcwBpAHQAZQBkAA==") + "\">");
                foreach (var item in items)
                    sb.Append("<" + dl + "><dt><" + a + " href=\"" + item.Url + "\">" + HttpUtility.HtmlEncode(F(item.Listing, "Title")) + "</" + a + "></dt></" + dl + ">");
                return Html(sb.Append("</" + D("ZABpAHYA") + ">" + nextLink).ToString());
            default:
                string tr = D("dAByAA==");
                sb.Append("<table id=\"" + D("dABoAHIAZQBhAGQAbABpAHMAdAA=") + "\">");
                foreach (var item in items)
                {
                    var l = item.Listing;
                    sb.Append("<" + tr + "><td></td><td><" + a + " href=\"" + item.Url + "\">" + HttpUtility.HtmlEncode(F(l, "Title")) + "</" + a + "></td><td>" + F(l, "Address")
                        + "</td><td>" + F(l, "HouseType") + "</td><td>" + F(l, "HouseType") + "</td><td>" + F(l, "Price") + "</td><td>" + F(l, "Time") + "</td></" + tr + ">");
                }
                return Html(sb.Append("</table>").ToString());
        }
    }

    static string DetailPage(string site, Dictionary<string, object> l)
    {
        string lt = D("PAA=");
        switch (site)
        {
            case "nhaidu":
                string td = D("PAAvAHQAZAA+AA==");
                return Html("<p>" + F(l, "Time") + "</p>" + D("c1E=") + "<table><tr><td>" + D((F(l, "Type") == "Rent" ? "0ZEa/w==" : "904a/w==")) + F(l, "Price") + td
                    + "<td>" + D("73ka/w==") + F(l, "Area") + td + "<td>" + D("i1ca/w==") + F(l, "HouseType") + td
                    + "<td>" + D("D1w6Uxr/") + F(l, "District") + td + "<td>" + D("QFca/w==") + F(l, "Address") + td
                    + "<td>" + D("VID7fDV13Ysa/w==") + F(l, "Tel") + td + "</tr>" + D("PAAvAHQAYQBiAGwAZQA+AA==")
                    + "<span class=" + D("IgA=") + D("YQB1AHQAaABvAHIATgBhAG0AZQA=") + D("IgA=") + D("PgA=") + F(l, "Contacter") + lt + "/span>");
            case "ffw":
                string div = D("PAAvAGQAaQB2AD4A"), li = D("PAAvAGwAaQA+AA==");
                DateTime.TryParse(F(l, "Time"), out DateTime time);
                return Html("<p>" + D(F(l, "Type") == "Rent" ? "0ZEa/w==" : "904a/w==") + F(l, "Price") + D("PAAvAGYAbwBuAHQAPgA=") + D("i1ca/w==") + F(l, "HouseType") + lt + "/p>"
                    + "<p>" + D("73ka/w==") + F(l, "Area") + lt + "/p><p>" + D("OlMa/w==") + "<a>" + F(l, "District") + D("PAAvAGEAPgA=") + D("QFca/w==") + F(l, "Address") + lt + "/p>"
                    + "<p class=" + D("IgBzAGgAbwB3AF8AcgAiAA==") + "></p><div class=" + D("IgBzAHUAYgBfAG4AYQB2ACIA") + ">" + D("PABzAHAAYQBuAD4A") + time.ToString("yy-MM-dd") + D("0VMDXg==") + div
                    + "<div class=" + D("IgBqAGoAcgAgAGYAZAAiAA==") + "><ul><li>" + D("HE4a/w==") + F(l, "Contacter") + li + "<li>" + D("Omca/w==") + F(l, "Tel") + li + "</ul>" + div);
            case "xmhouse":
                // It reads the publish time from the start of the page up to the first "(" marker.
                return F(l, "Time") + D("KAA=") + ")" + Html("<dl><dd>" + D("PGga/w==") + "<b>" + F(l, "Price") + "</b>" + D(F(l, "Type") == "Rent" ? "Q1E=" : "B04=")
                    + "</dd><dd>" + D("YpfveRr/") + F(l, "Area") + D("KAA=") + ")</dd><dd>" + D("OlMa/w==") + F(l, "District") + "</dd><dd>" + D("QFca/w==") + F(l, "Address")
                    + "</dd><dd>" + D("A15AXBr/") + F(l, "HouseType") + "</dd><dd class=" + D("IgBDAG8AbgB0AGEAYwB0AFQAZQBsACIA") + ">" + F(l, "Tel") + D("PAAvAGQAZAA+AA==") + "</dl>");
            default:
                // It reads the publish time from the 40 characters before its marker, up to a quote.
                return Html((F(l, "Time") + D("IgA=")).PadRight(40) + D("0VNoiI5OOgA=") + "<ul><li>" + F(l, "Contacter") + D("PAAvAGwAaQA+AA==") + "<li>" + F(l, "Tel") + D("JgA=") + "</li>" + D("PAAvAHUAbAA+AA=="));
        }
    }
}
