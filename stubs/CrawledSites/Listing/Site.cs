// Stand-in for the listing sites the posting classes (HousePostBase subclasses) post to, in the crawled-sites
// proxy process: Program.Answer hands every request whose host a listing site owns to that site's class here
// (one file per site). Each site keeps sessions in a cookie, checks logins against data/site-accounts.json,
// serves the forms the client fills, captcha images, accepts uploads and stores listings (Store.cs), in the
// encoding the site class uses. Hosts whose names are hidden strings in the client are taken at run time from
// the site class's own fields and literals (Client.Hosts), never written here.
// http://listing.standin/code/<site> answers the last captcha code the site issued (what the user reads off the image).
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Web;

namespace CrawledSites.Listing;

public class Request
{
    public string Method, RequestLine;
    public Uri Url;
    public Dictionary<string, string> Headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
    public byte[] Body = new byte[0];
    public NameValueCollection Form, Query;
    public Dictionary<string, (string FileName, byte[] Data)> Files = new Dictionary<string, (string, byte[])>();

    public string Path => Url.AbsolutePath;
    public string this[string name] => Form[name] ?? Query[name];
    public bool IsPost => Method == "POST";

    public string Cookie(string name)
    {
        Headers.TryGetValue("Cookie", out string all);
        foreach (string part in (all ?? "").Split(';'))
        {
            int i = part.IndexOf('=');
            if (i > 0 && part.Substring(0, i).Trim() == name)
                return part.Substring(i + 1).Trim();
        }
        return null;
    }

    // Reads the request line, headers and body (Content-Length) from the connection; answers "100 Continue" when asked.
    public static Request Read(NetworkStream stream)
    {
        var head = new List<byte>();
        while (head.Count < 4 || !(head[head.Count - 4] == 13 && head[head.Count - 3] == 10 && head[head.Count - 2] == 13 && head[head.Count - 1] == 10))
        {
            int b = stream.ReadByte();
            if (b < 0)
                break;
            head.Add((byte)b);
        }
        string[] lines = Encoding.ASCII.GetString(head.ToArray()).Split(new[] { "\r\n" }, StringSplitOptions.None);
        var r = new Request { RequestLine = lines[0] };
        string[] parts = lines[0].Split(' ');
        r.Method = parts[0];
        foreach (string line in lines.Skip(1))
        {
            int i = line.IndexOf(':');
            if (i > 0)
                r.Headers[line.Substring(0, i).Trim()] = line.Substring(i + 1).Trim();
        }
        if (parts.Length > 1)
            Uri.TryCreate(parts[1], UriKind.Absolute, out r.Url);
        if (r.Headers.TryGetValue("Content-Length", out string length) && int.Parse(length) > 0)
        {
            if (r.Headers.TryGetValue("Expect", out string expect) && expect.StartsWith("100"))
            {
                byte[] cont = Encoding.ASCII.GetBytes("HTTP/1.1 100 Continue\r\n\r\n");
                stream.Write(cont, 0, cont.Length);
            }
            r.Body = new byte[int.Parse(length)];
            int read = 0;
            while (read < r.Body.Length)
            {
                int n = stream.Read(r.Body, read, r.Body.Length - read);
                if (n <= 0)
                    break;
                read += n;
            }
        }
        return r;
    }

    // Decodes the query and the form (url-encoded or multipart) in the site's encoding.
    public void Parse(Encoding encode)
    {
        Query = HttpUtility.ParseQueryString(Url.Query, encode);
        Form = new NameValueCollection();
        Headers.TryGetValue("Content-Type", out string type);
        type = type ?? "";
        if (type.StartsWith("multipart/form-data"))
        {
            byte[] boundary = Encoding.ASCII.GetBytes("--" + type.Substring(type.IndexOf("boundary=") + 9).Trim('"'));
            int pos = IndexOf(Body, boundary, 0);
            while (pos >= 0)
            {
                int start = pos + boundary.Length + 2;
                int next = IndexOf(Body, boundary, start);
                if (next < 0)
                    break;
                int split = IndexOf(Body, new byte[] { 13, 10, 13, 10 }, start);
                string partHead = encode.GetString(Body, start, split - start);
                byte[] data = Body.Skip(split + 4).Take(next - 2 - split - 4).ToArray();
                string name = Attr(partHead, "name"), file = Attr(partHead, "filename");
                if (file != null)
                    Files[name] = (file, data);
                else if (name != null)
                    Form.Add(name, encode.GetString(data));
                pos = next;
            }
        }
        else if (Body.Length > 0)
        {
            string text = Encoding.ASCII.GetString(Body);
            if (text.Contains("="))
                Form = HttpUtility.ParseQueryString(text, encode);
        }
    }

    static string Attr(string head, string name)
    {
        int i = head.IndexOf("; " + name + "=\"");
        if (i < 0)
            return null;
        i += name.Length + 4;
        return head.Substring(i, head.IndexOf('"', i) - i);
    }

    static int IndexOf(byte[] data, byte[] find, int from)
    {
        for (int i = Math.Max(0, from); i <= data.Length - find.Length; i++)
        {
            int j = 0;
            while (j < find.Length && data[i + j] == find[j])
                j++;
            if (j == find.Length)
                return i;
        }
        return -1;
    }
}

public class Reply
{
    public int Status = 200;
    public string ContentType = "text/html";
    public byte[] Bytes;
    public List<string> Headers = new List<string>();

    public static Reply Text(string body, Encoding encode, string type = "text/html") =>
        new Reply { Bytes = encode.GetBytes(body), ContentType = type + "; charset=" + encode.WebName };

    public static Reply Redirect(string location) => new Reply { Status = 302, Bytes = new byte[0], Headers = { "Location: " + location } };

    public static Reply NotFound() => new Reply { Status = 404, Bytes = Encoding.ASCII.GetBytes("not found") };

    public void Write(NetworkStream stream)
    {
        string reason = Status == 200 ? "OK" : Status == 302 ? "Found" : Status == 404 ? "Not Found" : "Error";
        var head = new StringBuilder("HTTP/1.1 " + Status + " " + reason + "\r\nContent-Type: " + ContentType + "\r\nContent-Length: " + Bytes.Length + "\r\nConnection: close\r\nProxy-Connection: close\r\n");
        foreach (string h in Headers)
            head.Append(h).Append("\r\n");
        byte[] b = Encoding.UTF8.GetBytes(head.Append("\r\n").ToString());
        stream.Write(b, 0, b.Length);
        stream.Write(Bytes, 0, Bytes.Length);
    }
}

public class Session
{
    public string Id, User, Code;
    public Dictionary<string, string> Values = new Dictionary<string, string>();
}

// One listing site: the hosts it owns, its encoding, and its pages.
public abstract class Site
{
    public abstract string Key { get; }
    public abstract Encoding Encode { get; }
    // The site class whose addresses this site answers.
    public abstract string PostClass { get; }
    public abstract Reply Answer(Request r, Session s);

    readonly Dictionary<string, Session> sessions = new Dictionary<string, Session>();
    public string LastCode;

    // Every host the site class names in its string fields (found at start).
    public HashSet<string> Hosts = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

    // A host the class names, or another sub-domain of the same site (hosts the class builds at run time).
    public virtual bool Owns(Uri url) => Hosts.Contains(url.Host) || Hosts.Any(h => h.Count(c => c == '.') > 1 && url.Host.EndsWith(h.Substring(h.IndexOf('.')), StringComparison.OrdinalIgnoreCase));

    string CookieName => "standin_" + Key;

    public Reply Handle(Request r)
    {
        r.Parse(Encode);
        string id = r.Cookie(CookieName);
        Session s;
        lock (sessions)
        {
            if (id == null || !sessions.TryGetValue(id, out s))
            {
                s = new Session { Id = Guid.NewGuid().ToString("N") };
                sessions[s.Id] = s;
            }
        }
        Reply reply = Answer(r, s) ?? Reply.NotFound();
        // The session cookie is shared by the site's sub-domains (www., sell., my. …).
        string[] labels = r.Url.Host.Split('.');
        string domain = labels.Length > 2 && !char.IsDigit(r.Url.Host[0]) ? "; domain=." + string.Join(".", labels.Skip(1)) : "";
        if (id != s.Id)
            reply.Headers.Add("Set-Cookie: " + CookieName + "=" + s.Id + "; path=/" + domain);
        return reply;
    }

    protected Reply Page(string body) => Reply.Text("<html><head><meta http-equiv=\"Content-Type\" content=\"text/html; charset=" + Encode.WebName + "\"><title>" + Key + "</title></head><body>" + body + "</body></html>", Encode);

    protected Reply Alert(string message) => Page("<script>alert('" + message + "');history.back();</script>");

    protected static string H(string s) => HttpUtility.HtmlEncode(s ?? "");

    protected bool Login(Session s, string user, string password)
    {
        if (!Store.CheckAccount(Key, user, password))
            return false;
        s.User = user;
        return true;
    }

    // A captcha image of a new code kept in the session (PNG, or GIF).
    protected Reply Captcha(Session s, ImageFormat format = null)
    {
        format = format ?? ImageFormat.Png;
        var random = new Random();
        s.Code = LastCode = random.Next(1000, 9999).ToString();
        using (var bmp = new Bitmap(60, 22))
        using (var g = Graphics.FromImage(bmp))
        using (var font = new Font(FontFamily.GenericSansSerif, 12))
        using (var ms = new MemoryStream())
        {
            g.Clear(Color.White);
            for (int i = 0; i < 6; i++)
                g.DrawLine(Pens.LightGray, random.Next(60), random.Next(22), random.Next(60), random.Next(22));
            g.DrawString(s.Code, font, Brushes.DarkBlue, 4, 2);
            bmp.Save(ms, format);
            return new Reply { Bytes = ms.ToArray(), ContentType = format == ImageFormat.Gif ? "image/gif" : "image/png" };
        }
    }

    protected bool CodeOk(Session s, string code)
    {
        bool ok = s.Code != null && string.Equals(s.Code, code, StringComparison.OrdinalIgnoreCase);
        s.Code = null;
        return ok;
    }
}

public static class Client
{
    public static Assembly Assembly;
    static readonly Dictionary<string, object> instances = new Dictionary<string, object>();

    public static Type Type(string postClass) => Assembly.GetType("HouseClient." + postClass, true);

    public static object Instance(string postClass)
    {
        lock (instances)
        {
            if (!instances.TryGetValue(postClass, out object o))
                instances[postClass] = o = Activator.CreateInstance(Type(postClass));
            return o;
        }
    }

    // The hosts of the absolute addresses in the class's string fields (after construction) and string literals; an
    // address format whose sub-domain is the city code ("http://{0}.…") counts with the sub-domain www.
    public static IEnumerable<string> Hosts(string postClass)
    {
        Type t = Type(postClass);
        const BindingFlags all = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        var values = new List<string>();
        foreach (FieldInfo f in t.GetFields(all).Where(f => f.FieldType == typeof(string)))
            values.Add((string)f.GetValue(f.IsStatic ? null : Instance(postClass)));
        foreach (MethodBase m in t.GetMethods(all).Cast<MethodBase>().Concat(t.GetConstructors(all)))
        {
            byte[] il = m.GetMethodBody()?.GetILAsByteArray() ?? new byte[0];
            for (int i = 0; i + 4 < il.Length; i++)
            {
                if (il[i] != 0x72 || il[i + 4] != 0x70)
                    continue;
                try { values.Add(m.Module.ResolveString(BitConverter.ToInt32(il, i + 1))); }
                catch (ArgumentException) { }
            }
        }
        foreach (string v in values)
        {
            if (v != null && v.StartsWith("http") && Uri.TryCreate(v.Replace("//{0}.", "//www."), UriKind.Absolute, out Uri u) && u.Host.Contains("."))
                yield return u.Host;
        }
    }
}

public static class Sites
{
    public const string ControlHost = "listing.standin";
    static readonly List<Site> all = new List<Site>();

    // Builds every Site subclass and collects the hosts its site class names.
    public static void Load(Assembly client)
    {
        Client.Assembly = client;
        foreach (Type t in typeof(Site).Assembly.GetTypes().Where(t => t.IsSubclassOf(typeof(Site)) && !t.IsAbstract))
        {
            var site = (Site)Activator.CreateInstance(t);
            try
            {
                foreach (string host in Client.Hosts(site.PostClass))
                    site.Hosts.Add(host);
                all.Add(site);
                Console.WriteLine("listing site " + site.Key + ": " + site.Hosts.Count + " hosts");
            }
            catch (Exception ex)
            {
                Console.WriteLine("listing site " + site.Key + " not served: " + (ex.InnerException ?? ex).Message);
            }
        }
    }

    // The answer of the listing site that owns the address, or null when none does.
    public static Reply Answer(Request r)
    {
        if (r.Url == null)
            return null;
        if (r.Url.Host == ControlHost)
        {
            Site site = all.FirstOrDefault(x => r.Url.AbsolutePath == "/code/" + x.Key);
            return site == null ? Reply.NotFound() : Reply.Text(site.LastCode ?? "", Encoding.ASCII, "text/plain");
        }
        Site owner = all.FirstOrDefault(x => x.Owns(r.Url));
        return owner?.Handle(r);
    }
}
