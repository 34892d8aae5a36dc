/*
 * Lets the user choose which list columns are shown. Assigning Columns fills a checked list in the
 * same order, checked where Visible is true. OK copies each check back to the column at the same
 * index, so list and item order must match. At least one column must stay checked, and Cancel
 * changes nothing.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace HouseClient
{
    /// <summary>
    /// 选择房源列表显示的列：确定时按勾选改各列的 Visible
    /// </summary>
    public class SelectColumnForm : BaseForm
    {
        private List<HouseColumn> _columns;

        public SelectColumnForm()
        {
            InitializeComponent();
        }

        /// <summary> 列表的列 </summary>
        public List<HouseColumn> Columns
        {
            get { return _columns; }
            set
            {
                _columns = value;
                this.clbColumns.Items.Clear();
                foreach (HouseColumn col in value)
                {
                    this.clbColumns.Items.Add(col.Name, col.Visible);
                }
            }
        }

        private void btnOk_Click(object sender, EventArgs e)
        {
            if (this.clbColumns.CheckedIndices.Count == 0)
            {
                ShowError("请至少选择一列", this.clbColumns);
                return;
            }
            // Sets Visible on the HouseColumn objects in the list given to Columns, so the caller
            // sees the change directly.
            for (int i = 0; i < _columns.Count; i++)
            {
                _columns[i].Visible = this.clbColumns.GetItemChecked(i);
            }
            this.DialogResult = DialogResult.OK;
        }

        #region 窗体设计器生成的代码

        private void InitializeComponent()
        {
            this.clbColumns = new System.Windows.Forms.CheckedListBox();
            this.btnOk = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // clbColumns
            // 
            this.clbColumns.CheckOnClick = true;
            this.clbColumns.Location = new System.Drawing.Point(12, 12);
            this.clbColumns.MultiColumn = true;
            this.clbColumns.ColumnWidth = 100;
            this.clbColumns.Name = "clbColumns";
            this.clbColumns.Size = new System.Drawing.Size(320, 180);
            // 
            // btnOk
            // 
            this.btnOk.Location = new System.Drawing.Point(176, 205);
            this.btnOk.Name = "btnOk";
            this.btnOk.Size = new System.Drawing.Size(75, 23);
            this.btnOk.Text = "确定";
            this.btnOk.Click += new System.EventHandler(this.btnOk_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(257, 205);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.Text = "取消";
            // 
            // SelectColumnForm
            // 
            this.AcceptButton = this.btnOk;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(344, 240);
            this.Controls.AddRange(new System.Windows.Forms.Control[] { this.clbColumns, this.btnOk, this.btnCancel });
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SelectColumnForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "选择显示的列";
            this.ResumeLayout(false);
        }

        #endregion

        private System.Windows.Forms.CheckedListBox clbColumns;
        private System.Windows.Forms.Button btnOk;
        private System.Windows.Forms.Button btnCancel;
    }
}
