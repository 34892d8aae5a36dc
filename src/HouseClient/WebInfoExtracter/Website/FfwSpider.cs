/*
 * Crawls one listing site for rent and sale posts through the four Spider overrides.
 * GetStartPageUrl picks the first list URL from the spider type and keyword, and it also sets
 * _rootUrl, which every later GetAbsoluteUrl call resolves against, so it has to run before list
 * or next-page parsing. GetResultsFromListPage turns anchors on a list page into RemindHouseInfo
 * entries that hold only a URL and a title. GetResultFromDetailPage then fills the remaining
 * fields of an entry from its detail page HTML. Sale pages go through exactly the same list and
 * detail parsing as rent pages.
 */
using HouseClient;
using Openlab.Utils.Html;
using System;
using System.Collections.Generic;
using System.Web;


namespace HouseClient.WebInfoExtracter.Website
{
  public class FfwSpider : Spider
  {
    /// <summary>
    /// Sets _encode from a decoded encoding name. Encoding.GetEncoding throws when that name is not
    /// available, so that failure shows up when the spider is constructed.
    /// </summary>
    public FfwSpider(string webSiteKey, SpiderType spiderType, string key)
      : base(webSiteKey, spiderType, key)
    {
            this._encode = System.Text.Encoding.GetEncoding(TextDecoder.DecodeBase64Unicode("ZwBiADIAMwAxADIA"));
    }

    static FfwSpider()
    {
    }

    /// <summary>
    /// Builds one entry per qualifying anchor inside the matched container, in document order. An
    /// absent container gives an empty list, and the capacity of 175 only presizes the list.
    /// </summary>
    public List<RemindHouseInfo> GetRentResults()
    {
      List<RemindHouseInfo> remindHouseInfoList = new List<RemindHouseInfo>(175);
      // A page whose HTML contains this decoded marker yields no results, and no element lookup is
      // done.
      if (this._context.PageHtmlDoc.HTML.Contains(TextDecoder.DecodeBase64Unicode("")))
        return remindHouseInfoList;
      HtmlElement container = null;
      // Looks up the container by class name, with one decoded value as the tag and one as the
      // class. The element comes back through the ref argument.
      if (OpenlabHtmlHelper.TryGetHtmlElement(this._context.PageHtmlDoc, TryGetHEByTagEnum.ClassName, TextDecoder.DecodeBase64Unicode("ZABpAHYA"), TextDecoder.DecodeBase64Unicode("aQB0AGUAbQBfAGMAbwBuAHQAZQBuAHQA"), ref container))
      {
        foreach (HtmlElement link in container.GetElementsByTagName(TextDecoder.DecodeBase64Unicode("YQA=")))
        {
          // Only anchors whose class attribute contains the decoded value are kept. A missing
          // class attribute is read as an empty string.
          if (CrawlHelper.ContainsString(link.GetAttributeString(TextDecoder.DecodeBase64Unicode("YwBsAGEAcwBzAA=="), string.Empty), TextDecoder.DecodeBase64Unicode("YgBsAHUAZQAyAA==")))
          {
            string href = link.GetAttributeString(TextDecoder.DecodeBase64Unicode("aAByAGUAZgA="), string.Empty);
            string text = link.Text;
            // Anchors lacking either an href or visible text are skipped, so every entry added
            // here has both a URL and a title.
            if (!string.IsNullOrEmpty(href) && !string.IsNullOrEmpty(text))
            {
              RemindHouseInfo remindHouseInfo = new RemindHouseInfo(this._webSiteKey, this._context.SpiderType, HouseDataSubType.None);
              // Relative links are trimmed and resolved against the _rootUrl set by
              // GetStartPageUrl.
              remindHouseInfo.PageURL = ToolSet.GetAbsoluteUrl(href.Trim(), this._rootUrl);
              remindHouseInfo.Title = text.Trim();
              remindHouseInfoList.Add(remindHouseInfo);
            }
          }
        }
      }
      return remindHouseInfoList;
    }

    /// <summary>
    /// Fills price, house type, area, address, publish time and contact fields of data from the
    /// detail HTML. Each field is touched only when its marker pair is found, so a field with no
    /// match keeps whatever data already held.
    /// </summary>
    private RemindHouseInfo ParseRentDetail(RemindHouseInfo data, string html)
    {
      string section = string.Empty;
      // Narrows the search to one block of the page. The price, type, area and address lookups
      // below search only this block, not the whole HTML.
      CrawlHelper.TrySubStringToEdges(html, TextDecoder.DecodeBase64Unicode(""), TextDecoder.DecodeBase64Unicode("IgBzAGgAbwB3AF8AcgAiAA=="), ref section);
      string price = string.Empty;
      // Two different start markers are tried with the same end marker and the same price
      // variable. When both match, TryParsePrice runs twice on data, and the second call runs
      // last.
      if (CrawlHelper.TrySubStringToEdges(section, TextDecoder.DecodeBase64Unicode("0ZEa/w=="), TextDecoder.DecodeBase64Unicode("PAAvAGYAbwBuAHQAPgA="), ref price))
        PerDataExtracter.TryParsePrice(price, ref data);
      if (CrawlHelper.TrySubStringToEdges(section, TextDecoder.DecodeBase64Unicode("904a/w=="), TextDecoder.DecodeBase64Unicode("PAAvAGYAbwBuAHQAPgA="), ref price))
        PerDataExtracter.TryParsePrice(price, ref data);
      string houseType = string.Empty;
      if (CrawlHelper.TrySubStringToEdges(section, TextDecoder.DecodeBase64Unicode("i1ca/w=="), TextDecoder.DecodeBase64Unicode("PAA="), ref houseType))
        PerDataExtracter.TryParseHouseType(houseType, ref data);
      string buildArea = string.Empty;
      if (CrawlHelper.TrySubStringToEdges(section, TextDecoder.DecodeBase64Unicode("73ka/w=="), TextDecoder.DecodeBase64Unicode("PAA="), ref buildArea))
        PerDataExtracter.TryParseBuildArea(buildArea, ref data);
      string city = string.Empty;
      string district = string.Empty;
      string address = string.Empty;
      string fragment = string.Empty;
      // District and address are stripped of markup before use. City is never filled here and
      // reaches TryParseAddress as an empty string.
      if (CrawlHelper.TrySubStringToEdges(section, TextDecoder.DecodeBase64Unicode("OlMa/w=="), TextDecoder.DecodeBase64Unicode("PAAvAGEAPgA="), ref fragment))
        district = CrawlHelper.ClearHTML(fragment);
      if (CrawlHelper.TrySubStringToEdges(section, TextDecoder.DecodeBase64Unicode("QFca/w=="), TextDecoder.DecodeBase64Unicode("PAA="), ref fragment))
        address = CrawlHelper.ClearHTML(fragment);
      PerDataExtracter.TryParseAddress(city, district, address, ref data);
      string navigation = string.Empty;
      // Publish time comes from a navigation block found in the full HTML, which is then narrowed
      // a second time into the same variable.
      if (CrawlHelper.TrySubStringToEdges(html, TextDecoder.DecodeBase64Unicode("IgBzAHUAYgBfAG4AYQB2ACIA"), TextDecoder.DecodeBase64Unicode("PAAvAGQAaQB2AD4A"), ref navigation))
      {
        if (CrawlHelper.TrySubStringToEdges(navigation, TextDecoder.DecodeBase64Unicode("PABzAHAAYQBuAD4A"), TextDecoder.DecodeBase64Unicode("0VMDXg=="), ref navigation))
        {
          // The narrowed text must split on '-' into exactly three parts. For example, text with
          // two hyphens gives three parts and is used, while text with one hyphen gives two parts
          // and is ignored.
          string[] dateParts = navigation.Split(new char[1]{ '-' });
          if (dateParts.Length == 3)
          {
            // The three parts fill a decoded format string, and the result is parsed with
            // DateTime.TryParse under the current culture. If parsing fails, PublishTime is left
            // unchanged.
            string dateText = string.Format(TextDecoder.DecodeBase64Unicode("MgAwAHsAMAB9AC4AewAxAH0ALgB7ADIAfQA="), dateParts[0], dateParts[1], dateParts[2]);
            DateTime dateTime = DateTime.Now;
            if (DateTime.TryParse(dateText, out dateTime))
              data.PublishTime = ToolSet.GetTimeOfAccurateMinute(dateTime);
          }
        }
      }
      // The contact block is searched in the full HTML and reuses the section variable. Contact
      // name and telephone are then looked up inside it.
      CrawlHelper.TrySubStringToEdges(html, TextDecoder.DecodeBase64Unicode("IgBqAGoAcgAgAGYAZAAiAA=="), TextDecoder.DecodeBase64Unicode("PAAvAGQAaQB2AD4A"), ref section);
      string contacter = string.Empty;
      // Contact name and telephone share one end marker, and each is cleaned of markup before it
      // is assigned.
      if (CrawlHelper.TrySubStringToEdges(section, TextDecoder.DecodeBase64Unicode("HE4a/w=="), TextDecoder.DecodeBase64Unicode("PAAvAGwAaQA+AA=="), ref contacter))
        data.Contacter = CrawlHelper.ClearHTML(contacter);
      string telephone = string.Empty;
      if (CrawlHelper.TrySubStringToEdges(section, TextDecoder.DecodeBase64Unicode("Omca/w=="), TextDecoder.DecodeBase64Unicode("PAAvAGwAaQA+AA=="), ref telephone))
        data.ContacterTelNO = CrawlHelper.ClearHTML(telephone);
      return data;
    }

    /// <summary>
    /// Sets _rootUrl first, then builds the start URL for the current spider type. Any type not
    /// listed returns an empty string.
    /// </summary>
    protected override string GetStartPageUrl()
    {
      string url = string.Empty;
            this._rootUrl = TextDecoder.DecodeBase64Unicode("aAB0AHQAcAA6AC8ALwAyAHMALgBmAGYAdwAuAGMAbwBtAC4AYwBuAA==");
      switch (this._context.SpiderType)
      {
        case SpiderType.RentInfo:
                    // A non-empty keyword is URL-encoded and appended after a decoded prefix into
                    // the single placeholder. HttpUtility.UrlEncode without an encoding uses
                    // UTF-8. A null or empty keyword fills the placeholder with nothing.
                    url = string.Format(TextDecoder.DecodeBase64Unicode("aAB0AHQAcAA6AC8ALwAyAHMALgBmAGYAdwAuAGMAbwBtAC4AYwBuAC8AcwAvAGQAMQA5ADMALQB0ADEALQBpADEAewAwAH0ALwA="), string.IsNullOrEmpty(this._keyWord) ? "" : TextDecoder.DecodeBase64Unicode("LQB3AA==") + HttpUtility.UrlEncode(this._keyWord));
          break;
        case SpiderType.SellInfo:
                    url = string.Format(TextDecoder.DecodeBase64Unicode("aAB0AHQAcAA6AC8ALwAyAHMALgBmAGYAdwAuAGMAbwBtAC4AYwBuAC8AcwAvAGQAMQA5ADMALQB0ADIALQBpADEAewAwAH0ALwA="), string.IsNullOrEmpty(this._keyWord) ? "" : TextDecoder.DecodeBase64Unicode("LQB3AA==") + HttpUtility.UrlEncode(this._keyWord));
          break;
        case SpiderType.RentHouse:
                    // The RentHouse and SellHouse URLs are fixed and ignore the keyword.
                    url = TextDecoder.DecodeBase64Unicode("aAB0AHQAcAA6AC8ALwAyAHMALgBmAGYAdwAuAGMAbwBtAC4AYwBuAC8AcQBpAHUALwBsAGkAcwB0AC4AcABoAHAAPwBkAG8AbQBhAGkAbgA9ADEAOQAzACYAcQA9AHoAJgBxADEAPQAxAA==");
          break;
        case SpiderType.SellHouse:
                    url = TextDecoder.DecodeBase64Unicode("aAB0AHQAcAA6AC8ALwAyAHMALgBmAGYAdwAuAGMAbwBtAC4AYwBuAC8AMQA5ADMALwA0AC8A");
          break;
      }
      return url;
    }

    /// <summary>
    /// Returns the absolute href of the first anchor whose text contains the decoded marker and
    /// stops at that match. If no anchor matches, the result is an empty string.
    /// </summary>
    protected override string GetNextPageUrl()
    {
      string url = string.Empty;
      foreach (HtmlElement element in this._context.PageHtmlDoc.GetElementsByTagName(TextDecoder.DecodeBase64Unicode("YQA=")))
      {
        if (CrawlHelper.ContainsString(element.Text, TextDecoder.DecodeBase64Unicode("C04ATnWY")))
        {
                    url = ToolSet.GetAbsoluteUrl(element.GetAttributeString(TextDecoder.DecodeBase64Unicode("aAByAGUAZgA="), ""), this._rootUrl);
          break;
        }
      }
      return url;
    }

    /// <summary>
    /// Dispatches on the context's spider type. Only RentInfo and SellInfo are handled; every other
    /// type throws ArgumentException, including RentHouse and SellHouse, for which GetStartPageUrl
    /// still builds URLs.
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
                    throw new ArgumentException(string.Format(TextDecoder.DecodeBase64Unicode("VQBuAHMAdQBwAHAAbwByAHQAIAB0AHkAcABlAA=="), this._context.SpiderType));
      }
    }

    /// <summary>
    /// Dispatches on the entry's own SpiderType rather than the context's. Unsupported types throw
    /// a plain Exception.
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
