/*
 * Publishes, refreshes and deletes house listings on one listing site by driving its web forms
 * over HTTP. The base class calls LoginProc, and PostHouseData then downloads the publish form,
 * checks it and resolves the district and community. The user is then asked for an image code,
 * whose answer arrives in InputImageCodeCallback; that method checks the code, uploads the images
 * and calls Submit to post the filled form. _formHtmlDocument, _boroughId, _smallBorough and the
 * _uploadImg fields carry state between these steps, so they must run in that order. InitPost
 * resets this state at the start of each posting.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Net;
using System.Text;
using System.Web;
using System.Xml;
using HouseCommon.Communication;
using HouseCommon.Helper;
using HouseCommon.Model;
using HouseCommon.Net;
using HouseCommon.Util;
using HouseEntity;
using Openlab.Utils.Html;

namespace HouseClient
{
    /// <summary>
    /// 淘房网发布器
    /// </summary>
    public class PostSytatec : HousePostBase
    {
        /// <summary>
        /// Publish-form URL built on the city subdomain, with the user name as the id parameter.
        /// Sale listings and every other data type differ only in the TopicType value.
        /// </summary>
        private string _formUrl
        {
            get
            {
                if (CurrentHouseData.DataType == HouseDataType.SaleHouse)
                {
                    return string.Format(@"http://" + CityId + ".sytatec.cn/blogadmin_pubhouse.aspx?id={0}&TopicType=MA==", CurrentSiteUser.UserName);
                }
                else
                {
                    return string.Format(@"http://" + CityId + ".sytatec.cn/blogadmin_pubhouse.aspx?id={0}&TopicType=MQ==", CurrentSiteUser.UserName);
                }
            }
        }

        /// <summary>
        /// Parsed publish form from the latest PostHouseData. TryGetBoroughID searches it, and
        /// Submit rebuilds the form page from its HTML, so it must be set before either runs.
        /// </summary>
        private HtmlDocument _formHtmlDocument;
        /// <summary>
        /// The site pages are read and written as gb2312. InitPost clears the per-listing state
        /// before any posting begins.
        /// </summary>
        public PostSytatec()
            : base(Encoding.GetEncoding("gb2312"))
        {
            InitPost();
        }

        /// <summary>
        /// 初始化发布
        /// </summary>
        private void InitPost()
        {
            _formHtmlDocument = null;
            InitArea();
            InitImage();
        }

        /// <summary>
        /// Fills the login table by finding the cells labelled with the user-name and password
        /// captions, then posts it. It reports the outcome through LoginCallback instead of a
        /// return value.
        /// </summary>
        protected override void LoginProc()
        {
            #region 构建登录参数

            string loginUrl = "http://www.sytatec.cn/login.aspx";
            HousePostWebPage loginPage = HousePostWebPage.Create(PostHelper.DownloadString(loginUrl), "tr");
            loginPage.AppendLabel(new TextLabel { FindText = "用户名", Value = CurrentSiteUser.UserName });
            loginPage.AppendLabel(new TextLabel { FindText = "密　码", Value = CurrentSiteUser.Password });
            loginPage.Fill();

            #endregion

            #region 登录操作

            string infoPage = null;
            PostHelper.PostForm(loginUrl, loginPage, ref infoPage);
            string error = string.Empty;

            // Any error text found on the returned page means failure, and that text is passed on
            // as the message.
            if (TryGetLoginError(infoPage, out error))
            {
                LoginCallback(false, error);
            }
            else
            {
                // After a successful login, CityId "010" becomes "www", so every subdomain URL
                // built later uses the www host.
                if (CityId == "010")//北京自动转换网站类型
                {
                    CityId = "www";
                }
                // These cookies use the ".sytatec.cn" domain so they are sent to every city
                // subdomain.
                PostHelper.SetCookie(new Cookie("AJSTAT_ok_pages", "3", "/", ".sytatec.cn"));
                PostHelper.SetCookie(new Cookie("AJSTAT_ok_times", "1", "/", ".sytatec.cn"));
                PostHelper.SetCookie(new Cookie("OnLineUserInfo", "ok", "/", ".sytatec.cn"));
                LoginCallback(true, string.Empty);
            }
            #endregion
        }
        
        /// <summary>
        /// Runs the first half of a posting. Each early exit reports through DoNext or PostNext and
        /// stops, and a normal pass ends by asking the user for the upload image code. The rest of
        /// the posting continues in InputImageCodeCallback.
        /// </summary>
        protected override void PostHouseData()
        {
            // Clears the district, community and upload results left over from the previous
            // listing.
            InitPost();

            #region 初始化数据

            string formHTML = PostHelper.DownloadString(_formUrl);
            if (string.IsNullOrEmpty(formHTML))
            {
                // An empty or missing form page moves on to the next item without a message.
                DoNext();
                return;
            }

            // A redirect to the login page means the account may not open the publish form, and
            // the message tells the user to upgrade to an agent account.
            if (PostHelper.Url.IndexOf("login.aspx", StringComparison.InvariantCultureIgnoreCase) > -1)
            {
                PostNext("您是个人用户，请您升级为经纪人再进行发布");
                return;
            }

            _formHtmlDocument = HtmlDocument.Create(formHTML);

            // The form page itself carries the quota notice when the listing limit is reached.
            if (formHTML.Contains("数量限制"))
            {
                PostNext("您发布的房源超过了最大数量限制，请先删除以前的旧房源");
                return;
            }
            
            // The district search reads _formHtmlDocument, so it must come after the form is
            // parsed. It must also come before TryGetBorough, which uses _boroughId as its search
            // key.
            if (!TryGetBoroughID(out _boroughId))
            {
                PostNext(StringResource.WymcError);
                return;
            }
            if (!TryGetBorough(out _smallBorough))
            {
                PostNext(StringResource.CommonNameError);
                return;
            }

            UserInputImageCode(new InputImageCodeArgs(this, ReGetImageCode(), "请输入图片上传图验"));
            #endregion
        }

        /// <summary>
        /// Passes the sale publish-form URL and the community-name caption to the base check, which
        /// decides whether the session is still logged in.
        /// </summary>
        public override bool CheckLogin()
        {
            return base.CheckLogin(string.Format(@"http://" + CityId + ".sytatec.cn/blogadmin_pubhouse.aspx?id={0}&TopicType=MA==", CurrentSiteUser.UserName), "小区名称");
        }

        /// <summary>
        /// 提交信息
        /// </summary>
        private void Submit()
        {
            #region 验证码上传

            // Posts the publish form, built from the saved form HTML with one table row per field.
            // It runs only after the image code was accepted and the images were uploaded. It ends
            // with PostNext on a site error and with ItemPostStop otherwise.
            HousePostWebPage formPage = HousePostWebPage.Create(_formHtmlDocument.HTML, "tr");
            #region 获取房屋类型
            string typeId;
            string subTypeName = CurrentHouseData.SubTypeName;
            Dictionary<string, string> typeIds = new Dictionary<string, string>();
            typeIds["普通住宅"] = "0";
            typeIds["商铺"] = "2";
            typeIds["别墅"] = "3";
            typeIds["写字楼"] = "5";
            typeIds["仓库"] = "6";
            typeIds["厂房"] = "6";
            typeIds["车位"] = "7";
            // Finds the site's code for the property subtype. An exact key wins first. Otherwise
            // the first key that contains the subtype name is used, so "住宅" matches "普通住宅" and
            // gives "0". A name that matches nothing falls back to "0".
            if (!typeIds.TryGetValue(subTypeName, out typeId))
            {
                foreach (KeyValuePair<string, string> entry in typeIds)
                {
                    if (entry.Key.ContainsString(subTypeName))
                    {
                        typeId = entry.Value;
                        break;
                    }
                }
            }
            if (string.IsNullOrEmpty(typeId))
            {
                typeId = "0";
            }
            #endregion

            #region 填充信息
            //楼盘
            formPage.AppendLabel(new TextLabel { FindText = "小区名称", Value = CrawlHelper.SubOrFillString(CurrentHouseData.AreaName, 1, 8) });
            // Two selects share the district caption: index 0 takes the district id and index 1
            // the community name returned by the search.
            formPage.AppendLabel(new SelectLabel { FindText = "选择片区", Index = 0, Value = _boroughId });
            formPage.AppendLabel(new SelectLabel { FindText = "选择片区", Index = 1, Value = _smallBorough });

            //户型
            formPage.AppendLabel(new SelectLabel { FindText = "房屋类型", Index = 0, Value = "0", SetValueHanlder = (ele) => formPage.SetFieldValue(ele, typeId) });
            // The room count is capped at 6, so 7 rooms post "6" and 3 rooms post "3". The office
            // and toilet counts below are capped at 4 in the same way.
            formPage.AppendLabel(new SelectLabel { FindText = "户　　型", Index = 0, Value = (CurrentHouseData.HouseType.RoomCount < 6 ? CurrentHouseData.HouseType.RoomCount : 6).ToString() });
            formPage.AppendLabel(new SelectLabel { FindText = "户　　型", Index = 1, Value = (CurrentHouseData.HouseType.OfficeCount < 4 ? CurrentHouseData.HouseType.OfficeCount : 4).ToString() });
            formPage.AppendLabel(new SelectLabel { FindText = "户　　型", Index = 2, Value = (CurrentHouseData.HouseType.ToiletCount < 4 ? CurrentHouseData.HouseType.ToiletCount : 4).ToString() });

            //面积价格
            formPage.AppendLabel(new TextLabel { FindText = "建筑面积", Value = ((int)CurrentHouseData.BuildArea).ToString() });
            formPage.AppendLabel(new TextLabel { FindText = "价　　格", Value = CurrentHouseData.Price.ToString() });

            //楼层
            formPage.AppendLabel(new TextLabel { FindText = "楼　　层", Index = 0, Value = CurrentHouseData.HouseFloor.ProFloor.ToString() });
            formPage.AppendLabel(new TextLabel { FindText = "楼　　层", Index = 1, Value = CurrentHouseData.HouseFloor.FloorNum.ToString() });
            // Both decoration selects are chosen by option text through the handler, not by value.
            // Index 0 uses ShortFitmentType and index 1 uses HouseOri.
            formPage.AppendLabel(new SelectLabel { FindText = "装修状况", Index = 0, Value = string.Empty, SetValueHanlder = (ele) => formPage.SetSelectByText(ele, CurrentHouseData.ShortFitmentType, 1) });
            formPage.AppendLabel(new SelectLabel { FindText = "装修状况", Index = 1, Value = string.Empty, SetValueHanlder = (ele) => formPage.SetSelectByText(ele, CurrentHouseData.HouseOri, 1) });

            // Sale listings post a fixed first property-right value of "1" and the house age in
            // the second select. All other types post a rent type instead, where Entirety maps to
            // "整" and anything else to "合".
            if (CurrentHouseData.DataType == HouseDataType.SaleHouse)
            {
                //二手房
                formPage.AppendLabel(new SelectLabel { FindText = "产　　权", Index = 0, Value = "1" });
                formPage.AppendLabel(new SelectLabel { FindText = "产　　权", Index = 1, Value = CurrentHouseData.HouseAge.ToString() });
            }
            else
            {
                //个人出租信息
                formPage.AppendLabel(new SelectLabel { FindText = "租赁类型", Value = CurrentHouseData.RentData.RentType == RentType.Entirety ? "整" : "合" });
            }

            //标题内容
            formPage.AppendLabel(new TextLabel { FindText = "标　　题", Value = CrawlHelper.SubOrFillString(CurrentHouseData.Title, 6, 30) });
            formPage.AppendLabel(new TextLabel { FindId = "HouseContent", Value = CurrentHouseData.Content });

            //图片上传
            formPage.AppendLabel(new TextLabel { FindId = "newuploadfile", Value = _uploadImgResult });
            formPage.AppendLabel(new TextLabel { FindId = "upfilename", Value = _uploadImgResult });
            formPage.Fill();

            //价格
            formPage.SetValue("HouseMoney", CurrentHouseData.Price.ToString());
            #endregion

            string curHtml = null;
            PostHelper.PostForm(_formUrl, formPage, ref curHtml);
            string error = string.Empty;
            // A posting with no error marker counts as a success even if no listing link is then
            // found, in which case the status carries an empty URL.
            if (TryGetSubmitError(curHtml, out error))
            {
                PostNext(error);
            }
            else
            {
                string viewHouseUrl = string.Empty;
                TryGetViewHouseUrl(curHtml, out viewHouseUrl);
                ItemPostStop(HousePostStatus.Create(true, viewHouseUrl));
            }
            #endregion
        }

        #region GetValue

        /// <summary>
        /// 获取城市ID
        /// </summary>
        /// <param name="cityId"></param>
        /// <returns></returns>
        private bool TryGetCityId(out string cityId)
        {
            // Reads the city from a cookie in PostHelper's store, looked up with an empty domain.
            // Any lookup failure is logged and yields false with an empty id.
            cityId = string.Empty;
            try
            {
                Cookie cookie = PostHelper.FindCookie(string.Empty, "sytatecCityName");
                if (cookie != null)
                {
                    cityId = cookie.Value;
                }
            }
            catch (Exception ex)
            {
                LogManager.Error(ex.ToString());
            }
            return !string.IsNullOrEmpty(cityId);
        }

        /// <summary>
        /// 获取楼盘名称
        /// </summary>
        /// <param name="boroughID"></param>
        /// <returns></returns>
        private bool TryGetBoroughID(out string boroughID)
        {
            // Picks the first option of the BoroughID select whose text appears inside the
            // listing's Wymc value, and returns its value attribute. Failures are logged, and the
            // method returns false when no option matched.
            boroughID = string.Empty;
            try
            {
                HtmlElement boroughSelect = this._formHtmlDocument.GetElementById("BoroughID");
                if (boroughSelect != null)
                {
                    List<HtmlElement> elelist = boroughSelect.GetElementsByTagName("option");
                    if (elelist != null)
                    {
                        foreach (HtmlElement boroughEle in elelist)
                        {
                            if (CurrentHouseData.Wymc.ContainsString(boroughEle.Text))
                            {
                                boroughID = boroughEle.GetAttributeString("value", string.Empty);
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogManager.Error(ex.ToString());
            }
            return !string.IsNullOrEmpty(boroughID);
        }

        /// <summary>
        /// 查找房源对应于网站的ID
        /// </summary>
        private bool TryGetViewHouseUrl(string html, out string url)
        {
            // Scans the page returned after submitting for the new listing's link. The href found
            // is resolved against the form URL by GetContextUrl. Exceptions are logged and leave
            // the URL empty.
            url = string.Empty;
            try
            {
                HtmlDocument doc = HtmlDocument.Create(html);
                List<HtmlElement> anchors = doc.GetElementsByTagName("a");
                foreach (HtmlElement anchor in anchors)
                {
                    // Links containing "AddCompare" are the listing entries. Both titles go
                    // through RemovePunctuation with spaces removed before they are compared, and the first
                    // match wins.
                    if (anchor.HTML.ContainsString("AddCompare"))
                    {
                        string viewTitle = CrawlHelper.ClearStrings(CrawlHelper.RemovePunctuation(anchor.Text), " ");
                        string myTitle = CrawlHelper.ClearStrings(CrawlHelper.RemovePunctuation(CurrentHouseData.Title), " ");
                        if (viewTitle.ContainsString(myTitle))
                        {
                            url = anchor.GetAttributeString("href", string.Empty);
                            if (!string.IsNullOrEmpty(url))
                            {
                                url = GetContextUrl(_formUrl, url);
                            }
                            break;
                        }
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
        /// 获取登录错误
        /// </summary>
        /// <param name="html"></param>
        /// <param name="error"></param>
        /// <returns></returns>
        private bool TryGetLoginError(string html, out string error)
        {
            // Any non-empty error means the login failed. A page that matches none of the checks
            // below counts as success.
            error = string.Empty;

            HtmlDocument doc = HtmlDocument.Create(html);

            HtmlElement houseMain = null;
            // The "too frequent" notice is checked first and replaced with the shared resource
            // message.
            if (doc.Text.Contains("频繁"))
            {
                error = StringResource.LoginTooOftenError;
            }
            else if (OpenlabHtmlHelper.TryGetHtmlElement(doc, TryGetHEByTagEnum.Id, "div", "houseMain", ref houseMain))//将错误提出来
            {
                HtmlElement showBar = null;
                if (OpenlabHtmlHelper.TryGetHtmlElement(doc, TryGetHEByTagEnum.Text, "span", "错误提示", ref showBar))
                {
                    error = showBar.Text;
                }
                else
                {
                    error = houseMain.Text;
                }
            }

            return !string.IsNullOrEmpty(error);
        }

        /// <summary>
        /// 获取发布错误
        /// </summary>
        /// <param name="html"></param>
        /// <param name="error"></param>
        /// <returns></returns>
        private bool TryGetSubmitError(string html, out string error)
        {
            // Takes the text between the "错误提示：" marker and the next '<'. The 5 skips the marker's
            // five characters, so "错误提示：名称重复<br>" gives "名称重复".
            error = string.Empty;
            //--错误提示：xxx--
            int errIndex = html.IndexOf("错误提示：");
            if (errIndex > -1)
            {
                errIndex += 5;
                int endIndex = html.IndexOf('<', errIndex);
                error = html.Substring(errIndex, endIndex - errIndex);
            }
            return !string.IsNullOrEmpty(error);
        }

        /// <summary>
        /// Downloads a fresh upload image code. The random time value makes each request differ,
        /// and the referer is the upload page that InputImageCodeCallback later posts to.
        /// </summary>
        public override System.Drawing.Image ReGetImageCode()
        {
            #region 脚本下载验证码
            string imgUrl = string.Format(@"http://" + CityId + ".sytatec.cn/tool/VerifyImagePage.aspx?id=upfile&user={0}&time={1}", CurrentSiteUser.UserName, _ran.Next().ToString());
            string referUrl = string.Format(@"http://" + CityId + ".sytatec.cn/upfile_house.aspx?upfiledir=tempupfile/&UserName={0}&YZM=&HouseGroup={1}", CurrentSiteUser.UserName, HttpUtility.UrlEncode(CurrentHouseData.AreaName));
            return PostHelper.GetImage(imgUrl, referUrl, null);

            #endregion
        }
        public override void ReGetImageCode(Action<System.Drawing.Image> callback)
        {
            callback(ReGetImageCode());
           
        }

        /// <summary>
        /// Posts the image code to the upload page. A reply that still mentions the code means it
        /// was rejected, and only the callback is reported. On acceptance the callback runs first,
        /// then the code is saved for the upload URLs, the images are uploaded and Submit posts the
        /// listing.
        /// </summary>
        public override void InputImageCodeCallback(string imageCode, Action<bool, string> callback)
        {
            #region 验证验证码是否正确

            string url = string.Format(@"http://" + CityId + ".sytatec.cn/upfile_house.aspx?upfiledir=tempupfile/&UserName={0}&YZM=&HouseGroup={1}", CurrentSiteUser.UserName, HttpUtility.UrlEncode(CurrentHouseData.AreaName));
            HousePostWebPage uploadCheck = new HousePostWebPage();
            uploadCheck.AddField(new TextField("YZM", imageCode));
            uploadCheck.AddField(new TextField("YZMAction", "ok"));
            uploadCheck.AddField(new TextField("Submit", "下一步"));
            string curHtml = null;
            PostHelper.PostForm(url, url, uploadCheck, null, ref curHtml);
            if (curHtml.Contains("验证码"))
            {
                callback(false, "验证码错误,请重新输入");
                return;
            }
            else
            {
                callback(true, string.Empty);
            }
            #endregion
            _uploadImgCode = imageCode;
            UploadImage();
            Submit();
            
        }
        #endregion

        #region 获取小区名称

        /// <summary>
        /// Clears the district id and community name so that a failed lookup cannot reuse the
        /// previous listing's values.
        /// </summary>
        private void InitArea()
        {
            _boroughId = string.Empty;
            _smallBorough = string.Empty;
        }

        string _boroughId;
        string _smallBorough;
        /// <summary>
        /// Asks the site's autocomplete for communities, using the district id from TryGetBoroughID
        /// as the search key in both the query string and the posted body. Line breaks are stripped
        /// before the reply is parsed, and each "response" element's text becomes one candidate. A
        /// failed post gives an empty list.
        /// </summary>
        private List<string> GetBoroughListFromServer()
        {
            string communityCheckUrl = string.Format(@"http://" + CityId + ".sytatec.cn/search_auto.aspx?searchtype=Borough&searchkey={0}", _boroughId);
            List<string> comNameList = new List<string>();
            HousePostWebPage communityCheck = new HousePostWebPage();
            communityCheck.AddField(new TextField(string.Empty, string.Format("inputval={0}", _boroughId), TextFieldType.Url));
            string receive = null;
            if (PostHelper.PostForm(communityCheckUrl, communityCheckUrl, communityCheck, null, ref receive))
            {
                receive = receive.Replace("\r\n", "");
               
                XmlDocument replyXml = new XmlDocument();
                // With no resolver, LoadXml does not fetch any external DTD or entity the reply
                // might reference.
                replyXml.XmlResolver = null;
                try
                {
                    replyXml.LoadXml(receive);
                }
                catch (XmlException)
                {
                    // Not XML (an error page or an empty body): no candidates.
                    return comNameList;
                }
                XmlNodeList comList = replyXml.GetElementsByTagName("response");
                if (comList != null)
                {                  
                    foreach (XmlNode node in comList)
                    {
                        comNameList.Add(node.InnerText);
                    }
                }
            }
            return comNameList;
        }

        /// <summary>
        /// Prefers the first candidate that contains the listing's CommName. If none does, it takes
        /// the first candidate, and it returns false only when the list is empty.
        /// </summary>
        private bool TryGetBorough(out string borough)
        {
            borough = string.Empty;
            List<string> comNameList = GetBoroughListFromServer();
            if (comNameList != null)
            {
                foreach (string comName in comNameList)
                {
                    if (comName.Contains(CurrentHouseData.CommName))
                    {
                        borough = comName;
                        break;
                    }
                }

                if (string.IsNullOrEmpty(borough) && comNameList.Count > 0)
                {//如果没有找到相关小区,则取第一个最相似的小区
                    borough = comNameList[0];
                }
            }
            return !string.IsNullOrEmpty(borough);
        }

        #endregion

        #region 上传图片

        #region 初始化

        /// <summary>
        /// Count of upload attempts in this posting. It caps the loop in UploadImage and is reset
        /// by InitImage.
        /// </summary>
        int _uploadImgIndex = 0;
        /// <summary>
        /// Server file names of successful uploads, each followed by "|", as Submit posts them.
        /// </summary>
        string _uploadImgResult;
        string _uploadImgCode;
        private void InitImage()
        {
            _uploadImgIndex = 0;
            _uploadImgResult = string.Empty;
            _uploadImgCode = string.Empty;
        }

        #endregion

        /// <summary>
        /// Uploads the listing's images in queue order, counting attempts whether or not they
        /// succeed. The count is checked after each attempt, so the ninth attempt brings it to 9
        /// and ends the loop, and at most nine images are sent.
        /// </summary>
        public void UploadImage()
        {
            Queue<HouseImage> queue = HouseHelper.Instance.ListToQueue<HouseImage>(CurrentHouseData.AllImages);
            if (queue != null)
            {
                while (queue.Count > 0)
                {
                    TryUploadImage(queue.Dequeue());
                    _uploadImgIndex++;
                    if (_uploadImgIndex > 8)
                    {
                        break;
                    }
                }
            }
        }

        private bool TryUploadImage(HouseImage houseImg)
        {
            try
            {
                #region 服务器交互

                // The accepted image code goes in the YZM parameter, so this must run after
                // InputImageCodeCallback has stored it.
                string uploadUrl = string.Format(@"http://" + CityId + ".sytatec.cn/upfile_house.aspx?upfiletype=multi&UserName={0}&UpfilePass=&YZM={1}&upfiledir=tempupfile", CurrentSiteUser.UserName, _uploadImgCode);
                Dictionary<string, string> inputData = new Dictionary<string, string>();
                inputData["Upload"] = "Submit Query";
                inputData["Filename"] = houseImg.HouseLocalName;
                Dictionary<string, string> header = new Dictionary<string, string>();
                header.Add("Accept", "text/*");
                header.Add("UserAgent", "Shockwave Flash");
                string result = UploadImage(houseImg, inputData, header, uploadUrl, uploadUrl, "multiFiledata", @"application/octet-stream");
                #endregion

                #region 解析服务端结果

                // Only the first line of the reply is used. A reply without a line break is
                // treated as a failed upload.
                int dataEndIndex = result.IndexOf("\r\n");
                if (dataEndIndex == -1)
                {
                    return false;
                }

                result = result.Substring(0, dataEndIndex);

                if (!result.EndsWith("*"))//正常回应,以*结尾
                {
                    return false;
                }

                // Drops the trailing "*" and appends a separator. For a first line of "a.jpg*",
                // dataEndIndex is 6, so "a.jpg|" is appended.
                _uploadImgResult += result.Substring(0, dataEndIndex - 1) + "|";

                #endregion
            }
            catch (Exception ex)
            {
                LogManager.Error(ex.ToString());
            }
            return false;
        }
        #endregion

        #region 刷新房源
        /// <summary>
        /// Sends the updateHouse action for CurDataRefId to the management list at TopicLevel 3, 1
        /// and 0, one post each. It reports success without inspecting the responses.
        /// </summary>
        protected override void RefreshHouseData()
        {
            string[] topicLevels = new string[] { "3", "1", "0" };
            foreach (string topicLevel in topicLevels)
            {
                string url = "http://" + CityId + ".sytatec.cn/blogadmin_housemag.aspx?id=" + CurrentSiteUser.UserName + "&TopicType=0&TopicLevel=" + topicLevel + "&page=1&";
                HousePostWebPage page = new HousePostWebPage();
                page.AddField(new TextField("select", string.Empty));
                page.AddField(new TextField("select2", string.Empty));
                page.AddField(new TextField("HouseSearchKey", string.Empty));
                page.AddField(new TextField("optiontype", "updateHouse"));
                page.AddField(new TextField("checkbox0", CurDataRefId));
                string infoPage = null;
                PostHelper.PostForm(url, page, ref infoPage);
            }
            ItemPostStop(new HousePostStatus(true, string.Empty));
        }
        #endregion
        #region 删除房源
        /// <summary>
        /// Deletes by requesting the management page with delHouseID set, then reports success
        /// whatever the page returns.
        /// </summary>
        protected override void DeleteHouseData()
        {
            string url = "http://" + CityId + ".sytatec.cn/blogadmin_housemag.aspx?id=" + CurrentSiteUser.UserName + "&delHouseID=" + CurDataRefId;
            PostHelper.DownloadString(url);
            ItemPostStop(new HousePostStatus(true, string.Empty));
        }
        #endregion
    }
}
