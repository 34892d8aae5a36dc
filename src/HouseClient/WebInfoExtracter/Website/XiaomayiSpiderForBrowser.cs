/*
 * Scrapes house listings from one website in two ways. XiaomayiSpider supplies page URLs to the
 * Spider base from the context's page number. It turns list-page table rows into RemindHouseInfo
 * records and then fills date, contact, area and price from each detail page, choosing rent or
 * sell handling by SpiderType. XiaomayiSpiderForBrowser instead reads a page already loaded in a
 * WinForms WebBrowser, picks rent or sell from markers in the body, and writes the fields onto
 * itself. Both cut fields out of raw HTML with CrawlHelper marker searches, and most fields keep
 * their earlier values when a search finds nothing.
 */
namespace HouseClient.WebInfoExtracter.Website {
    /// <summary>
    /// Every override branches on SpiderType; a value that is neither rent nor sell makes the list
    /// and detail overrides throw.
    /// </summary>
    public class XiaomayiSpider : Spider {
        public XiaomayiSpider(string webSiteKey, SpiderType spiderType, string key)
            : base(webSiteKey, spiderType, key) {
            // Page text is decoded with this named encoding; XiaomayiSpiderForBrowser reads its
            // stream with the same encoding literal, so the two must change together.
            _encode = System.Text.Encoding.GetEncoding(StringCodec.DecodeBase64Text("ZwBiADIAMwAxADIA"));
        }
        protected override string GetStartPageUrl() {
            // The list parsers resolve each row's detail link against _rootUrl, and this is the
            // only place it is assigned.
            _rootUrl = StringCodec.DecodeBase64Text("");
            return GetPageUrl();
        }
        protected override string GetNextPageUrl() {
            // The next URL is built the same way as the first because paging state lives in
            // _context.PageNO, which this class never changes.
            return GetPageUrl();
        }
        /// <summary>获取网页抓取网址</summary>
        /// <returns>抓取网址</returns>
        private string GetPageUrl() {
            // Stays empty when SpiderType is neither rent nor sell.
            string url = string.Empty;
            switch (_context.SpiderType) {
                case HouseClient.SpiderType.GetRentUrl:
                    // The page number placed in the URL is PageNO + 1, so PageNO 0 yields page 1
                    // and PageNO 4 yields page 5.
                    url = string.Format(StringCodec.DecodeBase64Text("aAB0AHQAcAA6AC8ALwB3AHcAdwAuAHgAaQBhAG8AbQBhAHkAaQAuAG4AZQB0AC8AdABoAHIAZQBhAGQALgBwAGgAcAA/AGYAaQBkAD0AMQAwADMAJgBtAG8AZABlAGwAaQBkAD0AMQAmAHAAYQBnAGUAPQB7ADAAfQA="), _context.PageNO + 1);
                    break;
                case HouseClient.SpiderType.GetSellUrl:
                    // Sell listings use their own URL template with the same PageNO + 1 numbering.
                    url = string.Format(StringCodec.DecodeBase64Text(""), _context.PageNO + 1);
                    break;
            }
            return url;
        }
        /// <summary>从列表页搜索数据</summary>
        protected override System.Collections.Generic.List<RemindHouseInfo> GetResultsFromListPage() {
            switch (_context.SpiderType) {
                case HouseClient.SpiderType.GetRentUrl:
                    return GetRentResults();
                case HouseClient.SpiderType.GetSellUrl:
                    return GetSellResults();
                default:
                    // The unhandled SpiderType is passed as the argument of the message template.
                    throw new System.Exception(string.Format(StringCodec.DecodeBase64Text("VQBuAHMAdQBwAHAAbwByAHQAIAB0AHkAcABlAA=="), _context.SpiderType));
            }
        }
        /// <summary>从详细页搜索数据</summary>
        protected override RemindHouseInfo GetResultFromDetailPage(RemindHouseInfo data, string html) {
            // Dispatch uses the record's own SpiderType, set when the list parser created it, not
            // the context's.
            switch (data.SpiderType) {
                case HouseClient.SpiderType.GetRentUrl:
                    return GetRentDetail(data, html);
                case HouseClient.SpiderType.GetSellUrl:
                    return GetSellDetail(data, html);
                default:
                    throw new System.Exception(string.Format(StringCodec.DecodeBase64Text("VQBuAHMAdQBwAHAAbwByAHQAIAB0AHkAcABlAA=="), data.SpiderType));
            }
        }
        /// <summary>从列表页搜索‘租房数据’</summary>
        public System.Collections.Generic.List<RemindHouseInfo> GetRentResults() {
            System.Collections.Generic.List<RemindHouseInfo> results = new System.Collections.Generic.List<RemindHouseInfo>();
            // Rows are every tr under the table element found by a fixed id; a failure in this
            // lookup happens outside the per-row try and reaches the caller.
            System.Collections.Generic.List<Openlab.Utils.Html.HtmlElement> rows = _context.PageHtmlDoc.GetElementById(StringCodec.DecodeBase64Text("dABoAHIAZQBhAGQAbABpAHMAdAA=")).GetElementsByTagName(StringCodec.DecodeBase64Text("dAByAA=="));
            foreach (Openlab.Utils.Html.HtmlElement trElement in rows) {
                // Each row is parsed inside its own try, so a malformed row is logged and dropped
                // while the remaining rows are still read.
                try {
                    // Rows that lack the marker text produce no record.
                    if (!CrawlHelper.ContainsString(trElement.HTML, StringCodec.DecodeBase64Text("")))
                        continue;
                    // The sub-type is always None for records from this site.
                    RemindHouseInfo retData = new RemindHouseInfo(WebSiteKey, _context.SpiderType, HouseDataSubType.None);
                    // cellNo is incremented before the switch, so the first td is cell 1; cells 1
                    // and 5 are ignored, and a row with fewer than 7 cells leaves its later fields
                    // unset.
                    int cellNo = 0;
                    System.Collections.Generic.List<Openlab.Utils.Html.HtmlElement> tdElementList = trElement.GetElementsByTagName(StringCodec.DecodeBase64Text(""));
                    foreach (Openlab.Utils.Html.HtmlElement tdElement in tdElementList) {
                        cellNo++;
                        switch (cellNo) {
                            case 1:
                                break;
                            case 2:
                                string detailurl = string.Empty;
                                // The return value is ignored, so PageURL and Title are set
                                // whether or not the cut succeeded.
                                CrawlHelper.TrySubStringToEdges(tdElement.HTML, StringCodec.DecodeBase64Text(""), StringCodec.DecodeBase64Text("IgA="), ref detailurl);
                                retData.PageURL = ToolSet.GetAbsoluteUrl(detailurl, _rootUrl);
                                retData.Title = tdElement.Text;
                                break;
                            case 3:
                                retData.Address = tdElement.Text;
                                break;
                            case 4:
                                HouseType type = new HouseType();
                                // Layout text goes through HouseType.ParseSouFun; rent rows carry
                                // it in cell 4, sell rows in cell 5.
                                type.ParseSouFun(tdElement.Text);
                                retData.HouseType = type;
                                break;
                            case 5:
                                break;
                            case 6:
                                float price = 0f;
                                // A price that does not parse ends as 0, because float.TryParse
                                // writes 0 on failure.
                                float.TryParse(tdElement.Text, out price);
                                retData.Price = price;
                                break;
                            case 7:
                                System.DateTime time = System.DateTime.Now;
                                // TryParse writes DateTime.MinValue on failure, so the current
                                // time is put back as the fallback publish time.
                                if (!System.DateTime.TryParse(tdElement.Text, out time)) {
                                    time = System.DateTime.Now;
                                }
                                retData.PublishTime = time;
                                break;
                        }
                    }
                    // The record is added even when cells were missing, with those fields at their
                    // defaults.
                    results.Add(retData);
                }
                catch (System.Exception ex) {
                    // The log entry carries the whole page HTML, not just the failing row.
                    RemindLogManager.ErrorFormat(ex, StringCodec.DecodeBase64Text("aAB0AG0AbAA6AA0ACgB7ADAAfQA="), _context.PageHtmlDoc.HTML);
                }
            }
            return results;
        }
        /// <summary>从详细页搜索‘租房数据’</summary>
        public RemindHouseInfo GetRentDetail(RemindHouseInfo data, string html) {
            string publishTime = string.Empty;
            // The publish date is looked for just before a fixed marker in the raw detail HTML.
            int timeIndex = html.IndexOf(StringCodec.DecodeBase64Text("0VNoiI5OOgA="));
            // Takes at most 40 characters ending right before the marker: index 100 gives
            // Substring(60, 40), characters 60 to 99; index 25 gives Substring(0, 25). A missing
            // marker gives an empty string.
            publishTime = timeIndex < 0 ? string.Empty : html.Substring(System.Math.Max(timeIndex - 40, 0), System.Math.Min(timeIndex, 40));
            // publishTime is both the source and the ref target, so a successful cut replaces the
            // 40-character window with the narrowed text.
            if (CrawlHelper.TrySubStringToEdges(publishTime, StringCodec.DecodeBase64Text(""), StringCodec.DecodeBase64Text("IgA="), ref publishTime)) {
                System.DateTime time = System.DateTime.Now;
                // On a failed parse, data.PublishTime keeps the value set by the list parser.
                if (System.DateTime.TryParse(publishTime, out time)) {
                    data.PublishTime = time;
                }
            }
            string detailAreaHtml = string.Empty;
            // The contact fields are searched only inside this block, which ends at a fixed
            // closing marker; the cut's return value is ignored.
            CrawlHelper.TrySubStringToEdges(html, StringCodec.DecodeBase64Text(""), StringCodec.DecodeBase64Text("PAAvAHUAbAA+AA=="), ref detailAreaHtml);
            string customer = string.Empty;
            if (CrawlHelper.TrySubStringToEdges(detailAreaHtml, StringCodec.DecodeBase64Text(""), StringCodec.DecodeBase64Text("PAAvAGwAaQA+AA=="), ref customer)) {
                // Contacter is overwritten only when the cut succeeds, after trimming and
                // ClearHTML.
                data.Contacter = CrawlHelper.ClearHTML(customer.Trim());
            }
            string customerTel = string.Empty;
            // The telephone text runs up to a different end marker from the one used for the name.
            if (CrawlHelper.TrySubStringToEdges(detailAreaHtml, StringCodec.DecodeBase64Text(""), StringCodec.DecodeBase64Text("JgA="), ref customerTel)) {
                data.ContacterTelNO = CrawlHelper.ClearHTML(customerTel.Trim());
            }
            return data;
        }
        /// <summary>从列表页搜索‘二手房数据’</summary>
        public System.Collections.Generic.List<RemindHouseInfo> GetSellResults() {
            System.Collections.Generic.List<RemindHouseInfo> results = new System.Collections.Generic.List<RemindHouseInfo>();
            // Uses the same table, row lookup and row filter as GetRentResults; only the columns
            // read differ.
            System.Collections.Generic.List<Openlab.Utils.Html.HtmlElement> rows = _context.PageHtmlDoc.GetElementById(StringCodec.DecodeBase64Text("dABoAHIAZQBhAGQAbABpAHMAdAA=")).GetElementsByTagName(StringCodec.DecodeBase64Text("dAByAA=="));
            foreach (Openlab.Utils.Html.HtmlElement trElement in rows) {
                try {
                    if (!CrawlHelper.ContainsString(trElement.HTML, StringCodec.DecodeBase64Text("")))
                        continue;
                    RemindHouseInfo retData = new RemindHouseInfo(WebSiteKey, _context.SpiderType, HouseDataSubType.None);
                    int cellNo = 0;
                    System.Collections.Generic.List<Openlab.Utils.Html.HtmlElement> tdElementList = trElement.GetElementsByTagName(StringCodec.DecodeBase64Text(""));
                    foreach (Openlab.Utils.Html.HtmlElement tdElement in tdElementList) {
                        cellNo++;
                        // Sell rows ignore cells 1, 4 and 6, read the layout from cell 5 and take
                        // no price here; GetSellDetail supplies the price.
                        switch (cellNo) {
                            case 1:
                                break;
                            case 2:
                                string detailurl = string.Empty;
                                CrawlHelper.TrySubStringToEdges(tdElement.HTML, StringCodec.DecodeBase64Text(""), StringCodec.DecodeBase64Text("IgA="), ref detailurl);
                                retData.PageURL = ToolSet.GetAbsoluteUrl(detailurl, _rootUrl);
                                retData.Title = tdElement.Text;
                                break;
                            case 3:
                                retData.Address = tdElement.Text;
                                break;
                            case 4:
                                break;
                            case 5:
                                HouseType type = new HouseType();
                                type.ParseSouFun(tdElement.Text);
                                retData.HouseType = type;
                                break;
                            case 6:
                                break;
                            case 7:
                                // Same fallback to the current time as in the rent list parser.
                                System.DateTime time = System.DateTime.Now;
                                if (!System.DateTime.TryParse(tdElement.Text, out time)) {
                                    time = System.DateTime.Now;
                                }
                                retData.PublishTime = time;
                                break;
                        }
                    }
                    results.Add(retData);
                }
                catch (System.Exception ex) {
                    // Same per-row logging as GetRentResults.
                    RemindLogManager.ErrorFormat(ex, StringCodec.DecodeBase64Text("aAB0AG0AbAA6AA0ACgB7ADAAfQA="), _context.PageHtmlDoc.HTML);
                }
            }
            return results;
        }
        /// <summary>从详细页搜索二手房数据</summary>
        public RemindHouseInfo GetSellDetail(RemindHouseInfo data, string html) {
            string publishTime = string.Empty;
            // Publish-time extraction mirrors GetRentDetail, including the 40-character window
            // before the marker.
            int timeIndex = html.IndexOf(StringCodec.DecodeBase64Text("0VNoiI5OOgA="));
            publishTime = timeIndex < 0 ? string.Empty : html.Substring(System.Math.Max(timeIndex - 40, 0), System.Math.Min(timeIndex, 40));
            if (CrawlHelper.TrySubStringToEdges(publishTime, StringCodec.DecodeBase64Text(""), StringCodec.DecodeBase64Text("IgA="), ref publishTime)) {
                System.DateTime time = System.DateTime.Now;
                if (System.DateTime.TryParse(publishTime, out time)) {
                    data.PublishTime = time;
                }
            }
            string detailAreaHtml = string.Empty;
            CrawlHelper.TrySubStringToEdges(html, StringCodec.DecodeBase64Text(""), StringCodec.DecodeBase64Text("PAAvAHUAbAA+AA=="), ref detailAreaHtml);
            string roomArea = string.Empty;
            // Area has its own start marker; a value that does not parse leaves BuildArea
            // unchanged, whereas the browser path writes 0.
            if (CrawlHelper.TrySubStringToEdges(detailAreaHtml, StringCodec.DecodeBase64Text("YpfveRr/"), StringCodec.DecodeBase64Text("PAAvAGwAaQA+AA=="), ref roomArea)) {
                roomArea = CrawlHelper.ClearHTML(roomArea.Trim());
                float result = 0f;
                if (float.TryParse(roomArea, out result)) {
                    data.BuildArea = result;
                }
            }
            string price = string.Empty;
            // The price is cut from the detail block and replaces the record's Price only when it
            // parses as a float.
            if (CrawlHelper.TrySubStringToEdges(detailAreaHtml, StringCodec.DecodeBase64Text(""), StringCodec.DecodeBase64Text("PAAvAGwAaQA+AA=="), ref price)) {
                price = CrawlHelper.ClearHTML(price.Trim());
                float result = 0f;
                if (float.TryParse(price, out result)) {
                    data.Price = result;
                }
            }
            string customer = string.Empty;
            // Contacter is taken from the same detail block and is set only when the cut succeeds.
            if (CrawlHelper.TrySubStringToEdges(detailAreaHtml, StringCodec.DecodeBase64Text(""), StringCodec.DecodeBase64Text("PAAvAGwAaQA+AA=="), ref customer)) {
                data.Contacter = CrawlHelper.ClearHTML(customer.Trim());
            }
            string customerTel = string.Empty;
            // Unlike the name, the telephone is searched in the full page html, not only in the
            // detail block.
            if (CrawlHelper.TrySubStringToEdges(html, StringCodec.DecodeBase64Text(""), StringCodec.DecodeBase64Text("JgA="), ref customerTel)) {
                data.ContacterTelNO = CrawlHelper.ClearHTML(customerTel.Trim());
            }
            return data;
        }
    }
    /// <summary>
    /// Extracts one listing from a page already shown in a WebBrowser and stores its fields on this
    /// HouseData instance instead of returning records.
    /// </summary>
    public class XiaomayiSpiderForBrowser : HouseData {
        #region 私有变量
        /// <summary>
        /// Set by ExtractFromBrowser; GetTitle and GetContent read the live document through it, so
        /// extraction must run before them.
        /// </summary>
        private System.Windows.Forms.WebBrowser webBrowser;
        /// <summary>
        /// Raw page text read from DocumentStream; the detail block is cut from it.
        /// </summary>
        private string html;
        #endregion
        #region 从浏览器里获取房屋信息
        /// <summary>从浏览器里获取出售数据</summary>
        public override void GetSellData(System.Windows.Forms.WebBrowser browser) {
            // The sell and rent entry points do the same thing: the page content, not the method
            // called, decides which parser runs.
            ExtractFromBrowser(browser);
        }
        /// <summary>从浏览器里获取出租数据</summary>
        public override void GetRentData(System.Windows.Forms.WebBrowser browser) {
            ExtractFromBrowser(browser);
        }
        private void ExtractFromBrowser(System.Windows.Forms.WebBrowser browser) {
            webBrowser = browser;
            // The raw stream is decoded with an explicit encoding so that marker searches run on
            // the page's own markup rather than on the browser's parsed DOM.
            using (System.IO.StreamReader reader = new System.IO.StreamReader(webBrowser.DocumentStream, System.Text.Encoding.GetEncoding(StringCodec.DecodeBase64Text("ZwBiADIAMwAxADIA")))) {
                html = reader.ReadToEnd();
            }
            // Either marker in the body's inner HTML marks the page as rent; every other page is
            // parsed as sell.
            if (browser.Document.Body.InnerHtml.Contains(StringCodec.DecodeBase64Text("")) || browser.Document.Body.InnerHtml.Contains(StringCodec.DecodeBase64Text("")))
                GetRentHouseInfo();
            else
                GetSellHouseInfo();
        }
        private void GetRentHouseInfo() {
            // DataType is set before any field is read, so it is correct even when every cut below
            // finds nothing.
            this.DataType = HouseDataType.Rent;
            string details = string.Empty;
            // All rent fields below are searched within this one block; the cut's return value is
            // ignored.
            CrawlHelper.TrySubStringToEdges(html, StringCodec.DecodeBase64Text(""), StringCodec.DecodeBase64Text("PAAvAHUAbAA+AA=="), ref details);
            this.GetTitle(details);
            this.GetAddress(details);
            this.GetHouseType(details);
            this.GetFloor(details);
            this.GetFitment(details);
            this.GetArea(details);
            this.GetHouseage(details);
            this.GetPrice(details);
            this.GetCustomer(details);
            this.GetCustomerTel(details);
            this.GetContent(details);
        }
        private void GetSellHouseInfo() {
            // Sell pages read fewer fields, with no fitment, area or age, and their price goes
            // through GetPriceSell.
            this.DataType = HouseDataType.Sell;
            string details = string.Empty;
            CrawlHelper.TrySubStringToEdges(html, StringCodec.DecodeBase64Text(""), StringCodec.DecodeBase64Text("PAAvAHUAbAA+AA=="), ref details);
            this.GetTitle(details);
            this.GetAddress(details);
            this.GetHouseType(details);
            this.GetPriceSell(details);
            this.GetCustomer(details);
            this.GetCustomerTel(details);
            this.GetContent(details);
        }
        private void GetTitle(string html) {
            // Uses the browser's document title up to the first '|': "A|B" gives "A", and a title
            // with no '|' is kept whole.
            this.Title = webBrowser.Document.Title.Split('|')[0];
        }
        private void GetAddress(string html) {
            string address = string.Empty;
            // Address is set only when the cut succeeds.
            if (CrawlHelper.TrySubStringToEdges(html, StringCodec.DecodeBase64Text(""), StringCodec.DecodeBase64Text("PAAvAGwAaQA+AA=="), ref address)) {
                this.Address = CrawlHelper.ClearHTML(address.Trim());
            }
        }
        private void GetHouseType(string html) {
            string houseType = string.Empty;
            if (CrawlHelper.TrySubStringToEdges(html, StringCodec.DecodeBase64Text(""), StringCodec.DecodeBase64Text("PAAvAGwAaQA+AA=="), ref houseType)) {
                // A new HouseType is created only when layout text is found; otherwise the
                // previous HouseType stays.
                this.HouseType = new HouseType();
                this.HouseType.ParseSouFun(CrawlHelper.ClearHTML(houseType.Trim()));
            }
        }
        private void GetFitment(string html) {
            string fitmentType = string.Empty;
            if (CrawlHelper.TrySubStringToEdges(html, StringCodec.DecodeBase64Text(""), StringCodec.DecodeBase64Text("PAAvAGwAaQA+AA=="), ref fitmentType)) {
                this.FitmentType = CrawlHelper.ClearHTML(fitmentType.Trim());
            }
        }
        private void GetArea(string html) {
            string area = string.Empty;
            if (CrawlHelper.TrySubStringToEdges(html, StringCodec.DecodeBase64Text("YpfveRr/"), StringCodec.DecodeBase64Text("PAAvAGwAaQA+AA=="), ref area)) {
                area = CrawlHelper.ClearHTML(area.Trim());
                // After the listed strings are removed, the rest must be a plain number; TryParse
                // writes 0 when it is not, so BuildArea becomes 0 rather than staying unchanged.
                area = CrawlHelper.ClearStrings(area, StringCodec.DecodeBase64Text("Glk="), StringCodec.DecodeBase64Text(""));
                float buildArea = 0.0F;
                float.TryParse(area, out buildArea);
                this.BuildArea = buildArea;
            }
        }
        private void GetHouseage(string html) {
            string houseage = string.Empty;
            if (CrawlHelper.TrySubStringToEdges(html, StringCodec.DecodeBase64Text(""), StringCodec.DecodeBase64Text("PAAvAGwAaQA+AA=="), ref houseage)) {
                houseage = CrawlHelper.ClearHTML(houseage.Trim());
                // Age is parsed as a whole number, so a decimal such as "10.5" fails int.TryParse
                // and HouseAge becomes 0.
                houseage = CrawlHelper.ClearStrings(houseage, StringCodec.DecodeBase64Text("dF4="));
                int age = 0;
                int.TryParse(houseage, out age);
                this.HouseAge = age;
            }
        }
        private void GetPrice(string html) {
            string price = string.Empty;
            if (CrawlHelper.TrySubStringToEdges(html, StringCodec.DecodeBase64Text(""), StringCodec.DecodeBase64Text("PAAvAGwAaQA+AA=="), ref price)) {
                price = CrawlHelper.ClearHTML(price.Trim());
                float priceValue = 0.0F;
                // After the string is removed, a rest that is not a number sets Price to 0.
                price = CrawlHelper.ClearStrings(price, StringCodec.DecodeBase64Text("B04="));
                float.TryParse(price, out priceValue);
                this.Price = priceValue;
            }
        }
        private void GetPriceSell(string html) {
            string price = string.Empty;
            // The second search runs only when the first returns false, because || short-circuits.
            if (CrawlHelper.TrySubStringToEdges(html, StringCodec.DecodeBase64Text(""), StringCodec.DecodeBase64Text("PAAvAGwAaQA+AA=="), ref price) || CrawlHelper.TrySubStringToEdges(html, StringCodec.DecodeBase64Text(""), StringCodec.DecodeBase64Text("PAAvAGwAaQA+AA=="), ref price)) {
                price = CrawlHelper.ClearHTML(price.Trim());
                // Five strings are removed from the price text before parsing.
                price = CrawlHelper.ClearStrings(price, StringCodec.DecodeBase64Text("Q1E="), StringCodec.DecodeBase64Text("z2s="), StringCodec.DecodeBase64Text("fAA="), StringCodec.DecodeBase64Text("LwA="), StringCodec.DecodeBase64Text("CGc="));
                string priceTemp = string.Empty;
                // If one more cut up to another marker succeeds, only the piece it returns is
                // parsed.
                if (CrawlHelper.TrySubStringToEdges(price, string.Empty, StringCodec.DecodeBase64Text("LQA="), ref priceTemp)) {
                    price = priceTemp;
                }
                float priceValue = 0.0F;
                float.TryParse(price, out priceValue);
                this.Price = priceValue;
            }
        }
        private void GetCustomer(string html) {
            string customer = string.Empty;
            if (CrawlHelper.TrySubStringToEdges(html, StringCodec.DecodeBase64Text(""), StringCodec.DecodeBase64Text("PAAvAGwAaQA+AA=="), ref customer)) {
                // This writes through CustomerData, which therefore must not be null here.
                this.CustomerData.Customer = CrawlHelper.ClearHTML(customer.Trim());
            }
        }
        private void GetCustomerTel(string html) {
            string customerTel = string.Empty;
            // The telephone runs to a different end marker from the other fields.
            if (CrawlHelper.TrySubStringToEdges(html, StringCodec.DecodeBase64Text(""), StringCodec.DecodeBase64Text("JgA="), ref customerTel)) {
                this.CustomerData.CustomerTel = CrawlHelper.ClearHTML(customerTel.Trim());
            }
        }
        private void GetContent(string html) {
            // The description comes from the browser's meta elements, not from the html argument.
            System.Windows.Forms.HtmlElementCollection metaElements = webBrowser.Document.GetElementsByTagName(StringCodec.DecodeBase64Text("bQBlAHQAYQA="));
            if (metaElements != null) {
                foreach (System.Windows.Forms.HtmlElement metaElement in metaElements) {
                    // The first matching meta element with a non-empty content attribute wins, and
                    // its text before the first '|' becomes Content.
                    if (metaElement.Name == StringCodec.DecodeBase64Text("ZABlAHMAYwByAGkAcAB0AGkAbwBuAA==")) {
                        string value = metaElement.GetAttribute(StringCodec.DecodeBase64Text("YwBvAG4AdABlAG4AdAA="));
                        if (!string.IsNullOrEmpty(value)) {
                            this.Content = value.Split('|')[0];
                            break;
                        }
                    }
                }
            }
        }
        #endregion
    }
}
