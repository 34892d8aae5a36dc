/*
 * Lists every posting job in a grid: one row per PostItem from
 * PostHouseDataManager.Instance.Items, with the item kept in the row's Tag. ReBind empties the
 * grid and rebuilds it. ReLoad adds rows only for items it has not seen yet and refreshes the
 * status and result cells of every listed item. The static Current lets other code reach the
 * latest instance. Double-clicking a successful row opens its URL.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using HouseCommon;

namespace HouseClient
{
    /// <summary>
    /// 发布、刷新、删除的进度和结果：每条工作一行（网站、账号、房源、操作、状态、结果网址或消息）。
    /// 主窗口在开始执行时 ReBind、一条有了结果时 ReLoad；关闭时只隐藏
    /// </summary>
    public partial class ShowPostDataDetail : BaseForm
    {
        /// <summary>
        /// Set by the constructor, so it holds the instance most recently created.
        /// </summary>
        public static ShowPostDataDetail Current { get; set; }

        public ShowPostDataDetail()
        {
            InitializeComponent();
            HouseHelper.SetDoubleBuffered(this.dgvItems, true);
            Current = this;
        }

        /// <summary>
        /// 重新列出所有工作
        /// </summary>
        public void ReBind()
        {
            this.dgvItems.Rows.Clear();
            ReLoad();
        }

        /// <summary>
        /// 更新各行的状态，加入新排入的工作
        /// </summary>
        public void ReLoad()
        {
            // Maps each item already on the grid to its row, using the Tag set when the row was
            // made, so known items are updated in place and never added twice. Rows whose item has
            // left Items are not removed.
            Dictionary<PostItem, DataGridViewRow> rows = new Dictionary<PostItem, DataGridViewRow>();
            foreach (DataGridViewRow row in this.dgvItems.Rows)
            {
                rows[(PostItem)row.Tag] = row;
            }
            foreach (PostItem item in PostHouseDataManager.Instance.Items)
            {
                DataGridViewRow row;
                if (!rows.TryGetValue(item, out row))
                {
                    // Rows.Add() returns the new row's index. Site, account, house and action are
                    // written only here; later calls only change status and result.
                    row = this.dgvItems.Rows[this.dgvItems.Rows.Add()];
                    row.Tag = item;
                    // Falls back to SiteUser.SiteName when no WebSite object is attached.
                    row.Cells[this.colSite.Index].Value = item.SiteUser.WebSite != null ? item.SiteUser.WebSite.SiteName : item.SiteUser.SiteName;
                    row.Cells[this.colUser.Index].Value = item.SiteUser.UserName;
                    row.Cells[this.colHouse.Index].Value = item.Data.Title;
                    // Any action other than Refresh and DeleteHouse is shown as posting.
                    row.Cells[this.colAction.Index].Value = item.Action == PostAction.Refresh ? "刷新" : (item.Action == PostAction.DeleteHouse ? "删除" : "发布");
                }
                SetStatus(row, item);
            }
        }

        /// <summary>
        /// Status is chosen in order. An unfinished item shows its scheduled time if PostTime is
        /// still ahead (PostTime 14:30 at 14:00 gives "14:30 执行"), otherwise "执行中". A finished item
        /// with no Status shows "完成". Any other item shows success with its URL, or failure with
        /// its message.
        /// </summary>
        private void SetStatus(DataGridViewRow row, PostItem item)
        {
            string status;
            string result = string.Empty;
            if (!item.IsEnd)
            {
                status = item.PostTime.HasValue && item.PostTime.Value > DateTime.Now ? item.PostTime.Value.ToString("HH:mm") + " 执行" : "执行中";
            }
            else if (item.Status == null)
            {
                status = "完成";
            }
            else
            {
                status = item.Status.IsSuccess ? "成功" : "失败";
                result = item.Status.IsSuccess ? item.Status.Url : item.Status.Message;
                // Only success changes the row colour; other rows keep the grid's default
                // background.
                if (item.Status.IsSuccess)
                {
                    row.DefaultCellStyle.BackColor = ColorDefined.PostRightColor;
                }
            }
            row.Cells[this.colStatus.Index].Value = status;
            row.Cells[this.colResult.Index].Value = result;
        }

        /// <summary>
        /// 清除列表（退出时）
        /// </summary>
        public void Clear()
        {
            // Clear can run after the form is gone, so the grid is touched only while the form is
            // not disposed.
            if (!this.IsDisposed)
            {
                this.dgvItems.Rows.Clear();
            }
        }

        private void dgvItems_CellDoubleClick(object sender, DataGridViewCellEventArgs e)
        {
            // A double-click on the column header gives RowIndex -1.
            if (e.RowIndex < 0)
            {
                return;
            }
            PostItem item = (PostItem)this.dgvItems.Rows[e.RowIndex].Tag;
            // Only a successful item with a non-empty URL opens; a failed item's result cell holds
            // a message, not an address.
            if (item.Status != null && item.Status.IsSuccess && !string.IsNullOrEmpty(item.Status.Url))
            {
                IEHelper.OpenUrl(item.Status.Url);
            }
        }

        private void ShowPostDataDetail_FormClosing(object sender, FormClosingEventArgs e)
        {
            // 只隐藏：发房还在进行，主窗口再次显示它
            if (e.CloseReason == CloseReason.UserClosing)
            {
                // Only a close by the user is cancelled. A close from Application.Exit, a Windows
                // shutdown or the owner form still goes through.
                e.Cancel = true;
                this.Hide();
            }
        }

        #region 窗体设计器生成的代码

        private void InitializeComponent()
        {
            this.dgvItems = new System.Windows.Forms.DataGridView();
            this.colSite = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.colUser = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.colHouse = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.colAction = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.colStatus = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.colResult = new System.Windows.Forms.DataGridViewTextBoxColumn();
            ((System.ComponentModel.ISupportInitialize)(this.dgvItems)).BeginInit();
            this.SuspendLayout();
            // 
            // dgvItems
            // 
            this.dgvItems.AllowUserToAddRows = false;
            this.dgvItems.AllowUserToDeleteRows = false;
            this.dgvItems.BackgroundColor = System.Drawing.Color.White;
            this.dgvItems.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dgvItems.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.colSite,
            this.colUser,
            this.colHouse,
            this.colAction,
            this.colStatus,
            this.colResult});
            this.dgvItems.Dock = System.Windows.Forms.DockStyle.Fill;
            this.dgvItems.Name = "dgvItems";
            this.dgvItems.ReadOnly = true;
            this.dgvItems.RowHeadersVisible = false;
            this.dgvItems.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.dgvItems.CellDoubleClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.dgvItems_CellDoubleClick);
            // 
            // colSite
            // 
            this.colSite.HeaderText = "网站";
            this.colSite.Name = "colSite";
            this.colSite.Width = 90;
            // 
            // colUser
            // 
            this.colUser.HeaderText = "账号";
            this.colUser.Name = "colUser";
            this.colUser.Width = 90;
            // 
            // colHouse
            // 
            this.colHouse.HeaderText = "房源";
            this.colHouse.Name = "colHouse";
            this.colHouse.Width = 200;
            // 
            // colAction
            // 
            this.colAction.HeaderText = "操作";
            this.colAction.Name = "colAction";
            this.colAction.Width = 50;
            // 
            // colStatus
            // 
            this.colStatus.HeaderText = "状态";
            this.colStatus.Name = "colStatus";
            this.colStatus.Width = 80;
            // 
            // colResult
            // 
            this.colResult.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.colResult.HeaderText = "结果（双击打开网址）";
            this.colResult.Name = "colResult";
            // 
            // ShowPostDataDetail
            // 
            this.ClientSize = new System.Drawing.Size(760, 360);
            this.Controls.Add(this.dgvItems);
            this.Name = "ShowPostDataDetail";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "发布详情";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.ShowPostDataDetail_FormClosing);
            ((System.ComponentModel.ISupportInitialize)(this.dgvItems)).EndInit();
            this.ResumeLayout(false);
        }

        #endregion

        private System.Windows.Forms.DataGridView dgvItems;
        private System.Windows.Forms.DataGridViewTextBoxColumn colSite;
        private System.Windows.Forms.DataGridViewTextBoxColumn colUser;
        private System.Windows.Forms.DataGridViewTextBoxColumn colHouse;
        private System.Windows.Forms.DataGridViewTextBoxColumn colAction;
        private System.Windows.Forms.DataGridViewTextBoxColumn colStatus;
        private System.Windows.Forms.DataGridViewTextBoxColumn colResult;
    }
}
