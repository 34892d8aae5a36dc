/*
 * Logs a user into the aqlife.com forum and posts one sell or rent listing through its web forms,
 * using the GB2312 encoding passed to the base class. LoginProc first reads a CCFW cookie from a
 * raw TCP response, then posts the login form. It either finishes the login, or sets curPage and
 * formhash so that ReGetImageCode and InputImageCodeCallback can complete a login that asks for a
 * typed verification code. PostHouseData builds the post URL from the areaDict filled during login
 * and fills the listing form by matching label text. SubmitPost uploads that form and turns the
 * reply into a status, or into an error message via GetErrorMessage.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Openlab.Utils.Html;
using HouseCommon;
using System.Text.RegularExpressions;
using System.Net;
using System.Drawing;
using System.Drawing.Imaging;
using System.Net.Sockets;
using System.IO;
using System.Threading;
namespace HouseClient
{
    public class AqLifeZjPost : HousePostBase
    {
        /// <summary>
        /// The login page address, used as the login target and as the base for relative login
        /// URLs. Several downloads and image requests also pass it as their second argument.
        /// </summary>
        string loginUrl = "http://www.aqlife.com/member.php?mod=logging&action=login";
        /// <summary>
        /// Prefix for LogManager entries so errors can be traced to this poster and method.
        /// </summary>
        string Tag = "AqLifePost.";
        /// <summary>
        /// Form being filled at the moment. It is shared state: LoginProc and PostHouseData replace
        /// it, and InputImageCodeCallback and SubmitPost read the version they left behind.
        /// </summary>
        HousePostWebPage curPage = null;

        /// <summary>
        /// Sell and rent forms differ only in sortid; GetPostUrl appends districtid and streetid to
        /// whichever one is chosen.
        /// </summary>
        string sellUrl = "http://www.aqlife.com/house.php?mod=post&action=newthread&sortid=2&cityid=1";
        string rentUrl = "http://www.aqlife.com/house.php?mod=post&action=newthread&sortid=1&cityid=1";
        /// <summary>
        /// Holds the sechash field of the verification-code form; ReGetImageCode and
        /// InputImageCodeCallback send it as idhash, so LoginProc must have set it first.
        /// </summary>
        private string formhash = null;
        string loginhash = null;
        /// <summary>
        /// District name to district id, filled in LoginProc. GetPostUrl therefore only finds ids
        /// once a login has run on this instance.
        /// </summary>
        private Dictionary<string, string> areaDict = new Dictionary<string, string>();
        public AqLifeZjPost()
            : base(Encoding.GetEncoding("gb2312"))
        {
        }

        /// <summary>
        /// Sends a hand-built HTTP GET over a bare socket and returns the whole raw reply, status
        /// line and headers included, so callers can read Set-Cookie values directly.
        /// "Connection:close" makes the server end the stream, which is what lets ReadToEnd return.
        /// </summary>
        private string GetHTMLTCP(string URL)
        {
            string html = "";
            using TcpClient client = new TcpClient();
            Uri uri = new Uri(URL);
            // With the HttpProxy setting the request goes to that proxy, asking for the absolute address.
            Uri proxy = string.IsNullOrEmpty(HttpClient.ProxyUrl) ? null : new Uri(HttpClient.ProxyUrl);
            client.Connect(proxy == null ? uri.Host : proxy.Host, proxy == null ? uri.Port : proxy.Port);
            StringBuilder request = new StringBuilder();
            // Without a proxy the request line carries only the path and query; through a proxy it
            // carries the absolute URI.
            request.AppendFormat("{0} {1} HTTP/1.1\r\n", "GET", proxy == null ? uri.PathAndQuery : uri.AbsoluteUri);
            request.AppendFormat("Connection:close\r\n");
            request.AppendFormat("Host:{0}\r\n", uri.Host);
            request.AppendFormat("Accept:*/*\r\n");
            request.AppendFormat("Accept-Language:zh-cn\r\n");
            request.AppendFormat("User-Agent:Mozilla/4.0 (compatible; MSIE 6.0; Windows NT 5.2; SV1; .NET CLR 1.1.4322; .NET CLR 2.0.50727)\r\n\r\n");
            byte[] WriteBuffer = PostHelper.HtmEncoding.GetBytes(request.ToString());
            client.Client.Send(WriteBuffer);


            Stream stream = client.GetStream();
            StreamReader reader = new StreamReader(stream, Encoding.Default);
            html = reader.ReadToEnd();
            stream.Close();
            client.Close();

            return html;
        }
        /// <summary>
        /// Runs the login. On a plain success or a plain failure it reports through LoginCallback.
        /// When the site asks for a verification code it stops after showing the image, and
        /// InputImageCodeCallback finishes the login.
        /// </summary>
        protected override void LoginProc()
        {
            // Redirects are switched off around the raw fetch and back on before the normal
            // downloads that follow.
            PostHelper.BrowseModel.Redirect = false;
            string rawResponse = GetHTMLTCP( loginUrl);
            string ccfw = null;
            // The CCFW value is cut from the raw header text between "CCFW=" and the next ";" and
            // stored for the .aqlife.com domain, so the later requests made through PostHelper
            // carry it.
            if (CrawlHelper.TrySubString(rawResponse, "CCFW=", ";", ref ccfw))
            {
                PostHelper.SetCookie(new Cookie("CCFW", ccfw.Trim(), "/", ".aqlife.com"));
            }
            PostHelper.BrowseModel.Redirect = true;

            string loginContext = PostHelper.DownloadString(loginUrl);

            // The login form is taken as the form at index 3 of the page; curPage is rebuilt from
            // it and the fixed login fields are set by hand.
            string loginForm = HousePostWebPage.GetFormHtmlByIndex(loginContext, 3);
            curPage = HousePostWebPage.Create(loginForm);

            curPage.SetValue("username", CurrentSiteUser.UserName);
            curPage.SetValue("password", CurrentSiteUser.Password);
            curPage.SetValue("mod", "logging");
            curPage.SetValue("action", "login");
            curPage.SetValue("loginsubmit", "yes");
            curPage.SetValue("handlekey", "login");
            // The form's action attribute is resolved against loginUrl; an empty action falls back
            // to the login URL itself.
            string postUrl = GetContextUrl(loginUrl, curPage.Form.GetAttributeString("action", string.Empty));
            // The district table is filled here, before any listing is posted, because GetPostUrl
            // reads it.
            areaDict["市区"] = "29";
            areaDict["迎江"] = "3";
            areaDict["大观"] = "4";
            areaDict["开发"] = "5";
            areaDict["宜秀"] = "6";
            areaDict["桐城"] = "7";
            areaDict["怀宁"] = "8";
            areaDict["枞阳"] = "9";
            areaDict["潜山"] = "10";
            areaDict["太湖"] = "11";
            areaDict["宿松"] = "12";
            areaDict["望江"] = "13";
            areaDict["岳西"] = "14";
            // With "&inajax=1" the reply comes back wrapped in a CDATA section, which the branches
            // below cut out by its markers.
            PostHelper.PostForm(postUrl + "&inajax=1", curPage, ref loginContext);
            if (!string.IsNullOrEmpty(loginContext))
            {
                string url = null;
                // Success is recognised by either marker string in the reply.
                if (loginContext.Contains("欢迎您回来") || loginContext.Contains("aqlife.com/./"))
                {
                    CrawlHelper.TrySubString(loginContext, "[CDATA[", "]]", ref loginContext);
                    HtmlDocument hDoc = HtmlDocument.Create(loginContext);

                    foreach (HtmlElement script in hDoc.GetElementsByTagName("script"))
                    {
                        url = script.GetAttributeString("src", string.Empty);
                        if (url.StartsWith("http://"))
                        {
                            PostHelper.DownloadString(url, loginUrl);
                        }
                    }

                    LoginCallback(true, string.Empty);
                }
                else
                {
                    string loginMessage = null;
                    // The failure text is whatever lies between "CDATA[" and "<script"; if that
                    // cannot be found, the reply is logged and a generic form error is used
                    // instead.
                    if (!CrawlHelper.TrySubString(loginContext, "CDATA[", "<script", ref loginMessage))
                    {
                        LogManager.Error(Tag + "LoginProc", null, loginContext);
                        loginMessage = StringResource.FormError;
                    }
                    // A reply containing 'type':'1' leads to a follow-up page whose URL is cut out
                    // after "'login', '". If that page asks for "验证码:", the code form is loaded
                    // instead of failing.
                    if (loginContext.Contains("'type':'1'"))
                    {
                        url = null;
                        if (CrawlHelper.TrySubString(loginContext, "'login', '", "'", ref url))
                        {
                            url = GetContextUrl(loginUrl, url);
                            loginContext = PostHelper.DownloadString(url, loginUrl);
                            if (loginContext.Contains("验证码:"))
                            {



                                // The code form is the form at index 2 of that page. Its sechash
                                // becomes formhash before ReGetImageCode runs, because the image
                                // URL needs it.
                                string vform = HousePostWebPage.GetFormHtmlByIndex(loginContext, 2);
                                curPage = HousePostWebPage.Create(vform);
                                formhash = curPage.GetFieldByName("sechash").FieldValue;
                                // The login stops here until the user types the code;
                                // InputImageCodeCallback continues it with this curPage and
                                // formhash.
                                UserInputImageCode(new InputImageCodeArgs(this,
                                ReGetImageCode(), "请输入登录验证码"));
                            }
                            else
                            {
                                LogManager.Error(Tag + "LoginProc 2", null, loginContext);
                                LoginCallback(false, loginMessage);
                            }
                        }
                        else
                        {
                            LoginCallback(false, loginMessage);
                        }
                    }
                    else
                    {


                        LoginCallback(false, loginMessage);
                    }

                }
            }
            else
            {
                // An empty reply to the login post is reported as a connection problem rather than
                // as bad credentials.
                LoginCallback(false, "请确认网络连接是否正确，并且检查服务是否打开");
            }
        }

        /// <summary>
        /// Picks the sell or rent form URL from CurrentHouseData.DataType and appends the district
        /// id. For example, a Wymc containing "宜秀" gives "&amp;districtid=6&amp;streetid=0",
        /// provided no earlier enumerated key also matches.
        /// </summary>
        private string GetPostUrl()
        {
            string url = null;
            if (CurrentHouseData.DataType == HouseDataType.Sell)
            {
                url = sellUrl;
            }
            else
            {
                url = rentUrl;
            }
            string areaid = null;
            // areaid starts as the value of the first enumerated entry, so a Wymc that contains no
            // key still gets a district. The first matching entry wins. If areaDict is empty,
            // areaid stays null and the URL carries "districtid=" with no value.
            foreach (KeyValuePair<string, string> item in areaDict)
            {
                if (string.IsNullOrEmpty(areaid))
                {
                    areaid = item.Value;
                }
                if (CrawlHelper.ContainsString(CurrentHouseData.Wymc, item.Key))
                {
                    areaid = item.Value;
                    break;
                }
            }
            url += "&districtid=" + areaid + "&streetid=0";
            return url;
        }

        /// <summary>
        /// Copies cookies from a response's Set-Cookie header into PostHelper's store. It updates
        /// the value of a cookie that already exists under loginUrl with that name, and adds any
        /// other cookie with path "/".
        /// </summary>
        private void GetCookie(WebResponse res)
        {
            CookieCollection cookies = PostHelper.GetCookiesFromReponseHead(
                    res.Headers["Set-Cookie"], PostHelper.BrowseModel.Response.ResponseUri.Host);
            Cookie storedCookie = null;
            foreach (Cookie item in cookies)
            {
                storedCookie = PostHelper.FindCookie(loginUrl, item.Name);
                if (storedCookie == null)
                {
                    PostHelper.SetCookie(
                        new Cookie(item.Name, item.Value, "/", ".aqlife.net"));
                }
                else
                {
                    storedCookie.Value = item.Value;
                }
            }
        }
        /// <summary>
        /// Downloads the verification image and selects the animation frame with the longest delay
        /// as the active frame. A random number in the URL makes each call fetch a fresh image
        /// rather than a cached one.
        /// </summary>
        public override Image ReGetImageCode()
        {
            string url = "http://www.aqlife.com/misc.php?mod=seccode&update="
                + _ran.Next() + "&idhash=" + formhash;
            Image image = PostHelper.GetImage(url, loginUrl);
            // The frame dimension is taken from the last entry of FrameDimensionsList.
            FrameDimension objDimension = new FrameDimension(
                image.FrameDimensionsList[image.FrameDimensionsList.Length - 1]);

            int max = 0, index = 0;
            // Get the number of frames of the image
            int intNumberOfFrames = image.GetFrameCount(objDimension);

            for (int Loop_Index = 0; Loop_Index < intNumberOfFrames; Loop_Index++)
            {
                image.SelectActiveFrame(objDimension, Loop_Index);
                // Loop through the PropertyItems of the image
                for (int Property_Index = 0; Property_Index < image.PropertyIdList.Length;
                    Property_Index++)
                {
                    // Make sure the PropertyID is the same as that for Frame Delay
                    if ((int)image.PropertyIdList.GetValue(Property_Index) == 0x5100)
                    {
                        PropertyItem objPropertyItem =
                            (PropertyItem)image.PropertyItems.GetValue(Property_Index);

                        // The frame-delay property holds one 4-byte integer per frame in
                        // hundredths of a second, so frame n reads bytes 4n to 4n+3 and is
                        // multiplied by 10 to give milliseconds. For example, delays of 10, 50 and
                        // 50 give 100, 500 and 500 ms, and frame 1 is chosen.
                        int Frame_Delay = BitConverter.ToInt32(
                            new byte[]{ objPropertyItem.Value[Loop_Index * 4],
                            objPropertyItem.Value[1+ Loop_Index * 4], 
                            objPropertyItem.Value[2+ Loop_Index * 4],
                            objPropertyItem.Value[3+ Loop_Index * 4]}, 0) * 10;

                        // A strict comparison keeps the earliest frame on ties. If no frame has a
                        // delay property, index stays 0 and the first frame is shown.
                        if (max < Frame_Delay)
                        {
                            max = Frame_Delay;
                            index = Loop_Index;
                        }

                    }
                }
            }
            image.SelectActiveFrame(objDimension, index);
            return image;
        }
        /// <summary>
        /// Counts the login as valid when the sell form page shows the text "选择三级分类".
        /// </summary>
        public override bool CheckLogin()
        {
            return CheckLogin(sellUrl, "选择三级分类");
        }
        /// <summary>
        /// Asynchronous form of ReGetImageCode; it fetches the image at once and hands it to the
        /// callback on the same thread.
        /// </summary>
        public override void ReGetImageCode(Action<Image> callback)
        {
            callback(ReGetImageCode());
        }

        public override void InputImageCodeCallback(string imageCode, Action<bool,string> callback)
        {
            // Checks the typed code against the site (success requires the exact "CDATA[succeed]"
            // marker in the reply), then posts it with the login form to finish the login.
            string checkUrl = "http://www.aqlife.com/misc.php?mod=seccode&action=check&inajax=1&&idhash="
                + formhash + "&secverify=" + imageCode;
            string body = PostHelper.DownloadString(checkUrl, loginUrl);
            if (body.Contains("CDATA[succeed]"))
            {
                // The code-check callback is told true before the login form is posted. The login
                // outcome itself arrives separately through LoginCallback and counts as success
                // only if the reply contains "欢迎您回来".
                callback(true,string.Empty);
                curPage.SetValue("username", CurrentSiteUser.UserName);
                curPage.SetValue("password", CurrentSiteUser.Password);
                curPage.SetValue("seccodeverify", imageCode);
                PostHelper.PostForm(GetContextUrl(loginUrl, curPage.Form.GetAttributeString("action", string.Empty)) + "&inajax=1", curPage, ref body);
                LoginCallback(body.Contains("欢迎您回来"), StringResource.LoginErrorUser);
            }
            else
            {
                // On a wrong code the login form is not posted and LoginCallback is not called, so
                // the caller can fetch a new image and try again.
                callback(false,"验证码错误");
            }
        }

        /// <summary>
        /// Returns the first sibling after dt whose tag name contains "dd", skipping text nodes.
        /// Returns null if there is none.
        /// </summary>
        private HtmlElement GetNextNode(HtmlElement dt)
        {
            // Walks forward from the dt through its siblings, so the result is the first matching
            // element after it, not necessarily the next element.
            for (HtmlNode node = dt.Next; node != null; node = node.Next)
            {
                if (node.IsText())
                    continue;
                HtmlElement ele = node as HtmlElement;
                if (CrawlHelper.ContainsString(ele.Name, "dd"))
                {
                    return ele;
                }
            }
            return null;
        }

        

        /// <summary>
        /// Waits two minutes, opens the post form, and checks the remaining post count shown
        /// between "还可以发布" and "条". If that count is above zero it fills the form and submits it;
        /// otherwise it reports the page's error. A "尚未登录" error triggers one automatic re-login,
        /// after which the whole method runs again.
        /// </summary>
        protected override void PostHouseData()
        {
            // 120000 ms means two minutes pass before every attempt, including the retry after an
            // automatic re-login.
            System.Threading.Thread.Sleep(120000);
            CurUrl = GetPostUrl();
            string body = PostHelper.DownloadString(CurUrl);
            string leftout = null;if (!string.IsNullOrEmpty(body))
            {
                CrawlHelper.TrySubString(body, "还可以发布", "条", ref leftout);
                int postCount = 0;
                // The count is parsed from the inner text of the cut-out piece. A missing marker,
                // text that will not parse, or a count of 0 all fall through to the error branch.
                int.TryParse(HouseHelper.Instance.GetInnerText(leftout), out postCount);
                if (!string.IsNullOrEmpty(leftout) && postCount > 0)
                {
                    // Resetting the flag on a good page lets a later failure try one re-login
                    // again.
                    isAutoLogin = false;
                    string postform = HousePostWebPage.GetFormHtmlByIndex(body, 1);
                    curPage = HousePostWebPage.Create(postform);
                    List<HtmlElement> nodes = curPage.Form.GetElementsByTagName("dt");
                    string label = null;

                    IList<HtmlElement> nextEles;
                    // Each dt label is matched by substring, and the first matching branch wins,
                    // so the order of the else-if chain decides which handler a label gets. Each
                    // handler expects the following dd to hold at least as many inputs or selects
                    // as it indexes.
                    foreach (HtmlElement dt in nodes)
                    {
                        label = dt.Text;
                        HtmlElement nextEle = GetNextNode(dt);
                        if (label.Contains("主题"))
                        {
                            nextEles = nextEle.GetElementsByTagName("input");
                            curPage.SetFieldValue(nextEles[0], CurrentHouseData.Title);
                        }
                        else if (label.Contains("小区名称"))
                        {
                            nextEles = nextEle.GetElementsByTagName("input");
                            curPage.SetFieldValue(nextEles[0], CurrentHouseData.AreaName);
                        }
                        else if (label.Contains("有效期"))
                        {
                            nextEles = nextEle.GetElementsByTagName("select");
                            curPage.SetFieldValue(nextEles[0], "0");
                        }
                        else if (label.Contains("价格条件"))
                        {
                            nextEles = nextEle.GetElementsByTagName("select");
                            curPage.SetFieldValue(nextEles[0], "1");
                        }
                        else if (label.Contains("结构"))
                        {
                            nextEles = nextEle.GetElementsByTagName("select");
                            curPage.SetFieldValue(nextEles[0], "1");
                        }
                        else if (label.Contains("出售售价"))
                        {
                            nextEles = nextEle.GetElementsByTagName("input");
                            curPage.SetFieldValue(nextEles[0], CurrentHouseData.Price.ToString());
                        }
                        else if (label.Contains("类型"))
                        {
                            nextEles = nextEle.GetElementsByTagName("select");
                            
                            // Subtypes not listed below keep the value "2".
                            string type = "2";
                            switch (CurrentHouseData.SubType)
                            {
                                case HouseDataSubType.Inhabit:
                                    type = "3"; 
                                    break;
                                case HouseDataSubType.Villa:
                                    type = "4";
                                    break;
                                case HouseDataSubType.Townhouse:
                                    type = "5"; 
                                    break;
                                case HouseDataSubType.Apartment:
                                    type = "1";
                                    break;
                                case HouseDataSubType.RectangleApartment:
                                    type = "6";
                                    break;
                            }
                            curPage.SetFieldValue(nextEles[0], type);
                        }
                        else if (label.Contains("地址"))
                        {
                            nextEles = nextEle.GetElementsByTagName("input");
                            curPage.SetFieldValue(nextEles[0], CurrentHouseData.Address);
                        }
                        else if (label.Contains("户型"))
                        {
                            nextEles = nextEle.GetElementsByTagName("select");
                            HouseType ht = CurrentHouseData.HouseType;
                            // The four selects are filled by visible text in the order rooms,
                            // offices, toilets and balconies.
                            curPage.SetSelectByText(nextEles[0], ht.RoomCount.ToString(), -1);
                            curPage.SetSelectByText(nextEles[1], ht.OfficeCount.ToString(), -1);
                            curPage.SetSelectByText(nextEles[2], ht.ToiletCount.ToString(), -1);
                            curPage.SetSelectByText(nextEles[3], ht.BalconyCount.ToString(), -1);
                        }
                        else if (label.Contains("配套设施"))
                        {
                            nextEles = nextEle.GetElementsByTagName("input");
                            curPage.SelectedCheckboxByNextText(nextEles[0],
                                CurrentHouseData.RentData.HouseHave, false);
                        }
                        else if (label.Contains("朝向"))
                        {
                            nextEles = nextEle.GetElementsByTagName("select");
                            curPage.SetFieldValue(nextEles[0], "9");
                        }
                        else if (label.Contains("所在楼层"))
                        {
                            nextEles = nextEle.GetElementsByTagName("input");
                            // The first input gets ProFloor and the second gets FloorNum.
                            curPage.SetFieldValue(nextEles[0], CurrentHouseData.HouseFloor.ProFloor.ToString());
                            curPage.SetFieldValue(nextEles[1], CurrentHouseData.HouseFloor.FloorNum.ToString());
                        }
                        else if (label.Contains("面积"))
                        {
                            nextEles = nextEle.GetElementsByTagName("input");
                            curPage.SetFieldValue(nextEles[0], CurrentHouseData.BuildArea.ToString());
                        }
                        else if (label.Contains("联系人"))
                        {
                            nextEles = nextEle.GetElementsByTagName("input");
                            curPage.SetFieldValue(nextEles[0], DisplayName);
                        }
                        else if (label.Contains("电话"))
                        {
                            nextEles = nextEle.GetElementsByTagName("input");
                            curPage.SetFieldValue(nextEles[0], MobileNo);
                        }
                        else if (label.Contains("来源"))
                        {
                            nextEles = nextEle.GetElementsByTagName("select");
                            curPage.SetFieldValue(nextEles[0], "1");
                        }
                        else if (label.Contains("装修"))
                        {
                            nextEles = nextEle.GetElementsByTagName("select");
                            string text = null;
                            // Only "毛", "简" and "中" have their own values; any other string, null
                            // included, falls to "4".
                            switch (CurrentHouseData.ShortGanjiFitmentType)
                            {
                                case "毛":
                                    text = "1";
                                    break;
                                case "简":
                                    text = "2";
                                    break;
                                case "中":
                                    text = "3";
                                    break;
                                default:
                                    text = "4";
                                    break;
                            }
                            curPage.SetFieldValue(nextEles[0], text);
                        }
                        else if (label.Contains("楼型"))
                        {
                            nextEles = nextEle.GetElementsByTagName("select");
                            curPage.SetFieldValue(nextEles[0], "1");
                        }
                        else if (label.Contains("最短租期"))
                        {
                            nextEles = nextEle.GetElementsByTagName("select");
                            curPage.SetFieldValue(nextEles[0], "1");
                        }
                        else if (label.Contains("付款要求"))
                        {
                            nextEles = nextEle.GetElementsByTagName("select");
                            string text = "1";
                           // PayNum of 12 or more gives "4", 6 to 11 gives "3", 3 to 5 gives "2",
                           // and anything lower gives "1"; for example, 6 gives "3".
                           int payNum= CurrentHouseData.RentData.Payment.PayNum;
                            if (payNum >= 12)
                            {
                                text = "4";
                            }
                            else if (payNum >= 6)
                            {
                                text = "3";
                            }
                            else if (payNum >= 3)
                            {
                                text = "2";
                            }
                            curPage.SetFieldValue(nextEles[0], text);
                        }
                        else if (label.Contains("押金要求"))
                        {
                            nextEles = nextEle.GetElementsByTagName("select");
                            string text = "5";
                            // DepositNum of 3 or more gives "4", 2 gives "3", 1 gives "2", and 0
                            // or less gives "5".
                            int depositNum = CurrentHouseData.RentData.Payment.DepositNum;
                            if (depositNum >= 3)
                            {
                                text = "4";
                            }
                            else if (depositNum >= 2)
                            {
                                text = "3";
                            }
                            else if (depositNum > 0)
                            {
                                text = "2";
                            }
                            curPage.SetFieldValue(nextEles[0], text);
                        }
                        else if (label.Contains("建筑年份"))
                        {
                            nextEles = nextEle.GetElementsByTagName("select");
                            // The value sent is HouseAge minus 1984; for example, 2010 gives "26".
                            int age = CurrentHouseData.HouseAge - 1984;
                            curPage.SetFieldValue(nextEles[0], age.ToString());
                        }
                        else if (label.Contains("房屋产权"))
                        {
                            nextEles = nextEle.GetElementsByTagName("select");
                            curPage.SetFieldValue(nextEles[0], "1");
                        }
                    }
                    // Break and opening-paragraph tags become line breaks and closing-paragraph
                    // tags are dropped before the remaining markup is stripped, so paragraph
                    // breaks survive as plain text.
                    Regex reg = new Regex("<br>|<p>", RegexOptions.IgnoreCase);
                    string content = reg.Replace(CurrentHouseData.Content, "\r\n");
                    reg = new Regex("</p>", RegexOptions.IgnoreCase);
                    content = reg.Replace(content, string.Empty);
                    content = HouseHelper.Instance.GetInnerText(content).Trim();
                    curPage.SetValue("message", content);

                    // At most the first five images are attached, each as a separate
                    // "categoryimg[]" file field.
                    List<HouseImage> coverImages = CurrentHouseData.AllImages;
                    if (coverImages.Count > 5)
                    {
                        coverImages = coverImages.GetRange(0, 5);
                    }
                    // coverpic is removed before being set, so the form carries a single coverpic
                    // value of "0".
                    curPage.Remove("coverpic");
                    curPage.SetValue("coverpic", "0");
                    foreach (HouseImage item in coverImages)
                    {
                        curPage.AddField(new FileTextField(null, item, "categoryimg[]", "image/pjpeg"));
                    }

                    SubmitPost(string.Empty);
                }
                else
                {
                    string message = GetErrorMessage(body, "PostHouseData");
                    // Re-login happens only once per failed run. A second "尚未登录" while isAutoLogin
                    // is still true goes to PostNext, which stops an endless login and post loop.
                    if (message.Contains("尚未登录") && !isAutoLogin)
                    {
                        isAutoLogin = true;
                        // A new cookie container drops the old session before LoginProc starts
                        // again.
                        PostHelper.BrowseModel.Cookies = new CookieContainer();
                        // LoginCallback is replaced so that a successful login re-enters
                        // PostHouseData and a failed one moves on with the login message. The
                        // replacement stays in place after this retry.
                        LoginCallback = (loginEd, loginMsg) =>
                        {
                            if (loginEd)
                            {
                                PostHouseData();
                            }
                            else
                            {
                                PostNext(loginMsg);
                            }
                        };
                        LoginProc();
                    }
                    else
                    {
                        PostNext(message);
                    }
                }
            }
            else
            {
                PostNext("请确认网络连接是否正确，并且检查服务是否打开");
            }
        }

        private bool isAutoLogin = false;

        /// <summary>
        /// Uploads curPage with its files to the form's action URL and turns the reply into a post
        /// status. The question argument is not read by this code.
        /// </summary>
        private void SubmitPost(string question)
        {
            string body = null;
            string url = GetContextUrl(CurUrl, curPage.Form.GetAttributeString("action", string.Empty));
            PostHelper.UploadImages(url, CurUrl, curPage, null, ref body);
            if (!string.IsNullOrEmpty(body))
            {
                string houseUrl = null, postid = null;
                // Any of three markers counts as success; a reply containing "mod=view&tid=" is
                // handled first because its link carries the post id as tid.
                if (body.Contains("发布成功") || body.Contains("需要审核") || CrawlHelper.ContainsString(body, "mod=view&tid="))
                {
                    if (CrawlHelper.ContainsString(body, "mod=view&tid="))
                    {
                        if (CrawlHelper.TrySubString(body, ".location.href ='", "'", ref houseUrl))
                        {
                            postid = HouseHelper.Instance.GetUrlParamByName(houseUrl, "tid");
                            houseUrl = GetContextUrl(CurUrl, houseUrl);
                        }
                    }
                    else
                    {
                        // Without a tid link, the target after "href ='" is taken as the listing
                        // URL and made absolute against CurUrl.
                        CrawlHelper.TrySubString(body, "href ='", "'", ref houseUrl);
                        houseUrl = GetContextUrl(CurUrl, houseUrl);
                    }

                    if (string.IsNullOrEmpty(postid))
                    {
                        // When no tid was found, the post id is the text between the first two
                        // hyphens of the URL; for example, "thread-123-1-1.html" gives "123".
                        CrawlHelper.TrySubString(houseUrl, "-", "-", ref postid);
                    }
                    this.ItemPostStop(HousePostStatus.Create(true, houseUrl, postid));
                }
                else if (PostHelper.Url.Contains("mod=viewthread") && PostHelper.Url.Contains("&tid="))
                {
                    houseUrl = PostHelper.Url;
                    postid = HouseHelper.Instance.GetUrlParamByName(PostHelper.Url, "tid");
                    this.ItemPostStop(HousePostStatus.Create(true, houseUrl, postid));
                }
                else
                {
                    string message = GetErrorMessage(body, "PostHouseData 2");
                    PostNext(message);
                }
            }
            else
            {
                PostNext("请确认网络连接是否正确，并且检查服务是否打开");
            }
        }
        /// <summary>
        /// Logs the full reply, then pulls out a readable message, trying in turn a single-quoted
        /// alert, a double-quoted alert, the whole body if it is shorter than 50 characters, the
        /// first alert_error or alert_info div, and a "tabmain" table. StringResource.FormError is
        /// used only when a long body yields none of these.
        /// </summary>
        private string GetErrorMessage(string body, string flag)
        {
            string message = null;
            LogManager.Error(Tag + flag + ":" + body);
            CrawlHelper.TrySubString(body, "alert('", "'", ref message);
            if (string.IsNullOrEmpty(message))
            {
                CrawlHelper.TrySubString(body, "alert(\"", "\"", ref message);
            }
            if (string.IsNullOrEmpty(message))
            {
                if (body.Length < 50)
                {
                    message = body;
                }
                else
                {
                    HtmlDocument hDoc = HtmlDocument.Create(body);
                    List<HtmlElement> lst = hDoc.GetElementsByTagName("div");
                    foreach (HtmlElement item in lst)
                    {
                        if (item.CssClass == "alert_error" || item.CssClass == "alert_info")
                        {
                            List<HtmlElement> paragraphs = item.GetElementsByTagName("p");
                            if (paragraphs.Count > 0)
                            {
                                // Inside the matched div, the text of its first p element is
                                // preferred; otherwise the div's own trimmed text is used. Only
                                // the first matching div is read.
                                message = paragraphs[0].Text;
                            }
                            else
                            {
                                message = item.Text.Trim();
                            }

                            break;
                        }
                    }
                    if (string.IsNullOrEmpty(message))
                    {
                        lst = hDoc.GetElementsByTagName("table");
                        foreach (HtmlElement item in lst)
                        {
                            if (item.CssClass == "tabmain")
                            {
                                // The table text is used with "提示信息" removed and the rest trimmed.
                                message = item.Text.Replace("提示信息", "").Trim();
                                break;
                            }
                        }
                    }

                    if (string.IsNullOrEmpty(message))
                    {
                        message = StringResource.FormError;
                    }
                }
            }
            return message;
        }
    }
}
