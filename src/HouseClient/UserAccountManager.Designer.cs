namespace HouseClient
{
    partial class UserAccountManager
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows 窗体设计器生成的代码

        private void InitializeComponent()
        {
            this.dgv_UserAccoutManager = new System.Windows.Forms.DataGridView();
            this.SiteId = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.SiteImage = new System.Windows.Forms.DataGridViewImageColumn();
            this.SiteName = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.SiteUser_UserName = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.ServiceEndTime = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.UpdateAccount = new System.Windows.Forms.DataGridViewImageColumn();
            this.dcDelete = new System.Windows.Forms.DataGridViewImageColumn();
            this.Renew = new System.Windows.Forms.DataGridViewLinkColumn();
            this.Register = new System.Windows.Forms.DataGridViewLinkColumn();
            this.Import = new System.Windows.Forms.DataGridViewLinkColumn();
            ((System.ComponentModel.ISupportInitialize)(this.dgv_UserAccoutManager)).BeginInit();
            this.SuspendLayout();
            // 
            // dgv_UserAccoutManager
            // 
            this.dgv_UserAccoutManager.AllowUserToAddRows = false;
            this.dgv_UserAccoutManager.AllowUserToDeleteRows = false;
            this.dgv_UserAccoutManager.AllowUserToResizeColumns = false;
            this.dgv_UserAccoutManager.AllowUserToResizeRows = false;
            this.dgv_UserAccoutManager.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.dgv_UserAccoutManager.BackgroundColor = System.Drawing.Color.White;
            this.dgv_UserAccoutManager.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dgv_UserAccoutManager.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.SiteId,
            this.SiteImage,
            this.SiteName,
            this.SiteUser_UserName,
            this.ServiceEndTime,
            this.UpdateAccount,
            this.dcDelete,
            this.Renew,
            this.Register,
            this.Import});
            this.dgv_UserAccoutManager.Location = new System.Drawing.Point(4, 12);
            this.dgv_UserAccoutManager.Name = "dgv_UserAccoutManager";
            this.dgv_UserAccoutManager.RowHeadersVisible = false;
            this.dgv_UserAccoutManager.RowTemplate.Height = 23;
            this.dgv_UserAccoutManager.Size = new System.Drawing.Size(958, 389);
            this.dgv_UserAccoutManager.TabIndex = 0;
            this.dgv_UserAccoutManager.CellContentClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.dgv_UserAccoutManager_CellContentClick);
            // 
            // SiteId
            // 
            this.SiteId.DataPropertyName = "SiteId";
            this.SiteId.HeaderText = "SiteId";
            this.SiteId.Name = "SiteId";
            this.SiteId.ReadOnly = true;
            this.SiteId.Visible = false;
            // 
            // SiteImage
            // 
            this.SiteImage.DataPropertyName = "SiteImage";
            this.SiteImage.HeaderText = "网站";
            this.SiteImage.ImageLayout = System.Windows.Forms.DataGridViewImageCellLayout.Stretch;
            this.SiteImage.Name = "SiteImage";
            this.SiteImage.ReadOnly = true;
            // 
            // SiteName
            // 
            this.SiteName.DataPropertyName = "SiteName";
            this.SiteName.HeaderText = "名称";
            this.SiteName.Name = "SiteName";
            this.SiteName.ReadOnly = true;
            // 
            // SiteUser_UserName
            // 
            this.SiteUser_UserName.HeaderText = "用户名";
            this.SiteUser_UserName.Name = "SiteUser_UserName";
            this.SiteUser_UserName.ReadOnly = true;
            // 
            // ServiceEndTime
            // 
            this.ServiceEndTime.DataPropertyName = "ServiceEndTime";
            this.ServiceEndTime.HeaderText = "服务到期时间";
            this.ServiceEndTime.MinimumWidth = 120;
            this.ServiceEndTime.Name = "ServiceEndTime";
            this.ServiceEndTime.ReadOnly = true;
            this.ServiceEndTime.Width = 120;
            // 
            // UpdateAccount
            // 
            this.UpdateAccount.HeaderText = "管理";
            this.UpdateAccount.ImageLayout = System.Windows.Forms.DataGridViewImageCellLayout.Stretch;
            this.UpdateAccount.Name = "UpdateAccount";
            this.UpdateAccount.ReadOnly = true;
            // 
            // dcDelete
            // 
            this.dcDelete.HeaderText = "删除";
            this.dcDelete.Name = "dcDelete";
            this.dcDelete.ReadOnly = true;
            // 
            // Renew
            // 
            this.Renew.HeaderText = "用户状态";
            this.Renew.Name = "Renew";
            this.Renew.ReadOnly = true;
            this.Renew.Resizable = System.Windows.Forms.DataGridViewTriState.True;
            this.Renew.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.Automatic;
            // 
            // Register
            // 
            this.Register.HeaderText = "注册用户";
            this.Register.Name = "Register";
            this.Register.ReadOnly = true;
            // 
            // Import
            // 
            this.Import.HeaderText = "导入网站房源";
            this.Import.Name = "Import";
            this.Import.ReadOnly = true;
            this.Import.Resizable = System.Windows.Forms.DataGridViewTriState.True;
            this.Import.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.Automatic;
            this.Import.Width = 110;
            // 
            // UserAccountManager
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(967, 413);
            this.Controls.Add(this.dgv_UserAccoutManager);
            this.Name = "UserAccountManager";
            this.Text = "账号管理";
            this.Load += new System.EventHandler(this.UserAccountManager_Load);
            ((System.ComponentModel.ISupportInitialize)(this.dgv_UserAccoutManager)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.DataGridView dgv_UserAccoutManager;
        private System.Windows.Forms.DataGridViewTextBoxColumn SiteId;
        private System.Windows.Forms.DataGridViewImageColumn SiteImage;
        private System.Windows.Forms.DataGridViewTextBoxColumn SiteName;
        private System.Windows.Forms.DataGridViewTextBoxColumn SiteUser_UserName;
        private System.Windows.Forms.DataGridViewTextBoxColumn ServiceEndTime;
        private System.Windows.Forms.DataGridViewImageColumn UpdateAccount;
        private System.Windows.Forms.DataGridViewLinkColumn Renew;
        private System.Windows.Forms.DataGridViewLinkColumn Register;
        private System.Windows.Forms.DataGridViewLinkColumn Import;
        private System.Windows.Forms.DataGridViewImageColumn dcDelete;
        private System.Drawing.Image imgAdd = null;
        private System.Drawing.Image imgEdit = null;
        private System.Drawing.Image imgDelete = null;
        private System.Drawing.Image imgSpacer = null;
        private int selectSiteId;
    }
}
