/*
 * Posts a house listing to a classified site by logging in, stepping through a district page and a
 * business-area page to reach the posting form, uploading up to four images, then filling and
 * submitting that form. Login first finds a city subdomain code by matching the user's city
 * against links on an all-areas page, and the login and district URLs are built from that code, so
 * LoginProc has to run before PostHouseData. If the form carries a captcha field, control passes
 * to the user and resumes in InputImageCodeCallback, which calls Submit; otherwise PostHouseData
 * calls Submit directly.
 */
using HouseCommon;
using HousePostCommon;
using Openlab.Utils.Html;
using System;
using System.Collections.Generic;
using System.Drawing;

namespace HouseClient
{
    public class PostCylafen : HousePostBase
    {
        /// <summary>
        /// Subdomain label taken from the matching city link in TryLoadCityCode; it stays empty
        /// until then, and the login and district URLs embed it.
        /// </summary>
        private string _cityCode = string.Empty;
        private string _allAreaUrl = "http://www.cylafen.com/default.aspx";
        private string _loginUrl
        {
            get
            {
                return string.Format("http://{0}.cylafen.com/member/login.aspx", _cityCode);
            }
        }
        /// <summary>
        /// Picks the district page by listing kind: s=6 for buy/sell, s=1 for whole rent, and s=5
        /// for any other rent type; the city, c and b values are the same in all three.
        /// </summary>
        private string _districtPageUrl
        {
            get
            {
                return CurrentHouseData.DataType == HouseDataType.BuyOrSell ? "http://post.cylafen.com/post/selectdistrict.aspx?city=" + _cityCode + "&c=101100&b=1&s=6"
                    : CurrentHouseData.RentData.RentType == RentType.AllRent ? "http://post.cylafen.com/post/selectdistrict.aspx?city=" + _cityCode + "&c=101100&b=1&s=1"
                    : "http://post.cylafen.com/post/selectdistrict.aspx?city=" + _cityCode + "&c=101100&b=1&s=5";
            }
        }
        /// <summary>
        /// Filled by TryLoadBusinessAreaPageUrl and cleared by InitPost; the Try method only
        /// assigns when it finds a link, so without the reset a previous post's value would make
        /// its emptiness check pass.
        /// </summary>
        private string _businessAreaPageUrl = string.Empty;
        /// <summary>
        /// Filled by TryLoadFormUrl and cleared by InitPost for the same reason as the
        /// business-area URL.
        /// </summary>
        private string _formUrl = string.Empty;
        private string _imageCodeUrl
        {
            get
            {
                // The id is the current second (0 to 59), so each call can produce a different
                // URL.
                return string.Format("http://post.cylafen.com/post/Image.aspx?id={0}", DateTime.Now.Second);
            }
        }
        /// <summary>
        /// Downloaded once per post and read again by Submit, including when Submit is reached
        /// later through the captcha callback.
        /// </summary>
        private string _formHtml = string.Empty;
        /// <summary>
        /// Image references returned by successful uploads, capped at four; Submit writes entry i
        /// into field TextBox(i+1).
        /// </summary>
        private List<string> _imageList = null;
        private string _uploadImageUrl
        {
            get
            {
                return "http://post.cylafen.com/post/uploadfile.aspx";
            }
        }
        public PostCylafen()
            : base(System.Text.Encoding.UTF8)
        {
            // Makes sure _imageList exists before any Submit can run.
            InitPost();
        }

        private void InitPost()
        {
            _businessAreaPageUrl = string.Empty;
            _formUrl = string.Empty;
            _formHtml = string.Empty;
            InitImage();
        }

        protected override void LoginProc()
        {
            // Without a city code the login URL has no subdomain, so login is refused with an
            // unsupported-region message.
            if (TryLoadCityCode())
            {
                // Both labels locate their inputs by the text E-mail inside dl elements; index 0
                // receives the user name and index 1 the password.
                HousePostWebPage page = HousePostWebPage.Create(PostHelper.DownloadString(_loginUrl), "dl");
                page.AppendLabel(new TextLabel()
                {
                    FindText = "E-mail",
                    Index = 0,
                    Value = CurrentSiteUser.UserName
                });
                page.AppendLabel(new TextLabel()
                {
                    FindText = "E-mail",
                    Index = 1,
                    Value = CurrentSiteUser.Password
                });
                page.Fill();
                string pageReturn = null;
                PostHelper.PostForm(_loginUrl, page, ref pageReturn);
                // Success is judged only by the member-centre text in the response; otherwise the
                // site's own message from Label1 is used, falling back to the generic form error.
                if (!pageReturn.Contains("会员中心"))
                {
                    string error = string.Empty;
                    if (!TryGetLoginError(pageReturn, out error))
                    {
                        error = StringResource.FormError;
                    }
                    LoginCallback(false, error);
                }
                else
                {
                    LoginCallback(true, string.Empty);
                }
            }
            else
            {
                LoginCallback(false, "对不起,老客网不支持您所在的地区");
            }
        }

        protected override void PostHouseData()
        {
            // Resets the URLs, form HTML and image list so that nothing from an earlier listing
            // carries over.
            InitPost();
            string error = string.Empty;
            if (TryLoadBusinessAreaPageUrl())
            {
                if (TryLoadFormUrl())
                {
                    _formHtml = PostHelper.DownloadString(_formUrl);
                    // Uploads run before the captcha check, so _imageList is complete whichever
                    // path reaches Submit.
                    UploadImage();
                    // When a captcha is shown this returns without submitting; Submit then runs
                    // from InputImageCodeCallback once the user has typed the code.
                    if (CheckImageCode())
                    {
                        return;
                    }
                    else
                    {
                        Submit(string.Empty);
                        return;
                    }
                }
                else
                {
                    // The business-area step failed, so no form link was found.
                    error = StringResource.CommonNameError;
                }
            }
            else
            {
                // The district step failed because no district link matched the listing's Wymc and
                // no fallback link was found.
                error = StringResource.WymcError;
            }
            PostNext(string.IsNullOrEmpty(error) ? StringResource.FormError : error);
        }

        /// <summary>
        /// Takes the first anchor whose text equals the user's city and cuts its href between the
        /// scheme prefix and the first following dot, so a host starting with "xy." yields "xy".
        /// </summary>
        private bool TryLoadCityCode()
        {
            _cityCode = string.Empty;
            string html = PostHelper.DownloadString(_allAreaUrl);
            HtmlDocument doc = HtmlDocument.Create(html);
            foreach (var ele in doc.GetElementsByTagName("a"))
            {
                if (CrawlHelper.EqualsString(ele.Text, HouseGlobal.CurrentUser.City))
                {
                    CrawlHelper.TrySubString(ele.GetAttributeString("href", string.Empty), "http://", ".", ref _cityCode);
                    break;
                }
            }
            return !string.IsNullOrEmpty(_cityCode);
        }

        /// <summary>
        /// Chooses the first link under lbchengqu whose text occurs in the listing's Wymc. If none
        /// matches, it uses the quoted target in btnLast's onclick.
        /// </summary>
        private bool TryLoadBusinessAreaPageUrl()
        {
            string html = PostHelper.DownloadString(_districtPageUrl);
            HtmlDocument doc = HtmlDocument.Create(html);
            var divParent = doc.GetElementById("lbchengqu");
            if (divParent != null)
            {
                var aList = divParent.GetElementsByTagName("a");
                if (aList != null && aList.Count > 0)
                {
                    foreach (var a in aList)
                    {
                        if (CrawlHelper.ContainsString(CurrentHouseData.Wymc, a.Text))
                        {
                            _businessAreaPageUrl = a.GetAttributeString("href", string.Empty);
                            break;
                        }
                    }
                }
            }
            if (string.IsNullOrEmpty(_businessAreaPageUrl))
            {
                divParent = doc.GetElementById("btnLast");
                CrawlHelper.TrySubString(divParent.GetAttributeString("onclick", string.Empty), "'", "'", ref _businessAreaPageUrl);
            }
            if (!string.IsNullOrEmpty(_businessAreaPageUrl))
            {
                // Both the href and the onclick target are relative, so the post path prefix is
                // added.
                _businessAreaPageUrl = "http://post.cylafen.com/post/" + _businessAreaPageUrl;
            }
            return !string.IsNullOrEmpty(_businessAreaPageUrl);
        }

        /// <summary>
        /// Mirrors the district step, using lbshangquan and choosing the first link whose text
        /// contains the word for "other".
        /// </summary>
        private bool TryLoadFormUrl()
        {
            string html = PostHelper.DownloadString(_businessAreaPageUrl);
            HtmlDocument doc = HtmlDocument.Create(html);
            var divParent = doc.GetElementById("lbshangquan");
            if (divParent != null)
            {
                var aList = divParent.GetElementsByTagName("a");
                if (aList != null && aList.Count > 0)
                {
                    foreach (var a in aList)
                    {
                        if (CrawlHelper.ContainsString("其它", a.Text))
                        {
                            _formUrl = a.GetAttributeString("href", string.Empty);
                            break;
                        }
                    }
                }
            }
            if (string.IsNullOrEmpty(_formUrl))
            {
                divParent = doc.GetElementById("btnLast");
                CrawlHelper.TrySubString(divParent.GetAttributeString("onclick", string.Empty), "'", "'", ref _formUrl);
            }
            if (!string.IsNullOrEmpty(_formUrl))
            {
                _formUrl = "http://post.cylafen.com/post/" + _formUrl;
            }
            return !string.IsNullOrEmpty(_formUrl);
        }

        /// <summary>
        /// Builds the posting form from _formHtml; every label is flagged for both sale and
        /// whole-rent data.
        /// </summary>
        private void Submit(string imageCode)
        {
            var pageForm = HousePostWebPage.Create(_formHtml, string.Empty, CurrentHouseData.DataType);
            pageForm.AppendLabel(new RadioLabel()
            {
                FindId = "RadioButton1",
                Value = "RadioButton1",
                HDTFlags = HDTFlags.销售 | HDTFlags.整租
            });
            pageForm.AppendLabel(new TextLabel()
            {
                FindId = "lbtitle",
                Value = CrawlHelper.RemovePunctuation(CurrentHouseData.Title),
                MinLength = 1,
                MaxLength = 100,
                HDTFlags = HDTFlags.销售 | HDTFlags.整租
            });
            pageForm.AppendLabel(new TextAreaLabel()
            {
                FindId = "lbcontent",
                Value = CurrentHouseData.CustomerContentText,
                MinLength = 1,
                MaxLength = 1000,
                HDTFlags = HDTFlags.销售 | HDTFlags.整租
            });
            // Maps room count to an option value: three or more gives "3", two gives "2", anything
            // lower gives "1"; for example, 4 rooms gives "3" and 0 rooms gives "1".
            pageForm.AppendLabel(new SelectLabel()
            {
                FindId = "housetype",
                Value = string.Empty,
                SetValueHanlder = new SetValueDelegate(ele =>
                {
                    string value = "1";
                    if (CurrentHouseData.HouseType.RoomCount >= 3)
                    {
                        value = "3";
                    }
                    else if (CurrentHouseData.HouseType.RoomCount >= 2)
                    {
                        value = "2";
                    }
                    pageForm.SetFieldValue(ele, value);
                }),
                HDTFlags = HDTFlags.销售 | HDTFlags.整租
            });
            // The area is truncated, not rounded, so 89.7 is sent as "89".
            pageForm.AppendLabel(new TextLabel()
            {
                FindId = "lbarea",
                Value = ((int)CurrentHouseData.BuildArea).ToString(),
                MinLength = 1,
                MaxLength = 1000,
                HDTFlags = HDTFlags.销售 | HDTFlags.整租
            });
            pageForm.AppendLabel(new SelectLabel()
            {
                FindId = "hiretype",
                Value = CurrentHouseData.DataType == HouseDataType.BuyOrSell ? "1" : "2",
                HDTFlags = HDTFlags.销售 | HDTFlags.整租
            });
            // For buy/sell the price is multiplied by 10000 and truncated, so 125.5 becomes
            // "1255000"; rent prices are sent as they are.
            pageForm.AppendLabel(new TextLabel()
            {
                FindId = "lbprice",
                Value = CurrentHouseData.DataType == HouseDataType.BuyOrSell ? ((int)(CurrentHouseData.Price * 10000)).ToString() : CurrentHouseData.Price.ToString(),
                HDTFlags = HDTFlags.销售 | HDTFlags.整租
            });
            // The direct path passes an empty code, so the captcha field is filled only when the
            // user has supplied one.
            if (!string.IsNullOrEmpty(imageCode))
            {
                pageForm.AppendLabel(new TextLabel()
                {
                    FindId = "lbyanzheng",
                    Value = imageCode,
                    HDTFlags = HDTFlags.销售 | HDTFlags.整租
                });
            }
            for (int i = 0; i < _imageList.Count; i++)
            {
                pageForm.AppendLabel(new TextLabel()
                {
                    FindId = "TextBox" + (i + 1),
                    Value = _imageList[i],
                    HDTFlags = HDTFlags.销售 | HDTFlags.整租
                });
            }
            pageForm.Fill();

            string pageReturn = string.Empty;
            PostHelper.PostForm(_formUrl, pageForm, ref pageReturn);
            // A wrong code is reported through the handler stored by InputImageCodeCallback, and
            // the handler is then cleared.
            if (pageReturn.IndexOf("验证码错误") > -1)
            {
                InputImageCodeCallbackHandler(false, "验证码错误,请重新输入");
                InputImageCodeCallbackHandler = null;
            }
            else
            {
                // The submit response holds a quoted relative link; GetSubmitResult downloads the
                // page it points to, and that page is then checked for the published-successfully
                // text.
                pageReturn = GetSubmitResult(pageReturn);
                if (CrawlHelper.ContainsString(pageReturn, "成功发布"))
                {
                    string houseUrl = string.Empty;
                    // The view link comes from the quoted target in btnseach's onclick, and it is
                    // relative like the other links.
                    TryGetViewHouseUrl(pageReturn, out houseUrl);
                    ItemPostStop(HousePostStatus.Create(true, "http://post.cylafen.com/post/" + houseUrl, null));
                }
                else
                {
                    PostNext(StringResource.FormError);
                }
            }
        }

        /// <summary>
        /// 如果有图验,触发图片验证码输入
        /// </summary>
        /// <returns>绑定好图验,已触发图验了返回true</returns>
        private bool CheckImageCode()
        {
            // The presence of the lbyanzheng field in the form HTML signals a captcha; a fresh
            // image is fetched and passed on for the user to read.
            if (CrawlHelper.ContainsString(_formHtml, "lbyanzheng"))
            {
                UserInputImageCode(new InputImageCodeArgs(this, ReGetImageCode(), "请输入图片上传图验"));
                return true;
            }
            return false;
        }

        private bool TryGetLoginError(string html, out string error)
        {
            error = string.Empty;
            var doc = HtmlDocument.Create(html);
            var ele = doc.GetElementById("Label1");
            if (ele != null)
            {
                error = ele.Text;
            }
            return !string.IsNullOrEmpty(error);
        }

        /// <summary>
        /// Any exception, for example when btnseach is missing, is logged, and url then stays
        /// empty.
        /// </summary>
        private bool TryGetViewHouseUrl(string html, out string url)
        {
            url = string.Empty;
            try
            {
                HtmlDocument doc = HtmlDocument.Create(html);
                var ele = doc.GetElementById("btnseach");
                CrawlHelper.TrySubString(ele.GetAttributeString("onclick", string.Empty), "'", "'", ref url);
            }
            catch (Exception ex)
            {
                LogManager.Error(ex.ToString());
            }
            return !string.IsNullOrEmpty(url);
        }

        private string GetSubmitResult(string html)
        {
            // Replaces the response with the text between its first pair of single quotes, which
            // is the relative result link.
            CrawlHelper.TrySubString(html, "'", "'", ref html);
            return PostHelper.DownloadString("http://post.cylafen.com/post/" + html);
        }

        #region 验证码

        public override Image ReGetImageCode()
        {
            return PostHelper.GetImage(_imageCodeUrl, _imageCodeUrl, null);
        }

        public override void ReGetImageCode(Action<Image> callback)
        {
            callback(ReGetImageCode());
        }

        /// <summary>
        /// Stores the callback first, because Submit reports a wrong code through that stored
        /// handler.
        /// </summary>
        public override void InputImageCodeCallback(string imageCode, Action<bool, string> callback)
        {
            InputImageCodeCallbackHandler = callback;
            Submit(imageCode);
        }

        #endregion
        #region 上传图片

        private void InitImage()
        {
            _imageList = new List<string>();
        }
        /// <summary>
        /// Every image in AllImages is dequeued and tried in turn; once four uploads have
        /// succeeded, TryUploadImage skips the rest.
        /// </summary>
        public void UploadImage()
        {
            var queueHouseImage = HouseHelper.Instance.ListToQueue(CurrentHouseData.AllImages);
            if (queueHouseImage != null)
            {
                while (queueHouseImage.Count > 0)
                {
                    TryUploadImage(queueHouseImage.Dequeue());
                }
            }
        }
        private bool TryUploadImage(HouseImage houseImg)
        {
            try
            {
                if (_imageList.Count < 4)
                {
                    var repHtml = UploadImage(houseImg, null, null, _uploadImageUrl, _uploadImageUrl, "upfile", "image/pjpeg");
                    // An empty body or the bare codes "1", "2" and "3" are not treated as success;
                    // otherwise the image reference is the text between "('" and "')".
                    if (!string.IsNullOrEmpty(repHtml) && repHtml != "1" && repHtml != "2" && repHtml != "3")
                    {
                        string img = string.Empty;
                        if (CrawlHelper.TrySubString(repHtml, "('", "')", ref img))
                        {
                            _imageList.Add(img);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures are logged and swallowed, so one bad image does not stop the rest or
                // the post.
                LogManager.Error(ex.ToString());
            }
            return false;
        }

        #endregion
    }
}
