/*
 * Posts property listings to szxx as ordinary postback forms with no captcha step. LoginProc fills
 * the scraped login form and treats a reply showing the logout text as success. PostHouseData
 * picks one of ten posting pages by property sub-type and sale or rent, fills table rows by the
 * text of their first cell, attaches the first photo and submits. After a successful post, the
 * listing link and its ID are read from the user's ad management page. curPage is filled and used
 * within each of these calls.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using Openlab.Utils.Html;
using Openlab.Utils;
using System.Runtime.Remoting;
using System.IO;
using Openlab.Common;
using Openlab.Common.Logging;

namespace HouseClient
{
    public class SzxxPost : HousePostBase
    {
        string loginUrl = "http://www.szxx.com.cn/Login.aspx";
        HousePostWebPage curPage = null;
        private string Tag = "SzxxPost.";

        /// <summary>
        /// The ID value picks the ad category: the 30x pages are for sale and the 40x pages are the
        /// matching rent pages.
        /// </summary>
        string sellUrl = "http://www.szxx.com.cn/AdNew.aspx?ID=301";
        string rentUrl = "http://www.szxx.com.cn/AdNew.aspx?ID=401";
        string storeSellUrl = "http://www.szxx.com.cn/AdNew.aspx?ID=302";
        string storeRentUrl = "http://www.szxx.com.cn/AdNew.aspx?ID=402";
        string officeSellUrl = "http://www.szxx.com.cn/AdNew.aspx?ID=303";
        string officeRentUrl = "http://www.szxx.com.cn/AdNew.aspx?ID=403";
        string fctarySellUrl = "http://www.szxx.com.cn/AdNew.aspx?ID=304";
        string fctaryRentUrl = "http://www.szxx.com.cn/AdNew.aspx?ID=404";
        string groundSellUrl = "http://www.szxx.com.cn/AdNew.aspx?ID=305";
        string groundRentUrl = "http://www.szxx.com.cn/AdNew.aspx?ID=405";

        public SzxxPost()
            : base(Encoding.UTF8)
        {
        }

        /// <summary>
        /// Login is a single request: the scraped form is posted to its own action resolved against
        /// loginUrl, and html is reused to receive the reply.
        /// </summary>
        protected override void LoginProc()
        {
            string html = PostHelper.DownloadString(loginUrl, loginUrl);
            curPage = HousePostWebPage.Create(html);
            curPage.SetValue("tbUserName", CurrentSiteUser.UserName);
            curPage.SetValue("tbPassword", CurrentSiteUser.Password);
            string postUrl = curPage.Form.GetAttributeString("action", string.Empty);
            postUrl = GetContextUrl(loginUrl, postUrl);
            PostHelper.PostForm(postUrl, loginUrl, curPage, null, ref html);
            // A reply containing the text meaning "log out" counts as logged in.
            if (html.Contains("退出登陆"))
            {
                LoginCallback(true, string.Empty);
            }
            else
            {
                string msg = GetErrorMessage(html, "LoginProc:");
                LoginCallback(false, msg);
            }
        }

        /// <summary>
        /// Logs the body, then tries in order a double-quoted alert, a single-quoted alert via
        /// TrySubStringIgnoreCase, a 'msg':'...' value and the first li text. Failing those, a body under 50
        /// characters is returned as is, and anything longer becomes StringResource.FormError.
        /// </summary>
        private string GetErrorMessage(string body, string flag)
        {
            string errorMsg = null;
            LogManager.Error(Tag + flag + ":" + body);
            if (string.IsNullOrEmpty(errorMsg))
            {
                CrawlHelper.TrySubString(body, "alert(\"", "\"", ref errorMsg);
            }
            if (string.IsNullOrEmpty(errorMsg))
            {
                CrawlHelper.TrySubStringIgnoreCase(body, "alert('", "'", ref errorMsg);
            }
            if (string.IsNullOrEmpty(errorMsg))
            {
                CrawlHelper.TrySubString(body, "'msg':'", "'", ref errorMsg);
            }
            if (string.IsNullOrEmpty(errorMsg))
            {
                CrawlHelper.TrySubString(body, "<li>", "</li>",ref errorMsg);
            }
            if (string.IsNullOrEmpty(errorMsg))
            {
                if (body.Length < 50)
                {
                    errorMsg = body;
                }
                else
                {
                    if (string.IsNullOrEmpty(errorMsg))
                    {
                        errorMsg = StringResource.FormError;
                    }
                }
            }
            return errorMsg;
        }

        protected override void PostHouseData()
        {
            // New and second-hand homes share the residential pages, and store, office and
            // GndsHouse have their own; every other sub-type falls through to the factory pages.
            if (CurrentHouseData.SubType == HouseDataSubType.NewHouse || CurrentHouseData.SubType == HouseDataSubType.LiveHouse)//新房和二手住宅
            {
                CurUrl = CurrentHouseData.DataType == HouseDataType.Sell ? sellUrl : rentUrl;
            }
            else if (CurrentHouseData.SubType == HouseDataSubType.StoreHouse)//商铺
            {
                CurUrl = CurrentHouseData.DataType == HouseDataType.Sell ? storeSellUrl : storeRentUrl;
            }
            else if (CurrentHouseData.SubType == HouseDataSubType.OfficeHouse)//写字楼
            {
                CurUrl = CurrentHouseData.DataType == HouseDataType.Sell ? officeSellUrl : officeRentUrl;
            }
            else if (CurrentHouseData.SubType == HouseDataSubType.GndsHouse)
            {
                CurUrl = CurrentHouseData.DataType == HouseDataType.Sell ? groundSellUrl : groundRentUrl;
            }
            else
            {
                CurUrl = CurrentHouseData.DataType == HouseDataType.Sell ? fctarySellUrl : fctaryRentUrl;
            }


            string html = PostHelper.DownloadString(CurUrl, CurUrl);
            // Text meaning "publish type" marks the posting form; any other page goes to
            // GetErrorMessage.
            if (html.Contains("发布类型"))
            {
                curPage = HousePostWebPage.Create(html);
                string title;
                // Rows are matched by the text of their first cell, or by the whole row when that
                // is empty, using labels that end with a full-width colon.
                foreach (HtmlElement item in curPage.Form.GetElementsByTagName("tr"))
                {
                    title = item.Text;
                    List<HtmlElement> tdList = (item.GetElementsByTagName("td"));
                    if (tdList.Count > 0)
                    {
                        title = tdList[0].Text;
                    }
                    if (string.IsNullOrEmpty(title))
                    {
                        title = item.Text;
                    }
                    List<HtmlElement> eleList;
                    if (title.Contains("发布类型："))
                    {
                        eleList = item.GetElementsByTagName("input");
                        // Always posts as a business listing ("商家信息").
                        curPage.SelectRadioByNextText(eleList[0], "商家信息", 1);
                    }
                    else if (title.Contains("信息标题："))
                    {
                        eleList = item.GetElementsByTagName("input");
                        // CrawlHelper.SubString limits the title to 20.
                        curPage.SetFieldValue(eleList[0], CrawlHelper.SubString(CurrentHouseData.Title, 20));
                    }
                    else if (title.Contains("信息内容："))
                    {
                        eleList = item.GetElementsByTagName("textarea");
                        Regex r1 = new Regex("<br>|<p>", RegexOptions.IgnoreCase);
                        string temp = r1.Replace(CurrentHouseData.Content, "\r\n");
                        Regex r2 = new Regex("</p>", RegexOptions.IgnoreCase);
                        temp = r2.Replace(temp, string.Empty);
                        // Same br and p conversion as the description elsewhere, then the plain
                        // text is cut to 3000.
                        curPage.SetFieldValue(eleList[0], CrawlHelper.SubString(HouseHelper.Instance.GetInnerText(temp).Trim(), 3000));
                    }
                    else if (title.Contains("人："))
                    {
                        // Any label containing 人： receives DisplayName, and this branch is tested
                        // before the later ones.
                        eleList = item.GetElementsByTagName("input");
                        curPage.SetFieldValue(eleList[0], DisplayName);
                    }
                    else if (title.Contains("房屋种类："))
                    {
                        eleList = item.GetElementsByTagName("select");
                        // The Chinese room-count text is written straight into the select as its
                        // value.
                        curPage.SetFieldValue(eleList[0], CurrentHouseData.HouseType.GetChineaseRoomCount());
                    }
                    else if (title.Contains("建成年份："))
                    {
                        eleList = item.GetElementsByTagName("input");
                        curPage.SetFieldValue(eleList[0], CurrentHouseData.HouseAge.ToString());
                    }
                    else if (title.Contains("总楼层："))
                    {
                        eleList = item.GetElementsByTagName("input");
                        curPage.SetFieldValue(eleList[0], CurrentHouseData.HouseFloor.ToString());
                    }
                    else if (title.Contains("房屋位置："))
                    {
                        eleList = item.GetElementsByTagName("input");
                        curPage.SetFieldValue(eleList[0], CurrentHouseData.CommName);
                    }
                    else if (title.Contains("面积："))
                    {
                        eleList = item.GetElementsByTagName("input");
                        curPage.SetFieldValue(eleList[0], CurrentHouseData.BuildArea.ToString());
                    }
                    else if (title.Contains("价格："))
                    {
                        eleList = item.GetElementsByTagName("input");
                        curPage.SetFieldValue(eleList[0], CurrentHouseData.Price.ToString());
                    }
                    else if (title.Contains("联系方式："))
                    {
                        eleList = item.GetElementsByTagName("input");
                        curPage.SetFieldValue(eleList[0], MobileNo);
                    }
                    else if (title.Contains("所在地区："))
                    {
                        eleList = item.GetElementsByTagName("select");
                        curPage.SetSelectByText(eleList[0], CurrentHouseData.Wymc, 1);
                    }
                    else if (title.Contains("广告方案："))
                    {
                        eleList = item.GetElementsByTagName("input");
                        // Always the ordinary ad plan ("普通信息").
                        curPage.SelectRadioByNextText(eleList[0], "普通信息", 1);
                    }
                }

                // Only the first photo is attached, as FileUpload1 with MIME type image/pjpeg; a
                // listing without photos is posted without the file field.
                List<HouseImage> imgList = CurrentHouseData.AllImages;
                if (imgList.Count > 0)
                {
                    curPage.AddField(new FileTextField(null, imgList[0], "FileUpload1", "image/pjpeg"));
                }
                string postUrl = curPage.Form.GetAttributeString("action", string.Empty);
                postUrl = GetContextUrl(CurUrl, postUrl);//发布
                // __EVENTTARGET makes the ASP.NET postback act as btnSubmit, and UploadImages
                // sends the form as multipart so the file field goes along.
                curPage.SetValue("__EVENTTARGET", "btnSubmit");
                PostHelper.UploadImages(postUrl, CurUrl, curPage, null, ref html);
                // Either success text is accepted.
                if (html.Contains("发布成功") || html.Contains("成功的把信"))
                {
                    string url = string.Empty;
                    string remoteKey = string.Empty;
                    // After success, the first AdShow.aspx link on the ad management page is taken
                    // as the listing and its ID query value as the remote key. With no such link,
                    // both stay empty and success is still reported.
                    string resultUrl = "http://www.szxx.com.cn/Control_AdNew.aspx";
                    html = PostHelper.DownloadString(resultUrl, resultUrl);
                    HtmlDocument hDoc = HtmlDocument.Create(html);
                    foreach (HtmlElement element in hDoc.GetElementsByTagName("a"))
                    {
                        string href = element.GetAttributeString("href", string.Empty);
                        if (href.Contains("AdShow.aspx?"))
                        {
                            url = GetContextUrl(resultUrl, href);
                            remoteKey = HouseHelper.Instance.GetUrlParamByName(url, "ID");
                            break;
                        }
                    }
                    ItemPostStop(HousePostStatus.Create(true, url, remoteKey));
                }
                else
                {
                    // A rejected submit is reported through the extracted message and the next
                    // item starts.
                    string msg = GetErrorMessage(html, "PostHouseData:");
                    PostNext(msg);
                }
            }
            else
            {
                // A posting page without the publish-type text is handled the same way.
                string msg = GetErrorMessage(html, "PostHouseData:");
                PostNext(msg);
            }
        }
    }
}
