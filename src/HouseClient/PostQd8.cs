/*
 * Automates posting a property listing to a classifieds site on a subdomain chosen by CityId.
 * LoginProc builds the per-city endpoint URLs, fills the login form by matching table-row label
 * text, and on success runs the activation step. PostHouseData then downloads the category form,
 * resolves two area select values through ajax posts, uploads images to build a pipe-joined result
 * string, and finally Submit fills the form by label text and posts it. The URL fields set in
 * LoginProc must exist before PostHouseData runs, and InitPost resets the area and image state at
 * the start of every post.
 */
using Openlab.Utils.Html;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Web;

namespace HouseClient
{
    public class PostQd8 : HousePostBase
    {
        /// <summary>
        /// _area1 holds the option value from the city list query and _area2 the district value;
        /// Submit posts them as the two "发布区域：" selects.
        /// </summary>
        private string _area1, _area2;
        /// <summary>
        /// Form page downloaded in PostHouseData; Submit rebuilds its post from this HTML, so it
        /// must be set before Submit runs.
        /// </summary>
        private HtmlDocument _formHtmlDocument;
        /// <summary>
        /// Pipe-prefixed list of upload results, e.g. two uploads returning a and b give "|a|b";
        /// posted through the Hidden2 field.
        /// </summary>
        private string _uploadImgResult;

        /// <summary>
        /// Query string that picks the form category, by SubType first and then by Sell versus
        /// anything else. Shop and office building have their own pairs; any other subtype reaches
        /// the last line, so a non-sell house gives "?pid=13&amp;id=43". Used by the form URL, the
        /// submit URL and the city list query.
        /// </summary>
        private string _categoryUrlKey
        {
            get
            {
                if (CurrentHouseData.SubType == HouseDataSubType.Shop)
                {
                    if (CurrentHouseData.DataType == HouseDataType.Sell)
                    {
                        return "?pid=13&id=277";
                    }
                    else
                    {
                        return "?pid=13&id=38";
                    }
                }
                else if (CurrentHouseData.SubType == HouseDataSubType.OfficeBuilding)
                {
                    if (CurrentHouseData.DataType == HouseDataType.Sell)
                    {
                        return "?pid=13&id=280";
                    }
                    else
                    {
                        return "?pid=13&id=243";
                    }
                }

                return CurrentHouseData.DataType == HouseDataType.Sell ? "?pid=13&id=42" : "?pid=13&id=43";
            }
        }

        /// <summary>
        /// Path segment under users/ for the form page; shop and office building ignore DataType
        /// here, while other subtypes split on Sell.
        /// </summary>
        private string _categoryUrl
        {
            get
            {
                if (CurrentHouseData.SubType == HouseDataSubType.Shop)
                {
                    return "dianpu";
                }
                else if (CurrentHouseData.SubType == HouseDataSubType.OfficeBuilding)
                {
                    return "xiezilou";
                }
                return CurrentHouseData.DataType == HouseDataType.Sell ? "fangwucs" : "fangwucz";
            }
        }

        private string _formUrl
        {
            get
            {
                // For a shop that is not for sale this gives
                // users/dianpu/Default.aspx?pid=13&id=38 on the CityId subdomain.
                return string.Format("http://{0}.qd8.com.cn/users/{1}/Default.aspx{2}", CityId, _categoryUrl, _categoryUrlKey);
            }
        }

        private string _submitUrl
        {
            get
            {
                // Every category posts to the same submit page; only the category key query
                // differs.
                return string.Format("http://{0}.qd8.com.cn/users/submit/Default.aspx{1}", CityId, _categoryUrlKey);
            }
        }

        /// <summary>
        /// These URLs are filled in LoginProc from CityId and stay null until it runs.
        /// </summary>
        private string _loginUrl = null;
        private string _rootUrl = null;
        private string Tag = "PostQd8.";
        private string _getAreaUrl = null;
        private string _uploadImgUrl = null;
        /// <summary>
        /// Counts upload attempts in the current post; TryUploadImage stops sending once it passes
        /// 3.
        /// </summary>
        private int _imageIndex = 0;

        public PostQd8() : base(Encoding.UTF8)
        {
            InitPost();
        }

        /// <summary>
        /// Runs from the constructor and again at the start of each PostHouseData, so values from
        /// the previous listing are not posted with the next one.
        /// </summary>
        private void InitPost()
        {
            _area1 = string.Empty;
            _area2 = string.Empty;
            _formHtmlDocument = null;
            InitImage();
        }

        protected override void LoginProc()
        {
            string cityId = CityId;
            // Built once per login; a CityId change after login leaves these pointing at the
            // earlier subdomain.
            _getAreaUrl = string.Format("http://{0}.qd8.com.cn/users/ajax.ashx", cityId);
            _uploadImgUrl = string.Format("http://{0}.qd8.com.cn/users/upload.aspx", cityId);
            _loginUrl = string.Format("http://{0}.qd8.com.cn/users_login.aspx", cityId);
            _rootUrl = string.Format("http://{0}.qd8.com.cn", cityId);

            HousePostWebPage form = HousePostWebPage.Create(PostHelper.DownloadString(_loginUrl));
            string text;
            List<HtmlElement> inputs;
            // Fields are located by row label text, not input names. A row containing both labels
            // is skipped; otherwise the first input of the matching row receives the user name or
            // the password.
            foreach (HtmlElement tr in form.Form.GetElementsByTagName("tr"))
            {
                text = tr.Text;
                if (text.Contains("会员名：") && text.Contains("码："))
                {
                    continue;
                }
                else if (text.Contains("会员名："))
                {
                    inputs = tr.GetElementsByTagName("input");
                    form.SetFieldValue(inputs[0], CurrentSiteUser.UserName);
                }
                else if (text.Contains("码："))
                {
                    inputs = tr.GetElementsByTagName("input");
                    form.SetFieldValue(inputs[0], CurrentSiteUser.Password);
                }
            }

            string html = null;
            PostHelper.PostForm(_loginUrl, form, ref html);

            // Success is detected by the logout text in the reply; on failure the message is taken
            // from the first alert script, falling back to a generic form error.
            if (!html.Contains("退出登录"))
            {
                string msg = string.Empty;
                if (!CrawlHelper.TrySubString(html, "<SCRIPT>alert('", "'", ref msg))
                {
                    msg = StringResource.FormError;
                }

                LoginCallback(false, msg);
                return;
            }
            else
            {
                // Activation runs before success is reported, and its outcome does not change the
                // callback.
                ActivateQd8();
                LoginCallback(true, string.Empty);
            }
        }

        /// <summary>
        /// Returns quietly when the page is empty or has no activation-code row. When the row is
        /// present, the form must also contain the "请点击：" row, because activateField and requestCodeField
        /// are used without checks.
        /// </summary>
        private void ActivateQd8()
        {
            string html = PostHelper.DownloadString(string.Format("http://{0}.qd8.com.cn/users/usbaselist/users_jihuoma.aspx?id=1", CityId));
            if (string.IsNullOrEmpty(html))
            {
                return;
            }

            if (!html.Contains("激活码："))
            {
                return;
            }

            HousePostWebPage form = HousePostWebPage.Create(html);
            // A relative form action is resolved against the URL PostHelper last fetched, the
            // activation page.
            string action = GetContextUrl(PostHelper.Url, form.Form.GetAttributeString("action", string.Empty));

            TextField activateField = null, requestCodeField = null, codeField = null;
            List<HtmlElement> inputs;
            foreach (HtmlElement tr in form.Form.GetElementsByTagName("tr"))
            {
                // The activation-code row holds two inputs: the first is taken as the code field
                // and the second as the activate field.
                if (tr.Text.Contains("激活码："))
                {
                    inputs = tr.GetElementsByTagName("input");
                    codeField = form.GetFieldByHtmlElement(inputs[0]);
                    activateField = form.GetFieldByHtmlElement(inputs[1]);
                }
                else if (tr.Text.Contains("请点击："))
                {
                    inputs = tr.GetElementsByTagName("input");
                    requestCodeField = form.GetFieldByHtmlElement(inputs[0]);
                }
            }

            // The first post leaves out activateField. The code is read from its reply, then the
            // second post drops requestCodeField, restores activateField and puts the code in codeField.
            form.Remove(activateField.FieldName);
            PostHelper.PostForm(action, form, ref html);

            if (string.IsNullOrEmpty(html))
            {
                return;
            }

            string value = null;
            // The code is read from after the first full-width colon up to the next single quote;
            // if that fails the second post is not sent.
            if (!CrawlHelper.TrySubString(html, "：", "'", ref value))
            {
                return;
            }

            form.Remove(requestCodeField.FieldName);
            form.AddField(activateField);
            codeField.FieldValue = value;

            PostHelper.PostForm(action, form, ref html);
        }

        protected override void PostHouseData()
        {
            // Activation is attempted on every post, not only at login.
            ActivateQd8();
            InitPost();
            string html = PostHelper.DownloadString(_formUrl);
            HtmlDocument doc = HtmlDocument.Create(html);
            _formHtmlDocument = doc;
            CurUrl = _formUrl;

            // Without an area1 value the listing is skipped with the area-name error; a missing
            // area2 is tolerated because Submit substitutes "0".
            if (!TryGetArea1())
            {
                PostNext(StringResource.WymcError);
            }
            else
            {
                TryGetArea2();
                // Images must upload before Submit, since Submit posts _uploadImgResult.
                UploadImage();
                Submit();
            }
        }

        private void Submit()
        {
            // Rebuilt from the saved form HTML with "tr" as the element searched for label text;
            // the labels added below take effect only when Fill runs.
            HousePostWebPage formPage = HousePostWebPage.Create(_formHtmlDocument.HTML, "tr");
            formPage.AppendLabel(new SelectLabel() { FindText = "发布区域：", Index = 1, Value = _area1 });
            formPage.AppendLabel(new SelectLabel() { FindText = "发布区域：", Index = 2, Value = string.IsNullOrEmpty(_area2) ? "0" : _area2 });
            formPage.AppendLabel(new SelectLabel() { FindText = "信息类别：", Value = (CurrentHouseData.SubType == HouseDataSubType.NewHouse ? "1411" : (CurrentHouseData.SubType == HouseDataSubType.SecondHandHouse ? "1414" : "0")) });

            // Punctuation is removed from the title and SubOrFillString fits it to between 6 and
            // 26 characters.
            formPage.AppendLabel(new TextLabel() { FindText = "信息标题：", Value = CrawlHelper.SubOrFillString(CrawlHelper.RemovePunctuation(CurrentHouseData.Title), 6, 26) });
            if (CurrentHouseData.SubType == HouseDataSubType.Shop)
            {
                formPage.AppendLabel(new TextLabel() { FindText = "可经营行业：", Value = string.Join(",", CurrentHouseData.ShopData.AimOperastion.ToArray()), IsMast = false });
            }
            formPage.AppendLabel(new TextLabel() { FindText = "写字楼名称：", Value = CurrentHouseData.AreaName, IsMast = false });

            formPage.AppendLabel(new TextLabel() { FindText = "来 源：", Value = "1", IsMast = false });
            // BuildArea is truncated to an integer, e.g. 85.6 becomes "85"; the same value is
            // offered under three spellings of the row label.
            formPage.AppendLabel(new TextLabel() { FindText = "面积：", Value = ((int)CurrentHouseData.BuildArea).ToString(), IsMast = false });
            formPage.AppendLabel(new TextLabel() { FindText = "区：", Value = CrawlHelper.SubOrFillString(CurrentHouseData.AreaName, 1, 30) });
            // One house-type row holds three inputs, picked by Index: room count, office count and
            // toilet count.
            formPage.AppendLabel(new TextLabel() { FindText = "户 型：", Index = 0, IsMast = false, Value = CurrentHouseData.HouseType.RoomCount.ToString() });
            formPage.AppendLabel(new TextLabel() { FindText = "户 型：", Index = 1, IsMast = false, Value = CurrentHouseData.HouseType.OfficeCount.ToString() });
            formPage.AppendLabel(new TextLabel() { FindText = "户 型：", Index = 2, IsMast = false, Value = CurrentHouseData.HouseType.ToiletCount.ToString() });

            formPage.AppendLabel(new TextLabel() { FindText = "面 积：", Value = ((int)CurrentHouseData.BuildArea).ToString(), IsMast = false });
            formPage.AppendLabel(new TextLabel() { FindText = "面积：", Value = ((int)CurrentHouseData.BuildArea).ToString(), IsMast = false });

            // The field named zujin, when present, gets a fixed unit string rather than a number.
            TextField field = formPage.GetFieldByName("zujin");
            if (field != null)
            {
                field.FieldValue = "元/月";
            }

            // Sell posts house age and sale price; other types post the rent under two label
            // spellings and tick checkboxes whose following text matches RentData.HouseHave.
            if (CurrentHouseData.DataType == HouseDataType.Sell)
            {
                formPage.AppendLabel(new TextLabel() { FindText = "房屋年代：", Value = CurrentHouseData.HouseAge.ToString() });
                formPage.AppendLabel(new TextLabel() { FindText = "出售价格：", Value = CurrentHouseData.Price.ToString() });
            }
            else
            {
                formPage.AppendLabel(new TextLabel() { FindText = "租 金：", IsMast = false, Value = CurrentHouseData.Price.ToString() });
                formPage.AppendLabel(new TextLabel() { FindText = "租金", IsMast = false, Value = CurrentHouseData.Price.ToString() });
                formPage.AppendLabel(new CheckboxLabel() { FindText = "基础设施：", Index = 1, Value = string.Empty, IsMast = false,
                    SetValueHanlder = ele => formPage.SelectedCheckboxByNextText(ele, CurrentHouseData.RentData.HouseHave) });
                formPage.AppendLabel(new CheckboxLabel() { FindText = "房屋配置：", Index = 1, Value = string.Empty,
                    SetValueHanlder = ele => formPage.SelectedCheckboxByNextText(ele, CurrentHouseData.RentData.HouseHave) });
            }
            field = formPage.GetFieldByName("zftype");
            if (field != null)
            {
                // zftype is filled from RentData.Payment whenever the field exists, whatever the
                // DataType.
                field.FieldValue = CurrentHouseData.RentData.Payment.ToGanjiString();
            }

            // Floor and orientation share one box as "floor/orientation".
            formPage.AppendLabel(new TextLabel() { FindText = "楼层及朝向：", Value = CurrentHouseData.HouseFloor.ToString() + "/" + CurrentHouseData.HouseOri });
            formPage.AppendLabel(new SelectLabel()
            {
                FindText = "装修情况：",
                Value = CurrentHouseData.FitmentType,
                SetValueHanlder = ele =>
                {
                    // The select is chosen by option text from the short fitment type through this
                    // handler rather than by the Value given.
                    formPage.SetSelectByText(ele, CurrentHouseData.ShortGanjiFitmentType, 1);
                }
            });

            formPage.AppendLabel(new TextAreaLabel() { FindText = "详细描述：", Value = CurrentHouseData.ContentText });
            formPage.AppendLabel(new TextLabel() { FindText = "联系人：", Value = HouseGlobal.CurrentUser.DisplayName });
            formPage.AppendLabel(new TextLabel() { FindText = "手 机：", Value = MobileNo });
            formPage.AppendLabel(new TextLabel() { FindText = "E_mail：", Value = HouseGlobal.CurrentUser.Email });
            formPage.AppendLabel(new TextLabel() { FindText = "QQ或MSN：", Value = HouseGlobal.CurrentUser.OICQ });

            // Matched by element id rather than by label text.
            formPage.AppendLabel(new TextLabel() { FindId = "Hidden2", Value = _uploadImgResult });

            formPage.Fill();

            string html = null;
            PostHelper.PostForm(_submitUrl, _submitUrl, formPage, null, ref html);

            Thread.Sleep(300000);
            // A reply starting with a script tag at position 0 (case-insensitive) counts as
            // failure, its alert text becoming the PostNext message. Any other reply counts as
            // success, even when no view link is found, in which case the URL is empty.
            if (html.IndexOf("<script", StringComparison.InvariantCultureIgnoreCase) == 0)
            {
                string msg = string.Empty;
                if (!CrawlHelper.TrySubString(html, "alert('", "'", ref msg))
                {
                    msg = StringResource.FormError;
                }

                PostNext(msg);
            }
            else
            {
                string url = string.Empty;
                TryGetViewHouseUrl(html, out url);
                ItemPostStop(HousePostStatus.Create(true, url, null));
            }
        }

        private bool TryGetArea1()
        {
            HousePostWebPage form = new HousePostWebPage();
            // The whole form-encoded body goes in one hidden field with an empty name, combining
            // the category key and CityId.
            form.AddField(new TextField(string.Empty, string.Format("_type=_GetCityList&{0}&ctname={1}", _categoryUrlKey, CityId), TextFieldType.Hidden));
            Dictionary<string, string> extHeaders = new Dictionary<string, string>();
            string html = null;
            if (PostHelper.PostForm(_getAreaUrl, _getAreaUrl, form, extHeaders, ref html))
            {
                // Only the text before the first '$' at or after index 7 is parsed for options.
                html = html.Substring(0, html.IndexOf('$', 7));
                HtmlDocument doc = HtmlDocument.Create(html);
                List<HtmlElement> options = doc.GetElementsByTagName("option");
                foreach (var option in options)
                {
                    // The first option whose text contains Wymc wins; if none match, the last
                    // option's value is used, so any non-empty list yields a value unless that
                    // option has no value attribute.
                    if (CrawlHelper.ContainsString(option.Text, CurrentHouseData.Wymc))
                    {
                        _area1 = option.GetAttributeString("value", string.Empty);
                        break;
                    }
                }
                if (string.IsNullOrEmpty(_area1) && options.Count > 0)
                {
                    _area1 = options[options.Count - 1].GetAttributeString("value", string.Empty);
                }
            }

            return !string.IsNullOrEmpty(_area1);
        }

        private bool TryGetArea2()
        {
            HousePostWebPage form = new HousePostWebPage();
            // The district query is keyed by the area1 value, so TryGetArea1 must have run first.
            form.AddField(new TextField(string.Empty, string.Format("_type=_GetDistrict&cid={0}", _area1), TextFieldType.Hidden));
            Dictionary<string, string> extHeaders = new Dictionary<string, string>();
            string html = null;
            if (PostHelper.PostForm(_getAreaUrl, _getAreaUrl, form, extHeaders, ref html))
            {
                HtmlDocument doc = HtmlDocument.Create(html);
                List<HtmlElement> options = doc.GetElementsByTagName("option");
                foreach (var option in options)
                {
                    // Same matching rule as the city list, but on CommName.
                    if (CrawlHelper.ContainsString(option.Text, CurrentHouseData.CommName))
                    {
                        _area2 = option.GetAttributeString("value", string.Empty);
                        break;
                    }
                }
                if (string.IsNullOrEmpty(_area2) && options.Count > 0)
                {
                    _area2 = options[options.Count - 1].GetAttributeString("value", string.Empty);
                }
            }

            return !string.IsNullOrEmpty(_area2);
        }

        private bool TryGetViewHouseUrl(string html, out string url)
        {
            url = string.Empty;
            try
            {
                HtmlDocument doc = HtmlDocument.Create(html);
                List<HtmlElement> links = doc.GetElementsByTagName("a");
                foreach (var link in links)
                {
                    if (CrawlHelper.ContainsString(link.Text, "查看该信息"))
                    {
                        // The href is appended to the site root, so a root-relative path is
                        // expected.
                        url = _rootUrl + link.GetAttributeString("href", string.Empty);
                        break;
                    }
                }
            }
            catch (Exception catchEx)
            {
                LogManager.Error(catchEx.ToString());
            }

            // When no link was found the whole reply is logged.
            if (string.IsNullOrEmpty(url))
            {
                LogManager.Error("PostQd8.GetViewHouseUrl:" + html);
            }

            return !string.IsNullOrEmpty(url);
        }

        protected override void DeleteHouseData()
        {
            throw new Exception("not support delete.");
        }

        protected override void RefreshHouseData()
        {
            throw new Exception("not support refresh.");
        }

        #region 上传图片

        private void InitImage()
        {
            _imageIndex = 0;
            _uploadImgResult = string.Empty;
            // Clearing the view state makes UploadImage depend on a fresh read from the upload
            // page.
            __VIEWSTATE = string.Empty;
        }

        /// <summary>
        /// 上传图片集
        /// </summary>
        private void UploadImage()
        {
            // The view state result is not checked; uploads proceed with whatever value was read.
            TryGetVIEWSTATE();
            Queue<HouseImage> queue = HouseHelper.Instance.ListToQueue(CurrentHouseData.AllImages);
            if (queue != null)
            {
                while (queue.Count > 0)
                {
                    TryUploadImage(queue.Dequeue());
                }
            }
        }

        private string __VIEWSTATE;
        private bool TryGetVIEWSTATE()
        {
            // The __VIEWSTATE hidden value of the upload page is sent back with each upload.
            HtmlDocument doc = HtmlDocument.Create(PostHelper.DownloadString(_uploadImgUrl));
            HtmlElement element = doc.GetElementById("__VIEWSTATE");
            __VIEWSTATE = element.GetAttributeString("value", string.Empty);
            return !string.IsNullOrEmpty(__VIEWSTATE);
        }

        /// <summary>
        /// 上传一个图片
        /// </summary>
        private bool TryUploadImage(HouseImage houseImg)
        {
            try
            {
                // The counter increments before the check, so the fourth and later images are
                // dropped; five images give three uploads.
                _imageIndex++;
                if (_imageIndex > 3)
                {
                    return false;
                }
                Dictionary<string, string> formFields = new Dictionary<string, string>();
                formFields.Add("__VIEWSTATE", __VIEWSTATE);
                Dictionary<string, string> extHeaders = new Dictionary<string, string>();
                // Multipart upload with file field "file1" and content type image/pjpeg; every
                // image reuses the same view state.
                string html = UploadImage(houseImg, formFields, extHeaders, _uploadImgUrl, _uploadImgUrl, "file1", "image/pjpeg");
                string result = null;
                // Only successful replies append to the result; failures and exceptions are
                // skipped or logged and do not stop the queue.
                if (CrawlHelper.TrySubString(html, "uploadsuccess('", "'", ref result))
                {
                    _uploadImgResult += "|" + result;
                }
            }
            catch (Exception catchEx)
            {
                LogManager.Error(catchEx.ToString());
            }
            return false;
        }
        #endregion
    }
}
