/*
 * A protobuf-serialized floor record with a parser for free-text floor descriptions; fields left
 * unparsed stay 0.
 */
using System;
using System.Text.RegularExpressions;
using ProtoBuf;

namespace HouseClient
{
    /// <summary>
    /// 楼层：所在层 ProFloor，总层数 FloorNum
    /// </summary>
    [ProtoContract]
    public class HouseFloor
    {
        /// <summary>
        /// Protobuf member numbers identify fields on the wire, so existing numbers must not be
        /// reused or changed.
        /// </summary>
        [ProtoMember(1)]
        public int ProFloor { get; set; }
        [ProtoMember(2)]
        public int FloorNum { get; set; }
        [ProtoMember(3)]
        public float ProTotalArea { get; set; }

        /// <summary>
        /// 从 "5/18层"、"第5层(共18层)"、"5层/共18层" 这样的文字读出楼层
        /// </summary>
        public static HouseFloor Parse(string text)
        {
            HouseFloor floor = new HouseFloor();
            // Null or empty text yields 0/0.
            if (string.IsNullOrEmpty(text))
            {
                return floor;
            }
            // Handles slash forms: "5/18层" and "5层/共18层" both give 5 and 18, and "-1/6" gives -1
            // and 6.
            Match m = Regex.Match(text, @"(-?\d+)\s*层?\s*/\s*共?\s*(\d+)");
            if (m.Success)
            {
                floor.ProFloor = int.Parse(m.Groups[1].Value);
                floor.FloorNum = int.Parse(m.Groups[2].Value);
                return floor;
            }
            m = Regex.Match(text, @"共\s*(\d+)\s*层");
            if (m.Success)
            {
                floor.FloorNum = int.Parse(m.Groups[1].Value);
                // The total is cut out first so the next pattern cannot take it as the current
                // floor. "共18层第5层" then gives 5 and not 18.
                text = text.Remove(m.Index, m.Length);
            }
            m = Regex.Match(text, @"(-?\d+)\s*层");
            if (m.Success)
            {
                floor.ProFloor = int.Parse(m.Groups[1].Value);
            }
            return floor;
        }

        /// <summary>
        /// 例如 5/18
        /// </summary>
        public override string ToString()
        {
            // ProTotalArea is not part of the text.
            return ProFloor + "/" + FloorNum;
        }
    }
}
