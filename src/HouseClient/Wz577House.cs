/*
 * Automates listing a property on a house-listing website: it logs in, fills the site's ASP.NET
 * WebForms pages and submits them over HTTP. LoginProc loads the login form, sets the credentials
 * and hands off to SubmitLogin. On success, SubmitLogin also saves the mobile number on the
 * profile page. PostHouseData works in order: it picks a form URL by listing type, posts back once
 * to select the city, uploads up to 12 images, and fills the table rows by label text. It then
 * submits the form and looks up the new listing's id. curPage is shared between steps and always
 * holds the most recently parsed form.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Zenririx.Zaldeno.Loushi.Utilities;
using Zenririx.Zaldeno.Loushi.HousePostCommon.BaiduMapPositionHelper;
using Zenririx.Zaldeno.Loushi.HousePostCommon.GanJiArea;
using Zenririx.Zaldeno.Loushi.HouseCommon;
using Openlab.Utils.Json;
using System.IO;
using Zenririx.Zaldeno.Loushi.Utilities.Http;
using Openlab.Utils.Image;
using Openlab.Utils.Html;
using Zenririx.Zaldeno.Loushi.Utilities.JsonSerialize;
using Openlab.Utils;
using Zenririx.Zaldeno.Loushi.Utilities.Http.Request;
using System.Drawing.Imaging;

/*
 * 浙江网址：[浙江]577网-绍兴乐居网(http://www.577house.com/)
 * 1，上传数目限制：12张
 */

namespace HouseClient
{
    #region
    /// <summary>
    /// Relies on HousePostBase for CurrentSiteUser, CurrentHouseData, PostHelper, CurUrl, the login
    /// and image-code callbacks, and ItemPostStop/PostNext for reporting each item's result.
    /// </summary>
    public class Wz577House : HousePostBase
    {
        /// <summary>
        /// Also used as the referer and as the base for resolving the login form's relative action.
        /// </summary>
        String loginUrl = "http://www.577house.com/reg.aspx?type=4";
        String Tag = "Wz577House.";
        /// <summary>
        /// Overwritten by each page load or postback, so later steps only ever see the newest form.
        /// </summary>
        HousePostWebPage curPage = null;

        /// <summary>
        /// Each of these five form URLs differs by its typeid, which is read back after a
        /// successful post to build the user listing URL.
        /// </summary>
        string sellUrl="http://www.577house.com/data/addsalehome.aspx?typeid=2";
        string rentUrl="http://www.577house.com/data/addrenthome.aspx?typeid=1";
        string rentSplitUrl="http://www.577house.com/data/addrenthome.aspx?typeid=5";
        String wantRentUrl = "http://www.577house.com/data/addrenthome.aspx?typeid=3";
        String wantSellUrl = "http://www.577house.com/data/addsalehome.aspx?typeid=4";


        /// <summary>
        /// Passes UTF-8 to the base class.
        /// </summary>
        public Wz577House()
            : base(Encoding.UTF8)
        {
        }

        protected override void LoginProc()
        {
            String body = PostHelper.DownloadString(loginUrl);

            curPage = HousePostWebPage.Create(body);
            curPage.SetValue("username", CurrentSiteUser.UserName);
            curPage.SetValue("password", CurrentSiteUser.Password);

            // An empty code means no captcha field is set on this first attempt.
            SubmitLogin(string.Empty);
        }

        /// <summary>
        /// Posts the prepared curPage login form and reports the result through the base callbacks.
        /// The image-code handler is invoked at most once and then cleared. It gets false only when
        /// the error mentions a verification code; every other outcome gets true.
        /// </summary>
        void SubmitLogin(String imgCode)
        {
            // Only a non-empty code is written into the captcha field, so no empty verifyCode
            // field is added to the form.
            if (!string.IsNullOrEmpty(imgCode))
            {
                curPage.SetValue("LoginForm[verifyCode]", imgCode);
            }

            // With no action attribute this is empty, and GetContextUrl resolves it against
            // loginUrl.
            String url = curPage.Form.GetAttributeString("action", string.Empty);
            url = GetContextUrl(loginUrl, url);

            String resBody = null;
            PostHelper.PostForm(url, loginUrl, curPage, null, ref resBody);

            if (!string.IsNullOrEmpty(resBody))
            {
                // Success is detected only by the control-panel text appearing in the response
                // HTML.
                if (resBody.Contains("我的控制面板"))
                {
                    if (InputImageCodeCallbackHandler != null)
                    {
                        InputImageCodeCallbackHandler(true, string.Empty);
                        InputImageCodeCallbackHandler = null;
                    }

                    // After login, the profile page is loaded and resubmitted with MobileNo so the
                    // account carries the contact number.
                    resBody = PostHelper.DownloadString("http://www.577house.com/guest/editinfo.aspx", PostHelper.Url);
                    HousePostWebPage page = HousePostWebPage.Create(resBody);
                    page.SetValue("ctl00$ContentPlace$txtMobile", MobileNo);

                    url = page.Form.GetAttributeString("action", string.Empty);
                    url = GetContextUrl("http://www.577house.com/guest/editinfo.aspx", url);
                    PostHelper.PostForm(url, PostHelper.Url, page, null, ref resBody);
                    // The result of the profile post is not checked; login is reported as
                    // successful once the control-panel marker was seen.
                    LoginCallback(true, string.Empty);
                }
                else
                {
                    // The tag is prefixed to the logged body if no message can be extracted.
                    String msg = GetErrorMsg(resBody, "SubmitLogin:");

                    // A captcha-related message with a handler attached asks the caller for an
                    // image code instead of failing the login outright.
                    if (msg.Contains("验证码") && InputImageCodeCallbackHandler != null)
                    {
                        InputImageCodeCallbackHandler(false, msg);
                        InputImageCodeCallbackHandler = null;
                    }
                    else
                    {
                        if (InputImageCodeCallbackHandler != null)
                        {
                            InputImageCodeCallbackHandler(true, string.Empty);
                            InputImageCodeCallbackHandler = null;
                        }

                        LoginCallback(false, msg);
                    }
                }
            }
            else
            {
                // An empty response (the post failed) fails the login.
                if (InputImageCodeCallbackHandler != null)
                {
                    InputImageCodeCallbackHandler(true, string.Empty);
                    InputImageCodeCallbackHandler = null;
                }
                LoginCallback(false, "请确认网络连接是否正确，并且检查服务是否打开");
            }
        }

        /// <summary>
        /// Extracts a readable error from a response by trying, in order, an errorMessage div
        /// substring, then any div whose class contains errorMessage or errorSummary, then
        /// JavaScript alert text in single and then double quotes. If all of these fail, it logs
        /// the whole body and returns the generic form error.
        /// </summary>
        private String GetErrorMsg(String body,String tag)
        {
            String msg = null;
            // msg starts null, so this first extraction always runs.
            if(string.IsNullOrEmpty(msg))
            {
                CrawlHelper.TrySubString(body, "<div class=\"errorMessage\">",  "</div>", ref msg);
            }

            if (string.IsNullOrEmpty(msg))
            {
                HtmlDocument htmlDocument = HtmlDocument.Create(body);

                foreach (HtmlElement div in htmlDocument.GetElementsByTagName("div"))
                {
                    String cssClass = div.CssClass;

                    // Takes the first matching div; its first li, if any, replaces the div's full
                    // text.
                    if (CrawlHelper.ContainsString("errorMessage", cssClass)
                        || CrawlHelper.ContainsString("errorSummary", cssClass))
                    {
                        msg = div.Text.Trim();

                        List<HtmlElement> lis = div.GetElementsByTagName("li");

                        if (lis.Count > 0)
                        {
                            msg = lis[0].Text.Trim();
                        }

                        break;
                    }
                }
            }

            if (string.IsNullOrEmpty(msg))
            {
                CrawlHelper.TrySubString(body, "alert('", "'", ref msg);
            }

            if (string.IsNullOrEmpty(msg))
            {
                CrawlHelper.TrySubString(body, "alert(\"", "\"", ref msg);
            }

            if (string.IsNullOrEmpty(msg))
            {
                // Only reached when no pattern matched; the raw page is kept in the log for
                // diagnosis.
                LogManager.Error(Tag + tag + body);

                msg = StringResource.FormError;
            }

            return msg;
        }

        /// <summary>
        /// Posts CurrentHouseData. It chooses a form URL, runs a city postback, uploads images,
        /// fills fields and submits. Every path ends in exactly one of ItemPostStop or PostNext.
        /// </summary>
        protected override void PostHouseData()
        {
            // A want listing goes to the want-sell or want-rent form. Otherwise a sale goes to
            // sellUrl, and a rent goes to rentSplitUrl when RentType is SPLIT and to rentUrl in
            // every other case.
            if (CurrentHouseData.SubType == HouseDataSubType.USER_WANT)
            {
                if (CurrentHouseData.DataType == HouseDataType.SALE)
                {
                    CurUrl = wantSellUrl;
                }
                else
                {
                    CurUrl = wantRentUrl;
                }
            }
            else
            {
                if (CurrentHouseData.DataType == HouseDataType.SALE)
                {
                    CurUrl = sellUrl;
                }
                else
                {
                    if (CurrentHouseData.RentData.RentType == RentType.SPLIT)
                    {
                        CurUrl = rentSplitUrl;
                    }
                    else
                    {
                        CurUrl = rentUrl;
                    }
                }
            }


            // The form URL is also passed as the referer.
            String body = PostHelper.DownloadString(CurUrl, CurUrl);

            // The city label's presence is taken as proof that the posting form loaded; any other
            // page is treated as an error page.
            if (body.Contains("城市："))
            {
                curPage = HousePostWebPage.Create(body);
                String saveButtonName = "ctl00$ContentPlace$btnSave";

                // Removing the save button keeps the postback below from being treated as a final
                // submit.
                curPage.Remove(saveButtonName);
                curPage.Remove("btnCancel");

                HousePostWebPage.Field field = curPage.GetFieldByName("ctl00$ContentPlace$drpHouseType");
                curPage.SetSelectByText(field.Ele, CurrentHouseData.SubTypeName, 0);

                field = curPage.GetFieldByName("ctl00$ContentPlace$drpCity");
                curPage.SetSelectByText(field.Ele, CurrentHouseData.Wymc, 1);
                // Setting __EVENTTARGET to the city dropdown makes the server run its city change
                // handler, which returns the page with matching area options.
                curPage.SetValue("__EVENTTARGET", field.FieldName);

                PostHelper.PostForm(CurUrl, CurUrl, curPage, null, ref body);
                // The reply replaces curPage, so the house type must be set again on the new form.
                curPage = HousePostWebPage.Create(body);

                // The new page brings the save button back, and __EVENTTARGET must be cleared;
                // otherwise the final submit would be handled as another postback.
                curPage.Remove(saveButtonName);
                curPage.SetValue("__EVENTTARGET", string.Empty);

                field = curPage.GetFieldByName("ctl00$ContentPlace$drpHouseType");
                curPage.SetSelectByText(field.Ele, CurrentHouseData.SubTypeName, 0);

                // The area dropdown is matched by the community name from CurrentHouseData.
                field = curPage.GetFieldByName("ctl00$ContentPlace$drpArea");
                curPage.SetSelectByText(field.Ele, CurrentHouseData.CommName, 1);


                //上传照片
                List<HouseImage> images = CurrentHouseData.AllImages;

                // Uploads are capped at 12; with 15 images, only indices 0 to 11 are sent.
                if (images.Count > 12)
                {
                    images = images.GetRange(0, 12);
                }

                String uploadUrl = "http://www.577house.com/editor/ueditor/net/imageUp.ashx";
                Dictionary<string, string> data = new Dictionary<string, string>();
                data["dir"] = "/attach";
                // These fields are sent with every upload; only the three file-name keys change
                // per image.
                data["fileNameFormat"] = "{time}{rand:6}";
                data["Upload"] = "Submit Query";

                StringBuilder imgStrBuilder = new StringBuilder();

                foreach (HouseImage image in images)
                {
                    String fileName = Path.GetFileName(image.LocalImage);

                    data["fileName"] = fileName;
                    data["Filename"] = fileName;
                    data["pictitle"] = fileName;

                    // Each image is posted as the upfile part, with CurUrl as the referer.
                    String resBody = UploadImage(image, data, null, uploadUrl, CurUrl, "upfile", "application/octet-stream");

                    String serverFileUrl = string.Empty;

                    // The server URL is cut from the text after url':' up to the next quote.
                    // Images whose response lacks it are skipped silently, so fewer img tags than
                    // images can result.
                    if (CrawlHelper.TrySubString(resBody, "url':'", "'", ref serverFileUrl))
                    {
                        imgStrBuilder.Append("<img src=\"" + serverFileUrl + "\" title=\"" + image.Title + "\">");
                    }
                }

                //填写基本信息
                foreach (HtmlElement tr in curPage.Form.GetElementsByTagName("tr"))
                {
                    // Each row is matched by its label text, and fields are reached by position
                    // within the row. A row with fewer inputs or selects than the index used
                    // throws.
                    String inner = tr.Text;
                    List<HtmlElement> fieldEles;

                    if (inner.Contains("房屋地址"))
                    {
                        fieldEles = tr.GetElementsByTagName("input");

                        // The area name is added only when absent; for Address "A" and AreaName
                        // "B" the field becomes "A-B".
                        if (!CurrentHouseData.Address.Contains(CurrentHouseData.AreaName))
                        {
                            curPage.SetFieldValue(fieldEles[0], CurrentHouseData.Address + "-" + CurrentHouseData.AreaName);
                        }
                        else
                        {
                            curPage.SetFieldValue(fieldEles[0], CurrentHouseData.Address);
                        }

                        fieldEles = tr.GetElementsByTagName("select");

                        HouseType type = CurrentHouseData.HouseType;
                        // Room, office and toilet counts are selected by option value, as their
                        // decimal strings.
                        curPage.SetSelectByValue(fieldEles[0], type.RoomCount.ToString(), -1);
                        curPage.SetSelectByValue(fieldEles[1], type.OfficeCount.ToString(), -1);
                        curPage.SetSelectByValue(fieldEles[2], type.ToiletCount.ToString(), -1);
                    }

                    else if (inner.Contains("房屋面积")||inner.Contains("建筑面积"))
                    {
                        fieldEles = tr.GetElementsByTagName("input");

                        // The first input takes the building area and the second takes the price.
                        curPage.SetFieldValue(fieldEles[0], CurrentHouseData.BuildArea.ToString());
                        curPage.SetFieldValue(fieldEles[1], CurrentHouseData.Price.ToString());
                    }

                    else if (inner.Contains("所在楼层"))
                    {
                        fieldEles = tr.GetElementsByTagName("select");

                        curPage.SetFieldValue(fieldEles[0], CurrentHouseData.HouseFloor.ProFloor.ToString());
                        curPage.SetFieldValue(fieldEles[1], CurrentHouseData.HouseFloor.FloorNum.ToString());

                        // Maps the single-character fitment code to the site's option text. A code
                        // not listed passes through unchanged and is then matched as-is.
                        String ganjifitmenttype = CurrentHouseData.ShortGanjiFitmentType;

                        switch(ganjifitmenttype)
                        {
                            case "毛":
                                ganjifitmenttype = "无装修";
                                break;
                            case "简":
                                ganjifitmenttype = "一般装修";
                                break;
                            case "中":
                                ganjifitmenttype = "中档装修";
                                break;
                            case "精": 
                                ganjifitmenttype = "高档装修";
                                break;
                            case "豪":
                                ganjifitmenttype = "顶级装修";
                                break;
                        }

                        curPage.SetSelectByText(fieldEles[2], ganjifitmenttype, 1);
                    }

                    else if (inner.Contains("建成年份"))
                    {
                        fieldEles = tr.GetElementsByTagName("input");
                        curPage.SetFieldValue(fieldEles[0], CurrentHouseData.HouseAge.ToString());

                        fieldEles = tr.GetElementsByTagName("select");
                        String ori = CurrentHouseData.ShortHouseOri;

                        // Only the first character of the orientation is used for the text match.
                        if (ori.Length > 1)
                        {
                            ori = ori.Substring(0, 1); 
                        }
                        curPage.SetSelectByText(fieldEles[0], ori, 1);
                    }

                    else if (inner.Contains("契证年数"))
                    {
                        fieldEles = tr.GetElementsByTagName("select");
                        string overYear = CurrentHouseData.IsOverFiveYear ? "已满两年" : "未满两年";
                        curPage.SetSelectByText(fieldEles[0], overYear, 1);
                    }

                    else if (inner.Contains("小学学区"))
                    {
                        fieldEles = tr.GetElementsByTagName("input");

                        curPage.SetFieldValue(fieldEles[0], CurrentHouseData.School);
                        curPage.SetFieldValue(fieldEles[1], CurrentHouseData.MiddleSchool);
                    }

                    else if (inner.Contains("证件情况"))
                    {
                        fieldEles = tr.GetElementsByTagName("select");

                        curPage.SetSelectByText(fieldEles[0], "证件齐全", 1);
                        curPage.SetSelectByText(fieldEles[1], "国有出让", 1);
                    }

                    else if (inner.Contains("房源标题"))
                    {
                        fieldEles = tr.GetElementsByTagName("input");

                        curPage.SetFieldValue(fieldEles[0], CurrentHouseData.Title);
                    }

                    else if (inner.Contains("付款方式"))
                    {
                        fieldEles = tr.GetElementsByTagName("select");

                        string payment = string.Empty;

                        // DepositNum values of 1, 6 and 12 pick their own option; any other value,
                        // zero included, falls to the default label.
                        switch (CurrentHouseData.RentData.Payment.DepositNum)
                        {
                            case 1:
                                payment = "押一付一";
                                break;
                            case 6:
                                payment = "押一付六";
                                break;
                            case 12:
                                payment = "押一付年";
                                break;
                            default:
                                payment = "押一付三";
                                break;
                        }
                        curPage.SetSelectByText(fieldEles[0], payment, 1);

                        // This row's first input also receives the title.
                        fieldEles = tr.GetElementsByTagName("input");

                        curPage.SetFieldValue(fieldEles[0], CurrentHouseData.Title);
                    }

                    else if (inner.Contains("房屋配套"))
                    {
                        fieldEles = tr.GetElementsByTagName("input");
                        // Facility checkboxes are ticked from HouseHave, starting at the row's
                        // first input.
                        curPage.SelectedCheckboxByValues(fieldEles[0], CurrentHouseData.RentData.HouseHave, false);
                    }

                    else if (inner.Contains("详细信息"))
                    {
                        fieldEles = tr.GetElementsByTagName("textarea");
                        // The uploaded img tags are prepended to the description, so images come
                        // before the content.
                        curPage.SetFieldValue(fieldEles[0], imgStrBuilder.ToString() + CurrentHouseData.Content);
                    }
                }


                // The save button is added back with its caption so the server runs the save
                // handler.
                curPage.SetValue(saveButtonName, "确定");

                String formUrl = curPage.Form.GetAttributeString("action", string.Empty);
                formUrl = GetContextUrl(CurUrl, formUrl);

                PostHelper.PostForm(formUrl, CurUrl, curPage, null, ref body);

                if (!string.IsNullOrEmpty(body))
                {
                    // The response script that closes the window is the only success marker
                    // checked.
                    if (body.Contains("binddata();window.close()"))
                    {
                        String infoId = null;
                        String url = null;

                        #region
                        // Uses the same typeid as the form just posted, so the user listing shows
                        // listings of the same kind.
                        String userUrl = "http://www.577house.com/data/homeuser.aspx?typeid=" + HouseHelper.Instance.GetUrlParamByName(CurUrl, "typeid");

                        body = PostHelper.DownloadString(userUrl, CurUrl);
                        HtmlDocument htmlDoc = HtmlDocument.Create(body);

                        // The first link with a sid parameter is taken as the new listing. If none
                        // is found, url and infoId stay null and success is still reported.
                        foreach (HtmlElement link in htmlDoc.GetElementsByTagName("a"))
                        {
                            String href = link.GetAttributeString("href", string.Empty);
                            if (href.Contains(".aspx?sid="))
                            {
                                url = GetContextUrl(CurUrl, link.GetAttributeString("href", string.Empty));

                                infoId = HouseHelper.Instance.GetUrlParamByName(url, "sid");
                                break;
                            }
                        }
                        #endregion

                        ItemPostStop(HousePostStatus.Create(true, url, infoId));
                    }
                    else
                    {
                        // A response without the success marker is turned into an error message
                        // and the item is passed on to PostNext.
                        String msg = GetErrorMsg(body, "PostHouseData 2:");

                        PostNext(msg);
                    }
                }
                else
                {
                    // An empty response means the submit failed at the network level.
                    PostNext("请确认网络连接是否正确，并且检查服务是否打开");
                }
            }
            else
            {
                // Reached when the form page lacks the city field, for example when a login or
                // error page came back instead.
                String msg = GetErrorMsg(body, "PostHouseData:");

                PostNext(msg);
            }
        }

    }

    #endregion
}
