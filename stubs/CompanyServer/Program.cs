// Stand-in for the company's server: one HttpListener on 127.0.0.1 that hands each request to the
// handler registered for its path. Handlers live one file per area (Accounts.cs, Upgrade.cs,
// Sites.cs, Cloud*.cs ...): a static method marked [Handler("path")] taking the request and its body
// and returning the answer's bytes. The data files are in data/ next to the program.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Net;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Web.Script.Serialization;

namespace CompanyServer;

[AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
public class HandlerAttribute : Attribute
{
    public HandlerAttribute(string path) { Path = path; }
    public string Path { get; }
}

public delegate byte[] Handle(HttpListenerRequest request, byte[] body);

public static class Program
{
    static readonly Dictionary<string, Handle> handlers = new Dictionary<string, Handle>(StringComparer.OrdinalIgnoreCase);

    public static string DataPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data");

    public static readonly JavaScriptSerializer Json = new JavaScriptSerializer();

    // Usage: CompanyServer.exe [port]. Without a port, the port of ServerHost in App.config.
    public static void Main(string[] args)
    {
        int port = args.Length > 0 ? int.Parse(args[0]) : new Uri(ConfigurationManager.AppSettings["ServerHost"]).Port;
        var listener = new HttpListener();
        listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
        listener.Start();
        Console.WriteLine("company server stand-in on http://127.0.0.1:" + port + "/");
        Serve(listener);
    }

    public static void Serve(HttpListener listener)
    {
        foreach (var type in typeof(Program).Assembly.GetTypes())
            foreach (var method in type.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                foreach (HandlerAttribute a in method.GetCustomAttributes(typeof(HandlerAttribute), false))
                    handlers[Normalize(a.Path)] = (Handle)Delegate.CreateDelegate(typeof(Handle), method);
        while (listener.IsListening)
        {
            var context = listener.GetContext();
            System.Threading.ThreadPool.QueueUserWorkItem(_ => Answer(context));
        }
    }

    // "//Handler/x.ashx" and "/handler/x.ashx" are the same path: some callers join a host ending
    // in "/" with a path starting with "/".
    static string Normalize(string path) => "/" + Regex.Replace(path, "/+", "/").Trim('/');

    static void Answer(HttpListenerContext context)
    {
        var request = context.Request;
        var response = context.Response;
        try
        {
            byte[] body;
            using (var ms = new MemoryStream())
            {
                request.InputStream.CopyTo(ms);
                body = ms.ToArray();
            }
            byte[] answer;
            // A handler for "dir/*" answers every file in dir that has no handler of its own.
            if (handlers.TryGetValue(Normalize(request.Url.AbsolutePath), out var handle)
                || handlers.TryGetValue(Regex.Replace(Normalize(request.Url.AbsolutePath), "[^/]+$", "*"), out handle))
            {
                answer = handle(request, body);
            }
            else
            {
                response.StatusCode = 404;
                answer = Encoding.UTF8.GetBytes("not found");
            }
            Console.WriteLine(request.HttpMethod + " " + request.Url.PathAndQuery + " -> " + response.StatusCode);
            response.OutputStream.Write(answer, 0, answer.Length);
        }
        catch (Exception ex)
        {
            Console.WriteLine(request.Url + " failed: " + ex);
            response.StatusCode = 500;
        }
        response.Close();
    }

    // The host the caller reached this server at, ending in "/".
    public static string Host(HttpListenerRequest request) => request.Url.GetLeftPart(UriPartial.Authority) + "/";

    // Form fields of a POST body, or the query string.
    public static string Field(HttpListenerRequest request, byte[] body, string name)
    {
        if (body.Length > 0 && (request.ContentType ?? "").StartsWith("application/x-www-form-urlencoded"))
        {
            var value = System.Web.HttpUtility.ParseQueryString(Encoding.UTF8.GetString(body))[name];
            if (value != null) return value;
        }
        return request.QueryString[name];
    }

    public static byte[] Text(string text) => Encoding.UTF8.GetBytes(text);

    public static string ReadData(string file) => File.ReadAllText(Path.Combine(DataPath, file), Encoding.UTF8);
}
