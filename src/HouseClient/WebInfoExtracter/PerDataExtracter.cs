/*
 * Turns loose text cut from a listing's detail page into typed values on a RemindHouseInfo. Each
 * TryParse method first strips HTML through CrawlHelper.ClearHTML, sets its field only when it
 * finds a value, and returns whether it did. A caller can therefore keep whatever the field held
 * before when a method fails. Price and area share TryParseNumber, and the room counts share
 * CountBefore.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;

namespace HouseClient.WebInfoExtracter
{
    /// <summary>Reads the values of a personal listing from the text cut out of its detail page.</summary>
    public static class PerDataExtracter
    {
        private static readonly Regex NumberRegex = new Regex(@"\d+(\.\d+)?");
        /// <summary>
        /// Group 2 is the year, 3 the month, 4 the day, and 6 and 7 the hour and minute; the year
        /// and time are optional, so "5月20日 14:30" matches with group 2 unset.
        /// </summary>
        private static readonly Regex DateRegex = new Regex(@"((\d{4})\s*[-/.年]\s*)?(\d{1,2})\s*[-/.月]\s*(\d{1,2})\s*日?(\s*(\d{1,2})\s*[:：点]\s*(\d{1,2}))?");
        private static readonly Regex AgoRegex = new Regex(@"(\d+)\s*(分钟|小时|天)前");
        private static readonly Regex DayRegex = new Regex(@"(今天|昨天|前天)(\s*(\d{1,2})\s*[:：]\s*(\d{1,2}))?");
        /// <summary>
        /// A numeral's index in this string is its value, from 零 as 0 to 十 as 10.
        /// </summary>
        private const string Digits = "零一二三四五六七八九十";

        /// <summary>The publish time: a date (the last one in the text, the year and time optional),
        /// "N 分钟/小时/天前", or 今天/昨天/前天 with an optional time.</summary>
        public static bool TryParseTime(string text, ref RemindHouseInfo info)
        {
            text = CrawlHelper.ClearHTML(text ?? string.Empty);
            DateTime now = DateTime.Now;
            DateTime time;
            // The forms are tried in a fixed order: "N ago" text first, then 今天/昨天/前天, then
            // explicit dates; the first form found wins even when the text also holds another.
            Match m = AgoRegex.Match(text);
            if (m.Success)
            {
                int count = int.Parse(m.Groups[1].Value);
                // At 10:00, "3小时前" gives 7:00; any unit other than 分钟 or 小时 can only be 天, the
                // third alternative of AgoRegex.
                time = m.Groups[2].Value == "分钟" ? now.AddMinutes(-count) : m.Groups[2].Value == "小时" ? now.AddHours(-count) : now.AddDays(-count);
                info.PublishTime = ToolSet.GetTimeOfAccurateMinute(time);
                return true;
            }
            m = DayRegex.Match(text);
            if (m.Success)
            {
                // Each word is two characters long, so its index halved is the number of days
                // back: 昨天 sits at index 2, giving 1 day.
                time = now.Date.AddDays(-"今天昨天前天".IndexOf(m.Groups[1].Value, StringComparison.Ordinal) / 2);
                if (m.Groups[2].Success)
                    time = time.AddHours(int.Parse(m.Groups[3].Value)).AddMinutes(int.Parse(m.Groups[4].Value));
                info.PublishTime = time;
                return true;
            }
            MatchCollection dates = DateRegex.Matches(text);
            // Walking back from the last match uses the last valid date in the text; an impossible
            // one such as 2月30日 is skipped and the one before it is tried.
            for (int i = dates.Count - 1; i >= 0; i--)
            {
                m = dates[i];
                int year = m.Groups[2].Success ? int.Parse(m.Groups[2].Value) : now.Year;
                int month = int.Parse(m.Groups[3].Value);
                int day = int.Parse(m.Groups[4].Value);
                if (month < 1 || month > 12 || day < 1 || day > DateTime.DaysInMonth(year, month))
                    continue;
                time = new DateTime(year, month, day);
                if (m.Groups[5].Success)
                {
                    int hour = int.Parse(m.Groups[6].Value);
                    int minute = int.Parse(m.Groups[7].Value);
                    // An out-of-range time keeps the date at midnight instead of rejecting it.
                    if (hour < 24 && minute < 60)
                        time = time.AddHours(hour).AddMinutes(minute);
                }
                // Without a year, a date later than today is of last year.
                if (!m.Groups[2].Success && time > now)
                    time = time.AddYears(-1);
                info.PublishTime = time;
                return true;
            }
            return false;
        }

        /// <summary>The price: the first number of the text.</summary>
        public static bool TryParsePrice(string text, ref RemindHouseInfo info)
        {
            float price;
            if (!TryParseNumber(text, out price))
                return false;
            info.Price = price;
            return true;
        }

        /// <summary>The building area: the first number of the text.</summary>
        public static bool TryParseBuildArea(string text, ref RemindHouseInfo info)
        {
            float area;
            if (!TryParseNumber(text, out area))
                return false;
            info.BuildArea = area;
            return true;
        }

        /// <summary>The house type from "3室2厅1卫" (digits or Chinese numerals; 厅 and 卫 optional).</summary>
        public static bool TryParseHouseType(string text, ref RemindHouseInfo info)
        {
            text = CrawlHelper.ClearHTML(text ?? string.Empty);
            int room = CountBefore(text, "室");
            if (room < 0)
                return false;
            HouseType houseType = new HouseType();
            houseType.RoomCount = room;
            houseType.OfficeCount = Math.Max(0, CountBefore(text, "厅"));
            houseType.ToiletCount = Math.Max(0, CountBefore(text, "卫"));
            info.HouseType = houseType;
            return true;
        }

        /// <summary>The address: city, district and address joined, each part once.</summary>
        public static bool TryParseAddress(string city, string district, string address, ref RemindHouseInfo info)
        {
            List<string> parts = new List<string>();
            foreach (string part in new string[] { city, district, address })
            {
                string value = (part ?? string.Empty).Trim();
                // A part already contained in a part kept earlier is dropped: with city 北京市, a
                // district 北京 is skipped.
                if (value.Length > 0 && !parts.Exists(p => p.Contains(value)))
                    parts.Add(value);
            }
            if (parts.Count == 0)
                return false;
            info.Address = string.Join(" ", parts.ToArray());
            return true;
        }

        private static bool TryParseNumber(string text, out float value)
        {
            value = 0f;
            // The invariant culture keeps "." as the decimal point whatever the machine's locale;
            // "3500元/月" gives 3500 and "89.5平米" gives 89.5.
            Match m = NumberRegex.Match(CrawlHelper.ClearHTML(text ?? string.Empty));
            return m.Success && float.TryParse(m.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out value);
        }

        /// <summary>The count written just before the word (digits or one Chinese numeral), or -1.</summary>
        private static int CountBefore(string text, string word)
        {
            // Spaces may sit between the count and the word, so "3 室" and "三室" both give 3. A
            // missing word returns -1, which TryParseHouseType treats as failure for 室 and as 0
            // for 厅 and 卫.
            Match m = Regex.Match(text, @"(\d+|[零一二两三四五六七八九十])\s*" + word);
            if (!m.Success)
                return -1;
            string numeral = m.Groups[1].Value;
            // 两 is not in Digits, so it is mapped on its own.
            if (numeral == "两")
                return 2;
            int digit = Digits.IndexOf(numeral, StringComparison.Ordinal);
            return digit >= 0 ? digit : int.Parse(numeral);
        }
    }
}
