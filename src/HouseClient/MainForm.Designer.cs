using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using HouseClient.UI;
using Melrovik.Client.Controls;

namespace HouseClient
{
    partial class MainForm
    {
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this._smallImageList = new ImageList(this.components);
            this._bigImageList = new ImageList(this.components);
            this.sellSelList = new List<int>();
            this.rentSelList = new List<int>();
            this._saveObj = new object();
            this._dictDbClick = new Dictionary<int, System.DateTime>();
            this.deleteInfo = "确定要删除选中的房源吗？";
            this.msMain = new StyleMenuStrip();
            this.toolStrip = new StyleToolStrip();
            this.ssStatus = new StyleStatusStrip();
            this.tsMainStatus = new ToolStripStatusLabel();
            this.acStyle = new AppearanceControl();
            this.mainTab = new TabControl();
            this.mainSellPage = new TabPage();
            this.mainRentPage = new TabPage();
            this.mainListView = new ListView();
            this.sellSplit = new XSplitContainer();
            this.rentSplit = new XSplitContainer();
            this.sellGridSplit = new SplitContainer();
            this.rentGridSplit = new SplitContainer();
            this.panelRight = new Panel();
            this.cbHouseType = new ComboBox();
            this.cbRentHouseType = new ComboBox();
            this.cbSellHouseType = new ComboBox();
            this.cbHouseRentType = new ComboBox();
            this.cbSellStatus = new ComboBox();
            this.cbRentStatus = new ComboBox();
            this.cbSellIsPost = new ComboBox();
            this.cbRentIsPost = new ComboBox();
            this.txtAreaName = new TextBox();
            this.txtRentArea = new TextBox();
            this.txtSellMobileNo = new TextBox();
            this.txtSellName = new TextBox();
            this.txtRentMobileNo = new TextBox();
            this.txtRentName = new TextBox();
            this.txtStartSize = new NumericTextBox();
            this.txtEndSize = new NumericTextBox();
            this.txtStartPrice = new NumericTextBox();
            this.txtEndPrice = new NumericTextBox();
            this.txtSellFloor = new NumericTextBox();
            this.txtSellFloorCount = new NumericTextBox();
            this.txtRentStartSize = new NumericTextBox();
            this.txtRentEndAreaSize = new NumericTextBox();
            this.txtRentStartPrice = new NumericTextBox();
            this.txtRentEndPrice = new NumericTextBox();
            this.txtRentFloor = new NumericTextBox();
            this.txtRentFloorCount = new NumericTextBox();
            this.btnClear = new ImageButton();
            this.btnDelete = new ImageButton();
            this.btnClearRent = new ImageButton();
            this.btnDeleteRent = new ImageButton();
            this.btnSellExpand = new ImageButton();
            this.btnRentExpand = new ImageButton();
            this.btnSelColumn = new ImageButton();
            this.btnRentSelCol = new ImageButton();
            this.cbSellSelectAll = new ButtonXP();
            this.cbRentSelectAll = new ButtonXP();
            this.btnSellMore = new ButtonXP();
            this.btnRentMore = new ButtonXP();
            this.btnRefreshHouse = new ButtonXP();
            this.btnRefreshRentHouse = new ButtonXP();
            this.dataGrid = new DevDataGridView();
            this.dataGridRent = new DevDataGridView();
            this.sellCheckColumn = new DataGridViewCheckBoxColumn();
            this.rentCheckColumn = new DataGridViewCheckBoxColumn();
            this.pgSell = new Pager();
            this.pgRent = new Pager();
            this.cmGrid = new ContextMenuStrip(this.components);
            this.tmEdit = new ToolStripMenuItem();
            this.tmCopy = new ToolStripMenuItem();
            this.tmDelete = new ToolStripMenuItem();
            this.tmRefresh = new ToolStripMenuItem();
            this.tmDeleteSiteData = new ToolStripMenuItem();
            this.tsSplit1 = new ToolStripSeparator();
            this.tsSplit2 = new ToolStripSeparator();
            this.tmFollowUp = new ToolStripMenuItem();
            this.tmShare = new ToolStripMenuItem();
            this.cmMore = new ContextMenuStrip(this.components);
            this.tmDeleteHouse = new ToolStripMenuItem();
            this.tmImportStores = new ToolStripMenuItem();
            this.tsExport = new ToolStripMenuItem();
            this.tsImport = new ToolStripMenuItem();
            this.niTip = new NotifyIcon(this.components);
            this.cmNotifyIcon = new StyleContextMenu();
            this.cmNotifyIconLogin = new ToolStripMenuItem();
            this.cmNotifyIconExit = new ToolStripMenuItem();
            this.pnlNotify = new Panel();
            this.pbNotify = new PictureBox();
            this.lbNotify = new Label();
            this.pnlMarquee = new MarqueePanel();
            this.tabToolTip = new ToolTip(this.components);
            this.pnlWaiting = new Panel();
            this.pbWaiting = new PictureBox();
            this.lbWaiting = new Label();
            this.lbPhone = new Label();
            this.lbRentPhone = new Label();
            this.lbSellHouseType = new Label(); this.lbAreaName = new Label(); this.lbStartSize = new Label(); this.lbEndSize = new Label();
            this.lbStartPrice = new Label(); this.lbEndPrice = new Label(); this.lbHouseRentType = new Label(); this.lbRentArea = new Label();
            this.lbPhoneTitle = new Label(); this.lbRentStartSize = new Label(); this.lbRentEndAreaSize = new Label(); this.lbRentStartPrice = new Label();
            this.lbRentEndPrice = new Label(); this.lbRentHouseType = new Label(); this.lbRentPhoneTitle = new Label(); this.lbSellFloor = new Label();
            this.lbSellFloorCount = new Label(); this.lbSellName = new Label(); this.lbSellMobileNo = new Label(); this.lbRentFloor = new Label();
            this.lbRentFloorCount = new Label(); this.lbRentName = new Label(); this.lbRentMobileNo = new Label(); this.lbHouseType = new Label();
            this.SuspendLayout();
            // 菜单、工具栏、状态栏
            this.msMain.Dock = DockStyle.Top;
            this.toolStrip.Dock = DockStyle.Top;
            this.toolStrip.ImageScalingSize = new Size(32, 32);
            this.ssStatus.Items.Add(this.tsMainStatus);
            this.pnlMarquee.Dock = DockStyle.Bottom;
            this.pnlMarquee.Height = 22;
            this.mainListView.Dock = DockStyle.Left;
            this.mainListView.Width = 96;
            this.mainListView.Visible = false;
            // 提示、等待面板
            this.pnlNotify.Size = new Size(300, 28);
            this.pnlNotify.Visible = false;
            this.pnlNotify.BackColor = Color.LightYellow;
            this.pbNotify.Dock = DockStyle.Left;
            this.pbNotify.Width = 24;
            this.lbNotify.Dock = DockStyle.Fill;
            this.lbNotify.TextAlign = ContentAlignment.MiddleLeft;
            this.pnlNotify.Controls.Add(this.lbNotify);
            this.pnlNotify.Controls.Add(this.pbNotify);
            this.pnlWaiting.Size = new Size(220, 40);
            this.pnlWaiting.Visible = false;
            this.lbWaiting.Text = "正在处理，请稍候...";
            this.lbWaiting.Dock = DockStyle.Fill;
            this.pbWaiting.Dock = DockStyle.Left;
            this.pbWaiting.Width = 32;
            this.pnlWaiting.Controls.Add(this.lbWaiting);
            this.pnlWaiting.Controls.Add(this.pbWaiting);
            // 主标签页
            this.mainTab.Dock = DockStyle.Fill;
            this.mainTab.Controls.Add(this.mainSellPage);
            this.mainTab.Controls.Add(this.mainRentPage);
            this.mainTab.SelectedIndexChanged += new System.EventHandler(this.mainTab_SelectedIndexChanged);
            this.mainTab.MouseDoubleClick += new MouseEventHandler(this.mainTab_MouseDoubleClick);
            this.mainSellPage.Name = "mainSellPage";
            this.mainSellPage.Text = "出售房源";
            this.mainRentPage.Name = "mainRentPage";
            this.mainRentPage.Text = "出租房源";
            // 出售页
            this.InitHousePage(this.mainSellPage, this.sellSplit, this.sellGridSplit, this.dataGrid, this.sellCheckColumn, this.pgSell, this.lbPhone, this.lbPhoneTitle,
                new Control[] {
                    this.lbSellHouseType, this.cbSellHouseType, this.lbHouseType, this.cbHouseType, this.lbAreaName, this.txtAreaName,
                    this.lbStartSize, this.txtStartSize, this.lbEndSize, this.txtEndSize, this.btnClear, this.btnSellExpand, this.btnSelColumn, this.lbStartPrice, this.txtStartPrice, this.lbEndPrice, this.txtEndPrice,
                    this.lbSellFloor, this.txtSellFloor, this.lbSellFloorCount, this.txtSellFloorCount, this.lbSellName, this.txtSellName, this.lbSellMobileNo, this.txtSellMobileNo,
                    this.cbSellStatus, this.cbSellIsPost },
                new Control[] { this.cbSellSelectAll, this.btnDelete, this.btnRefreshHouse, this.btnSellMore });
            this.SetLabels(new Label[] { this.lbSellHouseType, this.lbHouseType, this.lbAreaName, this.lbStartSize, this.lbEndSize, this.lbStartPrice, this.lbEndPrice, this.lbSellFloor, this.lbSellFloorCount, this.lbSellName, this.lbSellMobileNo },
                new string[] { "类型", "房型", "小区", "面积", "至", "价格", "至", "楼层", "总层", "业主", "电话" });
            // 出租页
            this.InitHousePage(this.mainRentPage, this.rentSplit, this.rentGridSplit, this.dataGridRent, this.rentCheckColumn, this.pgRent, this.lbRentPhone, this.lbRentPhoneTitle,
                new Control[] {
                    this.lbHouseRentType, this.cbHouseRentType, this.lbRentHouseType, this.cbRentHouseType, this.lbRentArea, this.txtRentArea,
                    this.lbRentStartSize, this.txtRentStartSize, this.lbRentEndAreaSize, this.txtRentEndAreaSize, this.btnClearRent, this.btnRentExpand, this.btnRentSelCol, this.lbRentStartPrice, this.txtRentStartPrice, this.lbRentEndPrice, this.txtRentEndPrice,
                    this.lbRentFloor, this.txtRentFloor, this.lbRentFloorCount, this.txtRentFloorCount, this.lbRentName, this.txtRentName, this.lbRentMobileNo, this.txtRentMobileNo,
                    this.cbRentStatus, this.cbRentIsPost },
                new Control[] { this.cbRentSelectAll, this.btnDeleteRent, this.btnRefreshRentHouse, this.btnRentMore });
            this.SetLabels(new Label[] { this.lbHouseRentType, this.lbRentHouseType, this.lbRentArea, this.lbRentStartSize, this.lbRentEndAreaSize, this.lbRentStartPrice, this.lbRentEndPrice, this.lbRentFloor, this.lbRentFloorCount, this.lbRentName, this.lbRentMobileNo },
                new string[] { "类型", "房型", "小区", "面积", "至", "租金", "至", "楼层", "总层", "业主", "电话" });
            // 查询下拉框：户型（0 不限，4 为四室以上）、类型（下标即 HouseDataSubType）、状态、是否已发布
            foreach (ComboBox cb in new ComboBox[] { this.cbHouseType, this.cbRentHouseType })
            {
                cb.Items.AddRange(new object[] { "不限", "一室", "二室", "三室", "四室以上" });
            }
            foreach (ComboBox cb in new ComboBox[] { this.cbSellHouseType, this.cbHouseRentType })
            {
                cb.Items.AddRange(new object[] { "住宅", "别墅", "商铺", "写字楼", "厂房", "仓库", "土地", "车位" });
            }
            this.cbSellStatus.Items.AddRange(new object[] { "", "有效", "暂不售", "已售", "无效" });
            this.cbRentStatus.Items.AddRange(new object[] { "", "有效", "暂不租", "已租", "无效" });
            foreach (ComboBox cb in new ComboBox[] { this.cbSellIsPost, this.cbRentIsPost })
            {
                cb.Items.AddRange(new object[] { "不限", "已发布", "未发布" });
            }
            foreach (ComboBox cb in new ComboBox[] { this.cbHouseType, this.cbRentHouseType, this.cbSellHouseType, this.cbHouseRentType, this.cbSellIsPost, this.cbRentIsPost })
            {
                cb.DropDownStyle = ComboBoxStyle.DropDownList;
            }
            this.cbSellSelectAll.Text = "全选";
            this.cbRentSelectAll.Text = "全选";
            this.btnDelete.Text = "删除";
            this.btnDeleteRent.Text = "删除";
            this.btnClear.Text = "清空";
            this.btnClearRent.Text = "清空";
            this.btnSellExpand.Text = "展开";
            this.btnRentExpand.Text = "展开";
            this.btnSelColumn.Text = "列";
            this.btnRentSelCol.Text = "列";
            this.btnRefreshHouse.Text = "刷新";
            this.btnRefreshRentHouse.Text = "刷新";
            this.btnSellMore.Text = "更多";
            this.btnRentMore.Text = "更多";
            // 查询条件事件
            this.txtAreaName.TextChanged += new System.EventHandler(this.txtAreaName_TextChanged);
            this.txtRentArea.TextChanged += new System.EventHandler(this.txtRentArea_TextChanged);
            this.txtStartSize.TextChanged += new System.EventHandler(this.txtAreaName_TextChanged);
            this.txtEndSize.TextChanged += new System.EventHandler(this.txtAreaName_TextChanged);
            this.txtStartPrice.TextChanged += new System.EventHandler(this.txtAreaName_TextChanged);
            this.txtEndPrice.TextChanged += new System.EventHandler(this.txtAreaName_TextChanged);
            this.txtSellFloor.TextChanged += new System.EventHandler(this.txtAreaName_TextChanged);
            this.txtSellFloorCount.TextChanged += new System.EventHandler(this.txtAreaName_TextChanged);
            this.txtSellName.TextChanged += new System.EventHandler(this.txtAreaName_TextChanged);
            this.txtSellMobileNo.TextChanged += new System.EventHandler(this.txtAreaName_TextChanged);
            this.txtRentStartSize.TextChanged += new System.EventHandler(this.txtRentArea_TextChanged);
            this.txtRentEndAreaSize.TextChanged += new System.EventHandler(this.txtRentArea_TextChanged);
            this.txtRentStartPrice.TextChanged += new System.EventHandler(this.txtRentArea_TextChanged);
            this.txtRentEndPrice.TextChanged += new System.EventHandler(this.txtRentArea_TextChanged);
            this.txtRentFloor.TextChanged += new System.EventHandler(this.txtRentArea_TextChanged);
            this.txtRentFloorCount.TextChanged += new System.EventHandler(this.txtRentArea_TextChanged);
            this.txtRentName.TextChanged += new System.EventHandler(this.txtRentArea_TextChanged);
            this.txtRentMobileNo.TextChanged += new System.EventHandler(this.txtRentArea_TextChanged);
            this.cbSellHouseType.SelectedIndexChanged += new System.EventHandler(this.cbHouseType_SelectedIndexChanged);
            this.cbHouseRentType.SelectedIndexChanged += new System.EventHandler(this.cbHouseType_SelectedIndexChanged);
            this.cbHouseType.SelectedIndexChanged += new System.EventHandler(this.cbHouseType_SelectedIndexChanged);
            this.cbRentHouseType.SelectedIndexChanged += new System.EventHandler(this.cbHouseType_SelectedIndexChanged);
            this.cbSellIsPost.SelectedIndexChanged += new System.EventHandler(this.cbIsPost_SelectedIndexChanged);
            this.cbRentIsPost.SelectedIndexChanged += new System.EventHandler(this.cbIsPost_SelectedIndexChanged);
            this.cbSellStatus.SelectedIndexChanged += new System.EventHandler(this.cbStatus_SelectedIndexChanged);
            this.cbRentStatus.SelectedIndexChanged += new System.EventHandler(this.cbStatus_SelectedIndexChanged);
            this.btnClear.Click += new System.EventHandler(this.btnClear_Click);
            this.btnClearRent.Click += new System.EventHandler(this.btnClearRent_Click);
            this.btnDelete.Click += new System.EventHandler(this.btnDelete_Click);
            this.btnDeleteRent.Click += new System.EventHandler(this.btnDeleteRent_Click);
            this.btnRefreshHouse.Click += new System.EventHandler(this.btnRefreshHouse_Click);
            this.btnRefreshRentHouse.Click += new System.EventHandler(this.btnRefreshHouse_Click);
            this.btnSelColumn.Click += new System.EventHandler(this.btnSelColumn_Click);
            this.btnRentSelCol.Click += new System.EventHandler(this.btnSelColumn_Click);
            this.btnSellExpand.Click += new System.EventHandler(this.btnExpand_Click);
            this.btnRentExpand.Click += new System.EventHandler(this.btnExpand_Click);
            this.btnSellMore.Click += new System.EventHandler(this.btnMore_Click);
            this.btnRentMore.Click += new System.EventHandler(this.btnMore_Click);
            this.cbSellSelectAll.Click += new System.EventHandler(this.cbSellSelectAll_CheckedChanged);
            this.cbRentSelectAll.Click += new System.EventHandler(this.cbRentSelectAll_CheckedChanged);
            // 表格事件
            foreach (DevDataGridView grid in new DevDataGridView[] { this.dataGrid, this.dataGridRent })
            {
                grid.CellClick += new DataGridViewCellEventHandler(this.dataGrid_CellClick);
                grid.CellDoubleClick += new DataGridViewCellEventHandler(this.dataGrid_CellDoubleClick);
                grid.CellEndEdit += new DataGridViewCellEventHandler(this.dataGrid_CellEndEdit);
                grid.CellMouseUp += new DataGridViewCellMouseEventHandler(this.dataGrid_CellMouseUp);
                grid.Sorted += new System.EventHandler(this.dataGrid_Sorted);
                grid.EditingControlShowing += new DataGridViewEditingControlShowingEventHandler(this.dataGrid_EditingControlShowing);
            }
            // 表格右键菜单
            this.tmEdit.Text = "编辑";
            this.tmCopy.Text = "复制";
            this.tmDelete.Text = "删除";
            this.tmRefresh.Text = "刷新";
            this.tmDeleteSiteData.Text = "删除网站房源";
            this.tmFollowUp.Text = "跟进";
            this.tmShare.Text = "共享";
            this.cmGrid.Items.AddRange(new ToolStripItem[] { this.tmEdit, this.tmCopy, this.tmDelete, this.tsSplit1, this.tmRefresh, this.tmDeleteSiteData, this.tsSplit2, this.tmFollowUp, this.tmShare });
            foreach (ToolStripMenuItem tm in new ToolStripMenuItem[] { this.tmEdit, this.tmCopy, this.tmDelete, this.tmRefresh, this.tmDeleteSiteData, this.tmFollowUp, this.tmShare })
            {
                tm.Click += new System.EventHandler(this.cmGrid_ItemClick);
            }
            this.tmDeleteHouse.Text = "删除网站房源";
            this.tmDeleteHouse.Click += new System.EventHandler(this.btnDeletePostHouse_Click);
            this.tmImportStores.Text = "导入门店房源";
            this.tmImportStores.Click += new System.EventHandler(this.tmImportStores_Click);
            this.tsExport.Text = "导出";
            this.tsExport.Click += new System.EventHandler(this.tsExport_Click);
            this.tsImport.Text = "导入";
            this.tsImport.Click += new System.EventHandler(this.tsImport_Click);
            this.cmMore.Items.AddRange(new ToolStripItem[] { this.tmDeleteHouse, this.tmImportStores, this.tsExport, this.tsImport });
            // 托盘
            this.cmNotifyIconLogin.Text = "登录";
            this.cmNotifyIconLogin.Click += new System.EventHandler(this.cmNotifyIconLogin_Click);
            this.cmNotifyIconExit.Text = "退出";
            this.cmNotifyIconExit.Click += new System.EventHandler(this.cmNotifyIconExit_Click);
            this.cmNotifyIcon.Items.AddRange(new ToolStripItem[] { this.cmNotifyIconLogin, this.cmNotifyIconExit });
            this.niTip.ContextMenuStrip = this.cmNotifyIcon;
            this.niTip.MouseDoubleClick += new MouseEventHandler(this.niTip_MouseDoubleClick);
            this.tabToolTip.Popup += new PopupEventHandler(this.tabToolTip_Popup);
            // MainForm
            this.ClientSize = new Size(1024, 700);
            this.Controls.Add(this.pnlWaiting);
            this.Controls.Add(this.pnlNotify);
            this.Controls.Add(this.mainTab);
            this.Controls.Add(this.mainListView);
            this.Controls.Add(this.pnlMarquee);
            this.Controls.Add(this.toolStrip);
            this.Controls.Add(this.msMain);
            this.Controls.Add(this.ssStatus);
            this.MainMenuStrip = this.msMain;
            this.Name = "MainForm";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        /// <summary> 一个房源页：上方查询条件，下方表格与分页 </summary>
        private void InitHousePage(TabPage page, XSplitContainer split, SplitContainer gridSplit, DevDataGridView grid, DataGridViewCheckBoxColumn checkColumn,
            Pager pager, Label phone, Label phoneTitle, Control[] searchControls, Control[] buttons)
        {
            split.Dock = DockStyle.Fill;
            split.Orientation = Orientation.Horizontal;
            split.SplitterDistance = 64;
            // 查询区高度固定：收起（31）只显示第一行，含清空、展开、列按钮；展开（57）显示两行
            split.FixedPanel = FixedPanel.Panel1;
            FlowLayoutPanel search = new FlowLayoutPanel() { Dock = DockStyle.Fill };
            foreach (Control ctrl in searchControls)
            {
                ctrl.Width = ctrl is Label ? 36 : 80;
                search.Controls.Add(ctrl);
                search.SetFlowBreak(ctrl, ctrl == this.btnSelColumn || ctrl == this.btnRentSelCol);
            }
            split.Panel1.Controls.Add(search);
            gridSplit.Dock = DockStyle.Fill;
            gridSplit.Orientation = Orientation.Horizontal;
            gridSplit.FixedPanel = FixedPanel.Panel2;
            checkColumn.HeaderText = "";
            checkColumn.Name = checkColumn == this.sellCheckColumn ? "IsCheck" : "dataGridViewCheckBoxColumn1";
            checkColumn.Width = 30;
            grid.Columns.Add(checkColumn);
            grid.Dock = DockStyle.Fill;
            grid.AllowUserToAddRows = false;
            grid.RowHeadersVisible = false;
            grid.ContextMenuStrip = this.cmGrid;
            gridSplit.Panel1.Controls.Add(grid);
            FlowLayoutPanel bottom = new FlowLayoutPanel() { Dock = DockStyle.Fill };
            bottom.Controls.AddRange(buttons);
            bottom.Controls.Add(pager);
            phoneTitle.AutoSize = true;
            phone.AutoSize = true;
            bottom.Controls.Add(phoneTitle);
            bottom.Controls.Add(phone);
            gridSplit.Panel2.Controls.Add(bottom);
            split.Panel2.Controls.Add(gridSplit);
            page.Controls.Add(split);
        }

        private void SetLabels(Label[] labels, string[] texts)
        {
            for (int i = 0; i < labels.Length; i++)
            {
                labels[i].Text = texts[i];
                labels[i].TextAlign = ContentAlignment.MiddleRight;
            }
        }
    }
}
