/*
 * Edits the shared WaterSetting.Instance. The constructor copies its values into the controls.
 * Saving checks the input, writes the values back to the same instance, persists them with Save
 * and closes the dialog with OK. Cancel closes through CancelButton and leaves the setting
 * untouched.
 */
using System;
using System.Windows.Forms;
using HouseClientHelper;

namespace HouseClient
{
    /// <summary>
    /// 水印设置（WaterSetting）
    /// </summary>
    public class WaterForm : BaseForm
    {
        public WaterForm()
        {
            InitializeComponent();
            WaterSetting setting = WaterSetting.Instance;
            this.cbEnabled.Checked = setting.Enabled;
            this.txtText.Text = setting.WaterText;
            this.txtImage.Text = setting.WaterImage;
            // NumericUpDown.Value throws outside Minimum..Maximum (8..72), so the saved size is
            // clamped first: 100 becomes 72 and 4 becomes 8.
            this.nudFontSize.Value = Math.Max(this.nudFontSize.Minimum, Math.Min(this.nudFontSize.Maximum, (decimal)setting.FontSize));
            // Clamped to the track bar's 0..255 range; a saved 300 shows as 255.
            this.tbAlpha.Value = Math.Max(0, Math.Min(255, setting.Alpha));
        }

        private void btnBrowse_Click(object sender, EventArgs e)
        {
            using (OpenFileDialog dlg = new OpenFileDialog())
            {
                dlg.Filter = "图片|*.png;*.jpg;*.jpeg;*.gif;*.bmp";
                if (dlg.ShowDialog(this) == DialogResult.OK)
                {
                    this.txtImage.Text = dlg.FileName;
                }
            }
        }

        private void btnSave_Click(object sender, EventArgs e)
        {
            // Checked only while the watermark is enabled; a disabled watermark can be saved with
            // empty text and no image.
            if (this.cbEnabled.Checked && this.txtText.Text.Trim().Length == 0 && this.txtImage.Text.Trim().Length == 0)
            {
                ShowError("请输入水印文字或选择水印图片", this.txtText);
                return;
            }
            // 改的是 WaterSetting.Instance，主窗口交给 HouseDbHelper.WaterHandler 的就是它，下一张保存的图片即用新设置
            WaterSetting setting = WaterSetting.Instance;
            setting.Enabled = this.cbEnabled.Checked;
            setting.WaterText = this.txtText.Text.Trim();
            setting.WaterImage = this.txtImage.Text.Trim();
            // The spinner's decimal is narrowed to the setting's float.
            setting.FontSize = (float)this.nudFontSize.Value;
            setting.Alpha = this.tbAlpha.Value;
            setting.Save();
            // Setting DialogResult closes the modal dialog and returns OK to the caller.
            this.DialogResult = DialogResult.OK;
        }

        #region 窗体设计器生成的代码

        private void InitializeComponent()
        {
            this.cbEnabled = new System.Windows.Forms.CheckBox();
            this.label1 = new System.Windows.Forms.Label();
            this.txtText = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.txtImage = new System.Windows.Forms.TextBox();
            this.btnBrowse = new System.Windows.Forms.Button();
            this.label3 = new System.Windows.Forms.Label();
            this.nudFontSize = new System.Windows.Forms.NumericUpDown();
            this.label4 = new System.Windows.Forms.Label();
            this.tbAlpha = new System.Windows.Forms.TrackBar();
            this.btnSave = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.nudFontSize)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.tbAlpha)).BeginInit();
            this.SuspendLayout();
            // 
            // cbEnabled
            // 
            this.cbEnabled.AutoSize = true;
            this.cbEnabled.Location = new System.Drawing.Point(20, 15);
            this.cbEnabled.Name = "cbEnabled";
            this.cbEnabled.Text = "保存图片时加水印";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(20, 48);
            this.label1.Name = "label1";
            this.label1.Text = "水印文字：";
            // 
            // txtText
            // 
            this.txtText.Location = new System.Drawing.Point(100, 45);
            this.txtText.Name = "txtText";
            this.txtText.Size = new System.Drawing.Size(260, 21);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(20, 80);
            this.label2.Name = "label2";
            this.label2.Text = "水印图片：";
            // 
            // txtImage
            // 
            this.txtImage.Location = new System.Drawing.Point(100, 77);
            this.txtImage.Name = "txtImage";
            this.txtImage.Size = new System.Drawing.Size(190, 21);
            // 
            // btnBrowse
            // 
            this.btnBrowse.Location = new System.Drawing.Point(296, 76);
            this.btnBrowse.Name = "btnBrowse";
            this.btnBrowse.Size = new System.Drawing.Size(64, 23);
            this.btnBrowse.Text = "浏览...";
            this.btnBrowse.Click += new System.EventHandler(this.btnBrowse_Click);
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(20, 112);
            this.label3.Name = "label3";
            this.label3.Text = "文字大小：";
            // 
            // nudFontSize
            // 
            this.nudFontSize.Location = new System.Drawing.Point(100, 109);
            this.nudFontSize.Minimum = new decimal(8);
            this.nudFontSize.Maximum = new decimal(72);
            this.nudFontSize.Name = "nudFontSize";
            this.nudFontSize.Size = new System.Drawing.Size(60, 21);
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(20, 145);
            this.label4.Name = "label4";
            this.label4.Text = "不透明度：";
            // 
            // tbAlpha
            // 
            this.tbAlpha.Location = new System.Drawing.Point(100, 140);
            this.tbAlpha.Maximum = 255;
            this.tbAlpha.Name = "tbAlpha";
            this.tbAlpha.Size = new System.Drawing.Size(260, 45);
            this.tbAlpha.TickFrequency = 32;
            // 
            // btnSave
            // 
            this.btnSave.Location = new System.Drawing.Point(204, 195);
            this.btnSave.Name = "btnSave";
            this.btnSave.Size = new System.Drawing.Size(75, 23);
            this.btnSave.Text = "保存";
            this.btnSave.Click += new System.EventHandler(this.btnSave_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(285, 195);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.Text = "取消";
            // 
            // WaterForm
            // 
            this.AcceptButton = this.btnSave;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(380, 232);
            this.Controls.AddRange(new System.Windows.Forms.Control[] { this.cbEnabled, this.label1, this.txtText, this.label2, this.txtImage, this.btnBrowse, this.label3, this.nudFontSize, this.label4, this.tbAlpha, this.btnSave, this.btnCancel });
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "WaterForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "水印设置";
            ((System.ComponentModel.ISupportInitialize)(this.nudFontSize)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.tbAlpha)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.CheckBox cbEnabled;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox txtText;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.TextBox txtImage;
        private System.Windows.Forms.Button btnBrowse;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.NumericUpDown nudFontSize;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.TrackBar tbAlpha;
        private System.Windows.Forms.Button btnSave;
        private System.Windows.Forms.Button btnCancel;
    }
}
