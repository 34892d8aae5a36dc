/*
 * Shows every posting website from PostWebSiteManager.Instance in a grid, one row per site, with
 * its bound account names, service end date and action cells whose contents depend on the site's
 * state. LoadData rebuilds all rows from that shared list, and the cell click handler maps a
 * clicked row back to its site through the hidden SiteId column, then acts according to the
 * column. After a successful delete, or when the edit dialog calls its RefreshHandler, the manager
 * list is refreshed and LoadData runs again so the grid matches it. The Load handler fetches the
 * cell images before the first LoadData, because rows take these image references.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Web;
using System.Windows.Forms;
using HouseClient.WebInfoImport;
using HouseCommon;

namespace HouseClient;

public partial class UserAccountManager : BaseForm
{
    public UserAccountManager()
    {
        InitializeComponent();
        // Wrapping lets the user names, which LoadData joins with line breaks, show on separate
        // lines within one cell.
        this.dgv_UserAccoutManager.RowsDefaultCellStyle.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
        HouseHelper.SetDoubleBuffered(this.dgv_UserAccoutManager, true);
    }

    /// <summary>
    /// LoadData reads this when it builds rows, so it must be set before the form loads; only
    /// values above zero highlight a row.
    /// </summary>
    public int SelectSiteId
    {
        get { return this.selectSiteId; }
        set { this.selectSiteId = value; }
    }

    private void UserAccountManager_Load(object sender, EventArgs e)
    {
        this.dgv_UserAccoutManager.AutoGenerateColumns = false;
        this.dgv_UserAccoutManager.AllowUserToAddRows = false;
        this.imgAdd = ResourceManager.GetImage("Images.btn_add_user_account.gif");
        this.imgEdit = ResourceManager.GetImage("Images.btn_edit_user_account.gif");
        this.imgDelete = ResourceManager.GetImage("Images.btn_del_user_account.gif");
        this.imgSpacer = ResourceManager.GetImage("Images.Spacer.gif");

        LoadData();
    }

    private void LoadData()
    {
        // Clearing first keeps repeated reloads from appending duplicate rows.
        this.dgv_UserAccoutManager.Rows.Clear();
        List<PostWebSite> webSiteList = PostWebSiteManager.Instance.WebSiteList;

        foreach (var site in webSiteList)
        {
            // The index is taken before Add because the parameterless Rows.Add appends at the end;
            // with AllowUserToAddRows off there is no trailing new-row placeholder to shift it.
            int nextRow = this.dgv_UserAccoutManager.Rows.Count;
            this.dgv_UserAccoutManager.Rows.Add();
            DataGridViewRow r = this.dgv_UserAccoutManager.Rows[nextRow];
            r.Height = 40;

            r.Cells["SiteId"].Value = site.SiteId;
            r.Cells["SiteImage"].Value = site.SiteImage;
            r.Cells["SiteName"].Value = site.SiteName;
            List<PostWebSiteUser> siteUsers = site.SiteUsers;
            // Names are joined one per line, e.g. users "a" and "b" give "a\r\nb"; the end date
            // appears only for non-free sites that have users, and sites without users get the
            // register link text instead.
            if (siteUsers != null && siteUsers.Count > 0)
            {
                StringBuilder sb = new StringBuilder(128);
                foreach (var u in siteUsers)
                {
                    if (sb.Length > 0)
                    {
                        sb.Append("\r\n");
                    }
                    sb.Append(u.UserName);
                }
                r.Cells["SiteUser_UserName"].Value = sb.ToString();
                if (!site.Free)
                {
                    r.Cells["ServiceEndTime"].Value = site.ServiceEndTime.ToShortDateString();
                }
            }
            else
            {
                r.Cells["Register"].Value = "去网站注册";
            }

            // The matching row is tinted and scrolled into view; if several rows matched, the last
            // one would stay scrolled to.
            if (this.SelectSiteId > 0 && this.SelectSiteId == site.SiteId)
            {
                r.DefaultCellStyle.BackColor = ColorDefined.PostRightColor;
                dgv_UserAccoutManager.FirstDisplayedScrollingRowIndex = r.Index;
            }

            // Sites with users get the edit image and a delete image; others get the add image and
            // a spacer, so the delete cell is never empty.
            r.Cells["UpdateAccount"].Value = site.HasAddedUser ? this.imgEdit : this.imgAdd;
            if (site.HasAddedUser)
            {
                r.Cells["dcDelete"].Value = this.imgDelete;
            }
            else
            {
                r.Cells["dcDelete"].Value = this.imgSpacer;
            }

            // Free sites show red, non-underlined text; paid sites show the renew text only when
            // Users is non-empty and posting is not enabled, otherwise the cell stays blank.
            DataGridViewLinkCell dc = r.Cells["Renew"] as DataGridViewLinkCell;
            if (site.Free)
            {
                dc.Value = "免费";
                dc.LinkColor = System.Drawing.Color.Red;
                dc.VisitedLinkColor = System.Drawing.Color.Red;
                dc.LinkBehavior = System.Windows.Forms.LinkBehavior.NeverUnderline;
            }
            else
            {
                if (site.Users.Count > 0 && !site.EnabledPost)
                {
                    dc.Value = "续费";
                }
            }
            if (WebInfoImportGlobal.ContainsWebsite(site.SiteKeyName))
            {
                r.Cells["Import"].Value = "导入房源";
            }
        }
    }

    private void dgv_UserAccoutManager_CellContentClick(object sender, DataGridViewCellEventArgs e)
    {
        // Header clicks arrive with a row index of -1.
        if (e.RowIndex < 0)
        {
            return;
        }
        // The site is looked up again by id in the current list; if it is no longer there, the
        // click does nothing.
        int siteId = int.Parse(this.dgv_UserAccoutManager.Rows[e.RowIndex].Cells["SiteId"].Value.ToString());
        var webSite = PostWebSiteManager.Instance.WebSiteList.Find(ws => ws.SiteId == siteId);

        if (webSite != null)
        {
            if (e.ColumnIndex == this.dgv_UserAccoutManager.Columns["UpdateAccount"].Index)
            {
                ShowEditUserAccoutForm(webSite, false);
            }
            else if (e.ColumnIndex == this.dgv_UserAccoutManager.Columns["Renew"].Index)
            {
                // Clicks on a free site's status cell are ignored.
                if (!webSite.Free)
                {
                    // The account name and password are URL-encoded before being appended as query
                    // parameters.
                    IEHelper.OpenUrl(string.Format(StringResource.OnlinePayBySiteIdUrl, webSite.SiteId) + "&username=" + HttpUtility.UrlEncode(HouseGlobal.CurrentUser.UserName) + "&password=" + HttpUtility.UrlEncode(HouseGlobal.CurrentUser.Password));
                }
            }
            else if (e.ColumnIndex == this.dgv_UserAccoutManager.Columns["Register"].Index)
            {
                IEHelper.OpenUrl(webSite.RegUrl);
            }
            else if (e.ColumnIndex == this.dgv_UserAccoutManager.Columns["dcDelete"].Index)
            {
                if (webSite.SiteUsers != null && webSite.SiteUsers.Count > 0)
                {
                    // With one account, deletion happens here after confirmation; with several,
                    // the edit dialog opens in delete mode so one can be chosen.
                    if (webSite.SiteUsers.Count == 1)
                    {
                        if (ShowConfirm("您确认删除 " + webSite.SiteName + " -(" + webSite.SiteUsers[0].UserName + ")？") == DialogResult.Yes)
                        {
                            var result = EditSiteUser.DeleteSiteUser(webSite.SiteUsers[0].Id);
                            // Status 200 counts as success; any other value is reported as the
                            // daily change limit.
                            if (result == 200)
                            {
                                PostWebSiteManager.Instance.Refresh();
                                LoadData();
                                ShowInfo("操作成功");
                            }
                            else
                            {
                                ShowInfo("每日修改账号信息不能超过 6 次");
                            }
                        }
                    }
                    else
                    {
                        ShowEditUserAccoutForm(webSite, true);
                    }
                }
            }
            else if (e.ColumnIndex == this.dgv_UserAccoutManager.Columns["Import"].Index)
            {
                // Importing needs a bound account, so without one the binding dialog opens
                // instead.
                if (webSite.SiteUsers == null || webSite.SiteUsers.Count == 0)
                {
                    System.Windows.Forms.MessageBox.Show("绑定账号后才能导入房源，请先绑定账号！");
                    ShowEditUserAccoutForm(webSite, false);
                }
                else
                {
                    MainForm.Instance.ShowImportWebsiteHouseForm(webSite.SiteKeyName);
                }
            }
        }
    }

    private void ShowEditUserAccoutForm(PostWebSite webSite, bool isDelete)
    {
        // The dialog is modal and is disposed when this method returns.
        using var edit = new EditSiteUser();
        edit.Icon = Icon;
        edit.PostWebSite = webSite;
        edit.RefreshHandler = () =>
        {
            PostWebSiteManager.Instance.Refresh();
            LoadData();
        };
        if (isDelete)
        {
            edit.SetIsDelete();
        }
        edit.ShowDialog();
    }
}
