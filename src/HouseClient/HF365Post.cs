/*
 * Logs in to a property listing site and posts one sale or rental listing at a time, as a subclass
 * of HousePostBase that overrides its login, captcha and posting steps. LoginProc loads the login
 * page, following up to two script redirects by hand and copying their cookies, then fills the
 * user name and password and asks the user for the captcha image's text. The answer comes back
 * through InputImageCodeCallback to LoginHander, which posts the login form and reports through
 * LoginCallback. PostHouseData later loads the sale or rent form and fills it through FillForm and
 * UploadImages. It then submits the form, retrying on an empty reply, and reports the listing URL
 * and id or an error. The field curPage holds the page being filled, and the redirect helper
 * CurUrl is the base for every relative URL.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Net;
using Openlab.Utils;
using HouseCommonSection;

namespace HouseClient
{
    /// <summary>
    /// The site is only ever called over plain HTTP GET and form POST through PostHelper, with
    /// UTF-8 as the encoding passed to the base.
    /// </summary>
    public class HF365Post : HousePostBase
    {
        /// <summary>
        /// Set only by GetAreaInfo: the matched estate's address and its two map coordinates.
        /// </summary>
        string address = null;
        string mapx = null;
        string mapy = null;

        /// <summary>
        /// Looks up CurrentHouseData.AreaName in the site's estate search and keeps the address and
        /// map coordinates of the first exact name match. Each link whose href holds Xzlp('...') is
        /// split on '|'. Only four-part values whose first part equals the name are used, for
        /// example "Name|Addr|x|y". With no match, address stays null and mapx and mapy stay empty.
        /// </summary>
        private void GetAreaInfo()
        {
            address = null;
            mapx = string.Empty;
            mapy = string.Empty;

            string body = PostHelper.DownloadString("http://www.365hf.com/aspx/ajax.aspx?t=1&k=" + CurrentHouseData.AreaName);

            if (!string.IsNullOrEmpty(body))
            {
                Openlab.Utils.Html.HtmlDocument doc = Openlab.Utils.Html.HtmlDocument.Create(body);

                foreach (var ele in doc.GetElementsByTagName( "a"))
                {
                    string areaUrl =  ele.GetAttributeString("href", string.Empty);
                    if (!string.IsNullOrEmpty(areaUrl))
                    {
                         string areaInfo = null;
                                            
                        if (CrawlHelper.TrySubString(areaUrl, "Xzlp('", "')", ref areaInfo))
                        {
                            string[] arr = areaInfo.Split('|');
                            if (arr.Length == 4)
                            {
                                if (CrawlHelper.EqualsString(arr[0], CurrentHouseData.AreaName))
                                {
                                    address = arr[1];
                                    mapx = arr[2];
                                    mapy = arr[3];
                                    // Stops at the first match, so later links never overwrite the
                                    // values.
                                    return; //有找到
                                }
                            }
                        }
                    }
                }
            }           
        }

        /// <summary>
        /// The form page being filled, shared by the login steps and the posting steps and replaced
        /// by each.
        /// </summary>
        HousePostWebPage curPage = null;
        string Tag = "HF365Post.";

        /// <summary>
        /// Overwritten by LoginProc with each redirect target, so a later login starts from the
        /// last URL that was reached.
        /// </summary>
        string loginUrl = "http://www.365hf.com/user/login.aspx";
        string sellUrl = "http://www.365hf.com/Public/House/addershoufang.aspx";
        string rentUrl = "http://www.365hf.com/Public/House/addchuzufang.aspx";

        public HF365Post()
            : base(Encoding.UTF8)
        {
        }

        /// <summary>
        /// Automatic redirects are turned off so each response's Set-Cookie header can be read and
        /// copied by GetCookie. The page answers with script redirects (self.location="..."), and
        /// at most two of these are followed before the form is parsed. Redirects are switched back
        /// on for every later request.
        /// </summary>
        protected override void LoginProc()
        {
            PostHelper.BrowseModel.Redirect = false;
            string body = PostHelper.DownloadString(loginUrl);
            string backUrl = string.Empty;
            if (CrawlHelper.TrySubString(body, "self.location=\"", "\"", ref backUrl))
            {
                loginUrl = GetContextUrl(loginUrl, backUrl);
                body = PostHelper.DownloadString(loginUrl);
                GetCookie();
                if (CrawlHelper.TrySubString(body, "self.location=\"", "\"", ref backUrl))
                {
                    loginUrl = GetContextUrl(loginUrl, backUrl);
                    body = PostHelper.DownloadString(loginUrl);
                    GetCookie();
                }
            }
            // The captcha URL and the login post URL are both resolved against this final page
            // address.
            CurUrl = loginUrl;
            PostHelper.BrowseModel.Redirect = true;

            if (!string.IsNullOrEmpty(body))
            {
                curPage = HousePostWebPage.Create(body);
                curPage.SetValue("txtUser", CurrentSiteUser.UserName);
                curPage.SetValue("txtPass", CurrentSiteUser.Password);
                // Fetches a fresh captcha image and hands it to the user; the login goes on only
                // when InputImageCodeCallback is called with the answer.
                UserInputImageCode(new InputImageCodeArgs(this, ReGetImageCode(), "请输入登录验证码"));
            }
            else
            {
                LoginCallback(false, "请确认网络连接是否正确，并且检查服务是否打开");
            }
        }

        /// <summary>
        /// Copies the cookies set by the last response into PostHelper's cookie store, matching by
        /// name against the cookies held for loginUrl. A value of "deleted" expires an existing
        /// cookie and is ignored for a new one. New cookies are stored with path "/" on the site's
        /// parent domain, so every subdomain receives them.
        /// </summary>
        private void GetCookie()
        {
            CookieCollection cookies = PostHelper.GetCookiesFromReponseHeadEx(PostHelper.BrowseModel.Response.Headers["Set-Cookie"], PostHelper.BrowseModel.Response.ResponseUri.Host);
            foreach (Cookie cookie in cookies)
            {
                Cookie storedCookie = PostHelper.FindCookie(loginUrl,  cookie.Name);
                if (storedCookie == null)
                {
                    if (cookie.Value == "deleted") continue;
                    PostHelper.SetCookie(new Cookie(cookie.Name, cookie.Value,"/", ".365hf.com"));
                }
                else
                {
                    if (cookie.Value == "deleted")
                    {
                        storedCookie.Expired = true;
                    }
                    else
                    {
                        storedCookie.Value = cookie.Value;
                    }
                }
            }
        }

        /// <summary>
        /// Fills the captcha field and posts the login form as an AJAX request to the check-login
        /// handler. Success is either the logged-in page markers or a JSON reply containing
        /// "s":true. Otherwise the JSON "error" text decides the outcome. A captcha error is sent
        /// only to the captcha callback so the user can try again, and LoginCallback is not called.
        /// Any other error marks the captcha as accepted and fails the login. The handler is
        /// cleared after every use, so it fires at most once per answer.
        /// </summary>
        private void LoginHander(string imgCode)
        {
            curPage.SetValue("txtCode", imgCode);

            string subUrl = GetContextUrl(CurUrl, "/User/CheckRegister.ashx?act=checklogin");
            string body = null;
            Dictionary<string, string> headers = new Dictionary<string, string>();
            headers["Content-Type"] = "application/x-www-form-urlencoded; charset=UTF-8";
            headers["X-Requested-With"] = "XMLHttpRequest";
            PostHelper.PostForm(subUrl, CurUrl, curPage, headers, ref body);
            if (!string.IsNullOrEmpty(body))
            {
                if ((body.Contains("欢迎来到") && body.Contains("退出管理")) || body.Contains("s\":true"))
                {
                    if (InputImageCodeCallbackHandler != null)
                    {
                        InputImageCodeCallbackHandler(true, string.Empty);
                        InputImageCodeCallbackHandler = null;
                    }
                    LoginCallback(true, string.Empty);
                }
                else
                {
                    Hashtable reply = JSON.JsonDecode(body) as Hashtable;
                    string erro = reply == null || reply["error"] == null ? StringResource.LoginErrorUser : reply["error"].ToString();
                    if (erro.Contains("验证码") && InputImageCodeCallbackHandler != null)
                    {
                        InputImageCodeCallbackHandler(false, erro);
                        InputImageCodeCallbackHandler = null;
                    }
                    else
                    {
                        if (InputImageCodeCallbackHandler != null)
                        {
                            InputImageCodeCallbackHandler(true, string.Empty);
                            InputImageCodeCallbackHandler = null;
                        }
                        LoginCallback(false, erro);
                    }
                }
            }
            else
            {
                LoginCallback(false, "请确认网络连接是否正确，并且检查服务是否打开");
            }
        }


        /// <summary>
        /// The stored callback is used only by LoginHander. When already logged in, nothing runs
        /// and the callback is never called here.
        /// </summary>
        public override void InputImageCodeCallback(string imageCode, Action<bool, string> callback)
        {
            this.InputImageCodeCallbackHandler = callback;
            if (!_isLogin)
            {
                LoginHander(imageCode);
            }
        }

        /// <summary>
        /// Resolved against CurUrl, so LoginProc must have set CurUrl to the login page first.
        /// </summary>
        public override Image ReGetImageCode()
        {
            string subUrl = GetContextUrl(CurUrl, "/plus/verify.ashx");
            return PostHelper.GetImage(subUrl, CurUrl, null);
        }

        public override void ReGetImageCode(Action<Image> callback)
        {
            callback(ReGetImageCode());
        }

        /// <summary>
        /// Uses the sale form page and the house-layout label that PostHouseData also uses to
        /// recognise the form.
        /// </summary>
        public override bool CheckLogin()
        {
            return CheckLogin(sellUrl, "房屋户型");
        }

        /// <summary>
        /// Waits ten seconds before the first request and again before each form submission. This
        /// pacing is kept between repeated posts.
        /// </summary>
        protected override void PostHouseData()
        {
            System.Threading.Thread.Sleep(10000);

            // The sell and rent pages each have their own form, and FillForm picks fields by label
            // text, so one routine serves both.
            string url = CurrentHouseData.DataType == HouseDataType.Sell ? sellUrl : rentUrl;
            string body = PostHelper.DownloadString(url, url);
            CurUrl = url;

            if (!string.IsNullOrEmpty(body))
            {
                string redirectUrl = string.Empty;
                // The same two-hop script redirect handling as in LoginProc, with cookies copied
                // after each hop.
                if (CrawlHelper.TrySubString(body, "self.location=\"", "\"", ref redirectUrl))
                {
                    redirectUrl = GetContextUrl(CurUrl, redirectUrl);
                    body = PostHelper.DownloadString(redirectUrl);
                    GetCookie();
                    if (CrawlHelper.TrySubString(body, "self.location=\"", "\"", ref redirectUrl))
                    {
                        redirectUrl = GetContextUrl(CurUrl, redirectUrl);
                        body = PostHelper.DownloadString(redirectUrl);
                        GetCookie();
                    }
                }

                // The house-layout label appears only on the real posting form. Any other page is
                // treated as an error page.
                if (body.Contains("房屋户型"))
                {
                    // The form at index 1 is the listing form; its fields become curPage.
                    string form = HousePostWebPage.GetFormHtmlByIndex(body, 1);
                    curPage = HousePostWebPage.Create(form);

                    // Built once and then kept for all later posts by this instance. Each option
                    // id is split at its first '_', and the part before it is the group key. For
                    // example, id "3_12" with value "45" and text "East" gives
                    // _dictArea["3"]["45"] = "East". FillForm later chooses from the group
                    // matching the position select's value.
                    if (_dictArea == null)
                    {
                        _dictArea = new Dictionary<string, Dictionary<string, string>>();
                        TextField districtField = curPage.GetFieldByName("DiQuanDrop");
                        foreach (var ele in districtField.Ele.GetElementsByTagName("option"))
                        {
                            string id = ele.GetAttributeString("id", string.Empty);
                            if (string.IsNullOrEmpty(id))
                            {
                                continue;
                            }
                            string areaTeam = id.Substring(0, id.IndexOf('_'));
                            string areaValue = ele.GetAttributeString("value", string.Empty);
                            string areaText = ele.Text.Trim();

                            Dictionary<string, string> dict = null;
                            if (!_dictArea.TryGetValue(areaTeam, out dict))
                            {
                                dict = new Dictionary<string, string>();
                                _dictArea[areaTeam] = dict;
                            }

                            dict[areaValue] = areaText;
                        }
                    }

                    FillForm();

                    // Set after FillForm, so it takes the mobile number even if a form group also
                    // wrote a phone field.
                    curPage.SetValue("HddMobile", MobileNo);


                    // Uploads run before the submit because each one adds a hidden photo field to
                    // curPage.
                    UploadImages();

                    System.Threading.Thread.Sleep(10000);

                    string postUrl = GetContextUrl(CurUrl, curPage.Form.GetAttributeString("action", string.Empty));
                    PostHelper.PostForm(postUrl, postUrl, curPage, null, ref body);

                    // An empty reply gets one retry with the description changed to plain text.
                    // <br> and <p> become line breaks, </p> is removed, remaining tags are
                    // stripped through GetInnerText, and the result is trimmed.
                    if (string.IsNullOrEmpty(body))
                    {
                        System.Text.RegularExpressions.Regex reg = new System.Text.RegularExpressions.Regex("<br>|<p>", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                        string plainContent = reg.Replace(CurrentHouseData.Content, "\r\n");

                        System.Text.RegularExpressions.Regex reg2 = new System.Text.RegularExpressions.Regex("</p>", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                        plainContent = reg2.Replace(plainContent, string.Empty);

                        plainContent = HouseHelper.Instance.GetInnerText(plainContent).Trim();

                        curPage.SetValue("ContentInfo", plainContent);

                        System.Threading.Thread.Sleep(10000);

                        PostHelper.PostForm(postUrl, postUrl, curPage, null, ref body);
                    }

                    // If the reply is a script redirect, up to two hops are followed for their
                    // cookies, and then the same form is posted again.
                    if (CrawlHelper.TrySubString(body, "self.location=\"", "\"", ref redirectUrl))
                    {
                        redirectUrl = GetContextUrl(CurUrl, redirectUrl);
                        body = PostHelper.DownloadString(redirectUrl);
                        GetCookie();
                        if (CrawlHelper.TrySubString(body, "self.location=\"", "\"", ref redirectUrl))
                        {
                            redirectUrl = GetContextUrl(CurUrl, redirectUrl);
                            body = PostHelper.DownloadString(redirectUrl);
                            GetCookie();
                        }
                        PostHelper.PostForm(postUrl, postUrl, curPage, null, ref body);
                    }
                    

                    if (!string.IsNullOrEmpty(body))
                    {
                        // On the success marker, the link whose text is the view-info label gives
                        // the listing URL. The id is the part between '-' and '.'. If no id is
                        // found, an empty URL is reported as well.
                        if (body.Contains("发布成功"))
                        {
                            Openlab.Utils.Html.HtmlDocument doc = Openlab.Utils.Html.HtmlDocument.Create(body);

                            string postedUrl = null;
                            string postedHouseId = string.Empty;

                            foreach (var ele in doc.GetElementsByTagName( "a"))
                            {
                                postedUrl = ele.GetAttributeString("href", string.Empty);
                                if (!string.IsNullOrEmpty(postedUrl) && ele.Text == "查看信息")
                                {
                                    // Resolved against PostHelper.Url, the address of the last
                                    // response, rather than CurUrl.
                                    postedUrl = GetContextUrl(PostHelper.Url, postedUrl);
                                    postedHouseId = HouseIdHelper.Substring(postedUrl, '-', '.');
                                    break;
                                }
                            }
                            if (string.IsNullOrEmpty(postedHouseId))
                            {
                                postedUrl = string.Empty;
                            }

                            this.ItemPostStop(HousePostStatus.Create(true, postedUrl, postedHouseId));
                        }
                        else
                        {
                            string erroMessage = GetErrorMessage(body, "PostHouseData 2");
                            PostNext(erroMessage);
                        }
                    }
                    else
                    {
                        PostNext("请确认网络连接是否正确，并且检查服务是否打开");
                    }

                }
                else
                {
                    string erroMessage = GetErrorMessage(body, "PostHouseData");
                    PostNext(erroMessage);
                }
            }
            else
            {
                PostNext("请确认网络连接是否正确，并且检查服务是否打开");
            }
        }

        /// <summary>
        /// Logs the whole reply with Tag and flag, then builds a short message. It first tries a
        /// single-quoted alert('...'), then a double-quoted one. Next, a blocking marker in the
        /// page gives a fixed IP-blocked message. Otherwise a reply under 100 characters is used
        /// trimmed, and a longer one falls back to StringResource.FormError.
        /// </summary>
        private string GetErrorMessage(string body, string flag)
        {
            string erroMessage = null;
            LogManager.Error(Tag + flag + ":" + body);
            CrawlHelper.TrySubString(body, "alert('", "'", ref erroMessage);
            if (string.IsNullOrEmpty(erroMessage))
            {
                CrawlHelper.TrySubString(body, "alert(\"", "\"", ref erroMessage);
            }
            if (string.IsNullOrEmpty(erroMessage))
            {
                if (body.Contains("屏蔽"))
                {
                    erroMessage = "您因多次重复发布同一条信息IP地址被本站屏蔽";
                }
                if (string.IsNullOrEmpty(erroMessage))
                {
                    if (body.Length < 100)
                    {
                        erroMessage = body.Trim();
                    }
                    else
                    {
                        erroMessage = StringResource.FormError;
                    }
                }
            }
            return erroMessage;
        }


        /// <summary>
        /// Sends at most the first five images, one at a time, to the temporary upload handler.
        /// Each reply's "path" value is added as another hddNewPhotoName field, so the form carries
        /// one same-named field per uploaded photo. Uploads with an empty reply or no path are
        /// skipped with no error.
        /// </summary>
        private void UploadImages()
        {
            List<HouseImage> images = CurrentHouseData.AllImages;
            if (images.Count > 5)
            {
                images = images.GetRange(0, 5);
            }
            if (images.Count > 0)
            {
                string upUrl = GetContextUrl(CurUrl, "/User/modal_UpLoadTempImage.aspx?water=false");
                Dictionary<string, string> formFields = new Dictionary<string, string>();
               
                formFields["Upload"] = "Submit Query";
                foreach (HouseImage img in images)
                {
                    formFields["Filename"] =  Path.GetFileName( img.LocalImage);
                    string body = UploadImage(img, formFields, null, upUrl, CurUrl, "Filedata", "application/octet-stream");
                    if (!string.IsNullOrEmpty(body))
                    {
                        string photoPath = null;
                        CrawlHelper.TrySubString(body, "\"path\":\"", "\"}", ref photoPath);
                        if (!string.IsNullOrEmpty(photoPath))
                        {
                            curPage.AddField(new TextField("hddNewPhotoName", photoPath));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Walks each div with class "form-group" and takes its label from the first nested div's
        /// text, or else from the group's own text. The first keyword the label contains decides
        /// how the group's inputs are filled by position. Because of that, the order of the
        /// branches matters when a label holds more than one keyword.
        /// </summary>
        private void FillForm()
        {
            curPage.SetValue("dizhi", CurrentHouseData.Address);

            foreach (var ele in curPage.Form.GetElementsByTagName("div"))
            {
                if (ele.CssClass == "form-group")
                {
                    string lableName = null;
                    List<Openlab.Utils.Html.HtmlElement> listFormGroup = ele.GetElementsByTagName("div");
                    if (listFormGroup.Count > 0)
                    {
                        lableName = listFormGroup[0].Text.Trim();
                    }
                    if (string.IsNullOrEmpty(lableName))
                    {
                        lableName = ele.Text.Trim();
                    }

                    if (lableName.Contains("小区名称"))
                    {
                        listFormGroup = ele.GetElementsByTagName("input");
                        curPage.SetFieldValue(listFormGroup[0], CurrentHouseData.AreaName);
                    }
                    else if (lableName.Contains("位置"))
                    {
                        listFormGroup = ele.GetElementsByTagName("select");

                        // The position select is chosen by the text of CurrentHouseData.Wymc. Its
                        // resulting value is the group key into _dictArea, for a second district
                        // field.
                        curPage.SetSelectByText(listFormGroup[0], CurrentHouseData.Wymc, 1);

                        string areaTeam = curPage.GetFieldByHtmlElement(listFormGroup[0]).FieldValue;
                        Dictionary<string, string> dictValue = null;
                        if (_dictArea.TryGetValue(areaTeam, out dictValue))
                        {
                            string areaValue = string.Empty;
                            // Defaults to the group's first option, but the last option whose text
                            // contains CommName wins.
                            foreach (KeyValuePair<string, string> dictKv in dictValue)
                            {
                                if (string.IsNullOrEmpty(areaValue))
                                {
                                    areaValue = dictKv.Key;
                                }
                                if (CrawlHelper.ContainsString(dictKv.Value, CurrentHouseData.CommName))
                                {
                                    areaValue = dictKv.Key;
                                }
                            }
                            curPage.SetValue("DiQuanDrop", areaValue);
                        }

                    }
                    else if (lableName.Contains("房屋户型"))
                    {
                        // The four inputs are, in order, rooms, halls, toilets and build area.
                        listFormGroup = ele.GetElementsByTagName("input");
                        var houseType = CurrentHouseData.HouseType;
                        curPage.SetFieldValue(listFormGroup[0], houseType.RoomCount.ToString());
                        curPage.SetFieldValue(listFormGroup[1], houseType.OfficeCount.ToString());
                        curPage.SetFieldValue(listFormGroup[2], houseType.ToiletCount.ToString());

                        curPage.SetFieldValue(listFormGroup[3], CurrentHouseData.BuildArea.ToString());
                    }
                    else if (lableName.Contains("租金"))
                    {
                        listFormGroup = ele.GetElementsByTagName("input");
                        curPage.SetFieldValue(listFormGroup[0], CurrentHouseData.Price.ToString());
                    }
                    else if (lableName.Contains("总价"))
                    {
                        listFormGroup = ele.GetElementsByTagName("input");
                        curPage.SetFieldValue(listFormGroup[0], CurrentHouseData.Price.ToString());
                        // Unit price is the total price times 10000 divided by area. For example,
                        // price 100 and area 80 give 12500.
                        curPage.SetFieldValue(listFormGroup[1], (int)(CurrentHouseData.Price * 10000 / CurrentHouseData.BuildArea) + "");
                    }
                    else if (lableName.Contains("首付"))
                    {
                        listFormGroup = ele.GetElementsByTagName("input");

                        // The down payment is 30% of the price. The monthly figure is 70% of the
                        // price times 10000, multiplied by ratio() and divided by 240. For price
                        // 100: the down payment is 30, the loan is 700000, and 700000 × 1.796 /
                        // 240 gives 5239.
                        curPage.SetFieldValue(listFormGroup[0], (int)(CurrentHouseData.Price * 0.3) + "");

                        double money = CurrentHouseData.Price * 0.7 * 10000;
                        double fenzi = money * ratio();
                        double fenmu = 240;
                        int result = (int)(fenzi/fenmu);

                        curPage.SetFieldValue(listFormGroup[1], result + "");
                    }
                    else if (lableName.Contains("类型"))
                    {
                        listFormGroup = ele.GetElementsByTagName("select");

                        // Only the third and fourth selects in this group are set, to fitment and
                        // orientation. The first two keep their page defaults.
                        curPage.SetSelectByText(listFormGroup[2], CurrentHouseData.ShortGanjiFitmentType, 1);

                        curPage.SetSelectByText(listFormGroup[3], CurrentHouseData.ShortHouseOri, 1);                       
                    }
                    else if (lableName.Contains("产权"))
                    {
                        listFormGroup = ele.GetElementsByTagName("input");
                        curPage.SetFieldValue(listFormGroup[0], CurrentHouseData.HouseAge.ToString());
                    }
                    else if (lableName.Contains("楼层"))
                    {
                        listFormGroup = ele.GetElementsByTagName("input");
                        curPage.SetFieldValue(listFormGroup[0], CurrentHouseData.HouseFloor.ProFloor.ToString());
                        curPage.SetFieldValue(listFormGroup[1], CurrentHouseData.HouseFloor.FloorNum.ToString());
                    }
                    else if (lableName.Contains("标题"))
                    {
                        listFormGroup = ele.GetElementsByTagName("input");
                        curPage.SetFieldValue(listFormGroup[0], CurrentHouseData.Title);
                    }
                    else if (lableName.Contains("一句话广告"))
                    {
                        listFormGroup = ele.GetElementsByTagName("input");
                        // Falls back to the listing title when no one-line advert text is given.
                        if (string.IsNullOrEmpty(CurrentHouseData.RentData.YjhTitle))
                        {
                            curPage.SetFieldValue(listFormGroup[0], CurrentHouseData.Title);
                        }
                        else
                        {
                            curPage.SetFieldValue(listFormGroup[0], CurrentHouseData.RentData.YjhTitle);
                        }
                    }
                    else if (lableName.Contains("配套设施"))
                    {
                        listFormGroup = ele.GetElementsByTagName("input");
                        // Ticks the checkboxes whose following text matches the facilities in
                        // RentData.HouseHave.
                        curPage.SelectedCheckboxByNextText(listFormGroup[0], CurrentHouseData.RentData.HouseHave, false);
                    }
                    else if (lableName.Contains("详细介绍"))
                    {
                        listFormGroup = ele.GetElementsByTagName("textarea");
                        curPage.SetFieldValue(listFormGroup[0], CurrentHouseData.Content);

                    }
                    else if (lableName.Contains("联系人"))
                    {
                        listFormGroup = ele.GetElementsByTagName("input");
                        curPage.SetFieldValue(listFormGroup[0], DisplayName);
                    }
                    else if (lableName.Contains("联系电话"))
                    {
                        listFormGroup = ele.GetElementsByTagName("input");
                        curPage.SetFieldValue(listFormGroup[0], MobileNo);
                    }                  
                }
            }
        }

        /// <summary>
        /// Area options grouped by the position select's value, mapping each option value to its
        /// text. It is filled once in PostHouseData and read in FillForm.
        /// </summary>
        Dictionary<string, Dictionary<string, string>> _dictArea = null;

        /// <summary>
        /// Uses a monthly rate of 6.55% / 12, about 0.0054583, over 240 months: the annuity's total
        /// repayment over the loan, 240 × rate × (1 + rate)^240 / ((1 + rate)^240 - 1), about 1.796.
        /// </summary>
        private double ratio()
        {
            double months = 240;
            double fenzi, fenmu;
            double month_rate = 6.55 / 12 / 100;   //20年以上0.0655
            fenzi = months * month_rate * power((1 + month_rate), months);
            fenmu = power((1 + month_rate), months) - 1;

            return fenzi / fenmu;
        }


        /// <summary>
        /// Starts from 1 and multiplies by s n times, so it returns s to the nth power.
        /// </summary>
        double power(double s, double n)
        {
            double result;
            result = 1;
            for (int i = 0; i < n; i++)
            {
                result = result * s;
            }
            return result;

        }
    }
}
