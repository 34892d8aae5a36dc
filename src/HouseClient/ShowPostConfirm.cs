/*
 * Shows an HTML notice before posting and records whether the user chose to continue. The caller
 * passes a body fragment to SetHtml and shows the dialog. IsClick becomes true only through
 * btnOk_Click; Cancel or closing the window leaves it false.
 */
using System;
using System.Windows.Forms;

namespace HouseClient
{
    /// <summary>
    /// 发布前提示哪些房源在哪些网站已发布过（主窗口给出 HTML）；按“继续发布”时 IsClick 为 true
    /// </summary>
    public class ShowPostConfirm : BaseForm
    {
        public ShowPostConfirm()
        {
            InitializeComponent();
        }

        public bool IsClick { get; private set; }

        public void SetHtml(string html)
        {
            // The fragment is inserted unescaped inside a minimal page with an 8px margin.
            this.wbInfo.DocumentText = "<html><body style='margin:8px'>" + html + "</body></html>";
        }

        private void btnOk_Click(object sender, EventArgs e)
        {
            this.IsClick = true;
            this.DialogResult = DialogResult.OK;
        }

        #region 窗体设计器生成的代码

        private void InitializeComponent()
        {
            this.wbInfo = new System.Windows.Forms.WebBrowser();
            this.btnOk = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // wbInfo
            // 
            this.wbInfo.AllowWebBrowserDrop = false;
            this.wbInfo.IsWebBrowserContextMenuEnabled = false;
            this.wbInfo.Location = new System.Drawing.Point(0, 0);
            this.wbInfo.Name = "wbInfo";
            this.wbInfo.Size = new System.Drawing.Size(420, 220);
            // 
            // btnOk
            // 
            this.btnOk.Location = new System.Drawing.Point(252, 230);
            this.btnOk.Name = "btnOk";
            this.btnOk.Size = new System.Drawing.Size(75, 23);
            this.btnOk.Text = "继续发布";
            this.btnOk.Click += new System.EventHandler(this.btnOk_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(333, 230);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.Text = "取消";
            // 
            // ShowPostConfirm
            // 
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(420, 263);
            this.Controls.Add(this.wbInfo);
            this.Controls.Add(this.btnOk);
            this.Controls.Add(this.btnCancel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ShowPostConfirm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "发布提示";
            this.ResumeLayout(false);
        }

        #endregion

        private System.Windows.Forms.WebBrowser wbInfo;
        private System.Windows.Forms.Button btnOk;
        private System.Windows.Forms.Button btnCancel;
    }
}
