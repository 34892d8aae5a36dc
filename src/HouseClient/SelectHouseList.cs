/*
 * Lets the user pick one listing page of a property website from HouseListSites.xml. Load parses
 * the file into HouseListUrl entries, each pointing at the HouseListWebSite of its site, and
 * GetLists filters them by sale or rent and by subtype. The dialog shows the filtered entries and
 * returns the choice through CurrentItem and IsSelected. SetRent and SubType must be set before
 * the dialog loads, because OnLoad reads them once.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Xml;
using HouseCommon;

namespace HouseClient
{
    /// <summary>
    /// 网站列表的类型：collect 为二手房（出售），Rent 为出租
    /// </summary>
    public enum WebSiteType
    {
        /// <summary>
        /// Matched against a List element's Type attribute ignoring case, so "rent" parses as Rent.
        /// </summary>
        collect,
        Rent
    }

    /// <summary>
    /// 可浏览房源列表的网站：EnName 为网站键名（AreaManager 的城市编码、从网页读房源的类都按它找），
    /// SellReg/RentReg 为该网站出售/出租详细页地址的正则，第 1 组为房源在网站上的编号
    /// </summary>
    public class HouseListWebSite
    {
        public string EnName { get; set; }
        public string Name { get; set; }
        public string SellReg { get; set; }
        public string RentReg { get; set; }

        /// <summary>
        /// url 是不是这个网站该类型房源的详细页；reg 为所用的正则
        /// </summary>
        public bool CheckIsRightUrl(string url, WebSiteType type, ref Regex reg)
        {
            // Uses RentReg for Rent and SellReg otherwise. An empty pattern or url returns false
            // and leaves reg alone. Otherwise reg gets a new case-insensitive Regex even when the
            // url does not match, and an invalid pattern throws.
            string pattern = type == WebSiteType.Rent ? RentReg : SellReg;
            if (string.IsNullOrEmpty(pattern) || string.IsNullOrEmpty(url))
            {
                return false;
            }
            reg = new Regex(pattern, RegexOptions.IgnoreCase);
            return reg.IsMatch(url);
        }
    }

    /// <summary>
    /// 网站上的一个房源列表；Url 中的 {0} 为网站对当前城市的编码（AreaManager.CheckSite）
    /// </summary>
    public class HouseListUrl
    {
        public HouseListWebSite WebSite { get; set; }
        public WebSiteType WebSiteType { get; set; }
        public string ListName { get; set; }
        public string Url { get; set; }
        /// <summary>
        /// 只对这一类房源显示；为 null 时对各类都显示
        /// </summary>
        public HouseDataSubType? SubType { get; set; }
    }

    /// <summary>
    /// 选择要浏览的网站房源列表。列表取自数据目录（CityManager.CurrentPath）下的 HouseListSites.xml（没有时取随程序发布的）：
    /// &lt;HouseList&gt;&lt;WebSite EnName="" Name="" SellReg="" RentReg=""&gt;&lt;List Type="collect|Rent" Name="" Url="" [SubType=""]/&gt;...
    /// </summary>
    public class SelectHouseList : BaseForm
    {
        public const string FileName = "HouseListSites.xml";

        private WebSiteType _type = WebSiteType.collect;
        /// <summary>
        /// Kept in list box order, so a selected index maps straight to an entry.
        /// </summary>
        private List<HouseListUrl> _shown = new List<HouseListUrl>();

        public SelectHouseList()
        {
            InitializeComponent();
        }

        public HouseDataSubType SubType { get; set; }

        public bool IsSelected { get; private set; }

        public HouseListUrl CurrentItem { get; private set; }

        /// <summary>
        /// 改为出租列表
        /// </summary>
        public void SetRent()
        {
            _type = WebSiteType.Rent;
        }

        /// <summary>
        /// HouseListSites.xml 里的全部列表（数据目录里没有时用随程序发布的），都没有时为空
        /// </summary>
        public static List<HouseListUrl> Load()
        {
            List<HouseListUrl> list = new List<HouseListUrl>();
            string file = CityManager.OrShipped(Path.Combine(CityManager.CurrentPath, FileName));
            if (!File.Exists(file))
            {
                return list;
            }
            XmlDocument doc = new XmlDocument();
            doc.Load(file);
            // Every List element becomes one entry that shares its parent's site object. Missing
            // attributes read as empty strings. An unknown Type or SubType makes Enum.Parse throw,
            // and a malformed file makes doc.Load throw; neither is caught here.
            foreach (XmlElement siteNode in doc.SelectNodes("/HouseList/WebSite"))
            {
                HouseListWebSite site = new HouseListWebSite
                {
                    EnName = siteNode.GetAttribute("EnName"),
                    Name = siteNode.GetAttribute("Name"),
                    SellReg = siteNode.GetAttribute("SellReg"),
                    RentReg = siteNode.GetAttribute("RentReg")
                };
                foreach (XmlElement listNode in siteNode.SelectNodes("List"))
                {
                    HouseListUrl item = new HouseListUrl
                    {
                        WebSite = site,
                        WebSiteType = (WebSiteType)Enum.Parse(typeof(WebSiteType), listNode.GetAttribute("Type"), true),
                        ListName = listNode.GetAttribute("Name"),
                        Url = listNode.GetAttribute("Url")
                    };
                    // Without a SubType attribute, the entry stays null and GetLists keeps it for
                    // every subtype.
                    if (listNode.HasAttribute("SubType"))
                    {
                        item.SubType = (HouseDataSubType)Enum.Parse(typeof(HouseDataSubType), listNode.GetAttribute("SubType"), true);
                    }
                    list.Add(item);
                }
            }
            return list;
        }

        /// <summary>
        /// 该类型（出售/出租）、该类房源可选的列表
        /// </summary>
        public static List<HouseListUrl> GetLists(WebSiteType type, HouseDataSubType subType)
        {
            // Rereads the file on each call. For subType X, entries with SubType X or none are
            // kept, and entries with any other SubType are dropped.
            return Load().FindAll(i => i.WebSiteType == type && (i.SubType == null || i.SubType == subType));
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            _shown = GetLists(_type, SubType);
            foreach (HouseListUrl item in _shown)
            {
                // Shows the site name, plus " - " and the list name when there is one.
                this.lstList.Items.Add(string.IsNullOrEmpty(item.ListName) ? item.WebSite.Name : item.WebSite.Name + " - " + item.ListName);
            }
            if (this.lstList.Items.Count > 0)
            {
                this.lstList.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Also handles a double click on the list. Close is called without setting DialogResult,
        /// so callers check IsSelected; on cancel IsSelected stays false and CurrentItem stays
        /// null.
        /// </summary>
        private void btnOK_Click(object sender, EventArgs e)
        {
            if (this.lstList.SelectedIndex < 0)
            {
                ShowInfo("请选择一个房源列表");
                return;
            }
            CurrentItem = _shown[this.lstList.SelectedIndex];
            IsSelected = true;
            this.Close();
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        #region 窗体设计器生成的代码

        private void InitializeComponent()
        {
            this.lstList = new System.Windows.Forms.ListBox();
            this.btnOK = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            //
            // lstList
            //
            this.lstList.Location = new System.Drawing.Point(12, 12);
            this.lstList.Name = "lstList";
            this.lstList.Size = new System.Drawing.Size(300, 225);
            this.lstList.TabIndex = 0;
            this.lstList.DoubleClick += new System.EventHandler(this.btnOK_Click);
            //
            // btnOK
            //
            this.btnOK.Location = new System.Drawing.Point(156, 246);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(75, 25);
            this.btnOK.TabIndex = 1;
            this.btnOK.Text = "确定";
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            //
            // btnCancel
            //
            this.btnCancel.Location = new System.Drawing.Point(237, 246);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 25);
            this.btnCancel.TabIndex = 2;
            this.btnCancel.Text = "取消";
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            //
            // SelectHouseList
            //
            this.ClientSize = new System.Drawing.Size(324, 283);
            this.Controls.Add(this.lstList);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.btnCancel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SelectHouseList";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "选择房源列表";
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.ListBox lstList;
        private System.Windows.Forms.Button btnOK;
        private System.Windows.Forms.Button btnCancel;

        #endregion
    }
}
