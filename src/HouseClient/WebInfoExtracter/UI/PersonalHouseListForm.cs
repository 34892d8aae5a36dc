using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using HouseCommon;

namespace HouseClient.WebInfoExtracter.UI
{
    /// <summary>
    /// 个人房源：SpiderManager 采集到的个人房源列表（最新的在前），点网址用浏览器打开。MainPanel 放进主窗体的标签页
    /// </summary>
    public class PersonalHouseListForm : BaseForm
    {
        public Panel MainPanel = new Panel() { Dock = DockStyle.Fill };
        private readonly Button btnRefresh = new Button() { Text = "刷新", AutoSize = true };
        private readonly Button btnConfig = new Button() { Text = "设置", AutoSize = true };
        private readonly DataGridView dgvHouse = CreateHouseGrid();
        private readonly object syncRoot = new object();
        // SpiderManager's list only grows at its end: the first knownCount listings are shown or already counted.
        private int knownCount;

        public PersonalHouseListForm()
        {
            Text = "个人房源";
            Size = new Size(900, 500);
            FlowLayoutPanel tools = new FlowLayoutPanel() { Dock = DockStyle.Top, AutoSize = true };
            tools.Controls.AddRange(new Control[] { btnRefresh, btnConfig });
            MainPanel.Controls.Add(dgvHouse);
            MainPanel.Controls.Add(tools);
            Controls.Add(MainPanel);
            btnRefresh.Click += (s, e) => BindList();
            btnConfig.Click += SpiderConfig_Click;
            MainPanel.VisibleChanged += (s, e) =>
            {
                if (MainPanel.Visible)
                {
                    BindList();
                }
            };
        }

        /// <summary>
        /// 采集到、但还没显示也还没计数过的房源数；计过的不再计
        /// </summary>
        public int GetNewHouseCount()
        {
            int count = SpiderManager.Instance.GetHouseList().Count;
            lock (syncRoot)
            {
                int newCount = count - knownCount;
                knownCount = count;
                return newCount;
            }
        }

        /// <summary>
        /// 个人房源设置：关键字、是否提醒、采集间隔
        /// </summary>
        public void SpiderConfig_Click(object sender, EventArgs e)
        {
            using (PerHouseSettingForm form = new PerHouseSettingForm())
            {
                form.Icon = this.Icon;
                form.ShowDialog();
            }
        }

        private void BindList()
        {
            List<RemindHouseInfo> houses = SpiderManager.Instance.GetHouseList();
            lock (syncRoot)
            {
                knownCount = houses.Count;
            }
            houses.Reverse();
            BindHouseGrid(dgvHouse, houses);
        }

        /// <summary> 房源表格：标题、价格、面积、地址、联系人、发布时间、网址（点开） </summary>
        internal static DataGridView CreateHouseGrid()
        {
            DataGridView grid = new DataGridView()
            {
                Dock = DockStyle.Fill,
                ReadOnly = true,
                AllowUserToAddRows = false,
                AllowUserToDeleteRows = false,
                RowHeadersVisible = false,
                SelectionMode = DataGridViewSelectionMode.FullRowSelect,
                BackgroundColor = Color.White
            };
            foreach (string column in new string[] { "标题", "价格", "面积", "地址", "联系人", "发布时间" })
            {
                grid.Columns.Add(column, column);
                grid.Columns[column].Width = column == "标题" || column == "地址" ? 220 : 90;
            }
            grid.Columns.Add(new DataGridViewLinkColumn() { Name = "网址", HeaderText = "网址", Width = 220 });
            grid.CellContentClick += (s, e) =>
            {
                if (e.RowIndex >= 0 && grid.Columns[e.ColumnIndex].Name == "网址")
                {
                    IEHelper.OpenUrl(((RemindHouseInfo)grid.Rows[e.RowIndex].Tag).PageURL);
                }
            };
            return grid;
        }

        internal static void BindHouseGrid(DataGridView grid, IEnumerable<RemindHouseInfo> houses)
        {
            grid.Rows.Clear();
            foreach (RemindHouseInfo house in houses)
            {
                int index = grid.Rows.Add(house.Title, house.Price, house.BuildArea, house.Address, (house.Contacter + " " + house.ContacterTelNO).Trim(),
                    house.PublishTime.ToString("yyyy-MM-dd HH:mm"), house.PageURL);
                grid.Rows[index].Tag = house;
            }
        }
    }
}
