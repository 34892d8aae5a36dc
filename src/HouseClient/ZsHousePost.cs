/*
 * Posts one sale or rent listing through the site's member forms, using one PostHelper session for
 * every request. LoginProc must run first. It submits the credentials, follows the script
 * redirect, and turns sellUrl and rentUrl into absolute URLs that CheckLogin and PostHouseData
 * then use. PostHouseData loads the listing form into curPage and has GetAreaInfo fill the estate
 * fields, finding the estate by name or creating it. It then fills each table row by its label,
 * adds fields for the uploaded photos and floor plan, and saves. Each path ends in LoginCallback,
 * ItemPostStop or PostNext.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.IO;
using System.Timers;
using System.Web;
using Newtonsoft.Json;
using Openlab.Utils;
using Openlab.Utils.Html;
using Openlab.Utils.Extension;

namespace HouseClient
{
	/// <summary>
	/// 中山房地产资讯网
	/// </summary>
	public class ZsHousePost : HousePostBase
	{
		private string loginUrl = "http://zj.zshouse.com/login/login.php";
		/// <summary>
		/// Parsed form shared between methods: LoginProc sets it to the login form and
		/// PostHouseData replaces it with the listing form, so GetAreaInfo, which writes the estate
		/// fields into it, must run only after that replacement.
		/// </summary>
		private HousePostWebPage curPage = null;
		private string Tag = "ZsHousePost.";
		/// <summary>
		/// Relative paths until a successful login resolves both against the login URL; CheckLogin
		/// and PostHouseData request them as they stand.
		/// </summary>
		private string sellUrl = "/member/houseSale.php";
		private string rentUrl = "/member/houseRent.php";

		/// <summary>
		/// Pages are read and forms are posted with the gb2312 encoding handed to the base class.
		/// </summary>
		public ZsHousePost()
			: base(System.Text.Encoding.GetEncoding("gb2312"))
		{

		}

		protected override void LoginProc()
		{
			string htmlText = this.PostHelper.DownloadString(loginUrl);
			CurUrl = loginUrl;
			if (!string.IsNullOrEmpty(htmlText))
			{
				curPage = HousePostWebPage.Create(htmlText);
				string url = GetContextUrl(CurUrl, curPage.Form.GetAttributeString("action", string.Empty));
				curPage.SetValue("username", CurrentSiteUser.UserName);
				curPage.SetValue("passwd", CurrentSiteUser.Password);
				this.PostHelper.PostForm(url, CurUrl, curPage, null, ref htmlText);
				if (!string.IsNullOrEmpty(htmlText))
				{
                    string redirectUrl = null;
                    // Success is recognised only by a script redirect in the reply; the redirect
                    // target is requested before the member paths are resolved.
                    if (CrawlHelper.TrySubString(htmlText, "document.location=\"", "\"", ref redirectUrl))
					{
						this.PostHelper.DownloadString(redirectUrl, CurUrl);
						sellUrl = GetContextUrl(CurUrl, sellUrl);
						rentUrl = GetContextUrl(CurUrl, rentUrl);
						LoginCallback(true, string.Empty);
					}
					else
					{
						// On failure the text of the first li element with class login_check
						// becomes the message, otherwise the generic login error is used.
						HtmlDocument doc = HtmlDocument.Create(htmlText);
						string errmsg = StringResource.LoginErrorUser;
                        foreach (HtmlElement ele in doc.GetElementsByTagName("li"))
						{
							if (ele.CssClass == "login_check")
							{
								errmsg = ele.Text;
								break;
							}
						}
						LoginCallback(false, errmsg);
					}

				}
				else
				{
					LoginCallback(false, "请确认网络连接是否正确，并且检查服务是否打开");
				}
			}
			else
			{
				LoginCallback(false, "请确认网络连接是否正确，并且检查服务是否打开");
			}
		}

		public override bool CheckLogin()
		{
			// The session counts as logged in when the sale form page still contains the
			// house-type label.
			return CheckLogin(sellUrl, "房屋类型：");
		}

		protected override void PostHouseData()
		{
			string url = this.CurrentHouseData.DataType == HouseDataType.Sell ? sellUrl : rentUrl;
			this.CurUrl = url;
			string htmlText = this.PostHelper.DownloadString(url, url);

			if (!string.IsNullOrEmpty(htmlText))
			{
				// Without this label the member was not given the form, and the else branch below
				// builds the message.
				if (htmlText.Contains("房屋类型："))
				{
					curPage = HousePostWebPage.Create(htmlText);

					//计算地区ID 同一个城市多个地区
					if (GetAreaInfo())
					{
                        foreach (HtmlElement tr in curPage.Form.GetElementsByTagName("tr"))
						{
							// Rows are matched by their label text after removing spaces and
							// non-breaking spaces, so spacing inside labels does not matter; the
							// first matching label wins, and each branch indexes the row's
							// controls by position.
							string tdcontext = tr.Text;
							if (!string.IsNullOrEmpty(tdcontext))
							{
								tdcontext = tdcontext.Replace(" ", "").Replace("\u00A0", "");
								if (tdcontext.Contains("房屋类型："))
								{
									List<HtmlElement> eles = tr.GetElementsByTagName("input");
									curPage.SelectedRadioByParentText(eles[0], CurrentHouseData.SubTypeName, 1);
 
								}
								else if (tdcontext.Contains("权："))
								{
									List<HtmlElement> eles = tr.GetElementsByTagName("select");
									curPage.SetSelectByText(eles[0], "商品房", 3);
								}
								else if (tdcontext.Contains("楼层："))
								{
									List<HtmlElement> eles = tr.GetElementsByTagName("input");
									// The first input takes the listing's own floor and the second
									// the total floor count.
									curPage.SetFieldValue(eles[0], CurrentHouseData.HouseFloor.ProFloor.ToString());
									curPage.SetFieldValue(eles[1], CurrentHouseData.HouseFloor.FloorNum.ToString());
								}
								else if (tdcontext.Contains("户型："))
								{
									List<HtmlElement> eles = tr.GetElementsByTagName("select");
									// The four selects are matched by option value in the order
									// RoomCount, OfficeCount, ToiletCount, BalconyCount.
									curPage.SetSelectByValue(eles[0], CurrentHouseData.HouseType.RoomCount.ToString(), -1);
									curPage.SetSelectByValue(eles[1], CurrentHouseData.HouseType.OfficeCount.ToString(), -1);
									curPage.SetSelectByValue(eles[2], CurrentHouseData.HouseType.ToiletCount.ToString(), -1);
									curPage.SetSelectByValue(eles[3], CurrentHouseData.HouseType.BalconyCount.ToString(), -1);
								}
								else if (tdcontext.Contains("售价：") || tdcontext.Contains("租金："))
								{
									List<HtmlElement> eles = tr.GetElementsByTagName("input");
									curPage.SetFieldValue(eles[0], CurrentHouseData.Price.ToString());
								}
								else if (tdcontext.Contains("面积："))
								{
									List<HtmlElement> eles = tr.GetElementsByTagName("input");
									curPage.SetFieldValue(eles[0], CurrentHouseData.BuildArea.ToString());
								}
								else if (tdcontext.Contains("装修情况："))
								{
									List<HtmlElement> eles = tr.GetElementsByTagName("input");
									curPage.SelectedRadioByParentText(eles[0], CurrentHouseData.ShortFitmentType, 1);
								}
								else if (tdcontext.Contains("房源标题："))
								{
									List<HtmlElement> eles = tr.GetElementsByTagName("input");
									// The title is cut by CrawlHelper.SubString to a length of 20
									// before it is set.
									curPage.SetFieldValue(eles[0], CrawlHelper.SubString(CurrentHouseData.Title,20));
								}
								else if (tdcontext.Contains("房源描述："))
								{
									List<HtmlElement> eles = tr.GetElementsByTagName("input");
									curPage.SetFieldValue(eles[0], CurrentHouseData.CustomerContent);
								}
								else if (tdcontext.Contains("房龄："))
								{
									List<HtmlElement> eles = tr.GetElementsByTagName("select");
									curPage.SetFieldValue(eles[0], CurrentHouseData.HouseAge.ToString());
								}
								else if (tdcontext.Contains("朝向："))
								{
									List<HtmlElement> eles = tr.GetElementsByTagName("input");
									curPage.SelectedRadioByParentText(eles[0], CurrentHouseData.HouseOri, 1);
								}
								else if (tdcontext.Contains("房源特色："))
								{
									List<HtmlElement> eles = tr.GetElementsByTagName("input");
									// This row always gets the same single fixed checkbox label,
									// whatever the listing data holds.
									List<string> features = new List<string>(new string[] { "交通便利" });
									curPage.SelectedCheckboxByParentText(eles[0], features);
								}
								else if (tdcontext.Contains("房源配套："))
								{
									List<HtmlElement> eles = tr.GetElementsByTagName("input");
									// The facilities row is taken from RentData.HouseHave for both
									// sale and rent listings.
									curPage.SelectedCheckboxByParentText(eles[0], this.CurrentHouseData.RentData.HouseHave);
								}

							}
						}
 
						//图片地址
						if (CurrentHouseData.Images.Count > 0 || HouseUserHelper.DefaultImage != null)
						{
							List<HouseImage> previews = new List<HouseImage>();
							if (CurrentHouseData.Images.Count > 0)
							{
								previews.AddRange(CurrentHouseData.Images.GetRange(0, this.CurrentHouseData.Images.Count));
							}
							else
							{
								previews.Add(HouseUserHelper.DefaultImage);
							}
							string uploadUrl = this.CurrentHouseData.DataType == HouseDataType.Sell ? "/upload_new.php?to=house|sell" : "/upload_new.php?to=house|rent";
							uploadUrl = GetContextUrl(CurUrl, uploadUrl);
							Dictionary<string, string> headers = new Dictionary<string, string>();
                            headers["User-Agent"] = "Shockwave Flash";
							foreach (HouseImage img in previews)
							{
								Dictionary<string, string> formFields = new Dictionary<string, string>();
								formFields["Filename"] = Path.GetFileName(img.LocalImage);
								// Ticks followed by a random three-digit number, for example ticks
								// 500 and 123 give "500123".
								formFields["filename"] = DateTime.Now.Ticks.ToString() + _ran.Next(100, 999).ToString();
								formFields["Upload"] = "Submit Query";
								string previewUrl = base.UploadImage(img, formFields, headers, uploadUrl, CurUrl, "Filedata", "application/octet-stream");
								if (!string.IsNullOrEmpty(previewUrl))
								{
									try
									{
										//http://www.zsfdc.org/uploadfile/house/201205/30/1338348330427_2499.jpg
										int start = previewUrl.LastIndexOf("house/");
										if (start > -1)
										{
											previewUrl = previewUrl.Substring(start);
										}
										// The thumbnail name inserts "_thumb" before the
										// extension: "house/b/1.jpg" becomes
										// "house/b/1_thumb.jpg". The three array fields are added
										// together so their entries stay aligned per image.
										int index = previewUrl.LastIndexOf(".");
										string pathWithoutExtension = previewUrl.Substring(0, index);
										curPage.AddField(new TextField("house_picture_url[]", previewUrl));
										curPage.AddField(new TextField("house_picture_desc[]", img.Title));
										curPage.AddField(new TextField("house_picture_thumb[]", pathWithoutExtension + "_thumb" + previewUrl.Substring(index)));
									}
									catch (Exception ex)
									{
										LogManager.Error(Tag + "PostHouseData:", ex);
									}
								}
							}
						}

						//户型图
						if ((CurrentHouseData.HouseTypeImages != null) && (CurrentHouseData.HouseTypeImages.Count > 0))
						{
							// Floor plans go to their own endpoint with no extra fields or
							// headers, and the upload URL itself serves as referer.
							string uploadUrl = GetContextUrl(CurUrl, "/upload.php?action=doupload&to=uploadHouseDrawing|borough|drawing");
							List<HouseImage> previews = CurrentHouseData.HouseTypeImages.GetRange(0, CurrentHouseData.HouseTypeImages.Count);
							foreach (HouseImage img in previews)
							{
								string previewUrl = base.UploadImage(img, null, null, uploadUrl, uploadUrl, "uploadfile", "image/pjpeg");
								if (!string.IsNullOrEmpty(previewUrl))
								{
									// Only a reply that contains the success word and a quoted
									// path sets house_drawing.
									if (previewUrl.Contains("成功"))
									{ //成功 uploadHouseDrawing('uploadfile/houseDrawing/201205/30/1338376118765.jpg')
										string drawingPath = null;
                                        if (CrawlHelper.TrySubString(previewUrl, "uploadHouseDrawing('", "'", ref drawingPath))
										{
											curPage.SetValue("house_drawing", drawingPath);
										}
									}
									// The loop stops at the first non-empty reply, successful or
									// not, so at most one floor plan is uploaded.
									break;
								}
							}
						}

						string postUrl = GetContextUrl(CurUrl, this.CurrentHouseData.DataType == HouseDataType.Sell ? "/member/houseSale.php?action=save" : "/member/houseRent.php?action=save");
						this.PostHelper.PostForm(postUrl, CurUrl, curPage, null, ref htmlText);

						if (!string.IsNullOrEmpty(htmlText))
						{
							if (htmlText.Contains("成功"))
							{
								string link = null;
								// The redirect target comes from the script in the reply; when
								// there is none, the sale or rent management page is used.
								CrawlHelper.TrySubString(htmlText, ".location=\"", "\"", ref link);
								if (string.IsNullOrEmpty(link))
								{
									link = this.CurrentHouseData.DataType == HouseDataType.Sell ? "manageSale.php" : "manageRent.php";
								}
								link = GetContextUrl(CurUrl, link);
								htmlText = this.PostHelper.DownloadString(link, CurUrl);
								this.CurUrl = link;
								if (!string.IsNullOrEmpty(htmlText))
								{
									// Takes the form at index 2 of the management page; the first
									// link there ending in digits plus ".html" is taken as the new
									// listing's link.
									string formHtml = HousePostWebPage.GetFormHtmlByIndex(htmlText, 2);
									HtmlDocument doc = HtmlDocument.Create(formHtml);
									Regex regex = new Regex(@"\d+\.html");
									string houseUrl = null;
                                    foreach (HtmlElement ele in doc.GetElementsByTagName("a"))
                                    {
										string href = ele.GetAttributeString("href", string.Empty);
										if (!string.IsNullOrEmpty(href) && regex.IsMatch(href))
										{
											houseUrl =  GetContextUrl(CurUrl, href);
											break;
										}
									}

									
									string id=null;
                                    // The id is the text after the first "-" up to the next ".",
                                    // for example "x/sale-42.html" gives "42".
                                    CrawlHelper.TrySubString(houseUrl, "-", ".", ref id);
									ItemPostStop(HousePostStatus.Create(true, houseUrl, id) );
								}
								else
								{
									base.PostNext("发布成功，但获取地址出错");
								}
							}
							else
							{
                                string msg = null;
                                // The failure message is the site's alert text when present,
                                // otherwise the generic form error.
                                if (!CrawlHelper.TrySubString(htmlText, "alert(\"", "\"", ref msg))
								{
									msg = StringResource.FormError;
								}
								base.PostNext(msg);
							}
						}
						else
						{
							base.PostNext("请确认网络连接是否正确，并且检查服务是否打开");
						}
					}
					else
					{
						base.PostNext(StringResource.AreaError);
					}
				}
				else
				{
					// The page has no listing form; the message is the alert text if any, else the
					// not-yet-approved notice when the page says so, else the generic form error.
					LogManager.Error(Tag + "PostHouseData:" + htmlText);
					string msg = null;
                    if (!CrawlHelper.TrySubString(htmlText, "alert(\"", "\"", ref msg))
					{
						if (htmlText.Contains("未通过审核"))
						{
							msg = "您好，您的账号尚未通[中山房地产资讯网]，请耐心等候或联系[中山房地产资讯网]";
						}
						else
						{
							msg = StringResource.FormError;
						}
					}
					base.PostNext(msg);
				}
			}
			else
			{
				base.PostNext("请确认网络连接是否正确，并且检查服务是否打开");
			}
		}

		private bool GetAreaInfo()
		{
			bool ret = false;
			// The lookup is by AreaName, and a random value makes each request URL differ; the
			// reply is newline-separated lines of "name|id".
			string url = GetContextUrl(CurUrl, 
                "/member/ajax.php?action=getBoroughList&q=" + CurrentHouseData.AreaName + "&limit=150&timestamp=" + _ran.Next().ToString());
			string htmlText = this.PostHelper.DownloadString(url);

			if (!string.IsNullOrEmpty(htmlText))
			{	//选择存在的地区
				string[] lines = htmlText.Split('\n');
				// A reply whose first line is "name|id" counts as a match, and then that
				// line's name and id are used.
				if (lines[0].Contains("|"))
				{
					string[] estate = lines[0].Split('|');
						
					curPage.SetValue("borough_name", estate[0]);
					curPage.SetValue("borough_id", estate[1]);
					ret = true;
				}
			}

			if (!ret)
			{	//新增地区
				// When no estate is found, the add-estate dialog is loaded and filled with the
				// name, the city area chosen by Wymc text, and the address.
				htmlText = this.PostHelper.DownloadString(GetContextUrl(CurUrl,
					"/member/addBorough.php?height=240&width=400&modal=true&rnd=" + _ran.Next()));

				if (!string.IsNullOrEmpty(htmlText))
				{
					HousePostWebPage webpage = HousePostWebPage.Create(htmlText);

					webpage.SetValue("addBoroughName", CurrentHouseData.AreaName);
					webpage.SetSelectByText(webpage.GetFieldByName("addBoroughCityarea").Ele, CurrentHouseData.Wymc, -1);
					webpage.SetValue("addBoroughAddr", CurrentHouseData.Address);

					this.PostHelper.PostForm(GetContextUrl(CurUrl, "/member/ajax.php?action=saveBorough"), webpage, ref htmlText);
					if (!string.IsNullOrEmpty(htmlText))
					{
						// The save reply is accepted only when it has exactly two '|' parts; the
						// first part is the new id, and the name comes from AreaName.
						string[] array = htmlText.Split('|');
						if (array.Length == 2)
						{
							curPage.SetValue("borough_name", CurrentHouseData.AreaName);
							curPage.SetValue("borough_id", array[0]);
							ret = true;
						}
					}
				}
			}

			return ret;
		}

	}
}
