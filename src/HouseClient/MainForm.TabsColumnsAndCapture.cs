/*
 * Handles the main window's tab cleanup, grid column layout and the capture of house listings from
 * pages open in embedded browsers. Closing a tab drops it from the two tab lookup tables and
 * releases what its Tag holds. The column dialog rebuilds a grid and reruns the search.
 * CollectionInit must run before any capture: it creates dataUrlList, starts the spider and
 * registers the static handlers. A capture reads the browser page, skips URLs already captured and
 * assigns an id; DownloadHouseData then downloads images on pool threads and counts completions
 * under a lock on the HouseData, so that the add to the grid and the callback run once, after the
 * last image.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Threading;


using HouseClient.WebInfoExtracter;
using HouseClient.WebInfoExtracter.UI;
using HouseClient.WorkerRemind.UI;
using HouseClient.WebInfoImport;
using HouseClient.WebInfoImport.Sell;
using HouseClient.WebInfoImport.Rent;

using HouseCommon;
using Melrovik.Client.Controls;
using DiskCommon;
using System.Web;
using HousePostBaseManager;
using HouseResource;
using HousePostCommon;

namespace HouseClient
{
    public partial class MainForm : Form
    {
        #region 中途页_tabPageRemove

        /// <summary>
        /// 当主窗口 Remove 选项卡
        /// </summary>
        /// <param name="toRemovePage"></param>
        private void mainTab_RemoveTabPage(TabPage toRemovePage)
        {
            if (toRemovePage != null)
            {
                // The break ends the loop right after Remove, so the enumerator is not advanced
                // over a collection that has just changed. Only the first key that maps to this
                // page is dropped.
                foreach (var item in _houseTabList)
                {
                    if (item.Value == toRemovePage)
                    {
                        _houseTabList.Remove(item.Key);
                        break;
                    }
                }

                // The same page can be in both tables, so the view table is searched on its own.
                foreach (var item in _houseViewList)
                {
                    if (item.Value == toRemovePage)
                    {
                        _houseViewList.Remove(item.Key);
                        break;
                    }
                }

                // The Tag picks the cleanup. Browser-hosting forms stop their colour change and
                // have their browser disposed. Embedded list and config forms only have the page's
                // controls cleared, because Controls.Clear detaches without disposing, so those
                // forms survive the page's Dispose below.
                if (toRemovePage.Tag is HouseListStatusObject)
                {
                    var statusObject = (toRemovePage.Tag as HouseListStatusObject);
                    statusObject.CurrentForm.StopChangeBgColor();

                    statusObject.CurrentForm.Browser.Dispose();
                }
                else if (toRemovePage.Tag is HouseViewForm)
                {
                    var viewForm = (toRemovePage.Tag as HouseViewForm);

                    viewForm.StopChangeBgColor();

                    viewForm.Browser.Dispose();
                }
                else if (toRemovePage.Tag is PersonalHouseListForm)
                {
                    toRemovePage.Controls.Clear();
                }
                else if (toRemovePage.Tag is PerhouseSVHouseListForm)
                {
                    toRemovePage.Controls.Clear();
                }
                else if (toRemovePage.Tag is WorkerRemindConfigForm)
                {
                    toRemovePage.Controls.Clear();
                }
                else if (toRemovePage.Tag is HouseClient.HouseManage.HasRentedHouse.UI.HasRentedHouseListForm)
                {
                    toRemovePage.Controls.Clear();
                }

                toRemovePage.Dispose();

                GC.Collect();
            }
        }

        #endregion 中途页_tabPageRemove

        #region 列显示的相关设置方法

        /// <summary>
        /// 初始化列管理
        /// </summary>
        /// <param name="grid"></param>
        /// <param name="cols"></param>
        private void InitGridColumns(DevDataGridView grid, List<HouseColumn> cols)
        {
            // 删除Grid的列
            grid.Rows.Clear();
            // The loop stops at i > 0, so column 0 is kept. For example, with 5 columns, indexes 4
            // down to 1 are removed and only column 0 remains, then the configured columns are
            // appended after it.
            for (var i = grid.Columns.Count - 1; i > 0; i--)
            {
                grid.Columns.RemoveAt(i);
            }

            foreach (HouseColumn col in cols)
            {
                // Hidden entries get no column at all, rather than a column with Visible set to
                // false.
                if (col.Visible == false)
                {
                    continue;
                }

                // 获取合适的新建列的类型
                DataGridViewColumn column = null;
                switch (col.ColumnType)
                {
                    case HouseColumnType.ComboBox:
                        column = new DataGridViewComboBoxColumn();
                        // This is a reference comparison with the rent list. Any other list, the
                        // sell list included, gets the sell status items.
                        if (cols == HouseColumnConfig.Instance.RentColumns)
                        {
                            ((DataGridViewComboBoxColumn)column).Items.AddRange(new object[] { "有效", "无效", "暂不租", "已租", "重点推荐", "推荐" });
                        }
                        else
                        {
                            ((DataGridViewComboBoxColumn)column).Items.AddRange(new object[] { "有效", "无效", "暂不售", "已售", "重点推荐", "推荐" });
                        }
                        break;

                    case HouseColumnType.Link:
                        column = new DataGridViewLinkColumn();
                        break;

                    case HouseColumnType.Image:
                        column = new DataGridViewImageColumn();
                        break;

                    default:
                        column = new DataGridViewTextBoxColumn();
                        break;
                }
                // 设置列的相关属性
                column.Name = col.EnName;
                column.HeaderText = col.Name;
                // The configured width becomes a relative fill weight, not a pixel width.
                column.FillWeight = col.Width;
                column.ReadOnly = col.ReadOnly;
                column.Resizable = col.Resizable ? DataGridViewTriState.True : DataGridViewTriState.False;
                // Only a disabled order changes SortMode; otherwise the column type's default sort
                // mode stays.
                if (col.EnabledOrder == false)
                {
                    column.SortMode = DataGridViewColumnSortMode.NotSortable;
                }
                // 添加列
                grid.Columns.Add(column);
            }
        }
        
        #endregion 列显示的相关设置方法

        #region 选择显示的列
        /// <summary>
        /// 选择显示的列
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnSelColumn_Click(object sender, EventArgs e)
        {
            SelectColumnForm dlg = new SelectColumnForm();
            Melrovik.Client.Controls.DevDataGridView grid = null;
            // Only the rent button selects the rent grid; any other sender falls through to the
            // sell grid and columns.
            if (sender == this.btnRentSelCol)
            {
                grid = this.dataGridRent;
                dlg.Columns = HouseColumnConfig.Instance.RentColumns;
            }
            else
            {
                grid = this.dataGrid;
                dlg.Columns = HouseColumnConfig.Instance.SellColumns;
            }
            List<HouseColumn> cls = dlg.Columns;
            dlg.Icon = this.Icon;
            if (dlg.ShowDialog() == DialogResult.OK)
            {
                InitGridColumns(grid, cls);
                // InitGridColumns cleared the rows, so the search is rerun with null arguments to
                // refill the grid under the new columns.
                btnSearch_Click(null, null);
            }
        }
        #endregion


        #region 同时在后台更新 最近爬虫地址
        /// <summary>
        /// 采集函数
        /// </summary>
        private void CollectionInit()
        {
            // 下载Url保证地址的重复
            dataUrlList = new List<string>(16);
            // Invoke needs a window handle, so the callback polls every 2 ms until the handle
            // exists. It then builds the personal list form on the UI thread and starts
            // remindTimer, first after 30 s and then every 60 s.
            SpiderManager.Instance.InitOver = new Action(() =>
            {
                while (!this.IsHandleCreated)
                {
                    Thread.Sleep(2);
                }
                this.Invoke(new MethodInvoker(() =>
                {
                    personalHouseListForm = new PersonalHouseListForm();
                    personalHouseListForm.Icon = this.Icon;
                    personalHouseListForm.TopLevel = false;

                    remindTimer = new System.Threading.Timer(remindTimerCallBack, null, 30000, 60000);
                }));
            });
            
            SpiderManager.ChangeVersinHandler += new Action(ChangerPSVersion);
            SpiderManager.Instance.Start();
            // The import code downloads and saves through DownloadHouseData and gets this form
            // alongside it, and HouseViewForm captures through GetCurrentData.
            WebInfoImportBase.DownloadImgAndSaveDBHandler = DownloadHouseData;
            WebInfoImportBase.DownloadImgAndSaveDBHandlerControl = this;
            HouseViewForm.GetHouseInfoFromBrowserHandler = GetCurrentData;

            PSVNewHouseData.PSVNewHouseDataChangeHandler+=PSVNewHouseDataChange;
        }

        /// <summary>
        /// The loop keeps overwriting removePage, so if several personal list tabs exist only the
        /// last one is removed and reopened. Any exception is swallowed.
        /// </summary>
        void ChangerPSVersion()
        {

            try
            {
                TabPage removePage = null;
                foreach (TabPage item in mainTab.TabPages)
                {
                    if (item.Tag is PersonalHouseListForm)
                    {
                        removePage = item;
                    }
                    else if (item.Tag is PerhouseSVHouseListForm)
                    {
                        removePage = item;
                    }
                }
                if (removePage != null)
                {
                    mainTab_RemoveTabPage(removePage);
                    ShowPersonalHouseListForm();
                }
            }
            catch
            { }
        }
        /// <summary>
        /// 获取当前选项卡页面的数据
        /// </summary>
        public void GetCurrentData(HouseViewForm viewForm)
        {
            // A null form, for example from the parameterless overload when the selected tab holds
            // no HouseViewForm, does nothing.
            if (viewForm == null) return;
            var browser = viewForm.Browser;
            var tagObj = viewForm.Tag as HouseListStatusObject;
            // Extraction needs the page Interactive or Complete, that is at
            // least Interactive.
            if (browser.Url == null || browser.ReadyState < WebBrowserReadyState.Interactive)
            {
                ShowTip("页面还没有加载完成，请稍后再试");
                return;
            }
            // The dedupe key drops every '#' character, not the fragment. A trailing '#' no longer
            // makes the same page look new, but '#top' leaves 'top' in the key.
            var url = browser.Url.AbsoluteUri.Replace("#", "").Trim();
            // dataUrlList lives for the session, so a page already captured once is refused here.
            if (dataUrlList.Contains(url))
            {
                ShowTip("该房源已经存在了");
                return;
            }
            Cursor = Cursors.WaitCursor;
            var houseData = HousePostBaseManager.CreateManager.GetHouseData(tagObj.CurrentUrl.WebSite.EnName);
            houseData.CurrentUrl = url;
            HouseDataType type;
            try
            {
                // Only collect-type sites are treated as sales; every other site type is read as
                // rentals.
                type = tagObj.CurrentUrl.WebSiteType == WebSiteType.collect
                           ? HouseDataType.Sell
                           : HouseDataType.Rent;
                houseData.GetData(type, browser);
                // The URL is recorded only after GetData succeeds, so a failed extraction can be
                // tried again.
                dataUrlList.Add(url);
            }
            catch (Exception e)
            {
                Cursor = Cursors.Default;
                LogManager.Error("MainForm.GetData Error", e);
                return;
            }
            houseData.RootPath = tagObj.CurrentUrl.WebSite.EnName;
            // Groups.Count includes group 0, so a count above 1 means the site regex has a capture
            // group, and group 1 becomes the id. A failed match gives an empty value and falls
            // through to the generated id.
            GroupCollection ids = viewForm.CurrentReg.Match(url).Groups;
            if (ids.Count > 1)
            {
                houseData.Id = viewForm.CurrentReg.Match(url).Groups[1].Value;
            }
            if (string.IsNullOrEmpty(houseData.Id))
            {
                // For example, site "abc" with houseTempId at 4 gives houseTempId 5 and the id
                // "abc5".
                houseTempId++;
                houseData.Id = tagObj.CurrentUrl.WebSite.EnName + houseTempId;
            }
            DownloadHouseData(houseData, tagObj.CurrentUrl.WebSite.EnName, null);
            Cursor = Cursors.Default;
        }

        /// <summary>
        /// 获取当前选项卡页面的数据
        /// </summary>
        private void GetCurrentData()
        {
            GetCurrentData(mainTab.SelectedTab.Tag as HouseViewForm);
        }

        private void DownloadHouseData(HouseData data, string siteEnName, Action<HouseData> callback)
        {
            // TotalImageCount is set before any download starts, so the completion count has a
            // target to reach.
            var imageList = data.AllImagesWithoutDefault;
            if (imageList.Count > 0)
            {
                ShowTip("正在下载房源图片请等待....");
                data.TotalImageCount = imageList.Count;
                // Workers lock the same object to update the count, so no pool thread can finish
                // the count until every image has been dispatched. Skipped images count
                // synchronously on this thread, since the lock is re-entrant.
                lock (data)
                {
                    //多线程下载图片
                    foreach (var img in imageList)
                    {
                        DownloadImage(img, data, siteEnName, callback);
                    }
                }
            }
            else
            {
                try
                {
                    // With no images the data is added at once, and the finally block runs the
                    // callback even if the add throws.
                    AddDataToGrid(data);
                }
                finally
                {
                    if (callback != null)
                    {
                        callback(data);
                    }
                }
            }
        }

        private void DownloadImage(HouseImage img, HouseData data, string siteName, Action<HouseData> callback)
        {
            // Only images with a remote address and no local copy are downloaded on a pool thread;
            // every other image is counted at once on the calling thread. For example, with 3
            // images of which one is already local, that one raises the count to 1, the two
            // downloads bring it to 2 and 3, and whichever download reaches 3 adds the data.
            if (img != null && string.IsNullOrEmpty(img.LocalImage) && !string.IsNullOrEmpty(img.Image))
            {
                PostThreadManager.Instace.GetUseThread(() =>
                {
                    var bmp = ImageManageFactory.Instance.DownloadImage(siteName, SiteUserInfo.SystemUser, data, img);
                    if (bmp != null)
                    {
                        // The download call is made for its side effects; the returned bitmap is
                        // only released.
                        bmp.Dispose();
                    }
                    else
                    {
                        LogManager.Info("MainForm.DownloadImage 错误：下载图片时为null");
                    }
                    bool isLast;
                    // The update and the comparison share one lock, so each thread checks the
                    // count that its own update produced, not a value another thread is still
                    // changing.
                    lock (data)
                    {
                        data.UpdateImageCount();
                        isLast = data.CurImageCount >= data.TotalImageCount;
                    }
                    if (isLast)
                    {
                        try
                        {
                            // Invoke runs the add on the UI thread. The callback runs in finally
                            // on the worker thread even if the add fails.
                            this.Invoke(_addHouseDataHandler, data);
                        }
                        finally
                        {
                            if (callback != null)
                            {
                                callback(data);
                            }
                        }
                    }
                }, null);

            }
            else
            {
                bool isLast;
                lock (data)
                {
                    data.UpdateImageCount();
                    isLast = data.CurImageCount >= data.TotalImageCount;
                }
                if (isLast)
                {
                    try
                    {
                        // Here Invoke is called from the calling thread; if that is the UI thread,
                        // the add runs inline.
                        this.Invoke(_addHouseDataHandler, data);
                    }
                    finally
                    {
                        if (callback != null)
                        {
                            callback(data);
                        }
                    }
                }
            }
        }

        #endregion
        /// <summary>
        /// 详细页面打开
        /// </summary>
        /// <param name="parentUrl"></param>
        /// <param name="url"></param>
        /// <param name="cancel"></param>
        void house_ShowHouseViewDetailHandler(string parentUrl, string url, ref bool cancel)
        {
            // The list browser's own navigation is always cancelled. A non-empty URL is then
            // either opened as a detail view or handed back to the list form.
            cancel = true;
            if (!string.IsNullOrEmpty(url))
            {
                Regex reg = null;
                // parentUrl must be a key of _houseTabList, and its page Tag must hold a
                // HouseListStatusObject.
                var tagObj = _houseTabList[parentUrl].Tag as HouseListStatusObject;
                // CheckIsRightUrl fills reg through ref; that regex is what HouseViewForm later
                // uses to pull the id out of the URL.
                if (tagObj.CurrentUrl.WebSite.CheckIsRightUrl(url, tagObj.CurrentUrl.WebSiteType, ref reg))
                {
                    // An unnamed list falls back to the website's name for the tab title.
                    var listName = string.IsNullOrEmpty(tagObj.CurrentUrl.ListName)
                                           ? tagObj.CurrentUrl.WebSite.Name
                                           : tagObj.CurrentUrl.ListName;
                    HouseViewForm.Show(tagObj.CurrentUrl, url, parentUrl, listName, 1);
                }
                else
                {
                    tagObj.CurrentForm.Nav(url);
                }
            }
        }

        void PSVNewHouseDataChange(bool isRentChange, bool isSellChange, bool isToHireChange, bool isToBuyChange)
        {
            // The four change flags are ignored: any change triggers NotifyPersonalHouse(0),
            // marshalled onto the UI thread.
            this.Invoke(new Action<int>(NotifyPersonalHouse), 0);
        }

        private void ShowNotiryWindowProc(string info)
        {
            try
            {
                // Any earlier notification is closed and released first, so only one notify window
                // is shown at a time.
                if (_notify != null)
                {
                    if (!_notify.IsDisposed)
                    {
                        _notify.Close();
                    }
                    _notify = null;
                }
                _notify = new NotifyWindow("请输入图验", info);
                _notify.TextClicked += new EventHandler(NotifyClicked);
                _notify.TitleClicked += new EventHandler(NotifyClicked);
                _notify.SetCloseButton(this.btnDelete.Image);
                _notify.SetBackgroudImage(ResourceManager.GetImage("Images.NotifyBg.png"));
                _notify.Notify(this);
            }
            catch (Exception ex)
            {
                LogManager.Error("MainForm.ShowNotiryWindowProc", ex);
            }
        }

        private void NotifyClicked(object sender, EventArgs e)
        {
            ShowPostDetail();
        }
    }

    public partial class MainForm : Form
    {
        /// <summary>
        /// 清除资源
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            // components is disposed only on an explicit Dispose, not from the finalizer path.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
