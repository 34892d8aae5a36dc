/*
 * Shows the signed-in user's rented houses in a details list, one row per item from
 * RentedHouseManager.GetList. The list loads the first time MainPanel becomes visible while it is
 * still empty, and again on every Refresh click. Any failure while fetching or filling the list is
 * logged and shown as a message, which leaves the list empty.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using HouseClient.HouseManage.RentedHouse;
using HouseCommon;

namespace HouseClient.HouseManage.HasRentedHouse.UI
{
    /// <summary>
    /// 已出租房源管理：列出服务器上保存的已出租房源（租客、租金、收租日、到期日）。MainPanel 放进主窗体的标签页
    /// </summary>
    public class HasRentedHouseListForm : BaseForm
    {
        public Panel MainPanel = new Panel() { Dock = DockStyle.Fill };
        private readonly Button btnRefresh = new Button() { Text = "刷新", Dock = DockStyle.Top };
        private readonly ListView lvHouse = new ListView() { Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true };

        public HasRentedHouseListForm()
        {
            Text = "已出租房源管理";
            Size = new Size(800, 500);
            foreach (string column in new string[] { "房源", "租客", "租金", "收租日", "到期日" })
            {
                // The house name column is 240 pixels wide and the other four are 100.
                lvHouse.Columns.Add(column, column == "房源" ? 240 : 100);
            }
            MainPanel.Controls.Add(lvHouse);
            // The Fill list is added before the Top button, so the button docks first along the
            // top and the list fills the rest of the panel.
            MainPanel.Controls.Add(btnRefresh);
            Controls.Add(MainPanel);
            btnRefresh.Click += (s, e) => BindList();
            MainPanel.VisibleChanged += (s, e) =>
            {
                // The load runs only while the list is empty, so switching tabs does not download
                // again. If the server returned no houses, the list loads again each time the
                // panel is shown.
                if (MainPanel.Visible && lvHouse.Items.Count == 0)
                {
                    BindList();
                }
            };
        }

        private void BindList()
        {
            // The list is cleared before the request, so a failed request leaves it empty rather
            // than stale.
            lvHouse.Items.Clear();
            try
            {
                foreach (Hashtable item in RentedHouseManager.GetList())
                {
                    // Rent goes through Convert.ToString because the JSON value may be a number;
                    // the other fields are cast, and a non-string value there throws into the
                    // catch below.
                    lvHouse.Items.Add(new ListViewItem(new string[] { (string)item["HouseName"], (string)item["Tenant"], Convert.ToString(item["Rent"]),
                        (string)item["ChargeDate"], (string)item["EndDate"] }));
                }
            }
            catch (Exception ex)
            {
                LogManager.Error("HasRentedHouseListForm.BindList", ex);
                ShowInfo("无法取得已出租房源，请检查网络后重试");
            }
        }
    }
}
