/*
 * Part of the main window that reports sync status, locks and unlocks the screen through a tray
 * icon and the login form, queues refresh, delete and repost jobs, opens tool tabs and shows
 * reminder popups. Refresh and delete first show a modal site-selection dialog whose result is
 * kept in tempRefreshForm or tempDeleteForm; BeginRefresh or BeginDelete then read it, queue jobs
 * on PostHouseDataManager, and DoPost prepares the status window before starting the manager. The
 * manager reports back from other threads through handlers that marshal to the UI with Invoke or
 * BeginInvoke. A timer callback compares the clock with the saved refresh times and the
 * personal-house count, and triggers scheduled refreshes and reminders. Tool tabs are looked up by
 * title text or by the object in Tag, and a new tab is built only when no match is found.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Text;
using System.Threading;
using System.Web;
using System.Windows.Forms;
using DiskCommon;
using Melrovik.Client.Controls;
using HouseClient;
using HouseClient.CouldAres;
using HouseClient.HouseManage.HasRentedHouse;
using HouseClient.HouseManage.HasRentedHouse.UI;
using HouseClient.UI;
using HouseClient.WebInfoExtracter;
using HouseClient.WebInfoExtracter.UI;
using HouseClient.WebInfoImport;
using HouseClient.WorkerRemind.UI;
using HouseCommon;
using WorkerRemind;

namespace HouseClient
{
    public partial class MainForm : Form
    {
        #region 常量、全局变量
        /// <summary>
        /// 刷新本地数据列表
        /// </summary>
        /// <param name="upload">待上传数量</param>
        /// <param name="download">待下载数量</param>
        /// <param name="isRrefresh">是否刷新列表数据</param>
        private void RefreshCurList(int upload, int download, bool isRrefresh)
        {
            // The text is built from whichever counts are positive. With upload 3 and download 2
            // both sentences are joined by a full-width comma; with only download 2 the download
            // sentence stands alone.
            string showMsg = null;
            // Only counts above zero add text, so zero or negative counts are treated as nothing
            // pending.
            if (upload > 0)
            {
                showMsg = "有 " + upload.ToString() + " 条数据等待上传网盘";
            }
            if (download > 0)
            {
                string str = "有 " + download.ToString() + " 条数据等待下载";
                if (!String.IsNullOrEmpty(showMsg))
                {
                    showMsg = showMsg + "，" + str;
                }
                else
                {
                    showMsg = str;
                }
            }
            // When neither count added text, the sync-complete message is shown.
            if (String.IsNullOrEmpty(showMsg))
            {
                showMsg = "数据同步已完成";
            }
            ShowTip(showMsg);
            // When refresh is requested, the search button handler is run with a null sender,
            // which reloads the list with the current search settings.
            if (isRrefresh)
            {
                btnSearch_Click(null, EventArgs.Empty);
            }
        }

        /// <summary>
        /// 提示信息
        /// </summary>
        /// <param name="msg">消息提示</param>
        private void ShowDiskInfo(string msg)
        {
            // A new DiskRegister window is created on every call; no earlier instance is reused or
            // closed here.
            DiskRegister disk = new DiskRegister();
            disk.Icon = this.Icon;
            // A null or empty message leaves the window's own status text unchanged.
            if (!String.IsNullOrEmpty(msg))
            {
                disk.SetStatus(msg);
            }
            disk.ShowInTaskbar = true;
            disk.Show();
        }

        /// <summary>
        /// 绑定网盘
        /// </summary>
        /// <param name="msg"></param>
        private void BindCloudUser(string msg)
        {
            // When the helper reports it is not enabled, nothing is shown at all.
            if (DiskCommon.Disk115Helper.Enabled)
            {
                ShowDiskInfo(msg);
            }
        }

        #endregion

        #region 锁屏功能
        /// <summary>
        /// 锁定屏幕功能
        /// </summary>
        private void LockInit()
        {
            // Only prepares the tray icon and wires the handlers; the icon stays hidden until
            // LockScreen or ShowTaskIcon makes it visible.
            pnlMarquee.InvokeControl = this;
            niTip.Icon = this.Icon;
            niTip.Visible = false;
            niTip.BalloonTipIcon = ToolTipIcon.Info;
            // The user name is read once here, so the balloon title keeps the name that was
            // current when this ran.
            niTip.BalloonTipTitle = "亲爱的 " + HouseGlobal.CurrentUser.UserName + " 您好";
            niTip.BalloonTipText = "您的房客通已经锁定，请 双击此图标 或 点击鼠标右键 重新登录";
            niTip.MouseMove += new MouseEventHandler(niTip_MouseMove);
            niTip.BalloonTipShown += new EventHandler(niTip_BalloonTipShown);
            niTip.BalloonTipClosed += new EventHandler(niTip_BalloonTipClosed);
            // Whenever the main window becomes visible again, the login form is hidden by
            // MainForm_VisibleChanged.
            VisibleChanged += new EventHandler(MainForm_VisibleChanged);
        }

        private void LockLoad()
        {
            // Copies the system notices and the share message that the login form collected into
            // this window.
            pnlMarquee.ReSetList(LoginForm.SystemNotify);
            _ShareMesage = LoginForm.ShareInfo;
            // Shows the share popup only when the copied message is non-empty.
            NotifyShareHouse();
            //加载非首页需要重新加载的东西// 右下角提示加载信息，将登录时候的信息传送过来
            if (LoginForm != null)
            {
                //初始化插件资源
                LoginForm.Visible = true;
                // Setting Visible to true and then false makes the login form go through being
                // shown once while it ends up hidden.
                LoginForm.Visible = false;
            }
            // Removing before adding keeps a single subscription even when LockLoad runs more than
            // once, because removing a delegate that was never added does nothing.
            LoginForm.FormClosing -= new FormClosingEventHandler(LoginForm_FormClosing);
            LoginForm.FormClosing += new FormClosingEventHandler(LoginForm_FormClosing);
        }

        private void niTip_BalloonTipShown(object sender, EventArgs e)
        {
            // _isShow records that a balloon is on screen, so mouse moves over the icon do not
            // show it again.
            _isShow = true;
        }

        private void niTip_BalloonTipClosed(object sender, EventArgs e)
        {
            // Once the balloon closes, the next mouse move over the icon can show it again.
            _isShow = false;
        }
        /// <summary>
        /// 鼠标移动显示解锁提示
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void niTip_MouseMove(object sender, MouseEventArgs e)
        {
            if (!_isShow)
            {
                // Shows the unlock hint with a requested timeout of 5000 ms, only while no balloon
                // is showing.
                niTip.ShowBalloonTip(5000);
            }
        }
        /// <summary>
        /// 进入窗体关闭时候的情况
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void LoginForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            try
            {
                // The tray icon is hidden only when no earlier handler has cancelled the close.
                if (!e.Cancel)
                {
                    niTip.Visible = false;
                }
                // 关闭房源编辑界面，房源编辑中有时无法正常关闭
                if (ShowPostDataDetail.Current != null)
                {
                    // The close sits in its own try so that a failure is logged and Current is
                    // still cleared and the thread and task cleanup below still run.
                    if (!ShowPostDataDetail.Current.IsDisposed)
                    {
                        try
                        {
                            ShowPostDataDetail.Current.Close();
                        }
                        catch (Exception ex)
                        {
                            LogManager.Error("LoginForm_FormClosing.error", ex);
                        }
                    }
                    // Cleared whether or not the window was already disposed, so later code sees
                    // no current editor.
                    ShowPostDataDetail.Current = null;
                }
                // 关闭所有发布线程
                PostThreadManager.Instace.Clear();
                //取消所有异步任务加载
                CouldHelper.Clear();
            }
            catch (Exception ex)
            {
                // Any failure in the cleanup is logged and swallowed so the login form can still
                // close.
                LogManager.Error("LoginForm_FormClosing", ex);
            }
        }
        /// <summary>
        /// 锁定屏幕
        /// </summary>
        private void LockScreen()
        {
            // The main window leaves the taskbar and hides, the login form is locked and its
            // password cleared, and the tray icon becomes the only way back through double-click
            // or its menu.
            ShowInTaskbar = false;
            LoginForm.Lock();
            LoginForm.ClearPassword();
            Visible = false;
            // RootForm points the login form back at this window.
            LoginForm.RootForm = this;
            niTip.Visible = true;
        }

        public void ShowTaskIcon()
        {
            // Makes the tray icon visible without hiding this window or locking the login form.
            niTip.Visible = true;
        }
        #region 锁屏菜单操作
        /// <summary>
        /// 登录菜单事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cmNotifyIconLogin_Click(object sender, EventArgs e)
        {
            // Brings back the login form and hides the tray icon; the flags are set to IsClose
            // true and IsLoginExit false before the user acts on the form.
            LoginForm.Visible = true;
            niTip.Visible = false;
            LoginForm.IsClose = true;
            LoginForm.IsLoginExit = false;
        }

        private void niTip_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            // Double-clicking the tray icon behaves exactly like the login menu item.
            cmNotifyIconLogin_Click(sender, e);
        }
        /// <summary>
        /// 修改显示方式
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MainForm_VisibleChanged(object sender, EventArgs e)
        {
            // Only the change to visible matters; hiding the main window leaves the login form as
            // it is.
            if (Visible)
            {
                if (LoginForm.Visible)
                {
                    LoginForm.Visible = false;
                }
            }
        }
        /// <summary>
        /// 退出菜单事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cmNotifyIconExit_Click(object sender, EventArgs e)
        {
            // Exit reuses the login path to show the login form and then sets IsLoginExit to true,
            // overriding the false set just before.
            cmNotifyIconLogin_Click(sender, e);
            LoginForm.IsLoginExit = true;
        }
        #endregion
        #endregion

        #region 刷新房源

        /// <summary>
        /// 初始化发房和刷新的状态
        /// </summary>
        private void PostAndRefreshInit()
        {
            // The handlers are kept as Action delegates so the manager's callbacks can pass them
            // to Invoke on the UI thread.
            ShowPostDetailHandler = new Action(ShowPostDetail);
            RefreshPostDetailHandler = new Action(RefreshPostDetail);
            // The manager calls these two methods from its own threads; both marshal to the UI
            // before touching the status window.
            PostHouseDataManager.Instance.ShowPostStatusWindow = ShowPostStatusWindowHandler;
            PostHouseDataManager.Instance.RefreshStatusWindow = RefreshPostStatusWindowHandler;
            // 发房和登录网站要输入验证码时，在界面线程上弹出验证码窗口
            PostHouseDataManager.Instance.InputImageCodeHandler = args => BeginInvoke(new Action(() => InputImageCode.Open(this, args, string.Empty)));
            // 上次保存的定时刷新时间
            SetRefreshTimes(RefreshSetting.Load());
        }

        /// <summary>
        /// 定时刷新的时间点（“刷新设置”保存的或上次保存的）交给 PostEnableSiteManage
        /// </summary>
        private static void SetRefreshTimes(Dictionary<int, List<int>> result)
        {
            // Flattens the setting into pairs, with Width as the key and Height as
            // each listed value. For example, {9: [0, 30]} becomes (9, 0) and (9,
            // 30).
            List<Size> refreshTimes = new List<Size>(10);
            // An empty dictionary leaves the list empty, and remindTimerCallBack then never starts
            // a scheduled refresh.
            foreach (KeyValuePair<int, List<int>> item in result)
            {
                foreach (int first in item.Value)
                {
                    refreshTimes.Add(new Size(item.Key, first));
                }
            }
            // The whole list is replaced. The timer compares Size(hour, minute) against it, so a
            // saved {9: [0, 30]} fires at 09:00 and 09:30.
            PostEnableSiteManage.Instance.RefreshTimes = refreshTimes;
        }
        /// <summary>
        /// 刷新按钮事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnRefreshHouse_Click(object sender, EventArgs e)
        {
            // Works on the rows currently selected in the list; with none selected only a tip is
            // shown.
            List<HouseData> list = this.CurSelectList;
            if (list.Count > 0)
            {
                RefreshHouseDataList(list);
            }
            else
            {
                ShowTip("请选择要刷新的房源");
            }
        }

        /// <summary>
        /// 刷新选择的列表
        /// </summary>
        /// <param name="list">房源列表</param>
        private void RefreshHouseDataList(List<HouseData> list)
        {
            // The dialog is shown modally, so IsSave is read only after the user has closed it; a
            // cancelled dialog ends here without any message.
            SelectPostSite selectSiteForm = CreateSelectPostDialog(PostAction.Refresh);
            if (selectSiteForm.IsSave)
            {
                // Kept in a field because BeginRefresh reads the chosen sites and accounts later,
                // possibly from the download callback.
                tempRefreshForm = selectSiteForm;
                // With no site selected nothing is queued and no tip is shown.
                if (tempRefreshForm.SelectSiteList.Count > 0)
                {
                    // In network save mode the houses are downloaded first, and only the houses
                    // returned in the callback's list are refreshed.
                    if (HouseGlobal.CurrentUser.SaveModel == HouseSaveMode.Net)
                    {
                        //如果房源保存在网盘，先需要判断房源是否在本地
                        ShowTip("正在准备下载房源，请等待...");
                        CouldHelper.DownloadList(list, (dList) =>
                        {
                            // An empty downloaded list means nothing could be fetched, so a
                            // failure tip is shown instead of queuing an empty refresh.
                            if (dList.Count > 0)
                            {
                                BeginRefresh(dList);
                            }
                            else
                            {
                                ShowTip("下载房源失败");
                            }
                        });
                        
                    }
                    else
                    {
                        BeginRefresh(list);
                    }
                }
            }
        }
        /// <summary>
        /// 删除房源
        /// </summary>
        /// <param name="list">房源列表</param>
        private void BeginDelete(List<HouseData> list)
        {
            // Depends on tempDeleteForm having been set by a delete dialog before this call.
            List<SiteUserInfo> siteList = GetSiteUserListByPostUser(tempDeleteForm.SelectSiteList, tempDeleteForm.SelectedAccountsIndex);
            PostHouseDataManager.Instance.AddDeleteInfo(siteList, list);
            // DoPost prepares the status window and starts the manager with the newly queued
            // delete jobs.
            DoPost();
        }


        /// <summary>
        /// 开始刷新放到线程中执行
        /// </summary>
        /// <param name="list"></param>
        private void BeginRefresh(List<HouseData> list)
        {
            // Builds the account list from the sites and account selection saved from the refresh
            // dialog.
            List<SiteUserInfo> siteList = GetSiteUserListByPostUser(tempRefreshForm.SelectSiteList, tempRefreshForm.SelectedAccountsIndex);
            DateTime? postTime = null;
            // A time chosen in the dialog wins; otherwise, when PostMinute is positive, the server
            // time is used; otherwise postTime stays null. For example, no dialog time and
            // PostMinute 5 gives the server time.
            if (tempRefreshForm.PostTime != null || PostEnableSiteManage.Instance.PostMinute > 0)
            {
                if (tempRefreshForm.PostTime != null)
                {
                    postTime = tempRefreshForm.PostTime;
                }
                else
                {
                    postTime = HouseGlobal.SrvDateTime;
                }
            }
            // The same postTime is used for every selected house and account.
            PostHouseDataManager.Instance.AddRefreshInfo(siteList, list, postTime);
            // 执行刷新
            DoPost();
        }

        /// <summary>
        /// 定时刷新：发布过的房源在发布时的网站、账号上刷新，与刷新按钮同走 AddRefreshInfo、DoPost；
        /// 服务到期的网站和刷新按钮一样不能选
        /// </summary>
        private void RefreshPostedHouses()
        {
            // Only sites with EnabledPost set are used.
            List<PostWebSite> sites = PostWebSiteManager.Instance.WebSiteList.FindAll(s => s.EnabledPost);
            // Same time rule as BeginRefresh, but without a dialog time: the server time when
            // PostMinute is positive, else null.
            DateTime? postTime = PostEnableSiteManage.Instance.PostMinute > 0 ? HouseGlobal.SrvDateTime : (DateTime?)null;
            // A null account selection is passed, and one refresh job is queued per account using
            // the houses the local database lists as posted under that site and user name.
            foreach (SiteUserInfo user in GetSiteUserListByPostUser(sites, null))
            {
                PostHouseDataManager.Instance.AddRefreshInfo(new List<SiteUserInfo> { user }, HouseDbHelper.GetPostedHouses(user.WebSite.SiteId, user.UserName), postTime);
            }
            // Runs once after all jobs are queued, even when no account produced any job.
            DoPost();
        }

        public SuperUploadImage CreateSuperUploadImage(HouseImage img, string url, string picName, string contentType, string referer,string formId)
        {
            // Builds a SuperUploadImage from the given arguments, passed through in the same
            // order.
            return new SuperUploadImage(img, url, picName, contentType, referer, formId);
        }

        /// <summary>
        /// 开始执行发布任务
        /// </summary>
        private void DoPost()
        {
            // Creates the status window if it is missing or disposed, but does not show it;
            // ShowPostDetail shows it when the manager asks.
            if (showPostDataDetail == null || showPostDataDetail.IsDisposed)
            {
                showPostDataDetail = new ShowPostDataDetail();
                showPostDataDetail.Icon = this.Icon;
                showPostDataDetail.ShowInTaskbar = true;
            }
            // ReBind runs before Start so the window reflects the newly queued jobs before the
            // manager begins processing them.
            showPostDataDetail.ReBind();
            PostHouseDataManager.Instance.Start();
        }
        /// <summary>
        /// 重新加载发布信息
        /// </summary>
        private void RefreshPostDetail()
        {
            // With no live status window there is nothing to reload.
            if (showPostDataDetail != null && !showPostDataDetail.IsDisposed)
            {
                showPostDataDetail.ReLoad();
            }
        }

        private void ShowPostStatusWindowHandler()
        {
            try
            {
                // Invoke blocks the manager's thread until the UI has shown the window; any
                // exception, such as when the form's handle is gone, is ignored so that thread
                // carries on.
                Invoke(ShowPostDetailHandler);
            }
            catch
            {

            }
        }

        private void RefreshPostStatusWindowHandler()
        {
            try
            {
                // Same pattern as ShowPostStatusWindowHandler, for reloading the status window.
                Invoke(RefreshPostDetailHandler);
            }
            catch
            {

            }
        }
        /// <summary>
        /// 显示发房详情窗口
        /// </summary>
        private void ShowPostDetail()
        {
            // A window created here is also registered with OpenWindowManager.
            if (showPostDataDetail == null || showPostDataDetail.IsDisposed)
            {
                showPostDataDetail = new ShowPostDataDetail();
                showPostDataDetail.Icon = this.Icon;
                showPostDataDetail.ShowInTaskbar = true;
                OpenWindowManager.Instance.AddForm(showPostDataDetail);
            }
            // Select, setting Visible and Show together bring an existing or new window to the
            // front.
            showPostDataDetail.Select();
            if (!showPostDataDetail.Visible)
            {
                showPostDataDetail.Visible = true;
            }
            showPostDataDetail.Show();
        }

        /// <summary>
        /// 选择发房站点
        /// </summary>
        /// <param name="action">发布动作，刷新、发布、删除</param>
        /// <returns></returns>
        private SelectPostSite CreateSelectPostDialog(PostAction action)
        {
            // Stores this window in the static Instance so other code, such as the reminder
            // methods, can reach it.
            Instance = this; //将自已加入到静态对象，以便在属性事件中调用父窗口操作
            SelectPostSite selectSiteForm = new SelectPostSite();
            // Tab index 0 uses the sale type combo; any other tab uses the rental type combo.
            ComboBox cb = (this.mainTab.SelectedIndex == 0) ? cbSellHouseType : cbHouseRentType;
            selectSiteForm.IsSell = this.mainTab.SelectedIndex == 0;
            HouseDataMainType mtype = HouseDataMainType.None;
            if (cb.SelectedIndex > 0)
            {
                // Combo index n becomes the flag value 1 << n, so index 2 gives 4; index 0 keeps
                // None.
                int typeValue = 1 << (cb.SelectedIndex);
                mtype = (HouseDataMainType)typeValue;
            }
            selectSiteForm.PostType = mtype;
            selectSiteForm.Action = action;
            selectSiteForm.Initial();
            selectSiteForm.Icon = this.Icon;
            // ShowDialog blocks until the dialog closes, so callers can read IsSave and the
            // selections from the returned form.
            selectSiteForm.ShowDialog();
            return selectSiteForm;
        }
        #endregion

        #region 程序方法

        /// <summary>
        /// 配置站点列表
        /// </summary>
        private void SetPostWebSiteImage()
        {
            foreach (PostWebSite curSite in PostWebSiteManager.Instance.WebSiteList)
            {
                // Only sites whose image file is missing are downloaded; each callback saves to
                // its own site's path because foreach gives every iteration a fresh variable.
                if (!System.IO.File.Exists(curSite.SiteImagePath))
                {
                    // The image address is ServerHost followed by the site's SitePic value, and
                    // the callback casts the result to Bitmap before saving.
                    HouseHelper.Instance.DownloadImage(StringResource.ServerHost + curSite.SitePic, (image) =>
                    {
                        Bitmap bmp = (Bitmap)image;
                        // 改变所有图片文件
                        bmp.Save(curSite.SiteImagePath);
                    });
                }
            }
        }

        /// <summary>
        /// 因程序异常关闭而重新发布房源
        /// </summary>
        private void PostForAbnormalClose()
        {
            // Maps each account to the houses it was posting when the program last stopped
            // abnormally.
            Dictionary<SiteUserInfo, List<HouseData>> latestInfo = LasterPostStatus.Instance.GetLastInfo();
            if (latestInfo.Count > 0)
            {
                // On Yes, one post job is queued per account with its own house list, and posting
                // starts once for all of them.
                if (BaseForm.ShowConfirm("上次有异常关闭的发布任务，是否继续发布？") == DialogResult.Yes)
                {
                    foreach (var kp in latestInfo)
                    {
                        List<SiteUserInfo> siteList = new List<SiteUserInfo>();
                        siteList.Add(kp.Key);
                        PostHouseDataManager.Instance.AddPostInfo(siteList, kp.Value);
                    }
                    DoPost();
                    ShowTip("正在发布，请等待...");
                }
                // The saved record is cleared whatever the answer, so the same question is not
                // asked again.
                LasterPostStatus.Instance.Clear();
            }
        }
        #endregion

        #region 资源释放
        /// <summary>
        /// 释放所有资源
        /// </summary>
        public void ClearResource()
        {
            // Stops the manager's work before clearing the status window and the cached site post
            // list.
            PostHouseDataManager.Instance.Clear();
            if (showPostDataDetail != null)
            {
                showPostDataDetail.Clear();
            }
            PostWebSiteManager.Instance.ClearCachePostList();
        }
        #endregion

        #region 菜单操作
        /// <summary>
        /// 加载网站外连文本//处理本地文件在本地打开
        /// </summary>
        /// <param name="path"></param>
        private void ProcessStart(string path)
        {
            // Only existing directories are opened; file paths and missing paths are ignored
            // silently.
            if (Directory.Exists(path))
            {
                Process.Start(path);
            }
        }
        #endregion


        #region    右下角提示信息
        /// <summary>
        /// 显示右下角消息提示
        /// </summary>
        /// <param name="text">消息提示信息</param>
        private void ShowTip(string text)
        {
            try
            {
                // Failures while showing the tip are logged rather than thrown, so callers such as
                // RefreshCurList continue.
                flashTip.ShowTip(text);
            }
            catch (Exception ex)
            {
                LogManager.Error("MainForm.ShowTip", ex);
            }
        }

        /// <summary>
        /// 关闭右下角消息提示
        /// </summary>
        private void CloseTip()
        {
            // Closes the tip panel without any error handling.
            flashTip.Close();
        }
        #endregion
        #region 站点链接操作
        public void GotoWebSite(string url)
        {
            // User name and password are URL-encoded so characters such as & or spaces cannot
            // break the query string.
            IEHelper.OpenUrl(StringResource.ServerHost + url + "?username=" + HttpUtility.UrlEncode(HouseGlobal.CurrentUser.UserName) + "&password=" + HttpUtility.UrlEncode(HouseGlobal.CurrentUser.Password));
        }
        #endregion

        #region 添加工具类TabControl

        /// <summary>
        /// 添加同城合作标签面板
        /// </summary>
        private void AddCoohouse()
        {
            // The tab is found by its title text; an existing one is selected and nothing else
            // happens.
            string tabString = "同城合作";
            bool tabPageIsCreate = false;
            foreach (TabPage page in mainTab.TabPages)
            {
                if (page.Text == tabString)
                {
                    tabPageIsCreate = true;
                    mainTab.SelectedTab = page;
                    break;
                }
            }
            if (!tabPageIsCreate)
            {
                TabPage page = new TabPage(tabString);
                HouseListForm view = new HouseListForm();
                view.StartChangeBgColor(view.lblTip, HouseHelper.GetColor(16769942));
                // Find with false searches only direct children, so pnlMain must sit directly on
                // the view; adding it to the page moves it out of the view.
                page.Controls.Add(view.Controls.Find("pnlMain", false)[0]);
                // The view is kept in Tag so the page stays linked to the form that owns its
                // panel.
                page.Tag = view;
                mainTab.TabPages.Add(page);
                mainTab.SelectedTab = page;
                view.SetTipVisible(false);
                // Initial runs on a PostThreadManager thread after the tab is shown, so the tab
                // appears before its data has loaded.
                PostThreadManager.Instace.GetUseThread(() =>
                {
                    //初始化功能
                    view.Initial(HousePartnerType.Coohouse,true);
                }, null);
            }
        }
        /// <summary>
        /// 添加客源管理
        /// </summary>
        private void AddCustomerManage()
        {
            // Same steps as AddCoohouse, differing only in the tab title and the partner type
            // passed to Initial.
            string tabString = "客源管理";
            bool tabPageIsCreate = false;
            foreach (TabPage page in mainTab.TabPages)
            {
                if (page.Text == tabString)
                {
                    tabPageIsCreate = true;
                    mainTab.SelectedTab = page;
                    break;
                }
            }
            if (!tabPageIsCreate)
            {
                TabPage page = new TabPage(tabString);
                HouseListForm view = new HouseListForm();
                view.StartChangeBgColor(view.lblTip, HouseHelper.GetColor(16769942));
                page.Controls.Add(view.Controls.Find("pnlMain", false)[0]);
                page.Tag = view;
                mainTab.TabPages.Add(page);
                mainTab.SelectedTab = page;
                view.SetTipVisible(false);
                // Loads the customer view off the UI thread after its tab is already selected.
                PostThreadManager.Instace.GetUseThread(() =>
                {
                    //初始化功能菜单
                    view.Initial(HousePartnerType.CustomerManage, true);
                }, null);
            }
        }
        #endregion

        #region 房客通-->当前登录加载信息

        /// <summary>
        /// 添加房客帮帮标签面板
        /// </summary>
        private void AddHome()
        {
            // The tab is added only when PostInfos has entries after Initial; this method does not
            // check for an existing tab of the same title.
            ImMessageHelper.Instance.Initial();
            if (ImMessageHelper.Instance.PostInfos.Count > 0 )
            {
                TabPage tp = new TabPage("房客帮帮");
                ImMessageForm view = new ImMessageForm();
                // Moves the form's first control into the new tab; the form itself is not added.
                tp.Controls.Add(view.Controls[0]);
                mainTab.TabPages.Add(tp);
                // Initial is given this window, after the tab is already in place.
                view.Initial(this);
            }
 
        }

        /// <summary>
        /// 设置标题栏和状态栏信息信息
        /// </summary>
        private void ReSetStatusInfo()
        {
            string pwdResult = string.Empty;
            // The account counts as VIP while the latest date is on or after the server's current
            // day, so a date equal to today still shows VIP.
            DateTime pwdTime = GetLasterTime();
            if (pwdTime >= HouseGlobal.SrvDateTime.Date)
            {
                pwdResult = "您是 VIP 用户，过期时间：" + pwdTime.ToString("yyyy-MM-dd");
            }
            else
            {
                pwdResult = "您是 免费 用户，请您及时续费，享受更多服务";
            }
            // Uses the display name, city and mobile number of the current user together with the
            // VIP or free text.
            tsMainStatus.Text = "亲爱的 " + HouseGlobal.CurrentUser.DisplayName + "，您当前城市："+HouseGlobal.CurrentUser.City+"，" + pwdResult + " 号码：" + HouseGlobal.CurrentUser.MobileNO;
        }
        public DateTime GetLasterTime()
        {
            // The base date is the registration time plus En months when Et is "m", and plus En
            // days otherwise.
            DateTime date = DateTime.MinValue;
            if (HouseGlobal.Et == "m")
            {
                date = HouseGlobal.CurrentUser.RegisterTime.AddMonths(HouseGlobal.En);
            }
            else
            {
                date = HouseGlobal.CurrentUser.RegisterTime.AddDays(HouseGlobal.En);
            }
            // Any site whose service end time is later than the base date replaces it, so the
            // latest of all those dates wins.
            foreach (PostWebSite aa in PostWebSiteManager.Instance.WebSiteList)
            {
                if (aa.ServiceEndTime > date)
                {
                    date = aa.ServiceEndTime;
                }
            }
            // The time of day is dropped, which lets ReSetStatusInfo compare whole days.
            return date.Date;
        }
        #endregion

        #region 来自主菜单
        /// <summary>
        /// 设置发布的账号为同城账号诶
        /// </summary>
        private void ShowSaveMode()
        {
            // The dialog is modal; after it closes the search is run again so the list reflects
            // any change made.
            SetUserMode userMode = new SetUserMode();
            userMode.Icon = this.Icon;
            userMode.ShowDialog();
            this.btnSearch_Click(null, null);
        }
        #endregion

        #region 个人房源

        /// <summary>
        /// 显示个人房源
        /// </summary>
        private void ShowPersonalHouseListForm()
        {
            TabPage item = null;
            // A page is matched when its Tag is either of the two personal-house forms, so only
            // one personal tab is created.
            foreach (TabPage page in this.mainTab.TabPages)
            {
                if (page.Tag != null)
                {
                    if (page.Tag == personalHouseListForm || page.Tag ==perhouseSVHouseListForm)
                    {
                        item = page;
                        break;
                    }
                }
            }
            if (item == null)
            {
                item = new TabPage("个人房源");
                item.Font = new Font("宋体", 9F);
                mainTab.TabPages.Add(item);
                // The configured version type decides which form fills the tab;
                // personalHouseListForm is used as it already exists.
                if (ExtracterConfig.PerhouseVersionType == PerhouseVersionTypeEnum.生意管家)
                {
                    item.Tag = personalHouseListForm;
                    personalHouseListForm.Dock = DockStyle.Fill;
                    personalHouseListForm.Visible = true;
                    item.Controls.Add(personalHouseListForm.MainPanel);
                }
                else
                {
                    // The other form is created and loaded only once, then reused each time the
                    // tab is rebuilt.
                    if (perhouseSVHouseListForm == null)
                    {
                        perhouseSVHouseListForm = new PerhouseSVHouseListForm();
                        perhouseSVHouseListForm.Icon = this.Icon;
                        perhouseSVHouseListForm.TopLevel = false;
                        perhouseSVHouseListForm.ShowData();
                    }
                    item.Tag = perhouseSVHouseListForm;
                    perhouseSVHouseListForm.Dock = DockStyle.Fill;
                    perhouseSVHouseListForm.Visible = true;
                    item.Controls.Add(perhouseSVHouseListForm.MainPanel); 
                }
                
            }
            // Selects the tab and brings the main window forward whether the tab was found or just
            // created.
            this.mainTab.SelectedTab = item;
            Program.ShowWindowForAnycase(this.Text);
        }

        private void remindTimerCallBack(object state)
        {
           
            // Everything inside is logged and swallowed, so a failure in one run does not stop
            // later timer calls.
            try
            {
                // 定时刷新：刷新设置的时间点到了（每分钟查一次）
                DateTime now = DateTime.Now;
                // Matches only the exact hour and minute; at 14:05 the check looks for Size(14,
                // 5).
                if (PostEnableSiteManage.Instance.RefreshTimes.Contains(new Size(now.Hour, now.Minute)))
                {
                    // The refresh is run on the UI thread, and Invoke waits for it before the
                    // personal-house check.
                    this.Invoke(new MethodInvoker(RefreshPostedHouses));
                }

                // 个人房源
                if (ExtracterConfig.PerhouseVersionType == PerhouseVersionTypeEnum.生意管家)
                {
                    // Each early return ends this run only; the next timer call checks again.
                    if (personalHouseListForm == null)
                    {
                        return;
                    }

                    if (!SpiderManager.IsPersonalHouseSrcRemind())
                    {
                        return;
                    }

                    // Fewer than one new house means nothing to report.
                    int newHouseCount = personalHouseListForm.GetNewHouseCount();
                    if (newHouseCount < 1)
                    {
                        return;
                    }

                    // The popup window is shown only when notifications are enabled; the scrolling
                    // reminder below is added either way.
                    if (DataAccess.IsEnableNotify()) // 弹出提醒窗口
                        this.Invoke(new Action<int>(NotifyPersonalHouse), new object[] { newHouseCount });

                    // 右下角提醒
                    MarqueeItem newMarqueeItem = new MarqueeItem();
                    newMarqueeItem.Type = MarqueeItemType.MyHouse;
                    newMarqueeItem.Title = string.Format("有新的 {0} 条房源信息，请点击查看", newHouseCount);
                    // Clicking the scrolling item opens the personal-house tab.
                    newMarqueeItem.Callback = (o) =>
                    {
                        ShowPersonalHouseListForm();
                    };
                    //右下角提醒面板
                    if (lastAddRemindItem != null)
                        pnlMarquee.ReplaceWithNewOne(lastAddRemindItem, newMarqueeItem, 2);
                    else
                        pnlMarquee.AddMarqueeItem(newMarqueeItem, 2);

                    // Remembering the last item lets the next run replace it instead of adding
                    // another, so only one such reminder stays in the list.
                    lastAddRemindItem = newMarqueeItem;
                }
            }
            catch (Exception ex)
            {
                LogManager.Error("remindTimer_Elapsed error", ex);
            }
        }

        /// <summary>
        /// 通知个人房源有新数据
        /// </summary>
        /// <param name="count"></param>
        private void NotifyPersonalHouse(int count)
        {
            try
            {
                // Any earlier popup is closed first, so only one personal-house popup is open at a
                // time.
                if (personalHouseNotifyForm != null)
                {
                    if(!personalHouseNotifyForm.IsDisposed)
                        personalHouseNotifyForm.Close();
                    personalHouseNotifyForm = null;
                }
                
                // A count of zero gives a message without a number; the timer only calls this with
                // one or more.
                string msg = count == 0 ? "有新房源,点击查看." : string.Format("有 {0} 条新的房源信息，请点击查看。", count);

                personalHouseNotifyForm = new NotifyWindow("提醒", msg);
                personalHouseNotifyForm.TextClicked += new EventHandler(PersonalHouseNotifyClicked);
                personalHouseNotifyForm.TitleClicked += new EventHandler(PersonalHouseNotifyClicked);
                personalHouseNotifyForm.SetCloseButton(btnDelete.Image);
                personalHouseNotifyForm.SetBackgroudImage(ResourceManager.GetImage("Images.NotifyBg.png"));
                // Shows the popup with this window as its owner.
                personalHouseNotifyForm.Notify(this);
            }
            catch (Exception ex)
            {
                LogManager.Error("MainForm.ShowNotiryWindowProc", ex);
            }
        }


        /// <summary>
        /// 个人房源提醒--点击后动作
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void PersonalHouseNotifyClicked(object sender, EventArgs e)
        {
            // Clicking the popup's title or text opens the personal-house tab.
            ShowPersonalHouseListForm();
        }
        #endregion

        #region 工作提醒


        /// <summary>
        /// 显示工作提醒
        /// </summary>
        private void ShowWorderRemindForm()
        {
            TabPage item = null;
            foreach (TabPage page in this.mainTab.TabPages)
            {
                // The tab is matched by the reminder form held in its Tag.
                if (page.Tag == workerRemindConfigFrom)
                {
                    item = page;
                    break;
                }
            }
            if (item == null)
            {
                item = new TabPage("我的工作提醒");
                item.Font = new Font("宋体", 9F);
                item.Tag = workerRemindConfigFrom;
                workerRemindConfigFrom.Dock = DockStyle.Fill;
                workerRemindConfigFrom.Visible = true;
                // Only the form's MainPanel is placed in the tab, docked through the form's own
                // Dock setting.
                item.Controls.Add(workerRemindConfigFrom.MainPanel);
                mainTab.TabPages.Add(item);
            }
            this.mainTab.SelectedTab = item;
            Program.ShowWindowForAnycase(this.Text);
        }
        /// <summary>
        /// 进行工作提醒
        /// </summary>
        /// <param name="workerRemind">提醒日程</param>
        private void DoWorkerRemind(WorkerRemindItem workerRemind)
        {

            // Waits in 10 ms steps until this window has a handle, because BeginInvoke needs one;
            // the calling thread is held while waiting.
            while (!this.IsHandleCreated)
            {
                System.Threading.Thread.Sleep(10);
            }
            try
            {
                // Posts the popup work to the UI thread through the static Instance and passes the
                // reminder item as the argument.
                Instance.BeginInvoke(new WorkerRemindHandler(w =>
                {
                    try
                    {
                        // The same field also holds rented-house reminders, so a new reminder of
                        // either kind closes the one currently shown.
                        if (workerRemindNotifyForm != null)
                        {
                            if (!workerRemindNotifyForm.IsDisposed)
                                workerRemindNotifyForm.Close();
                            workerRemindNotifyForm = null;
                        }
                        // The message has three lines: the reminder time text, the customer with
                        // the trade type in brackets, and the house name.
                        string msg = String.Format("{0}\r\n客户:{1}[{2}]\r\n房源:{3}\r\n", w.TimeRemindPointDes, w.CustomerName,HouseDataExtend.ToDisplayString(w.TradeType), w.HouseName);
                        workerRemindNotifyForm = new NotifyWindow("工作提醒",msg);
                        // Tag keeps the reminder item on its popup window.
                        workerRemindNotifyForm.Tag = w;
                        workerRemindNotifyForm.TextClicked += new EventHandler(WorkerRemindNotifyClicked);
                        workerRemindNotifyForm.TitleClicked += new EventHandler(WorkerRemindNotifyClicked);
                        workerRemindNotifyForm.SetCloseButton(btnDelete.Image);
                        workerRemindNotifyForm.SetBackgroudImage(ResourceManager.GetImage("Images.NotifyBg.png"));
                        workerRemindNotifyForm.Notify(this);
                    }
                    catch (Exception ex)
                    {
                        LogManager.Error("MainForm.WorkerRemindNotifyProc", ex);
                    }
                }), workerRemind);
                // The calling thread then sleeps 10 seconds, so reminders delivered one after
                // another on the same thread are at least that far apart.
                System.Threading.Thread.Sleep(10000);
            }
            catch (Exception ex)
            {
                LogManager.Error("MainForm.DoWorkerRemind", ex);
            }                     
        }
        /// <summary>
        /// 点击工作提醒窗口：打开工作提醒标签页
        /// </summary>
        private void WorkerRemindNotifyClicked(object sender, EventArgs e)
        {
            // Clicking the work reminder opens the work-reminder tab.
            ShowWorderRemindForm();
        }
        private void DoHasRentedHouseRemind(HasRentedHouseRemind hasRentedHouseRemind)
        {

            // Same wait for the window handle as DoWorkerRemind.
            while (!this.IsHandleCreated)
            {
                System.Threading.Thread.Sleep(10);
            }
            try
            {
                Instance.BeginInvoke(new HasRentedHouseRemindHandler(w =>
                {
                    try
                    {
                        // Shares workerRemindNotifyForm with work reminders, so this popup
                        // replaces any open work reminder and the reverse.
                        if (workerRemindNotifyForm != null)
                        {
                            if (!workerRemindNotifyForm.IsDisposed)
                                workerRemindNotifyForm.Close();
                            workerRemindNotifyForm = null;
                        }
                        // The click handler opens the rented-house tab rather than the
                        // work-reminder tab.
                        Action<object, EventArgs> callback=(o, e) =>
                        {
                            ShowHasRentedHouseListForm();
                        };
                        StringBuilder message=new StringBuilder();
                        message.Append("\r\n");
                        // Each sentence is added only for a positive count; ChargeCount 2 and
                        // MaturityCount 0 give just the rent sentence, and when both are positive
                        // the two are appended one after the other.
                        if (w.ChargeCount>0)
                        {
                            message.AppendFormat("您有{0}条出租的房源需要收租了",w.ChargeCount);
                        }
                        if (w.MaturityCount>0)
                        {
                            message.AppendFormat("您有{0}条出租房源快到租期了",w.MaturityCount);
                        }
                        workerRemindNotifyForm = new NotifyWindow("已出租房源提醒", message.ToString());
                        workerRemindNotifyForm.Tag = w;
                        workerRemindNotifyForm.TextClicked += new EventHandler(callback);
                        workerRemindNotifyForm.TitleClicked += new EventHandler(callback);
                        workerRemindNotifyForm.SetCloseButton(btnDelete.Image);
                        workerRemindNotifyForm.SetBackgroudImage(ResourceManager.GetImage("Images.NotifyBg.png"));
                        workerRemindNotifyForm.Notify(this);
                    }
                    catch (Exception ex)
                    {
                        LogManager.Error("MainForm.HasRentedHouseRemind", ex);
                    }
                }), hasRentedHouseRemind);
                // As in DoWorkerRemind, the calling thread sleeps 10 seconds after posting.
                System.Threading.Thread.Sleep(10000);
            }
            catch (Exception ex)
            {
                LogManager.Error("MainForm.HasRentedHouseRemind", ex);
            }                     
        }
        /// <summary>
        /// 显示已出租房源标签页
        /// </summary>
        private void ShowHasRentedHouseListForm()
        {
            TabPage item = null;
            foreach (TabPage page in this.mainTab.TabPages)
            {
                // The tab is matched by the rented-house form held in its Tag.
                if (page.Tag == hasRentedHouseListForm)
                {
                    item = page;
                    break;
                }
            }
            if (item == null)
            {
                item = new TabPage("已出租房源管理");
                item.Font = new Font("宋体", 9F);
                item.Tag = hasRentedHouseListForm;
                hasRentedHouseListForm.Dock = DockStyle.Fill;
                hasRentedHouseListForm.Visible = true;
                item.Controls.Add(hasRentedHouseListForm.MainPanel);
                mainTab.TabPages.Add(item);
            }
            this.mainTab.SelectedTab = item;
            // Brings the main window forward after selecting the tab.
            Program.ShowWindowForAnycase(this.Text);
        }
        /// <summary>
        /// 打开更多列表
        /// </summary>
        private void ShowStoresHouseDataForm()
        {
            hasRentedHouseListForm.TopLevel = false;
            
            TabPage item = null;
            this.mainTab.SelectedTab = item;
            Program.ShowWindowForAnycase(this.Text);
        }
        #endregion
        #region 网站房源导入
        public void ShowImportWebsiteHouseForm()
        {
            ShowImportWebsiteHouseForm(string.Empty);
        }
        /// <summary>
        /// 显示转载房源窗口
        /// </summary>
        public void ShowImportWebsiteHouseForm(string defaultWebsiteKey)
        {
            // The import form is built once and reused while alive, so the handlers and
            // DefaultWebsiteKey are set only on creation and a later key is not applied to an
            // existing form.
            if(_webInfoImportForm==null || _webInfoImportForm.IsDisposed)
            {
                _webInfoImportForm = new WebInfoImportForm();
                _webInfoImportForm.Icon = this.Icon;
                _webInfoImportForm.GetProxyUrlHandler = PostHouseDataManager.GetProxyUrlProc;
                _webInfoImportForm.GetCurrentProxyHandler = PostHouseDataManager.GetCurrentProxyStateProc;
                _webInfoImportForm.GetCurrentProxyDocumentHandler = PostHouseDataManager.GetCurrentProxyDocumentProc;
                _webInfoImportForm.DefaultWebsiteKey = defaultWebsiteKey;
            }
            // Run is called before Show on every call, including when the form already exists.
            _webInfoImportForm.Run();
            _webInfoImportForm.Show();
        }
        #endregion
        #region 已出租管理
        /// <summary>
        /// 打开已出租房源列表
        /// </summary>
        private void RentedHouseManager()
        {
            // Opens the rented-house tab with an empty address.
            RentedHouseManager(string.Empty);
        }
       /// <summary>
        /// 打开已出租管理地址
       /// </summary>
        /// <param name="url"></param>
        private void RentedHouseManager(string url)
        {
            // When a tab titled this way already exists it is only selected, so the url argument
            // is used only when the tab is first created.
            bool tabPageIsCreate = false;
            foreach (TabPage page in mainTab.TabPages)
            {
                if (page.Text == "已出租房源")
                {
                    tabPageIsCreate = true;
                    this.mainTab.SelectedTab = page;
                    break;
                }
            }
            if (!tabPageIsCreate)
            {
                TabPage page = new TabPage("已出租房源");
                HouseListForm view = new HouseListForm();
                view.StartChangeBgColor(view.lblTip, HouseHelper.GetColor(16769942));
                page.Controls.Add(view.Controls.Find("pnlMain", false)[0]);
                page.Tag = view;
                mainTab.TabPages.Add(page);
                mainTab.SelectedTab = page;
                view.SetTipVisible(false);
                // Initial receives the url and runs on a PostThreadManager thread after the tab is
                // shown.
                PostThreadManager.Instace.GetUseThread(() =>
                {
                    //初始化功能
                    view.Initial(HousePartnerType.LiveMySelf, true, url, null, null, TransModeType.Normal);
                }, null);
            }
        }
        #endregion
        #region 共享房源管理
        /// <summary>
        /// 查看共享房源
        /// </summary>
        private void ViewShareHouse()
        {
            // Same lookup-or-create steps as RentedHouseManager, under its own title and with the
            // share partner type.
            bool tabPageIsCreate = false;
            foreach (TabPage page in mainTab.TabPages)
            {
                if (page.Text == "查看共享房源")
                {
                    tabPageIsCreate = true;
                    this.mainTab.SelectedTab = page;
                    break;
                }
            }
            if (!tabPageIsCreate)
            {
                TabPage page = new TabPage("查看共享房源");
                HouseListForm view = new HouseListForm();
                view.StartChangeBgColor(view.lblTip, HouseHelper.GetColor(16769942));
                page.Controls.Add(view.Controls.Find("pnlMain", false)[0]);
                page.Tag = view;
                mainTab.TabPages.Add(page);
                mainTab.SelectedTab = page;
                view.SetTipVisible(false);
                PostThreadManager.Instace.GetUseThread(() =>
                {
                    //初始化功能
                    view.Initial(HousePartnerType.ShareHouse, true,string.Empty, null, null, TransModeType.Normal);
                }, null);
            }
        }
        #endregion

        #region 共享房源提醒
        /// <summary>
        /// 通知共享房源有新数据
        /// </summary>
        private void NotifyShareHouse()
        {
            // A null or empty share message shows nothing.
            if (string.IsNullOrEmpty(_ShareMesage)) return;

            // Waits 100 ms on the calling thread before building the popup.
            System.Threading.Thread.Sleep(100);
            // The popup is held only in a local variable, so later share popups do not close this
            // one.
            NotifyWindow shareHouseDataNotifyForm = null;
            try
            {
                var msg = _ShareMesage + "，请点击共享房源请查看。";
                shareHouseDataNotifyForm = new NotifyWindow("共享房源提醒", msg);
                shareHouseDataNotifyForm.TextClicked += new EventHandler(ShareHouseNotifyClicked);
                shareHouseDataNotifyForm.TitleClicked += new EventHandler(ShareHouseNotifyClicked);
                shareHouseDataNotifyForm.SetCloseButton(btnDelete.Image);
                shareHouseDataNotifyForm.SetBackgroudImage(ResourceManager.GetImage("Images.NotifyBg.png"));
                shareHouseDataNotifyForm.Notify(this);
            }
            catch (Exception ex)
            {
                // Failures while building or showing the popup are logged and do not reach the
                // caller.
                LogManager.Error("MainForm.ShowNotiryWindowProc", ex);
            }
        }
        #endregion

    }
}
