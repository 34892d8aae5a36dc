/*
 * Shows a site's verification image and hands the typed code back through
 * InputImageCodeArgs.Input. The form only touches the UI: submit and refresh run on the account's
 * post thread via PostThreadManager, and results come back to a UI thread through BeginInvoke. A
 * rejected code opens a fresh form with a new image, so each attempt is a separate instance.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using HouseCommon;

namespace HouseClient
{
    /// <summary>
    /// 验证码窗口：显示网站的验证码图片（HousePostBase.UserInputImageCode 给的 InputImageCodeArgs），
    /// 把输入的验证码交回发房类（InputImageCodeArgs.Input → InputImageCodeCallback）。网站的访问都在该账号的发房线程上做；
    /// 网站说验证码不对时（callback 为 false）换一张图再弹出。取消时交回空的验证码，这一条由网站判为失败
    /// </summary>
    public class InputImageCode : BaseForm
    {
        private InputImageCodeArgs _args;
        private bool _isCancel;

        public InputImageCode()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 在 owner 的界面线程上弹出验证码窗口；message 为上次输入的错误提示
        /// </summary>
        public static void Open(Form owner, InputImageCodeArgs args, string message)
        {
            InputImageCode form = new InputImageCode();
            form._args = args;
            // CurrentSiteUser can be null; the title then shows only the prompt text.
            SiteUserInfo user = args.Sender.CurrentSiteUser;
            form.Text = "请输入验证码 - " + (user != null ? user.SiteName + " " + user.UserName : string.Empty);
            form.lblPrompt.Text = args.Prompt;
            form.lblMessage.Text = message;
            form.picCode.Image = args.Image;
            form.Icon = owner.Icon;
            form.TopMost = true;
            form.Show(owner);
            form.Activate();
        }

        /// <summary>
        /// 在发房线程上执行（网站访问不占界面线程）
        /// </summary>
        private void RunOnPostThread(Action action)
        {
            PostThreadManager.Instace.GetUseThread(action, _args.Sender.CurrentSiteUser);
        }

        private void Submit(string code)
        {
            // Fields and Owner are copied to locals before Close, so the callback, which runs
            // later on the post thread, never reads from the closed form.
            InputImageCodeArgs args = _args;
            Form owner = this.Owner;
            bool isCancel = _isCancel;
            RunOnPostThread(() => args.Input(code, (ok, msg) =>
            {
                if (!ok && !isCancel)
                {
                    args.Image = args.Sender.ReGetImageCode();
                    // The new image is fetched on the post thread, but the new form must be
                    // created on the owner's UI thread, so BeginInvoke goes through owner rather
                    // than through this already closed form.
                    owner.BeginInvoke(new Action(() => Open(owner, args, msg)));
                }
            }));
            this.Close();
        }

        private void btnOk_Click(object sender, EventArgs e)
        {
            // Blank or whitespace-only input is refused here; only Cancel submits an empty code.
            if (this.txtCode.Text.Trim().Length == 0)
            {
                ShowError("请输入验证码", this.txtCode);
                return;
            }
            Submit(this.txtCode.Text.Trim());
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            _isCancel = true;
            Submit(string.Empty);
        }

        private void lnkRefresh_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            InputImageCodeArgs args = _args;
            // The new image is fetched on the post thread and applied with BeginInvoke, because
            // picCode belongs to the UI thread. args.Image is updated too, so a later reopen shows
            // the newest image.
            RunOnPostThread(() => args.Sender.ReGetImageCode(image => this.BeginInvoke(new Action(() =>
            {
                args.Image = image;
                this.picCode.Image = image;
            }))));
        }

        #region 窗体设计器生成的代码

        private void InitializeComponent()
        {
            this.lblPrompt = new System.Windows.Forms.Label();
            this.picCode = new System.Windows.Forms.PictureBox();
            this.lnkRefresh = new System.Windows.Forms.LinkLabel();
            this.txtCode = new System.Windows.Forms.TextBox();
            this.lblMessage = new System.Windows.Forms.Label();
            this.btnOk = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.picCode)).BeginInit();
            this.SuspendLayout();
            // 
            // lblPrompt
            // 
            this.lblPrompt.AutoSize = true;
            this.lblPrompt.Location = new System.Drawing.Point(12, 12);
            this.lblPrompt.Name = "lblPrompt";
            // 
            // picCode
            // 
            this.picCode.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.picCode.Location = new System.Drawing.Point(12, 35);
            this.picCode.Name = "picCode";
            this.picCode.Size = new System.Drawing.Size(160, 50);
            this.picCode.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            // 
            // lnkRefresh
            // 
            this.lnkRefresh.AutoSize = true;
            this.lnkRefresh.Location = new System.Drawing.Point(180, 70);
            this.lnkRefresh.Name = "lnkRefresh";
            this.lnkRefresh.Text = "看不清，换一张";
            this.lnkRefresh.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.lnkRefresh_LinkClicked);
            // 
            // txtCode
            // 
            this.txtCode.Location = new System.Drawing.Point(12, 95);
            this.txtCode.Name = "txtCode";
            this.txtCode.Size = new System.Drawing.Size(160, 21);
            // 
            // lblMessage
            // 
            this.lblMessage.ForeColor = System.Drawing.Color.Red;
            this.lblMessage.Location = new System.Drawing.Point(12, 122);
            this.lblMessage.Name = "lblMessage";
            this.lblMessage.Size = new System.Drawing.Size(270, 18);
            // 
            // btnOk
            // 
            this.btnOk.Location = new System.Drawing.Point(126, 145);
            this.btnOk.Name = "btnOk";
            this.btnOk.Size = new System.Drawing.Size(75, 23);
            this.btnOk.Text = "确定";
            this.btnOk.Click += new System.EventHandler(this.btnOk_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.Location = new System.Drawing.Point(207, 145);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.Text = "取消";
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // InputImageCode
            // 
            this.AcceptButton = this.btnOk;
            this.ClientSize = new System.Drawing.Size(294, 180);
            this.ControlBox = false;
            this.Controls.Add(this.lblPrompt);
            this.Controls.Add(this.picCode);
            this.Controls.Add(this.lnkRefresh);
            this.Controls.Add(this.txtCode);
            this.Controls.Add(this.lblMessage);
            this.Controls.Add(this.btnOk);
            this.Controls.Add(this.btnCancel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Name = "InputImageCode";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "请输入验证码";
            ((System.ComponentModel.ISupportInitialize)(this.picCode)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.Label lblPrompt;
        private System.Windows.Forms.PictureBox picCode;
        private System.Windows.Forms.LinkLabel lnkRefresh;
        private System.Windows.Forms.TextBox txtCode;
        private System.Windows.Forms.Label lblMessage;
        private System.Windows.Forms.Button btnOk;
        private System.Windows.Forms.Button btnCancel;
    }
}
