/*
 * Edits one URL setting kept as plain text in the per-user folder. The constructor loads the
 * stored value into the text box, and Save writes the trimmed text back and closes with OK. Other
 * code reads the same value through the static CaptureUrl without opening the form.
 */
using System;
using System.IO;
using System.Windows.Forms;
using HouseCommon;

namespace HouseClient
{
    /// <summary>
    /// 内网抓取设置：内网房源系统的地址，写入用户目录的 capturesetting.txt（CaptureUrl 读回）
    /// </summary>
    public class CaptureSetting : BaseForm
    {
        public const string FileName = "capturesetting.txt";

        public CaptureSetting()
        {
            InitializeComponent();
            this.txtUrl.Text = CaptureUrl;
        }

        private static string SettingFile
        {
            get { return Path.Combine(CityManager.UserPath, FileName); }
        }

        /// <summary> 内网房源系统的地址；没设置时为空 </summary>
        public static string CaptureUrl
        {
            // The file is read again on every access, so nothing is cached, and a missing file
            // yields an empty string.
            get { return File.Exists(SettingFile) ? File.ReadAllText(SettingFile).Trim() : string.Empty; }
            set { File.WriteAllText(SettingFile, value ?? string.Empty); }
        }

        private void btnSave_Click(object sender, EventArgs e)
        {
            CaptureUrl = this.txtUrl.Text.Trim();
            this.DialogResult = DialogResult.OK;
        }

        #region 窗体设计器生成的代码

        private void InitializeComponent()
        {
            this.label1 = new System.Windows.Forms.Label();
            this.txtUrl = new System.Windows.Forms.TextBox();
            this.btnSave = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(15, 23);
            this.label1.Name = "label1";
            this.label1.Text = "内网地址：";
            // 
            // txtUrl
            // 
            this.txtUrl.Location = new System.Drawing.Point(90, 20);
            this.txtUrl.Name = "txtUrl";
            this.txtUrl.Size = new System.Drawing.Size(280, 21);
            // 
            // btnSave
            // 
            this.btnSave.Location = new System.Drawing.Point(214, 60);
            this.btnSave.Name = "btnSave";
            this.btnSave.Size = new System.Drawing.Size(75, 23);
            this.btnSave.Text = "保存";
            this.btnSave.Click += new System.EventHandler(this.btnSave_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(295, 60);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.Text = "取消";
            // 
            // CaptureSetting
            // 
            this.AcceptButton = this.btnSave;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(390, 98);
            this.Controls.AddRange(new System.Windows.Forms.Control[] { this.label1, this.txtUrl, this.btnSave, this.btnCancel });
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "CaptureSetting";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "内网抓取设置";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox txtUrl;
        private System.Windows.Forms.Button btnSave;
        private System.Windows.Forms.Button btnCancel;
    }
}
