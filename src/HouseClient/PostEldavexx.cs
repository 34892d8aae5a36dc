/*
 * Posts a house listing, either for sale or for rent, to a GBK-encoded web site through the base
 * class's login, post, check and delete hooks. LoginProc reads the city home page to learn the
 * host and a city code, and stores them in domain and _cityCode; every URL later in the class is
 * built from these two fields. PostHouseData resets per-listing state, picks a district and a
 * sub-area from a city JavaScript file, and uploads up to 15 images into _ImageDic and _hxText.
 * Submit then fills and posts two forms in sequence. Login must succeed first, because posting,
 * checking and deleting all build their URLs from the fields that login sets.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Openlab.Common;
using HouseCommon;
using System.Net;
using Openlab.Common.Util;
using Openlab.Utils;
using Openlab.Utils.Http;
using HDT.PostHelper;
using Openlab.Utils.Html;
namespace HouseClient
{
    /// <summary>
    /// Holds the two area texts picked for the current listing.
    /// </summary>
    public class EldavexAreaExpand
    {
        /// <summary>
        /// Chosen by TryGetComerce and posted as the form field "district2".
        /// </summary>
        public string Comerce;
        /// <summary>
        /// Chosen by TryGetDictrict and posted as the form field "district".
        /// </summary>
        public string District;
    }

    public class PostEldavexx:HousePostBase
    {
        /// <summary>
        /// Read from the "citycode" field of the city home page during login; it stays empty until
        /// login reaches that step.
        /// </summary>
        private string _cityCode = string.Empty;
        private string domain = null;
        public PostEldavexx()
            : base(System.Text.Encoding.GetEncoding("GBK"))
        {
            // Initialising here means _ImageDic and _eldavexAreaExpand are never null, even before
            // the first post.
            InitPost();
            
        }

        /// <summary>
        /// Also called at the start of each PostHouseData, so images and areas from a previous
        /// listing are discarded.
        /// </summary>
        private void InitPost()
        {
            InitArea();
            InitImage();
        }

        protected override void LoginProc()
        {
            // CityId serves as the subdomain of the city home page.
            string pageHtml = PostHelper.DownloadString(string.Format("http://{0}.eldavex.com/", CityId));
            string loginaction = null;
            domain = HouseHelper.Instance.GetValueByParamName(pageHtml, "domain", string.Empty);

            if (!string.IsNullOrEmpty(domain))
            {
                if (domain.StartsWith("http", StringComparison.InvariantCultureIgnoreCase)){
                    domain = domain.Substring(7);
                }
                HousePostWebPage main = HousePostWebPage.Create(pageHtml);
                _cityCode = main.GetFieldByName("citycode").FieldValue;
                loginaction = "http://" + domain + "/eldavexx/eldavex/user/login.jsp?citycode=" + _cityCode;
            }

            // loginaction stays null whenever the page has no "domain" value, so this branch also
            // covers that case.
            if (string.IsNullOrEmpty(loginaction))
            {
                LoginCallback(false, "登录地址获取失败");
                return;
            }

            pageHtml = PostHelper.DownloadString(loginaction);
            // Only the form at index 2 of the login page is parsed and filled.
            string form = HousePostWebPage.GetFormHtmlByIndex(pageHtml, 2);

            CrawlHelper.TrySubString(loginaction, "http://", "/", ref domain);

            // CurUrl is the base that GetContextUrl uses to resolve the form's relative action.
            CurUrl = loginaction;

            HousePostWebPage loginForm = HousePostWebPage.Create(form);
            loginForm.SetValue("username", CurrentSiteUser.UserName);
            loginForm.SetValue("password", CurrentSiteUser.Password);

            string error = string.Empty;
            string resultHtml = null;

            string url = GetContextUrl(CurUrl, loginForm.Form.GetAttributeString("action",string.Empty));
            PostHelper.PostForm(url, loginForm, ref resultHtml);

            // Success is judged by the URL PostHelper ends on, not by the page body.
            if (CrawlHelper.ContainsString(PostHelper.Url, "optiontype=index"))
            {
                // The cookie value is the city home page URL with ":" escaped as "%3A"; it is set
                // before the callback so that later requests carry it.
                Cookie cookie = new Cookie();
                cookie.Domain = domain;
                cookie.Expired = false;
                cookie.Name = "SelectCityIndex";
                cookie.Path = "/";
                cookie.Port = string.Empty;
                cookie.Secure = false;
                cookie.Value = string.Format("http%3A//{0}.eldavex.com/", CityId);
                PostHelper.SetCookie(cookie);
                LoginCallback(true, string.Empty);
            }
            else
            {
                // Any page containing "错误" gives the fixed user/password message; otherwise the
                // generic LoginErrorUser text is used.
                if (!TryGetLoginError(resultHtml, out error))
                {
                    error = StringResource.LoginErrorUser;
                }

                LoginCallback(false, error);
            }
        }

        protected override void PostHouseData()
        {
            // The response is discarded; only the request is made.
            PostHelper.DownloadString("http://" + domain + "/eldavexx/eldavex.user.system.IndexAction.do?optiontype=publish5in1&cityCode=" + _cityCode);
            InitPost();
            
            // A missing area stops this listing before any image is uploaded, and the flow moves
            // on with CommonNameError.
            if (!TryGetEldavexAreaExpand())
            {
                PostNext(StringResource.CommonNameError);
                return;
            }

            // Images must be uploaded before Submit, which reads _ImageDic and _hxText.
            UploadImage();
            Submit();

        }

        public override bool CheckLogin()
        {
            return CheckLogin(string.Format("http://"+domain+"/eldavexx/eldavex.user.system.RentHouseYAction.do?optiontype=addRentHouse&cityCode={0}", _cityCode), "房屋信息");
        }

        private EldavexAreaExpand _eldavexAreaExpand;
        private string _hxText;
        /// <summary>
        /// Maps each absolute image URL to its title. TryUploadImage caps it at 15 entries; a
        /// duplicate key makes Add throw, and that exception is caught there.
        /// </summary>
        private System.Collections.Generic.Dictionary<string, string> _ImageDic = null;

        private void InitArea()
        {
            _eldavexAreaExpand = new EldavexAreaExpand();
        }

        /// <summary>
        /// Reads the text between "Districts" and the next ";" and picks a district and its number
        /// n. It then reads the text after "Area[n]" up to ";" and picks a sub-area. Both fields
        /// are written only when every step succeeds; otherwise the method returns false.
        /// </summary>
        private bool TryGetEldavexAreaExpand()
        {
            var pageHtml = string.Empty;
            var districts = string.Empty;
            var areas = string.Empty;
            string district = string.Empty;
            string comerce = string.Empty;

            pageHtml = PostHelper.DownloadString(_getAreaUrl);
             
            bool success = CrawlHelper.TrySubString(pageHtml, "Districts", ";", ref districts);
            if (success)
            {
                int district_index = -1;

                if (TryGetDictrict(districts, out district, out district_index))
                {
                    if (CrawlHelper.TrySubString(pageHtml, string.Format("Area[{0}]", district_index), ";", ref areas))
                    {
                        if (TryGetComerce(areas, out comerce))
                        {
                            _eldavexAreaExpand.District = district;
                            _eldavexAreaExpand.Comerce = comerce;
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Each "{...}" entry is split on "," and ":", e.g. "{text:'East',value:3}" gives key
        /// "East" and index 3. The first entry is kept as a fallback. An entry that ContainsString
        /// matches against Wymc wins at once. An entry without a comma or colon, or with a
        /// non-integer value, throws out of this method.
        /// </summary>
        private bool TryGetDictrict(string js, out string dictrict, out int index)
        {
            dictrict = string.Empty;
            index = -1;

            int lastIndex = 0;
            int nextIndex = 0;

            // IndexOf returns -1 when no "{" is left, making lastIndex 0 and ending the loop;
            // nextIndex is the next "}" after it.
            while ((lastIndex = js.IndexOf("{", nextIndex) + 1) > 0 && (nextIndex = js.IndexOf("}", lastIndex)) >= 0)
            {
                string item = js.Substring(lastIndex, nextIndex - lastIndex);
                var kv = item.Split(',');
                var key_text = kv[0].Split(':');
                var value_text = kv[1].Split(':');
                string key = key_text[1].Replace("'", "");
                int value = int.Parse(value_text[1]);
                if (string.IsNullOrEmpty(dictrict))
                {
                    dictrict = key;
                    index = value;
                }

                if (CrawlHelper.ContainsString(CurrentHouseData.Wymc, key))
                {
                    dictrict = key;
                    index = value;
                    return true;
                }
            }

            // Input with no entries returns false with index -1.
            return !string.IsNullOrEmpty(dictrict) && index >= 0;

        }

        /// <summary>
        /// Walks each double-quoted string and takes the part after its first comma, e.g.
        /// "\"12,Riverside\"" gives "Riverside". As in TryGetDictrict, the first entry is the
        /// fallback and a ContainsString match against CommName returns at once.
        /// </summary>
        private bool TryGetComerce(string js,out string comerce)
        {
            comerce=string.Empty;
            int lastIndex = 0;
            int nextIndex = -1;

            // nextIndex starts at -1 so the first search begins at position 0; each later search
            // begins just past the previous closing quote.
            while ((lastIndex = js.IndexOf("\"", nextIndex + 1) + 1) > 0 && (nextIndex = js.IndexOf("\"", lastIndex)) >= 0)
            {
                string item = js.Substring(lastIndex, nextIndex - lastIndex);
                var kv = item.Split(',');
                if (string.IsNullOrEmpty(comerce))
                {
                    comerce = kv[1];
                }
                if (CrawlHelper.ContainsString(CurrentHouseData.CommName, kv[1]))
                {
                    comerce = kv[1];
                    return true;
                }
            }

            return !string.IsNullOrEmpty(comerce);
        }

        private string _deleteUrl
        {
            get
            {
                // The sale-house action is used whatever the listing type.
                return string.Format("http://" + domain + "/eldavexx/eldavex.user.system.SaleHouseYAction.do?optiontype=deleteSaleHouse&cityCode={0}", _cityCode);
            }
        }

        /// <summary>
        /// Posts a batch delete for CurDataRefId. The response is not inspected, and success is
        /// reported unconditionally.
        /// </summary>
        protected override void DeleteHouseData()
        {
            HousePostWebPage form = new HousePostWebPage();
            form.AddField(new TextField("deltype", "piliang"));
            form.AddField(new TextField("status", "0"));
            form.AddField(new TextField("del", CurDataRefId));
            string resultHtml = string.Empty;
            PostHelper.PostForm(_deleteUrl, form, ref resultHtml);

            ItemPostStop(new HousePostStatus(true, string.Empty));
        }

        private string _form1Url
        {
            get
            {
                string format;
                // The sale page is used for S data, and the rent page for every other DataType.
                if (CurrentHouseData.DataType == HouseDataType.S)
                {
                    format = "http://" + domain + "/eldavexx/eldavex.user.system.SaleHouseYAction.do?optiontype=addSaleHousePage&citycode={0}";
                }
                else
                {
                    format = "http://" + domain + "/eldavexx/eldavex.user.system.RentHouseYAction.do?optiontype=addRentHousePage&citycode={0}";
                }
                return  string.Format(format, _cityCode);
            }
        }

        private string _getAreaUrl
        {
            get 
            {
                // The JavaScript file is named by the city code and parsed by
                // TryGetEldavexAreaExpand.
                return string.Format("http://" + domain + "/eldavex/user/js/{0}.js", _cityCode);
            }
        }

        
        /// <summary>
        /// Downloads page one, and stops early if the page carries an alert message. Page one is
        /// filled and posted; its response holds page two, which is filled with the texts and
        /// images and posted. Success is detected in the final response, and every failure path
        /// ends in PostNext at the bottom.
        /// </summary>
        private void Submit()
        {
            var serverErrorMessage = string.Empty;
            var formHtml = PostHelper.DownloadString(_form1Url);
            CurUrl = _form1Url;
            if (!TryGetError(formHtml, out serverErrorMessage))
            {

                #region 提交房源基本信息
                // The form at index 2 is parsed within "table" and keyed by the listing's
                // DataType, which the label flags S, R and Common are matched against.
                var page1Form = HousePostWebPage.Create(HousePostWebPage.GetFormHtmlByIndex(formHtml, 2), "table", CurrentHouseData.DataType);

                var mobileField = page1Form.GetFieldByName("mobile");
                mobileField.FieldValue = MobileNo;

                var linkmanField = page1Form.GetFieldByName("linkman");
                // A contact name pre-filled by the server is kept; the user's display name is used
                // only when the field is empty.
                if (string.IsNullOrEmpty(linkmanField.FieldValue))
                {
                    linkmanField.FieldValue = HouseGlobal.CurrentUser.DisplayName;
                }

                page1Form.AppendLabel(new TextLabel() { FindText = "标    题", Value = CurrentHouseData.Title, MinLength =6, MaxLength=25, HDTFlags = HDTFlags.Common | HDTFlags.S});
                page1Form.AppendLabel(new TextLabel() { FindText = "小区名称", Value = CurrentHouseData.AreaName, HDTFlags = HDTFlags.Common | HDTFlags.S });
                // AreaName stands in for an empty Address.
                page1Form.AppendLabel(new TextLabel() { FindId = "input_ADDRESS", Value = string.IsNullOrEmpty( CurrentHouseData.Address)? CurrentHouseData.AreaName:CurrentHouseData.Address, HDTFlags = HDTFlags.Common | HDTFlags.S });
                page1Form.SetValue("district", _eldavexAreaExpand.District);
                page1Form.SetValue("district2", _eldavexAreaExpand.Comerce);

                // The three selects share the label "房    型"; Index 0, 1 and 2 take the room,
                // office and toilet counts.
                page1Form.AppendLabel(new SelectLabel() { FindText = "房    型", Value = CurrentHouseData.HouseType.RoomCount.ToString(), Index = 0, HDTFlags = HDTFlags.Common | HDTFlags.S });
                page1Form.AppendLabel(new SelectLabel() { FindText = "房    型", Value = CurrentHouseData.HouseType.OfficeCount.ToString(), Index = 1, HDTFlags = HDTFlags.Common | HDTFlags.S });
                page1Form.AppendLabel(new SelectLabel() { FindText = "房    型", Value = CurrentHouseData.HouseType.ToiletCount.ToString(), Index = 2, HDTFlags = HDTFlags.Common | HDTFlags.S });

                page1Form.SetValue("floor", CurrentHouseData.HouseFloor.ProFloor.ToString());
                page1Form.SetValue("topFloor", CurrentHouseData.HouseFloor.FloorNum.ToString());
                page1Form.AppendLabel(new TextLabel() { FindText = "房屋信息", Value = CurrentHouseData.BuildArea.ToString(), HDTFlags = HDTFlags.S });

                // Value is empty because the handler picks the option by matching the orientation
                // text.
                page1Form.AppendLabel(new SelectLabel() { FindId = "direction", Value=string.Empty, SetValueHanlder = ele => page1Form.SetSelectByText(ele, CurrentHouseData.HouseOri, 1), HDTFlags = HDTFlags.Common | HDTFlags.S });
                page1Form.AppendLabel(new SelectLabel() { FindId = "houseProp", Value = "个人产权", HDTFlags = HDTFlags.Common | HDTFlags.S });
                // Sale price is written into both inputs found under that label.
                page1Form.AppendLabel(new TextLabel() { FindText = "出售价格", Value = CurrentHouseData.Price.ToString(), Index = 0, HDTFlags = HDTFlags.S });
                page1Form.AppendLabel(new TextLabel() { FindText = "出售价格", Value = CurrentHouseData.Price.ToString(), Index = 1, HDTFlags = HDTFlags.S });
                page1Form.AppendLabel(new TextLabel() { FindText = "出租价格", Value = CurrentHouseData.Price.ToString(), Index = 0, HDTFlags = HDTFlags.R });
                page1Form.AppendLabel(new SelectLabel() { FindText = "出租价格", Value = CurrentHouseData.RentData.Payment.DepositNum.ToString(), Index = 0, HDTFlags = HDTFlags.R });
                page1Form.AppendLabel(new SelectLabel() { FindText = "出租价格", Value = CurrentHouseData.RentData.Payment.PayNum.ToString(), Index = 1, HDTFlags = HDTFlags.R });
                // "1" is sent for whole rent and "2" for any other RentType.
                page1Form.AppendLabel(new RadioLabel() { FindText = "出租方式", Value = CurrentHouseData.RentData.RentType == RentType.Whole ? "1" : "2", HDTFlags = HDTFlags.R });
                page1Form.AppendLabel(new SelectLabel() { FindText = "合租方式", Value = string.Empty, SetValueHanlder = ele => page1Form.SetSelectByText(ele, CurrentHouseData.RentData.Restrict, 2), Index = 1, HDTFlags = HDTFlags.R });

                // Appended labels take effect only when Fill runs, so every AppendLabel must come
                // before it.
                page1Form.Fill();

                var url = GetContextUrl(CurUrl, page1Form.Form.GetAttributeString("action", string.Empty));
                // formHtml is reused to hold the response, which contains the page two form.
                PostHelper.PostForm(url, page1Form, ref formHtml);

                // Page two's relative action resolves against the URL page one ended on.
                CurUrl = PostHelper.Url;
                #endregion

                #region 提交其它扩展信息
                var page2Form = HousePostWebPage.Create(HousePostWebPage.GetFormHtmlByIndex(formHtml, 2), "table", CurrentHouseData.DataType);

                //有可能是出租的数据
                page2Form.AppendLabel(new TextLabel() { FindText = "房屋信息", Value = CurrentHouseData.BuildArea.ToString(), HDTFlags = HDTFlags.R });
                
                page2Form.AppendLabel(new SelectLabel() { FindText = "房屋信息", Value = string.Empty, SetValueHanlder = ele => page2Form.SetSelectByText(ele, CurrentHouseData.ShortGanjiFitmentType, 1), Index = 0, HDTFlags = HDTFlags.Common | HDTFlags.S });
                // A fixed value is chosen, not one taken from the house data.
                page2Form.AppendLabel(new SelectLabel() { FindText = "房屋信息", Value = "2006-2010", Index = 1, HDTFlags = HDTFlags.Common | HDTFlags.S });
                page2Form.AppendLabel(new SelectLabel() { FindText = "房屋信息", Value = CurrentHouseData.SubTypeName, Index = 2, HDTFlags = HDTFlags.Common | HDTFlags.S });
                page2Form.AppendLabel(new CheckboxLabel() { FindText = "房屋配套", Value = string.Empty, SetValueHanlder = ele => page2Form.SelectedCheckboxByNextText(ele, CurrentHouseData.RentData.HouseHave), SelectBy = CheckboxLabel.Select.Text, HDTFlags = HDTFlags.R });


                // The three fixed checkbox values are applied only when the page has a houseStyle
                // field.
                var houseStyleField = page2Form.GetFieldByName("houseStyle");
                if (houseStyleField != null)
                {
                    List<string> list = new List<string>(new String[] { "晚年居所", "投资佳园", "四世同堂" });
                    page2Form.SelectedCheckboxByValues(houseStyleField.Ele, list);
                }

                page2Form.SetValue("FCKeditor_Basic", CurrentHouseData.Content);

                    #region 图片信息
                    page2Form.SetValue("promulgator", "3");
                    var first = true;
                    // The first image fills the page's existing picUrl and picTitle inputs; each
                    // further image adds another field pair with the same names. For example,
                    // three images fill one pair and add two.
                    foreach (var imgKv in _ImageDic)
                    {
                        if (first)
                        {
                            first = false;
                            page2Form.AppendLabel(new TextLabel() { FindId = "picUrl", Value = imgKv.Key, HDTFlags = HDTFlags.Common | HDTFlags.S });
                            page2Form.AppendLabel(new TextLabel() { FindId = "picTitle", Value = imgKv.Value, HDTFlags = HDTFlags.Common | HDTFlags.S });
                        }
                        else
                        {
                            page2Form.AddField(new TextField("picUrl", imgKv.Key));
                            page2Form.AddField(new TextField("picTitle", imgKv.Value));
                        }
                    }
                    // This holds the first image's path as the upload response returned it, not
                    // the absolute URL stored in _ImageDic.
                    page2Form.AppendLabel(new TextLabel() { FindId = "hxText", Value = _hxText, HDTFlags = HDTFlags.Common | HDTFlags.S });
                    #endregion

                    page2Form.SetValue("keycode", CurrentSiteUser.Password);
                    page2Form.Fill();

                    url = GetContextUrl(CurUrl, page2Form.Form.GetAttributeString("action", string.Empty));
                    string result = null;
                    Dictionary<string, string> headerList = new Dictionary<string, string>();
                    headerList["Accept-Language"] = "zh-cn";
                    PostHelper.PostForm(url, CurUrl, page2Form, headerList, ref result);

                    // Success is detected by "成功发布" in the response; the view URL may be empty and
                    // the post still counts as successful.
                    if (CrawlHelper.ContainsString(result, "成功发布"))
                    {
                        string viewUrl = string.Empty;
                        TryGetViewHouseUrl(result, out viewUrl);
                        ItemPostStop(HousePostStatus.Create(true, viewUrl));
                        return;
                    }
                    else
                    {
                        TryGetError(result, out serverErrorMessage);
                    }
                    #endregion
            }

            // Reached when page one shows an alert or page two lacks the success text; FormError
            // is used when no alert text was found.
            PostNext(string.IsNullOrEmpty(serverErrorMessage) ? StringResource.FormError : serverErrorMessage);
        }

        private bool TryGetViewHouseUrl(string html, out string url)
        {
            url = string.Empty;
            try
            {
                // Takes the href that follows the text "您的信息"; exceptions are logged and yield an
                // empty url.
                CrawlHelper.TrySubString(html, "您的信息<a href=\"", "\"", ref url);
            }
            catch (Exception ex)
            {
                LogManager.Error(ex.ToString());
            }
            return !string.IsNullOrEmpty(url);
        }

        private bool TryGetLoginError(string html, out string error)
        {
            error = string.Empty;
            if (html.Contains("错误"))
            {
                error = "用户名或密码错误";
            }
            return !string.IsNullOrEmpty(error);
        }

        private bool TryGetError(string html, out string error)
        {
            error = string.Empty;

            // The page is searched for alert text only if it contains "<script" in any case; the
            // first "alert('...')" argument becomes the error.
            if (html.IndexOf("<script", StringComparison.InvariantCultureIgnoreCase) > -1)
            {
                CrawlHelper.TrySubString(html, "alert('", "'", ref error);
            }

            return !string.IsNullOrEmpty(error);
        }

        private void InitImage(){
            _hxText=string.Empty;
            _ImageDic=new Dictionary<string, string>();
        }

        private string _uploadImageUrl
        {
            get
            {
                // The query names hxText as the target position, which matches the
                // "hxText.value='...'" pattern parsed in TryUploadImage.
                return "http://"+domain+"/eldavexx/base.UploadExecuteAction.do?formname=form1&position=hxText&citypath=&imgpath=houseInfoImg&if_iframe=true&if_zoom=zoom&if_suncocn=&wmark=eldavex";
            }
        }

        public void UploadImage()
        {
            // A null queue uploads nothing; images are tried one by one, and a failed image does
            // not stop the rest.
            var queueImage = HouseHelper.Instance.ListToQueue(CurrentHouseData.AllImages);
            if (queueImage != null)
            {
                while (queueImage.Count > 0)
                {
                    TryUploadImage(queueImage.Dequeue());
                }
            }
        }

        /// <summary>
        /// Once 15 images are stored, it returns false without sending a request. The file goes in
        /// the "disfile" part with a "wmark" field. The returned relative path is made absolute
        /// with the current domain, and the first path is also kept in _hxText. Exceptions are
        /// logged and give false.
        /// </summary>
        private bool TryUploadImage(HouseImage houseImg)
        {
            try
            {
                if (_ImageDic.Count < 15)
                {
                    var fileds = new Dictionary<string, string>();
                    fileds.Add("wmark", "eldavex");
                    string result = UploadImage(houseImg, fileds, null, _uploadImageUrl, _uploadImageUrl, "disfile", "image/pjpeg");

                    string imagePath=string.Empty;
                    if(CrawlHelper.TrySubString(result,"hxText.value='","'",ref imagePath)){
                        if (string.IsNullOrEmpty(_hxText))
                        {
                            _hxText = imagePath;
                        }
                        _ImageDic.Add(string.Format("http://" + domain + "{0}",imagePath),houseImg.Title);

                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                LogManager.Error(ex.ToString());
            }
            return false;
        }
    }
}
