/*
 * Backs the sale and rental house grids of the main form. ReSetGridRowValue fills a row from a
 * HouseData and can save it. Click, double-click and context-menu handlers open edit, copy,
 * follow-up, share and history dialogs, and delete houses. The lists sellSelList and rentSelList
 * hold the DbIds of selected houses for each type, and they are kept in step with checkbox clicks,
 * saves and edits. HouseGlobal.CurrentUser.SaveModel picks the store: in 云端在线模式, CouldHelper works
 * asynchronously through callbacks, and otherwise HouseDbHelper is called directly. Each row's Tag
 * holds its HouseData, and tab index 0 is treated as sale, 1 as rent, matching (int)DataType.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Xml.Serialization;

using WorkerRemind;
using HouseCommon;
using Melrovik.Client.Controls;

using HouseResource;
using HousePostCommon;
using HousePostBaseManager;
using HouseClient.CouldAres;

namespace HouseClient
{
    public partial class MainForm : Form
    {
        public static MainForm Instance = null;

        private void ReSetGridRowValue(DataGridViewRow lastRow, HouseData data, bool isSave)
        {
            // The row tint starts from the data type: one colour for 出售 and another for everything
            // else. A failed CheckBaseInfo overrides it first, and only data that passes gets the
            // 重点推荐 colour, so an incomplete recommended house still shows the failure tint.
            Color c = data.DataType == HouseDataType.出售 ? HouseHelper.GetColor(0xFFFBCE) : HouseHelper.GetColor(0xDFFFE3);
            if (!data.CheckBaseInfo())
            {
                c = HouseHelper.GetColor(0xFFBCBC);
            }
            else if (data.Status == "重点推荐")
            {
                c = HouseHelper.GetColor(0xC1DAFF);
            }
            lastRow.DefaultCellStyle.BackColor = c;

            //开始设置列的值
            List<HouseColumn> columns = null;
            // Sale and rental grids have separate column configurations. The list chosen here must
            // list the visible columns in the same order as the grid's columns, because cells are
            // addressed by position, not by name.
            if (data.DataType == HouseDataType.出售)
            {
                columns = HouseColumnConfig.Instance.SellColumns;
            }
            else
            {
                columns = HouseColumnConfig.Instance.RentColumns;
            }

            // Starts at 1 because column 0 is the selection checkbox read by CurSelectList and
            // DeleteSelectedGridRows. Only visible columns advance the index. An EnName with no
            // case still advances it through the default branch.
            int colIndex = 1;
            foreach (HouseColumn col in columns)
            {
                if (!col.Visible)
                {
                    continue;
                }

                switch (col.EnName)
                {
                    case "Key":
                        lastRow.Cells[colIndex].Value = data.IsHaveKey ? "有" : string.Empty;
                        break;
                    case "AreaName":
                        // For this and the other guarded cases, an empty or missing value leaves
                        // the cell untouched. On a reused row, the cell therefore keeps whatever
                        // it held before rather than being blanked.
                        if (!string.IsNullOrEmpty(data.AreaName))
                        {
                            lastRow.Cells[colIndex].Value = data.AreaName;
                        }
                        break;
                    case "Title":
                        if (!string.IsNullOrEmpty(data.Title))
                        {
                            lastRow.Cells[colIndex].Value = data.Title;
                        }
                        break;
                    case "Images":
                        string imgName = data.IsMorePic ? "Images.More.gif" : "Images.Spacer.png";
                        lastRow.Cells[colIndex].Value = ResourceManager.GetImage(imgName);
                        break;
                    case "HouseType":
                        lastRow.Cells[colIndex].Value = data.HouseType.ToString();
                        break;
                    case "BuildArea":
                        lastRow.Cells[colIndex].Value = data.BuildArea.ToString();
                        break;
                    case "Price":
                        lastRow.Cells[colIndex].Value = data.Price.ToString();
                        break;
                    case "Location":
                        if (!string.IsNullOrEmpty(data.HouseOri))
                        {
                            lastRow.Cells[colIndex].Value = data.HouseOri;
                        }
                        break;
                    case "Floor":
                        lastRow.Cells[colIndex].Value = data.HouseFloor;
                        break;
                    case "CreateDate":
                        lastRow.Cells[colIndex].Value = data.UpdateTime.ToString("yyyy-MM-dd HH:mm");
                        break;
                    case "Fitment":
                        if (!string.IsNullOrEmpty(data.FitmentType))
                        {
                            lastRow.Cells[colIndex].Value = data.FitmentType;
                        }
                        break;
                    case "HouseAge":
                        lastRow.Cells[colIndex].Value = data.HouseAge;
                        break;
                    case "HouseStatus":
                        // The cell's column is cast to a combo-box column, so the grid must define
                        // this position as one. A status that is not yet among its Items is added
                        // first, because a combo-box cell whose value is not in Items raises a
                        // DataError.
                        DataGridViewComboBoxColumn statusColumn = (DataGridViewComboBoxColumn)lastRow.DataGridView.Columns[colIndex];
                        if (!statusColumn.Items.Contains(data.Status))
                        {
                            statusColumn.Items.Add(data.Status);
                        }
                        lastRow.Cells[colIndex].Value = data.Status;
                        // Forces a white background on the status cell so the editable combo stays
                        // readable over the row tint set above.
                        lastRow.Cells[colIndex].Style.BackColor = Color.White;
                        break;
                    case "dcViewHistory":
                        if (data.HasPosted)
                        {
                            lastRow.Cells[colIndex].Value = "查看";
                        }
                        else
                        {
                            lastRow.Cells[colIndex].Value = "未发布";
                        }
                        break;
                    case "AgvPrice":
                        float averagePrice = 0;

                        // An average is computed only when both price and area are positive.
                        // Otherwise the cell shows 0.00, which also avoids dividing by a zero
                        // area.
                        bool noAverage = !(data.Price > 0 && data.BuildArea > 0);
                        if (!noAverage)
                        {
                            //出售是万元，租房是元/月
                            averagePrice = data.DataType == HouseDataType.出售 ? data.Price * 10000 / data.BuildArea : (data.Price / 30) / data.BuildArea;
                        }

                        lastRow.Cells[colIndex].Value = averagePrice.ToString("F2");
                        break;
                    case "FlowCount":
                        if (data.FlowCount > 0)
                        {
                            lastRow.Cells[colIndex].Value = data.FlowCount.ToString();
                        }
                        break;
                    case "DaikanCount":
                        if (data.DaikanCount > 0)
                        {
                            lastRow.Cells[colIndex].Value = data.DaikanCount.ToString();
                        }
                        break;
                    case "CName":
                        // CustomerData may be null, so the null check comes first. A missing
                        // record and an empty name both leave the cell unchanged.
                        bool noCustomer = (data.CustomerData == null) ? true : string.IsNullOrEmpty(data.CustomerData.Customer);
                        if (!noCustomer)
                        {
                            lastRow.Cells[colIndex].Value = data.CustomerData.Customer;
                        }
                        break;
                    case "CTel":
                        bool noCustomerTel = (data.CustomerData == null) ? true : string.IsNullOrEmpty(data.CustomerData.CustomerTel);
                        if (!noCustomerTel)
                        {
                            lastRow.Cells[colIndex].Value = data.CustomerData.CustomerTel;
                        }
                        break;
                    case "CAddress":
                        bool noCustomerAddress = (data.CustomerData == null) ? true : string.IsNullOrEmpty(data.CustomerData.HouseAddress);
                        if (!noCustomerAddress)
                        {
                            lastRow.Cells[colIndex].Value = data.CustomerData.HouseAddress;
                        }
                        break;
                    default:
                        break;
                }

                colIndex++;
            }

            // Saving happens only after the row is filled, so the grid shows the new values even
            // while a cloud save is still pending.
            if (isSave)
            {
                if (HouseGlobal.CurrentUser.SaveModel == HouseSaveMode.云端在线模式)
                {
                    this.ShowTip("正在保存房源....");

                    // The cloud save is asynchronous. The tip stays up until the callback runs,
                    // and a failed save leaves the row showing values that were not stored.
                    CouldHelper.SaveHouseData(data, (b, o) =>
                    {
                        this.CloseTip();

                        if (!b)
                        {
                            this.ShowTip("保存失败");
                        }
                    });
                }
                else
                {
                    // In local mode, the saved house is marked selected in its type's list and the
                    // view moves to its tab and subtype. The tab index is assigned directly from
                    // (int)DataType.
                    HouseDbHelper.SaveHouseData(data);

                    List<int> selList = null;
                    if (data.DataType == HouseDataType.出租)
                    {
                        selList = rentSelList;
                    }
                    else
                    {
                        selList = sellSelList;
                    }

                    if (!selList.Contains(data.DbId))
                    {
                        selList.Add(data.DbId);
                    }
                    // Both branches end with CurHouseSubType equal to the house's subtype. It is
                    // only written when it differs, whether or not the tab changed.
                    if (mainTab.SelectedIndex != (int)data.DataType)
                    {
                        mainTab.SelectedIndex = (int)data.DataType;

                        if (CurHouseSubType != (int)data.SubType)
                        {
                            CurHouseSubType = (int)data.SubType;
                        }
                    }
                    else if (CurHouseSubType != (int)data.SubType)
                    {
                        CurHouseSubType = (int)data.SubType;
                    }
                }
            }
        }

        private void cbStatus_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The page goes back to 1 before searching so a changed filter never leaves the pager
            // past the end of a shorter result.
            this.ReSetPageIndex();
            this.btnSearch_Click(sender, e);
        }

        /// <summary>
        /// 搜索
        /// </summary>
        private void txtRentArea_TextChanged(object sender, EventArgs e)
        {
            this.ReSetPageIndex();

            btnSearch_Click(sender, e);
        }

        /// <summary>
        /// 清空租房搜索条件
        /// </summary>
        private void btnClearRent_Click(object sender, EventArgs e)
        {
            // The flag stays false while every rent filter is cleared, and it is set back to true
            // before the single search at the end.
            this._valueChangeSearch = false;

            txtRentArea.Clear();
            cbRentHouseType.SelectedIndex = 0;
            txtRentStartPrice.Clear();
            txtRentStartSize.Clear();
            txtRentEndAreaSize.Clear();
            txtRentEndPrice.Clear();
            txtRentMobileNo.Clear();
            txtRentName.Clear();
            txtRentFloor.Clear();
            txtRentFloorCount.Clear();
            cbRentStatus.Text = string.Empty;

            // Clears the sort arrow so the header no longer suggests an order after the filters
            // are reset.
            if (dataGridRent.SortedColumn != null)
            {
                dataGridRent.SortedColumn.HeaderCell.SortGlyphDirection = SortOrder.None;
            }

            this._valueChangeSearch = true;
            // Resets the rent pager's counts before the fresh search.
            pgRent.SetPager(0, 0);

            this.btnSearch_Click(sender, e);
        }


        /// <summary>
        /// 获取当前选中的房源
        /// </summary>
        private List<HouseData> CurSelectList
        {
            get
            {
                // Tab index 1 reads the rent grid and any other index reads the sale grid.
                DevDataGridView dgv = this.dataGrid;
                if (this.mainTab.SelectedIndex == 1)
                {
                    dgv = this.dataGridRent;
                }

                // Commits any pending checkbox edit, so a box the user just clicked is reflected
                // in Value below.
                dgv.EndEdit();
                List<HouseData> dataList = new List<HouseData>(dgv.Rows.Count);
                foreach (DataGridViewRow row in dgv.Rows)
                {
                    DataGridViewCheckBoxCell chk = row.Cells[0] as DataGridViewCheckBoxCell;
                    if (Convert.ToBoolean(chk.Value))
                    {
                        HouseData dataTemp = row.Tag as HouseData;
                        // Checked rows whose house fails CheckBaseInfo are dropped without notice,
                        // so the result can be smaller than the number of ticked boxes. Every
                        // row's Tag is expected to hold a HouseData.
                        if (dataTemp.CheckBaseInfo())
                        {
                            dataList.Add(dataTemp);
                        }
                    }
                }
                return dataList;
            }
        }

        /// <summary>
        /// 删除已选项
        /// </summary>
        private void btnDeleteRent_Click(object sender, EventArgs e)
        {
            this.DeleteSelectedGridRows(this.dataGridRent);
        }

        private void dataGrid_CellMouseUp(object sender, DataGridViewCellMouseEventArgs e)
        {
            DevDataGridView dgv = sender as DevDataGridView;
            // Only right clicks on data rows count. A header row has RowIndex -1 and is ignored.
            if (e.Button == MouseButtons.Right && e.RowIndex > -1)
            {
                // Math.Max maps a row-header click (ColumnIndex -1) to column 0, so a real cell is
                // selected and made current.
                if (!(dgv.Rows[e.RowIndex].Cells[Math.Max(e.ColumnIndex, 0)].Selected))
                {
                    dgv.Rows[e.RowIndex].Cells[Math.Max(e.ColumnIndex, 0)].Selected = true;
                }
                dgv.CurrentCell = dgv.Rows[e.RowIndex].Cells[Math.Max(e.ColumnIndex, 0)];

                // The clicked row index is kept for cmGrid_ItemClick, which reads it after the
                // user picks a menu item.
                this._rowIndex = e.RowIndex;
                this.cmGrid.Show(Control.MousePosition.X, Control.MousePosition.Y);
            }
        }

        private void cmGrid_ItemClick(object sender, EventArgs e)
        {
            // The grid is chosen by the current tab, and _rowIndex from the last right click
            // indexes into it. The tab therefore must not change between opening the menu and
            // choosing an item.
            DevDataGridView dgv = this.mainTab.SelectedIndex == 0 ? this.dataGrid : this.dataGridRent;
            DataGridViewRow row = dgv.Rows[this._rowIndex];
            HouseData data = row.Tag as HouseData;

            ToolStripMenuItem tsm = sender as ToolStripMenuItem;

            if (tsm == this.tmEdit)
            {
                // Edit reuses the double-click path with column 1, which is not a follow-up
                // column, so the normal edit flow runs.
                this.dataGrid_CellDoubleClick(dgv, new DataGridViewCellEventArgs(1, this._rowIndex));
            }
            else if (tsm == this.tmCopy)
            {
                // Copy passes isDeep true, so EditHouseData works on a deep clone with DbId 0 and
                // the copy is saved as a new house.
                if (HouseGlobal.CurrentUser.SaveModel == HouseSaveMode.云端在线模式)
                {
                    string dateForamt = "yyyy-MM-dd HH:mm:ss";

                    HouseData cloudHouseData = HouseDbHelper.GetHouseData(data.DbId);
                    // In cloud mode, the local copy is used only when it exists and its UpdateTime
                    // matches the row's to the second. Otherwise a fresh copy is fetched while
                    // pnlWaiting is shown.
                    if (cloudHouseData == null || cloudHouseData.UpdateTime.ToString(dateForamt) != data.UpdateTime.ToString(dateForamt))
                    {
                        this.pnlWaiting.Visible = true;

                        CouldHelper.GetHouseData(data.DbId, (housedata) =>
                        {
                            this.pnlWaiting.Visible = false;
                            if (housedata != null)
                            {
                                this.EditHouseData(row, housedata, true);
                            }
                            else
                            {
                                this.ShowTip("同步房源出错");
                            }
                        });
                    }
                    else
                    {
                        this.EditHouseData(row, cloudHouseData, true);
                    }
                }
                else
                {
                    this.EditHouseData(row, data, true);
                }
            }
            else if (tsm == this.tmDelete)
            {
                DialogResult dr = BaseForm.ShowConfirm(this.deleteInfo);
                if (dr == DialogResult.Yes)
                {
                    //把地址从列表中删除
                    if (!string.IsNullOrEmpty(data.CurrentUrl))
                    {
                        // The house's CurrentUrl is removed from dataUrlList before the row and
                        // the stored record are deleted.
                        this.dataUrlList.Remove(data.CurrentUrl);
                    }
                    dgv.Rows.Remove(row);
                    this.DeleteHouse(new List<int>(new int[] { data.DbId }));
                }
            }
            else if (tsm == this.tmDeleteSiteData)
            {
                this.DeleteSiteHouseDataList(new List<HouseData>(new HouseData[] { data }));
            }
            else if (tsm == this.tmRefresh)
            {
                this.RefreshHouseDataList(new List<HouseData>(new HouseData[] { data }));
            }
            else if (tsm == this.tmFollowUp)
            {
                using (HouseFollowUpForm followUpForm = new HouseFollowUpForm(data))
                {
                    followUpForm.Icon = this.Icon;
                    followUpForm.ShowDialog();
                    // The grid is searched again only when the follow-up dialog reports a save.
                    if (followUpForm.IsSaveOk)
                    {
                        this.btnSearch_Click(null, null);
                    }
                }
            }
            else if (tsm == this.tmShare)
            {
                using (ShareHouse shareForm = new ShareHouse(new List<HouseData> { data }))
                {
                    shareForm.Icon = this.Icon;
                    shareForm.ShowDialog();
                }
            }
        }

        /// <summary>
        /// 从站点删除
        /// </summary>
        private void DeleteSiteHouseDataList(List<HouseData> list)
        {
            // Nothing happens unless the site dialog was confirmed. The dialog is kept in
            // tempDeleteForm before deletion begins, even when no site was picked.
            SelectPostSite selectSiteForm = this.CreateSelectPostDialog(PostAction.DeleteHouse);
            if (selectSiteForm.IsSave)
            {
                this.tempDeleteForm = selectSiteForm;
                if (selectSiteForm.SelectSiteList.Count > 0)
                {
                    if (HouseGlobal.CurrentUser.SaveModel == HouseSaveMode.云端在线模式)
                    {
                        this.ShowTip("正在准备下载房源，请等待...");
                        // Cloud houses are downloaded before deletion. An empty download result is
                        // treated as failure and shown as a tip, and BeginDelete is skipped.
                        CouldHelper.DownloadList(list, (dList) =>
                        {
                            if (dList.Count > 0)
                            {
                                this.BeginDelete(dList);
                            }
                            else
                            {
                                this.ShowTip("下载房源失败");
                            }
                        });
                    }
                    else
                    {
                        this.BeginDelete(list);
                    }
                }
            }
        }

        private void dataGrid_CellClick(object sender, DataGridViewCellEventArgs e)
        {
            if (e.RowIndex > -1 && e.ColumnIndex > -1)
            {
                DataGridView dgv = sender as DataGridView;

                // The history column is found by its header text, so renaming the header disables
                // this branch.
                if (dgv.Columns[e.ColumnIndex].HeaderText == "发布历史")
                {
                    ShowHistory historyForm = new ShowHistory();
                    HouseData data = dgv.Rows[e.RowIndex].Tag as HouseData;
                    historyForm.CurrentData = data;
                    historyForm.Text = "查看发布历史-" + data.Title;
                    historyForm.HouseId = data.DbId;
                    historyForm.Icon = this.Icon;
                    historyForm.ShowDialog();
                }
                else if (e.ColumnIndex == 0)
                {
                    HouseData data = dgv.Rows[e.RowIndex].Tag as HouseData;
                    // The code treats Value as the checkbox state before this click. An unchecked
                    // box means the click is selecting, so the DbId is added to its type's list,
                    // and a checked box means the DbId is removed.
                    bool isSel = Convert.ToBoolean(dgv.Rows[e.RowIndex].Cells[0].Value);
                    List<int> list = data.DataType == HouseDataType.出售 ? this.sellSelList : this.rentSelList;
                    if (!isSel)
                    {
                        if (!list.Contains(data.DbId))
                        {
                            list.Add(data.DbId);
                        }
                    }
                    else
                    {
                        list.Remove(data.DbId);
                    }
                }
            }
        }

        private void dataGrid_CellDoubleClick(object sender, DataGridViewCellEventArgs e)
        {
            if (e.RowIndex > -1)
            {
                DataGridView dgv = sender as DataGridView;
                DataGridViewRow row = dgv.Rows[e.RowIndex];
                HouseData data = row.Tag as HouseData;
                if (data != null)
                {
                    // A double click on the follow-up or viewing count columns opens the follow-up
                    // dialog instead of the editor.
                    if (e.ColumnIndex > -1 && (dgv.Columns[e.ColumnIndex].Name == "FlowCount" ||
                        dgv.Columns[e.ColumnIndex].Name == "DaikanCount"))
                    {
                        using (HouseFollowUpForm followUpForm = new HouseFollowUpForm(data))
                        {
                            followUpForm.Icon = this.Icon;
                            followUpForm.ShowDialog();
                            if (followUpForm.IsSaveOk)
                            {
                                this.btnSearch_Click(null, null);
                            }
                        }
                    }
                    else
                    {
                        DateTime dt;
                        // _dictDbClick blocks a second editor for the same DbId while one is open
                        // or downloading. EditHouseData removes the entry after its dialog closes,
                        // and a failed download removes it here.
                        if (!this._dictDbClick.TryGetValue(data.DbId, out dt))
                        {
                            this._dictDbClick[data.DbId] = DateTime.Now;

                            if (HouseGlobal.CurrentUser.SaveModel == HouseSaveMode.云端在线模式)
                            {
                                // A listed cloud house names no picture files of this machine: it is edited as
                                // fetched (the kept copy, or the cloud's), so its pictures are saved back with it.
                                CouldHelper.DownloadList(new List<HouseData> { data }, (dList) =>
                                {
                                    if (dList.Count > 0)
                                    {
                                        EditHouseData(row, dList[0], false);
                                    }
                                    else
                                    {
                                        this._dictDbClick.Remove(data.DbId);
                                        this.ShowTip("下载房源失败");
                                    }
                                });
                            }
                            else
                            {
                                EditHouseData(row, data, false);
                            }
                        }
                    }
                }
            }
        }


        public void EditHouseData(DataGridViewRow row, HouseData data, bool isDeep)
        {
            HouseEdit editForm = new HouseEdit();
            // The editor always works on a clone so cancelling cannot alter the row's data. A deep
            // clone, used by copy, also gets DbId 0 so it is stored as a new house.
            HouseData dataTemp = data.Clone(isDeep);
            if (isDeep)
            {
                dataTemp.DbId = 0;
            }
            //此处需要进行房源的复制，避免当前操作影响其它房源操作
            editForm.BindHouseData(dataTemp);
            editForm.Icon = this.Icon;
            editForm.Text = data.Title;
            editForm.ShowDialog();
            // The click guard is released whether or not the edit was saved.
            this._dictDbClick.Remove(data.DbId);
            if (editForm.IsSave)
            {
                List<int> list = null;
                DataGridView dgv = null;

                // When the edit changed the data type, the house leaves the old type's selection
                // list and, if a row was given, that row is removed from the old grid.
                if (dataTemp.DataType != editForm.OldDataType)
                {
                    if (editForm.OldDataType == HouseDataType.出租)
                    {
                        list = this.rentSelList;
                        dgv = this.dataGridRent;
                    }
                    else
                    {
                        list = this.sellSelList;
                        dgv = this.dataGrid;
                    }

                    list.Remove(dataTemp.DbId);

                    if (row != null)
                    {
                        dgv.Rows.Remove(row);
                    }
                }

                // The editor's CurrentData replaces the clone, and it becomes the row's Tag and
                // the record that is saved.
                data = editForm.CurrentData;
                if (row != null)
                {
                    row.Tag = editForm.CurrentData;
                }

                // The save goes to HouseDbHelper here in both modes.
                HouseDbHelper.SaveHouseData(data);

                if (dataTemp.DataType == HouseDataType.出租)
                {
                    list = this.rentSelList;
                    dgv = this.dataGridRent;
                }
                else
                {
                    list = this.sellSelList;
                    dgv = this.dataGrid;
                }

                // The house is marked selected in its current type's list.
                if (!list.Contains(data.DbId))
                {
                    list.Add(data.DbId);
                }

                // If the subtype is already current, the list is refreshed by searching. Otherwise
                // CurHouseSubType is changed to the house's subtype.
                if ((int)data.SubType == CurHouseSubType)
                {
                    btnSearch_Click(null, null);
                }
                else
                {
                    CurHouseSubType = (int)data.SubType;
                }
            }
        }

        private void ReSetPageIndex()
        {
            Pager pager = null;
            if (this.mainTab.SelectedIndex == 0)
            {
                pager = this.pgSell;
            }
            else
            {
                pager = this.pgRent;
            }
            // Pages are numbered from 1. The pager is picked by the current tab: index 0 is sale
            // and any other index is rent.
            pager.PageIndex = 1;
        }

        private void DeleteSelectedGridRows(DataGridView grid)
        {
            List<int> selList = new List<int>(grid.Rows.Count);
            foreach (DataGridViewRow row in grid.Rows)
            {
                DataGridViewCheckBoxCell chk = row.Cells[0] as DataGridViewCheckBoxCell;
                // A box counts as checked if either its committed Value or its pending
                // EditedFormattedValue is true, so a click not yet committed is still included.
                if (Convert.ToBoolean(chk.Value) || Convert.ToBoolean(chk.EditedFormattedValue))
                {
                    selList.Add(row.Index);
                }
            }

            if (selList.Count == 0)
            {
                this.ShowTip("请选择要 [删除] 的房源");
                return;
            }

            DialogResult dr = BaseForm.ShowConfirm(this.deleteInfo);

            if (dr == DialogResult.Yes)
            {
                List<int> houseList = new List<int>();
                // Rows are removed from the highest index down so the stored indexes stay valid.
                // With rows 1 and 3 selected, removing 3 first leaves row 1 in place, whereas
                // removing 1 first would move row 3 to index 2.
                for (int i = selList.Count - 1; i > -1; i--)
                {
                    DataGridViewRow row = grid.Rows[selList[i]];
                    HouseData data = row.Tag as HouseData;
                    //把地址从列表中删除
                    if (!string.IsNullOrEmpty(data.CurrentUrl))
                    {
                        this.dataUrlList.Remove(data.CurrentUrl);
                    }

                    grid.Rows.RemoveAt(selList[i]);
                    houseList.Add(data.DbId);
                }
                // All DbIds are deleted together after the rows are gone.
                this.DeleteHouse(houseList);
            }
        }

        private void DeleteHouse(List<int> list)
        {
            if (HouseGlobal.CurrentUser.SaveModel == HouseSaveMode.云端在线模式)
            {
                // The cloud delete runs asynchronously and its completion callback does nothing.
                CouldHelper.Delete(list, () =>
                {
                });
            }
            else
            {
                foreach (int houseId in list)
                {
                    HouseDbHelper.Delete(houseId);
                }
            }
        }

        /// <summary>
        /// 搜索
        /// </summary>
        private void txtAreaName_TextChanged(object sender, EventArgs e)
        {
            this.ReSetPageIndex();
            btnSearch_Click(sender, e);
        }

        private void dataGrid_EditingControlShowing(object sender, DataGridViewEditingControlShowingEventArgs e)
        {
            DataGridView dgView = sender as DataGridView;
            // Combo-box cells get a typeable drop-down with auto-complete from the existing items.
            // Typed statuses become valid once ReSetGridRowValue adds them to the column's Items.
            if (dgView.CurrentCell.OwningColumn is DataGridViewComboBoxColumn)
            {
                ((ComboBox)e.Control).DropDownStyle = ComboBoxStyle.DropDown;
                ((ComboBox)e.Control).AutoCompleteMode = AutoCompleteMode.Append;
                ((ComboBox)e.Control).AutoCompleteSource = AutoCompleteSource.ListItems;
            }
        }

        private void cbIsPost_SelectedIndexChanged(object sender, EventArgs e)
        {
            ReSetPageIndex();
            this.btnSearch_Click(sender, e);
        }

        private List<SiteUserInfo> GetSiteUserListByPostUser(List<PostWebSite> list, List<int> accountIndexs)
        {
            // Builds the accounts to post with for each site by merging the site's chosen users
            // into the stored account list, then concatenating the result across sites.
            List<SiteUserInfo> siteUserList = new List<SiteUserInfo>(list.Count);
            foreach (PostWebSite site in list)
            {
                List<SiteUserInfo> storedUsers = SiteUserManager.Instance.GetSiteUserInfo(site.SiteKeyName);
                List<SiteUserInfo> siteUsers = null;
                if (storedUsers == null)
                {
                    siteUsers = new List<SiteUserInfo>();
                }
                else
                {
                    // GetRange copies the list but not its elements. Removals below leave the
                    // stored list intact, but the password assignment changes the stored
                    // SiteUserInfo objects themselves.
                    siteUsers = storedUsers.GetRange(0, storedUsers.Count);
                }

                List<PostWebSiteUser> chosenUsers = site.Users;
                // An empty or null index list keeps every account. Otherwise accounts are kept by
                // their position, and site.Users itself is shrunk.
                if (accountIndexs != null && accountIndexs.Count > 0)
                {
                    for (int index = chosenUsers.Count - 1; index > -1; index--)
                    {
                        if (!accountIndexs.Contains(index))
                        {
                            chosenUsers.RemoveAt(index);
                        }
                    }
                }

                // Stored accounts with no chosen user of the same Id and user name are dropped.
                // Example: stored [a, b, x] and chosen [a, c] leave [a].
                for (int index = siteUsers.Count - 1; index > -1; index--)
                {
                    bool isFind = false;
                    foreach (PostWebSiteUser user in chosenUsers)
                    {
                        if (CrawlHelper.EqualsString(user.UserName, siteUsers[index].UserName) && siteUsers[index].Id == user.Id)
                        {
                            isFind = true;
                            break;
                        }
                    }

                    if (!isFind)
                    {
                        siteUsers.RemoveAt(index);
                    }
                }

                //添加账号
                foreach (PostWebSiteUser user in chosenUsers)
                {
                    bool has = false;
                    foreach (SiteUserInfo siteUser in siteUsers)
                    {
                        // A matching stored account takes the chosen user's password. A chosen
                        // user with no match, like c in the example, is registered through
                        // AppendUserInfo and added to the result.
                        if (siteUser.Id == user.Id && CrawlHelper.EqualsString(siteUser.UserName, user.UserName))
                        {
                            siteUser.Password = user.Password;
                            has = true;
                            break;
                        }
                    }

                    if (!has)
                    {
                        SiteUserInfo newUser = new SiteUserInfo() { Id = user.Id, Password = user.Password, SiteName = site.SiteKeyName, UserName = user.UserName };
                        SiteUserManager.Instance.AppendUserInfo(newUser);
                        if (!siteUsers.Contains(newUser))
                        {
                            siteUsers.Add(newUser);
                        }
                    }
                }

                siteUserList.AddRange(siteUsers);
            }
            return siteUserList;
        }

        private void btnExpand_Click(object sender, EventArgs e)
        {
            ImageButton button = sender as ImageButton;
            bool expand = false;
            XSplitContainer split = null;
            if (button == btnSellExpand)
            {
                // Each panel has its own toggle flag.
                sellExpand = !sellExpand;
                split = this.sellSplit;
                expand = sellExpand;
            }
            else
            {
                rentExpand = !rentExpand;
                split = this.rentSplit;
                expand = rentExpand;
            }

            // The image is flipped in place, so it mirrors on every toggle and two toggles restore
            // it.
            button.Image.RotateFlip(RotateFlipType.Rotate180FlipX);

            // Expanded and collapsed states use fixed splitter distances.
            if (expand)
                split.SplitterDistance = 57;
            else
                split.SplitterDistance = 31;
        }

        private void tmImportStores_Click(object sender, EventArgs e)
        {
            List<HouseData> hlist = this.CurSelectList;
            // The stores form opens only when at least one checked row passes CheckBaseInfo.
            if (hlist.Count > 0)
            {
                List<int> arrId = new List<int>();
                foreach (HouseData h in hlist)
                {
                    arrId.Add(h.DbId);
                }

                this.ShowStoresHouseDataForm();
            }
        }

        private void tsExport_Click(object sender, EventArgs e)
        {
            // Export receives only checked houses that pass CheckBaseInfo.
            HouseMainHelper.ShowExportDialog(this.CurSelectList, this.Icon);
        }

        private void tsImport_Click(object sender, EventArgs e)
        {
            HouseMainHelper.Import(this.Icon, this, btnSearch_Click);
        }

        private void btnMore_Click(object sender, EventArgs e)
        {
            // The menu opens just below the button, offset 20 pixels down.
            this.cmMore.Show(sender as Control, 0, 20);
        }


        #region 发布房源

        private void BeginPost(List<HouseData> dList)
        {
            // The list is kept in _tempPostList before the parameterless BeginPost runs. An empty
            // list comes from a failed download, so posting is skipped and the tip is shown.
            this._tempPostList = dList;
            if (dList.Count > 0)
            {
                this.BeginPost();
            }
            else
            {
                this.ShowTip("下载房源失败");
            }
        }
        #endregion
    }
}
