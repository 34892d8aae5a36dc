/*
 * Runs the sale and rent house grids on the main form: it builds a SQL-style filter from the
 * active tab's search controls and loads a page of rows. In local modes the rows come from
 * HouseDbHelper; in OnlyNet mode a cloud request goes out and NetSeachHandler fills the grid when
 * the reply arrives. Tab index 0 is the sale side (dataGrid, pgSell) and any other index is the
 * rent side. Row ticks are carried across searches through _selectHouseList and the per-tab
 * selection lists. While _valueChangeSearch is false, btnSearch_Click does nothing, so control
 * changes made in code do not start queries.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Melrovik.Client.Controls;
using HouseClient.CouldAres;
using HouseClient.HouseManage;
using HouseClient.HouseManage.HasRentedHouse;
using HouseClientHelper.Common;
using HousePostBaseManager;
using HousePostCommon;
using System.Security.Permissions;

namespace HouseClient
{
    public partial class MainForm : Form
    {
        #region 按钮事件
        private void ShareHouseNotifyClicked(object sender, EventArgs e)
        {
            ViewShareHouse();
        }

        /// <summary>
        /// Waits for the form handle with a 10 ms poll, then posts the notification onto the UI
        /// thread with BeginInvoke. Clicking either the title or the text opens url, if one was
        /// given. After posting, the calling thread sleeps ten seconds, so a call made on the UI
        /// thread would freeze the form for that time. Only exceptions thrown while posting reach
        /// the catch block; anything thrown later inside the delegate runs on the UI thread outside
        /// this try.
        /// </summary>
        private void DoRentedHouseRemind(string text, string url)
        {
            while (!this.IsHandleCreated)
            {
                Thread.Sleep(10);
            }
            try
            {
                Instance.BeginInvoke(new MethodInvoker(delegate
                    {
                        ModalFormEvent.FormStateChange();
                        Notify notify = new Notify();
                        notify.Show("提醒", text, HouseCommon.HouseHelper.GetExecuteDir() + @"\" + ResourceManager.SoundFileName);
                        notify.TitleClicked += (o, e) =>
                        {
                            ModalFormEvent.FormStateChange();
                            if (!String.IsNullOrEmpty(url))
                            {
                                System.Diagnostics.Process.Start(url);
                            }
                        };
                        notify.TextClicked += (o, e) =>
                        {
                            ModalFormEvent.FormStateChange();
                            if (!String.IsNullOrEmpty(url))
                            {
                                System.Diagnostics.Process.Start(url);
                            }
                        };
                    }));
                Thread.Sleep(10000);
            }
            catch (Exception exp)
            {
                LogManager.Error("MainForm.DoRentedHouseRemind", exp);
            }
        }

        /// <summary>
        /// 显示VIP提醒信息
        /// </summary>
        private void ShowRenew()
        {
            try
            {
                Boolean isVip = false;
                int leftDay = 0;
                // IsAlertRenew decides whether a reminder is due and reports through its out
                // parameters whether the user is a VIP and how many days remain.
                if (LeadManager.IsAlertRenew(true, out isVip, out leftDay))
                {
                    // Closes any earlier reminder first, so that only one renew window is shown at
                    // a time.
                    if (null != renewNotifyForm)
                    {
                        if (!renewNotifyForm.IsDisposed)
                        {
                            renewNotifyForm.Close();
                        }
                        renewNotifyForm = null;
                    }
                    String promt = String.Empty;
                    // A VIP is told how many days remain (leftDay); anyone else is invited to
                    // become a VIP.
                    if (isVip)
                    {
                        promt = string.Format("您好，您的VIP服务{0}天后将到期，为了不影响您正常使用，请及时续费。点击可立即充值。", leftDay);
                    }
                    else
                    {
                        promt = "您好，成为VIP用户可享受更多优质服务。点击可立即充值。";
                    }
                    renewNotifyForm = new NotifyWindow("提醒", promt);
                    // The text and the title both lead to the same payment page.
                    renewNotifyForm.TextClicked += (object o, EventArgs e) =>
                    {
                        GotoWebSite("user/userpay.aspx");
                    };
                    renewNotifyForm.TitleClicked += (object o, EventArgs e) =>
                    {
                        GotoWebSite("user/userpay.aspx");
                    };
                    renewNotifyForm.SetCloseButton(this.btnDelete.Image);
                    renewNotifyForm.SetBackgroudImage(ResourceManager.GetImage("Images.NotifyBg.png"));
                    renewNotifyForm.Notify(this);
                }
            }
            catch (Exception exp)
            {
                LogManager.Error("MainForm.ShowRenew", exp);
            }
        }

        /// <summary>
        /// 两个界面初始化
        /// </summary>
        private void HouseInit()
        {
            // Sets the background colour of both pagers.
            pgSell.SetBackColor(0xFFFFFF);
            pgRent.SetBackColor(0xFFFFFF);

            // The sale and rent grids take their columns from separate lists in HouseColumnConfig,
            // and btnSearch_Click reads the same lists later.
            InitGridColumns(dataGrid, HouseColumnConfig.Instance.SellColumns);
            InitGridColumns(dataGridRent, HouseColumnConfig.Instance.RentColumns);


            //新的查询条件
            this.pgRent.PageIndexChanged += new EventHandler(this.btnSearch_Click);
            // A page change simply reruns the search, and btnSearch_Click reads the pager's
            // PageIndex when it builds the query.
            this.pgSell.PageIndexChanged += new EventHandler(this.btnSearch_Click);
            // 显示背景图
            this.dataGrid.BgImage = ResourceManager.GetImage("Images.logobg.gif");
            this.dataGridRent.BgImage = this.dataGrid.BgImage;
            _houseTabList = new Dictionary<string, TabPage>(16);
            _houseViewList = new Dictionary<string, TabPage>(16);
            _selectHouseList = new List<Int32>(10);
            // EditOnEnter starts editing as soon as a cell is entered, so a checkbox toggles on a
            // single click. As a side effect, a tick may still be uncommitted when a search reads
            // it.
            dataGrid.EditMode = DataGridViewEditMode.EditOnEnter;
            dataGridRent.EditMode = DataGridViewEditMode.EditOnEnter;
            HouseHelper.SetDoubleBuffered(dataGrid, true);
            HouseHelper.SetDoubleBuffered(dataGridRent, true);
            // 抓取数据后回调
            _addHouseDataHandler = new AddHouseData(AddDataToGrid);
            // Both handler assignments bind to the one-argument AddDataToGrid overload: it shows a
            // tip and inserts the row ticked.
            HouseClientHelper.Common.HouseEditHelper.AddHouseDataHandler = this.AddDataToGrid;
            // Search is switched off while the default and saved combo box indices are set, so
            // that restoring them does not run a query for each change. The saved sale and rent
            // search types are written back by cbHouseType_SelectedIndexChanged.
            _valueChangeSearch = false;
            cbHouseType.SelectedIndex = 0;        //发布户型
            cbRentHouseType.SelectedIndex = 0;    //发布类型
            cbHouseRentType.SelectedIndex = PostEnableSiteManage.Instance.RentSearchType;
            cbSellHouseType.SelectedIndex = PostEnableSiteManage.Instance.SellSearchType;
            _valueChangeSearch = true;
            //初始化右键图标
            ImageList list = new ImageList();
            list.ColorDepth = ColorDepth.Depth32Bit;
            list.ImageSize = new Size(16, 16);
            list.Images.Add(ResourceManager.GetImage("Images.Toolbar.Base.export.png"));
            list.Images.Add(ResourceManager.GetImage("Images.Toolbar.Base.add.png"));
            list.Images.Add(ResourceManager.GetImage("Images.Toolbar.Base.delete.png"));
            list.Images.Add(ResourceManager.GetImage("Images.Toolbar.Base.exportquery.png"));
            this.cmGrid.ImageList = list;
            this.tmEdit.ImageIndex = 0;
            this.tmCopy.ImageIndex = 1;
            this.tmDelete.ImageIndex = 2;
            // Both delete menu items use the delete icon at index 2.
            this.tmDeleteSiteData.ImageIndex = 2;
            this.tmRefresh.ImageIndex = 3;
        }
        private void dataGrid_Sorted(object sender, EventArgs e)
        {
            // Sorting is handled by rerunning the search, because btnSearch_Click reads the grid's
            // SortedColumn and passes the sort on to the query.
            this.btnSearch_Click(null, null);
        }

        /// <summary>
        /// 获取当前房源子类型
        /// </summary>
        private Int32 CurHouseSubType
        {
            get
            {
                Int32 subType = 0;
                // Any tab index other than 0 falls through to the rent combo box.
                if (mainTab.SelectedIndex == 0)
                {
                    subType = cbSellHouseType.SelectedIndex;
                }
                else
                {
                    subType = cbHouseRentType.SelectedIndex;
                }
                return subType;
            }
            set
            {
                if (mainTab.SelectedIndex == 0)
                {
                    cbSellHouseType.SelectedIndex = value;
                }
                else
                {
                    cbHouseRentType.SelectedIndex = value;
                }
            }
        }

        /// <summary>
        /// 当前界面下选中房源的类型
        /// </summary>
        public Int32 CurSelectHouseType
        {
            get
            {
                // Unlike CurHouseSubType, this returns -1 for any tab other than 0 or 1, so a
                // network reply can never match such a tab.
                if (mainTab.SelectedIndex == 0)
                {
                    return cbSellHouseType.SelectedIndex;
                }
                else if (mainTab.SelectedIndex == 1)
                {
                    return cbHouseRentType.SelectedIndex;
                }
                return -1;
            }
        }

        /// <summary>
        /// 当前选中界面下Tab的Index
        /// </summary>
        public Int32 CurSelectTabIndex
        {
            get { return mainTab.SelectedIndex; }
        }


        /// <summary>
        /// 网络查询回调
        /// </summary>
        /// <param name="ret"></param>
        /// <param name="obj"></param>
        public void NetSeachHandler(Boolean ret, Object obj)
        {
            // The waiting panel is hidden on both success and failure.
            pnlWaiting.Visible = false;
            if (ret)
            {
                HouseListPage pack = obj as HouseListPage;
                if (pack != null)
                {
                    // A reply is used only if it still matches the sub type and tab that are
                    // selected now. btnSearch_Click builds its request from the same two values,
                    // so a reply to an older query is dropped once the user has switched tab or
                    // type in the meantime.
                    if ((Int32)pack.Req.SubType == CurSelectHouseType &&
                        (Int32)pack.Req.Type == CurSelectTabIndex)
                    {
                        List<Int32> selectList = null;
                        Pager pager = null;
                        DataGridView grid = null;
                        if (mainTab.SelectedIndex == 0)
                        {
                            selectList = sellSelList;
                            pager = pgSell;
                            grid = dataGrid;
                        }
                        else
                        {
                            selectList = rentSelList;
                            pager = pgRent;
                            grid = dataGridRent;
                        }
                        ReSetGridList(pack.RecoredCount, pack.List, pager, grid, selectList);
                    }
                }
            }
            else
            {
                ShowTip("如果您的网络不属于电信，网通，建议您使用本地模式。");
            }
        }

        /// <summary>
        /// 更新当前列表内容 
        /// </summary>
        public void ReSetGridList(Int32 totalCount, List<HouseData> houseList, Pager pager, DataGridView grid, List<Int32> selList)
        {
            grid.Rows.Clear();
            // 显示当前页内容
            Int32 pageCount = totalCount / HouseDbHelper.PageSize;
            if (totalCount % HouseDbHelper.PageSize > 0)
            {
                pageCount++;
            }
            pager.SetPager(pageCount, totalCount);
            if (null != houseList)
            {
                // srvTime is not read afterwards.
                DateTime srvTime = DateTime.Now;
                if (HouseGlobal.CurrentUser.SaveModel == HouseSaveMode.OnlyNet)
                {
                    // Each AddDataToGrid call inserts at row 0, so walking the list backwards
                    // leaves the rows in list order. The local branch below walks it the same way.
                    for (Int32 i = houseList.Count - 1; i > -1; i--)
                    {
                        HouseData h = houseList[i];
                        AddDataToGrid(h, false);
                        // Each insert puts the new row at index 0, so Rows[0] is the row just
                        // added. Ticking it here restores selections held in selList.
                        // AddDataToGrid has already set the tick from _selectHouseList, so a row
                        // ends up ticked if either list holds its id.
                        if (selList.Contains(h.DbId))
                        {
                            grid.Rows[0].Cells[0].Value = true;
                        }
                    }
                }
                else
                {
                    for (Int32 i = houseList.Count - 1; i > -1; i--)
                    {
                        HouseData h = houseList[i];
                        AddDataToGrid(h, false);
                        if (selList.Contains(h.DbId))
                        {
                            grid.Rows[0].Cells[0].Value = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 删除选中信息
        /// </summary>
        private void btnDelete_Click(object sender, EventArgs e)
        {
            DeleteSelectedGridRows(dataGrid);
        }

        private void btnClear_Click(object sender, EventArgs e)
        {
            // Search is off while the fields are reset, so that changes raised by the controls do
            // not run one query each. The single search at the end runs only after the flag is set
            // back to true.
            _valueChangeSearch = false;
            this.txtAreaName.Clear();
            this.cbHouseType.SelectedIndex = 0;
            this.txtStartPrice.Clear();
            this.txtStartSize.Clear();
            this.txtEndPrice.Clear();
            this.txtEndSize.Clear();

            this.txtSellMobileNo.Clear();
            this.txtSellName.Clear();
            this.txtSellFloor.Clear();
            this.txtSellFloorCount.Clear();
            this.cbSellStatus.Text = string.Empty;

            // Clearing the sort glyph removes the visual sort indicator only. btnSearch_Click
            // still sorts by SortedColumn, and with the glyph at None that counts as descending.
            if (this.dataGrid.SortedColumn != null)
                this.dataGrid.SortedColumn.HeaderCell.SortGlyphDirection = SortOrder.None;

            _valueChangeSearch = true;
            ReSetPageIndex();
            btnSearch_Click(sender, e);
        }

        /// <summary>
        /// 出售全选或反选
        /// </summary>
        private void cbSellSelectAll_CheckedChanged(object sender, EventArgs e)
        {
            // The flag is toggled instead of read from the checkbox, so every change flips the
            // mode and the label. The label shows the opposite action next: 反选 after selecting
            // all, 全选 after that.
            _isSellSelectAll = !_isSellSelectAll;
            SelectGrid(dataGrid, _isSellSelectAll);
            cbSellSelectAll.Text = _isSellSelectAll ? "反选" : "全选";
        }

        /// <summary>
        /// 执行查询
        /// </summary>
        private void btnSearch_Click(object sender, EventArgs e)
        {
            // Every branch below depends on this flag, which HouseInit and btnClear_Click turn off
            // while they set controls.
            if (_valueChangeSearch)
            {
                StringBuilder strWhere = new StringBuilder(128);
                DataGridView dgv = null;
                ComboBox cbType = null;
                TextBox txtAreaNameInfo = null;
                NumericTextBox txtBuildAreaSizeStart = null;
                NumericTextBox txtBuildAreaSizeEnd = null;
                NumericTextBox txtPriceStart = null;
                NumericTextBox txtPriceEnd = null;
                NumericTextBox txtStartFloorSize = null;
                NumericTextBox txtEndFloorSize = null;
                TextBox txtCustomerName = null;
                TextBox txtCustomerMobile = null;

                Int32 subType = 0, postedFilter = 0;
                Pager pager = null;
                Int32 pageIndex = 0;
                List<Int32> selHouseList = null;
                String searchStatus = null;
                List<HouseColumn> iniColumns = null;
                String sortName = null;
                Int32 sortOrder = 0;
                // Collects the sale or rent set of controls, pager and selection list, so that the
                // filter code below can be shared by both tabs.
                if (mainTab.SelectedIndex == 0)
                {
                    selHouseList = sellSelList;
                    pager = pgSell;
                    pageIndex = pgSell.PageIndex;
                    // The clause always starts with the DataType term, so strWhere is never empty
                    // afterwards. Each Length > 0 check below is therefore true, and every later
                    // term is joined with AND.
                    strWhere.Append(" DataType = 0 ");
                    dgv = dataGrid;
                    cbType = cbHouseType;
                    txtAreaNameInfo = txtAreaName;
                    txtBuildAreaSizeStart = txtStartSize;
                    txtBuildAreaSizeEnd = txtEndSize;
                    txtPriceStart = txtStartPrice;
                    txtPriceEnd = txtEndPrice;

                    subType = cbSellHouseType.SelectedIndex;
                    searchStatus = cbSellStatus.Text;
                    postedFilter = cbSellIsPost.SelectedIndex;
                    txtStartFloorSize = txtSellFloor;
                    txtEndFloorSize = txtSellFloorCount;
                    txtCustomerName = txtSellName;
                    txtCustomerMobile = txtSellMobileNo;

                    iniColumns = HouseColumnConfig.Instance.SellColumns;
                }
                else
                {
                    iniColumns = HouseColumnConfig.Instance.RentColumns;
                    selHouseList = rentSelList;
                    pager = pgRent;
                    pageIndex = pgRent.PageIndex;
                    strWhere.Append(" DataType = 1 ");
                    dgv = dataGridRent;
                    cbType = cbRentHouseType;
                    txtAreaNameInfo = txtRentArea;
                    txtBuildAreaSizeStart = txtRentStartSize;
                    txtBuildAreaSizeEnd = txtRentEndAreaSize;
                    txtPriceStart = txtRentStartPrice;
                    txtPriceEnd = txtRentEndPrice;

                    subType = cbHouseRentType.SelectedIndex;
                    searchStatus = cbRentStatus.Text;
                    postedFilter = cbRentIsPost.SelectedIndex;
                    txtStartFloorSize = txtRentFloor;
                    txtEndFloorSize = txtRentFloorCount;
                    txtCustomerName = txtRentName;
                    txtCustomerMobile = txtRentMobileNo;
                }
                if (dgv.SortedColumn != null)
                {
                    sortName = dgv.SortedColumn.Name;
                    // Ascending maps to 0; every other glyph, None included, maps to 1.
                    sortOrder = dgv.SortedColumn.HeaderCell.SortGlyphDirection
                        == SortOrder.Ascending ? 0 : 1;
                }
                List<string> modifyList = new List<string>();
                foreach (HouseColumn col in iniColumns)
                {
                    if (col.Visible && (col.ColumnType == HouseColumnType.ComboBox
                       || col.ColumnType == HouseColumnType.String))
                    {
                        if (col.EnName != "AgvPrice")
                        {
                            modifyList.Add(col.EnName);
                        }
                    }
                }

                // RootType is the sub type index taken from cbSellHouseType or cbHouseRentType.
                strWhere.Append(" AND RootType=" + subType + " ");
                // 编辑状态
                if (!String.IsNullOrEmpty(searchStatus))
                {
                    // Single quotes are removed from every text value before it is put inside a
                    // quoted SQL literal. The same happens to the area, name and phone inputs
                    // below.
                    strWhere.Append(" AND HouseStatus='" + searchStatus.Replace("'", "") + "'");
                }
                String areaName = txtAreaNameInfo.Text.Trim().Replace("'", "");
                if (!String.IsNullOrEmpty(areaName))
                {
                    if (strWhere.Length > 0)
                    {
                        strWhere.Append(" AND ");
                    }
                    // The keyword matches by substring across six columns: area name, both pinyin
                    // columns, user code, title and community name.
                    strWhere.Append("(AreaName LIKE '%" + areaName + "%' OR [ShortPy] LIKE '%" + areaName + "%' OR [Py] LIKE '%" + areaName + "%' OR UserDefineCode LIKE '%" + areaName + "%' OR Title LIKE '%" + areaName + "%' OR CommName LIKE '%" + areaName + "%' )");
                }
                // 户型
                if (cbType.SelectedIndex > 0)
                {
                    if (strWhere.Length > 0)
                    {
                        strWhere.Append(" AND ");
                    }
                    // Index 0 means any room count, and indexes 1 to 3 require exactly that many
                    // rooms. Index 4 means four or more, so picking it gives RoomCount >= 4, while
                    // picking 2 gives RoomCount = 2.
                    if (cbType.SelectedIndex == 4)
                    {
                        strWhere.Append(" RoomCount >= 4");
                    }
                    else
                    {
                        strWhere.Append(" RoomCount = " + cbType.SelectedIndex);
                    }
                }
                // A bound of 0 or less counts as not set. This applies to area, price and floor
                // alike, so a range can be open at either end.
                if (txtBuildAreaSizeStart.Value > 0)
                {
                    if (strWhere.Length > 0)
                    {
                        strWhere.Append(" AND ");
                    }
                    strWhere.Append(" BuildArea >= " + txtBuildAreaSizeStart.Value);
                }
                if (txtBuildAreaSizeEnd.Value > 0)
                {
                    if (strWhere.Length > 0)
                    {
                        strWhere.Append(" AND ");
                    }
                    strWhere.Append(" BuildArea <= " + txtBuildAreaSizeEnd.Value);
                }
                if (txtPriceStart.Value > 0)
                {
                    if (strWhere.Length > 0)
                    {
                        strWhere.Append(" AND ");
                    }
                    strWhere.Append(" Price >= " + txtPriceStart.Value);
                }
                if (txtPriceEnd.Value > 0)
                {
                    if (strWhere.Length > 0)
                    {
                        strWhere.Append(" AND ");
                    }
                    strWhere.Append(" Price <= " + txtPriceEnd.Value);
                }
                if(txtStartFloorSize.Value > 0)
                {
                    if (strWhere.Length > 0)
                    {
                        strWhere.Append(" AND ");
                    }
                    strWhere.Append(" ProFloor >= " + txtStartFloorSize.Value);
                }
                if(txtEndFloorSize.Value >0)
                {
                    if (strWhere.Length > 0)
                    {
                        strWhere.Append(" AND ");
                    }
                    strWhere.Append(" ProFloor <= " + txtEndFloorSize.Value);
                }
                // Index 0 means no filter and 1 means posted only. Any higher index means not
                // posted.
                if (postedFilter > 0)
                {
                    if (postedFilter == 1)
                    {
                        strWhere.Append(" AND HasPosted=1");
                    }
                    else
                    {
                        strWhere.Append(" AND HasPosted=0");
                    }
                }
                // 联系人查询
                String customerName = txtCustomerName.Text.Trim().Replace("'", "");
                String customerTel = txtCustomerMobile.Text.Trim().Replace("'", "");
                if (!String.IsNullOrEmpty(customerName) || !String.IsNullOrEmpty(customerTel))
                {
                    // Contacts are matched through a subquery on CustomerInfo that returns
                    // HouseIds, and the outer query keeps houses whose Id is in that set. In
                    // OnlyNet mode the subquery is also limited to the current user's rows.
                    String sql = "select HouseId from CustomerInfo where 1=1 ";
                    if (HouseGlobal.CurrentUser.SaveModel == HouseSaveMode.OnlyNet)
                    {
                        sql += "and UserId=" + HouseGlobal.CurrentUser.UserId.ToString();
                    }
                    StringBuilder sb = new StringBuilder();
                    if (!String.IsNullOrEmpty(customerTel))
                    {
                        // The phone number matches as a prefix, while the name matches anywhere in
                        // the field.
                        sb.Append(" AND CustomerTel like '" + customerTel + "%'");
                    }

                    if (!String.IsNullOrEmpty(customerName))
                    {
                        sb.Append(" AND Customer like '%" + customerName + "%'");
                    }

                    if (strWhere.Length > 0)
                    {
                        strWhere.Append(" AND ");
                    }
                    strWhere.Append(" Id IN (" + sql + sb.ToString() + ")");
                }
                // Before the rows are cleared, each row's tick is copied into _selectHouseList, so
                // that selections survive the reload. EditedFormattedValue is read as well
                // because, under EditOnEnter, a checkbox still being edited may not have committed
                // its Value. Rows without a HouseData tag are skipped.
                foreach (DataGridViewRow r in dgv.Rows)
                {
                    DataGridViewCheckBoxCell c = r.Cells[0] as DataGridViewCheckBoxCell;
                    HouseData info = r.Tag as HouseData;
                    if (null == info)
                    {
                        continue;
                    }
                    if (Convert.ToBoolean(c.Value) || Convert.ToBoolean(c.EditedFormattedValue))
                    {
                        if (!_selectHouseList.Contains(info.DbId))
                        {
                            _selectHouseList.Add(info.DbId);
                        }
                    }
                    else
                    {
                        if (_selectHouseList.Contains(info.DbId))
                        {
                            _selectHouseList.Remove(info.DbId);
                        }
                    }

                }

                // 清除数据
                // The edit that EditOnEnter began is cancelled first (its ticks were read above):
                // under Mono ending it focuses the grid, and the search box would lose the focus.
                dgv.CancelEdit();
                dgv.Rows.Clear();
                // Only OnlyLocal mode opens a per-user database key; the other modes use
                // DBKey.Default.
                DBKey dbKey = DBKey.Default;

                if (HouseGlobal.CurrentUser.SaveModel == HouseSaveMode.OnlyLocal)
                {
                    dbKey = DBKey.Init(HouseGlobal.CurrentUser.UserId);
                }

                // Bit 0x01 is set when a contact column (CName or CTel) is visible, and bit 0x02
                // when a count column (FlowCount or DaikanCount) is visible. For example, showing
                // CTel and DaikanCount gives 0x03. The flag is passed to GetLocalHouseData.
                Int32 columnFlag = 0;
                foreach (HouseColumn h in iniColumns)
                {
                    if (h.Visible)
                    {
                        if (h.EnName == "CName" || h.EnName == "CTel")
                        {
                            columnFlag |= 0x01;
                        }
                        else if (h.EnName == "FlowCount" || h.EnName == "DaikanCount")
                        {
                            columnFlag |= 0x02;
                        }
                    }
                }
                int count = 0;
                // count receives the total number of matching records, not just the number on this
                // page, and ReSetGridList uses it to size the pager.
                List<HouseData> houseList = HouseDbHelper.GetLocalHouseData(dbKey, false, false, HouseGlobal.CurrentUser.UserId, strWhere.ToString(), pageIndex, out count, columnFlag, sortName, sortOrder);
                if(HouseGlobal.CurrentUser.SaveModel != HouseSaveMode.OnlyNet)
                {
                    ReSetGridList(count, houseList, pager, dgv, selHouseList);
                }
                else
                {
                    // In OnlyNet mode the grid is not filled here. The waiting panel stays up
                    // until NetSeachHandler (CouldHelper.Handler) hides it and fills the grid.
                    pnlWaiting.Visible = true;
                    // The request carries the same sub type and tab index that NetSeachHandler
                    // compares when the reply comes back. The callback argument is null.
                    CouldHelper.GetDataList(new HouseListRequest { SubType = (HouseDataSubType)subType, Type = (HouseDataType)mainTab.SelectedIndex }, null);
                }
            }
        }
        // 切换户型子类型
        private void cbHouseType_SelectedIndexChanged(object sender, EventArgs e)
        {
            // ReSetPageIndex runs before any other work, and the search at the end of this handler
            // runs whichever combo box raised the event.
            ReSetPageIndex();
            if (sender == cbSellHouseType || sender == cbHouseRentType)
            {
                ComboBox selSender = sender as ComboBox;
                DevDataGridView grid = null;
                TabPage page = null;
                String subTypeName = null;
                if (selSender == cbSellHouseType)
                {
                    grid = dataGrid;
                    subTypeName = "出售";
                    page = mainSellPage;
                    // The chosen sub type is stored so that HouseInit can restore it at the next
                    // start.
                    PostEnableSiteManage.Instance.SellSearchType = selSender.SelectedIndex;
                }
                else
                {
                    grid = dataGridRent;
                    subTypeName = "出租";
                    page = mainRentPage;
                    PostEnableSiteManage.Instance.RentSearchType = selSender.SelectedIndex;
                }
                String commTypeName = null;
                String tabText = null;
                // Indexes above 1 take their label from HouseData.SubTypeName, using a temporary
                // HouseData with that sub type. Index 1 is labelled villa and index 0 residential,
                // and both use 小区 as the column header.
                if (selSender.SelectedIndex > 1)
                {
                    HouseData subTypeHouse = new HouseData();
                    subTypeHouse.SubType = (HouseDataSubType)selSender.SelectedIndex;
                    commTypeName = subTypeHouse.SubTypeName + "名称";
                    tabText = subTypeHouse.SubTypeName;
                }
                else
                {
                    if (selSender.SelectedIndex == 1)
                    {
                        tabText = "别墅";
                    }
                    else
                    {
                        tabText = "住宅";
                    }
                    commTypeName = "小区";
                }
                page.Text = tabText + subTypeName;
                // Column 2 is the community or name column whose header follows the sub type.
                grid.Columns[2].HeaderText = commTypeName;
            }
            btnSearch_Click(sender, e);
        }

        /// <summary>
        /// 根据内容执行全选或反选功能 
        /// </summary>
        private void SelectGrid(DataGridView dgv, Boolean isSelect)
        {
            // EndEdit commits a checkbox that is still being edited, so its Value is current
            // before it is read.
            dgv.EndEdit();
            foreach (DataGridViewRow r in dgv.Rows)
            {
                DataGridViewCheckBoxCell cell = r.Cells[0] as DataGridViewCheckBoxCell;
                Boolean value = Convert.ToBoolean(cell.Value);
                // With isSelect true every row ends up ticked, because ticked rows stay ticked and
                // unticked rows are flipped. With isSelect false every row is inverted: rows
                // ticked [true, false] become [false, true].
                if (isSelect && value)
                {
                    cell.Value = true;
                }
                else
                {
                    cell.Value = !value;
                }
            }
        }

        private void cbRentSelectAll_CheckedChanged(object sender, EventArgs e)
        {
            // Works like the sale handler, using the rent grid and its own flag.
            _isRentSelectAll = !_isRentSelectAll;
            SelectGrid(dataGridRent, _isRentSelectAll);
            cbRentSelectAll.Text = _isRentSelectAll ? "反选" : "全选";
        }

        private void btnDeletePostHouse_Click(object sender, EventArgs e)
        {
            // CurSelectList supplies the selected houses. When the list is empty, a tip is shown
            // instead of deleting anything.
            List<HouseData> list = this.CurSelectList;
            if (list.Count > 0)
            {
                DeleteSiteHouseDataList(list);
            }
            else
            {
                ShowTip("请选择要删除的房源");
            }
        }
        #endregion

        #region 表格事件

        private void dataGrid_CellEndEdit(object sender, DataGridViewCellEventArgs e)
        {
            DataGridView dgv = sender as DataGridView;
            // Only edits to the HouseStatus column are handled, and only when the new text differs
            // from the status stored in the row's HouseData.
            if (dgv.Columns[e.ColumnIndex].Name == "HouseStatus")
            {
                DataGridViewRow dgvr = dgv.Rows[e.RowIndex];
                HouseData info = dgvr.Tag as HouseData;
                if (dgvr.Cells[e.ColumnIndex].Value.ToString() != info.Status)
                {
                    info.Status = dgvr.Cells[e.ColumnIndex].Value.ToString();
                    // The HouseData is updated and the row redrawn first, then the change is saved
                    // to the cloud in OnlyNet mode or to the local database otherwise.
                    ReSetGridRowValue(dgvr, info, false);
                    if (HouseGlobal.CurrentUser.SaveModel == HouseSaveMode.OnlyNet)
                    {
                        HouseStatusArgs args = new HouseStatusArgs();
                        args.CreateDate = HouseGlobal.SrvDateTime;
                        args.HouseId = info.DbId;
                        args.UserId = HouseGlobal.CurrentUser.UserId;
                        args.Stauts = info.Status;
                        // The empty callback ignores the outcome of the cloud update, so the row
                        // keeps its new status even if the update fails.
                        Action<Boolean> action = (bool ret) =>
                        {
                        };
                        CouldHelper.UpdateHouseStatus(args, action);
                    }
                    else
                    {
                        HouseDbHelper.SaveHouseData(info,true);
                    }
                    // Setting 已租 opens the rented-house dialog, but only when the current user
                    // name matches one fixed value. Setting 暂不租 deletes the house's rent record
                    // through DataAccess.
                    if (info.Status == "已租")
                    {
                        if (HouseGlobal.CurrentUser.UserName=="sample_user01")
                        {
                            using (HouseClient.HouseManage.HasRentedHouse.UI.HasRentedHouseInfoForm form = new HouseClient.HouseManage.HasRentedHouse.UI.HasRentedHouseInfoForm(info, 0))
                            {
                                if (form.ShowDialog(this) == DialogResult.OK)
                                {
                                }
                            }
                        }
                    
                    }else if(info.Status == "暂不租")
                    {
                        DataAccess.DeleteRentHouseInfo(info.DbId);
                    }
                }
            }
        }

        #endregion

        #region 添加数据到界面
        /// <summary>
        /// 数据添加到表格 
        /// </summary>
        private void AddDataToGrid(HouseData data)
        {
            // Locks on _saveObj, so two calls through the grab callback cannot add rows at the
            // same time.
            lock (_saveObj)
            {
                String key = "房源";
                if (!String.IsNullOrEmpty(data.Title))
                {
                    // Long titles are shortened for the tip. A title of more than seven characters
                    // is cut with CrawlHelper.SubString at length 7 and gets a trailing "...". An
                    // empty title shows the default 房源.
                    if (data.Title.Length > 7)
                    {
                        key = CrawlHelper.SubString(data.Title, 7) + "...";
                    }
                    else
                    {
                        key = data.Title;
                    }
                }

                // The success tip appears only when the data has a non-empty Id. The row is added
                // either way.
                if (!String.IsNullOrEmpty(data.Id))
                {
                    ShowTip(String.Format("获取 {0} 成功，请修改后再发布", key));
                }
                // isSave true inserts the new row already ticked.
                AddDataToGrid(data, true);
            }
        }


        private void AddDataToGrid(HouseData data, Boolean isSave)
        {
            DataGridView grid = null;
            // Sell data goes to the sale grid, and every other DataType goes to the rent grid.
            if (data.DataType == HouseDataType.Sell)
            {
                grid = dataGrid;
            }
            else
            {
                grid = dataGridRent;
            }
            // Rows are always inserted at the top. Because of this, ReSetGridList walks its list
            // backwards and reads the new row as Rows[0].
            grid.Rows.Insert(0, 1);
            DataGridViewRow row = grid.Rows[0];
            Boolean isSelect = false;
            if (isSave)
            {
                isSelect = true;
            }
            else
            {
                // Rows loaded by a search take their tick from _selectHouseList, which
                // btnSearch_Click filled from the rows it cleared.
                isSelect = _selectHouseList.Contains(data.DbId);
            }
            row.Cells[0].Value = isSelect;
            ReSetGridRowValue(row, data, isSave);
            // The Tag links the row to its HouseData. The selection sync in btnSearch_Click and
            // dataGrid_CellEndEdit both read it back from here.
            row.Tag = data;
        }
       
        #endregion
    }
}
