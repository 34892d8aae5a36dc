/*
 * A window or tab page with a web browser for a site's house detail page, opened next to the list
 * it came from. Show finds the list form whose browser sits inside a tab page. It reuses a tab
 * already showing the same url, or else moves the new form's main panel into a new tab, or opens a
 * standalone window. The button passes the form to a handler set from outside, and blinks in tab
 * mode to draw attention.
 */
using System;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using HouseCommon;

namespace HouseClient
{
    /// <summary>
    /// 网站房源的详细页，开在它所在列表的旁边（选项卡的 Tag 为这个窗体，窗体的 Tag 为列表的 HouseListStatusObject）；
    /// “获取房源”交给 GetHouseInfoFromBrowserHandler 从网页读出房源
    /// </summary>
    public class HouseViewForm : Form
    {
        /// <summary>
        /// 从详细页读房源（主窗口设置）
        /// </summary>
        public static Action<HouseViewForm> GetHouseInfoFromBrowserHandler;

        /// <summary>
        /// Blink timer; it is non-null only while blinking.
        /// </summary>
        private Timer _bgTimer;
        /// <summary>
        /// Tracks which of the two colors is currently showing.
        /// </summary>
        private bool _bgOn;

        public HouseViewForm()
        {
            InitializeComponent();
        }

        public WebBrowser Browser
        {
            get { return this.webBrowser; }
        }

        /// <summary>
        /// 详细页地址的正则，第 1 组为房源在网站上的编号
        /// </summary>
        public Regex CurrentReg { get; set; }

        public string CurUrl { get; private set; }

        /// <summary>
        /// 打开 item 所在网站的详细页 url。showMode 为 1 时开在列表 parentUrl 所在的选项卡组里，
        /// 否则（或找不到列表时）开成单独的窗口
        /// </summary>
        public static HouseViewForm Show(HouseListUrl item, string url, string parentUrl, string listName, int showMode)
        {
            // Only a list form at the parent url whose browser's grandparent is a TabPage counts.
            // Otherwise tab is null and the page opens in its own window.
            HouseListForm listForm = HouseListForm.OpenLists.Find(f => f.CurUrl == parentUrl && f.Browser.Parent != null && f.Browser.Parent.Parent is TabPage);
            TabPage listPage = listForm == null ? null : (TabPage)listForm.Browser.Parent.Parent;
            TabControl tab = listPage == null ? null : listPage.Parent as TabControl;
            if (showMode == 1 && tab != null)
            {
                // In tab mode, a tab that already shows the same url is selected and returned
                // instead of opening a new one.
                foreach (TabPage page in tab.TabPages)
                {
                    HouseViewForm opened = page.Tag as HouseViewForm;
                    if (opened != null && opened.CurUrl == url)
                    {
                        tab.SelectedTab = page;
                        return opened;
                    }
                }
            }
            HouseViewForm form = new HouseViewForm();
            Regex reg = null;
            // The website check fills reg by reference, and that becomes CurrentReg.
            item.WebSite.CheckIsRightUrl(url, item.WebSiteType, ref reg);
            form.CurrentReg = reg;
            form.CurUrl = url;
            // The list tab's HouseListStatusObject is reused when it has one; otherwise a new one
            // is built from the list form, which may be null, and the item.
            form.Tag = listPage != null && listPage.Tag is HouseListStatusObject ? listPage.Tag : new HouseListStatusObject(listForm, item);
            form.Text = "[" + listName + "]-详细";
            if (showMode == 1 && tab != null)
            {
                TabPage page = new TabPage(form.Text);
                // Only the main panel moves into the tab; the form itself is never shown. The
                // tab's Tag points back at the form so the lookup above can find it.
                page.Controls.Add(form.pnlMain);
                page.Tag = form;
                tab.TabPages.Add(page);
                tab.SelectedTab = page;
                form.StartChangeBgColor();
            }
            else
            {
                form.Show();
            }
            // Navigation starts after the form has been placed in either mode.
            form.webBrowser.Navigate(url);
            return form;
        }

        /// <summary>
        /// “获取房源”按钮闪烁提示
        /// </summary>
        public void StartChangeBgColor()
        {
            // Stopping first prevents two timers from toggling the color at the same time.
            StopChangeBgColor();
            _bgTimer = new Timer();
            _bgTimer.Interval = 500;
            _bgTimer.Tick += (s, e) =>
            {
                _bgOn = !_bgOn;
                // Every 500 ms the button switches between a highlight color and the normal
                // control color.
                this.btnGetHouse.BackColor = _bgOn ? HouseHelper.GetColor(0xffe396) : System.Drawing.SystemColors.Control;
            };
            _bgTimer.Start();
        }

        public void StopChangeBgColor()
        {
            if (_bgTimer != null)
            {
                _bgTimer.Stop();
                _bgTimer.Dispose();
                _bgTimer = null;
                // The button goes back to the normal color so it does not stay highlighted.
                this.btnGetHouse.BackColor = System.Drawing.SystemColors.Control;
            }
        }

        private void btnGetHouse_Click(object sender, EventArgs e)
        {
            // With no handler set, the click does nothing.
            if (GetHouseInfoFromBrowserHandler != null)
            {
                GetHouseInfoFromBrowserHandler(this);
            }
        }

        #region 窗体设计器生成的代码

        /// <summary>
        /// The main panel holds the browser and the top bar with the button. Show moves this panel
        /// into a tab in tab mode.
        /// </summary>
        private void InitializeComponent()
        {
            this.pnlMain = new System.Windows.Forms.Panel();
            this.webBrowser = new System.Windows.Forms.WebBrowser();
            this.pnlTop = new System.Windows.Forms.Panel();
            this.btnGetHouse = new System.Windows.Forms.Button();
            this.pnlMain.SuspendLayout();
            this.pnlTop.SuspendLayout();
            this.SuspendLayout();
            //
            // pnlMain
            //
            this.pnlMain.Controls.Add(this.webBrowser);
            this.pnlMain.Controls.Add(this.pnlTop);
            this.pnlMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlMain.Name = "pnlMain";
            this.pnlMain.Size = new System.Drawing.Size(800, 560);
            //
            // webBrowser
            //
            this.webBrowser.Dock = System.Windows.Forms.DockStyle.Fill;
            this.webBrowser.Name = "webBrowser";
            this.webBrowser.ScriptErrorsSuppressed = true;
            //
            // pnlTop
            //
            this.pnlTop.Controls.Add(this.btnGetHouse);
            this.pnlTop.Dock = System.Windows.Forms.DockStyle.Top;
            this.pnlTop.Name = "pnlTop";
            this.pnlTop.Size = new System.Drawing.Size(800, 30);
            //
            // btnGetHouse
            //
            this.btnGetHouse.Location = new System.Drawing.Point(4, 3);
            this.btnGetHouse.Name = "btnGetHouse";
            this.btnGetHouse.Size = new System.Drawing.Size(90, 24);
            this.btnGetHouse.Text = "获取房源";
            this.btnGetHouse.Click += new System.EventHandler(this.btnGetHouse_Click);
            //
            // HouseViewForm
            //
            this.ClientSize = new System.Drawing.Size(800, 560);
            this.Controls.Add(this.pnlMain);
            this.Name = "HouseViewForm";
            this.Text = "房源详细";
            this.pnlTop.ResumeLayout(false);
            this.pnlMain.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.Panel pnlMain;
        private System.Windows.Forms.WebBrowser webBrowser;
        private System.Windows.Forms.Panel pnlTop;
        private System.Windows.Forms.Button btnGetHouse;

        #endregion
    }
}
