/*
 * Shows a fixed-size dialog with the application's product version and the service phone number.
 * btnOk is both the accept and cancel button, so Enter and Escape both close it.
 */
using System;
using System.Windows.Forms;
using HouseCommon;

namespace HouseClient
{
    /// <summary>
    /// 关于：版本与客服电话
    /// </summary>
    public class AboutForm : BaseForm
    {
        public AboutForm()
        {
            InitializeComponent();
            this.lbVersion.Text = "版本：" + Application.ProductVersion;
            this.lbPhone.Text = "客服电话：" + StringResource.ServicePhone;
        }

        #region 窗体设计器生成的代码

        private void InitializeComponent()
        {
            this.lbVersion = new System.Windows.Forms.Label();
            this.lbPhone = new System.Windows.Forms.Label();
            this.btnOk = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // lbVersion
            // 
            this.lbVersion.AutoSize = true;
            this.lbVersion.Location = new System.Drawing.Point(25, 25);
            this.lbVersion.Name = "lbVersion";
            // 
            // lbPhone
            // 
            this.lbPhone.AutoSize = true;
            this.lbPhone.Location = new System.Drawing.Point(25, 50);
            this.lbPhone.Name = "lbPhone";
            // 
            // btnOk
            // 
            this.btnOk.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnOk.Location = new System.Drawing.Point(190, 85);
            this.btnOk.Name = "btnOk";
            this.btnOk.Size = new System.Drawing.Size(75, 23);
            this.btnOk.Text = "确定";
            // 
            // AboutForm
            // 
            this.AcceptButton = this.btnOk;
            this.CancelButton = this.btnOk;
            this.ClientSize = new System.Drawing.Size(285, 122);
            this.Controls.AddRange(new System.Windows.Forms.Control[] { this.lbVersion, this.lbPhone, this.btnOk });
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "AboutForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "关于";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.Label lbVersion;
        private System.Windows.Forms.Label lbPhone;
        private System.Windows.Forms.Button btnOk;
    }
}
