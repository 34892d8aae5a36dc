/*
 * Posts one property listing to a classifieds site by driving its HTML pages over HTTP, and can
 * delete a posted one. LoginProc signs in through the site's login form. PostHouseData opens the
 * category page chosen by CurPostUrl and walks city, district and area links with GetSelectNextUrl
 * until it reaches a page with the listing form, then hands that page to FillForm. FillForm fills
 * curPage, attaches photos, and either submits at once or asks the user for a captcha; the answer
 * comes back through InputImageCodeCallback into SubmitForm. curPage, CurUrl, imgInputName and
 * tryPostCount are shared across these steps, so each posting must run them in that order on one
 * instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using HouseClient;
using HouseCommon;
using Openlab.Utils;
using Openlab.Utils.Http;
using Openlab.Utils.Html;
using System.Collections.Specialized;
using System.IO;
using System.Drawing;


namespace HouseClient
{
    //=====================================================================================
    // Description : 发布网站房屋数据

    //发布 出售/出租 楼盘/个人/写字楼/商铺
    public class PostMeltaria : HousePostBase
    {
        /// <summary>
        /// Login page URL; LoginProc downloads it first so the form's own fields and action can be
        /// reused for the post.
        /// </summary>
        string loginUrl = "http://www.meltaria.cn/code/bin/login/login_form.php";

        /// <summary>
        /// The {0} placeholder takes a cattrace value supplied by CurPostUrl or CheckLogin.
        /// </summary>
        string postBaseUrl = "http://www.meltaria.cn/code/bin/post/choice_cat_geo.php?act=&geotrace=&cattrace={0}";
        //卖-楼盘 出租-楼盘
        //出售-个人 出租-个人
        //出租-家装 出售-家装
        // 777;749;738;719;765;740;721;792;806;788;795;732
      
        HousePostWebPage curPage = null;
        /// <summary>
        /// Prefix for every log message written by this class, so entries can be traced to the
        /// method that wrote them.
        /// </summary>
        string Tag = "PostMeltaria.";

        /// <summary>
        /// Name of the captcha input found by FillForm; it stays null when the form has no captcha
        /// row, and SubmitForm then posts without a code.
        /// </summary>
        private string imgInputName = null;
        private int _imageCodeSubmitCount = 0;

        /// <summary>
        /// Hands UTF-8 to HousePostBase as the encoding and resets the per-posting counters.
        /// </summary>
        public PostMeltaria()
            : base(Encoding.UTF8)
        {
            InitPost();
        }

        /// <summary>
        /// The base check loads the category page for cattrace 777 and treats the greeting text 亲爱的
        /// in the response as proof of being signed in.
        /// </summary>
        public override bool CheckLogin()
        {
            return base.CheckLogin(string.Format(postBaseUrl, "777"), "亲爱的");
        }

        /// <summary>
        /// Called from the constructor and again at the start of every PostHouseData, so counters
        /// never carry over from one listing to the next.
        /// </summary>
        private void InitPost()
        {
            _imageCodeSubmitCount = 0;
        }

        /// <summary>
        /// Only a page showing the member-login heading is treated as the login form. An empty
        /// download or any other page is logged or skipped via DoNext, and no login failure is
        /// reported in that case. After the post, the success text reports success and the
        /// wrong-password text reports LoginErrorUser. Any other body is logged and reported as a
        /// form error.
        /// </summary>
        protected override void LoginProc()
        {
            // CurUrl must be set before GetContextUrl resolves the form action, and it also serves
            // as the referer for the post.
            base.CurUrl = loginUrl;
            string body = PostHelper.DownloadString(loginUrl);
            if (!string.IsNullOrEmpty(body))
            {
                if (body.Contains("会员登录"))
                {
                    curPage = HousePostWebPage.Create(body);
                    curPage.GetFieldByName("login_id").FieldValue = CurrentSiteUser.UserName;
                    curPage.GetFieldByName("password").FieldValue = CurrentSiteUser.Password;

                    // The action attribute may be relative, so it is resolved against the login
                    // page URL; a missing action becomes the empty string.
                    string url = curPage.Form.GetAttributeString("action", string.Empty);
                    url = GetContextUrl(CurUrl, url);
                    PostHelper.PostForm(url, CurUrl, curPage, null, ref body);
                    if (!string.IsNullOrEmpty(body))
                    {
                        if (body.Contains("登录成功"))
                        {
                            LoginCallback(true, string.Empty);
                        }
                        else
                        {
                            string msg = string.Empty;
                            if (body.Contains("密码错误"))
                            {
                                msg = StringResource.LoginErrorUser;
                            }
                            else
                            {
                                msg = StringResource.FormError;
                                LogManager.Error(Tag + "LoginProc 1:" + body);
                            }
                            LoginCallback(false, msg);
                        }
                    }
                    else
                    {
                        DoNext();
                    }


                }
                else
                {
                    LogManager.Error(Tag + "LoginProc:" + body);
                    DoNext();
                }
            }
            else
            {
                DoNext();
            }
        }

        /// <summary>
        /// 逐级选择地名
        /// </summary>
        private string GetSelectNextUrl(string body, string text,
            string defaultStyle, bool canSelectFirst, string eleId)
        {
            // Returns the href of the first link whose text contains text. Links are taken from
            // element eleId when it is given, otherwise from the whole page. If eleId is given but
            // not found, the result is null. Relative hrefs are made absolute against CurUrl.
            string url = null;
            HtmlDocument sectPage = HtmlDocument.Create(body);
            List<HtmlElement> aList = null;
            if (!string.IsNullOrEmpty(eleId))
            {
                HtmlElement subEle = sectPage.GetElementById(eleId);
                if (subEle != null)
                {
                    aList = subEle.GetElementsByTagName("a");
                }
            }
            else
            {
                aList = sectPage.GetElementsByTagName("a");
            }

            bool find = false;
            if (aList != null)
            {

                // Each pass either finds a link, shortens text by one character, or breaks, so the
                // loop always ends.
                while (true)
                {
                    foreach (var item in aList)
                    {
                        if (!string.IsNullOrEmpty(item.Text) &&
                            CrawlHelper.ContainsString(item.Text, text))
                        {
                            url = item.GetAttributeString("href", string.Empty);
                            find = true;
                            break;
                        }
                    }
                    if (!find)
                    {
                        // Text is shortened from the right and retried down to two characters; for
                        // example "abcd" is tried as "abcd", then "abc", then "ab", and then the
                        // fallback decides.
                        if (text.Length > 2)
                        {
                            text = text.Substring(0, text.Length - 1);
                        }
                        else
                        {
                            // Fallback to the first link whose href contains defaultStyle,
                            // compared case-insensitively. PostHouseData allows this for district
                            // and area levels but never for the city level.
                            if (canSelectFirst)
                            {
                                foreach (var item in aList)
                                {
                                    string curUrl = item.GetAttributeString("href", string.Empty);
                                    if (!string.IsNullOrEmpty(curUrl))
                                    {
                                        if (curUrl.IndexOf(defaultStyle,
                                             StringComparison.InvariantCultureIgnoreCase) > -1)
                                        {
                                            url = curUrl;
                                            break;
                                        }
                                    }
                                }
                            }
                            // Ends the search even when the fallback found nothing, leaving url
                            // null for the caller to treat as "not found".
                            break;
                        }
                    }
                    else
                    {
                        break;
                    }
                }

                if (!string.IsNullOrEmpty(url))
                {
                    if (!url.StartsWith("http://", StringComparison.InvariantCultureIgnoreCase))
                    {
                        if (url.StartsWith("?", StringComparison.InvariantCultureIgnoreCase))
                        {
                            // A query-only href replaces CurUrl's query; for example CurUrl
                            // "/a/b.php?x=1" with href "?y=2" gives "/a/b.php?y=2", and a CurUrl
                            // without "?" simply gets the href appended.
                            int queryStart = CurUrl.IndexOf('?');
                            if (queryStart > 0)
                            {
                                url = CurUrl.Substring(0, queryStart) + url;
                            }
                            else
                            {
                                url = CurUrl + url;
                            }
                        }
                        else
                        {
                            url = GetContextUrl(CurUrl, url);
                        }
                    }
                }
            }
            return url;
        }

        protected override void PostHouseData()
        {
            // tryPostCount allows SubmitForm exactly one resubmission, so it is reset for each
            // listing.
            tryPostCount = 0;
            InitPost();
            bool cityOnFirstPage = false;
            // The category page becomes CurUrl, the base for resolving location links and the
            // referer for the following downloads.
            base.CurUrl = CurPostUrl;
            string body = PostHelper.DownloadString(CurUrl, CurUrl);
            // First looks for the user's city directly among the category page links, with no
            // fallback to an arbitrary link.
            string url = GetSelectNextUrl(body, HouseGlobal.CurrentUser.City, "geo=", false, null);

            // cityOnFirstPage only records whether the city was found without going through its
            // province.
            cityOnFirstPage = !string.IsNullOrEmpty(url);
            if (!cityOnFirstPage)
            {
                // If the city is not listed, its province from AreaConfig is tried. The city is
                // then searched for on the province page.
                url = GetSelectNextUrl(body,
             HouseCommon.AreaConfig.GetProvince(HouseGlobal.CurrentUser.City), "geo=", false, null);
                if(!string.IsNullOrEmpty(url))
                {
                    body = PostHelper.DownloadString(url, CurUrl);
                    url = GetSelectNextUrl(body, HouseGlobal.CurrentUser.City, "geo=", false, null);
                }
            }

            if (!string.IsNullOrEmpty(url))
            {
                body = PostHelper.DownloadString(url, CurUrl);
                // A page containing the label 标题: is taken to be the listing form, so the location
                // walk stops there.
                if (body.Contains("标题:"))
                {
                    // CurUrl is moved to the form page, because the captcha URL and the submit URL
                    // are resolved against it and it is sent as the referer.
                    CurUrl = url;
                    curPage = HousePostWebPage.Create(body);
                    FillForm();
                }
                else
                {
                    // Second level: looks for Wymc among the links inside subgeolinks, falling
                    // back to the first geo= link.
                    url = GetSelectNextUrl(body, CurrentHouseData.Wymc,
                  "geo=", true, "subgeolinks");
                    if (!string.IsNullOrEmpty(url))
                    {
                        body = PostHelper.DownloadString(url, CurUrl);
                        if (body.Contains("标题:"))
                        {
                            CurUrl = url;
                            curPage = HousePostWebPage.Create(body);
                            FillForm();
                        }
                        else
                        {
                            // Third level: looks for CommName the same way; at this depth any
                            // non-empty page is used as the form without checking for the title
                            // label.
                            url = GetSelectNextUrl(body, CurrentHouseData.CommName,
                          "geo=", true, "subgeolinks");
                            if (!string.IsNullOrEmpty(url))
                            {
                                body = PostHelper.DownloadString(url, CurUrl);
                                if (!string.IsNullOrEmpty(body))
                                {
                                    CurUrl = url;
                                    curPage = HousePostWebPage.Create(body);
                                    FillForm();
                                }
                                else
                                {
                                    DoNext();
                                }
                            }
                            else
                            {
                                // Each level that yields no link ends the item with its own
                                // message through PostNext instead of DoNext.
                                PostNext("该地段未找到，请联系客服");
                            }
                        }
                    }
                    else
                    {
                        PostNext("该区域未找到，请联系客服");
                    }
                }
            }
            else
            {
                PostNext("该城市未找到，请联系客服");
            }
        }



        /// <summary>
        /// 尝试在页面中查找房源查看地址http://bengbu.meltaria.cn/sale_house/1037994.html
        /// </summary>
        /// <param name="html"></param>
        /// <param name="url"></param>
        /// <returns></returns>
        private bool TryGetViewHouseUrl(string html, out string url)
        {
            // Returns the first link on the result page whose href matches the listing view
            // pattern. Parse errors are logged and give false, so a failure here never stops
            // SubmitForm.
            url = string.Empty;
            try
            {
                // The pattern needs word characters as subdomain, one word-character path segment
                // and a numeric .html file name.
                Regex reg = new Regex(@"http://\w{1,}\.meltaria\.cn/\w{1,}/\d{1,}\.html");
                HtmlDocument doc = HtmlDocument.Create(html);
                foreach (HtmlLinkElement item in doc.Links)
                {
                    if (reg.IsMatch(item.GetAttributeString("href", string.Empty)))
                    {
                        url = item.GetAttributeString("href", string.Empty);
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                LogManager.Error(ex.ToString());
            }

            return !string.IsNullOrEmpty(url);
        }

        /// <summary>
        /// Each ul of the form is matched by the first label its text contains, and
        /// CurrentHouseData values are written into that row's controls by position. Because of
        /// this, each branch relies on its row holding at least as many controls as it indexes.
        /// Rows with no matching label are left as the page delivered them.
        /// </summary>
        private void FillForm()
        {
            // Cleared so that a form without a captcha row leaves it null and SubmitForm is called
            // without a code.
            imgInputName = null;
            foreach (var item in curPage.Form.GetElementsByTagName("ul"))
            {
                string text = item.Text;
                if (!string.IsNullOrEmpty(text))
                {
                    if (text.Contains("标题:"))
                    {
                        var subList = item.GetElementsByTagName("input");
                        // The title is passed to SubOrFillString with 6 and 64 as bounds, so its
                        // length is adjusted to the range the form accepts.
                        curPage.SetFieldValue(subList[0],
                            CrawlHelper.SubOrFillString(CurrentHouseData.Title, 6, 64));                       
                    }
                    else if (text.Contains("小区地址:"))
                    {
                        var subList = item.GetElementsByTagName("input");
                        curPage.SetFieldValue(subList[0], CurrentHouseData.AreaName);
                    }
                    else if (text.Contains("房龄:"))
                    {
                        var subList = item.GetElementsByTagName("input");
                        curPage.SetFieldValue(subList[0], CurrentHouseData.HouseAgeShort.ToString());
                    }
                    else if (text.Contains("性质:"))
                    {
                        var subList = item.GetElementsByTagName("input");
                        // Selects the radio with value "1" in this row.
                        curPage.SelectedRadioByValue(subList[0], "1");
                    }
                    else if (text.Contains("价格:") || text.Contains("月租:") || text.Contains("租金:"))
                    {
                        var subList = item.GetElementsByTagName("input");
                        // The price is truncated toward zero by the int cast; for example 1234.9
                        // is sent as "1234".
                        curPage.SetFieldValue(subList[0], ((int)CurrentHouseData.Price).ToString());
                        subList = item.GetElementsByTagName("select");
                        if (subList.Count > 0)
                        {
                            string style = null;
                            // Commercial rentals always show 元/月 as the unit; every other type
                            // uses the text produced from the rent payment mode.
                            if (CurrentHouseData.SubType == HouseDataSubType.RentCommecial)
                            {
                                style = "元/月";
                            }
                            else
                            {
                                style = CurrentHouseData.RentData.Payment.To58String();
                            }
                            curPage.SetSelectByText(subList[0], style, 0);
                        }
                    }
                    else if (text.Contains("居室:"))
                    {
                        // Room count is set only for sales and whole rentals. Counts 1 to 4 select
                        // their own radio, and any other count selects "5"; for example 7 gives
                        // "5" and 0 also gives "5".
                        if (CurrentHouseData.DataType == HouseDataType.Sell
                            || CurrentHouseData.RentData.RentType == RentType.WholeRent)
                        {
                            var subList = item.GetElementsByTagName("input");
                            curPage.SelectedRadioByValue(subList[0],
                                ((CurrentHouseData.HouseType.RoomCount > 0 && CurrentHouseData.HouseType.RoomCount < 5)
                                ? CurrentHouseData.HouseType.RoomCount : 5).ToString());
                        }
                    }
                    else if (text.Contains("整套户型:"))
                    {
                        // Four inputs in order: RoomCount, OfficeCount, ToiletCount,
                        // CookroomCount.
                        var subList = item.GetElementsByTagName("input");
                        curPage.SetFieldValue(subList[0], CurrentHouseData.HouseType.RoomCount.ToString());
                        curPage.SetFieldValue(subList[1], CurrentHouseData.HouseType.OfficeCount.ToString());
                        curPage.SetFieldValue(subList[2], CurrentHouseData.HouseType.ToiletCount.ToString());
                        curPage.SetFieldValue(subList[3], CurrentHouseData.HouseType.CookroomCount.ToString());
                    }
                    else if (text.Contains("楼层:"))
                    {
                        var subList = item.GetElementsByTagName("input");
                        // ProFloor goes into the first input and FloorNum into the second.
                        curPage.SetFieldValue(subList[0], CurrentHouseData.HouseFloor.ProFloor.ToString());
                        curPage.SetFieldValue(subList[1], CurrentHouseData.HouseFloor.FloorNum.ToString());
                    }
                    else if (text.Contains("楼盘名称:"))
                    {
                        var subList = item.GetElementsByTagName("input");
                        curPage.SetFieldValue(subList[0], CurrentHouseData.AreaName);
                    }
                    else if (text.Contains("面积:"))
                    {
                        var subList = item.GetElementsByTagName("input");
                        // The area is truncated like the price; for example 89.6 is sent as "89".
                        curPage.SetFieldValue(subList[0], ((int)CurrentHouseData.BuildArea).ToString());
                    }
                    else if (text.Contains("朝向:"))
                    {
                        // The first select takes HouseOri. A second select, when the row has one,
                        // takes ShortFitmentType for whole rentals and Restrict otherwise.
                        var subList = item.GetElementsByTagName("select");
                        curPage.SetSelectByText(subList[0], CurrentHouseData.HouseOri, 0);

                        if (subList.Count > 1)
                        {
                            if (CurrentHouseData.RentData.RentType == RentType.WholeRent)
                            {
                                curPage.SetSelectByText(subList[1], CurrentHouseData.ShortFitmentType, 0);
                            }
                            else
                            {
                                curPage.SetSelectByText(subList[1], CurrentHouseData.RentData.Restrict, 0);
                            }
                        }
                    }
                    else if (text.Contains("是否中介:"))
                    {
                        var subList = item.GetElementsByTagName("input");
                        // Selects the radio with value "2" in this row.
                        curPage.SelectedRadioByValue(subList[0], "2");
                    }
                    else if (text.Contains("所属商圈:"))
                    {
                        var subList = item.GetElementsByTagName("input");
                        curPage.SetFieldValue(subList[0], CurrentHouseData.CommName);
                    }
                    else if (text.Contains("房屋配置:"))
                    {
                        var subList = item.GetElementsByTagName("input");
                        // Passes the HouseHave list to SelectedCheckboxByNextText, starting from
                        // the row's first input.
                        curPage.SelectedCheckboxByNextText(subList[0], CurrentHouseData.RentData.HouseHave);
                    }
                    else if (text.Contains("具体地区:"))
                    {
                        var subList = item.GetElementsByTagName("input");
                        curPage.SetFieldValue(subList[0], CurrentHouseData.Address);
                    }
                    else if (text.Contains("补充说明:"))
                    {
                        var subList = item.GetElementsByTagName("textarea");
                        string content = CurrentHouseData.ContentText;
                        // A description under 25 characters goes to SubOrFillString with bounds 25
                        // and 100 and gets a space run plus a random number appended. A longer one
                        // is cut to 9000 characters with HouseHelper.SubString.
                        if (content.Length < 25)
                        {
                            content = CrawlHelper.SubOrFillString(content, 25, 100);
                            content += "    " + _ran.Next(9999);
                        }
                        else
                        {
                            content = HouseHelper.SubString(content, 9000);
                        }
                        curPage.SetFieldValue(subList[0], content);
                    }
                    else if (text.Contains("联系人:"))
                    {
                        var subList = item.GetElementsByTagName("input");
                        curPage.SetFieldValue(subList[0], HouseGlobal.CurrentUser.DisplayName);
                    }
                    else if (text.Contains("电子邮箱:"))
                    {
                        var subList = item.GetElementsByTagName("input");
                        curPage.SetFieldValue(subList[0], HouseGlobal.CurrentUser.Email);
                    }
                    else if (text.Contains("验证码:"))
                    {
                        var subList = item.GetElementsByTagName("input");
                        // Only the captcha field's name is remembered here; SubmitForm writes the
                        // code into it once the user has typed it.
                        TextField captchaField = curPage.GetFieldByHtmlElement(subList[0]);
                        imgInputName = captchaField.FieldName;
                    }
                }

            }
            // The phone field is always set from MobileNo, whatever rows the form has.
            curPage.GetFieldByName("phone").FieldValue = MobileNo;
            var subwayField = curPage.GetFieldByName("extvalues[SUBWAYSTATIONA]");
            // <input type="radio" name="extvalues[SUBWAYSTATIONA]" value="1" checked="checked"/>无 
            if (subwayField != null && string.IsNullOrEmpty(subwayField.FieldValue))
            {
                subwayField.FieldValue = "1";
            }
            // At most eight photos are attached; for example, of 11 images only the first 8 are
            // sent, each as an imagefile[] part with type image/pjpeg.
            int max = 8;
            List<HouseImage> images = CurrentHouseData.AllImages;
            if (images.Count > max)
            {
                images = images.GetRange(0, max);
            }
            foreach (var item in images)
            {
                FileTextField field = new FileTextField(null, item, "imagefile[]", "image/pjpeg");
                curPage.AddField(field);
            }


            // Without a captcha the form is posted at once. Otherwise a captcha image is fetched
            // and shown to the user, and posting resumes when InputImageCodeCallback receives the
            // answer.
            if (string.IsNullOrEmpty(imgInputName))
            {
                SubmitForm(string.Empty);
            }
            else
            {
                UserInputImageCode(new InputImageCodeArgs(this, ReGetImageCode(), "请输入发布验证码"));
            }
        }
        private string _deleteUrl
        {
            get
            {
                // The {0} placeholder takes CurDataRefId in DeleteHouseData; veri is sent empty.
                return "http://www.meltaria.cn/code/bin/post/post_action.php?cmd=confirmdel&mid={0}&veri=";
            }
        }
        private string CurPostUrl
        {
            get
            {
                // Picks cattrace from SubType, DataType and RentType. BuyOffice and RentCommecial
                // each split into sale, whole rental and other rental. Every other subtype splits
                // sales by BuyCommunity, and splits whole rentals the same way. For example, a
                // rental that is not a whole rental and is neither BuyOffice nor RentCommecial
                // gets 732.
                string cattrace = null;
                //777 // 出售楼盘
                //749  // 租楼盘
                //738  // 出售合租
                //719  // 租合租
                //765  // 出售家装
                //740   // 出售整租
                //721   // 租整租
                //792    //出售车位 
                //806   //出售写字楼
                //788    // 出租写字楼
                //795   //出售商铺
                //732   //出租商铺
                if (CurrentHouseData.SubType == HouseDataSubType.BuyOffice)
                {
                    if(CurrentHouseData.DataType == HouseDataType.Sell)
                    {
                        cattrace = "777";
                    }
                    else
                    {
                        if (CurrentHouseData.RentData.RentType == RentType.WholeRent)
                        {
                            cattrace = "749";
                        }
                        else
                        {
                            cattrace = "765";
                        }
                    }

                }
                else if (CurrentHouseData.SubType == HouseDataSubType.RentCommecial)
                {
                    if (CurrentHouseData.DataType == HouseDataType.Sell)
                    {
                        cattrace = "806";
                    }
                    else
                    {
                        if (CurrentHouseData.RentData.RentType == RentType.WholeRent)
                        {
                            cattrace = "788";
                        }
                        else
                        {
                            cattrace = "795";
                        }
                    }

                }
                else
                {
                    if (CurrentHouseData.DataType == HouseDataType.Sell)
                    {
                        if (CurrentHouseData.SubType == HouseDataSubType.BuyCommunity)
                        {
                            cattrace = "738";
                        }
                        else
                        {
                            cattrace = "740";
                        }
                    }
                    else
                    {
                        if (CurrentHouseData.RentData.RentType == RentType.WholeRent)
                        {
                            if (CurrentHouseData.SubType == HouseDataSubType.BuyCommunity)
                            {
                                cattrace = "719";
                            }
                            else
                            {
                                cattrace = "721";
                            }
                        }
                        else
                        {
                            cattrace = "732";
                        }
                    }
                }
                return string.Format(postBaseUrl, cattrace);

            }
        }

        public override Image ReGetImageCode()
        {
            // The random n parameter makes each captcha request a new URL. The page is resolved
            // against CurUrl, which is also sent as the referer, so this only works after FillForm
            // has set CurUrl to the form page.
            string url = GetContextUrl(CurUrl, "/code/bin/verify/captcha.php?n=" + _ran.Next().ToString());
            return PostHelper.GetImage(url, CurUrl);
        }

        public override void ReGetImageCode(Action<Image> callback)
        {
            // Runs synchronously: the callback receives the image before this method returns.
            callback(ReGetImageCode());
        }

        /// <summary>
        /// Accepts one to seven digits and nothing else; for example "4821" passes, while "48a1"
        /// and "" are rejected.
        /// </summary>
        Regex regNum = new Regex(@"^\d{1,7}$");
        private int tryPostCount = 0;//首次请求未返回正确结果 添加一次尝试
        public override void InputImageCodeCallback(string imageCode, Action<bool, string> callback)
        {
            // Surrounding spaces from user input are removed before the digit check.
            imageCode = imageCode.Trim();
            if (regNum.IsMatch(imageCode))
            {
                // The callback is stored so SubmitForm can report whether the code was right; a
                // rejected format is answered immediately and nothing is posted.
                InputImageCodeCallbackHandler = callback;
                //等待回调发布下一条
                SubmitForm(imageCode);
            }
            else
            {
                callback(false, "图验必须为数字 或 图验格式不正确");
            }
        }

       

        private void SubmitForm(string imgCode)
        {
            // An empty code means the form has no captcha row, so imgInputName is not used;
            // otherwise imgInputName must have been set by FillForm.
            if (!string.IsNullOrEmpty(imgCode))
            {
                curPage.GetFieldByName(imgInputName).FieldValue = imgCode;
            }

            // The form and images are posted together through UploadImages to the insert action,
            // resolved against the form page URL.
            string url = GetContextUrl(CurUrl, "/code/bin/post/post_action.php?up=/code/bin/post/post_msg.php&cmd=insert");
            string resultContent = null;
            PostHelper.UploadImages(url, CurUrl, curPage, null, ref resultContent);
            if (!string.IsNullOrEmpty(resultContent))
            {
                // The success text alone does not end the item; a view link must also be found on
                // the result page, otherwise the post is retried or reported as failed.
                if (resultContent.Contains("发布成功"))
                {
                    if (InputImageCodeCallbackHandler != null)
                    {
                        // The captcha prompt is answered and then cleared, so no later path in
                        // this call can invoke it a second time.
                        InputImageCodeCallbackHandler(true, string.Empty);
                        InputImageCodeCallbackHandler = null;
                    }
                    string viewUrl = string.Empty;
                    if (TryGetViewHouseUrl(resultContent, out viewUrl))
                    {
                        // The matched view link is stored as the item's result through
                        // HousePostStatus.
                        ItemPostStop(HousePostStatus.Create(true, viewUrl));
                    }
                    else
                    {
                        LogManager.Error(Tag + "SubmitForm 2:" + resultContent);
                        string msg = string.Empty;
                        if (resultContent.Contains("系统认证"))
                        {
                            msg = "您的信息不会立即可见,需要易登网审核。";
                        }

                        // Success text without a view link and without the review notice triggers
                        // one resubmission of the same page and code: tryPostCount goes from 0 to
                        // 1, and a second such result reaches PostNext.
                        if (tryPostCount == 0 && string.IsNullOrEmpty(msg))
                        {
                            tryPostCount++;
                            SubmitForm(imgCode);
                        }
                        else
                        {
                            PostNext(string.IsNullOrEmpty(msg) ? StringResource.FormError : msg);
                        }

                    }
                }
                else
                {
                    string msg = string.Empty;
                    string errkey = string.Empty;
                    NameValueCollection nv = null;
                    // The error details come from PostHelper.Url after the upload: nv holds its
                    // query, and errMsg holds the URL-decoded err parameter.
                    CrawlHelper.ParseUrl(PostHelper.Url, out nv);
                    string errMsg = HttpUtility.UrlDecode(HouseHelper.Instance.GetUrlParamByName(PostHelper.Url, "err"));
                    if (nv != null && !string.IsNullOrEmpty(nv["err"]))
                    {
                        errkey = nv["errkey"];
                        if (!string.IsNullOrEmpty(errkey))
                        {
                            switch (errkey)
                            {
                                // A wrong captcha with a pending prompt reports false and returns
                                // without ending the item, so the user can enter a new code for
                                // the same filled page. Without a pending prompt it falls through
                                // to the general failure path.
                                case "number":
                                    if (InputImageCodeCallbackHandler != null)
                                    {
                                        InputImageCodeCallbackHandler(false, "验证码不正确");
                                        InputImageCodeCallbackHandler = null;
                                        return;//重刷
                                    }
                                    break;
                                case "title":
                                    msg = "您已经发布过相似标题的房源.";
                                    break;
                                case "body":
                                    msg = "您已经发布过相似内容的房源.";
                                    break;
                            }
                        }
                    }

                    //不要过滤相同的html 会被判断为重复发布
                    PostHelper.CachePage[PostHelper.Url] = null;

                    // Any other failure closes the captcha prompt as accepted, and the actual
                    // result is then reported through PostNext.
                    if (InputImageCodeCallbackHandler != null)
                    {
                        InputImageCodeCallbackHandler(true, string.Empty);
                        InputImageCodeCallbackHandler = null;
                    }

                    LogManager.Error(Tag + "SubmitForm:" + resultContent);

                    if (resultContent.Contains("内容过于相近"))
                    {
                        errMsg = "您的信息内容与之前发布的内容过于相近";

                    }


                    // Message precedence: a non-empty err value or the similar-content text
                    // replaces earlier messages, and the review notice replaces everything. If
                    // nothing is left, StringResource.FormError is used.
                    if (!string.IsNullOrEmpty(errMsg))
                    {
                        msg = errMsg;
                    }

                    if (resultContent.Contains("系统认证"))
                    {
                        msg = "您的信息不会立即可见,需要易登网审核。";
                    }

                    PostNext(string.IsNullOrEmpty(msg) ? StringResource.FormError : msg);

                }
            }
            else
            {
                // An empty response is passed on with DoNext and no error message.
                DoNext();
            }
        }

        protected override void DeleteHouseData()
        {
            // The delete URL is requested with CurDataRefId, its response is not inspected, and
            // the item is always reported as successfully stopped.
            PostHelper.DownloadString(string.Format(_deleteUrl, CurDataRefId));
            ItemPostStop(new HousePostStatus(true, string.Empty));
        }
    }
}
