/*
 * Lists, per site account, the unfinished posts that LasterPostStatus holds, with site, user name
 * and listing count. btnYes closes the dialog with DialogResult.Yes, and btnNo, which is also the
 * Cancel button, closes it with DialogResult.No.
 */
using System.Collections.Generic;
using System.Windows.Forms;

namespace HouseClient
{
    /// <summary>
    /// 上次有未完成（程序异常关闭）的发布时询问是否继续：列出各网站账号未发完的房源数；“继续发布”为 DialogResult.Yes
    /// </summary>
    public class PostConfirm : BaseForm
    {
        public PostConfirm()
        {
            InitializeComponent();
            foreach (KeyValuePair<SiteUserInfo, List<HouseData>> item in LasterPostStatus.Instance.GetLastInfo())
            {
                // Uses the name from the attached WebSite and falls back to the account's own
                // SiteName when WebSite is null.
                string site = item.Key.WebSite != null ? item.Key.WebSite.SiteName : item.Key.SiteName;
                this.lbInfo.Items.Add(site + " (" + item.Key.UserName + ")：" + item.Value.Count + " 条房源");
            }
        }

        #region 窗体设计器生成的代码

        private void InitializeComponent()
        {
            this.label1 = new System.Windows.Forms.Label();
            this.lbInfo = new System.Windows.Forms.ListBox();
            this.btnYes = new System.Windows.Forms.Button();
            this.btnNo = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(12, 12);
            this.label1.Name = "label1";
            this.label1.Text = "上次有未完成的发布任务，是否继续发布？";
            // 
            // lbInfo
            // 
            this.lbInfo.Location = new System.Drawing.Point(12, 35);
            this.lbInfo.Name = "lbInfo";
            this.lbInfo.Size = new System.Drawing.Size(320, 112);
            // 
            // btnYes
            // 
            this.btnYes.DialogResult = System.Windows.Forms.DialogResult.Yes;
            this.btnYes.Location = new System.Drawing.Point(176, 158);
            this.btnYes.Name = "btnYes";
            this.btnYes.Size = new System.Drawing.Size(75, 23);
            this.btnYes.Text = "继续发布";
            // 
            // btnNo
            // 
            this.btnNo.DialogResult = System.Windows.Forms.DialogResult.No;
            this.btnNo.Location = new System.Drawing.Point(257, 158);
            this.btnNo.Name = "btnNo";
            this.btnNo.Size = new System.Drawing.Size(75, 23);
            this.btnNo.Text = "不发布";
            // 
            // PostConfirm
            // 
            this.AcceptButton = this.btnYes;
            this.CancelButton = this.btnNo;
            this.ClientSize = new System.Drawing.Size(344, 193);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.lbInfo);
            this.Controls.Add(this.btnYes);
            this.Controls.Add(this.btnNo);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "PostConfirm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "继续发布";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.ListBox lbInfo;
        private System.Windows.Forms.Button btnYes;
        private System.Windows.Forms.Button btnNo;
    }
}
