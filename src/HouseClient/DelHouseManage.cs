/*
 * Dialog that deletes houses in bulk. Delete gets the candidate list, from the cloud through a
 * callback in Net save mode or from local storage otherwise. It filters the list by trade type,
 * status and days since the last update, then asks for confirmation. It deletes locally one id at
 * a time or in the cloud in a single call, then reports the count, runs the owner's callback and
 * closes with OK.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using HouseClient.CouldAres;
using HouseCommon;

namespace HouseClient
{
    /// <summary>
    /// 批量删除房源（云端模式下是云端的）：按出售/出租、状态与多少天没更新挑出，确认后删除，再让主窗口重新查询
    /// </summary>
    public class DelHouseManage : BaseForm
    {
        /// <summary>
        /// Both are set through Initial and may stay null; Deleted then skips the callback.
        /// </summary>
        private Form _owner;
        private EventHandler _callback;

        public DelHouseManage()
        {
            InitializeComponent();
            this.cbDataType.Items.AddRange(new object[] { "全部", "出售", "出租" });
            this.cbStatus.Items.AddRange(new object[] { "全部", "有效", "无效", "暂不售", "已售", "暂不租", "已租", "重点推荐", "推荐" });
            this.cbDataType.SelectedIndex = 0;
            this.cbStatus.SelectedIndex = 0;
        }

        /// <summary>
        /// owner 是主窗口，callback 在删除后调用（重新查询）
        /// </summary>
        public void Initial(Form owner, EventHandler callback)
        {
            _owner = owner;
            _callback = callback;
        }

        private void btnDelete_Click(object sender, EventArgs e)
        {
            if (HouseGlobal.CurrentUser.SaveModel == HouseSaveMode.Net)
            {
                // 云端模式：从云端列出的房源里挑，在云端删除（同主窗口的删除）
                HouseMainHelper.GetCloudHouses(DeleteHouses);
                return;
            }
            DeleteHouses(HouseMainHelper.GetAllHouses());
        }

        private void DeleteHouses(List<HouseData> houses)
        {
            // Cut-off time: with 30 days entered, any house updated after now minus 30 days is
            // kept. With 0 days, everything updated up to now is selected.
            DateTime before = DateTime.Now.AddDays(-(double)HouseEdit.Typed(this.nudDays));
            List<int> ids = new List<int>();
            foreach (HouseData data in houses)
            {
                // Combo index 0 means all. Indexes 1 and 2 map to DataType 0 and 1, so the rent
                // item at index 2 keeps houses with DataType 1.
                if (this.cbDataType.SelectedIndex > 0 && (int)data.DataType != this.cbDataType.SelectedIndex - 1)
                {
                    continue;
                }
                // Status is matched by the combo's display text, so these items must equal the
                // stored status strings.
                if (this.cbStatus.SelectedIndex > 0 && data.Status != this.cbStatus.Text)
                {
                    continue;
                }
                if (data.UpdateTime > before)
                {
                    continue;
                }
                ids.Add(data.DbId);
            }
            if (ids.Count == 0)
            {
                ShowInfo("没有符合条件的房源");
                return;
            }
            if (ShowConfirm(string.Format("确定删除这 {0} 条房源吗？删除后不能恢复。", ids.Count)) != DialogResult.Yes)
            {
                return;
            }
            if (HouseGlobal.CurrentUser.SaveModel == HouseSaveMode.Net)
            {
                // The cloud delete signals completion through this callback, which then runs
                // Deleted with the captured count.
                CouldHelper.Delete(ids, () => Deleted(ids.Count));
                return;
            }
            // Local deletion makes one call per id.
            foreach (int id in ids)
            {
                HouseDbHelper.Delete(id);
            }
            Deleted(ids.Count);
        }

        private void Deleted(int count)
        {
            ShowInfo(string.Format("已删除 {0} 条房源", count));
            if (_callback != null)
            {
                // The callback gets the owner form as its sender, as the EventHandler signature
                // expects.
                _callback(_owner, EventArgs.Empty);
            }
            this.DialogResult = DialogResult.OK;
        }

        #region 窗体设计器生成的代码

        private void InitializeComponent()
        {
            this.label1 = new System.Windows.Forms.Label();
            this.cbDataType = new System.Windows.Forms.ComboBox();
            this.label2 = new System.Windows.Forms.Label();
            this.cbStatus = new System.Windows.Forms.ComboBox();
            this.label3 = new System.Windows.Forms.Label();
            this.nudDays = new System.Windows.Forms.NumericUpDown();
            this.label4 = new System.Windows.Forms.Label();
            this.btnDelete = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.nudDays)).BeginInit();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(15, 18);
            this.label1.Name = "label1";
            this.label1.Text = "交易类型：";
            // 
            // cbDataType
            // 
            this.cbDataType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbDataType.Location = new System.Drawing.Point(90, 15);
            this.cbDataType.Name = "cbDataType";
            this.cbDataType.Size = new System.Drawing.Size(100, 20);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(15, 50);
            this.label2.Name = "label2";
            this.label2.Text = "房源状态：";
            // 
            // cbStatus
            // 
            this.cbStatus.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbStatus.Location = new System.Drawing.Point(90, 47);
            this.cbStatus.Name = "cbStatus";
            this.cbStatus.Size = new System.Drawing.Size(100, 20);
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(15, 82);
            this.label3.Name = "label3";
            this.label3.Text = "超过";
            // 
            // nudDays
            // 
            this.nudDays.Location = new System.Drawing.Point(90, 79);
            this.nudDays.Maximum = new decimal(3650);
            this.nudDays.Name = "nudDays";
            this.nudDays.Size = new System.Drawing.Size(60, 21);
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(155, 82);
            this.label4.Name = "label4";
            this.label4.Text = "天没有更新";
            // 
            // btnDelete
            // 
            this.btnDelete.Location = new System.Drawing.Point(90, 118);
            this.btnDelete.Name = "btnDelete";
            this.btnDelete.Size = new System.Drawing.Size(75, 23);
            this.btnDelete.Text = "删除";
            this.btnDelete.Click += new System.EventHandler(this.btnDelete_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(171, 118);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.Text = "取消";
            // 
            // DelHouseManage
            // 
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(265, 156);
            this.Controls.AddRange(new System.Windows.Forms.Control[] { this.label1, this.cbDataType, this.label2, this.cbStatus, this.label3, this.nudDays, this.label4, this.btnDelete, this.btnCancel });
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "DelHouseManage";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "批量删除房源";
            ((System.ComponentModel.ISupportInitialize)(this.nudDays)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.ComboBox cbDataType;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.ComboBox cbStatus;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.NumericUpDown nudDays;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Button btnDelete;
        private System.Windows.Forms.Button btnCancel;
    }
}
