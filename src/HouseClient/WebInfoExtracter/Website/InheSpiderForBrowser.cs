using System; using System.Linq; using System.Text; using System.Text.RegularExpressions; using System.Collections.Generic; using System.Windows.Forms; using System.Drawing; using HouseClient; using HouseClient.WebInfoExtracter; using HouseClient.WebInfoExtracter.Website;
#pragma warning disable
internal class FieldIndexes
{
    static FieldIndexes() { }
    internal static System.Collections.Generic.Dictionary<string , int> Index;
}
internal class StringHelper
{
    private static bool d = false, e = false, f = false, g;
    internal static void SetFlag(bool n) { }
    internal static string InvertChars(string n)
    {
        string result = "";
        for (int i = 0; i < n.Length; ++i) result += (char)((byte)255 - (byte)n[i]);
        return result;
    }
    internal static string DecodeBase64Unicode(string n)
    {
        var bytes = Convert.FromBase64String(n);
        return Encoding.Unicode.GetString(bytes, 0, bytes.Length);
    }
    internal static int GetDefaultCount() { return 0; }
    internal static object GetEmptyValue() { return null; }
    internal static void Reset() { }
}
namespace Startup
{
    internal class Bootstrapper
    {
        static Bootstrapper() { }
        public Bootstrapper() { }
        private static void Run(string[] n) { }
    }
}
namespace HouseClient.WebInfoExtracter.Website
{
    public class InheSpiderForBrowser : HouseData
    {
        static InheSpiderForBrowser() { }
        public override void GetRentData(WebBrowser browser) { ParsePage(browser); }
        public override void GetSellData(WebBrowser browser) { ParsePage(browser); }
        public override void GetCapturePostion(Image portrait, ref int x, ref int y)
        {
            if (portrait.Width > portrait.Height && portrait.Width > 340) x = -168;
            else if (portrait.Height > 180) y = -79;
        }
        private void ParsePage(WebBrowser n)
        {
            HtmlDocument o = n.Document;
            Dictionary<string, bool> p = new Dictionary<string, bool>();
            HtmlElement h3 = o.GetElementById(StringHelper.DecodeBase64Unicode(""));
            if (h3 == null) h3 = o.GetElementsByTagName(StringHelper.DecodeBase64Unicode("aAAxAA==")) [0];
            this.Title = h3.InnerText.Trim();
            foreach (HtmlElement div in o.GetElementsByTagName(StringHelper.DecodeBase64Unicode("ZABpAHYA")))
            {
                string c = div.GetAttribute(StringHelper.DecodeBase64Unicode("YwBsAGEAcwBzAE4AYQBtAGUA"));
                bool result = false;
                if (CrawlHelper.EqualsString(c, StringHelper.DecodeBase64Unicode("aQBuAGYAbwA=")) && !p.TryGetValue(c, out result))
                {
                    p [c] = true;
                    foreach (HtmlElement tr in div.GetElementsByTagName(StringHelper.DecodeBase64Unicode("dAByAA==")))
                    {
                        if (!string.IsNullOrEmpty(tr.InnerText))
                        {
                            string trim = tr.InnerText.Trim().Replace(StringHelper.DecodeBase64Unicode("IAA="), "").Replace(StringHelper.DecodeBase64Unicode("oAA="), "");
                            string title = InheSpiderForBrowser.GetTitle(trim);
                            string info = InheSpiderForBrowser.GetInfo(trim);
                            string key1 = title;
                            if (key1 != null)
                            {
                                int num;
                                if (FieldIndexes.Index == null)
                                {
                                    var Adict = new Dictionary<string , int>(13);
                                    Adict.Add(StringHelper.DecodeBase64Unicode(""), 0);
                                    Adict.Add(StringHelper.DecodeBase64Unicode(""), 1);
                                    Adict.Add(StringHelper.DecodeBase64Unicode("xYjuTw=="), 2);
                                    Adict.Add(StringHelper.DecodeBase64Unicode("YpfveQ=="), 3);
                                    Adict.Add(StringHelper.DecodeBase64Unicode("fGlCXA=="), 4);
                                    Adict.Add(StringHelper.DecodeBase64Unicode("D1w6Uw=="), 5);
                                    Adict.Add(StringHelper.DecodeBase64Unicode("fGnYdg=="), 6);
                                    Adict.Add(StringHelper.DecodeBase64Unicode(""), 7);
                                    Adict.Add(StringHelper.DecodeBase64Unicode("P2KEnw=="), 8);
                                    Adict.Add(StringHelper.DecodeBase64Unicode(""), 9);
                                    Adict.Add(StringHelper.DecodeBase64Unicode(""), 10);
                                    Adict.Add(StringHelper.DecodeBase64Unicode(""), 11);
                                    Adict.Add(StringHelper.DecodeBase64Unicode(""), 12);
                                    FieldIndexes.Index = Adict;
                                }
                                if (FieldIndexes.Index.TryGetValue(key1, out num))
                                {
                                    switch (num)
                                    {
                                        case 0:
                                            Price = GetPrice(info);
                                            DataType = HouseDataType.Rent;
                                            continue;
                                        case 1:
                                            Price = GetPrice(info);
                                            DataType = HouseDataType.Sell;
                                            continue;
                                        case 2:
                                            if (info.Contains(StringHelper.DecodeBase64Unicode("fGlCXA==")))
                                            {
                                                FitmentType = info.Substring(0, info.IndexOf(StringHelper.DecodeBase64Unicode("fGlCXA==")));
                                                HouseFloor = HouseClient.HouseFloor.Parse(info);
                                            }
                                            else
                                                FitmentType = info;
                                            continue;
                                        case 3:
                                            if (info.Contains(StringHelper.DecodeBase64Unicode("N2KLVw==")))
                                            {
                                                int length = info.IndexOf(StringHelper.DecodeBase64Unicode("N2KLVw=="));
                                                BuildArea = GetAreaSize(info.Substring(0 , length).Trim());
                                                HouseType = new HouseType(InheSpiderForBrowser.GetInfo(info));
                                                continue;
                                            }
                                            BuildArea = GetAreaSize(info);
                                            continue;
                                        case 4:
                                            if (info.Contains(StringHelper.DecodeBase64Unicode("xYjuTw=="))) FitmentType = InheSpiderForBrowser.GetInfo(info);
                                            HouseFloor = HouseClient.HouseFloor.Parse(info);
                                            continue;
                                        case 5:
                                            string Bstr = null;
                                            if (CrawlHelper.TrySubString(trim , StringHelper.DecodeBase64Unicode("Gv8="), StringHelper.DecodeBase64Unicode("KAA="), ref Bstr)) AreaName = Bstr.Trim();
                                            continue;
                                        case 6:
                                            AreaName = info;
                                            continue;
                                        case 7:
                                            if (info.IndexOf(StringHelper.DecodeBase64Unicode("")) > 0)
                                            {
                                                string str = info.Substring(0, info.IndexOf(StringHelper.DecodeBase64Unicode(""))).Trim();
                                                if (SubType == HouseDataSubType.Office)
                                                {
                                                    if (str.Contains(StringHelper.DecodeBase64Unicode("IAA=")))
                                                    {
                                                        string str1 = str;
                                                        char[] charArray = new char[1];
                                                        charArray[0] = ' ';
                                                        string[] ta = str1.Split(charArray);
                                                        OfficeData.PropertyGrade = ta[0];
                                                        OfficeData.Type = ta[1];
                                                    }
                                                    else OfficeData.Type = str;
                                                }
                                                else ShopData.Type = str;
                                                PropFee = GetPrice(InheSpiderForBrowser.GetInfo(info));
                                            }
                                            continue;
                                        case 8:
                                            HouseAge = GetHouseYear(trim);
                                            HouseOri = InheSpiderForBrowser.GetInfo(info);
                                            continue;
                                        case 9:
                                            RentData.HouseHave.AddRange(info.Split(new char[] { '、' }));
                                            continue;
                                        case 10:
                                            AreaName = info;
                                            PropCompany = info;
                                            continue;
                                        case 11:
                                            HtmlElementCollection i = tr.GetElementsByTagName(StringHelper.DecodeBase64Unicode("YQA="));
                                            if (i.Count > 0)
                                            {
                                                Wymc = i[0].InnerText;
                                                if (i.Count > 1) CommName = i[1].InnerText;
                                            }
                                            continue;
                                        case 12:
                                            if (info.Contains(StringHelper.DecodeBase64Unicode("WwA="))&&info.Contains(StringHelper.DecodeBase64Unicode("XQA=")))
                                            {
                                                string str2 = null;
                                                if (CrawlHelper.TrySubString(info , StringHelper.DecodeBase64Unicode("WwA="), StringHelper.DecodeBase64Unicode("XQA="), ref str2))
                                                {
                                                    string[] splitted = str2.Trim().Split(' ');
                                                    if (splitted.Length > 1) CommName = splitted[1];
                                                }
                                                int ax = info.IndexOf(StringHelper.DecodeBase64Unicode("XQA="));
                                                Address = info.Substring(ax + 1).Trim();
                                            }
                                            else
                                            {
                                                string str3 = null;
                                                if (CrawlHelper.TrySubString(trim , StringHelper.DecodeBase64Unicode("Gv8="), StringHelper.DecodeBase64Unicode("KAA="), ref str3)) Address = str3.Trim();
                                            }
                                            continue;
                                        default:
                                            continue;
                                    }
                                }
                            }
                        }
                    }
                }
                else if (CrawlHelper.EqualsString(c, StringHelper.DecodeBase64Unicode("YQBfAGMAdQByAHIAZQBuAHQA")) && !p.TryGetValue(c, out result))
                {
                    HtmlElementCollection elementsByTagName2 = div.GetElementsByTagName(StringHelper.DecodeBase64Unicode("YQA="));
                    if (elementsByTagName2.Count > 1)
                    {
                        if (elementsByTagName2[1].InnerText.Contains(StringHelper.DecodeBase64Unicode("mVFXW3xp"))) this.SubType = HouseDataSubType.Office;
                        else if (elementsByTagName2[1].InnerText.Contains(StringHelper.DecodeBase64Unicode("")))
                            this.SubType = HouseDataSubType.Shop;
                    }
                    if (elementsByTagName2.Count > 2) Wymc = elementsByTagName2 [2].InnerText;
                    if (elementsByTagName2.Count > 3) CommName = elementsByTagName2 [3].InnerText;
                }
                else
                {
                    if (CrawlHelper.EqualsString(c, StringHelper.DecodeBase64Unicode("RgBhAG4AZwB5AHUAYQBuAEMAbwBuAA==")) && !p.TryGetValue(c, out result))
                    {
                        p [c] = true;
                        Content = div.InnerHtml;
                    }
                    else if (CrawlHelper.EqualsString(c, StringHelper.DecodeBase64Unicode("SQBtAGcAMQA=")) && !p.TryGetValue(c, out result))
                    {
                        p [c] = true;
                        foreach (HtmlElement img in div.GetElementsByTagName(StringHelper.DecodeBase64Unicode("")))
                            base.AddPicture(img);
                    }
                }
            }
        }
    }
}
