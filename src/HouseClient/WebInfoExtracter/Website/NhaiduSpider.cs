/*
 * Crawls a second listing site for rent and sale posts through the same four Spider overrides.
 * GetStartPageUrl sets _rootUrl and fills a query URL with two fixed decoded values and the
 * keyword, all URL-encoded with the inherited _encode. List pages yield one RemindHouseInfo for
 * each heading that holds a usable link. Detail pages fill price, area, house type, address,
 * publish time and contact fields. Sale pages reuse the rent parsing, and only RentInfo and
 * SellInfo are supported for parsing.
 */
using HouseClient;
using Openlab.Utils.Html;
using System;
using System.Collections.Generic;
using System.Web;


namespace HouseClient.WebInfoExtracter.Website
{
  public class NhaiduSpider : Spider
  {
    public NhaiduSpider(string webSiteKey, SpiderType spiderType, string key)
      : base(webSiteKey, spiderType, key)
    {
    }

    static NhaiduSpider()
    {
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

    /// <summary>
    /// Sets _rootUrl, then builds the search URL. Spider types other than RentInfo and SellInfo
    /// return an empty string.
    /// </summary>
    protected override string GetStartPageUrl()
    {
      string url = string.Empty;
            this._rootUrl = TextDecoder.DecodeBase64Unicode("aAB0AHQAcAA6AC8ALwBoAG8AdQBzAGUALgBuAGgAYQBpAGQAdQAuAGMAbwBtAC8A");
      switch (this._context.SpiderType)
      {
        case SpiderType.RentInfo:
                    // The three placeholders take two fixed decoded values and the keyword, each
                    // URL-encoded with _encode. A null or empty keyword leaves the last
                    // placeholder blank.
                    url = string.Format(TextDecoder.DecodeBase64Unicode("aAB0AHQAcAA6AC8ALwBoAG8AdQBzAGUALgBuAGgAYQBpAGQAdQAuAGMAbwBtAC8AbQAuAHAAaABwAD8AbgBhAG0AZQA9AHIAZQBuAHQAaABvAHUAcwBlACYAbQBvAF8AaQBkAGUAbgB0AGkAdAB5AD0AewAwAH0AJgBzAGUAYQByAGMAaABiAHQAbgA9AHsAMQB9ACYAbQBvAF8AcwB1AGIAagBlAGMAdAA9AHsAMgB9AA=="), HttpUtility.UrlEncode(TextDecoder.DecodeBase64Unicode("P2IcTg=="), this._encode), HttpUtility.UrlEncode(TextDecoder.DecodeBase64Unicode("HGQifQ=="), this._encode), string.IsNullOrEmpty(this._keyWord) ? "" : HttpUtility.UrlEncode(this._keyWord, this._encode));
          break;
        case SpiderType.SellInfo:
                    url = string.Format(TextDecoder.DecodeBase64Unicode("aAB0AHQAcAA6AC8ALwBoAG8AdQBzAGUALgBuAGgAYQBpAGQAdQAuAGMAbwBtAC8AbQAuAHAAaABwAD8AbgBhAG0AZQA9AG8AbABkAGgAbwB1AHMAZQAmAG0AbwBfAGkAZABlAG4AdABpAHQAeQA9AHsAMAB9ACYAcwBlAGEAcgBjAGgAYgB0AG4APQB7ADEAfQAmAG0AbwBfAHMAdQBiAGoAZQBjAHQAPQB7ADIAfQA="), HttpUtility.UrlEncode(TextDecoder.DecodeBase64Unicode("P2IcTg=="), this._encode), HttpUtility.UrlEncode(TextDecoder.DecodeBase64Unicode("HGQifQ=="), this._encode), string.IsNullOrEmpty(this._keyWord) ? "" : HttpUtility.UrlEncode(this._keyWord, this._encode));
          break;
      }
      return url;
    }

    /// <summary>
    /// Returns the absolute href of the first anchor whose text equals the decoded marker. An
    /// anchor with extra text around that marker does not match, and with no match the result is
    /// empty.
    /// </summary>
    protected override string GetNextPageUrl()
    {
      string url = string.Empty;
      foreach (HtmlElement element in this._context.PageHtmlDoc.GetElementsByTagName(TextDecoder.DecodeBase64Unicode("YQA=")))
      {
        if (CrawlHelper.EqualsString(element.Text, TextDecoder.DecodeBase64Unicode("C04ATnWY")))
        {
                    url = ToolSet.GetAbsoluteUrl(element.GetAttributeString(TextDecoder.DecodeBase64Unicode("aAByAGUAZgA="), ""), this._rootUrl);
          break;
        }
      }
      return url;
    }

    /// <summary>
    /// Only RentInfo and SellInfo are handled; other types throw ArgumentException.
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
                    // Throws for any spider type without a list parser, including RentHouse and
                    // SellHouse.
                    throw new ArgumentException(string.Format(TextDecoder.DecodeBase64Unicode("VQBuAHMAdQBwAHAAbwByAHQAIAB0AHkAcABlAA=="), this._context.SpiderType));
      }
    }

    /// <summary>
    /// Chooses the parser from the entry's own SpiderType; other types throw a plain Exception.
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
    /// Finds the container by id and adds one entry per heading element inside it, using only the
    /// top anchor of each heading. Headings with no anchor, or whose anchor lacks an href or text,
    /// are skipped. An absent container returns the empty list.
    /// </summary>
    public List<RemindHouseInfo> GetRentResults()
    {
      List<RemindHouseInfo> remindHouseInfoList = new List<RemindHouseInfo>(175);
      HtmlElement container = null;
      if (OpenlabHtmlHelper.TryGetHtmlElement(this._context.PageHtmlDoc, TryGetHEByTagEnum.Id, TextDecoder.DecodeBase64Unicode(""), TextDecoder.DecodeBase64Unicode("YwBhAHQAZQBnAG8AcgB5AFQAYQBiAHMALQAxAA=="), ref container))
      {
        foreach (HtmlElement heading in container.GetElementsByTagName(TextDecoder.DecodeBase64Unicode("aAAzAA==")))
        {
          HtmlElement link = null;
          if (OpenlabHtmlHelper.TryGetTopHtmlElement(heading, TextDecoder.DecodeBase64Unicode("YQA="), ref link))
          {
            string href = link.GetAttributeString(TextDecoder.DecodeBase64Unicode("aAByAGUAZgA="), string.Empty);
            string text = link.Text;
            if (!string.IsNullOrEmpty(href) && !string.IsNullOrEmpty(text))
            {
              RemindHouseInfo remindHouseInfo = new RemindHouseInfo(this._webSiteKey, this._context.SpiderType, HouseDataSubType.None);
              // Links are trimmed and resolved against the _rootUrl set by GetStartPageUrl.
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
    /// Reads publish time and contact fields from the whole HTML, and price, area, house type and
    /// address from a narrowed table section. Each field is set only when its markers are found.
    /// </summary>
    private RemindHouseInfo ParseRentDetail(RemindHouseInfo data, string html)
    {
      // section starts as the full HTML, so the time lookup below searches the whole page.
      string section = html;
      string time = string.Empty;
      if (CrawlHelper.TrySubStringToEdges(section, TextDecoder.DecodeBase64Unicode(""), TextDecoder.DecodeBase64Unicode("c1E="), ref time))
        PerDataExtracter.TryParseTime(time, ref data);
      // If the first table cut fails, a second start marker is tried with the same end marker. The
      // fields that follow are searched in section.
      if (!CrawlHelper.TrySubStringToEdges(html, TextDecoder.DecodeBase64Unicode(""), TextDecoder.DecodeBase64Unicode("PAAvAHQAYQBiAGwAZQA+AA=="), ref section))
        CrawlHelper.TrySubStringToEdges(html, TextDecoder.DecodeBase64Unicode("bwBsAGQAaABvAHUAcwBlAFAAcgBvAHAAZQByAHQAeQAgAHIAbwB3AA=="), TextDecoder.DecodeBase64Unicode("PAAvAHQAYQBiAGwAZQA+AA=="), ref section);
      string price = string.Empty;
      // Both price markers share one end marker. When both match, TryParsePrice runs twice on
      // data, and the later call runs last.
      if (CrawlHelper.TrySubStringToEdges(section, TextDecoder.DecodeBase64Unicode("0ZEa/w=="), TextDecoder.DecodeBase64Unicode("PAAvAHQAZAA+AA=="), ref price))
        PerDataExtracter.TryParsePrice(price, ref data);
      if (CrawlHelper.TrySubStringToEdges(section, TextDecoder.DecodeBase64Unicode("904a/w=="), TextDecoder.DecodeBase64Unicode("PAAvAHQAZAA+AA=="), ref price))
        PerDataExtracter.TryParsePrice(price, ref data);
      string buildArea = string.Empty;
      if (CrawlHelper.TrySubStringToEdges(section, TextDecoder.DecodeBase64Unicode("73ka/w=="), TextDecoder.DecodeBase64Unicode("PAAvAHQAZAA+AA=="), ref buildArea))
        PerDataExtracter.TryParseBuildArea(buildArea, ref data);
      string houseType = string.Empty;
      if (CrawlHelper.TrySubStringToEdges(section, TextDecoder.DecodeBase64Unicode("i1ca/w=="), TextDecoder.DecodeBase64Unicode("PAAvAHQAZAA+AA=="), ref houseType))
        PerDataExtracter.TryParseHouseType(houseType, ref data);
      string city = string.Empty;
      string district = string.Empty;
      string address = string.Empty;
      string fragment = string.Empty;
      // The district text is cleaned of markup and, if it contains the decoded character, cut
      // again up to that character before being used.
      if (CrawlHelper.TrySubStringToEdges(section, TextDecoder.DecodeBase64Unicode("D1w6Uxr/"), TextDecoder.DecodeBase64Unicode("PAAvAHQAZAA+AA=="), ref fragment))
      {
        fragment = CrawlHelper.ClearHTML(fragment);
        if (fragment.Contains(TextDecoder.DecodeBase64Unicode("WwA=")))
          CrawlHelper.TrySubStringToEdges(fragment, "", TextDecoder.DecodeBase64Unicode("WwA="), ref fragment);
        district = fragment;
      }
      // The address is only cleaned of markup. City stays empty when it is passed to
      // TryParseAddress.
      if (CrawlHelper.TrySubStringToEdges(section, TextDecoder.DecodeBase64Unicode("QFca/w=="), TextDecoder.DecodeBase64Unicode("PAAvAHQAZAA+AA=="), ref fragment))
      {
        fragment = CrawlHelper.ClearHTML(fragment);
        address = fragment;
      }
      PerDataExtracter.TryParseAddress(city, district, address, ref data);
      string author = string.Empty;
      // The contact name is taken from the full HTML, and markup plus the five decoded strings in
      // removals are stripped before it is assigned.
      if (CrawlHelper.TrySubStringToEdges(html, TextDecoder.DecodeBase64Unicode("YQB1AHQAaABvAHIATgBhAG0AZQA="), TextDecoder.DecodeBase64Unicode("PAA="), ref author))
      {
        string[] removals = new string[5];
        removals[0] = TextDecoder.DecodeBase64Unicode("IgA=");
        removals[1] = TextDecoder.DecodeBase64Unicode("PgA=");
        removals[2] = TextDecoder.DecodeBase64Unicode("KAA=");
        removals[3] = TextDecoder.DecodeBase64Unicode("P2IcTg==");
        removals[4] = TextDecoder.DecodeBase64Unicode("KQA=");
        data.Contacter = CrawlHelper.ClearHtmlAndStrings(author, removals);
      }
      string telephone = string.Empty;
      // The telephone is looked up in the full HTML, not the narrowed section, and is cleaned of
      // markup.
      if (CrawlHelper.TrySubStringToEdges(html, TextDecoder.DecodeBase64Unicode("VID7fDV13Ysa/w=="), TextDecoder.DecodeBase64Unicode("PAAvAHQAZAA+AA=="), ref telephone))
        data.ContacterTelNO = CrawlHelper.ClearHTML(telephone);
      return data;
    }
  }
}
