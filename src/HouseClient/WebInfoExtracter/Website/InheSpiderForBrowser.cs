/*
 * Reads a house listing page that a WinForms WebBrowser has loaded and fills the inherited
 * HouseData properties from it. The rent and sell hooks both call ParsePage, which takes the title
 * first and then walks every div, choosing a branch by the div's attribute value. One kind of div
 * holds label/value table rows, one holds a link trail that sets the sub type and names, one
 * supplies raw HTML content, and one supplies pictures. Every string passed to the DOM or used as
 * a label is stored as Base64 of UTF-16 bytes and decoded by StringHelper at each use. The
 * row-label lookup is built once and cached in FieldIndexes.Index, so every instance in the
 * process shares it.
 */
using System; using System.Linq; using System.Text; using System.Text.RegularExpressions; using System.Collections.Generic; using System.Windows.Forms; using System.Drawing; using HouseClient; using HouseClient.WebInfoExtracter; using HouseClient.WebInfoExtracter.Website;
#pragma warning disable
/// <summary>
/// Holds the label-to-case map that ParsePage builds the first time it reaches a row with a
/// non-null title.
/// </summary>
internal class FieldIndexes
{
    static FieldIndexes() { }
    /// <summary>
    /// Stays null until that first row and is then reused for every later page, so its entries
    /// never change after the first build.
    /// </summary>
    internal static System.Collections.Generic.Dictionary<string , int> Index;
}
internal class StringHelper
{
    private static bool d = false, e = false, f = false, g;
    internal static void SetFlag(bool n) { }
    /// <summary>
    /// Casts each char to byte, which keeps only its low 8 bits, and subtracts the result from 255.
    /// For example, 'A' (65) becomes char 190, and a char above 255 loses its high byte first.
    /// </summary>
    internal static string InvertChars(string n)
    {
        string result = "";
        for (int i = 0; i < n.Length; ++i) result += (char)((byte)255 - (byte)n[i]);
        return result;
    }
    /// <summary>
    /// Encoding.Unicode is UTF-16 little-endian, so every decoded char comes from two bytes. Input
    /// that is not valid Base64 makes Convert.FromBase64String throw a FormatException.
    /// </summary>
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
        private static void Run(string[] args) { }
    }
}
namespace HouseClient.WebInfoExtracter.Website
{
    /// <summary>
    /// Crawler for listing pages that are read through a live browser DOM rather than raw HTML
    /// text.
    /// </summary>
    public class InheSpiderForBrowser : HouseData
    {
        static InheSpiderForBrowser() { }
        /// <summary>
        /// The rent and sell hooks do the same work. DataType is decided by which price label the
        /// page carries (case 0 or case 1), not by which hook was called.
        /// </summary>
        public override void GetRentData(WebBrowser browser) { ParsePage(browser); }
        public override void GetSellData(WebBrowser browser) { ParsePage(browser); }
        /// <summary>
        /// Changes the offsets only through ref, and only in one direction at a time. A 400x200
        /// image is wide and over 340, so x becomes -168. A 200x300 image sets y to -79. A 300x150
        /// image matches neither test and leaves both offsets untouched.
        /// </summary>
        public override void GetCapturePostion(Image portrait, ref int x, ref int y)
        {
            if (portrait.Width > portrait.Height && portrait.Width > 340) x = -168;
            else if (portrait.Height > 180) y = -79;
        }
        private void ParsePage(WebBrowser browser)
        {
            HtmlDocument document = browser.Document;
            // Records the attribute values already processed so that only the first div of each
            // kind is used. The link-trail branch never adds itself here, so every div of that
            // kind is processed.
            Dictionary<string, bool> handled = new Dictionary<string, bool>();
            // Looks the title element up by id first and falls back to the first element with the
            // given tag name.
            HtmlElement h3 = document.GetElementById(StringHelper.DecodeBase64Unicode(""));
            if (h3 == null) h3 = document.GetElementsByTagName(StringHelper.DecodeBase64Unicode("aAAxAA==")) [0];
            this.Title = h3.InnerText.Trim();
            foreach (HtmlElement div in document.GetElementsByTagName(StringHelper.DecodeBase64Unicode("ZABpAHYA")))
            {
                string divAttribute = div.GetAttribute(StringHelper.DecodeBase64Unicode("YwBsAGEAcwBzAE4AYQBtAGUA"));
                bool result = false;
                // The out value result is never read; only whether the key was already present
                // matters.
                if (CrawlHelper.EqualsString(divAttribute, StringHelper.DecodeBase64Unicode("aQBuAGYAbwA=")) && !handled.TryGetValue(divAttribute, out result))
                {
                    handled [divAttribute] = true;
                    // Each table row inside the first matching div is handled on its own. Rows
                    // with empty InnerText are skipped.
                    foreach (HtmlElement tr in div.GetElementsByTagName(StringHelper.DecodeBase64Unicode("dAByAA==")))
                    {
                        if (!string.IsNullOrEmpty(tr.InnerText))
                        {
                            // Two decoded substrings are removed from the trimmed row text before
                            // it is split into a label and a value. Case 5, case 8 and case 12
                            // read this cleaned text rather than info.
                            string rowText = tr.InnerText.Trim().Replace(StringHelper.DecodeBase64Unicode("IAA="), "").Replace(StringHelper.DecodeBase64Unicode("oAA="), "");
                            string title = InheSpiderForBrowser.GetTitle(rowText);
                            string info = InheSpiderForBrowser.GetInfo(rowText);
                            // A row is skipped when GetTitle returns null, and also when the
                            // returned label is not in the map.
                            if (title != null)
                            {
                                int fieldIndex;
                                if (FieldIndexes.Index == null)
                                {
                                    // Thirteen labels are mapped to case numbers 0 through 12, in
                                    // the order of the switch below.
                                    var indexes = new Dictionary<string , int>(13);
                                    indexes.Add(StringHelper.DecodeBase64Unicode(""), 0);
                                    indexes.Add(StringHelper.DecodeBase64Unicode(""), 1);
                                    indexes.Add(StringHelper.DecodeBase64Unicode("xYjuTw=="), 2);
                                    indexes.Add(StringHelper.DecodeBase64Unicode("YpfveQ=="), 3);
                                    indexes.Add(StringHelper.DecodeBase64Unicode("fGlCXA=="), 4);
                                    indexes.Add(StringHelper.DecodeBase64Unicode("D1w6Uw=="), 5);
                                    indexes.Add(StringHelper.DecodeBase64Unicode("fGnYdg=="), 6);
                                    indexes.Add(StringHelper.DecodeBase64Unicode(""), 7);
                                    indexes.Add(StringHelper.DecodeBase64Unicode("P2KEnw=="), 8);
                                    indexes.Add(StringHelper.DecodeBase64Unicode(""), 9);
                                    indexes.Add(StringHelper.DecodeBase64Unicode(""), 10);
                                    indexes.Add(StringHelper.DecodeBase64Unicode(""), 11);
                                    indexes.Add(StringHelper.DecodeBase64Unicode(""), 12);
                                    FieldIndexes.Index = indexes;
                                }
                                if (FieldIndexes.Index.TryGetValue(title, out fieldIndex))
                                {
                                    // Every case ends in continue, which moves straight on to the
                                    // next row.
                                    switch (fieldIndex)
                                    {
                                        // Cases 0 and 1 read the price in the same way and differ
                                        // only in the DataType they set.
                                        case 0:
                                            Price = GetPrice(info);
                                            DataType = HouseDataType.Rent;
                                            continue;
                                        case 1:
                                            Price = GetPrice(info);
                                            DataType = HouseDataType.Sell;
                                            continue;
                                        case 2:
                                            // The marker searched for here is the same literal as
                                            // the case 4 label, so a row that combines both fields
                                            // is split at it. The text before the marker becomes
                                            // the fit-out value, and the floor is parsed from the
                                            // whole string.
                                            if (info.Contains(StringHelper.DecodeBase64Unicode("fGlCXA==")))
                                            {
                                                FitmentType = info.Substring(0, info.IndexOf(StringHelper.DecodeBase64Unicode("fGlCXA==")));
                                                HouseFloor = HouseClient.HouseFloor.Parse(info);
                                            }
                                            else
                                                FitmentType = info;
                                            continue;
                                        case 3:
                                            // When the marker is present, the area is read from
                                            // the text before it and HouseType is built from
                                            // GetInfo of the same string. Otherwise the whole
                                            // value is read as the area.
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
                                            // Case 4 reverses case 2: it always parses the floor,
                                            // and it sets FitmentType only when the value contains
                                            // the case 2 label.
                                            if (info.Contains(StringHelper.DecodeBase64Unicode("xYjuTw=="))) FitmentType = InheSpiderForBrowser.GetInfo(info);
                                            HouseFloor = HouseClient.HouseFloor.Parse(info);
                                            continue;
                                        case 5:
                                            string areaName = null;
                                            // Takes the text between two delimiter literals in the
                                            // cleaned row. AreaName stays unchanged when
                                            // TrySubString fails. Case 12 uses the same delimiter
                                            // pair.
                                            if (CrawlHelper.TrySubString(rowText , StringHelper.DecodeBase64Unicode("Gv8="), StringHelper.DecodeBase64Unicode("KAA="), ref areaName)) AreaName = areaName.Trim();
                                            continue;
                                        case 6:
                                            AreaName = info;
                                            continue;
                                        case 7:
                                            // Runs only when the marker occurs after the first
                                            // character, which leaves a non-empty prefix as the
                                            // type.
                                            if (info.IndexOf(StringHelper.DecodeBase64Unicode("")) > 0)
                                            {
                                                string type = info.Substring(0, info.IndexOf(StringHelper.DecodeBase64Unicode(""))).Trim();
                                                // SubType is set by the link-trail div, so the
                                                // office split applies only if that div came earlier
                                                // in document order than this table.
                                                if (SubType == HouseDataSubType.Office)
                                                {
                                                    if (type.Contains(StringHelper.DecodeBase64Unicode("IAA=")))
                                                    {
                                                        // The first space-separated token goes to
                                                        // PropertyGrade and the second to Type. Any further
                                                        // tokens are dropped.
                                                        string[] gradeAndType = type.Split(' ');
                                                        OfficeData.PropertyGrade = gradeAndType[0];
                                                        OfficeData.Type = gradeAndType[1];
                                                    }
                                                    else OfficeData.Type = type;
                                                }
                                                else ShopData.Type = type;
                                                PropFee = GetPrice(InheSpiderForBrowser.GetInfo(info));
                                            }
                                            continue;
                                        case 8:
                                            // HouseAge is read from the whole cleaned row, while
                                            // HouseOri comes from GetInfo applied to the value.
                                            HouseAge = GetHouseYear(rowText);
                                            HouseOri = InheSpiderForBrowser.GetInfo(info);
                                            continue;
                                        case 9:
                                            // The value is split on the ideographic comma '、'.
                                            // AddRange appends, so repeated rows of this label
                                            // keep adding to HouseHave.
                                            RentData.HouseHave.AddRange(info.Split(new char[] { '、' }));
                                            continue;
                                        case 10:
                                            // The same value is written to both AreaName and
                                            // PropCompany, overwriting any AreaName set by cases 5
                                            // or 6.
                                            AreaName = info;
                                            PropCompany = info;
                                            continue;
                                        case 11:
                                            // Reads the links inside the row: the first sets Wymc,
                                            // and the second, if present, sets CommName.
                                            HtmlElementCollection districtElements = tr.GetElementsByTagName(StringHelper.DecodeBase64Unicode("YQA="));
                                            if (districtElements.Count > 0)
                                            {
                                                Wymc = districtElements[0].InnerText;
                                                if (districtElements.Count > 1) CommName = districtElements[1].InnerText;
                                            }
                                            continue;
                                        case 12:
                                            // When both marker literals are present, the second
                                            // space-separated token between them becomes CommName.
                                            // Address is whatever follows the first occurrence of
                                            // the closing marker.
                                            if (info.Contains(StringHelper.DecodeBase64Unicode("WwA="))&&info.Contains(StringHelper.DecodeBase64Unicode("XQA=")))
                                            {
                                                string enclosed = null;
                                                if (CrawlHelper.TrySubString(info , StringHelper.DecodeBase64Unicode("WwA="), StringHelper.DecodeBase64Unicode("XQA="), ref enclosed))
                                                {
                                                    string[] splitted = enclosed.Trim().Split(' ');
                                                    if (splitted.Length > 1) CommName = splitted[1];
                                                }
                                                int enclosedEnd = info.IndexOf(StringHelper.DecodeBase64Unicode("XQA="));
                                                Address = info.Substring(enclosedEnd + 1).Trim();
                                            }
                                            else
                                            {
                                                string address = null;
                                                // Without both markers, Address falls back to the
                                                // text between the same delimiters used in case 5.
                                                if (CrawlHelper.TrySubString(rowText , StringHelper.DecodeBase64Unicode("Gv8="), StringHelper.DecodeBase64Unicode("KAA="), ref address)) Address = address.Trim();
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
                else if (CrawlHelper.EqualsString(divAttribute, StringHelper.DecodeBase64Unicode("YQBfAGMAdQByAHIAZQBuAHQA")) && !handled.TryGetValue(divAttribute, out result))
                {
                    HtmlElementCollection pathElements = div.GetElementsByTagName(StringHelper.DecodeBase64Unicode("YQA="));
                    if (pathElements.Count > 1)
                    {
                        // SubType stays at its prior value when the second link's text matches
                        // neither literal.
                        if (pathElements[1].InnerText.Contains(StringHelper.DecodeBase64Unicode("mVFXW3xp"))) this.SubType = HouseDataSubType.Office;
                        else if (pathElements[1].InnerText.Contains(StringHelper.DecodeBase64Unicode("")))
                            this.SubType = HouseDataSubType.Shop;
                    }
                    if (pathElements.Count > 2) Wymc = pathElements [2].InnerText;
                    if (pathElements.Count > 3) CommName = pathElements [3].InnerText;
                }
                else
                {
                    if (CrawlHelper.EqualsString(divAttribute, StringHelper.DecodeBase64Unicode("RgBhAG4AZwB5AHUAYQBuAEMAbwBuAA==")) && !handled.TryGetValue(divAttribute, out result))
                    {
                        handled [divAttribute] = true;
                        // Keeps the raw inner HTML of the first content div unchanged.
                        Content = div.InnerHtml;
                    }
                    else if (CrawlHelper.EqualsString(divAttribute, StringHelper.DecodeBase64Unicode("SQBtAGcAMQA=")) && !handled.TryGetValue(divAttribute, out result))
                    {
                        handled [divAttribute] = true;
                        // Every element with the given tag name in the first picture div is passed
                        // to base.AddPicture, in document order.
                        foreach (HtmlElement img in div.GetElementsByTagName(StringHelper.DecodeBase64Unicode("")))
                            base.AddPicture(img);
                    }
                }
            }
        }
    }
}
