/*
 * Holds counts of rooms, living rooms, bathrooms, kitchens and balconies, stored as protobuf
 * members 1 to 5, and fills them from Chinese layout text. ParseSouFun only overwrites the counts
 * that the text mentions, so parsing into an existing object keeps its other counts.
 */
using System;
using System.Text.RegularExpressions;
using ProtoBuf;

namespace HouseClient
{
    /// <summary>
    /// 户型：几室几厅几卫几厨几阳台
    /// </summary>
    [ProtoContract]
    public class HouseType
    {
        [ProtoMember(1)]
        public int RoomCount { get; set; }
        [ProtoMember(2)]
        public int OfficeCount { get; set; }
        [ProtoMember(3)]
        public int ToiletCount { get; set; }
        [ProtoMember(4)]
        public int CookroomCount { get; set; }
        [ProtoMember(5)]
        public int BalconyCount { get; set; }

        public HouseType()
        {
        }

        public HouseType(string text)
        {
            ParseSouFun(text);
        }

        /// <summary>
        /// Each character's position is its value, from 零 = 0 to 十 = 10.
        /// </summary>
        private const string ChineseNumbers = "零一二三四五六七八九十";

        /// <summary>
        /// Digit strings parse as integers. Otherwise only the first character is used, with 两 read
        /// as 二, so 两 gives 2 and 十 gives 10.
        /// </summary>
        private static int ParseNumber(string s)
        {
            int n;
            if (int.TryParse(s, out n))
            {
                return n;
            }
            return ChineseNumbers.IndexOf(s.Replace('两', '二')[0]);
        }

        /// <summary>
        /// 读 "3室2厅1卫1厨1阳台"、"三房两厅" 这样的户型文字；没写到的项不变
        /// </summary>
        public void ParseSouFun(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return;
            }
            // Each match overwrites its count, so a later mention wins. For example, 3室2厅1卫 sets
            // rooms 3, living rooms 2 and bathrooms 1, and 三房两厅 sets rooms 3 and living rooms 2,
            // leaving the other counts unchanged.
            foreach (Match m in Regex.Matches(text, @"(\d+|[零一二两三四五六七八九十])\s*(室|房|厅|卫|厨|阳台)"))
            {
                int n = ParseNumber(m.Groups[1].Value);
                switch (m.Groups[2].Value)
                {
                    case "室":
                    case "房":
                        RoomCount = n;
                        break;
                    case "厅":
                        OfficeCount = n;
                        break;
                    case "卫":
                        ToiletCount = n;
                        break;
                    case "厨":
                        CookroomCount = n;
                        break;
                    case "阳台":
                        BalconyCount = n;
                        break;
                }
            }
        }

        /// <summary>
        /// 室数的中文写法，例如 三室
        /// </summary>
        public string GetChineaseRoomCount()
        {
            // Counts from 0 to 10 use a Chinese numeral and others use digits. For example, 3
            // gives 三室 and 12 gives 12室.
            return (RoomCount >= 0 && RoomCount <= 10 ? ChineseNumbers[RoomCount].ToString() : RoomCount.ToString()) + "室";
        }

        /// <summary>
        /// 例如 3室2厅1卫
        /// </summary>
        public override string ToString()
        {
            // Only rooms, living rooms and bathrooms are written; kitchens and balconies are left
            // out.
            return RoomCount + "室" + OfficeCount + "厅" + ToiletCount + "卫";
        }
    }
}
