/*
 * A cookie-keeping browser model: each Send builds an HttpWebRequest from the instance settings
 * and the static ProxyUrl, and lets caller headers override the defaults. For a POST it writes the
 * body, then returns the whole response body as bytes. The CookieContainer is shared across calls,
 * so a session started by one request carries into the next. Visited collects both the requested
 * and the final address of each call, and Response keeps the last response for reading its headers
 * afterwards.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Net;

namespace HouseClient
{
    /// <summary>
    /// 请求方式
    /// </summary>
    public enum HttpMethod
    {
        Get,
        Post
    }

    /// <summary>
    /// 发房用的浏览器模型：保存 Cookie、是否跟随跳转、最后一次响应。
    /// 设置 appSettings "HttpProxy"（如 http://127.0.0.1:8090/）后所有请求都经该代理发出。
    /// </summary>
    public class HttpClient
    {
        /// <summary>
        /// Read once, when the type is first used; when the setting is missing or empty, requests
        /// keep the default proxy.
        /// </summary>
        public static string ProxyUrl = ConfigurationManager.AppSettings["HttpProxy"];

        /// <summary>
        /// Shared by every request of this instance, so cookies set by one response are sent with
        /// the next request.
        /// </summary>
        public CookieContainer Cookies = new CookieContainer();
        public bool Redirect = true;
        public bool KeepAlive = true;
        public int Timeout = 60000;
        public string UserAgent = "Mozilla/4.0 (compatible; MSIE 8.0; Windows NT 6.1; Trident/4.0)";
        /// <summary>
        /// 最后一次的响应（已关闭，头和地址仍可读）
        /// </summary>
        public HttpWebResponse Response;
        /// <summary>
        /// 请求过的地址，用于按名称查找 Cookie
        /// </summary>
        internal readonly List<Uri> Visited = new List<Uri>();

        /// <summary>
        /// 发送请求并返回响应内容；网络错误时返回错误页内容（没有时为 null）
        /// </summary>
        public byte[] Send(Uri uri, HttpMethod method, string referer, Dictionary<string, string> headers, byte[] body, string contentType)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(uri);
            if (!string.IsNullOrEmpty(ProxyUrl))
            {
                request.Proxy = new WebProxy(ProxyUrl);
            }
            request.Method = method == HttpMethod.Post ? "POST" : "GET";
            request.CookieContainer = Cookies;
            request.AllowAutoRedirect = Redirect;
            request.KeepAlive = KeepAlive;
            request.Timeout = Timeout;
            request.UserAgent = UserAgent;
            // Gzip and deflate bodies are unpacked before they are copied out, so callers get
            // decoded content.
            request.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
            request.Accept = "*/*";
            if (!string.IsNullOrEmpty(referer))
            {
                request.Referer = referer;
            }
            // Applied before the headers loop, so a Content-Type entry in headers overrides
            // contentType; Referer works the same way against referer.
            if (contentType != null)
            {
                request.ContentType = contentType;
            }
            if (headers != null)
            {
                foreach (KeyValuePair<string, string> kv in headers)
                {
                    // HttpWebRequest rejects restricted headers in its Headers collection, so
                    // these four go through their typed properties. Keys are matched
                    // case-insensitively; any other key is added as is.
                    switch (kv.Key.ToLower())
                    {
                        case "content-type": request.ContentType = kv.Value; break;
                        case "accept": request.Accept = kv.Value; break;
                        case "referer": request.Referer = kv.Value; break;
                        case "user-agent": request.UserAgent = kv.Value; break;
                        default: request.Headers[kv.Key] = kv.Value; break;
                    }
                }
            }
            // Each address is recorded once; repeats are skipped.
            if (!Visited.Contains(uri))
            {
                Visited.Add(uri);
            }
            if (method == HttpMethod.Post)
            {
                // A POST with no body still sends Content-Length 0 and an empty request stream.
                body = body ?? new byte[0];
                request.ContentLength = body.Length;
                using (Stream s = request.GetRequestStream())
                {
                    s.Write(body, 0, body.Length);
                }
            }
            HttpWebResponse response;
            try
            {
                response = (HttpWebResponse)request.GetResponse();
            }
            catch (WebException ex)
            {
                // HTTP error statuses such as 404 or 500 arrive as a WebException that carries the
                // error page, and that page is returned like a normal body. Only failures with no
                // response at all, such as timeouts or name lookup errors, are rethrown.
                response = ex.Response as HttpWebResponse;
                if (response == null)
                {
                    throw;
                }
            }
            // The response itself stays open (only its stream is closed): callers read its
            // ResponseUri, ContentType and StatusCode afterwards, which Mono refuses once disposed.
            using (Stream rs = response.GetResponseStream())
            using (MemoryStream ms = new MemoryStream())
            {
                rs.CopyTo(ms);
                // Set only after the body has been read fully, so a failed read leaves the
                // previous Response in place.
                Response = response;
                // With redirects followed, ResponseUri is the final address, which can differ from
                // uri.
                if (!Visited.Contains(response.ResponseUri))
                {
                    Visited.Add(response.ResponseUri);
                }
                return ms.ToArray();
            }
        }
    }
}
