/*
 * Login window that doubles as the lock screen. A first login clears cached posting data, opens
 * MainForm and hides itself. While RootForm is set, the same button unlocks instead: it shows the
 * hidden main form again, or closes it when IsLoginExit is set. After any successful login a timer
 * pings the server once a minute. If IsClose is set, a user close only hides the window; otherwise
 * the timer stops once the close goes through.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using HouseClient.UI;
using HouseCommon;

namespace HouseClient;

/// <summary>
/// 登录窗体：登录后打开主窗体并保持在线；锁屏时由它解锁（或输入密码后退出）
/// </summary>
public class ClientLoginForm : BaseForm
{
    /// <summary>
    /// Keep-alive period in milliseconds: 60 × 1000 = 60000, one minute. It is also used as the
    /// delay before the first tick.
    /// </summary>
    private const int KeepAliveInterval = 60 * 1000;

    private Label lbUserName;
    private Label lbPassword;
    private TextBox txtUserName;
    private TextBox txtPassword;
    private Button btnLogin;
    private Button btnCancel;

    /// <summary>
    /// This is null while no keep-alive runs. StartKeepAlive replaces it and StopKeepAlive disposes
    /// it.
    /// </summary>
    private System.Threading.Timer _keepAliveTimer;

    public ClientLoginForm()
    {
        InitializeComponent();
    }

    /// <summary> 从托盘打开的登录窗体：关闭时只隐藏，回到锁定状态 </summary>
    public bool IsClose { get; set; }

    /// <summary> 从托盘“退出”打开：输入密码后退出程序 </summary>
    public bool IsLoginExit { get; set; }

    /// <summary> 锁屏时被隐藏的主窗体 </summary>
    public Form RootForm { get; set; }

    public List<MarqueeItem> SystemNotify
    {
        get { return LoginHelper.SystemNotify; }
    }

    public string ShareInfo
    {
        get { return LoginHelper.ShareInfo; }
    }

    /// <summary> 锁屏：只能用当前用户解锁 </summary>
    public void Lock()
    {
        // Fixes the user name to the current user, so only that account's password can unlock.
        txtUserName.Text = HouseGlobal.CurrentUser.UserName;
        txtUserName.ReadOnly = true;
    }

    public void ClearPassword()
    {
        txtPassword.Text = string.Empty;
    }

    public void StopKeepAlive()
    {
        if (_keepAliveTimer != null)
        {
            _keepAliveTimer.Dispose();
            _keepAliveTimer = null;
        }
    }

    private void StartKeepAlive()
    {
        StopKeepAlive();
        // System.Threading.Timer fires on a thread-pool thread, so KeepAliveProc must not touch
        // any controls.
        _keepAliveTimer = new System.Threading.Timer(KeepAliveProc, null, KeepAliveInterval, KeepAliveInterval);
    }

    private void KeepAliveProc(object state)
    {
        // Failures are only logged. The timer keeps running and the next tick tries again.
        try
        {
            if (!LoginHelper.KeepAlive())
            {
                LogManager.Error("ClientLoginForm.KeepAlive: the server no longer accepts " + HouseGlobal.CurrentUser.UserName);
            }
        }
        catch (Exception ex)
        {
            LogManager.Error("ClientLoginForm.KeepAlive", ex);
        }
    }

    private void btnLogin_Click(object sender, EventArgs e)
    {
        string userName = txtUserName.Text.Trim();
        if (userName.Length == 0)
        {
            ShowError("请输入用户名", txtUserName);
            return;
        }
        if (txtPassword.Text.Length == 0)
        {
            ShowError("请输入密码", txtPassword);
            return;
        }
        string error;
        // Login runs synchronously on the UI thread, so the button is disabled and a wait cursor
        // shown until it returns.
        Cursor = Cursors.WaitCursor;
        btnLogin.Enabled = false;
        bool ok = LoginHelper.Login(userName, txtPassword.Text, out error);
        btnLogin.Enabled = true;
        Cursor = Cursors.Default;
        if (!ok)
        {
            ShowError(error, txtPassword);
            return;
        }
        StartKeepAlive();
        if (RootForm != null)
        {
            // 锁屏后重新登录
            Form root = RootForm;
            RootForm = null;
            // In exit mode, a correct password closes the main form, and this form returns without
            // showing anything again.
            if (IsLoginExit)
            {
                root.Close();
                return;
            }
            IsClose = false;
            txtUserName.ReadOnly = false;
            root.ShowInTaskbar = true;
            root.Visible = true;
            Visible = false;
            return;
        }
        // 注销后登录的用户不用上一个用户的网站列表、网站账号和已登录网站的会话
        PostHouseDataManager.Instance.Clear();
        PostWebSiteManager.Instance.ClearCachePostList();
        MainForm mainForm = new MainForm();
        mainForm.LoginForm = this;
        mainForm.Show();
        Visible = false;
    }

    private void btnCancel_Click(object sender, EventArgs e)
    {
        Close();
    }

    protected override void OnFormClosing(FormClosingEventArgs e)
    {
        // Only a close by the user is turned into hiding. Closes from code or the system go ahead.
        if (IsClose && !IsLoginExit && e.CloseReason == CloseReason.UserClosing)
        {
            e.Cancel = true;
            Visible = false;
        }
        base.OnFormClosing(e);
        if (!e.Cancel)
        {
            StopKeepAlive();
        }
    }

    private void InitializeComponent()
    {
        this.lbUserName = new Label();
        this.lbPassword = new Label();
        this.txtUserName = new TextBox();
        this.txtPassword = new TextBox();
        this.btnLogin = new Button();
        this.btnCancel = new Button();
        this.SuspendLayout();
        this.lbUserName.Location = new Point(30, 28);
        this.lbUserName.Size = new Size(60, 20);
        this.lbUserName.Text = "用户名：";
        this.txtUserName.Location = new Point(95, 25);
        this.txtUserName.MaxLength = 50;
        this.txtUserName.Size = new Size(170, 21);
        this.txtUserName.TabIndex = 0;
        this.lbPassword.Location = new Point(30, 63);
        this.lbPassword.Size = new Size(60, 20);
        this.lbPassword.Text = "密  码：";
        this.txtPassword.Location = new Point(95, 60);
        this.txtPassword.MaxLength = 50;
        this.txtPassword.PasswordChar = '*';
        this.txtPassword.Size = new Size(170, 21);
        this.txtPassword.TabIndex = 1;
        this.btnLogin.Location = new Point(95, 100);
        this.btnLogin.Size = new Size(75, 25);
        this.btnLogin.TabIndex = 2;
        this.btnLogin.Text = "登录";
        this.btnLogin.Click += new EventHandler(this.btnLogin_Click);
        this.btnCancel.Location = new Point(190, 100);
        this.btnCancel.Size = new Size(75, 25);
        this.btnCancel.TabIndex = 3;
        this.btnCancel.Text = "取消";
        this.btnCancel.Click += new EventHandler(this.btnCancel_Click);
        this.AcceptButton = this.btnLogin;
        this.ClientSize = new Size(300, 150);
        this.Controls.Add(this.lbUserName);
        this.Controls.Add(this.txtUserName);
        this.Controls.Add(this.lbPassword);
        this.Controls.Add(this.txtPassword);
        this.Controls.Add(this.btnLogin);
        this.Controls.Add(this.btnCancel);
        this.FormBorderStyle = FormBorderStyle.FixedSingle;
        this.MaximizeBox = false;
        this.StartPosition = FormStartPosition.CenterScreen;
        this.Text = "登录";
        this.ResumeLayout(false);
        this.PerformLayout();
    }
}
