/*
 * Hosts a web browser for the intranet listing system, with an address box that follows every
 * navigation. Initial opens the address from the capture settings. The capture button reads the
 * current address and the sell/rent choice on the UI thread. It then downloads and parses the page
 * on a background thread and hands the HouseData to AddHouseDataHandler through InvokeControl.
 * Errors and hints go to ShowTipHandler through the same control, so InvokeControl must be set
 * before either handler is used.
 */
using System;
using System.Threading;
using System.Windows.Forms;
using HouseClient.WebInfoImport;
using HouseCommon;

namespace HouseClient.HouseManage.SpiderCapture.UI
{
    /// <summary>
    /// 内网抓取工具：打开内网房源系统（抓取设置里的地址），“抓取”把地址栏里的房源网页读成房源
    /// （与转载房源读网页的方法相同），交给 AddHouseDataHandler 加入房源库。控件移到主窗口的选项卡里。
    /// </summary>
    public class CaptureMainForm : BaseForm
    {
        public CaptureMainForm()
        {
            InitializeComponent();
        }

        /// <summary>
        /// AddHouseDataHandler、ShowTipHandler 在这个控件的线程上执行
        /// </summary>
        public Control InvokeControl { get; set; }

        public Action<string> ShowTipHandler { get; set; }

        public Action<HouseData> AddHouseDataHandler { get; set; }

        /// <summary>
        /// 打开抓取设置里的内网地址
        /// </summary>
        public void Initial()
        {
            // An empty setting shows a tip and leaves the browser blank.
            this.txtUrl.Text = CaptureSetting.CaptureUrl;
            if (string.IsNullOrEmpty(this.txtUrl.Text))
            {
                ShowTip("请先在“抓取设置”里填写内网房源系统的地址");
                return;
            }
            this.webBrowser.Navigate(this.txtUrl.Text);
        }

        private void btnGo_Click(object sender, EventArgs e)
        {
            // An address that is not a well-formed absolute URI is ignored without a message.
            if (Uri.IsWellFormedUriString(this.txtUrl.Text.Trim(), UriKind.Absolute))
            {
                this.webBrowser.Navigate(this.txtUrl.Text.Trim());
            }
        }

        private void webBrowser_Navigated(object sender, WebBrowserNavigatedEventArgs e)
        {
            // The address box follows the browser's final address, including redirects and clicked
            // links, so capture uses the page actually shown.
            this.txtUrl.Text = e.Url.ToString();
        }

        private void btnCapture_Click(object sender, EventArgs e)
        {
            // Capture works from the address text and downloads the page again; it does not read
            // the browser's DOM.
            string url = this.txtUrl.Text.Trim();
            if (!Uri.IsWellFormedUriString(url, UriKind.Absolute))
            {
                ShowTip("请先打开要抓取的房源页面");
                return;
            }
            // The radio choice is read here on the UI thread, because the worker thread must not
            // touch controls.
            HouseDataType type = this.rdoRent.Checked ? HouseDataType.Rent : HouseDataType.Sell;
            new Thread(() =>
            {
                try
                {
                    HouseData data = Capture(url, type);
                    // Invoke blocks the worker until the handler has run on InvokeControl's
                    // thread.
                    InvokeControl.Invoke(AddHouseDataHandler, data);
                }
                catch (Exception ex)
                {
                    LogManager.Error("CaptureMainForm.Capture " + url, ex);
                    // Failures from either the download or the handler land here; ShowTip marshals
                    // the message back to the UI thread.
                    ShowTip("抓取失败：" + ex.Message);
                }
            }) { IsBackground = true }.Start();
        }

        /// <summary>
        /// 下载内网的房源网页 url，读出房源；下载失败时抛出 WebException
        /// </summary>
        public static HouseData Capture(string url, HouseDataType type)
        {
            // 内网页面没有网站账号的会话，直接下载，与导入网站房源一样失败时抛出
            return WebInfoImportBase.Create(type).Import(PostHouseDataManager.GetCurrentProxyDocumentProc("capture", url), url, "capture");
        }

        private void ShowTip(string text)
        {
            if (ShowTipHandler != null)
            {
                // BeginInvoke does not wait, so the tip never blocks the worker. Without a
                // ShowTipHandler, tips are dropped.
                InvokeControl.BeginInvoke(ShowTipHandler, text);
            }
        }

        #region 窗体设计器生成的代码

        /// <summary>
        /// The designer code selects Sell by default, so capture treats pages as sale listings
        /// unless Rent is chosen.
        /// </summary>
        private void InitializeComponent()
        {
            this.webBrowser = new System.Windows.Forms.WebBrowser();
            this.pnlTop = new System.Windows.Forms.Panel();
            this.txtUrl = new System.Windows.Forms.TextBox();
            this.btnGo = new System.Windows.Forms.Button();
            this.rdoSell = new System.Windows.Forms.RadioButton();
            this.rdoRent = new System.Windows.Forms.RadioButton();
            this.btnCapture = new System.Windows.Forms.Button();
            this.pnlTop.SuspendLayout();
            this.SuspendLayout();
            //
            // webBrowser
            //
            this.webBrowser.Dock = System.Windows.Forms.DockStyle.Fill;
            this.webBrowser.Name = "webBrowser";
            this.webBrowser.ScriptErrorsSuppressed = true;
            this.webBrowser.Navigated += new System.Windows.Forms.WebBrowserNavigatedEventHandler(this.webBrowser_Navigated);
            //
            // pnlTop
            //
            this.pnlTop.Controls.Add(this.txtUrl);
            this.pnlTop.Controls.Add(this.btnGo);
            this.pnlTop.Controls.Add(this.rdoSell);
            this.pnlTop.Controls.Add(this.rdoRent);
            this.pnlTop.Controls.Add(this.btnCapture);
            this.pnlTop.Dock = System.Windows.Forms.DockStyle.Top;
            this.pnlTop.Name = "pnlTop";
            this.pnlTop.Size = new System.Drawing.Size(800, 32);
            //
            // txtUrl
            //
            this.txtUrl.Location = new System.Drawing.Point(4, 6);
            this.txtUrl.Name = "txtUrl";
            this.txtUrl.Size = new System.Drawing.Size(450, 21);
            //
            // btnGo
            //
            this.btnGo.Location = new System.Drawing.Point(460, 4);
            this.btnGo.Name = "btnGo";
            this.btnGo.Size = new System.Drawing.Size(60, 24);
            this.btnGo.Text = "打开";
            this.btnGo.Click += new System.EventHandler(this.btnGo_Click);
            //
            // rdoSell
            //
            this.rdoSell.AutoSize = true;
            this.rdoSell.Checked = true;
            this.rdoSell.Location = new System.Drawing.Point(530, 8);
            this.rdoSell.Name = "rdoSell";
            this.rdoSell.Size = new System.Drawing.Size(47, 16);
            this.rdoSell.Text = "出售";
            //
            // rdoRent
            //
            this.rdoRent.AutoSize = true;
            this.rdoRent.Location = new System.Drawing.Point(585, 8);
            this.rdoRent.Name = "rdoRent";
            this.rdoRent.Size = new System.Drawing.Size(47, 16);
            this.rdoRent.Text = "出租";
            //
            // btnCapture
            //
            this.btnCapture.Location = new System.Drawing.Point(640, 4);
            this.btnCapture.Name = "btnCapture";
            this.btnCapture.Size = new System.Drawing.Size(80, 24);
            this.btnCapture.Text = "抓取房源";
            this.btnCapture.Click += new System.EventHandler(this.btnCapture_Click);
            //
            // CaptureMainForm
            //
            this.ClientSize = new System.Drawing.Size(800, 560);
            this.Controls.Add(this.webBrowser);
            this.Controls.Add(this.pnlTop);
            this.Name = "CaptureMainForm";
            this.Text = "内网抓取工具";
            this.pnlTop.ResumeLayout(false);
            this.pnlTop.PerformLayout();
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.WebBrowser webBrowser;
        private System.Windows.Forms.Panel pnlTop;
        private System.Windows.Forms.TextBox txtUrl;
        private System.Windows.Forms.Button btnGo;
        private System.Windows.Forms.RadioButton rdoSell;
        private System.Windows.Forms.RadioButton rdoRent;
        private System.Windows.Forms.Button btnCapture;

        #endregion
    }
}
