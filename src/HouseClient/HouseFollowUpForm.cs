/*
 * A dialog listing one listing's follow-up notes for the current user. The constructor builds the
 * controls and then loads the list. Adding a note builds it with the current time, saves it
 * through HouseFollowUpM, and treats any Code other than 200 as failure. On success it sets
 * IsSaveOk, clears the input, and reloads the whole list from the store.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using HouseCommon;

namespace HouseClient
{
    /// <summary>
    /// 房源的跟进记录：列出已有的跟进，添加新的跟进（HouseFollowUpM，本地库或云端）。添加成功时 IsSaveOk
    /// </summary>
    public class HouseFollowUpForm : BaseForm
    {
        /// <summary>
        /// Only DbId and Title are read from the listing.
        /// </summary>
        private readonly HouseData _data;

        public HouseFollowUpForm(HouseData data)
        {
            _data = data;
            InitializeComponent();
            this.Text = "房源跟进-" + data.Title;
            // Must follow InitializeComponent, because it fills lvFollowUp.
            LoadList();
        }

        /// <summary> 是否添加了跟进 </summary>
        public bool IsSaveOk { get; private set; }

        private void LoadList()
        {
            this.lvFollowUp.Items.Clear();
            HouseFollowUpSearchArgs args = new HouseFollowUpSearchArgs { HouseId = _data.DbId, UserId = HouseGlobal.CurrentUser.UserId };
            HouseFollowUpSearchResult result = HouseFollowUpM.GetHouseFollowUpList(args);
            // A missing result or list just leaves the view empty, with no error shown.
            if (result == null || result.List == null)
            {
                return;
            }
            foreach (HouseFollowUp followUp in result.List)
            {
                ListViewItem item = new ListViewItem(followUp.CreateTime.ToString("yyyy-MM-dd HH:mm"));
                item.SubItems.Add(followUp.Content);
                this.lvFollowUp.Items.Add(item);
            }
        }

        private void btnAdd_Click(object sender, EventArgs e)
        {
            string content = this.txtContent.Text.Trim();
            if (content.Length == 0)
            {
                ShowError("请输入跟进内容", this.txtContent);
                return;
            }
            HouseFollowUp followUp = new HouseFollowUp { HouseId = _data.DbId, UserId = HouseGlobal.CurrentUser.UserId, Content = content, CreateTime = DateTime.Now };
            HouseFollowUpAddResult result = HouseFollowUpM.SaveHouseFollowUp(new HouseFollowUpAddArgs { HouseFollowUp = followUp });
            // On failure the typed text is kept so the user can retry.
            if (result.Code != 200)
            {
                ShowError("保存跟进失败，请稍后再试", this.txtContent);
                return;
            }
            this.IsSaveOk = true;
            this.txtContent.Clear();
            // Reloads from the store rather than appending, so the view shows what was actually
            // saved.
            LoadList();
        }

        #region 窗体设计器生成的代码

        /// <summary>
        /// btnClose carries DialogResult.Cancel and is the CancelButton, so clicking it or pressing
        /// Esc closes the dialog; btnAdd keeps it open.
        /// </summary>
        private void InitializeComponent()
        {
            this.lvFollowUp = new System.Windows.Forms.ListView();
            this.chTime = new System.Windows.Forms.ColumnHeader();
            this.chContent = new System.Windows.Forms.ColumnHeader();
            this.txtContent = new System.Windows.Forms.TextBox();
            this.btnAdd = new System.Windows.Forms.Button();
            this.btnClose = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // lvFollowUp
            // 
            this.lvFollowUp.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] { this.chTime, this.chContent });
            this.lvFollowUp.FullRowSelect = true;
            this.lvFollowUp.Location = new System.Drawing.Point(12, 12);
            this.lvFollowUp.Name = "lvFollowUp";
            this.lvFollowUp.Size = new System.Drawing.Size(460, 200);
            this.lvFollowUp.View = System.Windows.Forms.View.Details;
            // 
            // chTime
            // 
            this.chTime.Text = "时间";
            this.chTime.Width = 120;
            // 
            // chContent
            // 
            this.chContent.Text = "跟进内容";
            this.chContent.Width = 320;
            // 
            // txtContent
            // 
            this.txtContent.Location = new System.Drawing.Point(12, 222);
            this.txtContent.Multiline = true;
            this.txtContent.Name = "txtContent";
            this.txtContent.Size = new System.Drawing.Size(460, 60);
            // 
            // btnAdd
            // 
            this.btnAdd.Location = new System.Drawing.Point(316, 292);
            this.btnAdd.Name = "btnAdd";
            this.btnAdd.Size = new System.Drawing.Size(75, 23);
            this.btnAdd.Text = "添加跟进";
            this.btnAdd.Click += new System.EventHandler(this.btnAdd_Click);
            // 
            // btnClose
            // 
            this.btnClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnClose.Location = new System.Drawing.Point(397, 292);
            this.btnClose.Name = "btnClose";
            this.btnClose.Size = new System.Drawing.Size(75, 23);
            this.btnClose.Text = "关闭";
            // 
            // HouseFollowUpForm
            // 
            this.CancelButton = this.btnClose;
            this.ClientSize = new System.Drawing.Size(484, 327);
            this.Controls.AddRange(new System.Windows.Forms.Control[] { this.lvFollowUp, this.txtContent, this.btnAdd, this.btnClose });
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "HouseFollowUpForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.ListView lvFollowUp;
        private System.Windows.Forms.ColumnHeader chTime;
        private System.Windows.Forms.ColumnHeader chContent;
        private System.Windows.Forms.TextBox txtContent;
        private System.Windows.Forms.Button btnAdd;
        private System.Windows.Forms.Button btnClose;
    }
}
