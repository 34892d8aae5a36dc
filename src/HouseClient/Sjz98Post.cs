/*
 * Logs in to a GBK-encoded classifieds site and publishes, refreshes or withdraws house listings
 * on it. It does this by driving HTTP requests through the inherited PostHelper. LoginProc loads
 * the login pages and merges the returned cookies through GetCookie, then posts the credentials
 * first to a check endpoint and then to the real login endpoint. PostHouseData picks a form page
 * by listing kind and parses it into curPage. GetAreaInfo then writes the district fields onto
 * that same form, and the table rows are filled by matching their label text. Up to five images
 * are attached, and the form is uploaded only after a pre-check request answers "yes". Refresh and
 * delete are plain GET requests that carry the listing's remote id.
 */
using System;
using System.Collections.Generic;

using System.IO;
using System.Net;
using System.Web;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Openlab.Common;
using Openlab.Common.Logging;
using Openlab.Utils.Html;
using HouseCommon;
using Melrovik.Client.Utils;

namespace HouseClient
{
    /// <summary>
    /// Overrides the HousePostBase hooks for login, login check, posting, refreshing and deleting.
    /// It reports outcomes through LoginCallback, ItemPostStop or PostNext, and does not return
    /// them.
    /// </summary>
    public class Sjz98Post : HousePostBase
    {
        /// <summary>
        /// Holds the community id that the suggestion lookup in GetAreaInfo returns. It is reset to
        /// empty at the start of each lookup, and an empty value sends GetAreaInfo to the area.js
        /// fallback.
        /// </summary>
        private string _areaId;

        // 98石家庄
        private string loginUrl = "http://98.com/publog.asp";

        /// <summary>
        /// Besides being the sale form, this URL is the key GetCookie uses to find existing
        /// cookies, the referer for the pages loaded before posting, and the page CheckLogin loads.
        /// </summary>
        private string sellUrl = "http://98.com/chushou.asp";
        private string rentUrl = "http://98.com/chuzu.asp";
        private string shopUrl = "http://98.com/shangpu.asp";
        private string officeUrl = "http://98.com/xiezilou.asp";
        private string otherUrl = "http://98.com/changfang.asp";
        /// <summary>
        /// PostHouseData picks between the two "want" forms by DataType: Sale selects wantSellUrl,
        /// and any other type selects wantRentUrl.
        /// </summary>
        private string wantRentUrl = "http://98.com/qiuzu.asp";
        private string wantSellUrl = "http://98.com/qiugou.asp";
        /// <summary>
        /// Prefix for log lines written by GetErrorMsg, followed by the caller's own tag and the
        /// raw response body.
        /// </summary>
        private string Tag = "Sjz98Post.";

        /// <summary>
        /// Form state that several methods share. LoginProc creates it holding the credentials, and
        /// PostHouseData replaces it with the parsed listing form. GetAreaInfo and the row-filling
        /// loop then write into that replacement.
        /// </summary>
        private HousePostWebPage curPage = null;

        /// <summary>
        /// Plain name/value pair. It declares no Equals or GetHashCode, so when it is used as a
        /// dictionary key, keys compare by reference.
        /// </summary>
        public class NameAndValue
        {
            public string Name;
            public string Value;
        }

        /// <summary>
        /// Maps each district parsed from area.js to its sub-areas. It is filled only while empty,
        /// so the script is downloaded and parsed at most once per instance unless parsing finds
        /// nothing.
        /// </summary>
        private Dictionary<NameAndValue, List<NameAndValue>> dictAreas = new Dictionary<NameAndValue, List<NameAndValue>>();

        /// <summary>
        /// All pages and form posts on this site are handled in GBK, so the base helper is built
        /// with that encoding.
        /// </summary>
        public Sjz98Post()
            : base(Encoding.GetEncoding("GBK"))
        {
        }

        #region Cookie管理

        /// <summary>
        /// Copies the cookies from the most recent response into the helper's cookie jar, so it
        /// must run right after the download whose headers it should read. A cookie already stored
        /// under the same name for sellUrl has its value updated in place. A new name is added with
        /// path "/" and the site's parent domain, so it is sent to every subdomain.
        /// </summary>
        private void GetCookie()
        {
            // Reads the Set-Cookie header and the response host from BrowseModel.Response, which
            // always holds the last request made through PostHelper.
            CookieCollection collCookies = this.PostHelper.GetCookiesFromReponseHeadEx(PostHelper.BrowseModel.Response.Headers["Set-Cookie"], PostHelper.BrowseModel.Response.ResponseUri.Host);
            foreach (Cookie cookie in collCookies)
            {
                Cookie existing = this.PostHelper.FindCookie(this.sellUrl, cookie.Name);
                if (existing == null)
                {
                    this.PostHelper.SetCookie(new Cookie(cookie.Name, cookie.Value,"/", ".98.com"));
                }
                else
                {
                    existing.Value = cookie.Value;
                }
            }
        }

        #endregion

        /// <summary>
        /// Runs the login handshake. It loads the login pages to get session cookies, then posts
        /// the credentials to a check endpoint, which answers with an empty body when they are
        /// accepted. After that it posts to the login endpoint and reports the result through
        /// LoginCallback.
        /// </summary>
        protected override void LoginProc()
        {
            PostHelper.BrowseModel.KeepAlive = true;

            // Both GETs use the login page as referer. The second one loads the login form itself,
            // and its response headers are the ones GetCookie reads next.
            string sbody = PostHelper.DownloadString("http://98.com/denglu", this.loginUrl);
            sbody = PostHelper.DownloadString(this.loginUrl, this.loginUrl);

            GetCookie();
            Dictionary<string, string> headers = new Dictionary<string, string>();
            // Marks the credential check as an AJAX request.
            headers["X-Requested-With"] = "XMLHttpRequest";

            this.curPage = new HousePostWebPage();
            curPage.SetValue("Action", "post");
            curPage.SetValue("username", this.CurrentSiteUser.UserName);
            curPage.SetValue("password", this.CurrentSiteUser.Password);

            // Resolves the check endpoint against the login URL through GetContextUrl.
            string sPostUrl = GetContextUrl(this.loginUrl, "http://98.com/checkusername");

            // sbody is overwritten with the reply: empty means accepted, and a short code means
            // refused.
            this.PostHelper.PostForm(sPostUrl, this.loginUrl, curPage, headers, ref sbody);

            // With an empty check reply, the same credential form is reused for the real login.
            // "tab" is set to "0" and "Action" is removed, because the login endpoint takes a
            // different field set from the check endpoint.
            if (string.IsNullOrEmpty(sbody))
            {
                sPostUrl = "http://98.com/dologin";

                curPage.SetValue("tab", "0");
                curPage.Remove("Action");

                this.PostHelper.PostForm(sPostUrl, this.loginUrl, curPage, null, ref sbody);

                // Loads the member area after login. Success is reported without inspecting this
                // response or the login reply.
                this.PostHelper.DownloadString("http://98.com/myuser/", this.loginUrl);
                LoginCallback(true, string.Empty);
            }
            else
            {
                // Maps the check reply to a message: "no2" means a wrong password, "no" means an
                // unknown user, and any other non-empty text keeps the generic login error.
                string sErr = StringResource.LoginErrorUser;
                if (sbody == "no2")
                {
                    sErr = "您输入的密码有误";
                }
                else if (sbody == "no")
                {
                    sErr = "该用户名不存在";
                }
                LoginCallback(false, sErr);
            }
        }

        #region 发布

        /// <summary>
        /// Fills the location fields of curPage, so curPage must already hold the parsed listing
        /// form. It first asks the community suggestion endpoint for AreaName and takes the first
        /// returned link's idd, code and code2. If that yields no id, it chooses Select3 and
        /// Select4 from the district table in area.js, matched by Wymc and CommName. The address
        /// field is set in every case.
        /// </summary>
        private void GetAreaInfo()
        {
            _areaId = string.Empty;

            // Province and city select values are fixed here, whatever city the user has.
            this.curPage.SetValue("Select1", "hebei");
            this.curPage.SetValue("Select2", "shijiazhuang");

            this.curPage.SetValue("word", CurrentHouseData.AreaName);

            string sUrl=GetContextUrl(CurUrl,"/getcommunityword");
            HousePostWebPage pageFilter = new HousePostWebPage();
            // The lookup form carries AreaName URL-encoded by hand, while the "word" field on
            // curPage keeps the raw text.
            pageFilter.SetValue("word", HttpUtility.UrlEncode(CurrentHouseData.AreaName));

            string sbody=null;
            Dictionary<string, string> headers = new Dictionary<string, string>();
            headers["X-Requested-With"] = "XMLHttpRequest";
            this.PostHelper.PostForm(sUrl, this.CurUrl, pageFilter, headers,ref sbody);

            if(!string.IsNullOrEmpty(sbody))
            {
                HtmlDocument doc=HtmlDocument.Create(sbody);
                // Only the first link in the reply is used because of the break: its idd becomes
                // wordid, and its code and code2 become Select3 and Select4.
                foreach(HtmlElement ele in doc.GetElementsByTagName("a"))
                {
                    _areaId = ele.GetAttributeString("idd",string.Empty);
                    curPage.SetValue("wordid", _areaId);
                    curPage.SetValue("Select3", ele.GetAttributeString("code", string.Empty));
                    curPage.SetValue("Select4", ele.GetAttributeString("code2", string.Empty));
                    break;
                }
            }
            if(string.IsNullOrEmpty(_areaId))
            {
                // The script is parsed only while dictAreas is empty. Later calls reuse the parsed
                // table.
                if (this.dictAreas.Count == 0)
                {
                    string sUrlj=GetContextUrl(this.CurUrl,"/js/area.js");
                    sbody=this.PostHelper.DownloadString(sUrlj, this.CurUrl);
                    string cityBlock=null;
                    // Cuts out the block for the current user's city, from "items:{'<City>'" up to
                    // the "}}}}," that ends it. The district list starts after the block's first
                    // "items:{", and each district piece is split off at "}},".
                    if(CrawlHelper.TrySubString(sbody, "items:{'"+HouseGlobal.CurrentUser.City+"'","}}}},",ref cityBlock))
                    {
                        string searchKey = "items:{";
                        int pos = cityBlock.IndexOf(searchKey);
                        cityBlock = cityBlock.Substring(pos + searchKey.Length);

                        Regex regKey = new Regex("}},");
                        string[] arrData = regKey.Split(cityBlock);

                        foreach (string sItem in arrData)
                        {
                            // Each piece is expected to hold a district header before its own
                            // "items:{" and a comma list of quoted name:value pairs after it. For
                            // example, "'A',val:'1',items:{'x B':'2','C':'3'" gives key A/1 with
                            // items B/2 and C/3.
                            pos = sItem.IndexOf(searchKey);
                            string firstKey = sItem.Substring(0, pos);
                            string valueKey = sItem.Substring(pos + searchKey.Length);
                            string[] arrValues = valueKey.Split(',');

                            string sKeyName=null,sKeyValue=null;
                            
                            // The district name is taken from the first quoted text, and its value
                            // from the text after val:'.
                            CrawlHelper.TrySubString(firstKey, "'", "'", ref sKeyName);
                            CrawlHelper.TrySubString(firstKey,"val:'","'",ref sKeyValue);

                            NameAndValue key = new NameAndValue();
                            key.Name = sKeyName;
                            key.Value = sKeyValue;

                            this.dictAreas[key] = new List<NameAndValue>();
                            foreach (string sSubItem in arrValues)
                            {
                                // Each pair is split on ':'. Quotes are removed, and the value is
                                // taken from the second part.
                                string[] arrValueString = sSubItem.Split(':');

                                string sItemName = arrValueString[0].Replace("'", "");
                                // When the item name contains a space, only the text after the
                                // first space is kept. For example, "x B" becomes "B".
                                pos=sItemName.IndexOf(' ');
                                if (pos > -1)
                                {
                                    sItemName = sItemName.Substring(pos+1);
                                }
                                this.dictAreas[key].Add(new NameAndValue { Name = sItemName, Value = arrValueString[1].Replace("'", "") });
                            }
                        }
                    }
                }

                // The defaults are the first enumerated district's value and the first sub-area
                // value found. A district whose name matches Wymc replaces both: inside it, the
                // first sub-area whose name matches CommName wins, or else its first sub-area.
                // Both stay empty if nothing was parsed.
                string sKey = string.Empty, sValue = string.Empty;
                foreach (KeyValuePair<NameAndValue, List<NameAndValue>> keyPair in this.dictAreas)
                {
                    if (string.IsNullOrEmpty(sKey))
                    {
                        sKey = keyPair.Key.Value;
                    } foreach (NameAndValue item in keyPair.Value)
                    {
                        if (string.IsNullOrEmpty(sValue))
                        {
                            sValue = item.Value;
                            break;
                        }
                    }
                    // Once a district matches, the search stops. Later districts are not checked
                    // even if they would also match.
                    if (CrawlHelper.ContainsString(keyPair.Key.Name, this.CurrentHouseData.Wymc))
                    {
                        sKey = keyPair.Key.Value;
                        sValue = string.Empty;
                        foreach (NameAndValue item in keyPair.Value)
                        {
                            if (string.IsNullOrEmpty(sValue))
                            {
                                sValue = item.Value;
                            }
                            if (CrawlHelper.ContainsString(item.Name, this.CurrentHouseData.CommName))
                            {
                                sValue = item.Value;
                                break;
                            }
                        }
                        break;
                    }
                }

                this.curPage.SetValue("Select3", sKey);
                this.curPage.SetValue("Select4", sValue);
            }

            this.curPage.SetValue("address", this.CurrentHouseData.Address);
        }
        /// <summary>
        /// Passes the sale form URL and its title label text to the base CheckLogin overload.
        /// </summary>
        public override bool CheckLogin()
        {
            return CheckLogin(this.sellUrl,"标题");
        }

        /// <summary>
        /// Extracts a readable error from a response body. In order, it tries the text inside
        /// alert('...'), then alert("..."), then the first span whose class contains f14, then the
        /// whole trimmed body if it is shorter than 50 characters. If none of these yields text,
        /// FormError is used. For example, "&lt;script&gt;alert('x');&lt;/script&gt;" yields "x".
        /// The full body is logged in every case.
        /// </summary>
        private string GetErrorMsg(string body,string tag)
        {
            string sErrorMsg = null;
            if (string.IsNullOrEmpty(sErrorMsg))
            {
                CrawlHelper.TrySubString(body, "alert('", "'", ref sErrorMsg);
            }
            if (string.IsNullOrEmpty(sErrorMsg))
            {
                CrawlHelper.TrySubString(body, "alert(\"", "\"", ref sErrorMsg);
            }
            if (string.IsNullOrEmpty(sErrorMsg))
            {
                HtmlDocument doc = HtmlDocument.Create(body);
                foreach (HtmlElement ele in doc.GetElementsByTagName("span"))
                {
                    if (CrawlHelper.ContainsString(ele.CssClass, "f14"))
                    {
                        sErrorMsg = ele.Text.Trim();
                        break;
                    }
                }
            }
            if (string.IsNullOrEmpty(sErrorMsg)&&body.Length<50)
            {
                sErrorMsg = body.Trim();
            }
            LogManager.Error(Tag + tag + body);
            if (string.IsNullOrEmpty(sErrorMsg))
            {
                sErrorMsg = StringResource.FormError;
            }

            return sErrorMsg;
        }

        protected override void RefreshHouseData()
        {
            // The cityclass parameter is "chushou" for Sale and "chuzu" for every other data type.
            string data_type = (this.CurrentHouseData.DataType == HouseDataType.Sale ? "chushou" : "chuzu");
            // Refreshes the listing by requesting the member list with
            // only=<CurDataRefId>&method=only. The response is not inspected before success is
            // reported.
            string sUrl ="http://98.com/myuser/info.asp?page=1&mark=0&only="+this.CurDataRefId+ "&method=only&cityclass="+data_type;
            this.PostHelper.DownloadString(sUrl,sUrl);
            this.ItemPostStop(HousePostStatus.Create(true, string.Empty, string.Empty));
        }
        protected override bool RemoteDeleteHouseData()
        {
            string data_type = (this.CurrentHouseData.DataType == HouseDataType.Sale ? "chushou" : "chuzu");
            // Withdraws the listing by requesting the member list with
            // xjone=<CurDataRefId>&method=xjone. It returns true whatever the server answers.
            string sUrl = "http://98.com/myuser/info.asp?page=1&mark=0&xjone=" + this.CurDataRefId+ "&method=xjone&cityclass="+data_type;
            this.PostHelper.DownloadString(sUrl, sUrl);
            return true;
        }
        protected override void DeleteHouseData()
        {
            // Sends the remote withdraw, then reports the item as finished successfully.
            this.RemoteDeleteHouseData();
            this.ItemPostStop(HousePostStatus.Create(true, string.Empty, string.Empty));
        }
        /// <summary>
        /// 发布所有类型的房源信息。
        /// </summary>
        protected override void PostHouseData()
        {
            // Loads the member page and the choose page, with the sale form as referer, before the
            // listing form is requested.
            this.PostHelper.DownloadString("http://98.com/myuser/?qsv=39", this.sellUrl);
            this.PostHelper.DownloadString("http://98.com/choose.asp",this.sellUrl);

            // The form URL is chosen in this order: shop, office, want-house (sale or rent),
            // other-house, and then the ordinary sale or rent form. For example, a WantHouse
            // listing with DataType Sale posts to wantSellUrl.
            if (this.CurrentHouseData.SubType == HouseDataSubType.ShopData)
            {
                this.CurUrl = this.shopUrl;
            }
            else if (this.CurrentHouseData.SubType == HouseDataSubType.OfficeData)
            {
                this.CurUrl = this.officeUrl;
            }
            else if(this.CurrentHouseData.SubType == HouseDataSubType.WantHouse)
            {
                this.CurUrl = this.CurrentHouseData.DataType==HouseDataType.Sale?this.wantSellUrl:this.wantRentUrl;
            }
            else if (this.CurrentHouseData.IsOtherHouse)
            {
                this.CurUrl = this.otherUrl;
            }
            else
            {
                this.CurUrl = this.CurrentHouseData.DataType == HouseDataType.Sale ? this.sellUrl : this.rentUrl;
            }

            string body = this.PostHelper.DownloadString(this.CurUrl, this.CurUrl);
            // The title label confirms the listing form was served. Any other page goes to
            // GetErrorMsg and PostNext.
            if (body.Contains("标题"))
            {
                // curPage is replaced by the parsed form before GetAreaInfo runs, because
                // GetAreaInfo writes its fields into this form.
                this.curPage = HousePostWebPage.Create(body);
                this.GetAreaInfo();

                // Each table row is labelled by its first th, else its first td, else its whole
                // text. The else-if chain below gives the row to the first keyword its label
                // contains, so a label holding several keywords is handled by the earliest one.
                foreach (HtmlElement ele in this.curPage.Form.GetElementsByTagName("tr"))
                {
                    string rowLabel = null;
                    List<HtmlElement> arrItems = ele.GetElementsByTagName("th");
                    if (arrItems.Count > 0)
                    {
                        rowLabel = arrItems[0].Text;
                    }
                    else
                    {
                        arrItems = ele.GetElementsByTagName("td");
                        if (arrItems.Count > 0)
                        {
                            rowLabel = arrItems[0].Text;
                        }
                        else
                        {
                            rowLabel = ele.Text;
                        }
                    }
                    if (rowLabel.Contains("房屋户型"))
                    {
                        arrItems = ele.GetElementsByTagName("input");
                        // The inputs are filled by position: RoomCount, OfficeCount, ToiletCount
                        // and BuildArea, plus HouseAge when a fifth input exists.
                        this.curPage.SetFieldValue(arrItems[0], this.CurrentHouseData.HouseType.RoomCount.ToString());
                        this.curPage.SetFieldValue(arrItems[1], this.CurrentHouseData.HouseType.OfficeCount.ToString());
                        this.curPage.SetFieldValue(arrItems[2], this.CurrentHouseData.HouseType.ToiletCount.ToString());

                        this.curPage.SetFieldValue(arrItems[3], this.CurrentHouseData.BuildArea.ToString());

                        if (arrItems.Count > 4)
                        {
                            this.curPage.SetFieldValue(arrItems[4], this.CurrentHouseData.HouseAge.ToString());
                        }
                    } else
                        if (rowLabel.Contains("出租方式"))
                        {
                            arrItems = ele.GetElementsByTagName("input");
                            // Selects the radio whose following text matches: "整套" when RentType
                            // is All, otherwise "单间".
                            this.curPage.SelectRadioByNextText(arrItems[0], this.CurrentHouseData.RentData.RentType == RentType.All ? "整套" : "单间", 0);
                        }
                        else
                            if (rowLabel.Contains("供求"))
                            {
                                arrItems = ele.GetElementsByTagName("input");
                                // Selects the radio whose following text matches: "出售" for Sale,
                                // otherwise "出租".
                                this.curPage.SelectRadioByNextText(arrItems[0], this.CurrentHouseData.DataType == HouseDataType.Sale ? "出售" : "出租", 0);
                            } else
                                if (rowLabel.Contains("建筑年代"))
                                {
                                    arrItems = ele.GetElementsByTagName("input");
                                    this.curPage.SetFieldValue(arrItems[0], this.CurrentHouseData.HouseAge.ToString());
                                }
                                else
                                    if (rowLabel.Contains("地段"))
                                    {
                                        arrItems = ele.GetElementsByTagName("input");
                                        // The first input takes CommName and the second takes
                                        // Address.
                                        this.curPage.SetFieldValue(arrItems[0], this.CurrentHouseData.CommName);
                                        this.curPage.SetFieldValue(arrItems[1], this.CurrentHouseData.Address);
                                    }
                                    else
                                        if (rowLabel.Contains("楼层"))
                                        {
                                            arrItems = ele.GetElementsByTagName("input");
                                            // The first input takes ProFloor and the second takes
                                            // FloorNum.
                                            this.curPage.SetFieldValue(arrItems[0], this.CurrentHouseData.HouseFloor.ProFloor.ToString());
                                            this.curPage.SetFieldValue(arrItems[1], this.CurrentHouseData.HouseFloor.FloorNum.ToString());
                                        }
                                        else
                                            if (rowLabel.Contains("历史经营"))
                                            {
                                                arrItems = ele.GetElementsByTagName("input");
                                                // Joins BaseService with commas and drops the
                                                // trailing comma. For example, ["a","b"] becomes
                                                // "a,b", and an empty list gives "".
                                                StringBuilder sbMark = new StringBuilder();
                                                if (this.CurrentHouseData.ShopData.BaseService.Count > 0)
                                                {
                                                    foreach (string item in this.CurrentHouseData.ShopData.BaseService)
                                                    {
                                                        sbMark.Append(item + ",");
                                                    }
                                                    if (sbMark.Length > 0)
                                                    {
                                                        sbMark.Remove(sbMark.Length - 1, 1);
                                                    }
                                                }
                                                this.curPage.SetFieldValue(arrItems[0], sbMark.ToString());
                                            }
                                            else
                                                if (rowLabel.Contains("类型"))
                                                {
                                                    arrItems = ele.GetElementsByTagName("select");

                                                    // Shop, office and other-house forms also take the
                                                    // area in "mianji" and pick their type from the
                                                    // first select.
                                                    if (this.CurrentHouseData.SubType == HouseDataSubType.ShopData)
                                                    {
                                                        this.curPage.SetValue("mianji", this.CurrentHouseData.BuildArea.ToString());
                                                        this.curPage.SetSelectByText(arrItems[0], this.CurrentHouseData.ShopData.Type, 0);
                                                    }
                                                    else if (this.CurrentHouseData.SubType == HouseDataSubType.OfficeData)
                                                    {
                                                        this.curPage.SetValue("mianji", this.CurrentHouseData.BuildArea.ToString());
                                                        this.curPage.SetSelectByText(arrItems[0], this.CurrentHouseData.OfficeData.Type, 0);
                                                    }
                                                    else if (this.CurrentHouseData.IsOtherHouse)
                                                    {
                                                        this.curPage.SetValue("mianji", this.CurrentHouseData.BuildArea.ToString());
                                                        this.curPage.SetSelectByText(arrItems[0], this.CurrentHouseData.SubTypeName, 0);
                                                    }
                                                    else
                                                    {
                                                        // The sale and rent forms order their selects
                                                        // differently. On the sale form the type is at 0,
                                                        // orientation at 2 and fitment at 3. On the rent
                                                        // form the type is at 2, orientation at 0 and
                                                        // fitment at 1.
                                                        if (CurrentHouseData.DataType == HouseDataType.Sale)
                                                        {
                                                            this.curPage.SetSelectByText(arrItems[0], this.CurrentHouseData.SubTypeName, 0);

                                                            this.curPage.SetSelectByText(arrItems[2], this.CurrentHouseData.ShortHouseOri, 1);
                                                            this.curPage.SetSelectByText(arrItems[3], this.CurrentHouseData.ShortGanjiFitmentType, 1);
                                                        }
                                                        else
                                                        {
                                                            this.curPage.SetSelectByText(arrItems[2], this.CurrentHouseData.SubTypeName, 0);

                                                            this.curPage.SetSelectByText(arrItems[0], this.CurrentHouseData.ShortHouseOri, 1);
                                                            this.curPage.SetSelectByText(arrItems[1], this.CurrentHouseData.ShortGanjiFitmentType, 1);
                                                        }
                                                    }
                                                }
                                                else
                                                    if (rowLabel.Contains("房屋配置"))
                                                    {
                                                        arrItems = ele.GetElementsByTagName("input");
                                                        // Checks each checkbox whose following text appears
                                                        // in HouseHave.
                                                        this.curPage.SelectedCheckboxByNextText(arrItems[0], this.CurrentHouseData.RentData.HouseHave, false);
                                                    }
                                                    else
                                                        if (rowLabel.Contains("总价"))
                                                        {
                                                            arrItems = ele.GetElementsByTagName("input");
                                                            this.curPage.SetFieldValue(arrItems[0], this.CurrentHouseData.Price.ToString());

                                                            // Bit value 2 of HouseExtType checks the second
                                                            // input in the price row. For example, 6 & 2 = 2
                                                            // checks it, while 5 & 2 = 0 leaves it unchanged.
                                                            if (((int)this.CurrentHouseData.HouseExtType & 2) == 2)
                                                            {
                                                                this.curPage.GetFieldByHtmlElement(arrItems[1]).Checked = true;
                                                            }
                                                        }
                                                        else
                                                            if (rowLabel.Contains("租金"))
                                                            {
                                                                arrItems = ele.GetElementsByTagName("input");
                                                                this.curPage.SetFieldValue(arrItems[0], this.CurrentHouseData.Price.ToString());

                                                                arrItems = ele.GetElementsByTagName("select");
                                                                // The payment select is matched by the text
                                                                // To58String produces for the Payment value.
                                                                this.curPage.SetSelectByText(arrItems[0], this.CurrentHouseData.RentData.Payment.To58String(), -1);
                                                            }
                                                            else
                                                                if (rowLabel.Contains("标题"))
                                                                {
                                                                    // The title is written only when the row has an
                                                                    // input, since the title label may also appear on
                                                                    // rows without one.
                                                                    arrItems = ele.GetElementsByTagName("input");
                                                                    if (arrItems.Count > 0)
                                                                    {
                                                                        this.curPage.SetFieldValue(arrItems[0], this.CurrentHouseData.Title);
                                                                    }
                                                                }
                                                                else
                                                                    if (rowLabel.Contains("房源描述") || rowLabel.Contains("补充说明"))
                                                                    {
                                                                        arrItems = ele.GetElementsByTagName("textarea");
                                                                        // Turns Content into plain text. <br> and <p> become
                                                                        // CRLF, </p> is removed, and the rest goes through
                                                                        // GetInnerText and is trimmed. For example,
                                                                        // "a<br>b</p>" becomes "a\r\nb".
                                                                        Regex regNextLine = new Regex("<br>|<p>", RegexOptions.IgnoreCase);
                                                                        string sContent = regNextLine.Replace(CurrentHouseData.Content, "\r\n");
                                                                        Regex regEnd = new Regex("</p>", RegexOptions.IgnoreCase);
                                                                        sContent = regEnd.Replace(sContent, string.Empty);
                                                                        sContent = HouseHelper.Instance.GetInnerText(sContent).Trim();

                                                                        this.curPage.SetFieldValue(arrItems[0], sContent);
                                                                    }
                }

                // Relies on the HouseDataSubType enum order: ShopData and every later subtype also
                // post the price in "jiage".
                if (this.CurrentHouseData.SubType >= HouseDataSubType.ShopData)
                {
                    this.curPage.SetValue("jiage", this.CurrentHouseData.Price.ToString());
                }
                this.curPage.SetValue("lianxiren", this.DisplayName);
                this.curPage.SetValue("mobile", this.MobileNo);
                // flo takes the floor, floors the building's floor count.
                this.curPage.SetValue("flo", this.CurrentHouseData.HouseFloor.ProFloor.ToString());
                this.curPage.SetValue("floors", this.CurrentHouseData.HouseFloor.FloorNum.ToString());

                // "allspell" gets the full spell code of AreaName, and "spell" gets its
                // first-letter form.
                string sSellSpell = SpellHelper.MakeSpellCode(this.CurrentHouseData.AreaName, SpellOptions.Default);
                string sSellLowSpell = SpellHelper.MakeSpellCode(this.CurrentHouseData.AreaName, SpellOptions.FirstLetter);
                this.curPage.SetValue("spell", sSellLowSpell);
                this.curPage.SetValue("allspell", sSellSpell);

                this.curPage.SetValue("btnSubmit", "立即发布");

                // At most the first five images are sent. When there is any image, "titlepicid" is
                // set to "1".
                List<HouseImage> arrImg = this.CurrentHouseData.AllImages;
                if (arrImg.Count > 0)
                {
                    arrImg = arrImg.GetRange(0, Math.Min(5, arrImg.Count));
                    this.curPage.SetValue("titlepicid", "1");
                }

                // File fields are named uploadImg1 to uploadImgN, and TfileUploadNum is N. For
                // example, seven images give five fields and "5", while no images give "0".
                int number = 1;
                foreach (HouseImage img in arrImg)
                {
                    FileTextField filecontrol = new FileTextField(null, img, "uploadImg" + number.ToString(), "image/pjpeg");
                    this.curPage.AddField(filecontrol);
                    number++;
                }
                this.curPage.SetValue("TfileUploadNum", (number - 1).ToString());

                // The upload target is the form's action attribute, resolved against the current
                // form URL.
                string postUrl = this.curPage.Form.GetAttributeString("action",string.Empty);
                postUrl = GetContextUrl(this.CurUrl, postUrl);

                this.PostHelper.BrowseModel.KeepAlive = true;

                Dictionary<string, string> headers = new Dictionary<string, string>();
                headers["X-Requested-With"] = "XMLHttpRequest";
                // Blocks the thread for 30 seconds before the pre-check request.
                Thread.Sleep(30000);

                // Posts an empty form to the pre-check endpoint. Only the exact reply "yes" lets
                // the upload go ahead, and body is overwritten by this reply.
                this.PostHelper.PostForm(GetContextUrl(this.CurUrl, "/getpubinfoi"), this.CurUrl, new HousePostWebPage(), headers, ref body);

                if (body == "yes")
                {
                    // Sends the filled form with its image files to the action URL, then turns
                    // keep-alive off for later requests.
                    this.PostHelper.UploadImages(postUrl, this.CurUrl, this.curPage,null,ref body);
                    this.PostHelper.BrowseModel.KeepAlive = false;
                    if (body.Contains("发布成功"))
                    {
                        string houseurl = string.Empty;
                        string bigkey = string.Empty;

                        HtmlDocument doc = HtmlDocument.Create(body);
                        // The remote URL comes from the first link whose text contains "查看信息", and
                        // its idd parameter becomes the remote id. If no such link is found,
                        // success is still reported with both values empty.
                        foreach (HtmlElement link in doc.GetElementsByTagName("a"))
                        {
                            if (CrawlHelper.ContainsString(link.Text, "查看信息"))
                            {
                                houseurl = link.GetAttributeString("href", string.Empty);
                                houseurl = GetContextUrl(postUrl, houseurl);
                                bigkey = HouseHelper.Instance.GetUrlParamByName(houseurl, "idd");
                                break;
                            }
                        }

                        this.ItemPostStop(HousePostStatus.Create(true, houseurl, bigkey));
                    }
                    else
                    {
                        // A reply without the success text is reduced to a message by GetErrorMsg
                        // and passed to PostNext.
                        body = GetErrorMsg(body,"PostHouseData 2:");

                        this.PostNext(body);
                    }
                }
                else
                {
                    // Any pre-check reply other than "yes" ends the item with this fixed message
                    // and sends nothing.
                    this.PostNext("发布还有问题，暂时还没找到");
                }
            }
            else
            {
                body = GetErrorMsg(body,"PostHouseData:");

                this.PostNext(body);
            }
        }
        #endregion
    }
}
