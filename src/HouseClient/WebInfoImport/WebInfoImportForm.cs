/*
 * Imports listing pages of a chosen site as sell or rent records on a background thread. Run fills
 * the site list and selects the default, which also refreshes the login state label.
 * btnImport_Click gathers valid urls and starts ImportAll, which fetches each page through
 * GetCurrentProxyDocumentHandler, parses it with the matching importer and saves it through
 * WebInfoImportBase.Save. Progress lines reach lstLog and the button is re-enabled through
 * BeginInvoke, and a user close only hides the form so it can be shown again.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Forms;
using HouseCommon;
using Openlab.Utils.Html;
using HtmlDocument = Openlab.Utils.Html.HtmlDocument;
using HtmlElement = Openlab.Utils.Html.HtmlElement;

namespace HouseClient.WebInfoImport
{
    /// <summary>
    /// 转载房源：选网站，填房源网页的地址（每行一个），以该网站已登录的会话（没有时直接）取网页，
    /// 读出房源后交给主窗口下载图片、存入房源库
    /// </summary>
    public class WebInfoImportForm : BaseForm
    {
        /// <summary>
        /// Parallel to cboSite's items: item i of the combo box is _sites[i].
        /// </summary>
        private List<PostWebSite> _sites = new List<PostWebSite>();

        public WebInfoImportForm()
        {
            InitializeComponent();
        }

        /// <summary>
        /// (网站键名, 地址) → 网页内容
        /// </summary>
        public Func<string, string, string> GetProxyUrlHandler { get; set; }

        /// <summary>
        /// 网站键名 → 是否有已登录的会话
        /// </summary>
        public Func<string, bool> GetCurrentProxyHandler { get; set; }

        /// <summary>
        /// (网站键名, 地址) → 解析好的网页
        /// </summary>
        public Func<string, string, HtmlDocument> GetCurrentProxyDocumentHandler { get; set; }

        /// <summary>
        /// 打开时选中的网站键名，为空时选第一个
        /// </summary>
        public string DefaultWebsiteKey { get; set; }

        /// <summary>
        /// 列出可导入的网站，选中 DefaultWebsiteKey
        /// </summary>
        public void Run()
        {
            _sites = WebInfoImportGlobal.Websites;
            this.cboSite.Items.Clear();
            // Stays 0 when DefaultWebsiteKey is null or not in the list, so the first site gets
            // selected.
            int index = 0;
            for (int i = 0; i < _sites.Count; i++)
            {
                this.cboSite.Items.Add(_sites[i].SiteName);
                if (_sites[i].SiteKeyName == DefaultWebsiteKey)
                {
                    index = i;
                }
            }
            if (_sites.Count > 0)
            {
                // Setting SelectedIndex raises SelectedIndexChanged, which updates lblState for
                // the chosen site.
                this.cboSite.SelectedIndex = index;
            }
        }

        private void cboSite_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (this.cboSite.SelectedIndex >= 0 && GetCurrentProxyHandler != null)
            {
                this.lblState.Text = GetCurrentProxyHandler(_sites[this.cboSite.SelectedIndex].SiteKeyName)
                                         ? "已用该网站账号登录，以登录后的会话取网页"
                                         : "未登录该网站，直接取网页";
            }
        }

        private void btnImport_Click(object sender, EventArgs e)
        {
            if (this.cboSite.SelectedIndex < 0)
            {
                ShowInfo("没有可导入房源的网站");
                return;
            }
            string key = _sites[this.cboSite.SelectedIndex].SiteKeyName;
            HouseDataType type = this.rdoRent.Checked ? HouseDataType.Rent : HouseDataType.Sell;
            List<string> urls = new List<string>();
            foreach (string line in this.txtUrls.Lines)
            {
                // Lines are trimmed and only well-formed absolute uris are kept; blank and
                // relative lines are dropped without notice.
                if (Uri.IsWellFormedUriString(line.Trim(), UriKind.Absolute))
                {
                    urls.Add(line.Trim());
                }
            }
            if (urls.Count == 0)
            {
                ShowInfo("请填写房源网页的地址");
                return;
            }
            // Stays disabled until ImportAll finishes, so a second click cannot start a parallel
            // run.
            this.btnImport.Enabled = false;
            // A background thread does not keep the process alive once the foreground threads end.
            new Thread(() => ImportAll(key, type, urls)) { IsBackground = true }.Start();
        }

        private void ImportAll(string key, HouseDataType type, List<string> urls)
        {
            WebInfoImportBase importer = WebInfoImportBase.Create(type);
            foreach (string url in urls)
            {
                try
                {
                    // Each url has its own try, so a failing page is logged and the remaining urls
                    // still run.
                    HouseData data = importer.Import(GetCurrentProxyDocumentHandler(key, url), url, key);
                    // Save blocks this worker until the UI thread has run the save handler; the
                    // log callback is left to that handler.
                    WebInfoImportBase.Save(data, key, d => Log("已导入：" + d.Title));
                }
                catch (Exception ex)
                {
                    LogManager.Error("WebInfoImportForm.Import " + url, ex);
                    Log("导入失败：" + url + " " + ex.Message);
                }
            }
            // Runs after the loop even when every url failed, so the button always comes back.
            this.BeginInvoke(new Action(() => this.btnImport.Enabled = true));
        }

        private void Log(string text)
        {
            // Called from the worker thread, so the list box is touched only through BeginInvoke
            // on the UI thread.
            this.BeginInvoke(new Action(() => this.lstLog.Items.Add(text)));
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            // 关闭时只隐藏，下次打开接着用
            if (e.CloseReason == CloseReason.UserClosing)
            {
                // Cancelling a user close keeps the instance, its handlers and its log; other
                // close reasons, such as application exit, go through.
                e.Cancel = true;
                this.Hide();
            }
            base.OnFormClosing(e);
        }

        #region 窗体设计器生成的代码

        private void InitializeComponent()
        {
            this.lblSite = new System.Windows.Forms.Label();
            this.cboSite = new System.Windows.Forms.ComboBox();
            this.lblState = new System.Windows.Forms.Label();
            this.rdoSell = new System.Windows.Forms.RadioButton();
            this.rdoRent = new System.Windows.Forms.RadioButton();
            this.lblUrls = new System.Windows.Forms.Label();
            this.txtUrls = new System.Windows.Forms.TextBox();
            this.btnImport = new System.Windows.Forms.Button();
            this.lstLog = new System.Windows.Forms.ListBox();
            this.SuspendLayout();
            //
            // lblSite
            //
            this.lblSite.AutoSize = true;
            this.lblSite.Location = new System.Drawing.Point(12, 15);
            this.lblSite.Text = "网站：";
            //
            // cboSite
            //
            this.cboSite.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboSite.Location = new System.Drawing.Point(60, 12);
            this.cboSite.Name = "cboSite";
            this.cboSite.Size = new System.Drawing.Size(160, 20);
            this.cboSite.SelectedIndexChanged += new System.EventHandler(this.cboSite_SelectedIndexChanged);
            //
            // lblState
            //
            this.lblState.AutoSize = true;
            this.lblState.Location = new System.Drawing.Point(230, 15);
            this.lblState.Name = "lblState";
            //
            // rdoSell
            //
            this.rdoSell.AutoSize = true;
            this.rdoSell.Checked = true;
            this.rdoSell.Location = new System.Drawing.Point(60, 40);
            this.rdoSell.Name = "rdoSell";
            this.rdoSell.Size = new System.Drawing.Size(47, 16);
            this.rdoSell.Text = "出售";
            //
            // rdoRent
            //
            this.rdoRent.AutoSize = true;
            this.rdoRent.Location = new System.Drawing.Point(130, 40);
            this.rdoRent.Name = "rdoRent";
            this.rdoRent.Size = new System.Drawing.Size(47, 16);
            this.rdoRent.Text = "出租";
            //
            // lblUrls
            //
            this.lblUrls.AutoSize = true;
            this.lblUrls.Location = new System.Drawing.Point(12, 68);
            this.lblUrls.Text = "房源网页地址（每行一个）：";
            //
            // txtUrls
            //
            this.txtUrls.Location = new System.Drawing.Point(12, 86);
            this.txtUrls.Multiline = true;
            this.txtUrls.Name = "txtUrls";
            this.txtUrls.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.txtUrls.Size = new System.Drawing.Size(460, 100);
            //
            // btnImport
            //
            this.btnImport.Location = new System.Drawing.Point(397, 192);
            this.btnImport.Name = "btnImport";
            this.btnImport.Size = new System.Drawing.Size(75, 25);
            this.btnImport.Text = "导入";
            this.btnImport.Click += new System.EventHandler(this.btnImport_Click);
            //
            // lstLog
            //
            this.lstLog.Location = new System.Drawing.Point(12, 223);
            this.lstLog.Name = "lstLog";
            this.lstLog.Size = new System.Drawing.Size(460, 124);
            //
            // WebInfoImportForm
            //
            this.ClientSize = new System.Drawing.Size(484, 359);
            this.Controls.Add(this.lblSite);
            this.Controls.Add(this.cboSite);
            this.Controls.Add(this.lblState);
            this.Controls.Add(this.rdoSell);
            this.Controls.Add(this.rdoRent);
            this.Controls.Add(this.lblUrls);
            this.Controls.Add(this.txtUrls);
            this.Controls.Add(this.btnImport);
            this.Controls.Add(this.lstLog);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.Name = "WebInfoImportForm";
            this.Text = "转载网站房源";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.Label lblSite;
        private System.Windows.Forms.ComboBox cboSite;
        private System.Windows.Forms.Label lblState;
        private System.Windows.Forms.RadioButton rdoSell;
        private System.Windows.Forms.RadioButton rdoRent;
        private System.Windows.Forms.Label lblUrls;
        private System.Windows.Forms.TextBox txtUrls;
        private System.Windows.Forms.Button btnImport;
        private System.Windows.Forms.ListBox lstLog;

        #endregion
    }
}
