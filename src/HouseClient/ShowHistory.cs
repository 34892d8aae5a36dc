/*
 * Shows the posting history of one listing from the PostInfo table of the default database. On
 * Load, a map from site id to name is built from PostWebSiteManager, then the rows for HouseId are
 * read newest first and shown as site, account, title and time, with the URL kept in each item's
 * Tag. The caller must set HouseId before the form loads; CurrentData is not read here.
 * Double-clicking opens the stored URL.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows.Forms;
using Microsoft.Data.Sqlite;

namespace HouseClient
{
    /// <summary>
    /// 一条房源的发布历史：本地库 PostInfo 里的发布记录（网站、账号、标题、时间、地址），双击打开发布的网页
    /// </summary>
    public class ShowHistory : BaseForm
    {
        public ShowHistory()
        {
            InitializeComponent();
        }

        /// <summary> 查看的房源 </summary>
        public HouseData CurrentData { get; set; }

        /// <summary> 房源在本地库里的编号 </summary>
        public int HouseId { get; set; }

        private void ShowHistory_Load(object sender, EventArgs e)
        {
            Dictionary<int, string> siteNames = new Dictionary<int, string>();
            foreach (PostWebSite site in PostWebSiteManager.Instance.WebSiteList)
            {
                // Indexer assignment means a repeated SiteId keeps the last name instead of
                // throwing.
                siteNames[site.SiteId] = site.SiteName;
            }
            using (SqliteConnection conn = DbHelper.Open(DBKey.Default))
            using (SqliteCommand cmd = DbHelper.Command(conn, "SELECT SiteId, AccountName, Title, PostTime, Url FROM PostInfo WHERE HouseId=@HouseId ORDER BY PostTime DESC", "@HouseId", this.HouseId))
            using (SqliteDataReader reader = cmd.ExecuteReader())
            {
                while (reader.Read())
                {
                    string siteName;
                    if (!siteNames.TryGetValue(reader.GetInt32(0), out siteName))
                    {
                        // A site id not in the manager is shown as its number, so id 12 appears as
                        // "12".
                        siteName = reader.GetInt32(0).ToString();
                    }
                    ListViewItem item = new ListViewItem(siteName);
                    // `as string` yields null rather than throwing when the column is NULL.
                    item.SubItems.Add(reader[1] as string);
                    item.SubItems.Add(reader[2] as string);
                    // Times are shown to the minute, matching the picker format used in
                    // SelectPostSite.
                    item.SubItems.Add(Convert.ToDateTime(reader[3]).ToString("yyyy-MM-dd HH:mm"));
                    item.Tag = reader[4] as string;
                    this.lvHistory.Items.Add(item);
                }
            }
            if (this.lvHistory.Items.Count == 0)
            {
                // lbEmpty is added to Controls before lvHistory, which puts it in front, so it
                // shows over the empty list.
                this.lbEmpty.Visible = true;
            }
        }

        private void lvHistory_DoubleClick(object sender, EventArgs e)
        {
            if (this.lvHistory.SelectedItems.Count > 0)
            {
                string url = this.lvHistory.SelectedItems[0].Tag as string;
                // Rows without a URL do nothing on double-click.
                if (!string.IsNullOrEmpty(url))
                {
                    Process.Start(url);
                }
            }
        }

        #region 窗体设计器生成的代码

        private void InitializeComponent()
        {
            this.lvHistory = new System.Windows.Forms.ListView();
            this.chSite = new System.Windows.Forms.ColumnHeader();
            this.chAccount = new System.Windows.Forms.ColumnHeader();
            this.chTitle = new System.Windows.Forms.ColumnHeader();
            this.chTime = new System.Windows.Forms.ColumnHeader();
            this.lbEmpty = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // lvHistory
            // 
            this.lvHistory.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] { this.chSite, this.chAccount, this.chTitle, this.chTime });
            this.lvHistory.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lvHistory.FullRowSelect = true;
            this.lvHistory.Name = "lvHistory";
            this.lvHistory.View = System.Windows.Forms.View.Details;
            this.lvHistory.DoubleClick += new System.EventHandler(this.lvHistory_DoubleClick);
            // 
            // chSite
            // 
            this.chSite.Text = "网站";
            this.chSite.Width = 100;
            // 
            // chAccount
            // 
            this.chAccount.Text = "账号";
            this.chAccount.Width = 100;
            // 
            // chTitle
            // 
            this.chTitle.Text = "标题";
            this.chTitle.Width = 240;
            // 
            // chTime
            // 
            this.chTime.Text = "发布时间";
            this.chTime.Width = 120;
            // 
            // lbEmpty
            // 
            this.lbEmpty.AutoSize = true;
            this.lbEmpty.BackColor = System.Drawing.Color.White;
            this.lbEmpty.Location = new System.Drawing.Point(20, 40);
            this.lbEmpty.Name = "lbEmpty";
            this.lbEmpty.Text = "这条房源还没有发布过";
            this.lbEmpty.Visible = false;
            // 
            // ShowHistory
            // 
            this.ClientSize = new System.Drawing.Size(580, 300);
            this.Controls.Add(this.lbEmpty);
            this.Controls.Add(this.lvHistory);
            this.Name = "ShowHistory";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "发布历史";
            this.Load += new System.EventHandler(this.ShowHistory_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.ListView lvHistory;
        private System.Windows.Forms.ColumnHeader chSite;
        private System.Windows.Forms.ColumnHeader chAccount;
        private System.Windows.Forms.ColumnHeader chTitle;
        private System.Windows.Forms.ColumnHeader chTime;
        private System.Windows.Forms.Label lbEmpty;
    }
}
