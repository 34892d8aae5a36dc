using System;
using System.Collections.Specialized;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;

namespace HouseCommon
{
    /// <summary>
    /// 抓取页面时用的字符串截取、清理工具
    /// </summary>
    public static class CrawlHelper
    {
        /// <summary>
        /// 取 start 与其后第一个 end 之间的文字；找不到时返回 false，result 不变
        /// </summary>
        public static bool TrySubString(string s, string start, string end, ref string result)
        {
            return TryCut(s, start, end, StringComparison.Ordinal, false, ref result);
        }

        /// <summary>
        /// 同 TrySubString，但 start 为空时从头开始，end 为空时取到末尾
        /// </summary>
        public static bool TrySubStringToEdges(string s, string start, string end, ref string result)
        {
            return TryCut(s, start, end, StringComparison.Ordinal, true, ref result);
        }

        /// <summary>
        /// 同 TrySubString，但查找 start、end 时不区分大小写
        /// </summary>
        public static bool TrySubStringIgnoreCase(string s, string start, string end, ref string result)
        {
            return TryCut(s, start, end, StringComparison.OrdinalIgnoreCase, false, ref result);
        }

        /// <summary>
        /// The end marker is searched only after the start marker. For s="&lt;b&gt;12&lt;/b&gt;"
        /// with "&lt;b&gt;" and "&lt;/b&gt;", begin is 3 and stop is 5, giving "12".
        /// </summary>
        private static bool TryCut(string s, string start, string end, StringComparison comparison, bool emptyIsEdge, ref string result)
        {
            if (string.IsNullOrEmpty(s))
            {
                return false;
            }
            // A null or empty start always means "from the beginning", because IndexOf("") returns
            // 0; emptyIsEdge changes only how an empty end is handled.
            start = start ?? string.Empty;
            end = end ?? string.Empty;
            int begin = s.IndexOf(start, comparison);
            if (begin < 0)
            {
                return false;
            }
            begin += start.Length;
            // Without emptyIsEdge, an empty end matches right at begin, so the result is "" and
            // the call still returns true.
            int stop = (emptyIsEdge && end.Length == 0) ? s.Length : s.IndexOf(end, begin, comparison);
            if (stop < 0)
            {
                return false;
            }
            // result is assigned only on success, so callers can preset a default.
            result = s.Substring(begin, stop - begin);
            return true;
        }

        /// <summary>
        /// 最多取前 length 个字符
        /// </summary>
        public static string SubString(string s, int length)
        {
            // A null input gives "" and a shorter string is returned unchanged.
            if (string.IsNullOrEmpty(s) || s.Length <= length)
            {
                return s ?? string.Empty;
            }
            return s.Substring(0, length);
        }

        /// <summary>
        /// 长于 max 的截到 max，短于 min 的用空格补到 min
        /// </summary>
        public static string SubOrFillString(string s, int min, int max)
        {
            s = SubString(s, max);
            // ("abcdef", 2, 4) gives "abcd"; ("ab", 4, 6) gives "ab" padded with spaces to four
            // characters.
            return s.Length < min ? s.PadRight(min) : s;
        }

        /// <summary>
        /// 去掉 HTML 标签，还原实体，去掉首尾空白
        /// </summary>
        public static string ClearHTML(string html)
        {
            if (string.IsNullOrEmpty(html))
            {
                return string.Empty;
            }
            // Comments are matched before tags, so tags inside a comment go with it;
            // "<p>a&amp;b</p>" becomes "a&b" after decoding.
            string text = Regex.Replace(html, @"<!--[\s\S]*?-->|<[^>]*>", string.Empty);
            // Decoding turns &nbsp; into U+00A0, which is mapped to an ordinary space so inner
            // ones read as normal spaces.
            return HttpUtility.HtmlDecode(text).Replace('\u00A0', ' ').Trim();
        }

        /// <summary>
        /// 去掉 s 里出现的每一个 strings
        /// </summary>
        public static string ClearStrings(string s, params string[] strings)
        {
            if (string.IsNullOrEmpty(s))
            {
                return string.Empty;
            }
            foreach (string item in strings)
            {
                if (!string.IsNullOrEmpty(item))
                {
                    // Strings are removed in the order given, and each removal works on the result
                    // of the previous one.
                    s = s.Replace(item, string.Empty);
                }
            }
            return s;
        }

        public static string ClearHtmlAndStrings(string html, string[] strings)
        {
            return ClearStrings(ClearHTML(html), strings);
        }

        /// <summary>
        /// 只留下文字、数字和空白，去掉标点符号等
        /// </summary>
        public static string RemovePunctuation(string s)
        {
            if (string.IsNullOrEmpty(s))
            {
                return string.Empty;
            }
            StringBuilder sb = new StringBuilder(s.Length);
            foreach (char c in s)
            {
                // CJK characters count as letters, so Chinese text is kept.
                if (char.IsLetterOrDigit(c) || char.IsWhiteSpace(c))
                {
                    sb.Append(c);
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// 两个字符串去掉首尾空白后相同（不分大小写）；有一个为 null 时为 false
        /// </summary>
        public static bool EqualsString(string a, string b)
        {
            if (a == null || b == null)
            {
                return false;
            }
            return string.Equals(a.Trim(), b.Trim(), StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// s 包含 value（不分大小写）；有一个为空时为 false
        /// </summary>
        public static bool ContainsString(this string s, string value)
        {
            if (string.IsNullOrEmpty(s) || string.IsNullOrEmpty(value))
            {
                return false;
            }
            return s.IndexOf(value, StringComparison.OrdinalIgnoreCase) >= 0;
        }

        /// <summary>
        /// 把根地址与相对地址用一个 "/" 连起来，不转义（"{0}" 保持原样）
        /// </summary>
        public static string CombineUrl(string root, string relative)
        {
            return root.TrimEnd('/') + "/" + relative.TrimStart('/');
        }

        /// <summary>
        /// 把 \uXXXX 形式的 Unicode 转义还原成汉字
        /// </summary>
        public static string UnescapeUnicode(string s)
        {
            if (string.IsNullOrEmpty(s))
            {
                return string.Empty;
            }
            return Regex.Replace(s, @"\\u([0-9a-fA-F]{4})", m => ((char)Convert.ToInt32(m.Groups[1].Value, 16)).ToString());
        }

        /// <summary>
        /// 建成年份到今年的年数（房龄）
        /// </summary>
        public static int GetSimpleYear(int year)
        {
            // Uses the local clock, not HouseGlobal.SrvDateTime.
            return DateTime.Now.Year - year;
        }

        /// <summary>
        /// 取地址 ? 后面的参数
        /// </summary>
        public static bool ParseUrl(string url, out NameValueCollection query)
        {
            query = null;
            if (string.IsNullOrEmpty(url))
            {
                return false;
            }
            int index = url.IndexOf('?');
            // With no "?", the query is empty and the result is false; "p?x=1&y=2" gives x=1, y=2
            // and true, with values URL-decoded.
            query = HttpUtility.ParseQueryString(index < 0 ? string.Empty : url.Substring(index + 1));
            return index >= 0;
        }
    }
}
