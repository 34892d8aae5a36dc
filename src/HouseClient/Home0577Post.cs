/*
 * Automates a house-listing admin site. It logs in with the current site user, fills the listing
 * creation form from the current house data, uploads images and submits the form, and it also
 * deletes and refreshes listings by id. Login and posting share one form object, curPage, and one
 * pending callback, InputImageCodeCallbackHandler. When a code is needed the flow stops at
 * UserInputImageCode and resumes in InputImageCodeCallback, which goes to SubmitLogin before login
 * and to SubmitPost after it. PostHouseData first queries the estate lookup to pick a create URL,
 * then WriteForm rebuilds curPage from that page and SubmitPost sends it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using HousePostCommon;
using HouseCommon;
using Openlab.Utils.Html;

namespace HouseClient
{
	/// <summary>
	/// 房源帮
	/// </summary>
	public class Home0577Post : HousePostBase
	{		
		/// <summary>
		/// Serves as the login page, as the referer for login requests, and as the URL that
		/// GetCookie passes to FindCookie when looking up existing cookies.
		/// </summary>
		string loginUrl = "http://admin.0577home.net/login.html";
		string Tag = "Home0577Post.";
		
		/// <summary>
		/// LoginProc replaces this form and so does every WriteForm call; SubmitLogin and
		/// SubmitPost read it, so each submit posts whatever form the most recent builder left
		/// here.
		/// </summary>
		HousePostWebPage curPage = null;
		
		// 发布个人出售房源
		string sellUrl = "http://admin.0577home.net/house/create.html?hasEstate=1";
		
		// 发布个人出租房源
		string rentUrl = "http://admin.0577home.net/house/create.html?hasEstate=0";
		
		/// <summary>
		/// Set by WriteForm when the form has a mobile-code row. It makes ReGetImageCode request a
		/// new SMS instead of an image, and makes SubmitPost write the code to House[mobileCode].
		/// </summary>
		bool isSmsCode = false;
		bool isHaveCode = false;
		
		public Home0577Post() : base(Encoding.UTF8)
		{
		}
		
		Dictionary<string, string> _dictAreaList = new Dictionary<string, string>();
		
		/// <summary>
		/// "1" when the estate lookup found a match; PostHouseData then loads sellUrl
		/// (hasEstate=1), otherwise rentUrl (hasEstate=0).
		/// </summary>
		string hasEstate = "0";
		
		/// <summary>
		/// Matched entry from the estate lookup JSON; WriteForm reads its "id", "value",
		/// "regional_id" and "street_id" keys. Null means no match, and WriteForm then falls back
		/// to names and text selection.
		/// </summary>
		Hashtable areaHashTable = null;
		
		/// <summary>
		/// Loads the login page, stores its cookies and fills in the credentials. If the form has a
		/// verify-code field, the user is prompted and login continues in InputImageCodeCallback;
		/// otherwise it is submitted straight away with no code.
		/// </summary>
		protected override void LoginProc()
		{
			var body = PostHelper.DownloadString(loginUrl, loginUrl);
			GetCookie();
			
			curPage = HousePostWebPage.Create(body);
			
			curPage.SetValue("LoginForm[username]", CurrentSiteUser.UserName);
			curPage.SetValue("LoginForm[password]", CurrentSiteUser.Password);
			var imgField = curPage.GetFieldByName("LoginForm[verifyCode]");
			if (imgField != null)
			{
				UserInputImageCode(new InputImageCodeArgs(this, ReGetImageCode(), "请输入登录验证码"));
			}
			else
			{
				SubmitLogin(string.Empty);
			}
		}
		
		/// <summary>
		/// In SMS mode it posts an empty form to getMobileCode so the site sends a new message, and
		/// returns null because there is no image. Otherwise it fetches a captcha and appends the
		/// current Ticks so each request URL differs.
		/// </summary>
		public override Image ReGetImageCode()
		{
			if (isSmsCode)
			{
				// 重新获取短信验证码
				var url = GetContextUrl(CurUrl, "/house/getMobileCode.html");
				string sms = null;
				PostHelper.PostForm(url, CurUrl, new HousePostWebPage(), null, ref sms);
				return null;
			}
			else
			{
				var imgUrl = "http://admin.0577home.net/default/captcha.html?v=" +  DateTime.Now.Ticks.ToString();
				// The posting form uses the captcha under /house, while login uses the one under
				// /default.
				if(_isLogin)
				{
					imgUrl = "http://admin.0577home.net/house/captcha.html?v=" +  DateTime.Now.Ticks.ToString();
				}
				
				Image image = null;
				// A failed first download is retried once; if the second attempt also throws, the
				// exception reaches the caller.
				try
				{
					image = PostHelper.GetImage(imgUrl, imgUrl, null);
				}
				catch
				{
					image = PostHelper.GetImage(imgUrl, imgUrl, null);
				}
				
				// 此验证码大小无法显示
				var img = new Bitmap(image.Width, image.Height);
				// Draws the captcha onto a white bitmap of the same size. The downloaded image is
				// disposed in finally, so only this copy is returned and the caller owns it.
				var g = Graphics.FromImage(img);
				try
				{
					g.FillRectangle(Brushes.White, 0, 0, img.Width, img.Height);
					g.DrawImage(image, 0, 0);
				}
				finally
				{
					if (g != null)
						g.Dispose();
					image.Dispose();
				}
				return img;
			}
		}
		
		public override void ReGetImageCode(Action<Image> callback)
		{
			// Runs synchronously: the image is fetched before the callback is invoked.
			callback(ReGetImageCode());
		}
		
		public override void InputImageCodeCallback(string imageCode, Action<bool, string> callback)
		{
			// Stored so that SubmitLogin or SubmitPost can report whether the code was accepted;
			// _isLogin decides which of the two receives the code.
			InputImageCodeCallbackHandler = callback;
			
			if (!_isLogin)
			{
				SubmitLogin(imageCode);
			}
			else
			{
				SubmitPost(imageCode);
			}
		}
		
		void SubmitLogin(string imgCode)
		{
			// With an empty code the verify field keeps its downloaded value, which is the case
			// used when the form has no captcha.
			if (!string.IsNullOrEmpty(imgCode))
			{
				curPage.SetValue("LoginForm[verifyCode]", imgCode);
			}
			
			// The form's action is resolved against loginUrl, so relative actions work.
			var url = curPage.Form.GetAttributeString("action", string.Empty);
			url = GetContextUrl(loginUrl, url);
			
			string body = null;
			PostHelper.PostForm(url, loginUrl, curPage, null, ref body);
			
			if (!string.IsNullOrEmpty(body))
			{
				// Login success is detected only by the welcome-back text appearing in the
				// response.
				if (body.Contains("欢迎回来:"))
				{
					GetCookie();
					
					// The prompt is told true before the follow-up requests and then cleared, so
					// it cannot be answered twice.
					if (InputImageCodeCallbackHandler != null)
					{
						InputImageCodeCallbackHandler(true, string.Empty);
						InputImageCodeCallbackHandler = null;
					}
					
					HtmlDocument doc = HtmlDocument.Create(body);
					foreach (HtmlElement item in doc.GetElementsByTagName("script"))
					{
						var src = item.GetAttributeString("src", string.Empty);
						if (src.Contains("http://"))
						{
							PostHelper.DownloadString(src, loginUrl);
						}
					}
					
					PostHelper.DownloadString("http://admin.0577home.net/", loginUrl);
					
					GetCookie();
					
					// When mobile checking is on, the base-info page must contain MobileNo;
					// otherwise login is reported as failed with CheckMobileInfo and no template
					// cookie is set.
					if(IsCheckMobileNo)
					{
						// 读取基本信息的页面
						body = PostHelper.DownloadString("http://admin.0577home.net/default/base.html");
						if(!body.Contains(MobileNo))
						{
							LoginCallback(false, string.Format(StringResource.CheckMobileInfo, WebSite.SiteName));
							return;
						}
					}
					
					// Adds a think_template cookie with the value "default" for the site-wide
					// domain before success is reported.
					PostHelper.SetCookie(new Cookie("think_template", "default", "/", ".0577home.net"));
					
					LoginCallback(true, string.Empty);
				}
				else
				{
					//用户名密码错误，请重新输入
					var msg = GetErrorMsg(body, "SubmitLogin:");
					// An error that mentions the verification code only reports false to the
					// prompt so the user can try again; LoginCallback is not called, and login
					// waits for the next code.
					if (msg.Contains("验证码") && InputImageCodeCallbackHandler != null)
					{
						InputImageCodeCallbackHandler(false, msg);
						InputImageCodeCallbackHandler = null;
					}
					else
					{
						// Other errors close any open prompt with true first, then report login
						// failure with the extracted message.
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
				// An empty response is treated as a network or service failure.
				if (InputImageCodeCallbackHandler != null)
				{
					InputImageCodeCallbackHandler(true, string.Empty);
					InputImageCodeCallbackHandler = null;
				}
				
				LoginCallback(false, "请确认网络连接是否正确，并且检查服务是否打开");
			}
		}
		
		/// <summary>
		/// Tries sources in order: a substring inside an errorMessage div; then the first div whose
		/// class contains errorMessage or errorSummary, preferring the text of its first li; then
		/// alert('...'); then alert("..."). If all of these are empty, it logs Tag, the caller's
		/// tag and the whole body, and returns StringResource.FormError.
		/// </summary>
		string GetErrorMsg(string body, string tag)
		{
			string errorMsg = null;
			
			if (string.IsNullOrEmpty(errorMsg))
			{
				CrawlHelper.TrySubString(body, "<div class=\"errorMessage\">", "</div>", ref errorMsg);
			}
			
			if (string.IsNullOrEmpty(errorMsg))
			{
				HtmlDocument doc = HtmlDocument.Create(body);
				foreach (HtmlElement item in doc.GetElementsByTagName("div"))
				{
					var css = item.CssClass;
					if (CrawlHelper.ContainsString("errorMessage", css) || CrawlHelper.ContainsString("errorSummary", css))
					{
						errorMsg = item.Text.Trim();
						
						var li_tags = item.GetElementsByTagName("li");
						if (li_tags.Count > 0)
						{
							errorMsg = li_tags[0].Text.Trim();
						}
						break;
					}
				}
			}
			
			if (string.IsNullOrEmpty(errorMsg))
			{
				CrawlHelper.TrySubString(body, "alert('", "'", ref errorMsg);
			}
			
			if (string.IsNullOrEmpty(errorMsg))
			{
				CrawlHelper.TrySubString(body, "alert(\"", "\"", ref errorMsg);
			}
			
			if (string.IsNullOrEmpty(errorMsg))
			{
				LogManager.Error(Tag + tag + body);
				errorMsg = StringResource.FormError;
			}
			return errorMsg;
		}
		
		/// <summary>
		/// Matches on a name suffix and sets only the first field found. For example, "[price]"
		/// would match "House[price]".
		/// </summary>
		void SetFieldValue(string name, string value)
		{
			foreach (var item in curPage.Fields)
			{
				if (item.FieldName.EndsWith(name))
				{
					item.FieldValue = value;
					break;
				}
			}
		}
		
		void GetCookie()
		{
			// Parses the Set-Cookie header of the last response for its host. Each cookie either
			// updates the value of an existing cookie found for loginUrl or is added with path "/"
			// on the site-wide domain.
			var cookies = PostHelper.GetCookiesFromReponseHeadEx(PostHelper.BrowseModel.Response.Headers["Set-Cookie"],
			                                                     PostHelper.BrowseModel.Response.ResponseUri.Host);
			// 增加Cookie
			foreach (Cookie item in cookies)
			{
				var foundCookie = PostHelper.FindCookie(loginUrl, item.Name);
				if (foundCookie == null)
				{
					PostHelper.SetCookie(new Cookie(item.Name, item.Value, "/", ".0577home.net"));
				}
				else
				{
					foundCookie.Value = item.Value;
				}
			}
		}
		
		public override bool CheckLogin()
		{
			// Counts as logged in when the sell create page contains the property-type label.
			return CheckLogin(sellUrl, "物业类型");
		}
		
		///<summary>
		///设置单选按钮
		///</summary>
		void SetRadioListValue(HtmlElement hiddenInput, HtmlElement radio)
		{
			// Looks up the radio's group by name and takes the value of its checked member, or ""
			// if none is checked. It then replaces the group with two text fields, the first empty
			// and the second holding that value, so the form posts the name twice.
			string sName = curPage.GetFieldByHtmlElement(radio).FieldName;
			string sValue = "";
			var radios = curPage.GetFieldsByName(sName);
			foreach(var item in radios)
			{
				if(item.Checked == true)
				{
					sValue = item.FieldValue;
					break;
				}
			}
			curPage.Remove(sName);
			curPage.AddField(new TextField(sName, ""));
			curPage.AddField(new TextField(sName, sValue));
		}
		
		private void WriteForm(string body)
		{
			// Both flags are reset because each rebuilt form decides again whether it needs an SMS
			// code.
			isSmsCode = false;
			isHaveCode = false;
			
			// The listing form is the form at index 1 of the page, not the first form.
			var html = HousePostWebPage.GetFormHtmlByIndex(body, 1);
			curPage = HousePostWebPage.Create(html);
			
			foreach (HtmlElement item in curPage.Form.GetElementsByTagName("div"))
			{
				var cssClass = item.GetAttributeString("class", "");
				if (cssClass != "row")
				{
					continue;
				}
				
				// Spaces and non-breaking spaces are removed so that labels match the keyword
				// checks below.
				var text = item.Text.Replace(" ", "").Replace("\u00A0", "");
				if (!string.IsNullOrEmpty(text))
				{
					// Rows are matched by label text in this else-if order, so a label containing
					// several keywords takes only the first branch that matches; the template row
					// is left unchanged.
					if (text.Contains("房源模板"))
					{
						continue;
					}
					else if (text.Contains("物业类型"))
					{
						// "普通住宅" is mapped to "二手". The radio is chosen by its following text,
						// starting the search from the fourth input of the row.
						var input_tags = item.GetElementsByTagName("input");
						var sType = CurrentHouseData.SubTypeName;
						if (sType == "普通住宅")
							sType = "二手";
						curPage.SelectRadioByNextText(input_tags[3], sType);
						SetRadioListValue(input_tags[0], input_tags[3]);
					}
					else if (text.Contains("名称"))
					{
						var input_tags = item.GetElementsByTagName("input");
						// A matched estate posts its id and its canonical name. Without a match,
						// the area name is passed through SubString with a limit of 12.
						if (areaHashTable != null)
							curPage.SetValue("House[estate_id]", areaHashTable["id"].ToString()); //传Id值
						
						if (areaHashTable == null)
						{
							curPage.SetValue("House[houseName]", CrawlHelper.SubString(CurrentHouseData.AreaName, 12));
						}
						else
						{
							curPage.SetValue("House[houseName]", areaHashTable["value"].ToString());
						}
					}
					else if (text.Contains("地址*"))
					{
						var input_tags = item.GetElementsByTagName("input");
						curPage.SetFieldValue(input_tags[0], CurrentHouseData.Address);
					}
					else if (text.Contains("土地性质"))
					{
						var select_tags = item.GetElementsByTagName("select");
						curPage.SetSelectByText(select_tags[0], "国有出让");
					}
					else if (text.Contains("区域*"))
					{
						var select_tags = item.GetElementsByTagName("select");
						// A matched estate supplies the region and street ids directly. Otherwise
						// the region is selected by the Wymc text, the chosen value is posted to
						// dynamicStreet, and the first non-empty option value in the reply becomes
						// the street id.
						if (areaHashTable != null)
						{
							curPage.SetSelectByValue(select_tags[0], areaHashTable["regional_id"].ToString());
							curPage.SetValue("House[street_id]", areaHashTable["street_id"].ToString());
						}
						else
						{
							curPage.SetSelectByText(select_tags[0], CurrentHouseData.Wymc);
							
							var regional = curPage.GetFieldByHtmlElement(select_tags[0]).FieldValue;
							
							var url = "http://admin.0577home.net/house/dynamicStreet.html";
							var body1 = string.Empty;
							
							// 设置街道  area_id
							var form = new HousePostWebPage();
							form.SetValue("regional", regional);
							form.SetValue("selectedValue", "0");
							PostHelper.PostForm(url, CurUrl, form, null, ref body1);
							body1 = body1.Replace("<option value=\"\"></option>", "");
							
							string value = "";
							CrawlHelper.TrySubString(body1, "value=\"", "\"", ref value);
							
							curPage.SetValue("House[street_id]", value);
						}
					}
					else if (text.Contains("自定义编号"))
					{
						var input_tags = item.GetElementsByTagName("input");
						curPage.SetFieldValue(input_tags[0], CurrentHouseData.UserDefineCode);
					}
					
					else if (text.Contains("交易类型*"))
					{
						var input_tags = item.GetElementsByTagName("input");
						string sType = string.Empty;
						// Sell data gives "出售", or "求购" for a wanted listing; any other data type
						// gives "出租", or "求租" for a wanted listing.
						if (CurrentHouseData.DataType == HouseDataType.Sell)
						{
							if (CurrentHouseData.SubTypeName == "求购")
								sType = "求购";
							else
								sType = "出售";
						}
						else
						{
							if (CurrentHouseData.SubTypeName == "求购")
								sType = "求租";
							else
								sType = "出租";
						}
						curPage.SelectRadioByNextText(input_tags[1], sType);
						SetRadioListValue(input_tags[0], input_tags[1]);
					}
					else if (text.Contains("租赁方式"))
					{
						var input_tags = item.GetElementsByTagName("input");
						// Fills two radio groups in this row: the rent type, and the restriction
						// starting at the fifth input.
						curPage.SelectRadioByNextText(input_tags[0], CurrentHouseData.RentData.RentTypeString);
						SetRadioListValue(input_tags[0], input_tags[1]);
						
						curPage.SelectRadioByNextText(input_tags[4], CurrentHouseData.RentData.Restrict);
						SetRadioListValue(input_tags[3], input_tags[4]);
						
					}
					else if (text.Contains("面积*"))
					{
						var input_tags = item.GetElementsByTagName("input");
						curPage.SetFieldValue(input_tags[0], CurrentHouseData.BuildArea.ToString());
					}
					else if (text.Contains("单价"))
					{
						var input_tags = item.GetElementsByTagName("input");
						try{
							// Price appears to be in units of 10,000, since it is multiplied by
							// 10000 before dividing by area; price 150 and area 100 give 15000,
							// truncated to int. Any exception is swallowed and the field keeps its
							// downloaded value.
							var price = CurrentHouseData.Price * 10000 / CurrentHouseData.BuildArea;
							curPage.SetFieldValue(input_tags[0], ((int)price).ToString());
						}catch{}
						
					}
					
					else if (text.Contains("总价") || text.Contains("租价"))
					{
						var input_tags = item.GetElementsByTagName("input");
						// This is reached only for rows whose label did not already match "单价"
						// above; the price is posted unchanged.
						curPage.SetFieldValue(input_tags[0], CurrentHouseData.Price.ToString());
					}
					else if (text.Contains("朝向"))
					{
						var input_tags = item.GetElementsByTagName("input");
						curPage.SetFieldValue(input_tags[0], CurrentHouseData.ShortHouseOri);
					}
					else if (text.Contains("房型"))
					{
						var select_tags = item.GetElementsByTagName("select");
						var houseType = CurrentHouseData.HouseType;
						curPage.SetSelectByText(select_tags[0], houseType.RoomCount.ToString());
						curPage.SetSelectByText(select_tags[1], houseType.OfficeCount.ToString());
						curPage.SetSelectByText(select_tags[2], houseType.ToiletCount.ToString());
					}
					else if (text.Contains("所属小学"))
					{
						var select_tags = item.GetElementsByTagName("select");
						if (!string.IsNullOrEmpty(CurrentHouseData.School))
						{
							curPage.SetSelectByText(select_tags[0], CurrentHouseData.School);
						}
					}
					else if (text.Contains("所属中学"))
					{
						var select_tags = item.GetElementsByTagName("select");
						if (!string.IsNullOrEmpty(CurrentHouseData.MiddleSchool))
						{
							curPage.SetSelectByText(select_tags[0], CurrentHouseData.MiddleSchool);
						}
					}
					else if (text.Contains("装修情况"))
					{
						var input_tags = item.GetElementsByTagName("input");
						var sType = "一般";
						// Maps the short fitment code to a radio label; an unknown code keeps
						// "一般".
						switch(CurrentHouseData.ShortGanjiFitmentType)
						{
							case "毛":
								sType = "无装修";
								break;
							case "简":
								sType = "一般";
								break;
							case "中":
								sType = "中档";
								break;
							case "精":
								sType = "高档";
								break;
							case "豪":
								sType = "豪华";
								break;
						}
						curPage.SelectRadioByNextText(input_tags[1], sType);
						SetRadioListValue(input_tags[0], input_tags[1]);
					}
					else if (text.Contains("家具清单"))
					{
						var input_tags = item.GetElementsByTagName("input");
						curPage.SetFieldValue(input_tags[0],
						                      string.Join(",", CurrentHouseData.RentData.HouseHave.ToArray()));
					}
					else if (text.Contains("描述标题") || text.Contains("广告语"))
					{
						var input_tags = item.GetElementsByTagName("input");
						// Guarded because some matching rows have no input.
						if (input_tags.Count > 0)
							curPage.SetFieldValue(input_tags[0], CurrentHouseData.Title);
					}
					else if (text.Contains("手机验证码"))
					{
						// The code itself is entered later: SubmitPost writes it to
						// House[mobileCode].
						isHaveCode = true;
						isSmsCode = true;
					}
					else if (text.Contains("描述") || text.Contains("详细介绍"))
					{
						// The title branch comes earlier because "描述标题" also contains "描述". The
						// content posted here has some words removed first.
						var textarea_tags = item.GetElementsByTagName("textarea");
						if (textarea_tags.Count > 0)
						{
							//设置详细信息(Content)
							curPage.SetFieldValue(textarea_tags[0], Content.Replace("return", string.Empty)
							                      .Replace("select", string.Empty)
							                      .Replace("横河", string.Empty)
							                      .Replace("专做", string.Empty));
						}
					}
					else if (text.Contains("楼层"))
					{
						var input_tags = item.GetElementsByTagName("input");
						// The last two inputs receive the floor and the total number of floors.
						// Their ratio picks the zone: below 0.3 is low, below 0.7 is middle,
						// otherwise high; floor 5 of 18 gives 0.28, which is low. Float division
						// does not throw, so a total of 0 falls through to high.
						curPage.SetFieldValue(input_tags[input_tags.Count - 2],
						                      CurrentHouseData.HouseFloor.ProFloor.ToString());
						curPage.SetFieldValue(input_tags[input_tags.Count - 1],
						                      CurrentHouseData.HouseFloor.FloorNum.ToString());	
						
						string value = string.Empty;
						var floorRatio = (float)CurrentHouseData.HouseFloor.ProFloor / (float)CurrentHouseData.HouseFloor.FloorNum;
						if(floorRatio < 0.3f)
						{
							value = "低区";
						}
						else if(floorRatio < 0.7f)
						{
							value = "中区";
						}
						else
						{
							value = "高区";
						}
						curPage.SelectRadioByNextText(input_tags[1], value);
						SetRadioListValue(input_tags[0], input_tags[1]);
					}
				}
			}
			
			// House[hidden] is rebuilt as an empty field, and a later line adds "0", so both
			// values are posted; the three image-type fields are cleared.
			curPage.Remove("House[hidden]");
			curPage.AddField(new TextField("House[hidden]", ""));
			
			curPage.SetValue("ImageType_1[]", string.Empty);
			curPage.SetValue("ImageType_2[]", string.Empty);
			curPage.SetValue("ImageType_3[]", string.Empty);
			
			curPage.AddField(new TextField("House[hidden]", "0"));
			
			curPage.SetValue("House[furniture]", CurrentHouseData.RentData.HouseHaveString);
			
			// Only pages with a floor-plan section upload images. parent_id and the PHP session id
			// are read from the page script, and at most the first 15 images are sent.
			if (body.Contains("房源户型图"))
			{
				var parent_id = string.Empty;
				CrawlHelper.TrySubString(body, "'parent_id':", ",'", ref parent_id);
				
				string sessionId = string.Empty;
				CrawlHelper.TrySubString(body, "PHPSESSID':'", "'", ref sessionId);
				
				List<HouseImage> images = CurrentHouseData.AllImages;
				
				// 上传图片
				if (images.Count > 15)
				{
					images = images.GetRange(0, 15);
				}
				
				var uploadUrl = "http://admin.0577home.net/house/imageUpload.html";
				foreach (HouseImage img in images)
				{
					var image_type = "";
					// Floor plans are sent as type "2", rooms as "1" and others as "3"; any other
					// image type is sent as an empty string.
					if (img.ImageType == HouseImageEnum.Huxing)
						image_type = "2";
					else if (img.ImageType == HouseImageEnum.Room)
						image_type = "1";
					else if (img.ImageType == HouseImageEnum.Other)
						image_type = "3";
					// 以PHP后台传值为主
					var formValues = new Dictionary<string, string>();
					formValues.Add("Filename", System.IO.Path.GetFileName(img.LocalImage));
					formValues["Upload"] = "Submit Query";
					formValues["parent_id"] = parent_id;
					formValues["image_type"] = image_type;
					formValues["PHPSESSID"] = sessionId;
					formValues["image_type"] = image_type;
					
					UploadImage(img, formValues, null, uploadUrl, CurUrl, "Filedata", "application/octet-stream");
				}
				
			}
		}
		
		/// <summary>
		/// Limits the blocked-keyword resubmission in SubmitPost to one attempt per post.
		/// </summary>
		bool isRePost = false;
		
		/// <summary>
		/// The last code submitted. It is kept across posts, so a later form with a verify field is
		/// submitted with this code instead of prompting.
		/// </summary>
		string oldImageCode = null;
		/// <summary>
		/// Only incremented here, so this instance re-logs in automatically at most five times in
		/// total.
		/// </summary>
		int autoLoginCount = 0;
		
		protected override void PostHouseData()
		{
			// 1.获取物业类型请求(dynamicEstate)
			// 2.根据物业类型请求(dynamicEstate)
			// 3.根据最终物业类型请求发布页面(create)
			
			isRePost = false;
			hasEstate = "0";
			areaHashTable = null;
			// The area name is URL-escaped, and the X-Requested-With header asks for the lookup's
			// JSON reply.
			var areaQueryUrl = "http://admin.0577home.net/house/dynamicEstate.html?term=" + Uri.EscapeDataString(CurrentHouseData.AreaName);

			var headers = new Dictionary<string, string>();
			headers["X-Requested-With"] = "XMLHttpRequest";
			
			string areaQueryBody = string.Empty;
			string ajaxJson = null;
			PostHelper.DownloadString(areaQueryUrl, CurUrl, headers, out ajaxJson, out areaQueryBody);
			
			if (!string.IsNullOrEmpty(ajaxJson))
			{
				try
				{
					// An entry whose value equals the area name is preferred; otherwise the first
					// entry is used. A decode failure is swallowed and leaves no match.
					var areaList = (ArrayList)JSON.JsonDecode(ajaxJson);
					
					// 优先搜寻相同的页面
					foreach (var item in areaList)
					{
						var area = item as Hashtable;
						if (area != null && CrawlHelper.EqualsString(area["value"].ToString(), CurrentHouseData.AreaName))
						{
							areaHashTable = area;
							hasEstate = "1";
							break;
						}
					}
					
					if (areaHashTable == null)
					{
						// 只有匹配相关的查询语句
						foreach (var item in areaList)
						{
							var area = item as Hashtable;
							if (area != null)
							{
								areaHashTable = area;
								hasEstate = "1";
								break;
							}
						}
					}
				}catch{}
			}
			
			if (hasEstate == "1")
				CurUrl = sellUrl;
			else
				CurUrl = rentUrl;
			
			var body = PostHelper.DownloadString(CurUrl, CurUrl);
			// On the simple-version page it switches version and reloads the create page.
			if(body.Contains("当前是简单版后台"))
			{
				PostHelper.DownloadString("http://admin.0577home.net/house/changeVersion.html", CurUrl);
				body = PostHelper.DownloadString(CurUrl, CurUrl);
			}
			
			//有些比较特殊的语句
			if (body.Contains("物业类型"))
			{
				// The notice page is requested before and after WriteForm, and its responses are
				// discarded.
				PostHelper.DownloadString("http://admin.0577home.net/notice/readOne.html");
				
				WriteForm(body);
				
				PostHelper.DownloadString("http://admin.0577home.net/notice/readOne.html");
				
				var imgField = curPage.GetFieldByName("House[verifyCode]");
				// Prompts for a captcha only when the form has one and no code is remembered. Next
				// it prompts for an SMS code, and otherwise it submits with the remembered code,
				// which is null on the first post.
				if (imgField != null && string.IsNullOrEmpty(oldImageCode))
				{
					UserInputImageCode(new InputImageCodeArgs(this, ReGetImageCode(), "请输入发布验证码"));
				}
				else
				{
					if (isSmsCode)
					{
						UserInputImageCode(new InputImageCodeArgs(this, ReGetImageCode(), "请输入手机验证码"));
					}
					else
					{
						SubmitPost(oldImageCode);
					}
				}
			}
			else
			{
				var errMsg = GetErrorMsg(body, "PostHouseData:");
				// When the reply is the login page, LoginCallback is replaced so that a successful
				// re-login restarts this post and a failed one moves on through PostNext.
				if (autoLoginCount < 5 && body.Contains("用户登陆"))
				{
					autoLoginCount++;
					
					LoginCallback = (bool isLogin, string msg) => {
						if (isLogin)
						{
							PostHouseData();		
						}
						else
						{
							PostNext(msg);
						}
					};
					
					LoginProc();
				}
				else
				{
					PostNext(errMsg);
				}
			}
		}
		
		void SubmitPost(string imgCode)
		{
			if (!string.IsNullOrEmpty(imgCode))
			{
				// The same user input fills either the SMS field or the captcha field, depending
				// on the current form.
				if (isSmsCode)
				{
					curPage.SetValue("House[mobileCode]", imgCode);
				}
				else
				{
					curPage.SetValue("House[verifyCode]", imgCode);
				}
			}
			
			oldImageCode = imgCode;
			
			// The submit button name depends on which create URL is in use: yt2 for hasEstate=1,
			// yt0 otherwise.
			if (HouseHelper.Instance.GetUrlParamByName(CurUrl, "hasEstate") == "1")
			{
				curPage.SetValue("yt2", "发布");
			}
			else
			{
				curPage.SetValue("yt0", "发布");
			}
			
			PostHelper.DownloadString("http://admin.0577home.net/notice/readOne.html");
			
			var url = curPage.Form.GetAttributeString("action", string.Empty);
			url = GetContextUrl(CurUrl, url);
			
			// Keep-alive is turned on for this multipart submit only and turned off afterwards.
			PostHelper.BrowseModel.KeepAlive = true;
			string body = null;
			PostHelper.UploadImages(url, CurUrl, curPage, null, ref body);
			PostHelper.BrowseModel.KeepAlive = false;
			if (!string.IsNullOrEmpty(body))
			{
				//完成发布成功
				//跳转到个人登录首页
				if (body.Contains("发布成功") || PostHelper.Url.IndexOf("/house/index.html", StringComparison.InvariantCultureIgnoreCase) > -1)
				{
					if (InputImageCodeCallbackHandler != null)
					{
						InputImageCodeCallbackHandler(true, string.Empty);
						InputImageCodeCallbackHandler = null;
					}
					
					string outSiteDataRefId = string.Empty;
					// 没有返回url，搜寻房源列表页面的第1条图片房源
					var pageBody = PostHelper.DownloadString("http://admin.0577home.net/house/index.html");
					string dataRefId = null;
					var doc = HtmlDocument.Create(pageBody);
					foreach (HtmlElement link_tag in doc.GetElementsByTagName("a"))
					{
						var href = link_tag.GetAttributeString("href", string.Empty);
						if (href.Contains("/view_") && href.EndsWith(".html"))
						{
							outSiteDataRefId = GetContextUrl(CurUrl, link_tag.GetAttributeString("href", string.Empty));
							dataRefId = HouseIdHelper.Substring(outSiteDataRefId, '_', '.');
							break;
						}
					}
					
					ItemPostStop(HousePostStatus.Create(true, outSiteDataRefId, dataRefId));
				}
				else
				{
					var msg = GetErrorMsg(body, "PostHouseData 2:");
					if (msg.Contains("验证码") && InputImageCodeCallbackHandler != null)
					{
						// The form is rebuilt from the error page, which re-uploads images if that
						// section is present, before the user is asked for a new code.
						WriteForm(body);
						InputImageCodeCallbackHandler(false, msg);
						InputImageCodeCallbackHandler = null;
					}
					else if (msg.Contains("屏蔽的关键词") && !isRePost)
					{
						// 自动过滤
						isRePost = true;
						// Rebuilds the form, turns <br> and <p> into line breaks, drops </p>,
						// takes the inner text and removes some words. It then resubmits with an
						// empty code, which also clears oldImageCode.
						WriteForm(body);
						var reg = new Regex("<br>|<p>", RegexOptions.IgnoreCase);
						var content = reg.Replace(CurrentHouseData.Content, "\r\n");
						
						var reg1 = new Regex("</p>", RegexOptions.IgnoreCase);
						content = reg1.Replace(content, string.Empty);
						
						content = HouseHelper.Instance.GetInnerText(content).Trim().
							Replace("横河", string.Empty).
							Replace("服务", string.Empty).
							Replace("聚划算", string.Empty).
							Replace("北京", string.Empty);
						
						curPage.SetValue("HouseDetail[content]", content);
						SubmitPost(string.Empty);
					}
					else
					{
						// Any other error closes the prompt and moves on to the next item with the
						// message.
						if (InputImageCodeCallbackHandler != null)
						{
							InputImageCodeCallbackHandler(true, string.Empty);
							InputImageCodeCallbackHandler = null;
						}
						
						PostNext(msg);
					}
				}
			}
			else
			{
				if (InputImageCodeCallbackHandler != null)
				{
					InputImageCodeCallbackHandler(true, string.Empty);
					InputImageCodeCallbackHandler = null;
				}
				
				PostNext("请确认网络连接是否正确，并且检查服务是否打开");
			}
		}
		
		protected override void DeleteHouseData()
		{
			// Success reports "删除成功" as the status text instead of a URL.
			if (RemoteDeleteHouseData())
			{
				ItemPostStop(HousePostStatus.Create(true, "删除成功", string.Empty));
			}
			else
			{
				PostNext("删除失败");
			}
		}
		
		protected override bool RemoteDeleteHouseData()
		{
			// An empty id fails without sending any request.
			if(string.IsNullOrEmpty(CurDataRefId)) return false;
			
			var deleteUrl = "http://admin.0577home.net/house/delete.html?id=" + CurDataRefId;
			var body = PostHelper.DownloadString(deleteUrl);
			
			if(body != null && body.Contains("删除成功"))
			{
				return true;
			}
			return false;
		}
		
		protected override void RefreshHouseData()
		{
			// Success is detected by the refresh-success text. Otherwise the message is the text
			// of an alert('...') in the reply, or "刷新失败" when none is found.
			var refreshUrl = "http://admin.0577home.net/house/refresh.html?id=" + CurDataRefId + "&&ajax=my_house_list";
			var body = PostHelper.DownloadString(refreshUrl);
			
			if(body != null && body.Contains("刷新成功"))
			{
				ItemPostStop(HousePostStatus.Create(true, "刷新成功", string.Empty));
			}
			else
			{
				// alert('刷新成功')
				// alert('无信息可刷新')
				var msg = string.Empty;
				CrawlHelper.TrySubString(body , "alert('", "')", ref msg);
				
				if(msg == "")
					msg = "刷新失败";
				
				PostNext(msg);
			}
		}
		
	}
}
