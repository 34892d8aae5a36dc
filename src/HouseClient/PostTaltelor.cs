/*
 * Posts a house listing to a property site by filling its ASP.NET forms, and deletes a listing by
 * its stored reference id. PostHouseData resets the per-post state and downloads the sale or rent
 * form. It reads the city id from that form, then resolves the community through TaltelorArea,
 * using GetCommunityInfoList as the lookup. Image uploads then fill a TaltelorImage with
 * comma-joined picture paths, which Submit copies into hidden form fields, so uploads must finish
 * before Submit runs. Login, error text and the final listing URL all come from parsing the HTML
 * or script the site returns.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using HouseCommon.Database;
using HouseCommon.Model;
using HousePostCommon;
using Openlab.Utils;
using Openlab.Utils.Html;

namespace HouseClient
{
    /// <summary>
    /// Holds the results of one post's image uploads. It has counters that cap how many images of
    /// each kind are sent, comma-joined values for the submit form's hidden fields, and the upload
    /// page's ASP.NET state tokens.
    /// </summary>
    public class TaltelorImage
    {
        /// <summary>
        /// Counts attempted House images; once it passes 1, further House images are rejected, so
        /// only the first is sent.
        /// </summary>
        public int HouseTypeImageIndex = 0;
        /// <summary>
        /// Counts attempted Type images; up to three are sent.
        /// </summary>
        public int RoomImageIndex = 0;
        /// <summary>
        /// Path of the first successful upload of either kind; once set it is never overwritten.
        /// </summary>
        public string MainPic = string.Empty;
        public string TotalPic = string.Empty;
        public string PicDescriptions = string.Empty;
        public string ModelPics = string.Empty;
        public string ModelPicIds = string.Empty;
        /// <summary>
        /// Read once by GetUploadFormState and sent unchanged with every upload request of the
        /// post.
        /// </summary>
        public string __VIEWSTATE = string.Empty;
        public string __EVENTVALIDATION = string.Empty;

        /// <summary>
        /// Sets the same values as the field initialisers: counters at 0 and every string empty.
        /// </summary>
        public TaltelorImage()
        {
            HouseTypeImageIndex = 0;
            RoomImageIndex = 0;
            MainPic = string.Empty;
            TotalPic = string.Empty;
            PicDescriptions = string.Empty;
            ModelPics = string.Empty;
            ModelPicIds = string.Empty;
            __VIEWSTATE = string.Empty;
            __EVENTVALIDATION = string.Empty;
        }
    }

    /// <summary>
    /// Inherits PostHelper, CurrentHouseData, the site user and the callbacks LoginCallback,
    /// PostNext and ItemPostStop from HousePostBase, and reports every outcome through those
    /// callbacks.
    /// </summary>
    public class PostTaltelor : HousePostBase
    {
        /// <summary>
        /// The downloaded sale or rent form. PostHouseData reads the city id from it and Submit
        /// reuses its HTML as the page to fill, so it must be loaded before either step.
        /// </summary>
        private HtmlDocument _formHtmlDocument = null;

        /// <summary>
        /// Sent inside the JSON of every community lookup; it stays empty until PostHouseData has
        /// read the form.
        /// </summary>
        private string _cityId = null;
        /// <summary>
        /// The resolved community. Its Value supplies the id to image uploads and the id, name and
        /// address to Submit, so Find must succeed before either runs.
        /// </summary>
        private TaltelorArea _taltelorArea = null;
        private TaltelorImage _taltelorImage = null;

        #region 图片

        /// <summary>
        /// A fresh instance keeps counters and joined paths from leaking from one post into the
        /// next.
        /// </summary>
        private void InitImage()
        {
            _taltelorImage = new TaltelorImage();
        }

        /// <summary>
        /// Loads the upload page's state tokens once, then tries each image of AllImages in queue
        /// order. Failed uploads are ignored, so the listing is still submitted with whatever did
        /// upload. If ListToQueue returns null, nothing is uploaded.
        /// </summary>
        private void UploadImage()
        {
            GetUploadFormState();
            var queue = HouseHelper.Instance.ListToQueue(CurrentHouseData.AllImages);
            if (queue != null)
            {
                while (queue.Count > 0)
                {
                    TryUploadImage(queue.Dequeue());
                }
            }
        }

        /// <summary>
        /// Takes the two hidden ASP.NET fields from the upload page so that each later upload post
        /// can echo them back.
        /// </summary>
        private void GetUploadFormState()
        {
            string getUrl = "http://my.taltelor.com/house_uploadpicture.aspx";
            var doc = HtmlDocument.Create(PostHelper.DownloadString(getUrl));
            _taltelorImage.__VIEWSTATE = doc.GetElementById("__VIEWSTATE").GetAttributeString("value", string.Empty);
            _taltelorImage.__EVENTVALIDATION = doc.GetElementById("__EVENTVALIDATION").GetAttributeString("value", string.Empty);
        }

        /// <summary>
        /// Returns true only when the response page has a non-empty hidPicturePath. For example,
        /// with four Type images the fourth raises RoomImageIndex to 4 and returns false before any
        /// request is made.
        /// </summary>
        private bool TryUploadImage(HouseImage houseImg)
        {
            try
            {
                string type = string.Empty;
                string roomCount = string.Empty;
                // The image kind picks the Type query value. Only House images send a room count;
                // Type images leave room1 empty, and any other kind is skipped.
                switch (houseImg.ImageType)
                {
                    case HouseImageEnum.House:
                        type = "8";
                        roomCount = CurrentHouseData.HouseType.RoomCount.ToString();
                        // The counter rises before the check, so it counts attempts, not
                        // successes: a failed first House upload still blocks the second.
                        _taltelorImage.HouseTypeImageIndex++;
                        if (_taltelorImage.HouseTypeImageIndex > 1)
                            return false;
                        break;
                    case HouseImageEnum.Type:
                        type = "1";
                        _taltelorImage.RoomImageIndex++;
                        if (_taltelorImage.RoomImageIndex > 3)
                            return false;
                        break;
                    default:
                        return false;
                }
                string url = string.Format("http://my.taltelor.com/house_uploadpicture.aspx?Type={0}&room1={1}", type, roomCount);
                Dictionary<string, string> param = new Dictionary<string, string>();
                // Links the upload to the resolved community, which PostHouseData has found before
                // calling UploadImage.
                param.Add("hidPropertyId", _taltelorArea.Value.CommunityId);
                param.Add("__EVENTTARGET", "LinkButton1");
                param.Add("__VIEWSTATE", _taltelorImage.__VIEWSTATE);
                param.Add("__EVENTVALIDATION", _taltelorImage.__EVENTVALIDATION);
                Dictionary<string, string> extraHeaders = new Dictionary<string, string>();
                // Calls the inherited overload that takes the image and the form values, not the
                // parameterless method of this class; the response HTML is then searched for the
                // saved path.
                string html = UploadImage(houseImg, param, extraHeaders, url, url, "FileSaveHousePic", "image/pjpeg");
                var doc = HtmlDocument.Create(html);
                var eleValue = doc.GetElementById("hidPicturePath");
                if (eleValue != null)
                {
                    string picURL = eleValue.GetAttributeString("value", string.Empty);
                    if (!string.IsNullOrEmpty(picURL))
                    {
                        // The first upload that returns a path, of either kind, becomes the main
                        // picture.
                        if (string.IsNullOrEmpty(_taltelorImage.MainPic))
                        {
                            _taltelorImage.MainPic = picURL;
                        }
                        // Type images add to TotalPic and keep their titles in step in
                        // PicDescriptions. For example, two uploads with paths a and b and titles
                        // x and y give "a,b" and "x,y". House images add to ModelPics, with
                        // matching ids from hidPicid.
                        if (houseImg.ImageType == HouseImageEnum.Type)
                        {
                            if (string.IsNullOrEmpty(_taltelorImage.TotalPic))
                            {
                                _taltelorImage.TotalPic = picURL;
                                _taltelorImage.PicDescriptions = houseImg.Title;
                            }
                            else
                            {
                                _taltelorImage.TotalPic += "," + picURL;
                                _taltelorImage.PicDescriptions += "," + houseImg.Title;
                            }
                        }
                        else
                        {
                            var picId = doc.GetElementById("hidPicid");
                            string picIdValue = picId.GetAttributeString("value", string.Empty);
                            if (string.IsNullOrEmpty(_taltelorImage.ModelPics))
                            {
                                _taltelorImage.ModelPics = picURL;
                                _taltelorImage.ModelPicIds = picIdValue;
                            }
                            else
                            {
                                _taltelorImage.ModelPics += "," + picURL;
                                _taltelorImage.ModelPicIds += "," + picIdValue;
                            }
                        }
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception is logged and counted as a failed upload, so the remaining images
                // are still tried.
                LogManager.Error(ex.ToString());
            }
            return false;
        }

        #endregion

        /// <summary>
        /// Sale listings use the sale form and every other type uses the rent form; Submit posts
        /// back to the same URL it downloaded.
        /// </summary>
        private string _formUrl
        {
            get
            {
                return CurrentHouseData.DataType == HouseDataType.Sale 
                    ? "http://my.taltelor.com/House_Sale.aspx" 
                    : "http://my.taltelor.com/House_Rent.aspx";
            }
        }

        public PostTaltelor()
            : base(Encoding.UTF8)
        {
            InitPost();
        }

        /// <summary>
        /// PostHouseData also calls this, so each post starts with no form, no area and empty image
        /// state.
        /// </summary>
        private void InitPost()
        {
            _formHtmlDocument = null;

            InitArea();
            InitImage();
        }

        /// <summary>
        /// Fills the login table rows by their label text with the site user's name and password,
        /// then posts the form back to the city-specific login URL.
        /// </summary>
        protected override void LoginProc()
        {
            string getUrl = string.Concat("http://", CityId, ".taltelor.com/member/login.aspx");
            HousePostWebPage formPage = HousePostWebPage.Create(PostHelper.DownloadString(getUrl), "tr");
            formPage.AppendLabel(new TextLabel { FindText = "用户名", Value = CurrentSiteUser.UserName });
            formPage.AppendLabel(new TextLabel { FindText = "密码", Value = CurrentSiteUser.Password });
            formPage.Fill();
            string responseText = null;
            PostHelper.PostForm(getUrl, formPage, ref responseText);
            // Success is judged by whether the URL PostHelper holds after the post contains the
            // member host, not by the response body.
            if (!PostHelper.Url.ToLower().Contains("my.taltelor.com"))
            {
                string errorMsg = string.Empty;
                // When no message can be parsed from the response, the generic form error is
                // reported instead.
                if (!TryGetLoginError(responseText, out errorMsg))
                {
                    errorMsg = StringResource.FormError;
                }
                LoginCallback(false, errorMsg);
                return;
            }
            LoginCallback(true, string.Empty);
            return;
        }

        /// <summary>
        /// The order matters: reset, load the form, read the city id, resolve the community, upload
        /// images, then submit. Each step relies on state set by the one before it.
        /// </summary>
        protected override void PostHouseData()
        {
            InitPost();

            _formHtmlDocument = HtmlDocument.Create(PostHelper.DownloadString(_formUrl));
            // Must be read before the area lookup, because GetCommunityInfoList sends _cityId with
            // each query.
            _cityId = _formHtmlDocument.GetElementById("ctl00_ContentPlaceHolder1_cityid").GetAttributeString("value", string.Empty);
            _taltelorArea = new TaltelorArea(CurrentHouseData.AreaName, GetCommunityInfoList);
            // If no community matches, the post stops with the area error before any image is
            // uploaded.
            if (!_taltelorArea.Find())
            {
                PostNext(StringResource.AreaError);
                return;
            }
            UploadImage();
            Submit();
        }

        /// <summary>
        /// Delegates to the base check, using the sale form URL and the same community-name label
        /// that Submit fills.
        /// </summary>
        public override bool CheckLogin()
        {
            return CheckLogin("http://my.taltelor.com/House_Sale.aspx", "小区名称");
        }

        /// <summary>
        /// Rebuilds a fillable page from the form HTML kept by PostHouseData, queues one label per
        /// field, fills them in a single pass and posts to the form URL. The post counts as a
        /// success only if the response contains both marker phrases.
        /// </summary>
        private void Submit()
        {
            HousePostWebPage formPage = HousePostWebPage.Create(_formHtmlDocument.HTML, "tr");
            formPage.AppendLabel(new TextLabel { FindText = "小区名称", Value = _taltelorArea.Value.CommunityName });
            formPage.AppendLabel(new TextLabel { FindText = "小区地址", Value = _taltelorArea.Value.CommunityAddress });
            formPage.AppendLabel(new TextLabel { FindId = "ctl00_ContentPlaceHolder1_PropertyID", Value = _taltelorArea.Value.CommunityId });
            // The sale and rent forms differ. Sale gets the price and the age after GetSimpleYear;
            // rent gets the price and the payment option.
            if (CurrentHouseData.DataType == HouseDataType.Sale)
            {
                formPage.AppendLabel(new TextLabel { FindText = "售价", Value = CurrentHouseData.Price.ToString() });
                formPage.AppendLabel(new TextLabel { FindText = "房龄", Value = CrawlHelper.GetSimpleYear(CurrentHouseData.HouseAge).ToString() });
            }
            else
            {
                formPage.AppendLabel(new TextLabel { FindText = "租金", Value = CurrentHouseData.Price.ToString() });
                formPage.AppendLabel(new SelectLabel { FindText = "付压方式", Value = CurrentHouseData.RentData.Payment.ToString() });
            }
            // The int cast drops the fraction, so 89.7 is sent as "89".
            formPage.AppendLabel(new TextLabel { FindText = "建筑面积", Value = ((int)CurrentHouseData.BuildArea).ToString() });
            // The floor row has two inputs, told apart by Index: 0 takes ProFloor and 1 takes
            // FloorNum.
            formPage.AppendLabel(new TextLabel { FindText = "楼层", Index = 0, Value = CurrentHouseData.HouseFloor.ProFloor.ToString() });
            formPage.AppendLabel(new TextLabel { FindText = "楼层", Index = 1, Value = CurrentHouseData.HouseFloor.FloorNum.ToString() });
            formPage.AppendLabel(new SelectLabel { 
                FindText = "户型", 
                Index = 0, 
                Value = "1",
                SetValueHanlder = (ele) => {
                    string value = string.Empty;
                    if(CurrentHouseData.HouseType.RoomCount == 0){
                        value = "1";
                    }
                    else{
                        value = CurrentHouseData.HouseType.RoomCount.ToString();
                    }
                    int index = ele.GetElementsByTagName("option").Count - 1;
                    if(index < 1){
                        index = 1;
                    }
                    formPage.SetSelectByValue(ele, value, index);
                } 
            });
            formPage.AppendLabel(new SelectLabel { FindText = "户型", Index = 1, Value = CurrentHouseData.HouseType.OfficeCount.ToString() });
            formPage.AppendLabel(new SelectLabel { FindText = "户型", Index = 2, Value = CurrentHouseData.HouseType.ToiletCount.ToString() });
            formPage.AppendLabel(new RadioLabel { 
                FindText = "房源类型", 
                Index = 4, 
                SetValueHanlder = (ele) => {
                    // Picks the radio whose parent text matches SubTypeName; the orientation and
                    // fitment rows below match by the following text, each with its own numeric
                    // argument.
                    formPage.SelectedRadioByParentText(ele, CurrentHouseData.SubTypeName);
                } 
            });
            formPage.AppendLabel(new RadioLabel { 
                FindText = "装修情况", 
                Value = "3",
                Index = 2,
                SetValueHanlder = (ele) => {
                    formPage.SelectRadioByNextText(ele, CurrentHouseData.ShortFitmentType, 1);
                } 
            });
            formPage.AppendLabel(new RadioLabel { 
                FindText = "朝向", 
                Value = "南北", 
                Index = 9,
                SetValueHanlder = (ele) => {
                    formPage.SelectRadioByNextText(ele, CurrentHouseData.ShortHouseOri, 8);
                }
            });
            formPage.AppendLabel(new TextLabel { FindText = "房源标题", Value = CrawlHelper.SubOrFillString(CurrentHouseData.Title, 6, 30) });
            formPage.AppendLabel(new TextLabel
            {
                FindId = "ctl00_ContentPlaceHolder1_house_content",
                Value = CurrentHouseData.Content
            });
            // These hidden fields carry the comma-joined values built by TryUploadImage; they stay
            // empty if no upload succeeded.
            formPage.AppendLabel(new TextLabel { FindId = "ctl00_ContentPlaceHolder1_Hid_mainpic", Value = _taltelorImage.MainPic });
            formPage.AppendLabel(new TextLabel { FindId = "ctl00_ContentPlaceHolder1_hidHousePics", Value = _taltelorImage.TotalPic });
            formPage.AppendLabel(new TextLabel { FindId = "ctl00_ContentPlaceHolder1_hidPicDescriptions", Value = _taltelorImage.PicDescriptions });
            formPage.AppendLabel(new TextLabel { FindId = "ctl00_ContentPlaceHolder1_hidModelPicIds", Value = _taltelorImage.ModelPicIds });
            formPage.AppendLabel(new TextLabel { FindId = "ctl00_ContentPlaceHolder1_hidModelPics", Value = _taltelorImage.ModelPics });
            formPage.AppendLabel(new TextLabel { FindId = "ctl00_ContentPlaceHolder1_CbAgree", Value = "on" });
            formPage.Fill();
            string responseText = null;
            PostHelper.PostForm(_formUrl, formPage, ref responseText);
            if (responseText.Contains("恭喜") && responseText.Contains("成功"))
            {
                string url = string.Empty;
                // The listing URL can stay empty when it is not found, and success is still
                // reported with the empty URL.
                TryGetViewHouseUrl(responseText, out url);
                ItemPostStop(HousePostStatus.Create(true, url, null));
            }
            else
            {
                string error = string.Empty;
                TryGetSubmitError(responseText, out error);
                // Falls back to the generic form error when no message can be parsed.
                PostNext(string.IsNullOrEmpty(error) ? StringResource.FormError : error);
            }
        }

        /// <summary>
        /// Works in two steps. It takes the first Manage.aspx link inside the result div and
        /// prefixes it with the member host, then downloads that page and returns the first link
        /// matching the public view pattern. Any exception is logged and leaves url empty, so the
        /// method returns false.
        /// </summary>
        private bool TryGetViewHouseUrl(string html, out string url)
        {
            url = string.Empty;
            try
            {
                var doc = HtmlDocument.Create(html);
                var div = doc.GetElementById("ctl00_ContentPlaceHolder1_sub_result");
                string manageUrl = null;
                foreach (var ele in div.GetElementsByTagName("a"))
                {
                    string href = ele.GetAttributeString("href", string.Empty);
                    if (string.IsNullOrEmpty(href))
                        continue;
                    if (href.IndexOf("Manage.aspx", StringComparison.InvariantCultureIgnoreCase) > -1)
                    {
                        manageUrl = "http://my.taltelor.com" + href;
                        break;
                    }
                }
                doc = HtmlDocument.Create(PostHelper.DownloadString(manageUrl));
                foreach (var ele in doc.GetElementsByTagName("a"))
                {
                    // Requires any subdomain, the house/view path and a numeric id followed by a
                    // slash.
                    Regex reg = new Regex(@"http://\w{1,}\.taltelor\.com/house/view/\d{1,}/");
                    if (reg.IsMatch(ele.GetAttributeString("href", string.Empty)))
                    {
                        url = ele.GetAttributeString("href", string.Empty);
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
        /// Handles two response shapes. A response that starts with a "&lt;Script" tag has its
        /// message inside alert('...'); otherwise the HTML page's tipDiv holds it. The check is
        /// case-sensitive and must match at position 0, so leading whitespace or a lowercase tag
        /// takes the HTML branch.
        /// </summary>
        private bool TryGetLoginError(string html, out string error)
        {
            error = string.Empty;
            if (html.IndexOf("<Script") == 0)
            {
                int index = html.IndexOf("</Script>");
                if (index > 0)
                {
                    CrawlHelper.TrySubString(html, "alert('", "')", ref error);
                }
            }
            else
            {
                var doc = HtmlDocument.Create(html);
                var div = doc.GetElementById("tipDiv");
                // Div text is used only if it has non-whitespace content, but it is stored
                // untrimmed.
                if (div != null && !string.IsNullOrEmpty(div.Text) && !string.IsNullOrEmpty(div.Text.Trim()))
                {
                    error = div.Text;
                }
            }
            return !string.IsNullOrEmpty(error);
        }

        /// <summary>
        /// Takes the text after the error-prompt marker, up to the next '&lt;'. If that gives
        /// nothing, it falls back to the text of alert('...'). For example, "marker Price
        /// required&lt;br&gt;" yields "Price required".
        /// </summary>
        private bool TryGetSubmitError(string html, out string error)
        {
            error = string.Empty;
            int index = html.IndexOf("错误提示：");
            if (index > -1)
            {
                index += "错误提示：".Length;
                int endIndex = html.IndexOf('<', index);
                error = html.Substring(index, endIndex - index);
            }
            if(string.IsNullOrEmpty(error)){
                CrawlHelper.TrySubString(html, "alert('", "'", ref error);
            }
            return !string.IsNullOrEmpty(error);
        }

        /// <summary>
        /// Replays the manage page's delete postback. It downloads the rent or sale manage page to
        /// get its ASP.NET state fields, then posts the delete button with the stored reference id
        /// in both the first row's checkbox and the comma-terminated id box. With no reference id
        /// it returns false without any request; otherwise it returns what PostForm reports,
        /// without reading the response body.
        /// </summary>
        protected override bool RemoteDeleteHouseData()
        {
            if (string.IsNullOrEmpty(CurDataRefId))
                return false;

            string refID = string.Empty;

            string deleteUrl = string.Empty;
            switch (CurrentHouseData.DataType)
            {
                case HouseDataType.Rent:
                    deleteUrl = "http://my.taltelor.com/house_rentManage.aspx";
                    break;
                case HouseDataType.Sale:
                    deleteUrl = "http://my.taltelor.com/house_saleManage.aspx";
                    break;
            }

            refID = CurDataRefId;

            var htmlDoc = HtmlDocument.Create(PostHelper.DownloadString(deleteUrl));

            HousePostWebPage formPage = new HousePostWebPage();
            formPage.AddField(new TextField("__EVENTARGUMENT", htmlDoc.GetElementById("__EVENTARGUMENT").GetAttributeString("value", string.Empty)));
            formPage.AddField(new TextField("__EVENTTARGET", htmlDoc.GetElementById("__EVENTTARGET").GetAttributeString("value", string.Empty)));
            formPage.AddField(new TextField("__EVENTVALIDATION", htmlDoc.GetElementById("__EVENTVALIDATION").GetAttributeString("value", string.Empty)));
            formPage.AddField(new TextField("__LASTFOCUS", htmlDoc.GetElementById("__LASTFOCUS").GetAttributeString("value", string.Empty)));
            formPage.AddField(new TextField("__VIEWSTATE", htmlDoc.GetElementById("__VIEWSTATE").GetAttributeString("value", string.Empty)));
            // The control names are already URL-encoded: "%24" stands for the "$" separator in
            // ASP.NET names.
            formPage.AddField(new TextField("ctl00%24ContentPlaceHolder1%24BtnDelete", "删除"));
            formPage.AddField(new TextField("ctl00%24ContentPlaceHolder1%24DdlTime", "1"));
            formPage.AddField(new TextField("ctl00%24ContentPlaceHolder1%24drpGoPage", "1"));
            formPage.AddField(new TextField("ctl00%24ContentPlaceHolder1%24rpt_data_list%24ctl00%24chkSelect", refID));
            formPage.AddField(new TextField("ctl00%24ContentPlaceHolder1%24TextBox11", refID + ","));

            string html = string.Empty;
            return PostHelper.PostForm(deleteUrl, formPage, ref html);
        }

        /// <summary>
        /// A successful delete stops the item with success; a failed one hands the failure message
        /// to PostNext.
        /// </summary>
        protected override void DeleteHouseData()
        {
            if (RemoteDeleteHouseData())
            {
                ItemPostStop(HousePostStatus.Create(true, "删除成功", string.Empty));
            }
            else
            {
                PostNext("删除失败");
            }
        }

        private void InitArea()
        {
            _cityId = string.Empty;
            _taltelorArea = null;
        }

        /// <summary>
        /// Sends the keyword, JavaScript-string-encoded, and the city id as JSON to the AjaxPro
        /// endpoint, with the method named in the ajaxpro-method header. At most one community is
        /// returned: the text between the first ",[[" and the next "]" must split into exactly four
        /// comma parts, giving the id, the quoted name and the quoted address. For example,
        /// 12,"A","B",x gives id 12, name A and address B.
        /// </summary>
        private List<CommunityInfoItem> GetCommunityInfoList(string communityName)
        {
            List<CommunityInfoItem> list = new List<CommunityInfoItem>();
            string url = "http://my.taltelor.com/ajaxpro/SW.BS.AjaxUI.AjaxProFun,Business.ashx";
            HousePostWebPage formPage = new HousePostWebPage();
            formPage.AddField(new TextField("",
                "{\"keyword\":\"" + System.Web.HttpUtility.JavaScriptStringEncode(communityName) + "\",\"cityid\":\"" + _cityId + "\"}",
                TextFieldType.Json));
            Dictionary<string, string> extraHeaders = new Dictionary<string, string>();
            extraHeaders.Add("ajaxpro-method", "GetListByKeywordNew");
            string responseText = null;
            if (PostHelper.PostForm(url, url, formPage, extraHeaders, ref responseText))
            {
                // A failed post or a response not starting with "new" gives an empty list.
                if (responseText.StartsWith("new"))
                {
                    if (CrawlHelper.TrySubString(responseText, ",[[", "]", ref responseText))
                    {
                        string[] array = responseText.Split(',');
                        // A name or address that contains a comma changes the part count, so no
                        // item is added.
                        if (array != null && array.Length == 4)
                        {
                            string id = array[0];
                            string name = null;
                            CrawlHelper.TrySubString(array[1], "\"", "\"", ref name);
                            string address = null;
                            CrawlHelper.TrySubString(array[2], "\"", "\"", ref address);
                            // An item is added only when the id, name and address are all
                            // non-empty.
                            if (!string.IsNullOrEmpty(id) && !string.IsNullOrEmpty(name) && !string.IsNullOrEmpty(address))
                            {
                                list.Add(new CommunityInfoItem { 
                                    CommunityId = id, 
                                    CommunityName = name,
                                    CommunityAddress = address
                                });
                            }
                        }
                    }
                }
            }
            return list;
        }
    }
}
