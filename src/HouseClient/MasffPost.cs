/*
 * Posts property listings to masff. Login needs a captcha typed by the user, so LoginProc only
 * prepares curPage and raises the input request. InputImageCodeCallback later resumes with
 * SubmitLogin, or with SubmitPost once _isLogin is set. PostHouseData downloads the posting page
 * for the listing kind, fills the form by matching paragraph labels, uploads up to five photos
 * into a "filelist" field, then submits. curPage carries the filled form from each step to the
 * next. InputImageCodeCallbackHandler is a one-shot reply to the captcha prompt: it is invoked
 * once and cleared on every outcome, and after a successful post the new listing's link is looked
 * up on the user's house list page.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;
using Openlab.Common;
using Openlab.Common.Logging;
using Openlab.Utils;
using Openlab.Utils.Html;
namespace HouseClient
{

    public class MasffPost : HousePostBase
    {
        /// <summary>
        /// Prefix for the log entries that GetErrorMessage writes, joined with the caller's flag.
        /// </summary>
        private string Tag = "MasffPost.";
        /// <summary>
        /// The form being built. LoginProc, PostHouseData and RemoteDeleteHouseData set it, and
        /// SubmitLogin, UploadImages and SubmitPost read it, so each submit relies on the step that
        /// filled it having run first.
        /// </summary>
        HousePostWebPage curPage = null;
        /// <summary>
        /// Sale posting page, also probed by CheckLogin; the rent, want-to-sell and want-to-rent
        /// pages below differ only in the type query value.
        /// </summary>
        string sellUrl = "http://sell.masff.com/post_hire.aspx?type=2";

        string rentUrl = "http://sell.masff.com/post_hire.aspx";
        string wantSellUrl = "http://sell.masff.com/post_hire.aspx?type=3";
        string wantRentUrl = "http://sell.masff.com/post_hire.aspx?type=1";

        string loginUrl = "http://www.masff.com/auth/userLogin.aspx";
        string yzmUrl = null;
        /// <summary>
        /// Cleared at the start of each PostHouseData; while it is empty the listing is submitted
        /// without asking for an image code.
        /// </summary>
        string imgControlName = null;
        public MasffPost()
            : base(Encoding.UTF8)
        {
        }

        /// <summary>
        /// Builds the login fields and shows the captcha to the user; the login request itself is
        /// sent later by SubmitLogin, when the typed code comes back through
        /// InputImageCodeCallback.
        /// </summary>
        protected override void LoginProc()
        {
            string html = PostHelper.DownloadString(loginUrl);
            curPage = HousePostWebPage.Create(html);
            curPage = new HousePostWebPage();
            curPage.SetValue("username", CurrentSiteUser.UserName);
            curPage.SetValue("password", CurrentSiteUser.Password);
            // The success check in SubmitLogin also accepts a script redirect to this same root
            // path.
            curPage.SetValue("reurl", "/");
            // Fetches a fresh captcha image; the prompt text asks the user to enter the login
            // verification code.
            UserInputImageCode(new InputImageCodeArgs(this, ReGetImageCode(), "请输入登录验证码"));
        }

        /// <summary>
        /// Single entry point for a typed image code. The reply callback is stored first so
        /// SubmitLogin or SubmitPost can report whether the code was accepted, then _isLogin
        /// chooses between finishing the login and submitting the listing.
        /// </summary>
        public override void InputImageCodeCallback(string imageCode, Action<bool, string> callback)
        {
            InputImageCodeCallbackHandler = callback;
            if (_isLogin)
            {
                SubmitPost(imageCode);
            }
            else
            {
                SubmitLogin(imageCode);
            }
        }

        public override System.Drawing.Image ReGetImageCode()
        {
            // The captcha address is resolved against loginUrl and fetched with loginUrl as the
            // referer.
            string imgUrl = GetContextUrl(loginUrl, "http://www.masff.com/validateImage.ashx");
            return PostHelper.GetImage(imgUrl, loginUrl, null);
        }
        /// <summary>
        /// Callback form of ReGetImageCode: it fetches synchronously and invokes the callback
        /// before returning.
        /// </summary>
        public override void ReGetImageCode(Action<Image> callback)
        {
            callback(ReGetImageCode());
        }

        /// <summary>
        /// Sends the login to the site's ajax endpoint and sorts the reply into three outcomes:
        /// success, wrong captcha, or another failure.
        /// </summary>
        private void SubmitLogin(string imageCode)
        {
            // An empty code leaves valicode unset in the freshly built login form instead of
            // posting an empty value.
            if (!string.IsNullOrEmpty(imageCode))
            {
                curPage.SetValue("valicode", imageCode);
            }
            string postUrl = GetContextUrl(loginUrl, "/Ajax/AjaxServer.ashx?action=dologin");
            string html = null;
            PostHelper.PostForm(postUrl, loginUrl, curPage, null, ref html);
            // Success is recognised by text meaning "login succeeded" or by a script redirect to
            // the site root.
            if (html.Contains("登陆成功") || html.Contains(".location.href='/'"))
            {
                // The waiting prompt is answered true first, then LoginCallback reports the login.
                if (InputImageCodeCallbackHandler != null)
                {
                    InputImageCodeCallbackHandler(true, string.Empty);
                    InputImageCodeCallbackHandler = null;
                }
                LoginCallback(true, string.Empty);
            }
            else
            {
                // A reply that mentions the verification code counts as a wrong code. Only the
                // prompt is told false and LoginCallback is not called, which leaves the login
                // pending. If no prompt is waiting, the reply falls through to the general failure
                // branch.
                if (html.Contains("验证码") && InputImageCodeCallbackHandler != null)
                {
                    InputImageCodeCallbackHandler(false, "验证码错误");
                    InputImageCodeCallbackHandler = null;
                }
                else
                {
                    // For any other failure the prompt is closed with true, because the code
                    // itself is not blamed, and the message extracted from the reply goes to
                    // LoginCallback.
                    if (InputImageCodeCallbackHandler != null)
                    {
                        InputImageCodeCallbackHandler(true, string.Empty);
                        InputImageCodeCallbackHandler = null;
                    }
                    string msg = GetErrorMessage(html, "SubmitLogin:");
                    LoginCallback(false, msg);
                }
            }
        }

        protected override bool RemoteDeleteHouseData()
        {
            string url = "http://sell.masff.com/user/MyHouse.aspx";
            string html = PostHelper.DownloadString(url, url);
            string formHtml = HousePostWebPage.GetFormHtmlByIndex(html, 3);
            curPage = HousePostWebPage.Create(formHtml);
            curPage.SetValue("__EVENTTARGET", "doDel");
            curPage.SetValue("__EVENTARGUMENT", CurDataRefId);
            PostHelper.PostForm(url, url, curPage, null, ref html);
            return true;
        }

        protected override void DeleteHouseData()
        {
            RemoteDeleteHouseData();
            // Completes the item through ItemPostStop with an empty link and key once
            // RemoteDeleteHouseData returns.
            ItemPostStop(HousePostStatus.Create(true, string.Empty, string.Empty));
        }

        /// <summary>
        /// Submits the filled curPage as an asynchronous postback. On success it finds the new
        /// listing's link; otherwise it either reports a wrong image code to the prompt or moves on
        /// with PostNext.
        /// </summary>
        private void SubmitPost(string imgCode)
        {
            // An image-type submit button sends name.x and name.y, so these two fields imitate a
            // click on Submit_fa.
            curPage.SetValue("Submit_fa.x", "10");
            curPage.SetValue("Submit_fa.y", "10");
            string postUrl = curPage.Form.GetAttributeString("action", string.Empty);
            postUrl = GetContextUrl(CurUrl, postUrl);
            // Together with __ASYNCPOST=true, this turns the request into an ASP.NET AJAX
            // asynchronous postback triggered by doPost. Any __ASYNCPOST field from the scraped
            // form is removed first and then set again.
            curPage.SetValue("ScriptManager1", "ScriptManager1|doPost");
            curPage.Remove("__ASYNCPOST");
            curPage.SetValue("__ASYNCPOST", "true");
            string html = null;
            PostHelper.PostForm(postUrl, CurUrl, curPage, null, ref html);
            // Text meaning "listing published successfully".
            if (html.Contains("房源发布成功"))
            {
                if (InputImageCodeCallbackHandler != null)
                {
                    InputImageCodeCallbackHandler(true, string.Empty);
                    InputImageCodeCallbackHandler = null;
                }
                string resultUrl = null;
                string listingKey = null;
                // The text between `data": "` and the next `",` is taken as the listing key, and
                // it becomes the remote key even if no matching link is found. For example, a
                // reply containing `"data": "ab12",` yields ab12.
                if (CrawlHelper.TrySubString(html, "data\": \"", "\",", ref listingKey))
                {
                    // The user's house list is downloaded, and the first link whose href contains
                    // the key becomes the listing URL.
                    html = PostHelper.DownloadString("http://sell.masff.com/user/MyHouse.aspx", CurUrl);
                    HtmlDocument hDoc = HtmlDocument.Create(html);
                    string href;
                    foreach (HtmlElement element in hDoc.GetElementsByTagName("a"))
                    {
                        href = element.GetAttributeString("href", string.Empty);
                        if (href.Contains(listingKey))
                        {
                            // A query-only href such as "?id=5" is appended to PostHelper.Url; any
                            // other href is resolved against CurUrl.
                            if (href.StartsWith("?"))
                            {
                                resultUrl = PostHelper.Url + href;
                            }
                            else
                            {
                                resultUrl = GetContextUrl(CurUrl, href);
                            }
                            break;
                        }
                    }
                }
                // Blocks the calling thread for 30 seconds before the item is reported finished.
                Thread.Sleep(30000);
                // Success is reported even when no link was found, with resultUrl left null.
                ItemPostStop(HousePostStatus.Create(true, resultUrl, listingKey));
            }
            else if (html.Contains("验证码") && InputImageCodeCallbackHandler != null)
            {
                InputImageCodeCallbackHandler(false, "验证码错误");
                InputImageCodeCallbackHandler = null;
            }
            else
            {
                // Any other reply closes a waiting prompt and moves on to the next item with a
                // message meaning "publish failed".
                if (InputImageCodeCallbackHandler != null)
                {
                    InputImageCodeCallbackHandler(true, string.Empty);
                    InputImageCodeCallbackHandler = null;
                }
                PostNext("发布失败");
            }
        }
        /// <summary>
        /// The session counts as logged in when the sale posting page shows the district label, the
        /// same marker PostHouseData requires before it fills the form.
        /// </summary>
        public override bool CheckLogin()
        {
            return CheckLogin(sellUrl, "所在区域");
        }

        /// <summary>
        /// Logs the whole body, then picks a message for the user. It tries the text of a
        /// single-quoted alert, then a double-quoted alert, then the body itself if under 50
        /// characters, then the page's body text if under 50 characters, and finally
        /// StringResource.FormError.
        /// </summary>
        private string GetErrorMessage(string body, string flag)
        {
            string errorMsg = null;
            LogManager.Error(Tag + flag + ":" + body);
            CrawlHelper.TrySubString(body, "alert('", "'", ref errorMsg);
            if (string.IsNullOrEmpty(errorMsg))
            {
                CrawlHelper.TrySubString(body, "alert(\"", "\"", ref errorMsg);
            }
            if (string.IsNullOrEmpty(errorMsg))
            {
                if (body.Length < 50)
                {
                    errorMsg = body;
                }
                else
                {
                    HtmlDocument hDoc = HtmlDocument.Create(body);
                    // Body text of 50 characters or more is ignored, and so is text that trims to
                    // nothing; both fall back to FormError.
                    if (hDoc.BodyElement.Text.Length < 50)
                    {
                        errorMsg = hDoc.BodyElement.Text.Trim();
                    }
                    if (string.IsNullOrEmpty(errorMsg))
                    {
                        errorMsg = StringResource.FormError;
                    }
                }
            }
            return errorMsg;
        }

        /// <summary>
        /// Chooses the posting page, fills its form from CurrentHouseData, uploads photos and
        /// submits. A page without the district label, or an empty download, ends the item through
        /// PostNext instead.
        /// </summary>
        protected override void PostHouseData()
        {
            imgControlName = null;
            // Buying listings go to the want-to-sell or want-to-rent page; all others use the sale
            // or rent page according to DataType.
            if (CurrentHouseData.SubType == HouseDataSubType.Buying)//求
            {
                CurUrl = CurrentHouseData.DataType == HouseDataType.Sell ? wantSellUrl : wantRentUrl;//求购，求租
            }
            else
            {
                if (CurrentHouseData.DataType == HouseDataType.Sell)
                {
                    CurUrl = sellUrl;
                }
                else
                {
                    CurUrl = rentUrl;
                }
            }
            string html = PostHelper.DownloadString(CurUrl, CurUrl);
            if (!string.IsNullOrEmpty(html))
            {
                // Only a page containing the district label is treated as the posting form; any
                // other page goes to GetErrorMessage.
                if (html.Contains("所在区域"))
                {
                    // The listing form is taken as the form at index 3 of the page, and curPage is
                    // rebuilt from that form's HTML alone.
                    html = HousePostWebPage.GetFormHtmlByIndex(html, 3);
                    curPage = HousePostWebPage.Create(html);
                    string title;
                    // Each p element of the form is one labelled row. Its first label text, or
                    // else the paragraph's whole text, names the field, and the row's own input,
                    // select or textarea elements are filled by position.
                    foreach (HtmlElement item in curPage.Form.GetElementsByTagName("p"))
                    {
                        title = null;
                        List<HtmlElement> labelList = item.GetElementsByTagName("label");
                        if (labelList.Count > 0)
                        {
                            title = labelList[0].Text;
                        }
                        if (string.IsNullOrEmpty(title))
                        {
                            title = item.Text;
                        }
                        // Strips ordinary spaces, non-breaking spaces (U+00A0) and ideographic
                        // spaces (U+3000), so a label written "面 积" still matches "面积".
                        title = title.Replace(" ", "").Replace("\x00A0", "").Replace("\x3000", "");
                        List<HtmlElement> eleList;
                        // Labels are tested with Contains in this order and only the first match
                        // is filled, so a label holding two keywords is handled by the earlier
                        // branch.
                        if (title.Contains("小区名称"))
                        {
                            eleList = item.GetElementsByTagName("input");
                            curPage.SetFieldValue(eleList[0], CurrentHouseData.AreaName);
                        }
                        else if (title.Contains("所在区域"))
                        {
                            eleList = item.GetElementsByTagName("select");
                            curPage.SetSelectByText(eleList[0], CurrentHouseData.Wymc, 1);
                        }
                        else if (title.Contains("出租方式"))
                        {
                            eleList = item.GetElementsByTagName("input");
                            curPage.SelectRadioByNextText(eleList[0], CurrentHouseData.RentData.RentTypeString, 1);
                        }
                        else if (title.Contains("面积"))
                        {
                            eleList = item.GetElementsByTagName("input");
                            curPage.SetFieldValue(eleList[0], CurrentHouseData.BuildArea.ToString());
                        }
                        else if (title.Contains("楼层"))
                        {
                            eleList = item.GetElementsByTagName("input");
                            // The row's first input receives ProFloor and the second receives
                            // FloorNum.
                            curPage.SetFieldValue(eleList[0], CurrentHouseData.HouseFloor.ProFloor.ToString());
                            curPage.SetFieldValue(eleList[1], CurrentHouseData.HouseFloor.FloorNum.ToString());
                        }
                        else if (title.Contains("整套户型"))
                        {
                            // Three inputs filled in the order RoomCount, OfficeCount,
                            // ToiletCount.
                            eleList = item.GetElementsByTagName("input");
                            HouseType houseType = CurrentHouseData.HouseType;
                            curPage.SetFieldValue(eleList[0], houseType.RoomCount.ToString());
                            curPage.SetFieldValue(eleList[1], houseType.OfficeCount.ToString());
                            curPage.SetFieldValue(eleList[2], houseType.ToiletCount.ToString());
                        }
                        else if (title.Contains("价格"))
                        {
                            eleList = item.GetElementsByTagName("input");
                            if (CurrentHouseData.DataType == HouseDataType.Sell)
                            {
                                // Sale prices are multiplied by 10000 and truncated to an integer,
                                // so 85.5 becomes 855000; rent prices are sent as
                                // Price.ToString().
                                curPage.SetFieldValue(eleList[0], ((int)(CurrentHouseData.Price * 10000)).ToString());
                            }
                            else
                            {
                                curPage.SetFieldValue(eleList[0], CurrentHouseData.Price.ToString());
                            }
                            // Rent rows also carry a payment select, chosen by the text that
                            // ToGanjiString returns.
                            if (CurrentHouseData.DataType == HouseDataType.Rent)
                            {
                                eleList = item.GetElementsByTagName("select");
                                curPage.SetSelectByText(eleList[0], CurrentHouseData.RentData.Payment.ToGanjiString());
                            }
                        }
                        else if (title.Contains("房屋情况"))
                        {
                            eleList = item.GetElementsByTagName("select");
                            // The row's three selects take, in order, the sub-type name, the
                            // fitment text and the orientation text.
                            curPage.SetSelectByText(eleList[0], CurrentHouseData.SubTypeName, 0);
                            curPage.SetSelectByText(eleList[1], CurrentHouseData.ShortGanjiFitmentType, 2);
                            curPage.SetSelectByText(eleList[2], CurrentHouseData.ShortHouseOri, 1);
                        }
                        else if (title.Contains("配置"))
                        {
                            eleList = item.GetElementsByTagName("input");
                            curPage.SelectedCheckboxByNextText(eleList[0], CurrentHouseData.RentData.HouseHave, false);
                        }
                        else if (title.Contains("地址"))
                        {
                            eleList = item.GetElementsByTagName("input");
                            curPage.SetFieldValue(eleList[0], CurrentHouseData.Address);
                        }
                        else if (title.Contains("房源描述"))
                        {
                            eleList = item.GetElementsByTagName("textarea");
                            // br and p tags become CRLF and closing p tags are dropped before the
                            // remaining markup goes through GetInnerText, so paragraph breaks are
                            // already written as line breaks when the text is extracted.
                            Regex r1 = new Regex("<br>|<p>", RegexOptions.IgnoreCase);
                            string temp = r1.Replace(CurrentHouseData.Content, "\r\n");
                            Regex r2 = new Regex("</p>", RegexOptions.IgnoreCase);
                            temp = r2.Replace(temp, string.Empty);
                            temp = HouseHelper.Instance.GetInnerText(temp).Trim();
                            curPage.SetFieldValue(eleList[0], temp);
                        }
                        else if (title.Contains("手机"))
                        {
                            eleList = item.GetElementsByTagName("input");
                            // Phone and contact rows take MobileNo and DisplayName from the base
                            // class.
                            curPage.SetFieldValue(eleList[0], MobileNo);
                        }
                        else if (title.Contains("联系人"))
                        {
                            eleList = item.GetElementsByTagName("input");
                            curPage.SetFieldValue(eleList[0], DisplayName);
                        }



                    }
                    // The check2 checkbox is ticked when the form has one; a form without it is
                    // submitted as is.
                    TextField check2Field = curPage.GetFieldByName("check2");
                    if (check2Field != null)
                    {
                        check2Field.Checked = true;
                    }
                    // Photos are uploaded before submitting because UploadImages writes the
                    // returned paths into the filelist field of curPage.
                    UploadImages();
                    // With no image-code field name, the form is submitted at once with an empty
                    // code. Otherwise the user is asked for a publishing code, and SubmitPost runs
                    // from InputImageCodeCallback.
                    if (string.IsNullOrEmpty(imgControlName))
                    {
                        SubmitPost(string.Empty);
                    }
                    else
                    {
                        UserInputImageCode(new InputImageCodeArgs(this, ReGetImageCode(), "请输入发布验证码"));
                    }

                }
                else
                {
                    // The page lacks the district label, so its error message is extracted and the
                    // next item is started.
                    string msg = GetErrorMessage(html, "PostHouseData:");
                    PostNext(msg);
                }
            }
            else
            {
                // An empty download ends the item with a message asking the user to check the
                // network connection and whether the service is running.
                PostNext("请确认网络连接是否正确，并且检查服务是否打开");
            }
        }

        /// <summary>
        /// Uploads the listing's photos one at a time to saveUpload.aspx and records each returned
        /// path in the form's filelist field.
        /// </summary>
        private void UploadImages()
        {
            string uploadUrl = GetContextUrl(CurUrl, "/sell/saveUpload.aspx?folder=user&iswater=0");
            List<HouseImage> imgList = CurrentHouseData.AllImages;
            // Only the first five images are sent; the rest are dropped.
            if (imgList.Count > 5)
            {
                imgList = imgList.GetRange(0, 5);
            }
            Dictionary<string, string> fieldNameValue;
            string result;
            foreach (HouseImage item in imgList)
            {
                // Each upload is a separate multipart request, with the file in the Filedata part
                // plus Filename and Upload fields.
                fieldNameValue = new Dictionary<string, string>();
                fieldNameValue["Filename"] = Path.GetFileName(item.LocalImage);
                fieldNameValue["Upload"] = "Submit Query";
                result = UploadImage(item, fieldNameValue, null, uploadUrl, CurUrl, "Filedata");
                string img = null;
                // The start marker ends with the backslash of an escaped slash. For a reply
                // `{"data":"\/up\/a.jpg",` the captured text is `/up\/a.jpg`, and a reply without
                // the marker adds nothing to filelist.
                if (CrawlHelper.TrySubString(result, "{\"data\":\"\\", "\",", ref img))
                {
                    TextField control = curPage.GetFieldByName("filelist");
                    // JSON escapes slashes as \/, so they are turned back into plain slashes,
                    // giving /up/a.jpg.
                    img = img.Replace("\\/", "/");
                    // Paths are joined with a leading $: the first upload sets "$/a.jpg" and the
                    // second makes it "$/a.jpg$/b.jpg".
                    if (control == null || string.IsNullOrEmpty(control.FieldValue))
                    {
                        curPage.SetValue("filelist", "$" + img);
                    }
                    else
                    {
                        control.FieldValue = control.FieldValue + "$" + img;
                    }
                }
            }
        }
    }
}
