/*
 * Runs the main window's startup, shutdown and menu commands. The constructor clears the temp
 * folder, sets up the database, user and reminder services, and prepares the child forms. The Load
 * handler then checks membership and save mode, starts cloud sync, fetches missing site images and
 * offers to resume the last post batch. OnClosing either ends the program or returns to the login
 * form, depending on isCloseAll, which only the logout command clears. MenuClicked maps menu keys
 * to dialogs, web pages and tabs, caching opened tabs in _houseTabList. The post command leads
 * through a site dialog, and in online mode a download, into BeginPost, which queues the posts and
 * calls DoPost.
 */
namespace HouseClient
{
    using CouldAres;
    using HouseClient.HouseManage;
    using HouseClient.HouseManage.HasRentedHouse.UI;
    using HouseClient.HouseManage.RentedHouse;
    using HouseClient.HouseManage.SpiderCapture;
    using HouseClient.HouseManage.SpiderCapture.UI;
    using HouseClient.Updater;
    using HouseClient.WebInfoExtracter;
    using HouseClient.WebInfoExtracter.UI;
    using HouseClient.WorkerRemind;
    using HouseClient.WorkerRemind.UI;
    using HouseClientHelper;
    using HouseClientHelper.Ui;
    using HouseCommon;
    using HouseResource;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing;
    using System.IO;
    using System.Text;
    using System.Threading;
    using System.Web;
    using System.Windows.Forms;

    public partial class MainForm : Form
    {
        public MainForm()
        {
            // Designer controls must exist before any of the steps below touch them.
            this.InitializeComponent();
            // The temp folder is emptied only when it already exists; if it is absent, nothing
            // here creates it.
            string tempPath = Path.Combine(CityManager.CurrentPath, "temp");
            if (Directory.Exists(tempPath))
            {
                // Delete and recreate share one try. If a file is locked, the exception is
                // swallowed, which can leave the folder partly emptied or missing, and start-up
                // still goes on.
                try
                {
                    Directory.Delete(tempPath, true);
                    Directory.CreateDirectory(tempPath);
                }
                catch
                {
                }
            }
            // The Load handler is detached again at the start of MainForm_Load.
            base.Load += new EventHandler(this.MainForm_Load);
            this.Icon = HouseResource.House;
            // The static Instance points at the main window built most recently.
            Instance = this;
            this.pbWaiting.Image = ResourceManager.GetImage("Images.Loading.gif");
            this.pnlWaiting.Visible = false;
            this.btnSelColumn.Image = HouseResource.Column;
            this.btnRentSelCol.Image = HouseResource.Column;
            DbHelper.Initial();
            HouseDbHelper.InitTalbe();
            // Watermark drawing for house images is handed to the shared WaterSetting instance.
            HouseDbHelper.WaterHandler = new WaterDelegate(HouseClientHelper.WaterSetting.Instance.DrawImage);
            HouseUserHelper.Initial();
            // Closing the window ends the program; only logout clears this (see OnClosing).
            this.isCloseAll = true;
            this.LockInit();
            this.MenuInit();
            this.HouseInit();
            this.CollectionInit();
            this.PostAndRefreshInit();
            this.lbRentPhone.Text = "客服电话：" + StringResource.ServicePhone;
            this.lbPhone.Text = this.lbRentPhone.Text;
            this.Text = "单多多-房源发布好帮手";
            this.ShowTipHandler = new Action<string>(this.ShowTip);
            this.flashTip = new HouseClient.UI.FlashTip(this.lbNotify, this.pnlNotify);
            this.ShowNotiryWindowHandler = new Action<string>(this.ShowNotiryWindowProc);
            // Both list splitters start with their top pane 31 pixels high.
            this.sellSplit.SplitterDistance = 31;
            this.rentSplit.SplitterDistance = 31;
            this.pbNotify.Image = ResourceManager.GetImage("Images.Info.png");
            this.cmNotifyIconExit.Image = ResourceManager.GetImage("Images.Logout.png");
            this.cmNotifyIconLogin.Image = ResourceManager.GetImage("Images.Nav.s_105.png");
            this.btnClear.Image = ResourceManager.GetImage("Images.Back.png");
            this.btnClearRent.Image = this.btnClear.Image;
            this.btnDelete.Image = ResourceManager.GetImage("Images.Delete.png");
            this.btnDeleteRent.Image = this.btnDelete.Image;
            Image sellExpandImage = ResourceManager.GetImage("Images.Back.png");
            // RotateFlip changes the image object in place: Rotate270FlipX turns the back arrow
            // 270 degrees and mirrors it horizontally to make the expand icon.
            sellExpandImage.RotateFlip(RotateFlipType.Rotate270FlipX);
            this.btnSellExpand.Image = sellExpandImage;
            Image rentExpandImage = ResourceManager.GetImage("Images.Back.png");
            rentExpandImage.RotateFlip(RotateFlipType.Rotate270FlipX);
            this.btnRentExpand.Image = rentExpandImage;
            // The reminder callback is assigned before WorkerRemindManager.Init runs.
            WorkerRemindManager.WorkerRemindHandler = new WorkerRemindHandler(this.DoWorkerRemind);
            WorkerRemindManager.Init();
            // TopLevel is false on both forms, as WinForms requires before a form can be hosted
            // inside another control rather than as its own window.
            this.workerRemindConfigFrom = new WorkerRemindConfigForm();
            this.workerRemindConfigFrom.Icon = this.Icon;
            this.workerRemindConfigFrom.TopLevel = false;
            this.hasRentedHouseListForm = new HasRentedHouseListForm();
            this.hasRentedHouseListForm.Icon = this.Icon;
            this.hasRentedHouseListForm.TopLevel = false;
            // Rented-house reminders come back through DoRentedHouseRemind, which receives two
            // strings.
            HouseClient.HouseManage.RentedHouse.RentedHouseManager.Init(new Action<string, string>(this.DoRentedHouseRemind));
        }

        /// <summary>
        /// Runs once the window is first shown. It refreshes status and renewal info, hooks cloud
        /// sync to this window, runs the first search and shows system notices from the login form.
        /// It then checks membership and save mode, starts sync unless saving is local, downloads
        /// missing site images, and offers to resume an interrupted post batch before locking and
        /// home-page setup.
        /// </summary>
        private void MainForm_Load(object sender, EventArgs e)
        {
            // Load runs once: under Mono each change of ShowInTaskbar (lock and unlock) gives the
            // window a new handle and raises Load again.
            base.Load -= new EventHandler(this.MainForm_Load);
            this.ReSetStatusInfo();
            this.ShowRenew();
            // CouldHelper uses this window as its invoke control, and its results arrive in
            // NetSeachHandler.
            CouldHelper.InvokeControl = this;
            CouldHelper.Handler = new Action<bool, object>(this.NetSeachHandler);
            // The search click handler is called directly with null arguments to fill the grids at
            // start-up.
            this.btnSearch_Click(null, null);
            this.pnlMarquee.ReSetList(this.LoginForm.SystemNotify);
            if (this.LoginForm != null)
            {
                this.LoginForm.Visible = true;
                this.LoginForm.Visible = false;
            }
            // Removing before adding keeps exactly one subscription on the login form. Removing a
            // handler that is not attached does nothing.
            this.LoginForm.FormClosing -= new FormClosingEventHandler(this.LoginForm_FormClosing);
            this.LoginForm.FormClosing += new FormClosingEventHandler(this.LoginForm_FormClosing);
            DateTime lasterTime = this.GetLasterTime();
            // This check applies to online save mode only. Example: lasterTime 1 Jan 10:00 with
            // VipUserExpires 30 gives 31 Jan 10:00. On a server date of 1 Feb that is earlier than
            // midnight, so the read-only tip appears. On 31 Jan it is not earlier than 31 Jan
            // 00:00, so no tip is shown.
            if ((HouseGlobal.CurrentUser.SaveModel == HouseSaveMode.Online) && (lasterTime.AddDays((double)HouseGlobal.CurrentUser.VipUserExpires) < HouseGlobal.SrvDateTime.Date))
            {
                this.ShowTip("您的会员已过期，不能修改房源，仅能查看");
            }
            // The save-mode dialog is offered only to a server-registered user (ServerId above
            // zero) whose lasterTime lies after the server time and who has not chosen a save mode
            // yet.
            if ((HouseGlobal.CurrentUser.ServerId > 0) && (lasterTime > HouseGlobal.SrvDateTime) && (HouseGlobal.CurrentUser.SaveModel == HouseSaveMode.None))
            {
                this.ShowSaveMode();
            }
            HouseDbHelper.Initial(null);
            // Cloud sync starts for the Online and None modes and is skipped only for Local.
            if (HouseGlobal.CurrentUser.SaveModel != HouseSaveMode.Local)
            {
                CouldHelper.Start();
            }
            foreach (PostWebSite site in PostWebSiteManager.Instance.WebSiteList)
            {
                // Each site gets its own SiteImageDownload holding that site, so the
                // ImageDownloaded callback works with the matching site. The image is requested
                // only when the file at SiteImagePath is missing.
                SiteImageDownload download = new SiteImageDownload();
                download.curSite = site;
                if (!File.Exists(download.curSite.SiteImagePath))
                {
                    HouseHelper.Instance.DownloadImage(StringResource.ServerHost + download.curSite.SitePic, new Action<Image>(download.ImageDownloaded));
                }
            }
            // GetLastInfo maps each site account to the houses left from the last post batch. An
            // empty map skips the prompt entirely.
            Dictionary<SiteUserInfo, List<HouseData>> lastInfo = LasterPostStatus.Instance.GetLastInfo();
            if (lastInfo.Count > 0)
            {
                PostConfirm postConfirm = new PostConfirm();
                postConfirm.Icon = this.Icon;
                if (postConfirm.ShowDialog() == DialogResult.Yes)
                {
                    // Each account is queued separately with its own house list and no post time,
                    // and DoPost then starts them all at once.
                    foreach (KeyValuePair<SiteUserInfo, List<HouseData>> item in lastInfo)
                    {
                        List<SiteUserInfo> siteList = new List<SiteUserInfo>();
                        siteList.Add(item.Key);
                        PostHouseDataManager.Instance.AddPostInfo(siteList, item.Value, null);
                    }
                    this.DoPost();
                    this.ShowTip("正在发布，请等待...");
                }
                // The saved batch is cleared whether the user resumes it or not, so the question
                // is asked only once.
                LasterPostStatus.Instance.Clear();
            }
            this.LockLoad();
            this.SetPostWebSiteImage();
            this.PostForAbnormalClose();
            this.AddHome();
        }

        /// <summary>
        /// Closing is cancelled only when posting is running and the user does not confirm.
        /// Otherwise the reminder timer and marquee stop, and the open child windows and services
        /// are shut down. Each step sits in its own try, so one failure does not stop the rest.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            try
            {
                // If the running check or the dialog throws, the exception is swallowed and
                // closing goes ahead.
                if (PostHouseDataManager.Instance.IsRun && (DialogResult.Yes != BaseForm.ShowConfirm("当前有未完成的工作，您确认关闭客户端")))
                {
                    e.Cancel = true;
                    return;
                }
            }
            catch
            {
            }
            try
            {
                if (this.remindTimer != null)
                {
                    // Change(Infinite, Infinite) stops the timer from firing again before it is
                    // disposed.
                    this.remindTimer.Change(Timeout.Infinite, Timeout.Infinite);
                    this.remindTimer.Dispose();
                }
            }
            catch
            {
            }
            base.OnClosing(e);
            try
            {
                this.pnlMarquee.Stop();
            }
            catch
            {
            }
            try
            {
                // Without a login form, none of the cleanup below runs; nor once it is closed: under
                // Mono, Application.Exit below raises this window's closing again, with no guard of its own.
                if (this.LoginForm != null && !this.LoginForm.IsDisposed)
                {
                    // Each open window is closed and then disposed, each in its own try, so one
                    // failing window does not keep the others open.
                    foreach (Form openForm in OpenWindowManager.Instance.OpenFormList)
                    {
                        try
                        {
                            if (!openForm.IsDisposed)
                            {
                                openForm.Close();
                                openForm.Dispose();
                            }
                        }
                        catch
                        {
                        }
                    }
                    try
                    {
                        if (this.personalHouseListForm != null)
                        {
                            this.personalHouseListForm.Dispose();
                        }
                    }
                    catch
                    {
                    }
                    try
                    {
                        if (this.perhouseSVHouseListForm != null)
                        {
                            this.perhouseSVHouseListForm.Dispose();
                        }
                    }
                    catch
                    {
                    }
                    try
                    {
                        if (this.workerRemindConfigFrom != null)
                        {
                            this.workerRemindConfigFrom.Dispose();
                        }
                    }
                    catch
                    {
                    }
                    try
                    {
                        SpiderManager.Instance.Stop();
                    }
                    catch
                    {
                    }
                    try
                    {
                        WorkerRemindManager.Stop();
                    }
                    catch
                    {
                    }
                    // isCloseAll is set in the constructor and cleared only by the logout command.
                    // When it is still true, resources are released, the login form closes and the
                    // application exits.
                    if (isCloseAll)
                    {
                        this.ClearResource();
                        this.LoginForm.Close();
                        Application.Exit();
                    }
                    else
                    {
                        // On logout, the main window closes but the process stays alive: the saved
                        // password is cleared and the login form is shown again.
                        this.LoginForm.ClearPassword();
                        this.LoginForm.Visible = true;
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Shows the tab tooltip only while the mouse is over a tab from index 2 onward. With two
        /// or fewer tabs it is cancelled at once. Example: with four tabs and the mouse over tab 1,
        /// tabs 2 and 3 are tested, neither contains the point, so the popup is cancelled.
        /// </summary>
        private void tabToolTip_Popup(object sender, PopupEventArgs e)
        {
            if (this.mainTab.TabCount <= 2)
            {
                e.Cancel = true;
            }
            else
            {
                bool outsideTabs = true;
                // Control.MousePosition is in screen coordinates; GetTabRect works in mainTab
                // client coordinates, so the point is converted first.
                Point point = this.mainTab.PointToClient(Control.MousePosition);
                for (int i = 2; i < this.mainTab.TabCount; i++)
                {
                    if (this.mainTab.GetTabRect(i).Contains(point))
                    {
                        outsideTabs = false;
                        break;
                    }
                }
                if (outsideTabs)
                {
                    e.Cancel = true;
                }
            }
        }

        private void mainTab_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The first two tabs hold the sell and rent grids, so selecting either one reruns the
            // search. Toolstrip item 3 is shown only on those two tabs.
            if (this.mainTab.SelectedIndex < 2)
            {
                this.btnSearch_Click(null, null);
            }
            this.toolStrip.Items[3].Visible = this.mainTab.SelectedIndex < 2;
        }

        /// <summary>
        /// A double click on a tab at index 2 or higher closes a page; tabs 0 and 1 are never
        /// closed this way. The event coordinates are already relative to mainTab.
        /// </summary>
        private void mainTab_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            Point point = new Point(e.X, e.Y);
            TabPage page = null;
            int index;
            for (index = 0; index < this.mainTab.TabCount; index++)
            {
                if (this.mainTab.GetTabRect(index).Contains(point) && (index > 1))
                {
                    page = this.mainTab.SelectedTab;
                    break;
                }
            }
            if (page != null)
            {
                // Selection moves to the tab left of the clicked one (index - 1) before the
                // captured page is removed. mainTab_RemoveTabPage then handles that page.
                this.mainTab.SelectedIndex = index - 1;
                this.mainTab.TabPages.Remove(page);
                this.mainTab_RemoveTabPage(page);
            }
        }

        /// <summary>
        /// Dispatches a menu command by its Key; a key that matches no case does nothing. Commands
        /// that open tabs keep them in _houseTabList under a fixed key or a list URL, so repeating
        /// a command reuses the tab.
        /// </summary>
        private void MenuClicked(HouseMenuItem menuItem)
        {
            switch (menuItem.Key)
            {
                case "UserUnRegister":
                    // Clearing isCloseAll makes OnClosing return to the login form instead of
                    // exiting. The login form's exit flags are reset and its keep-alive is stopped
                    // before this window closes.
                    isCloseAll = false;
                    LoginForm.IsLoginExit = false;
                    LoginForm.IsClose = false;
                    LoginForm.StopKeepAlive();
                    base.Close();
                    return;

                case "LockScreen":
                    if (this.LoginForm != null)
                    {
                        // Locking needs the login form, so the command does nothing without it.
                        this.LockScreen();
                    }
                    return;

                case "Jianyi":
                    IEHelper.OpenUrl(StringResource.ServerHost + "help/jianyi.aspx");
                    return;

                case "UserAccountManager":
                    ShowPostDataDetail.GotoEditMyAccount();
                    return;

                case "OnlinePay":
                    this.GotoWebSite("user/userpay.aspx");
                    return;

                case "EditPassword":
                    this.GotoWebSite("user/UpdatePwd.aspx");
                    return;

                case "EditUserInfo":
                    this.GotoWebSite("user/Updateuserinfo.aspx");
                    return;

                case "SetHouseDefaultPic":
                    this.GotoWebSite("user/sethousepic.aspx");
                    return;

                case "UserHelper":
                    IEHelper.OpenUrl(StringResource.ServerHost + "/help/index.aspx");
                    return;

                case "RefreshSetting":
                    {
                        RefreshSetting settingFrom = new RefreshSetting();
                        settingFrom.Icon = this.Icon;
                        settingFrom.ShowDialog();
                        // Refresh times change only when the dialog reports a save.
                        if (settingFrom.IsSave)
                        {
                            SetRefreshTimes(settingFrom.Result);
                        }
                        return;
                    }

                case "WaterSetting":
                    // Forms shown with ShowDialog are not disposed when closed, so the using block
                    // releases this one.
                    using (WaterForm waterForm = new WaterForm())
                    {
                        waterForm.Icon = this.Icon;
                        waterForm.ShowDialog();
                    }
                    return;

                case "OpenLogDialog":
                    {
                        this.ProcessStart(Path.Combine(CityManager.UserPath, "log"));
                        return;
                    }
                case "OpenLogDialog1":
                    {
                        this.ProcessStart(HouseAreaManager.GetCurrentPath);
                        return;
                    }
                case "OpenLogDialog2":
                    {
                        string currentPath = HouseAreaManager.GetCurrentPath;
                        string logPath = Path.Combine(currentPath, "zentera");
                        logPath = Path.Combine(logPath, "log");
                        this.ProcessStart(logPath);
                        return;
                    }
                case "OpenLogDialog3":
                    {
                        this.ProcessStart(CityManager.UserPath);
                        return;
                    }
                case "OpenLogDialog4":
                    {
                        this.ProcessStart(Path.Combine(CityManager.UserPath, "log"));
                        return;
                    }
                case "CheckUpgrade":
                    {
                        CheckUpdaterForm updaterForm = new CheckUpdaterForm();
                        updaterForm.ShowDialog();
                        return;
                    }

                case "LoginWebSite":
                    {
                        BaseForm baseForm = new BaseForm();
                        TabPage loginPage = null;
                        AutoLoginForm autoLoginForm = null;
                        // On first use an AutoLoginForm is created and its pnlMain panel is moved
                        // into a new tab. Adding a control to another parent takes it out of the
                        // form. The form is kept in the page's Tag and the page is cached under
                        // "LoginWebSite"; later calls take the form back from the Tag.
                        if (!_houseTabList.TryGetValue("LoginWebSite", out loginPage))
                        {
                            autoLoginForm = new AutoLoginForm();
                            autoLoginForm.InvokeControl = this;
                            baseForm = autoLoginForm;
                            loginPage = new TabPage(menuItem.Text);
                            loginPage.BackColor = base.BackColor;
                            baseForm.CurrentTab = this.mainTab;
                            baseForm.Icon = this.Icon;
                            Control[] mainPanels = baseForm.Controls.Find("pnlMain", false);
                            if (mainPanels.Length > 0)
                            {
                                loginPage.Controls.Add(mainPanels[0]);
                            }
                            loginPage.Tag = autoLoginForm;
                            this.mainTab.TabPages.Add(loginPage);
                            _houseTabList["LoginWebSite"] = loginPage;
                        }
                        else
                        {
                            autoLoginForm = loginPage.Tag as AutoLoginForm;
                        }
                        // Initial runs on every call, both for a newly built tab and for a cached
                        // one.
                        autoLoginForm.Initial();
                        this.mainTab.SelectedTab = loginPage;
                        return;
                    }
                case "CaptureInnerData":
                    {
                        TabPage capturePage = null;
                        if (_houseTabList.TryGetValue("CaptureMainForm", out capturePage))
                        {
                            this.mainTab.SelectedTab = capturePage;
                        }
                        else
                        {
                            CaptureMainForm captureForm = new CaptureMainForm();
                            captureForm.Icon = this.Icon;
                            captureForm.InvokeControl = this;
                            captureForm.ShowTipHandler = new Action<string>(this.ShowTip);
                            captureForm.AddHouseDataHandler = new Action<HouseData>(this.AddDataToGrid);
                            capturePage = new TabPage();
                            // The controls are copied into an array first because adding each one
                            // to the tab page removes it from captureForm.Controls, which would
                            // shift the indexes of a direct loop.
                            Control[] destinationArray = new Control[captureForm.Controls.Count];
                            for (int i = 0; i < captureForm.Controls.Count; i++)
                            {
                                destinationArray[i] = captureForm.Controls[i];
                            }
                            capturePage.Controls.AddRange(destinationArray);
                            _houseTabList["CaptureMainForm"] = capturePage;
                            this.mainTab.TabPages.Add(capturePage);
                            capturePage.Text = "内网抓取工具";
                            this.mainTab.SelectedTab = capturePage;
                            captureForm.Initial();
                        }
                        this.mainTab.SelectedTab = capturePage;
                        return;
                    }
                case "HasRentedHouse":
                    this.ShowHasRentedHouseListForm();
                    return;

                case "RentedHouseManager":
                    this.RentedHouseManager();
                    return;

                case "StoresHouseData":
                    this.ShowStoresHouseDataForm();
                    return;

                case "SaveSetting":
                    this.ShowSaveMode();
                    return;

                case "ImportSoufunHouse":
                    this.ShowImportWebsiteHouseForm();
                    return;

                case "ExportSelectHouse":
                    HouseMainHelper.ShowExportDialog(this.CurSelectList, this.Icon);
                    return;

                case "BackupAllHouse":
                    HouseMainHelper.ShowExportDialog(null, this.Icon);
                    return;

                case "ImportHouse":
                    HouseMainHelper.Import(this.Icon, this, new Action<object, EventArgs>(this.btnSearch_Click));
                    return;

                case "DeleteListHouse":
                    using (DelHouseManage manage = new DelHouseManage())
                    {
                        manage.Initial(this, new EventHandler(this.btnSearch_Click));
                        manage.Icon = this.Icon;
                        manage.ShowDialog();
                    }
                    return;

                case "DiskSetting":
                    this.ShowDiskInfo(string.Empty);
                    return;

                case "CaptureSetting":
                    using (CaptureSetting captureSetting = new CaptureSetting())
                    {
                        captureSetting.Icon = this.Icon;
                        captureSetting.ShowDialog();
                    }
                    return;

                case "PerHouseSetting":
                    this.personalHouseListForm.SpiderConfig_Click(null, null);
                    return;

                case "Coohouse":
                    this.AddCoohouse();
                    return;

                case "WorkerRemind":
                    this.ShowWorderRemindForm();
                    return;

                case "SelectHouseList":
                    {
                        SelectHouseList selectForm = new SelectHouseList();
                        selectForm.Text = menuItem.Text;
                        selectForm.Icon = this.Icon;
                        // CurHouseSubType is cast to the dialog's sub type, and the dialog
                        // switches to rent lists while the rent tab (index 1) is selected.
                        selectForm.SubType = (HouseDataSubType)CurHouseSubType;
                        if (this.mainTab.SelectedIndex == 1)
                        {
                            selectForm.SetRent();
                        }
                        selectForm.ShowDialog();
                        if (selectForm.IsSelected && (selectForm.CurrentItem != null))
                        {
                            TabPage listPage = null;
                            string typeName = (selectForm.CurrentItem.WebSiteType == WebSiteType.Rent) ? "出租" : "二手房";
                            // The tab text uses the list name, or the site name when the list name
                            // is empty. It reads "[name]-type-city", with type being rent or
                            // second-hand depending on the item.
                            string listName = string.IsNullOrEmpty(selectForm.CurrentItem.ListName) ? selectForm.CurrentItem.WebSite.Name : selectForm.CurrentItem.ListName;
                            string tabText = "[" + listName + "]-" + typeName + "-" + HouseGlobal.CurrentUser.City;
                            string siteEnName = null;
                            // CheckSite fills siteEnName by reference, and that value replaces {0}
                            // in the item's Url. For example, a Url "{0}/list" with siteEnName
                            // "bj" becomes "bj/list". This formatted URL is the cache key, so each
                            // distinct list gets one tab.
                            AreaManager.Instance.CheckSite(selectForm.CurrentItem.WebSite.EnName, ref siteEnName);
                            string url = string.Format(selectForm.CurrentItem.Url, siteEnName);
                            HouseListForm listForm = null;
                            if (!_houseTabList.TryGetValue(url, out listPage))
                            {
                                listPage = new TabPage(tabText);
                                _houseTabList[url] = listPage;
                                listForm = new HouseListForm();
                                listPage.Controls.Add(listForm.Controls.Find("pnlMain", false)[0]);
                                this.mainTab.TabPages.Add(listPage);
                                listForm.StartChangeBgColor(listForm.lblTip, HouseHelper.GetColor(0xffe396));
                                // The status object keeps the list form reachable from the page's
                                // Tag for reuse.
                                HouseListStatusObject statusObject = new HouseListStatusObject(listForm, selectForm.CurrentItem);
                                listPage.Tag = statusObject;
                                // This handler is appended to any handler already
                                // set.
                                listForm.ShowHouseViewDetailHandler += this.house_ShowHouseViewDetailHandler;
                            }
                            else
                            {
                                // A page closed by double click or the Close command stays in
                                // _houseTabList, so it is added back to mainTab when it is no
                                // longer shown.
                                if (this.mainTab.TabPages.IndexOf(listPage) == -1)
                                {
                                    this.mainTab.TabPages.Add(listPage);
                                }
                                listForm = (listPage.Tag as HouseListStatusObject).CurrentForm;
                                listPage.Text = tabText;
                            }
                            // CurUrl is set and Nav is called for both new and reused tabs, so
                            // choosing a list always navigates it again.
                            listForm.CurUrl = url;
                            listForm.Nav();
                            if (this.mainTab.SelectedTab != listPage)
                            {
                                this.mainTab.SelectedTab = listPage;
                            }
                        }
                        return;
                    }
                case "DeleteHouseData":
                    this.mainTab.SelectedIndex = 0;
                    return;

                case "HouseEdit":
                    {
                        HouseEdit edit = new HouseEdit();
                        edit.Icon = this.Icon;
                        // New houses are typed as rent when the rent tab (index 1) is selected.
                        // They are added to the grid only when the editor saved and returned data.
                        if (this.mainTab.SelectedIndex == 1)
                        {
                            edit.DataType = HouseDataType.Rent;
                        }
                        edit.Text = "新增房源";
                        edit.ShowDialog();
                        if ((edit.CurrentData != null) && edit.IsSave)
                        {
                            this.AddDataToGrid(edit.CurrentData);
                        }
                        return;
                    }

                case "Close":
                    // Removing the page leaves its _houseTabList entry in place, so the cached tab
                    // can be shown again later.
                    this.mainTab.TabPages.Remove(this.mainTab.SelectedTab);
                    return;

                case "GetCurrentData":
                    this.GetCurrentData();
                    return;

                case "PostHouse":
                    {
                        List<HouseData> curSelectList = this.CurSelectList;
                        // CurSelectList excludes rows that cannot be posted; the tip says red rows
                        // cannot be posted.
                        if (curSelectList.Count <= 0)
                        {
                            this.ShowTip("请选择要 [发布] 的房源，红色的数据不能发布");
                            return;
                        }
                        SelectPostSite selectPostSite = this.CreateSelectPostDialog(PostAction.Post);
                        if (selectPostSite.IsSave)
                        {
                            if (selectPostSite.SelectSiteList.Count <= 0)
                            {
                                this.ShowTip("您没有配置当前网站的用户");
                                return;
                            }
                            // curPostForm and _tempPostList are the state BeginPost reads, so both
                            // are set before it is called.
                            this.curPostForm = selectPostSite;
                            if (HouseGlobal.CurrentUser.SaveModel == HouseSaveMode.Online)
                            {
                                this.ShowTip("正在准备下载房源，请等待...");
                                // In online mode the houses are downloaded first. The callback
                                // stores the downloaded list and starts posting only when it is
                                // not empty; otherwise it shows a download-failed tip.
                                Action<List<HouseData>> done = delegate (List<HouseData> dList) {
                                    this._tempPostList = dList;
                                    if (dList.Count > 0)
                                    {
                                        this.BeginPost();
                                    }
                                    else
                                    {
                                        this.ShowTip("下载房源失败");
                                    }
                                };
                                CouldHelper.DownloadList(curSelectList, done);
                                // The return keeps the local path below from posting the
                                // undownloaded selection.
                                return;
                            }
                            this._tempPostList = curSelectList;
                            this.BeginPost();
                        }
                        return;
                    }
                case "ShowPostDataDetail":
                    this.ShowPostDetail();
                    return;

                case "ShowPersonHouseSrc":
                    this.ShowPersonalHouseListForm();
                    return;

                case "CustomerManage":
                    this.AddCustomerManage();
                    return;

                case "ApplyAgent":
                    // The city and city area are joined with "-" and URL-encoded into the agent
                    // page query.
                    IEHelper.OpenUrl(StringResource.ServerHost + "agent.aspx?city=" + HttpUtility.UrlEncode(HouseGlobal.CurrentUser.City + "-" + HouseGlobal.CurrentUser.CityArea));
                    return;

                case "RecommendReward":
                    this.GotoWebSite("user/invite/RecommendReward.aspx");
                    return;

                case "About":
                    {
                        Form aboutForm = new AboutForm();
                        aboutForm.Icon = this.Icon;
                        aboutForm.ShowDialog();
                        return;
                    }
                case "Fangkebangbang":
                    // The command does nothing when no tab has this exact text.
                    foreach (TabPage current in this.mainTab.TabPages)
                    {
                        if (current.Text == "房客帮帮")
                        {
                            this.mainTab.SelectedTab = current;
                            break;
                        }
                    }
                    return;

                case "HouseSellList":
                    foreach (TabPage current in this.mainTab.TabPages)
                    {
                        if (current.Name == "mainSellPage")
                        {
                            this.mainTab.SelectedTab = current;
                            break;
                        }
                    }
                    return;

                case "HouseRentist":
                    foreach (TabPage current in this.mainTab.TabPages)
                    {
                        if (current.Name == "mainRentPage")
                        {
                            this.mainTab.SelectedTab = current;
                            break;
                        }
                    }
                    return;

                case "Tool_LoanCalculator":
                    IEHelper.OpenUrl(@"http://www.anjuke.com/calculator/loan");
                    return;

                case "Tool_PaintingRoomChart":
                    IEHelper.OpenUrl(StringResource.ServerHost + "draw");
                    return;

                case "ViewShareHouse":
                    this.ViewShareHouse();
                    return;
            }
        }

        /// <summary>
        /// Queues the houses in _tempPostList on the accounts chosen in curPostForm, so PostHouse
        /// must set both first. Accounts are filtered, a post time is chosen, and already-posted
        /// houses are listed in an HTML confirm. Declining that dialog aborts without queuing
        /// anything.
        /// </summary>
        private void BeginPost()
        {
            List<HouseData> postList = this._tempPostList;
            Dictionary<int, List<int>> postedSites = new Dictionary<int, List<int>>(postList.Count);
            StringBuilder confirmHtml = new StringBuilder(0x80);
            List<HouseData> houseList = new List<HouseData>(8);
            List<SiteUserInfo> siteList = this.GetSiteUserListByPostUser(this.curPostForm.SelectSiteList, this.curPostForm.SelectedAccountsIndex);
            // For the three site names listed here, only the first account per site is kept; other
            // sites keep every selected account. Example: two accounts on "58agent" and two on
            // another site give 1 + 2 = 3 accounts.
            List<string> webSiteList = new List<string> { "ganjiagent", "58agent", "baixin" };
            List<string> addedSiteNames = new List<string>(webSiteList.Count);
            List<SiteUserInfo> filteredSites = new List<SiteUserInfo>(siteList.Count);
            bool isAutoDelete = this.curPostForm.AutoDelete;
            foreach (SiteUserInfo info in siteList)
            {
                if (webSiteList.Contains(info.SiteName))
                {
                    if (!addedSiteNames.Contains(info.SiteName))
                    {
                        addedSiteNames.Add(info.SiteName);
                        filteredSites.Add(info);
                    }
                }
                else
                {
                    filteredSites.Add(info);
                }
            }
            siteList = filteredSites;
            DateTime? postTime = null;
            // The post time is the one picked in the dialog. Without one, it is the server time
            // when PostMinute is positive; otherwise it stays null.
            if (this.curPostForm.PostTime.HasValue || (PostEnableSiteManage.Instance.PostMinute > 0))
            {
                if (this.curPostForm.PostTime.HasValue)
                {
                    postTime = this.curPostForm.PostTime;
                }
                else
                {
                    postTime = new DateTime?(HouseGlobal.SrvDateTime);
                }
            }
            foreach (HouseData data in postList)
            {
                data.IsAutoDelete = isAutoDelete;
                StringBuilder houseHtml = new StringBuilder(0x80);
                // Titles and site names are HTML-encoded so their characters cannot break the
                // confirm markup.
                houseHtml.Append("<div style='font-size:14px;line-height:20px'>房源：<span style='color:red;font-weight:bold;'>" + HttpUtility.HtmlEncode(data.Title) + "</span></div>");
                bool isPost = false;
                bool isExists = false;
                bool hasPosted = false;
                foreach (SiteUserInfo siteUser in siteList)
                {
                    // CheckIsPost reports whether this house was already posted with this site and
                    // user name, and it sets isExists by reference.
                    isPost = HouseDbHelper.CheckIsPost(data.DbId, siteUser.WebSite.SiteId, data.Title, siteUser.UserName, ref isExists);
                    if (isPost)
                    {
                        hasPosted = true;
                        List<int> siteIdList = null;
                        // The first posted site for a house opens the site span and later ones are
                        // joined with commas. Example: sites A and B give "A,B" followed by the
                        // already-posted text.
                        if (!postedSites.TryGetValue(data.DbId, out siteIdList))
                        {
                            siteIdList = new List<int>(8);
                            postedSites[data.DbId] = siteIdList;
                            houseHtml.Append("<div style='font-size:14px;line-height:20px; padding-top:5px;'>在以下网站：<span style='color:blue;font-weight:bold;'>");
                        }
                        else
                        {
                            houseHtml.Append(",");
                        }
                        houseHtml.Append(HttpUtility.HtmlEncode(siteUser.WebSite.SiteName));
                        siteIdList.Add(siteUser.WebSite.SiteId);
                    }
                }
                if (isExists)
                {
                    houseList.Add(data);
                }
                if (hasPosted)
                {
                    houseHtml.Append("</span> 已发布过</div>");
                    confirmHtml.Append(houseHtml);
                }
            }
            // The confirm appears only when some house was already posted. If it is closed without
            // its button being clicked (IsClick false), nothing is queued.
            if ((postedSites.Count > 0) && (confirmHtml.Length > 0))
            {
                ShowPostConfirm confirm = new ShowPostConfirm();
                confirm.Icon = this.Icon;
                confirm.SetHtml("<div style='font-size:14px;line-height:20px;color:gray;'>建议您修改标题，内容后再进行发布</div>" + confirmHtml.ToString());
                confirm.ShowDialog();
                if (!confirm.IsClick)
                {
                    return;
                }
            }
            // Every house in the list is queued for every filtered account with the chosen post
            // time, and DoPost then starts the work.
            PostHouseDataManager.Instance.AddPostInfo(siteList, postList, postTime);
            this.DoPost();
            this.ShowTip("正在发布，请等待...");
        }

        /// <summary>
        /// Backing field for LoginForm. It is set from outside, and Load, OnClosing, logout and
        /// locking all read it.
        /// </summary>
        private ClientLoginForm loginForm;

        public ClientLoginForm LoginForm
        {
            get
            {
                return this.loginForm;
            }
            set
            {
                this.loginForm = value;
            }
        }
    }
}
