/*
 * Logs in to a classified housing site and posts, lists and deletes one user's house listings on
 * it, using the posting workflow in HousePostBase. LoginProc downloads the login page, fills one
 * of its forms with the site user's credentials, and then either asks the user for an image code
 * or submits at once. SubmitLogin reports the outcome through LoginCallback and through any
 * pending image-code callback. PostHouseData picks a publish URL from the listing's type, fills
 * the form row by row by matching label text, uploads up to four images, posts the form and ends
 * the item through ItemPostStop or PostNext. Login and posting both replace the shared curPage
 * field, so SubmitLogin depends on LoginProc having set it first.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Web;
using System.Drawing;
using Openlab.Common;
using Openlab.Common.Model;
using Openlab.Common.XmlMapping;
using Openlab.Utils;
using HouseCommon;
using Openlab.Utils.Html;
using System.Text.RegularExpressions;
using System.IO;
using HouseCommon.Model;
using Openlab.Utils.Serialization;


namespace HouseClient
{
    /// <summary>
    /// Site-specific poster whose methods HousePostBase calls for login, posting and deletion;
    /// results go back through LoginCallback, ItemPostStop, PostNext and DoNext.
    /// </summary>
    public class BxxxPost : HousePostBase
    {
        #region 37.com
        /// <summary>
        /// The four publish-form URLs. PostHouseData picks one by DataType (sell or rent) and by
        /// whether SubType is WantPut.
        /// </summary>
        string sellUrl = "http://www.bxxx.cn/publish.php?action=input&catid=41&cityid=120";
        string rentUrl = "http://www.bxxx.cn/publish.php?action=input&catid=43&cityid=120";
        string wantSellUrl = "http://www.bxxx.cn/publish.php?action=input&catid=42&cityid=120";
        string wantRentUrl = "http://www.bxxx.cn/publish.php?action=input&catid=45&cityid=120";
        
        /// <summary>
        /// The form being filled. LoginProc sets it to the login form and PostHouseData replaces it
        /// with the publish form.
        /// </summary>
        HousePostWebPage curPage = null;
        #endregion

        /// <summary>
        /// Also sent as the referer for every login request.
        /// </summary>
        string loginUrl = "http://www.bxxx.cn/member.php?cityid=120";

        /// <summary>
        /// Prefix for the log entries that GetErrorMessage writes.
        /// </summary>
        string Tag = "BxxxPost.";

        /// <summary>
        /// Passes UTF-8 to the base class as the encoding for this site.
        /// </summary>
        public BxxxPost() : base(Encoding.UTF8)
        {
        }

        protected override void LoginProc()
        {
            string loginHtml = PostHelper.DownloadString(loginUrl, loginUrl);

            // The login form is picked by index 2 among the page's forms, so a change in the page
            // layout would fill the wrong form.
            string pageHtml = HousePostWebPage.GetFormHtmlByIndex(loginHtml, 2);
            curPage = HousePostWebPage.Create(pageHtml);
            curPage.SetValue("userid", CurrentSiteUser.UserName);
            curPage.SetValue("userpwd", CurrentSiteUser.Password);
            TextField checkCode = curPage.GetFieldByName("checkcode");
            // When the form has a code field, the user sees a fresh code image and their answer
            // returns through InputImageCodeCallback into SubmitLogin. Otherwise the login is
            // submitted with an empty code, which SubmitLogin does not write into the form.
            if (checkCode != null)
            {
                UserInputImageCode(new InputImageCodeArgs(this, ReGetImageCode(), "请输入登录验证码"));
            }
            else
            {
                SubmitLogin(string.Empty);
            }
        }


        /// <summary>
        /// Each call downloads a new code image, using the image URL as its own referer.
        /// </summary>
        public override System.Drawing.Image ReGetImageCode()
        {
            string url = "http://www.bxxx.cn/randcode.php";

            return PostHelper.GetImage(url, url);
        }

        /// <summary>
        /// Runs synchronously, so the callback gets the image on the calling thread before this
        /// method returns.
        /// </summary>
        public override void ReGetImageCode(Action<Image> callback)
        {
            callback(ReGetImageCode());
        }

        /// <summary>
        /// Stores the callback so SubmitLogin can report whether the typed code was accepted, then
        /// clear it.
        /// </summary>
        public override void InputImageCodeCallback(string imageCode, Action<bool, string> callback)
        {
            InputImageCodeCallbackHandler = callback;
            SubmitLogin(imageCode);
        }

        /// <summary>
        /// Posts curPage to the form's action and reads the response body to decide the login
        /// result. Each branch clears any pending code callback after calling it, so a later login
        /// never reuses a stale one.
        /// </summary>
        void SubmitLogin(string imageCode)
        {
            // An empty code leaves the checkcode field as the page sent it. This is the path taken
            // when the form has no code field.
            if (!string.IsNullOrEmpty(imageCode))
            {
                curPage.SetValue("checkcode", imageCode);
            }

            string body = null;
            string url = curPage.Form.GetAttributeString("action", string.Empty);
            // A relative form action is resolved against the login page URL.
            url = GetContextUrl(loginUrl, url);
            PostHelper.PostForm(url, loginUrl, curPage, null, ref body);

            if (!string.IsNullOrEmpty(body))
            {
                // Success is recognised by text in the response: either the success word or a link
                // to the member info page.
                if (body.Contains("成功") || body.Contains("/member/index.php?m=info"))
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

                    string errMsg = GetErrorMessage(body, "SubmitLogin");
                    // An error that mentions the code is reported as a rejected code when the user
                    // typed one, so they can retry. Without a pending callback, AutoYzmEx is
                    // called with SubmitLogin as the continuation.
                    if (errMsg.Contains("验证码"))
                    {
                        if (InputImageCodeCallbackHandler != null)
                        {
                            InputImageCodeCallbackHandler(false, errMsg);
                            InputImageCodeCallbackHandler = null;
                        }
                        else
                            AutoYzmEx("请输入登录验证码", SubmitLogin);
                    }
                    else
                    {

                        // Any other error counts as the code being accepted (true), while the
                        // login itself fails with the parsed message.
                        if (InputImageCodeCallbackHandler != null)
                        {
                            InputImageCodeCallbackHandler(true, string.Empty);
                            InputImageCodeCallbackHandler = null;
                        }

                        LoginCallback(false, errMsg);
                    }
                }
            }
            else
            {
                // An empty login response (the post failed) fails the login; the code itself was not rejected.
                if (InputImageCodeCallbackHandler != null)
                {
                    InputImageCodeCallbackHandler(true, string.Empty);
                    InputImageCodeCallbackHandler = null;
                }
                LoginCallback(false, "请确认网络连接是否正确，并且检查服务是否打开");
            }
        }

        /// <summary>
        /// Tries the sources in order: text inside alert('…'), then the whole body if it is shorter
        /// than 50 characters, then text inside alert("…"), then the trimmed text of the first
        /// table. For example, a 20-character body with no single-quoted alert is returned as it
        /// stands, before the double-quoted form is ever tried.
        /// </summary>
        string GetErrorMessage(string body, string flag)
        {
            string errMsg = null;

            CrawlHelper.TrySubString(body, "alert('", "'", ref errMsg);
            if (string.IsNullOrEmpty(errMsg) && body.Length < 50)
                errMsg = body;

            if (string.IsNullOrEmpty(errMsg))
            {
                CrawlHelper.TrySubString(body, "alert(\"", "\"", ref errMsg);
            }

            if (string.IsNullOrEmpty(errMsg))
            {
                HtmlDocument doc = HtmlDocument.Create(body);
                var node = doc.GetElementsByTagName("table");
                if (node.Count > 0)
                {
                    errMsg = node[0].Text.Trim();
                }

                if (string.IsNullOrEmpty(errMsg))
                {
                    errMsg = StringResource.FormError;
                    // Only bodies that yield no message are logged, and flag tells which caller
                    // hit the case.
                    LogManager.Error(Tag + flag + ":" + body);
                }
            }

            return errMsg;
        }

        /// <summary>
        /// Deletes by downloading the member delete URL for CurDataRefId. The response is not
        /// checked and the method returns true in every case.
        /// </summary>
        protected override bool RemoteDeleteHouseData()
        {
            string url = "http://www.bxxx.cn/member/index.php?m=info&ac=del&id=" + CurDataRefId + "&cityid=120";
            PostHelper.DownloadString(url, url);
            return true;
        }


        protected override void DeleteHouseData()
        {
            RemoteDeleteHouseData();
            // The item is reported as deleted successfully whatever the remote request returned.
            ItemPostStop(HousePostStatus.Create(true, string.Empty, string.Empty));
        }


        /// <summary>
        /// Fills and submits the publish form for CurrentHouseData. CurUrl is set here and then
        /// serves as the referer for the image uploads and the form post.
        /// </summary>
        protected override void PostHouseData()
        {
            #region old
            // WantPut listings use the two "want" URLs; all other subtypes use the plain sell or
            // rent URLs.
            if (CurrentHouseData.SubType == HouseDataSubType.WantPut)
            {
                CurUrl = CurrentHouseData.DataType == HouseDataType.Sell ? wantSellUrl : wantRentUrl;
            }
            else
            {
                CurUrl = CurrentHouseData.DataType == HouseDataType.Sell ? sellUrl : rentUrl;
            }

            string html = PostHelper.DownloadString(CurUrl, CurUrl);
            // The region label is the sign that the publish form loaded. A page without it is
            // treated as an error page and parsed for a message.
            if (html.Contains("所属地区"))
            {
                // The publish form is picked by index 3 among the page's forms.
                string formHtml = HousePostWebPage.GetFormHtmlByIndex(html, 3);
                curPage = HousePostWebPage.Create(formHtml);

                // Each div whose class contains "p-line" is one form row. Its label comes from its
                // first label element, or from the div's whole text if it has none, and the branch
                // is chosen by a substring of that label.
                foreach (var line in curPage.Form.GetElementsByTagName("div"))
                {
                    if (CrawlHelper.ContainsString(line.CssClass, "p-line"))
                    {
                        string label = line.Text;
                        var labels = line.GetElementsByTagName("label");
                        if (labels.Count > 0)
                        {
                            label = labels[0].Text.Trim();
                        }

                        if (label.Contains("所属地区："))
                        {
                            var townAreaIds = new Dictionary<string, string>();
                            townAreaIds["延吉"] = "990";
                            townAreaIds["敦化"] = "991";
                            townAreaIds["图们"] = "992";
                            townAreaIds["珲春"] = "993";
                            townAreaIds["和龙"] = "994";
                            townAreaIds["汪清"] = "995";
                            townAreaIds["龙井"] = "996";
                            townAreaIds["安图"] = "997";
                            var inputs = line.GetElementsByTagName("select");
                            string areaId = string.Empty;
                            // areaId starts as the first entry enumerated. It is replaced by the
                            // first entry whose key Wymc contains, so an unmatched Wymc still
                            // sends a non-empty areaid.
                            foreach (var town in townAreaIds)
                            {
                                if (string.IsNullOrEmpty(areaId))
                                {
                                    areaId = town.Value;
                                }
                                if (CrawlHelper.ContainsString(CurrentHouseData.Wymc, town.Key))
                                {
                                    areaId = town.Value;
                                    break;
                                }
                            }
                            // Every cityid field is set to the same city value that the publish
                            // URLs carry.
                            foreach (var item in curPage.GetFieldsByName("cityid"))
                            {
                                item.FieldValue = "120";
                            }
                            curPage.SetValue("areaid", areaId);
                        }
                        else if (label.Contains("有效期："))
                        {
                            var inputs = line.GetElementsByTagName("select");
                            // The validity-period select is set to the value "0".
                            curPage.SetFieldValue(inputs[0], "0");
                        }
                        else if (label.Contains("标题："))
                        {
                            var inputs = line.GetElementsByTagName("input");
                            curPage.SetFieldValue(inputs[0], CurrentHouseData.Title);
                        }
                        else if (label.Contains("类型："))
                        {
                            var inputs = line.GetElementsByTagName("select");

                            // LouFang listings with FloorNum above 7 (8 or more) select the
                            // elevator-building option, and other LouFang listings select the
                            // floor-heating option. Shop listings select the stall option, and
                            // every other subtype uses its SubTypeName as the option text.
                            string typeName = CurrentHouseData.SubTypeName;
                            if (CurrentHouseData.SubType == HouseDataSubType.LouFang && CurrentHouseData.HouseFloor.FloorNum > 7)
                            {
                                typeName = "电梯楼";
                            }
                            else if (CurrentHouseData.SubType == HouseDataSubType.LouFang)
                            {
                                typeName = "地暖楼";
                            }
                            else if (CurrentHouseData.SubType == HouseDataSubType.Shop)
                            {
                                typeName = "铺位摊位";
                            }
                            curPage.SetSelectByText(inputs[0], typeName);
                        }
                        else if (label.Contains("价格："))
                        {
                            var inputs = line.GetElementsByTagName("select");
                            string price = string.Empty;
                            // Sale prices fall into five buckets: 100 or more gives "5", 50 gives
                            // "4", 30 gives "3", 10 gives "2" and anything lower gives "1", so 45
                            // gives "3". Rent prices fall into four buckets: 3000, 1000, 500 and
                            // below, so 800 gives "2".
                            if (CurrentHouseData.DataType == HouseDataType.Sell)
                            {
                                if (CurrentHouseData.Price >= 100)
                                {
                                    price = "5";
                                }
                                else if (CurrentHouseData.Price >= 50)
                                {
                                    price = "4";
                                }
                                else if (CurrentHouseData.Price >= 30)
                                {
                                    price = "3";
                                }
                                else if (CurrentHouseData.Price >= 10)
                                {
                                    price = "2";
                                }
                                else
                                {
                                    price = "1";
                                }
                            }
                            else
                            {
                                if (CurrentHouseData.Price >= 3000)
                                {
                                    price = "4";
                                }
                                else if (CurrentHouseData.Price >= 1000)
                                {
                                    price = "3";
                                }
                                else if (CurrentHouseData.Price >= 500)
                                {
                                    price = "2";
                                }
                                else
                                {
                                    price = "1";
                                }
                            }
                            curPage.SetFieldValue(inputs[0], price);
                        }
                        else if (label.Contains("面积："))
                        {
                            var inputs = line.GetElementsByTagName("select");

                            string area = string.Empty;
                            // Area goes into five buckets, so a ProTotalArea of 120 gives "3" and
                            // 500 or more gives "5".
                            if (CurrentHouseData.HouseFloor.ProTotalArea >= 500)
                            {
                                area = "5";
                            }
                            else if (CurrentHouseData.HouseFloor.ProTotalArea >= 200)
                            {
                                area = "4";
                            }
                            else if (CurrentHouseData.HouseFloor.ProTotalArea >= 100)
                            {
                                area = "3";
                            }
                            else if (CurrentHouseData.HouseFloor.ProTotalArea >= 50)
                            {
                                area = "2";
                            }
                            else
                            {
                                area = "1";
                            }
                            curPage.SetFieldValue(inputs[0], area);
                        }
                        else if (label.Contains("装修："))
                        {
                            var inputs = line.GetElementsByTagName("input");
                            // The fitment radio is chosen by the text around it, matched against
                            // ShortGanjiFitmentType.
                            curPage.SelectedRadioByParentText(inputs[0], CurrentHouseData.ShortGanjiFitmentType);
                        }
                        else if (label.Contains("朝向："))
                        {
                            var inputs = line.GetElementsByTagName("select");
                            // The orientation select is chosen by option text taken from
                            // ShortHouseOri.
                            curPage.SetSelectByText(inputs[0], CurrentHouseData.ShortHouseOri, 1);
                        }
                        else if (label.Contains("楼层："))
                        {
                            var inputs = line.GetElementsByTagName("input");
                            curPage.SetFieldValue(inputs[0], CurrentHouseData.HouseFloor.ProFloor.ToString());
                        }
                        else if (label.Contains("贷款形式："))
                        {
                            var inputs = line.GetElementsByTagName("input");
                            // The loan radio gets "2" when the Loan bit is set in HouseExtType and
                            // "1" otherwise.
                            string loanType = (CurrentHouseData.HouseExtType & HouseExtType.Loan) == HouseExtType.Loan ? "2" : "1";
                            curPage.SelectedRadioByValue(inputs[0], loanType);

                        }
                    }
                }

                List<HouseImage> images = CurrentHouseData.AllImages;
                // Only the first four images are uploaded, so a listing with seven images sends
                // images 0 to 3.
                if (images.Count > 4)
                {
                    images = images.GetRange(0, 4);
                }

                string uploadUrl = "http://www.bxxx.cn/swfupload.php";
                foreach (var image in images)
                {
                    Dictionary<string, string> formValues = new Dictionary<string, string>();
                    formValues["Filename"] = Path.GetFileName(image.LocalImage);
                    formValues["Upload"] = "Submit Query";
                    // Each image is posted as the Filedata part along with two extra form fields.
                    // A returned path is kept as a pic_list[] field only if it starts with
                    // "/attachment/", so a failed upload just leaves that image out.
                    string hostPath = UploadImage(image, formValues, null, uploadUrl, CurUrl, "Filedata", "application/octet-stream");
                    if (hostPath.StartsWith("/attachment/"))
                    {
                        curPage.AddField(new TextField("pic_list[]", hostPath.Trim()));
                    }
                }

                // Contact name and phone come from the base class values DisplayName and MobileNo.
                curPage.SetValue("contact_who", DisplayName);
                curPage.SetValue("tel", MobileNo);
                Regex regNextLine = new Regex("<br>|<p>", RegexOptions.IgnoreCase);
                // Turns the HTML content into plain text while keeping line breaks. <br> and <p>
                // become CRLF, </p> is removed, and the inner text is then taken and trimmed, so
                // "a<p>b</p>" becomes "a\r\nb".
                string content = regNextLine.Replace(Content, "\r\n");
                Regex regEnd = new Regex("</p>", RegexOptions.IgnoreCase);
                content = regEnd.Replace(content, string.Empty);

                content = HouseHelper.Instance.GetInnerText(content).Trim();
                curPage.SetValue("content", content);
                string url = curPage.Form.GetAttributeString("action", string.Empty);
                url = GetContextUrl(CurUrl, url);
                // body starts as the publish page's HTML and is passed by ref, so PostForm writes
                // the response into it.
                string body = html;
                PostHelper.PostForm(url, CurUrl, curPage, null, ref body);
                if (!string.IsNullOrEmpty(body))
                {
                    // A successful post returns a URL containing "?action=ok&id=". The id is the
                    // text between "&id=" and the next "&", so "…?action=ok&id=123&x" gives 123,
                    // and the listing URL is built from that id.
                    if (body.Contains("?action=ok&id="))
                    {
                        string infoId = string.Empty;
                        string houseUrl = string.Empty;
                        CrawlHelper.TrySubString(body, "&id=", "&", ref infoId);
                        houseUrl = "http://www.bxxx.cn/information.php?id=" + infoId;

                        ItemPostStop(HousePostStatus.Create(true, houseUrl, infoId));
                    }
                    else
                    {
                        string errMsg = GetErrorMessage(body, "PostHouseData2:");

                        // The rejection message is handed to PostNext, which moves on to the next
                        // item.
                        base.PostNext(errMsg);
                    }
                }
                else
                {
                    // An empty response moves on through DoNext without any error message.
                    DoNext();
                }
            }
            else
            {

                // A publish page without the region label is parsed for an error message, which is
                // then passed to PostNext.
                string errMsg = GetErrorMessage(html, "PostHouseData3:");
                PostNext(errMsg);
            }
            #endregion
        }
    }
}
