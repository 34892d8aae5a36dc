/*
 * Crawls a third listing site whose root URL comes from a static area-to-URL table.
 * GetStartPageUrl builds the rent or sale search URL from the keyword, then sets _rootUrl by
 * looking up the current user's city, which throws when that city is not a key. SupportArea lets
 * callers test the city first. List pages give one RemindHouseInfo per list element. Detail pages
 * fill fields with direct float and DateTime parsing rather than PerDataExtracter, and sale pages
 * reuse the rent parsing.
 */
using HouseClient;
using Openlab.Utils;
using Openlab.Utils.Html;
using System;
using System.Collections.Generic;


namespace HouseClient.WebInfoExtracter.Website
{
  public class XmhouseSpider : Spider
  {
    /// <summary>
    /// Maps an area name to a root URL. The static constructor fills it, and the rest of the class
    /// only reads it.
    /// </summary>
    private static Dictionary<string, string> AreaRootUrls;

    static XmhouseSpider()
    {
            XmhouseSpider.AreaRootUrls = new Dictionary<string, string>();
            // Holds a single entry, so SupportArea returns true for exactly one key.
            XmhouseSpider.AreaRootUrls.Add(TextDecoder.DecodeBase64Unicode("plPolQ=="), TextDecoder.DecodeBase64Unicode(""));
    }

    public XmhouseSpider(string webSiteKey, SpiderType spiderType, string key)
      : base(webSiteKey, spiderType, key)
    {
    }

    /// <summary>
    /// Adds one entry per list element in the container and uses only its first anchor because of
    /// the break. Href and title are not checked for emptiness here, so an entry may have an empty
    /// title.
    /// </summary>
    public List<RemindHouseInfo> GetRentResults()
    {
      List<RemindHouseInfo> remindHouseInfoList = new List<RemindHouseInfo>(175);
      HtmlElement container = null;
      if (OpenlabHtmlHelper.TryGetHtmlElement(this._context.PageHtmlDoc, TryGetHEByTagEnum.ClassName, TextDecoder.DecodeBase64Unicode("ZABpAHYA"), TextDecoder.DecodeBase64Unicode("bABpAHMAdABIAGEAdgBlAFAAaQBjACAAYQBWAGkAcwBpAHQAZQBkAA=="), ref container))
      {
        foreach (HtmlElement list in container.GetElementsByTagName(TextDecoder.DecodeBase64Unicode("ZABsAA==")))
        {
          foreach (HtmlElement link in list.GetElementsByTagName(TextDecoder.DecodeBase64Unicode("YQA=")))
          {
            string href = link.GetAttributeString(TextDecoder.DecodeBase64Unicode("aAByAGUAZgA="), string.Empty);
            // The title comes from an attribute rather than the anchor text. A missing attribute
            // gives an empty title.
            string text = link.GetAttributeString(TextDecoder.DecodeBase64Unicode(""), string.Empty);
            RemindHouseInfo remindHouseInfo = new RemindHouseInfo(this._webSiteKey, this._context.SpiderType, HouseDataSubType.None);
            remindHouseInfo.PageURL = ToolSet.GetAbsoluteUrl(href.Trim(), this._rootUrl);
            remindHouseInfo.Title = text.Trim();
            remindHouseInfoList.Add(remindHouseInfo);
            break;
          }
        }
      }
      return remindHouseInfoList;
    }

    /// <summary>
    /// Parses detail fields from the full HTML. Each field is written only when its markers are
    /// found and, for numbers and dates, only when parsing succeeds, so other fields keep their
    /// earlier values.
    /// </summary>
    private RemindHouseInfo ParseRentDetail(RemindHouseInfo data, string html)
    {
      string priceText = string.Empty;
      float price;
      // Two end markers are tried after the same start marker. When both cuts parse as numbers,
      // Price ends up holding the second one, and float.TryParse follows the current culture's
      // number format.
      if (CrawlHelper.TrySubStringToEdges(html, TextDecoder.DecodeBase64Unicode("PGga/w=="), TextDecoder.DecodeBase64Unicode("Q1E="), ref priceText))
      {
        priceText = CrawlHelper.ClearHTML(priceText);
        price = 0.0f;
        if (float.TryParse(priceText, out price))
          data.Price = price;
      }
      if (CrawlHelper.TrySubStringToEdges(html, TextDecoder.DecodeBase64Unicode("PGga/w=="), TextDecoder.DecodeBase64Unicode("B04="), ref priceText))
      {
        priceText = CrawlHelper.ClearHTML(priceText);
        price = 0.0f;
        if (float.TryParse(priceText, out price))
          data.Price = price;
      }
      string areaText = string.Empty;
      float buildArea;
      // The area text is parsed without markup removal, so any leftover tag makes TryParse fail
      // and leaves BuildArea unchanged.
      if (CrawlHelper.TrySubStringToEdges(html, TextDecoder.DecodeBase64Unicode("YpfveRr/"), TextDecoder.DecodeBase64Unicode("KAA="), ref areaText))
      {
        buildArea = 0.0f;
        if (float.TryParse(areaText, out buildArea))
          data.BuildArea = buildArea;
      }
      string district = string.Empty;
      if (CrawlHelper.TrySubStringToEdges(html, TextDecoder.DecodeBase64Unicode("OlMa/w=="), TextDecoder.DecodeBase64Unicode(""), ref district))
        district = CrawlHelper.ClearHTML(district);
      string address = string.Empty;
      if (CrawlHelper.TrySubStringToEdges(html, TextDecoder.DecodeBase64Unicode("QFca/w=="), TextDecoder.DecodeBase64Unicode(""), ref address))
        address = CrawlHelper.ClearHTML(address);
      // Address is always overwritten, even when both parts are empty. It becomes district, a
      // decoded separator and address joined in that order.
      data.Address = string.Concat(district, TextDecoder.DecodeBase64Unicode("IAA="), address);
      string houseType = string.Empty;
      if (CrawlHelper.TrySubStringToEdges(html, TextDecoder.DecodeBase64Unicode("A15AXBr/"), TextDecoder.DecodeBase64Unicode(""), ref houseType))
      {
        houseType = CrawlHelper.ClearHTML(houseType);
        // The cleaned text goes straight into the HouseType constructor.
        data.HouseType = new HouseType(houseType);
      }
      string timeText = string.Empty;
      if (CrawlHelper.TrySubStringToEdges(html, TextDecoder.DecodeBase64Unicode(""), TextDecoder.DecodeBase64Unicode("KAA="), ref timeText))
      {
        // publishTime starts from the current value, but data.PublishTime is assigned only when
        // TryParse succeeds.
        DateTime publishTime = data.PublishTime;
        if (DateTime.TryParse(timeText, out publishTime))
          data.PublishTime = publishTime;
      }
      string contactSection = string.Empty;
      // Telephone and contact name are searched only inside this contact block.
      if (CrawlHelper.TrySubStringToEdges(html, TextDecoder.DecodeBase64Unicode("IgBDAG8AbgB0AGEAYwB0AFQAZQBsACIA"), TextDecoder.DecodeBase64Unicode("PAAvAGQAZAA+AA=="), ref contactSection))
      {
        string telephone = string.Empty;
        if (CrawlHelper.TrySubStringToEdges(contactSection, string.Empty, TextDecoder.DecodeBase64Unicode(""), ref telephone))
        {
          telephone = CrawlHelper.ClearHTML(telephone);
          string[] removals = new string[1]{ TextDecoder.DecodeBase64Unicode("PgA=") };
          // After markup removal, the decoded string in removals is stripped and the result is
          // trimmed.
          telephone = CrawlHelper.ClearStrings(telephone, removals);
          data.ContacterTelNO = telephone.Trim();
        }
        string contacter = string.Empty;
        if (CrawlHelper.TrySubStringToEdges(contactSection, TextDecoder.DecodeBase64Unicode(""), TextDecoder.DecodeBase64Unicode("PAAvAHMAdAByAG8AbgBnAD4A"), ref contacter))
        {
          // The contact name is narrowed a second time into the same variable and assigned without
          // markup removal.
          if (CrawlHelper.TrySubStringToEdges(contacter, TextDecoder.DecodeBase64Unicode("PgA="), string.Empty, ref contacter))
            data.Contacter = contacter;
        }
      }
      return data;
    }

    /// <summary>
    /// Reports whether AreaRootUrls has the area as a key. GetStartPageUrl needs the current user's
    /// city to pass this test.
    /// </summary>
    public static bool SupportArea(string area)
    {
      return XmhouseSpider.AreaRootUrls.ContainsKey(area);
    }

    /// <summary>
    /// Builds the URL first, then sets _rootUrl. Other spider types leave the URL empty but still
    /// perform the city lookup.
    /// </summary>
    protected override string GetStartPageUrl()
    {
      string url = string.Empty;
      switch (this._context.SpiderType)
      {
        case SpiderType.RentInfo:
                    // The keyword is URL-encoded with _encode into the single placeholder.
                    url = string.Format(TextDecoder.DecodeBase64Unicode("aAB0AHQAcAA6AC8ALwBlAHMAZgAuAHgAbQBoAG8AdQBzAGUALgBjAG8AbQAvAHIAZQBuAHQALwB0ADEALwBsAC8AYgAvAHUAMgAvAHAALQAvAGEALQAvAGQALwBmADEALwBvADAALwBlADEAMgAvAHkAMQA2AC8AawB7ADAAfQAvAG0AMQAvADEALgBoAHQAbQBsAA=="), System.Web.HttpUtility.UrlEncode(this._keyWord, this._encode));
          break;
        case SpiderType.SellInfo:
                    url = string.Format(TextDecoder.DecodeBase64Unicode(""), System.Web.HttpUtility.UrlEncode(this._keyWord, this._encode));
          break;
      }
      // The dictionary indexer throws KeyNotFoundException when the current user's city is not a
      // key.
      this._rootUrl = XmhouseSpider.AreaRootUrls[HouseGlobal.CurrentUser.City];
      return url;
    }

    protected override string GetNextPageUrl()
    {
      string url = string.Empty;
      foreach (HtmlElement element in this._context.PageHtmlDoc.GetElementsByTagName(TextDecoder.DecodeBase64Unicode("YQA=")))
      {
        // Matches only an anchor whose text equals the decoded marker. The first match ends the
        // loop, and no match leaves the URL empty.
        if (CrawlHelper.EqualsString(element.Text, TextDecoder.DecodeBase64Unicode("C04ATnWY")))
        {
                    url = ToolSet.GetAbsoluteUrl(element.GetAttributeString(TextDecoder.DecodeBase64Unicode("aAByAGUAZgA="), ""), this._rootUrl);
          break;
        }
      }
      return url;
    }

    /// <summary>
    /// Unsupported types throw a plain Exception here, not ArgumentException.
    /// </summary>
    protected override List<RemindHouseInfo> GetResultsFromListPage()
    {
      switch (this._context.SpiderType)
      {
        case SpiderType.RentInfo:
          return this.GetRentResults();
        case SpiderType.SellInfo:
          return this.GetSellResults();
        default:
                    throw new Exception(string.Format(TextDecoder.DecodeBase64Unicode("VQBuAHMAdQBwAHAAbwByAHQAIAB0AHkAcABlAA=="), this._context.SpiderType));
      }
    }

    /// <summary>
    /// Chooses the parser from the entry's own SpiderType.
    /// </summary>
    protected override RemindHouseInfo GetResultFromDetailPage(RemindHouseInfo data, string html)
    {
      switch (data.SpiderType)
      {
        case SpiderType.RentInfo:
          return this.ParseRentDetail(data, html);
        case SpiderType.SellInfo:
          return this.ParseSellDetail(data, html);
        default:
                    throw new Exception(string.Format(TextDecoder.DecodeBase64Unicode("VQBuAHMAdQBwAHAAbwByAHQAIAB0AHkAcABlAA=="), data.SpiderType));
      }
    }

    /// <summary>
    /// Sale list pages are parsed exactly like rent list pages.
    /// </summary>
    public List<RemindHouseInfo> GetSellResults()
    {
      return this.GetRentResults();
    }

    /// <summary>
    /// Sale detail pages are parsed exactly like rent detail pages.
    /// </summary>
    private RemindHouseInfo ParseSellDetail(RemindHouseInfo data, string html)
    {
      return this.ParseRentDetail(data, html);
    }
  }
}
