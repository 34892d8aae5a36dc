using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using HouseCommon;
using HousePostBaseManager;
using Openlab.Utils.Html;
using HtmlDocument = Openlab.Utils.Html.HtmlDocument;
using HtmlElement = Openlab.Utils.Html.HtmlElement;

namespace HouseClient.WebInfoImport
{
    /// <summary>
    /// 从网站的房源网页（“标题：内容”的各项、h1 标题、图片）读出一条房源，交给主窗口下载图片并存入房源库。
    /// 出售、出租各有一个子类（Sell.SellHouseImport、Rent.RentHouseImport），区别在交易类型和价格的标题
    /// </summary>
    public abstract class WebInfoImportBase
    {
        /// <summary>
        /// 下载房源图片并存入房源库（房源、网站键名、完成时的回调），主窗口设置
        /// </summary>
        public static Action<HouseData, string, Action<HouseData>> DownloadImgAndSaveDBHandler;

        /// <summary>
        /// DownloadImgAndSaveDBHandler 在这个控件的线程上执行
        /// </summary>
        public static Control DownloadImgAndSaveDBHandlerControl;

        public abstract HouseDataType DataType { get; }

        /// <summary>
        /// 价格一项的标题（含其中一个即是）
        /// </summary>
        protected abstract string[] PriceTitles { get; }

        /// <summary>
        /// 交易类型对应的导入类
        /// </summary>
        public static WebInfoImportBase Create(HouseDataType type)
        {
            return type == HouseDataType.Rent ? (WebInfoImportBase)new Rent.RentHouseImport() : new Sell.SellHouseImport();
        }

        /// <summary>
        /// 从网页 doc（地址 url，网站 websiteKey）读出房源
        /// </summary>
        public HouseData Import(HtmlDocument doc, string url, string websiteKey)
        {
            HouseData data = new HouseData();
            data.DataType = DataType;
            data.UserId = HouseGlobal.CurrentUser.UserId;
            data.CreateTime = DateTime.Now;
            data.UpdateTime = data.CreateTime;
            data.CurrentUrl = url;
            data.RootPath = websiteKey;
            Match id = Regex.Match(url, @"(\d+)\D*$");
            data.Id = websiteKey + (id.Success ? id.Groups[1].Value : string.Empty);
            List<HtmlElement> h1 = doc.GetElementsByTagName("h1");
            List<HtmlElement> title = doc.GetElementsByTagName("title");
            data.Title = (h1.Count > 0 ? h1[0].Text : title.Count > 0 ? title[0].Text : string.Empty).Trim();
            HashSet<string> done = new HashSet<string>();
            foreach (string tag in new[] { "li", "td", "dd", "p", "span" })
            {
                foreach (HtmlElement element in doc.GetElementsByTagName(tag))
                {
                    string text = element.Text.Trim();
                    if (text.Length < 100 && text.IndexOfAny(new[] { '：', ':' }) > 0)
                    {
                        SetItem(data, HouseData.GetTitle(text), HouseData.GetInfo(text), done);
                    }
                }
            }
            foreach (HtmlElement img in doc.GetElementsByTagName("img"))
            {
                string src = img.GetAttributeString("src", string.Empty);
                if (!string.IsNullOrEmpty(src))
                {
                    data.Images.Add(new HouseImage { Image = new Uri(new Uri(url), src).ToString(), ImageType = HouseImageEnum.RoomImage });
                }
            }
            return data;
        }

        /// <summary>
        /// 一项“标题：内容”；同一项只取第一次出现的
        /// </summary>
        private void SetItem(HouseData data, string title, string info, HashSet<string> done)
        {
            string key = Array.Find(PriceTitles, t => title.Contains(t)) != null ? "价格"
                         : Array.Find(new[] { "面积", "户型", "楼层", "小区", "区域", "地址", "朝向", "装修", "年代", "联系人", "电话", "描述" }, t => title.Contains(t));
            if (key == null || !done.Add(key))
            {
                return;
            }
            switch (key)
            {
                case "价格": data.Price = data.GetPrice(info); break;
                case "面积": data.BuildArea = data.GetAreaSize(info); break;
                case "户型": data.HouseType = new HouseType(info); break;
                case "楼层": data.GetFloor(info); break;
                case "小区": data.CommName = info; break;
                case "区域": data.AreaName = info; break;
                case "地址": data.Address = info; break;
                case "朝向": data.HouseOri = info; break;
                case "装修": data.FitmentType = info; break;
                case "年代": data.HouseAge = data.GetHouseYear(info); break;
                case "联系人": data.CustomerData.Customer = info; break;
                case "电话": data.CustomerData.CustomerTel = info; break;
                case "描述": data.Content = info; break;
            }
        }

        /// <summary>
        /// 交给主窗口下载图片、存入房源库；完成后调用 callback
        /// </summary>
        public static void Save(HouseData data, string websiteKey, Action<HouseData> callback)
        {
            DownloadImgAndSaveDBHandlerControl.Invoke(DownloadImgAndSaveDBHandler, data, websiteKey, callback);
        }
    }

    /// <summary>
    /// 可导入房源的网站：发房引擎能登录的网站（以其已登录的会话取网页，见 PostHouseDataManager 的代理）
    /// </summary>
    public static class WebInfoImportGlobal
    {
        public static bool ContainsWebsit(string siteKeyName)
        {
            return !string.IsNullOrEmpty(siteKeyName) && CreateManager.PostClasses.ContainsKey(siteKeyName);
        }

        /// <summary>
        /// 网站列表中可导入的网站
        /// </summary>
        public static List<PostWebSite> Websites
        {
            get { return PostWebSiteManager.Instance.WebSiteList.FindAll(s => ContainsWebsit(s.SiteKeyName)); }
        }
    }
}

namespace HouseClient.WebInfoImport.Sell
{
    public class SellHouseImport : WebInfoImportBase
    {
        public override HouseDataType DataType
        {
            get { return HouseDataType.Sell; }
        }

        protected override string[] PriceTitles
        {
            get { return new[] { "售价", "总价", "价格" }; }
        }
    }
}

namespace HouseClient.WebInfoImport.Rent
{
    public class RentHouseImport : WebInfoImportBase
    {
        public override HouseDataType DataType
        {
            get { return HouseDataType.Rent; }
        }

        protected override string[] PriceTitles
        {
            get { return new[] { "租金", "价格" }; }
        }
    }
}

// MainForm.GridRows.cs imports this namespace (using WebInfoImport;) and uses nothing from it.
namespace WebInfoImport { }
