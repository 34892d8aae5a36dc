/*
 * Protobuf contract for a rental listing's details, with display text built from them. ProtoMember
 * numbers are the serialized field tags and must stay fixed for stored data to read back.
 * RentTypeString and HouseHaveString carry no tag and are not serialized.
 */
using System;
using System.Collections.Generic;
using ProtoBuf;

namespace HouseClient
{
    /// <summary>
    /// 出租房源的资料
    /// </summary>
    [ProtoContract]
    public class RentData
    {
        [ProtoMember(1)]
        public RentType RentType { get; set; }
        /// <summary>
        /// 整租 或 合租
        /// </summary>
        public string RentTypeString
        {
            // Only SPLIT gives 合租; every other value gives 整租.
            get { return RentType == RentType.SPLIT ? "合租" : "整租"; }
        }
        /// <summary>
        /// 房屋配置（家具家电）
        /// </summary>
        [ProtoMember(2)]
        public List<string> HouseHave = new List<string>();
        public string HouseHaveString
        {
            get { return string.Join(",", HouseHave.ToArray()); }
        }
        /// <summary>
        /// 合租要求
        /// </summary>
        [ProtoMember(3)]
        public string Restrict { get; set; }
        [ProtoMember(4)]
        public string YjhTitle { get; set; }
        [ProtoMember(5)]
        public Payment Payment = new Payment();
    }

    /// <summary>
    /// 付款方式：押 DepositNum 个月，付 PayNum 个月
    /// </summary>
    [ProtoContract]
    public class Payment
    {
        [ProtoMember(1)]
        public int PayNum { get; set; }
        [ProtoMember(2)]
        public int DepositNum { get; set; }

        private static readonly string[] Numbers = { "零", "一", "二", "三", "四", "五", "六", "七", "八", "九", "十", "十一", "十二" };

        /// <summary>
        /// Values 0–12 map to Chinese numerals by index; anything else, such as 13 or -1, falls
        /// back to decimal digits.
        /// </summary>
        private static string ToChinese(int n)
        {
            return n >= 0 && n < Numbers.Length ? Numbers[n] : n.ToString();
        }

        /// <summary>
        /// 例如 押1付3
        /// </summary>
        public override string ToString()
        {
            return "押" + DepositNum + "付" + PayNum;
        }

        /// <summary>
        /// 例如 押一付三
        /// </summary>
        public string ToGanjiString()
        {
            return "押" + ToChinese(DepositNum) + "付" + ToChinese(PayNum);
        }

        /// <summary>
        /// 例如 付三押一
        /// </summary>
        public string To58String()
        {
            // Puts the pay count first and the deposit second, the reverse of the other two
            // methods.
            return "付" + ToChinese(PayNum) + "押" + ToChinese(DepositNum);
        }
    }
}
