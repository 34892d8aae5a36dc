using System;

namespace HouseClient.WebInfoExtracter
{
    public static class ToolSet
    {
        /// <summary>
        /// 把页面里的链接换成绝对地址
        /// </summary>
        public static string GetAbsoluteUrl(string href, string root)
        {
            Uri absolute;
            return Uri.TryCreate(href, UriKind.Absolute, out absolute) ? absolute.ToString() : new Uri(new Uri(root), href).ToString();
        }

        /// <summary>
        /// 去掉秒以下的部分
        /// </summary>
        public static DateTime GetTimeOfAccurateMinute(DateTime time)
        {
            return new DateTime(time.Year, time.Month, time.Day, time.Hour, time.Minute, 0, time.Kind);
        }
    }
}
