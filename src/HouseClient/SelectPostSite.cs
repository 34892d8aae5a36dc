/*
 * Lets the user pick the sites, account positions, optional schedule and auto-delete option for a
 * post, refresh or delete run. The caller sets IsSell and Action, then calls Initial, which lists
 * only sites that have added users and adds one account row per position, up to the largest user
 * count on any listed site. ItemCheck stops expired sites from being checked, and selecting a site
 * shows its user names. On OK, btnOk_Click stores copies of the checked sites, the checked account
 * positions, the time and the flag in the result properties, and sets IsSave, for the caller to
 * read.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using HouseCommon;

namespace HouseClient
{
    /// <summary>
    /// 选择发布（刷新、删除）到哪些网站、用各网站的第几个账号。只有添加了账号的网站列出；
    /// 服务已到期的网站不能选。不选账号时用所有账号（主窗口 GetSiteUserListByPostUser）
    /// </summary>
    public class SelectPostSite : BaseForm
    {
        /// <summary>
        /// Kept in the same order as the items in clbSites, so any index from that list (ItemCheck,
        /// SelectedIndex, CheckedIndices) maps directly to its site; Initial rebuilds both
        /// together.
        /// </summary>
        private List<PostWebSite> _sites = new List<PostWebSite>();

        public SelectPostSite()
        {
            InitializeComponent();
        }

        public bool IsSell { get; set; }

        public HouseDataMainType PostType { get; set; }

        public PostAction Action { get; set; }

        /// <summary> 是否按了确定 </summary>
        public bool IsSave { get; private set; }

        /// <summary>
        /// Filled only by btnOk_Click, with new PostWebSite objects rather than the manager's own
        /// instances.
        /// </summary>
        public List<PostWebSite> SelectSiteList { get; private set; } = new List<PostWebSite>();

        /// <summary> 选中的账号在各网站账号列表中的位置，空时为全部账号 </summary>
        public List<int> SelectedAccountsIndex { get; private set; } = new List<int>();

        /// <summary> 定时执行的时间，不定时为 null </summary>
        public DateTime? PostTime { get; private set; }

        public bool AutoDelete { get; private set; }

        /// <summary>
        /// 按 Action 列出网站和账号
        /// </summary>
        public void Initial()
        {
            // Refresh gives 刷新, DeleteHouse gives 删除, and every other action falls back to 发布; the
            // word is reused in the title and on the OK button.
            string what = Action == PostAction.Refresh ? "刷新" : (Action == PostAction.DeleteHouse ? "删除" : "发布");
            this.Text = "选择" + what + (IsSell ? "出售" : "出租") + "房源的网站";
            this.btnOk.Text = what;
            // Scheduling is hidden for deletes, and btnOk_Click also ignores chkPostTime for
            // deletes, so a checkbox left ticked from an earlier run has no effect.
            this.chkPostTime.Visible = this.dtpPostTime.Visible = Action != PostAction.DeleteHouse;
            this.chkAutoDelete.Visible = Action == PostAction.Post;
            this.dtpPostTime.Value = HouseGlobal.SrvDateTime;

            // All three lists are cleared so that calling Initial again neither duplicates rows
            // nor breaks the index match between _sites and clbSites.
            _sites.Clear();
            this.clbSites.Items.Clear();
            this.clbAccounts.Items.Clear();
            int maxUsers = 0;
            foreach (PostWebSite site in PostWebSiteManager.Instance.WebSiteList)
            {
                if (!site.HasAddedUser)
                {
                    continue;
                }
                _sites.Add(site);
                // Expired sites are still listed, with a suffix, to keep the index alignment;
                // checking them is refused in clbSites_ItemCheck.
                this.clbSites.Items.Add(site.SiteName + (site.EnabledPost ? string.Empty : "（已到期，请续费）"));
                maxUsers = Math.Max(maxUsers, site.Users.Count);
            }
            // Rows are positions, not names. For example, sites with 2 and 3 users give maxUsers 3
            // and rows 1 to 3, so row 3 has no matching user on the first site.
            for (int i = 0; i < maxUsers; i++)
            {
                this.clbAccounts.Items.Add("第 " + (i + 1) + " 个账号");
            }
        }

        private void clbSites_ItemCheck(object sender, ItemCheckEventArgs e)
        {
            // ItemCheck fires before the state changes, so resetting NewValue cancels the check.
            // Unchecking is always allowed.
            if (e.NewValue == CheckState.Checked && !_sites[e.Index].EnabledPost)
            {
                e.NewValue = CheckState.Unchecked;
            }
        }

        private void clbSites_SelectedIndexChanged(object sender, EventArgs e)
        {
            int index = this.clbSites.SelectedIndex;
            this.lblUsers.Text = string.Empty;
            // SelectedIndex is -1 when nothing is selected, and the label then stays empty.
            if (index >= 0)
            {
                List<string> names = new List<string>();
                foreach (PostWebSiteUser user in _sites[index].Users)
                {
                    // Numbering from names.Count + 1 gives 1, 2, 3…, matching the "第 n 个账号" rows.
                    names.Add((names.Count + 1) + ". " + user.UserName);
                }
                this.lblUsers.Text = string.Join("\r\n", names.ToArray());
            }
        }

        private void btnOk_Click(object sender, EventArgs e)
        {
            List<PostWebSite> list = new List<PostWebSite>();
            foreach (int index in this.clbSites.CheckedIndices)
            {
                PostWebSite site = _sites[index];
                // 主窗口会按选中的账号缩减 Users，给它一份副本，网站列表里的账号不受影响
                list.Add(new PostWebSite
                {
                    SiteId = site.SiteId,
                    SiteName = site.SiteName,
                    SiteKeyName = site.SiteKeyName,
                    SitePic = site.SitePic,
                    RegUrl = site.RegUrl,
                    Free = site.Free,
                    ServiceEndTime = site.ServiceEndTime,
                    Users = new List<PostWebSiteUser>(site.Users)
                });
            }
            // An empty list means no position was checked.
            List<int> accounts = new List<int>();
            foreach (int index in this.clbAccounts.CheckedIndices)
            {
                accounts.Add(index);
            }
            this.SelectSiteList = list;
            this.SelectedAccountsIndex = accounts;
            // Null unless the action is not a delete and the box is ticked.
            this.PostTime = Action != PostAction.DeleteHouse && this.chkPostTime.Checked ? this.dtpPostTime.Value : (DateTime?)null;
            this.AutoDelete = Action == PostAction.Post && this.chkAutoDelete.Checked;
            // Set only here; Cancel leaves IsSave false and the result properties unchanged.
            this.IsSave = true;
            this.DialogResult = DialogResult.OK;
        }

        #region 窗体设计器生成的代码

        private void InitializeComponent()
        {
            this.label1 = new System.Windows.Forms.Label();
            this.clbSites = new System.Windows.Forms.CheckedListBox();
            this.label2 = new System.Windows.Forms.Label();
            this.clbAccounts = new System.Windows.Forms.CheckedListBox();
            this.lblUsers = new System.Windows.Forms.Label();
            this.chkPostTime = new System.Windows.Forms.CheckBox();
            this.dtpPostTime = new System.Windows.Forms.DateTimePicker();
            this.chkAutoDelete = new System.Windows.Forms.CheckBox();
            this.btnOk = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(12, 12);
            this.label1.Name = "label1";
            this.label1.Text = "网站：";
            // 
            // clbSites
            // 
            this.clbSites.CheckOnClick = true;
            this.clbSites.Location = new System.Drawing.Point(12, 30);
            this.clbSites.Name = "clbSites";
            this.clbSites.Size = new System.Drawing.Size(200, 196);
            this.clbSites.ItemCheck += new System.Windows.Forms.ItemCheckEventHandler(this.clbSites_ItemCheck);
            this.clbSites.SelectedIndexChanged += new System.EventHandler(this.clbSites_SelectedIndexChanged);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(225, 12);
            this.label2.Name = "label2";
            this.label2.Text = "账号（不选为全部）：";
            // 
            // clbAccounts
            // 
            this.clbAccounts.CheckOnClick = true;
            this.clbAccounts.Location = new System.Drawing.Point(225, 30);
            this.clbAccounts.Name = "clbAccounts";
            this.clbAccounts.Size = new System.Drawing.Size(150, 84);
            // 
            // lblUsers
            // 
            this.lblUsers.Location = new System.Drawing.Point(225, 120);
            this.lblUsers.Name = "lblUsers";
            this.lblUsers.Size = new System.Drawing.Size(150, 106);
            // 
            // chkPostTime
            // 
            this.chkPostTime.AutoSize = true;
            this.chkPostTime.Location = new System.Drawing.Point(12, 238);
            this.chkPostTime.Name = "chkPostTime";
            this.chkPostTime.Text = "定时执行：";
            // 
            // dtpPostTime
            // 
            this.dtpPostTime.CustomFormat = "yyyy-MM-dd HH:mm";
            this.dtpPostTime.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.dtpPostTime.Location = new System.Drawing.Point(100, 236);
            this.dtpPostTime.Name = "dtpPostTime";
            this.dtpPostTime.Size = new System.Drawing.Size(140, 21);
            // 
            // chkAutoDelete
            // 
            this.chkAutoDelete.AutoSize = true;
            this.chkAutoDelete.Location = new System.Drawing.Point(12, 266);
            this.chkAutoDelete.Name = "chkAutoDelete";
            this.chkAutoDelete.Text = "发布成功后自动删除网站上的旧房源";
            // 
            // btnOk
            // 
            this.btnOk.Location = new System.Drawing.Point(219, 296);
            this.btnOk.Name = "btnOk";
            this.btnOk.Size = new System.Drawing.Size(75, 23);
            this.btnOk.Text = "确定";
            this.btnOk.Click += new System.EventHandler(this.btnOk_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(300, 296);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.Text = "取消";
            // 
            // SelectPostSite
            // 
            this.AcceptButton = this.btnOk;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(390, 330);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.clbSites);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.clbAccounts);
            this.Controls.Add(this.lblUsers);
            this.Controls.Add(this.chkPostTime);
            this.Controls.Add(this.dtpPostTime);
            this.Controls.Add(this.chkAutoDelete);
            this.Controls.Add(this.btnOk);
            this.Controls.Add(this.btnCancel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SelectPostSite";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "选择网站";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.CheckedListBox clbSites;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.CheckedListBox clbAccounts;
        private System.Windows.Forms.Label lblUsers;
        private System.Windows.Forms.CheckBox chkPostTime;
        private System.Windows.Forms.DateTimePicker dtpPostTime;
        private System.Windows.Forms.CheckBox chkAutoDelete;
        private System.Windows.Forms.Button btnOk;
        private System.Windows.Forms.Button btnCancel;
    }
}
