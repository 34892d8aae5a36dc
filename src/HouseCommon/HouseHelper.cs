/*
 * Assorted client helpers: a colour from a packed RGB value, forced double buffering, the program
 * folder, HTML text extraction, regex lookups in URLs and page scripts, a simple HTTP GET with the
 * body decoded by its charset, and background image download. IEHelper opens a URL through the
 * shell and HouseIdHelper cuts an id out of a string. Failures in the background download and the
 * shell launch are logged instead of thrown.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Net;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;
using System.Windows.Forms;

namespace HouseCommon
{
    public class HouseHelper
    {
        public static readonly HouseHelper Instance = new HouseHelper();

        /// <summary>
        /// 0xRRGGBB 转成颜色
        /// </summary>
        public static Color GetColor(int rgb)
        {
            // 0x336699 gives R=0x33, G=0x66, B=0x99; the top byte is ignored and alpha is always
            // 255.
            return Color.FromArgb((rgb >> 16) & 0xFF, (rgb >> 8) & 0xFF, rgb & 0xFF);
        }

        /// <summary>
        /// 打开控件（表格）的双缓冲，减少闪烁
        /// </summary>
        public static void SetDoubleBuffered(Control control, bool value)
        {
            // DoubleBuffered is protected on Control, so it is set through reflection with
            // BindingFlags.NonPublic.
            typeof(Control).GetProperty("DoubleBuffered", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(control, value, null);
        }

        /// <summary>
        /// 程序所在目录（不带结尾的分隔符）
        /// </summary>
        public static string GetExecuteDir()
        {
            // BaseDirectory ends with a separator; it is trimmed so callers add their own.
            return AppDomain.CurrentDomain.BaseDirectory.TrimEnd('\\', '/');
        }

        public static string SubString(string s, int length)
        {
            return CrawlHelper.SubString(s, length);
        }

        public Queue<T> ListToQueue<T>(List<T> list)
        {
            return new Queue<T>(list);
        }

        /// <summary>
        /// 去掉 HTML 标签后的文字
        /// </summary>
        public string GetInnerText(string html)
        {
            if (string.IsNullOrEmpty(html))
            {
                return string.Empty;
            }
            // <br> becomes a newline before tags are stripped, so line breaks survive; script and
            // style blocks are removed with their content.
            string text = Regex.Replace(html, @"<br\s*/?>", Environment.NewLine, RegexOptions.IgnoreCase);
            text = Regex.Replace(text, @"<script[\s\S]*?</script>|<style[\s\S]*?</style>|<!--[\s\S]*?-->|<[^>]*>", string.Empty, RegexOptions.IgnoreCase);
            return HttpUtility.HtmlDecode(text);
        }

        /// <summary>
        /// 地址中参数 name 的值（不解码）；没有时为空串
        /// </summary>
        public string GetUrlParamByName(string url, string name)
        {
            if (string.IsNullOrEmpty(url))
            {
                return string.Empty;
            }
            // The name is escaped to match literally and must follow "?" or "&", so "xid" does not
            // match "id"; "a?id=5&x=1" gives "5".
            Match m = Regex.Match(url, @"[?&]" + Regex.Escape(name) + @"=([^&#]*)", RegexOptions.IgnoreCase);
            return m.Success ? m.Groups[1].Value : string.Empty;
        }

        /// <summary>
        /// 页面脚本里 name = "value" / name: 'value' 的值；没有时为 defaultValue
        /// </summary>
        public string GetValueByParamName(string html, string name, string defaultValue)
        {
            if (string.IsNullOrEmpty(html))
            {
                return defaultValue;
            }
            // The backreference makes the closing quote match the opening one, and the lazy match
            // stops at the first one: var city = 'sh' gives "sh".
            Match m = Regex.Match(html, @"\b" + Regex.Escape(name) + @"\s*[=:]\s*([""'])(.*?)\1");
            return m.Success ? m.Groups[2].Value : defaultValue;
        }

        /// <summary>
        /// GET 请求，返回应答（出错的应答也返回）
        /// </summary>
        public WebResponse doGet(string url, string referer, CookieContainer cookies, bool allowAutoRedirect)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = "GET";
            request.Referer = referer;
            request.CookieContainer = cookies;
            request.AllowAutoRedirect = allowAutoRedirect;
            request.Timeout = 30000;
            try
            {
                return request.GetResponse();
            }
            catch (WebException ex) when (ex.Response != null)
            {
                return ex.Response;
            }
        }

        /// <summary>
        /// 按应答的字符集读出正文（未指明时用 UTF-8）
        /// </summary>
        public string GetResponseBody(HttpWebResponse response)
        {
            Encoding encoding = Encoding.UTF8;
            if (!string.IsNullOrEmpty(response.CharacterSet))
            {
                try
                {
                    // An unknown charset name throws ArgumentException, in which case UTF-8 is
                    // kept.
                    encoding = Encoding.GetEncoding(response.CharacterSet);
                }
                catch (ArgumentException)
                {
                }
            }
            // The response is disposed here, so it cannot be read again afterwards.
            using (response)
            using (StreamReader reader = new StreamReader(response.GetResponseStream(), encoding))
            {
                return reader.ReadToEnd();
            }
        }

        /// <summary>
        /// 后台下载图片，成功时回调
        /// </summary>
        public void DownloadImage(string url, Action<Image> callback)
        {
            ThreadPool.QueueUserWorkItem(state =>
            {
                try
                {
                    byte[] data;
                    using (WebClient client = new WebClient())
                    {
                        data = client.DownloadData(url);
                    }
                    // The MemoryStream is left open because Image.FromStream needs its stream for
                    // the image's lifetime; the callback runs on a pool thread, and its exceptions
                    // are logged as well.
                    callback(Image.FromStream(new MemoryStream(data)));
                }
                catch (Exception ex)
                {
                    LogManager.Error("HouseHelper.DownloadImage:" + url, ex);
                }
            });
        }
    }

    public static class IEHelper
    {
        /// <summary>
        /// 用默认浏览器打开网址
        /// </summary>
        public static void OpenUrl(string url)
        {
            try
            {
                Process.Start(url);
            }
            catch (Exception ex)
            {
                LogManager.Error("IEHelper.OpenUrl:" + url, ex);
            }
        }
    }

    public static class HouseIdHelper
    {
        /// <summary>
        /// 取最后一个 start 与其后第一个 end 之间的文字，如 "…/view-123.html" 中 '-' 与 '.' 之间的编号；找不到时为空串
        /// </summary>
        public static string Substring(string s, char start, char end)
        {
            if (string.IsNullOrEmpty(s))
            {
                return string.Empty;
            }
            // Takes the last start and the first end after it: "a-b/c-45.htm" gives "45"; if there
            // is no end after it, the result is "".
            int begin = s.LastIndexOf(start);
            if (begin < 0)
            {
                return string.Empty;
            }
            int stop = s.IndexOf(end, begin + 1);
            return stop < 0 ? string.Empty : s.Substring(begin + 1, stop - begin - 1);
        }
    }
}
