/*
 * Hosts an embedded web browser that shows either a company-site partner page or a chosen site's
 * house list. Initial sets the partner type and the URL, optionally replaces the title and tip
 * texts, and can navigate at once. Nav marks its target as allowed so the Navigating handler lets
 * it through. Any other navigation, and any new-window link, is offered to
 * ShowHouseViewDetailHandler together with CurUrl, and the handler can cancel it. Each instance
 * adds itself to the static OpenLists when constructed and removes itself when disposed. UI
 * changes are run on pnlMain's thread.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Web;
using System.Windows.Forms;
using HouseCommon;

namespace HouseClient
{
    /// <summary>
    /// 公司网站上的房源页：同城合作、客源管理、已出租房源、共享房源
    /// </summary>
    public enum HousePartnerType
    {
        /// <summary>
        /// Keys of PartnerPages. GetPartnerUrl looks up this table when url is empty, so a value
        /// without an entry there would throw.
        /// </summary>
        Coohouse,
        CustomerManage,
        LiveMySelf,
        ShareHouse
    }

    public enum TransModeType
    {
        Normal
    }

    /// <summary>
    /// 列表页里点开一个链接：cancel 为 true 时列表页自己不打开它
    /// </summary>
    public delegate void ShowHouseViewDetail(string parentUrl, string url, ref bool cancel);

    /// <summary>
    /// 放在主窗口选项卡里的网页列表（pnlMain 移到选项卡中）：公司网站的房源页，或所选网站的房源列表（CurUrl）
    /// </summary>
    public class HouseListForm : Form
    {
        /// <summary>
        /// 公司网站上各类房源页的地址（相对 StringResource.ServerHost）
        /// </summary>
        public static readonly Dictionary<HousePartnerType, string> PartnerPages = new Dictionary<HousePartnerType, string>
        {
            { HousePartnerType.Coohouse, "partner/coohouse.aspx" },
            { HousePartnerType.CustomerManage, "partner/customer.aspx" },
            { HousePartnerType.LiveMySelf, "user/rentedhouse.aspx" },
            { HousePartnerType.ShareHouse, "user/sharehouse.aspx" },
        };

        /// <summary>
        /// 打开着的列表（HouseViewForm 按列表地址找到它所在的选项卡）
        /// </summary>
        internal static readonly List<HouseListForm> OpenLists = new List<HouseListForm>();

        /// <summary>
        /// These four fields hold at most one blink at a time. A non-null _bgTimer means a blink is
        /// running and the original color still has to be restored.
        /// </summary>
        private Timer _bgTimer;
        private Control _bgControl;
        private Color _bgColor;
        private Color _bgOldColor;
        /// <summary>
        /// Set by Nav just before it navigates. The Navigating handler lets that URL through
        /// without consulting ShowHouseViewDetailHandler and then clears the field.
        /// </summary>
        private string _allowUrl;

        public HouseListForm()
        {
            InitializeComponent();
            // The form registers itself here and Dispose removes it, so OpenLists holds only lists
            // that have not been disposed.
            OpenLists.Add(this);
        }

        public WebBrowser Browser
        {
            get { return this.webBrowser; }
        }

        /// <summary>
        /// 列表的地址，也是主窗口里这个选项卡的键
        /// </summary>
        public string CurUrl { get; set; }

        public HousePartnerType PartnerType { get; private set; }

        public TransModeType TransMode { get; private set; }

        public ShowHouseViewDetail ShowHouseViewDetailHandler { get; set; }

        /// <summary>
        /// 公司网站的房源页，带当前用户，立即打开
        /// </summary>
        public void Initial(HousePartnerType type, bool isNav)
        {
            // An empty url makes GetPartnerUrl fall back to the partner page, and a null title or
            // tip leaves the current text unchanged.
            Initial(type, isNav, string.Empty, null, null, TransModeType.Normal);
        }

        /// <summary>
        /// url 为空时用该类房源页的地址；title 为选项卡上方的标题，tip 为闪烁提示的文字（为 null 时不变）
        /// </summary>
        public void Initial(HousePartnerType type, bool isNav, string url, string title, string tip, TransModeType transMode)
        {
            PartnerType = type;
            TransMode = transMode;
            // CurUrl is set before any navigation, so Nav() and both browser handlers see the
            // address that includes the user parameters.
            CurUrl = GetPartnerUrl(type, url);
            InvokeUI(() =>
            {
                if (title != null)
                {
                    this.Text = title;
                }
                if (tip != null)
                {
                    this.lblTip.Text = tip;
                }
            });
            if (isNav)
            {
                Nav();
            }
        }

        /// <summary>
        /// 公司网站上的房源页地址（url 为空时为该类的页面），加上当前用户
        /// </summary>
        public static string GetPartnerUrl(HousePartnerType type, string url)
        {
            if (string.IsNullOrEmpty(url))
            {
                url = StringResource.ServerHost + PartnerPages[type];
            }
            // The separator depends on whether a query string is already present: "a.aspx" becomes
            // "a.aspx?username=…&password=…", while "a.aspx?id=3" gets "&username=…". Both values
            // are URL-encoded, and HouseGlobal.CurrentUser must be set here.
            return url + (url.Contains("?") ? "&" : "?") + "username=" + HttpUtility.UrlEncode(HouseGlobal.CurrentUser.UserName)
                   + "&password=" + HttpUtility.UrlEncode(HouseGlobal.CurrentUser.Password);
        }

        public void Nav()
        {
            Nav(CurUrl);
        }

        /// <summary>
        /// 在这个列表里打开 url（不再交给 ShowHouseViewDetailHandler）
        /// </summary>
        public void Nav(string url)
        {
            // A null or empty URL is ignored, so calling Nav() before Initial has set CurUrl does
            // nothing.
            if (string.IsNullOrEmpty(url))
            {
                return;
            }
            InvokeUI(() =>
            {
                // Set before Navigate so that the Navigating event raised for this navigation
                // finds the matching URL.
                _allowUrl = url;
                this.webBrowser.Navigate(url);
            });
        }

        public void SetTipVisible(bool visible)
        {
            InvokeUI(() => this.pnlTip.Visible = visible);
        }

        /// <summary>
        /// control 的背景色在原色和 color 之间闪烁
        /// </summary>
        public void StartChangeBgColor(Control control, Color color)
        {
            // Any earlier blink is stopped first, which restores that control's color, so only one
            // control blinks at a time.
            StopChangeBgColor();
            _bgControl = control;
            _bgColor = color;
            // The color at start is remembered. Each 500 ms tick switches between it and color,
            // and StopChangeBgColor puts it back.
            _bgOldColor = control.BackColor;
            _bgTimer = new Timer();
            _bgTimer.Interval = 500;
            _bgTimer.Tick += (s, e) => _bgControl.BackColor = _bgControl.BackColor == _bgColor ? _bgOldColor : _bgColor;
            _bgTimer.Start();
        }

        public void StopChangeBgColor()
        {
            // Does nothing when no blink is running. Otherwise it disposes the timer and restores
            // the remembered color.
            if (_bgTimer != null)
            {
                _bgTimer.Stop();
                _bgTimer.Dispose();
                _bgTimer = null;
                _bgControl.BackColor = _bgOldColor;
            }
        }

        private void webBrowser_Navigating(object sender, WebBrowserNavigatingEventArgs e)
        {
            string url = e.Url.ToString();
            // The allowed URL, a missing handler, or about:blank navigate normally, and _allowUrl
            // is cleared on this path. Example: after Nav("x"), navigating to "x" passes, and a
            // later click to "y" goes to the handler with CurUrl.
            if (url == _allowUrl || ShowHouseViewDetailHandler == null || url == "about:blank")
            {
                _allowUrl = null;
                return;
            }
            bool cancel = false;
            // The handler decides what happens. If it leaves cancel false, the browser opens the
            // link itself.
            ShowHouseViewDetailHandler(CurUrl, url, ref cancel);
            e.Cancel = cancel;
        }

        private void webBrowser_NewWindow(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // 新窗口里打开的链接也交给列表处理
            string url = this.webBrowser.StatusText;
            if (ShowHouseViewDetailHandler != null && Uri.IsWellFormedUriString(url, UriKind.Absolute))
            {
                bool cancel = false;
                ShowHouseViewDetailHandler(CurUrl, url, ref cancel);
                e.Cancel = cancel;
            }
        }

        private void InvokeUI(Action action)
        {
            // Runs the action synchronously on the thread that created pnlMain, so callers on
            // other threads block until it has finished.
            if (this.pnlMain.InvokeRequired)
            {
                this.pnlMain.Invoke(action);
            }
            else
            {
                action();
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Unregisters the form from OpenLists and stops any blink, restoring the control's
                // color, before the base class disposes the controls.
                OpenLists.Remove(this);
                StopChangeBgColor();
            }
            base.Dispose(disposing);
        }

        #region 窗体设计器生成的代码

        private void InitializeComponent()
        {
            this.pnlMain = new System.Windows.Forms.Panel();
            this.webBrowser = new System.Windows.Forms.WebBrowser();
            this.pnlTip = new System.Windows.Forms.Panel();
            this.lblTip = new System.Windows.Forms.Label();
            this.pnlMain.SuspendLayout();
            this.pnlTip.SuspendLayout();
            this.SuspendLayout();
            //
            // pnlMain
            //
            this.pnlMain.Controls.Add(this.webBrowser);
            this.pnlMain.Controls.Add(this.pnlTip);
            this.pnlMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlMain.Location = new System.Drawing.Point(0, 0);
            this.pnlMain.Name = "pnlMain";
            this.pnlMain.Size = new System.Drawing.Size(800, 560);
            this.pnlMain.TabIndex = 0;
            //
            // webBrowser
            //
            this.webBrowser.Dock = System.Windows.Forms.DockStyle.Fill;
            this.webBrowser.Name = "webBrowser";
            this.webBrowser.ScriptErrorsSuppressed = true;
            this.webBrowser.TabIndex = 1;
            this.webBrowser.Navigating += new System.Windows.Forms.WebBrowserNavigatingEventHandler(this.webBrowser_Navigating);
            this.webBrowser.NewWindow += new System.ComponentModel.CancelEventHandler(this.webBrowser_NewWindow);
            //
            // pnlTip
            //
            this.pnlTip.Controls.Add(this.lblTip);
            this.pnlTip.Dock = System.Windows.Forms.DockStyle.Top;
            this.pnlTip.Name = "pnlTip";
            this.pnlTip.Size = new System.Drawing.Size(800, 24);
            this.pnlTip.TabIndex = 0;
            //
            // lblTip
            //
            this.lblTip.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lblTip.Name = "lblTip";
            this.lblTip.Text = "点击列表中的房源打开详细页面，在详细页面上点“获取房源”即可加入房源库";
            this.lblTip.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            //
            // HouseListForm
            //
            this.ClientSize = new System.Drawing.Size(800, 560);
            this.Controls.Add(this.pnlMain);
            this.Name = "HouseListForm";
            this.Text = "房源列表";
            this.pnlTip.ResumeLayout(false);
            this.pnlMain.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.Panel pnlMain;
        private System.Windows.Forms.WebBrowser webBrowser;
        private System.Windows.Forms.Panel pnlTip;
        /// <summary>
        /// Unlike the other controls, lblTip is public, so callers can change the tip text
        /// directly.
        /// </summary>
        public System.Windows.Forms.Label lblTip;

        #endregion
    }

    /// <summary>
    /// 主窗口里列表选项卡的 Tag：列表窗体和它打开的网站列表
    /// </summary>
    public class HouseListStatusObject
    {
        /// <summary>
        /// Pairs the list form with the site list it opened. Both values are fixed at construction.
        /// </summary>
        public HouseListStatusObject(HouseListForm form, HouseListUrl url)
        {
            CurrentForm = form;
            CurrentUrl = url;
        }

        public HouseListForm CurrentForm { get; private set; }

        public HouseListUrl CurrentUrl { get; private set; }
    }
}
