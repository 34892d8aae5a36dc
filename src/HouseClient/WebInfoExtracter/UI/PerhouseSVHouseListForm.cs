using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace HouseClient.WebInfoExtracter.UI
{
    /// <summary>
    /// 个人房源（另一版本）：PSVNewHouseData 的出租、出售、求租、求购四个列表，有变化时刷新。MainPanel 放进主窗体的标签页
    /// </summary>
    public class PerhouseSVHouseListForm : BaseForm
    {
        public Panel MainPanel = new Panel() { Dock = DockStyle.Fill };
        private readonly TabControl tabList = new TabControl() { Dock = DockStyle.Fill };
        private readonly DataGridView dgvRent = PersonalHouseListForm.CreateHouseGrid();
        private readonly DataGridView dgvSell = PersonalHouseListForm.CreateHouseGrid();
        private readonly DataGridView dgvToHire = PersonalHouseListForm.CreateHouseGrid();
        private readonly DataGridView dgvToBuy = PersonalHouseListForm.CreateHouseGrid();

        public PerhouseSVHouseListForm()
        {
            Text = "个人房源";
            Size = new Size(900, 500);
            AddPage("出租", dgvRent);
            AddPage("出售", dgvSell);
            AddPage("求租", dgvToHire);
            AddPage("求购", dgvToBuy);
            MainPanel.Controls.Add(tabList);
            Controls.Add(MainPanel);
            MainPanel.VisibleChanged += (s, e) =>
            {
                if (MainPanel.Visible)
                {
                    ShowData();
                }
            };
            PSVNewHouseData.PSVNewHouseDataChangeHandler += PSVNewHouseDataChange;
        }

        private void AddPage(string text, DataGridView grid)
        {
            TabPage page = new TabPage(text);
            page.Controls.Add(grid);
            tabList.TabPages.Add(page);
        }

        /// <summary>
        /// 显示 PSVNewHouseData 的房源，最新的在前
        /// </summary>
        public void ShowData()
        {
            lock (PSVNewHouseData.RentList)
            {
                Bind(dgvRent, PSVNewHouseData.RentList);
                Bind(dgvSell, PSVNewHouseData.SellList);
                Bind(dgvToHire, PSVNewHouseData.ToHireList);
                Bind(dgvToBuy, PSVNewHouseData.ToBuyList);
            }
        }

        private static void Bind(DataGridView grid, List<RemindHouseInfo> houses)
        {
            List<RemindHouseInfo> list = new List<RemindHouseInfo>(houses);
            list.Reverse();
            PersonalHouseListForm.BindHouseGrid(grid, list);
        }

        // 采集线程上调用
        private void PSVNewHouseDataChange(bool isRentChange, bool isSellChange, bool isToHireChange, bool isToBuyChange)
        {
            if (MainPanel.IsHandleCreated)
            {
                MainPanel.BeginInvoke(new MethodInvoker(ShowData));
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                PSVNewHouseData.PSVNewHouseDataChangeHandler -= PSVNewHouseDataChange;
            }
            base.Dispose(disposing);
        }
    }
}
