/*
 * Dialog that records a rental for a house: tenant, phone number, monthly rent, lease dates and
 * the monthly collection day. The constructor fills defaults from the house and, for an existing
 * record id, loads that record's XML from the RentHouseInfo table. Saving checks the input,
 * serializes a RentHouseInfo to XML, updates or inserts the row in the default database, and then
 * closes the dialog with OK.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Xml.Serialization;
using HouseCommon;

namespace HouseClient.HouseManage.HasRentedHouse.UI
{
    /// <summary>
    /// 房源改为"已租"时登记出租记录（租客、租金、租期、每月收租日），存在本地库的 RentHouseInfo
    /// （改为"暂不租"时 DataAccess.DeleteRentHouseInfo 删除）。id 为要修改的记录编号，0 为新登记
    /// </summary>
    public class HasRentedHouseInfoForm : BaseForm
    {
        private readonly HouseData _data;
        private readonly int _id;

        public HasRentedHouseInfoForm(HouseData data, int id)
        {
            _data = data;
            _id = id;
            InitializeComponent();
            this.Text = "出租登记-" + data.Title;
            // The rent defaults to the house price, clamped to the control's range of 0 to
            // 10,000,000, because assigning an out-of-range Value throws. Example: a price of
            // 12000000 shows 10000000, and -5 shows 0.
            this.nudRent.Value = Math.Max(0, Math.Min(this.nudRent.Maximum, (decimal)data.Price));
            // A new record defaults to a lease ending one year from today.
            this.dtpEnd.Value = DateTime.Today.AddYears(1);
            if (id > 0)
            {
                // A missing row or a null Data value leaves the defaults in place.
                string xml = DbHelper.ExecuteScalar(DBKey.Default, "SELECT Data FROM RentHouseInfo WHERE Id=@Id", "@Id", id) as string;
                if (xml != null)
                {
                    RentHouseInfo info = (RentHouseInfo)new XmlSerializer(typeof(RentHouseInfo)).Deserialize(new StringReader(xml));
                    this.txtTenant.Text = info.Tenant;
                    this.txtTenantTel.Text = info.TenantTel;
                    this.nudRent.Value = Math.Max(0, Math.Min(this.nudRent.Maximum, (decimal)info.Rent));
                    this.dtpStart.Value = info.StartDate;
                    this.dtpEnd.Value = info.EndDate;
                    // The stored day is clamped to 1..31 to match the control's range.
                    this.nudChargeDay.Value = Math.Max(1, Math.Min(31, info.ChargeDay));
                }
            }
        }

        private void btnSave_Click(object sender, EventArgs e)
        {
            // A name made only of whitespace counts as empty.
            if (this.txtTenant.Text.Trim().Length == 0)
            {
                ShowError("请输入租客姓名", this.txtTenant);
                return;
            }
            // Only the dates are compared, and the end date must be strictly later than the start
            // date.
            if (this.dtpEnd.Value.Date <= this.dtpStart.Value.Date)
            {
                ShowError("到期日要在起租日之后", this.dtpEnd);
                return;
            }
            RentHouseInfo info = new RentHouseInfo
            {
                HouseId = _data.DbId,
                Tenant = this.txtTenant.Text.Trim(),
                TenantTel = this.txtTenantTel.Text.Trim(),
                Rent = (float)this.nudRent.Value,
                StartDate = this.dtpStart.Value.Date,
                EndDate = this.dtpEnd.Value.Date,
                ChargeDay = (int)this.nudChargeDay.Value
            };
            // The whole record is stored as XML in Data. HouseId is also kept in its own column,
            // which both the UPDATE and the INSERT set.
            StringWriter writer = new StringWriter();
            new XmlSerializer(typeof(RentHouseInfo)).Serialize(writer, info);
            if (_id > 0)
            {
                DbHelper.ExecuteNonQuery(DBKey.Default, "UPDATE RentHouseInfo SET HouseId=@HouseId, Data=@Data WHERE Id=@Id", "@HouseId", info.HouseId, "@Data", writer.ToString(), "@Id", _id);
            }
            else
            {
                DbHelper.ExecuteNonQuery(DBKey.Default, "INSERT INTO RentHouseInfo (HouseId, Data) VALUES (@HouseId, @Data)", "@HouseId", info.HouseId, "@Data", writer.ToString());
            }
            // Setting DialogResult closes the modal dialog with OK. btnCancel closes it with
            // Cancel through its own DialogResult property.
            this.DialogResult = DialogResult.OK;
        }

        #region 窗体设计器生成的代码

        private void InitializeComponent()
        {
            this.label1 = new System.Windows.Forms.Label();
            this.txtTenant = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.txtTenantTel = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.nudRent = new System.Windows.Forms.NumericUpDown();
            this.label4 = new System.Windows.Forms.Label();
            this.dtpStart = new System.Windows.Forms.DateTimePicker();
            this.label5 = new System.Windows.Forms.Label();
            this.dtpEnd = new System.Windows.Forms.DateTimePicker();
            this.label6 = new System.Windows.Forms.Label();
            this.nudChargeDay = new System.Windows.Forms.NumericUpDown();
            this.btnSave = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.nudRent)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudChargeDay)).BeginInit();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(15, 18);
            this.label1.Name = "label1";
            this.label1.Text = "租客姓名：";
            // 
            // txtTenant
            // 
            this.txtTenant.Location = new System.Drawing.Point(95, 15);
            this.txtTenant.Name = "txtTenant";
            this.txtTenant.Size = new System.Drawing.Size(150, 21);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(15, 48);
            this.label2.Name = "label2";
            this.label2.Text = "租客电话：";
            // 
            // txtTenantTel
            // 
            this.txtTenantTel.Location = new System.Drawing.Point(95, 45);
            this.txtTenantTel.Name = "txtTenantTel";
            this.txtTenantTel.Size = new System.Drawing.Size(150, 21);
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(15, 78);
            this.label3.Name = "label3";
            this.label3.Text = "月租金：";
            // 
            // nudRent
            // 
            this.nudRent.DecimalPlaces = 2;
            this.nudRent.Location = new System.Drawing.Point(95, 75);
            this.nudRent.Maximum = new decimal(10000000);
            this.nudRent.Name = "nudRent";
            this.nudRent.Size = new System.Drawing.Size(100, 21);
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(15, 108);
            this.label4.Name = "label4";
            this.label4.Text = "起租日：";
            // 
            // dtpStart
            // 
            this.dtpStart.Format = System.Windows.Forms.DateTimePickerFormat.Short;
            this.dtpStart.Location = new System.Drawing.Point(95, 105);
            this.dtpStart.Name = "dtpStart";
            this.dtpStart.Size = new System.Drawing.Size(110, 21);
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(15, 138);
            this.label5.Name = "label5";
            this.label5.Text = "到期日：";
            // 
            // dtpEnd
            // 
            this.dtpEnd.Format = System.Windows.Forms.DateTimePickerFormat.Short;
            this.dtpEnd.Location = new System.Drawing.Point(95, 135);
            this.dtpEnd.Name = "dtpEnd";
            this.dtpEnd.Size = new System.Drawing.Size(110, 21);
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(15, 168);
            this.label6.Name = "label6";
            this.label6.Text = "每月收租日：";
            // 
            // nudChargeDay
            // 
            this.nudChargeDay.Location = new System.Drawing.Point(95, 165);
            this.nudChargeDay.Maximum = new decimal(31);
            this.nudChargeDay.Minimum = new decimal(1);
            this.nudChargeDay.Name = "nudChargeDay";
            this.nudChargeDay.Size = new System.Drawing.Size(50, 21);
            this.nudChargeDay.Value = new decimal(1);
            // 
            // btnSave
            // 
            this.btnSave.Location = new System.Drawing.Point(89, 205);
            this.btnSave.Name = "btnSave";
            this.btnSave.Size = new System.Drawing.Size(75, 23);
            this.btnSave.Text = "保存";
            this.btnSave.Click += new System.EventHandler(this.btnSave_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(170, 205);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.Text = "取消";
            // 
            // HasRentedHouseInfoForm
            // 
            this.AcceptButton = this.btnSave;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(265, 242);
            this.Controls.AddRange(new System.Windows.Forms.Control[] { this.label1, this.txtTenant, this.label2, this.txtTenantTel, this.label3, this.nudRent, this.label4, this.dtpStart, this.label5, this.dtpEnd, this.label6, this.nudChargeDay, this.btnSave, this.btnCancel });
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "HasRentedHouseInfoForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            ((System.ComponentModel.ISupportInitialize)(this.nudRent)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudChargeDay)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox txtTenant;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.TextBox txtTenantTel;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.NumericUpDown nudRent;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.DateTimePicker dtpStart;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.DateTimePicker dtpEnd;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.NumericUpDown nudChargeDay;
        private System.Windows.Forms.Button btnSave;
        private System.Windows.Forms.Button btnCancel;
    }

    /// <summary>
    /// 一条出租记录
    /// </summary>
    public class RentHouseInfo
    {
        /// <summary>
        /// Public fields, so XmlSerializer writes and reads them by these names, and the saved XML
        /// depends on them.
        /// </summary>
        public int HouseId;
        public string Tenant;
        public string TenantTel;
        public float Rent;
        public DateTime StartDate;
        public DateTime EndDate;
        /// <summary> 每月几号收租 </summary>
        public int ChargeDay;
    }
}
