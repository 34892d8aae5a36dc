/*
 * A dialog that lists the accounts of one PostWebSite and adds, edits or deletes them on the
 * server. Assigning PostWebSite fills the list box through BindUsers, so it must be set, and not
 * null, before the form is shown. Each action builds a query, sends it with the current user's
 * credentials through Request, and hands the numeric reply to Done. Only on 200 does Done refresh
 * the site list and rebind the form from the refreshed site. SetIsDelete turns the same form into
 * a delete-only view.
 */
using System;
using System.Web;
using System.Windows.Forms;
using HouseCommon;

namespace HouseClient
{
    /// <summary>
    /// 添加、修改、删除用户在一个网站上的账号。账号保存在公司服务器上（发房时 PostWebSiteManager 从那里读回），
    /// 服务器应答 200 为成功，其他为失败（每日修改账号信息不能超过 6 次）
    /// </summary>
    public class EditSiteUser : BaseForm
    {
        private PostWebSite _webSite;

        public EditSiteUser()
        {
            InitializeComponent();
        }

        public PostWebSite PostWebSite
        {
            get { return _webSite; }
            // Every assignment rebinds the list and clears the inputs, including the reassignment
            // Done makes after a change.
            set
            {
                _webSite = value;
                BindUsers();
            }
        }

        /// <summary> 账号改变后调用（重新读网站列表） </summary>
        public Action RefreshHandler { get; set; }

        /// <summary>
        /// 用来删除账号（网站有多个账号时）
        /// </summary>
        public void SetIsDelete()
        {
            this.Text = "删除账号";
            this.txtUserName.Enabled = this.txtPassword.Enabled = false;
            this.btnAdd.Visible = this.btnSave.Visible = false;
            this.btnDelete.Visible = true;
        }

        /// <summary> 添加（id 为 0）或修改一个账号，返回服务器的应答码 </summary>
        public static int SaveSiteUser(int siteId, int id, string userName, string password)
        {
            // An id of 0 chooses add, keyed by siteId; any other id chooses edit, keyed by that
            // id, and ignores siteId. For example, SaveSiteUser(3, 0, "a", "b") sends
            // action=add&siteid=3&username=a&password=b.
            string query = id == 0 ? "action=add&siteid=" + siteId : "action=edit&id=" + id;
            // Encoding keeps an '&' or '=' in a name or password from splitting the query.
            return Request(query + "&username=" + HttpUtility.UrlEncode(userName) + "&password=" + HttpUtility.UrlEncode(password));
        }

        /// <summary> 删除一个账号，返回服务器的应答码 </summary>
        public static int DeleteSiteUser(int id)
        {
            return Request("action=delete&id=" + id);
        }

        private static int Request(string query)
        {
            string url = StringResource.ServerHost + "Handler/SiteUserHandler.ashx?u=" + HttpUtility.UrlEncode(HouseGlobal.CurrentUser.UserName)
                + "&p=" + HttpUtility.UrlEncode(HouseGlobal.CurrentUser.Password) + "&" + query;
            HousePostData helper = new HousePostData(System.Text.Encoding.UTF8, new HttpClient());
            helper.IsSleep = false;
            int code;
            // A reply that is not an integer becomes 0, which Done treats like any other non-200
            // code.
            return int.TryParse(helper.DownloadString(url), out code) ? code : 0;
        }

        private void BindUsers()
        {
            this.lblSite.Text = _webSite.SiteName;
            this.lbUsers.Items.Clear();
            if (_webSite.Users != null)
            {
                foreach (PostWebSiteUser user in _webSite.Users)
                {
                    this.lbUsers.Items.Add(user.UserName);
                }
            }
            this.txtUserName.Text = this.txtPassword.Text = string.Empty;
        }

        private PostWebSiteUser SelectedUser
        {
            // Indexing Users by the list box position relies on BindUsers adding the names in the
            // same order as Users.
            get { return this.lbUsers.SelectedIndex < 0 ? null : _webSite.Users[this.lbUsers.SelectedIndex]; }
        }

        private void lbUsers_SelectedIndexChanged(object sender, EventArgs e)
        {
            PostWebSiteUser user = SelectedUser;
            if (user != null)
            {
                this.txtUserName.Text = user.UserName;
                this.txtPassword.Text = user.Password;
            }
        }

        private void btnAdd_Click(object sender, EventArgs e)
        {
            if (CheckInput())
            {
                // Add ignores any selected account and always creates a new one for this site.
                Done(SaveSiteUser(_webSite.SiteId, 0, this.txtUserName.Text.Trim(), this.txtPassword.Text));
            }
        }

        private void btnSave_Click(object sender, EventArgs e)
        {
            PostWebSiteUser user = SelectedUser;
            if (user == null)
            {
                ShowInfo("请选择要修改的账号");
                return;
            }
            if (CheckInput())
            {
                Done(SaveSiteUser(_webSite.SiteId, user.Id, this.txtUserName.Text.Trim(), this.txtPassword.Text));
            }
        }

        private void btnDelete_Click(object sender, EventArgs e)
        {
            PostWebSiteUser user = SelectedUser;
            if (user == null)
            {
                ShowInfo("请选择要删除的账号");
                return;
            }
            if (ShowConfirm("您确认删除 " + _webSite.SiteName + " -(" + user.UserName + ")？") == DialogResult.Yes)
            {
                Done(DeleteSiteUser(user.Id));
            }
        }

        private bool CheckInput()
        {
            if (this.txtUserName.Text.Trim().Length == 0)
            {
                ShowError("请输入用户名", this.txtUserName);
                return false;
            }
            if (this.txtPassword.Text.Length == 0)
            {
                ShowError("请输入密码", this.txtPassword);
                return false;
            }
            return true;
        }

        /// <summary>
        /// 成功后重新读网站列表，显示这个网站现在的账号
        /// </summary>
        private void Done(int result)
        {
            if (result != 200)
            {
                // Every non-200 code, including the 0 from an unreadable reply, shows this same
                // message.
                ShowInfo("每日修改账号信息不能超过 6 次");
                return;
            }
            if (RefreshHandler != null)
            {
                RefreshHandler();
            }
            else
            {
                PostWebSiteManager.Instance.Refresh();
            }
            int siteId = _webSite.SiteId;
            // After the refresh the site is looked up by SiteId in the new list; if it is gone the
            // old object is rebound, so the form never ends up with a null site.
            this.PostWebSite = PostWebSiteManager.Instance.WebSiteList.Find(s => s.SiteId == siteId) ?? _webSite;
            ShowInfo("操作成功");
        }

        #region 窗体设计器生成的代码

        /// <summary>
        /// btnDelete shares btnAdd's position and starts hidden; SetIsDelete hides Add and Save and
        /// shows it. btnClose is the CancelButton, so Esc closes the form with Cancel.
        /// </summary>
        private void InitializeComponent()
        {
            this.label1 = new System.Windows.Forms.Label();
            this.lblSite = new System.Windows.Forms.Label();
            this.lbUsers = new System.Windows.Forms.ListBox();
            this.label2 = new System.Windows.Forms.Label();
            this.txtUserName = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.txtPassword = new System.Windows.Forms.TextBox();
            this.btnAdd = new System.Windows.Forms.Button();
            this.btnSave = new System.Windows.Forms.Button();
            this.btnDelete = new System.Windows.Forms.Button();
            this.btnClose = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(12, 15);
            this.label1.Name = "label1";
            this.label1.Text = "网站：";
            // 
            // lblSite
            // 
            this.lblSite.AutoSize = true;
            this.lblSite.Location = new System.Drawing.Point(70, 15);
            this.lblSite.Name = "lblSite";
            // 
            // lbUsers
            // 
            this.lbUsers.Location = new System.Drawing.Point(12, 40);
            this.lbUsers.Name = "lbUsers";
            this.lbUsers.Size = new System.Drawing.Size(150, 124);
            this.lbUsers.SelectedIndexChanged += new System.EventHandler(this.lbUsers_SelectedIndexChanged);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(175, 43);
            this.label2.Name = "label2";
            this.label2.Text = "用户名：";
            // 
            // txtUserName
            // 
            this.txtUserName.Location = new System.Drawing.Point(235, 40);
            this.txtUserName.Name = "txtUserName";
            this.txtUserName.Size = new System.Drawing.Size(140, 21);
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(175, 73);
            this.label3.Name = "label3";
            this.label3.Text = "密  码：";
            // 
            // txtPassword
            // 
            this.txtPassword.Location = new System.Drawing.Point(235, 70);
            this.txtPassword.Name = "txtPassword";
            this.txtPassword.PasswordChar = '*';
            this.txtPassword.Size = new System.Drawing.Size(140, 21);
            // 
            // btnAdd
            // 
            this.btnAdd.Location = new System.Drawing.Point(235, 105);
            this.btnAdd.Name = "btnAdd";
            this.btnAdd.Size = new System.Drawing.Size(65, 23);
            this.btnAdd.Text = "添加";
            this.btnAdd.Click += new System.EventHandler(this.btnAdd_Click);
            // 
            // btnSave
            // 
            this.btnSave.Location = new System.Drawing.Point(310, 105);
            this.btnSave.Name = "btnSave";
            this.btnSave.Size = new System.Drawing.Size(65, 23);
            this.btnSave.Text = "修改";
            this.btnSave.Click += new System.EventHandler(this.btnSave_Click);
            // 
            // btnDelete
            // 
            this.btnDelete.Location = new System.Drawing.Point(235, 105);
            this.btnDelete.Name = "btnDelete";
            this.btnDelete.Size = new System.Drawing.Size(65, 23);
            this.btnDelete.Text = "删除";
            this.btnDelete.Visible = false;
            this.btnDelete.Click += new System.EventHandler(this.btnDelete_Click);
            // 
            // btnClose
            // 
            this.btnClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnClose.Location = new System.Drawing.Point(310, 141);
            this.btnClose.Name = "btnClose";
            this.btnClose.Size = new System.Drawing.Size(65, 23);
            this.btnClose.Text = "关闭";
            // 
            // EditSiteUser
            // 
            this.CancelButton = this.btnClose;
            this.ClientSize = new System.Drawing.Size(390, 178);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.lblSite);
            this.Controls.Add(this.lbUsers);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.txtUserName);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.txtPassword);
            this.Controls.Add(this.btnAdd);
            this.Controls.Add(this.btnSave);
            this.Controls.Add(this.btnDelete);
            this.Controls.Add(this.btnClose);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "EditSiteUser";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "网站账号";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label lblSite;
        private System.Windows.Forms.ListBox lbUsers;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.TextBox txtUserName;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.TextBox txtPassword;
        private System.Windows.Forms.Button btnAdd;
        private System.Windows.Forms.Button btnSave;
        private System.Windows.Forms.Button btnDelete;
        private System.Windows.Forms.Button btnClose;
    }
}
