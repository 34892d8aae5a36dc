/*
 * Shares the listings passed to the constructor with another user, identified by mobile number,
 * through two cloud calls. btnShare_Click trims the number, rejects an empty value, and asks the
 * cloud whether the number belongs to a user. Only then does it send the number and the whole list
 * in a HouseShareAddArgs. Any result code other than 200 shows an error and keeps the form open.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using HouseClient.CouldAres;
using HouseClient.Domain;

namespace HouseClient
{
    /// <summary>
    /// 把房源共享给另一个用户（按对方的手机号），经云端的共享接口
    /// </summary>
    public class ShareHouse : BaseForm
    {
        private readonly List<HouseData> _list;

        public ShareHouse(List<HouseData> list)
        {
            // The caller's list is held by reference and sent as-is when sharing.
            _list = list;
            InitializeComponent();
            this.lbCount.Text = string.Format("共享 {0} 条房源给：", list.Count);
        }

        private void btnShare_Click(object sender, EventArgs e)
        {
            string mobileNo = this.txtMobileNo.Text.Trim();
            if (mobileNo.Length == 0)
            {
                ShowError("请输入对方的手机号", this.txtMobileNo);
                return;
            }
            // The validity check runs first, so an unknown number never reaches SaveHouseShare.
            if (CouldHelper.IsValidateShareMobileNo(mobileNo).Code != 200)
            {
                ShowError("手机号[" + mobileNo + "]不是本软件的用户", this.txtMobileNo);
                return;
            }
            HouseShareAddArgs args = new HouseShareAddArgs { MobileNo = mobileNo, List = _list };
            if (CouldHelper.SaveHouseShare(args).Code != 200)
            {
                ShowError("共享失败，请稍后再试", this.txtMobileNo);
                return;
            }
            ShowInfo("共享成功");
            this.DialogResult = DialogResult.OK;
        }

        #region 窗体设计器生成的代码

        private void InitializeComponent()
        {
            this.lbCount = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.txtMobileNo = new System.Windows.Forms.TextBox();
            this.btnShare = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // lbCount
            // 
            this.lbCount.AutoSize = true;
            this.lbCount.Location = new System.Drawing.Point(15, 15);
            this.lbCount.Name = "lbCount";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(15, 45);
            this.label1.Name = "label1";
            this.label1.Text = "对方手机号：";
            // 
            // txtMobileNo
            // 
            this.txtMobileNo.Location = new System.Drawing.Point(100, 42);
            this.txtMobileNo.Name = "txtMobileNo";
            this.txtMobileNo.Size = new System.Drawing.Size(160, 21);
            // 
            // btnShare
            // 
            this.btnShare.Location = new System.Drawing.Point(104, 80);
            this.btnShare.Name = "btnShare";
            this.btnShare.Size = new System.Drawing.Size(75, 23);
            this.btnShare.Text = "共享";
            this.btnShare.Click += new System.EventHandler(this.btnShare_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(185, 80);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.Text = "取消";
            // 
            // ShareHouse
            // 
            this.AcceptButton = this.btnShare;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(280, 118);
            this.Controls.AddRange(new System.Windows.Forms.Control[] { this.lbCount, this.label1, this.txtMobileNo, this.btnShare, this.btnCancel });
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ShareHouse";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "共享房源";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.Label lbCount;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox txtMobileNo;
        private System.Windows.Forms.Button btnShare;
        private System.Windows.Forms.Button btnCancel;
    }
}
