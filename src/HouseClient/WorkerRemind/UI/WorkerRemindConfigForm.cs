/*
 * A reminder page built in code: an input bar for time, description, customer, trade type and
 * house above a list of all reminders. MainPanel holds both, so it can be placed in a tab of the
 * main window. Each add or delete goes through WorkerRemindManager, after which BindList rebuilds
 * the whole list from WorkerRemindManager.Items. The list is also rebuilt whenever MainPanel's
 * visibility changes.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using WorkerRemind;

namespace HouseClient.WorkerRemind.UI
{
    /// <summary>
    /// 提醒到时间时的处理
    /// </summary>
    public delegate void WorkerRemindHandler(WorkerRemindItem workerRemind);

    /// <summary>
    /// 我的工作提醒：添加、查看、删除提醒。MainPanel 放进主窗体的标签页
    /// </summary>
    public class WorkerRemindConfigForm : BaseForm
    {
        public Panel MainPanel = new Panel() { Dock = DockStyle.Fill };
        private readonly DateTimePicker dtTime = new DateTimePicker() { Format = DateTimePickerFormat.Custom, CustomFormat = "yyyy-MM-dd HH:mm", Width = 130 };
        private readonly TextBox txtDes = new TextBox() { Width = 150 };
        private readonly TextBox txtCustomer = new TextBox() { Width = 80 };
        private readonly ComboBox cbTradeType = new ComboBox() { DropDownStyle = ComboBoxStyle.DropDownList, Width = 60 };
        private readonly TextBox txtHouse = new TextBox() { Width = 150 };
        private readonly Button btnAdd = new Button() { Text = "添加提醒", AutoSize = true };
        private readonly Button btnDelete = new Button() { Text = "删除选中", AutoSize = true };
        private readonly ListView lvRemind = new ListView() { Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true };

        public WorkerRemindConfigForm()
        {
            Text = "我的工作提醒";
            Size = new Size(800, 500);
            // Sell then Rent is the order btnAdd_Click relies on when it maps index 1 to Rent.
            cbTradeType.Items.AddRange(new object[] { HouseDataType.Sell.ToDisplayString(), HouseDataType.Rent.ToDisplayString() });
            cbTradeType.SelectedIndex = 0;
            // New reminders default to one hour from now.
            dtTime.Value = DateTime.Now.AddHours(1);
            FlowLayoutPanel input = new FlowLayoutPanel() { Dock = DockStyle.Top, AutoSize = true };
            input.Controls.AddRange(new Control[] { new Label() { Text = "时间", AutoSize = true }, dtTime, new Label() { Text = "事项", AutoSize = true }, txtDes,
                new Label() { Text = "客户", AutoSize = true }, txtCustomer, cbTradeType, new Label() { Text = "房源", AutoSize = true }, txtHouse, btnAdd, btnDelete });
            foreach (string column in new string[] { "提醒时间", "事项", "客户", "类型", "房源", "状态" })
            {
                // 事项 and 房源 get 180 pixels, every other column 100.
                lvRemind.Columns.Add(column, column == "事项" || column == "房源" ? 180 : 100);
            }
            // Adding the Fill list before the Top bar makes WinForms dock the bar first, so the
            // list fills only the space below it.
            MainPanel.Controls.Add(lvRemind);
            MainPanel.Controls.Add(input);
            Controls.Add(MainPanel);
            btnAdd.Click += btnAdd_Click;
            btnDelete.Click += btnDelete_Click;
            // Rebuilds the list both when the panel is shown and when it is hidden.
            MainPanel.VisibleChanged += (s, e) => BindList();
            BindList();
        }

        private void BindList()
        {
            lvRemind.Items.Clear();
            foreach (WorkerRemindItem item in WorkerRemindManager.Items)
            {
                ListViewItem row = new ListViewItem(new string[] { item.RemindTime.ToString("yyyy-MM-dd HH:mm"), item.TimeRemindPointDes, item.CustomerName,
                    item.TradeType.ToDisplayString(), item.HouseName, item.IsReminded ? "已提醒" : "未提醒" });
                // Tag keeps the item so btnDelete_Click can delete it straight from the selected
                // row.
                row.Tag = item;
                lvRemind.Items.Add(row);
            }
        }

        private void btnAdd_Click(object sender, EventArgs e)
        {
            if (txtDes.Text.Trim().Length == 0)
            {
                ShowError("请填写提醒事项", txtDes);
                return;
            }
            // RemindTime drops the seconds, so a picked 14:30:45 is stored as 14:30:00; only the
            // description is required and only it is cleared afterwards.
            WorkerRemindManager.Add(new WorkerRemindItem
            {
                RemindTime = dtTime.Value.AddSeconds(-dtTime.Value.Second),
                TimeRemindPointDes = txtDes.Text.Trim(),
                CustomerName = txtCustomer.Text.Trim(),
                TradeType = cbTradeType.SelectedIndex == 1 ? HouseDataType.Rent : HouseDataType.Sell,
                HouseName = txtHouse.Text.Trim()
            });
            txtDes.Clear();
            BindList();
        }

        private void btnDelete_Click(object sender, EventArgs e)
        {
            // Nothing happens without a selection or unless the user answers Yes.
            if (lvRemind.SelectedItems.Count == 0 || ShowConfirm("确定删除选中的提醒？") != DialogResult.Yes)
            {
                return;
            }
            foreach (ListViewItem row in lvRemind.SelectedItems)
            {
                // The list is rebuilt only after the loop, so SelectedItems stays stable until
                // every selected item is deleted.
                WorkerRemindManager.Delete((WorkerRemindItem)row.Tag);
            }
            BindList();
        }
    }
}
