/*
 * Lists every saved account of every posting site and logs in the checked ones on worker threads.
 * Initial fills _users and the list view in the same order, so a checked row index also indexes
 * _users. btnLogin_Click hands each checked account to PostThreadManager. Login gets that
 * account's poster from PostHouseDataManager and runs its login, and SetState writes the result
 * into the status column on the UI thread.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Forms;
using HouseCommon;
using HousePostBaseManager;

namespace HouseClient
{
    /// <summary>
    /// 登录网站：列出用户在各发房网站上保存的账号，选中的账号用该网站的发房类登录（与发房时的登录相同），
    /// 显示结果。pnlMain 放在主窗口的选项卡里。
    /// </summary>
    public class AutoLoginForm : BaseForm
    {
        /// <summary>
        /// This list runs parallel to lvUsers.Items by position, and Initial clears and rebuilds
        /// both together.
        /// </summary>
        private readonly List<SiteUserInfo> _users = new List<SiteUserInfo>();

        public AutoLoginForm()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 登录结果在这个控件的线程上显示
        /// </summary>
        public Control InvokeControl { get; set; }

        /// <summary>
        /// 重新列出账号
        /// </summary>
        public void Initial()
        {
            _users.Clear();
            this.lvUsers.Items.Clear();
            foreach (PostWebSite site in PostWebSiteManager.Instance.WebSiteList)
            {
                foreach (PostWebSiteUser user in site.Users)
                {
                    _users.Add(new SiteUserInfo { Id = user.Id, SiteName = site.SiteKeyName, UserName = user.UserName, Password = user.Password, WebSite = site });
                    // Sites without an entry in CreateManager.PostClasses are marked unsupported
                    // but can still be checked. Login then reports failure if no poster is
                    // returned.
                    ListViewItem item = new ListViewItem(new[] { site.SiteName, user.UserName, CreateManager.PostClasses.ContainsKey(site.SiteKeyName) ? "未登录" : "不支持该网站" });
                    this.lvUsers.Items.Add(item);
                }
            }
        }

        private void btnLogin_Click(object sender, EventArgs e)
        {
            if (this.lvUsers.CheckedIndices.Count == 0)
            {
                ShowInfo("请勾选要登录的账号");
                return;
            }
            foreach (int index in this.lvUsers.CheckedIndices)
            {
                SetState(index, "正在登录...");
                // Each iteration captures its own index, so every worker updates the row it was
                // started for.
                PostThreadManager.Instace.GetUseThread(() => Login(_users[index], (ok, msg) => SetState(index, ok ? "登录成功" : "登录失败 " + msg)), _users[index]);
            }
        }

        /// <summary>
        /// 用发房引擎为该账号保留的发房类实例登录 user（转载房源以它的会话取网页）：先看是否已登录，未登录时执行该类的登录，结果交给 callback
        /// </summary>
        public static void Login(SiteUserInfo user, Action<bool, string> callback)
        {
            HousePostBase poster = PostHouseDataManager.Instance.GetPoster(user);
            if (poster == null)
            {
                callback(false, "不支持该网站：" + user.SiteName);
                return;
            }
            // 结果记在发房类上：登录失败的会话不算已登录，转载房源不用它
            Action<bool, string> done = callback;
            // The wrapper sets poster.IsLogin before passing the result on. Because it is also
            // stored as LoginCallback, a result that LoginProc reports later updates IsLogin too.
            callback = (ok, msg) =>
            {
                poster.IsLogin = ok;
                done(ok, msg);
            };
            poster.LoginCallback = callback;
            try
            {
                // An already logged-in poster reports success at once, without running LoginProc.
                if (poster.CheckLogin())
                {
                    callback(true, string.Empty);
                    return;
                }
                // 登录过程是发房类受保护的 LoginProc（发房引擎在 HousePostBase.Run 里调用的也是它），结果由它调 LoginCallback
                typeof(HousePostBase).GetMethod("LoginProc", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(poster, null);
            }
            catch (Exception ex)
            {
                // Reflection wraps exceptions thrown inside LoginProc in
                // TargetInvocationException. The inner exception is unwrapped so the log and the
                // callback show the real error.
                Exception inner = ex is TargetInvocationException && ex.InnerException != null ? ex.InnerException : ex;
                LogManager.Error("AutoLoginForm.Login " + user.SiteName, inner);
                callback(false, inner.Message);
            }
        }

        private void SetState(int index, string state)
        {
            // This falls back to the list view when InvokeControl is unset. From a worker thread
            // the update is queued with BeginInvoke, which does not wait for it.
            Control control = InvokeControl ?? this.lvUsers;
            if (control.InvokeRequired)
            {
                control.BeginInvoke(new Action(() => this.lvUsers.Items[index].SubItems[2].Text = state));
            }
            else
            {
                this.lvUsers.Items[index].SubItems[2].Text = state;
            }
        }

        #region 窗体设计器生成的代码

        private void InitializeComponent()
        {
            this.pnlMain = new System.Windows.Forms.Panel();
            this.lvUsers = new System.Windows.Forms.ListView();
            this.colSite = new System.Windows.Forms.ColumnHeader();
            this.colUser = new System.Windows.Forms.ColumnHeader();
            this.colState = new System.Windows.Forms.ColumnHeader();
            this.pnlTop = new System.Windows.Forms.Panel();
            this.btnLogin = new System.Windows.Forms.Button();
            this.pnlMain.SuspendLayout();
            this.pnlTop.SuspendLayout();
            this.SuspendLayout();
            //
            // pnlMain
            //
            this.pnlMain.Controls.Add(this.lvUsers);
            this.pnlMain.Controls.Add(this.pnlTop);
            this.pnlMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlMain.Name = "pnlMain";
            this.pnlMain.Size = new System.Drawing.Size(600, 400);
            //
            // lvUsers
            //
            this.lvUsers.CheckBoxes = true;
            this.lvUsers.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] { this.colSite, this.colUser, this.colState });
            this.lvUsers.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lvUsers.FullRowSelect = true;
            this.lvUsers.Name = "lvUsers";
            this.lvUsers.View = System.Windows.Forms.View.Details;
            this.colSite.Text = "网站";
            this.colSite.Width = 150;
            this.colUser.Text = "账号";
            this.colUser.Width = 150;
            this.colState.Text = "状态";
            this.colState.Width = 250;
            //
            // pnlTop
            //
            this.pnlTop.Controls.Add(this.btnLogin);
            this.pnlTop.Dock = System.Windows.Forms.DockStyle.Top;
            this.pnlTop.Name = "pnlTop";
            this.pnlTop.Size = new System.Drawing.Size(600, 32);
            //
            // btnLogin
            //
            this.btnLogin.Location = new System.Drawing.Point(4, 4);
            this.btnLogin.Name = "btnLogin";
            this.btnLogin.Size = new System.Drawing.Size(100, 24);
            this.btnLogin.Text = "登录所选账号";
            this.btnLogin.Click += new System.EventHandler(this.btnLogin_Click);
            //
            // AutoLoginForm
            //
            this.ClientSize = new System.Drawing.Size(600, 400);
            this.Controls.Add(this.pnlMain);
            this.Name = "AutoLoginForm";
            this.Text = "登录网站";
            this.pnlTop.ResumeLayout(false);
            this.pnlMain.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.Panel pnlMain;
        private System.Windows.Forms.ListView lvUsers;
        private System.Windows.Forms.ColumnHeader colSite;
        private System.Windows.Forms.ColumnHeader colUser;
        private System.Windows.Forms.ColumnHeader colState;
        private System.Windows.Forms.Panel pnlTop;
        private System.Windows.Forms.Button btnLogin;

        #endregion
    }
}
