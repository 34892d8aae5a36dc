/*
 * Lets the user choose between local and cloud storage for listings and persists the choice per
 * user. The constructor preselects the current user's SaveModel. SaveSaveMode updates the current
 * user, writes the enum name to savemode.txt in CityManager.UserPath, then calls
 * HouseDbHelper.InitTalbe. LoadSaveMode reads the file back after login and returns None when the
 * file is missing or cannot be parsed.
 */
using System;
using System.IO;
using System.Windows.Forms;
using HouseCommon;

namespace HouseClient
{
    /// <summary>
    /// 选择房源的保存方式：本地或云端（HouseGlobal.CurrentUser.SaveModel）。选择写入用户目录的 savemode.txt，
    /// 登录后 LoadSaveMode 读回
    /// </summary>
    public class SetUserMode : BaseForm
    {
        public const string FileName = "savemode.txt";

        public SetUserMode()
        {
            InitializeComponent();
            this.rbNet.Checked = HouseGlobal.CurrentUser.SaveModel == HouseSaveMode.Net;
            // Any mode other than Net, including None, shows as Local, so one button is always
            // selected.
            this.rbLocal.Checked = !this.rbNet.Checked;
        }

        private static string SettingFile
        {
            // The path is resolved on every access, so it follows whatever CityManager.UserPath
            // holds at call time.
            get { return Path.Combine(CityManager.UserPath, FileName); }
        }

        /// <summary>
        /// 当前用户选过的保存方式；没选过时为 None
        /// </summary>
        public static HouseSaveMode LoadSaveMode()
        {
            if (File.Exists(SettingFile))
            {
                try
                {
                    // Trim drops surrounding whitespace or a trailing newline. Empty or unknown
                    // text makes Enum.Parse throw, which is logged, and the method falls through
                    // to None.
                    return (HouseSaveMode)Enum.Parse(typeof(HouseSaveMode), File.ReadAllText(SettingFile).Trim());
                }
                catch (Exception ex)
                {
                    LogManager.Error("SetUserMode.LoadSaveMode", ex);
                }
            }
            return HouseSaveMode.None;
        }

        /// <summary>
        /// 设为当前用户的保存方式并记下，该方式的库（DBKey.Default）没有表时建表
        /// </summary>
        public static void SaveSaveMode(HouseSaveMode mode)
        {
            // The user's mode changes before the write, so if WriteAllText throws, the exception
            // leaves this method with SaveModel already changed and InitTalbe not run.
            HouseGlobal.CurrentUser.SaveModel = mode;
            File.WriteAllText(SettingFile, mode.ToString());
            HouseDbHelper.InitTalbe();
        }

        private void btnSave_Click(object sender, EventArgs e)
        {
            SaveSaveMode(this.rbNet.Checked ? HouseSaveMode.Net : HouseSaveMode.Local);
            this.DialogResult = DialogResult.OK;
        }

        #region 窗体设计器生成的代码

        private void InitializeComponent()
        {
            this.rbLocal = new System.Windows.Forms.RadioButton();
            this.rbNet = new System.Windows.Forms.RadioButton();
            this.btnSave = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // rbLocal
            // 
            this.rbLocal.AutoSize = true;
            this.rbLocal.Location = new System.Drawing.Point(25, 20);
            this.rbLocal.Name = "rbLocal";
            this.rbLocal.Text = "本地模式：房源只保存在本机";
            // 
            // rbNet
            // 
            this.rbNet.AutoSize = true;
            this.rbNet.Location = new System.Drawing.Point(25, 50);
            this.rbNet.Name = "rbNet";
            this.rbNet.Text = "云端模式：房源保存在云端，换电脑也能使用";
            // 
            // btnSave
            // 
            this.btnSave.Location = new System.Drawing.Point(130, 90);
            this.btnSave.Name = "btnSave";
            this.btnSave.Size = new System.Drawing.Size(75, 23);
            this.btnSave.Text = "确定";
            this.btnSave.Click += new System.EventHandler(this.btnSave_Click);
            // 
            // SetUserMode
            // 
            this.AcceptButton = this.btnSave;
            this.ClientSize = new System.Drawing.Size(335, 128);
            this.Controls.AddRange(new System.Windows.Forms.Control[] { this.rbLocal, this.rbNet, this.btnSave });
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SetUserMode";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "房源保存方式";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.RadioButton rbLocal;
        private System.Windows.Forms.RadioButton rbNet;
        private System.Windows.Forms.Button btnSave;
    }
}
