/*
 * An add-or-edit dialog for one listing. BindHouseData, if called before the form shows, marks an
 * existing HouseData for editing. Otherwise the Load handler creates a new one using the DataType
 * set beforehand. Load copies the object into the controls, and the save click copies the controls
 * back into that same object. Net-mode users save through CouldHelper asynchronously; everyone
 * else saves through HouseDbHelper. In either case CloseSaved sets DialogResult.OK. The caller
 * then reads IsSave, CurrentData and DataType, and compares DataType with OldDataType to see
 * whether the listing moved between sale and rent.
 */
using System;
using System.Windows.Forms;
using HouseClient.CouldAres;
using HouseCommon;

namespace HouseClient
{
    /// <summary>
    /// 新增或修改一条房源。保存时写入本地库（HouseDbHelper），云端模式下存到云端（CouldHelper），IsSave 为 true，CurrentData 是保存的房源
    /// </summary>
    public partial class HouseEdit : BaseForm
    {
        /// <summary>
        /// Defaults to Sell, so a new listing opened without setting DataType becomes a sale
        /// listing.
        /// </summary>
        private HouseDataType _dataType = HouseDataType.Sell;

        public HouseEdit()
        {
            InitializeComponent();
            // The item order must match HouseDataType, because SelectedIndex and the enum value
            // are cast into each other in Load and in btnSave_Click.
            this.cbDataType.Items.AddRange(new object[] { "出售", "出租" });
            // These eight items are indexed by HouseDataSubType value. Index 4, 5 or 7 is cast to
            // a value that has no named member.
            this.cbSubType.Items.AddRange(new object[] { "住宅", "别墅", "商铺", "写字楼", "厂房", "仓库", "土地", "车位" });
            // Fitment and orientation are stored and restored by Text, not by index, so their
            // order can change freely and free text is accepted.
            this.cbFitment.Items.AddRange(new object[] { "毛坯", "简装修", "中等装修", "精装修", "豪华装修" });
            this.cbHouseOri.Items.AddRange(new object[] { "东", "南", "西", "北", "东南", "东北", "西南", "西北", "南北", "东西" });
        }

        /// <summary> 房源的交易类型（新增时由主窗口按当前选项卡设置） </summary>
        public HouseDataType DataType
        {
            get { return _dataType; }
            set { _dataType = value; }
        }

        /// <summary> 编辑的房源 </summary>
        public HouseData CurrentData { get; private set; }

        /// <summary> 是否保存了 </summary>
        public bool IsSave { get; private set; }

        /// <summary> 编辑前的交易类型（改了出售/出租时主窗口把房源移到另一个列表） </summary>
        public HouseDataType OldDataType { get; private set; }

        /// <summary>
        /// 编辑已有的房源
        /// </summary>
        public void BindHouseData(HouseData data)
        {
            // Must run before the form loads, because Load only creates a new HouseData when
            // CurrentData is still null.
            this.CurrentData = data;
            this.DataType = data.DataType;
            // Captures the type before editing, so a sale-to-rent switch can be detected after
            // saving.
            this.OldDataType = data.DataType;
        }

        private void HouseEdit_Load(object sender, EventArgs e)
        {
            if (this.CurrentData == null)
            {
                this.CurrentData = new HouseData();
                this.CurrentData.DataType = this.DataType;
                this.OldDataType = this.DataType;
            }
            HouseData data = this.CurrentData;
            this.cbDataType.SelectedIndex = (int)this.DataType;
            int subType = (int)data.SubType;
            // The list has eight items, so a stored subtype of 8 or more (for example Buying = 8)
            // shows as index 0, and saving then writes 0 back.
            this.cbSubType.SelectedIndex = subType < this.cbSubType.Items.Count ? subType : 0;
            this.txtTitle.Text = data.Title;
            this.txtAreaName.Text = data.AreaName;
            this.txtAddress.Text = data.Address;
            // NumericUpDown.Value throws when given a number outside Minimum..Maximum, so every
            // stored number is clamped first.
            this.nudBuildArea.Value = ToDecimal(data.BuildArea, this.nudBuildArea);
            this.nudPrice.Value = ToDecimal(data.Price, this.nudPrice);
            this.nudRoom.Value = ToDecimal(data.HouseType.RoomCount, this.nudRoom);
            this.nudHall.Value = ToDecimal(data.HouseType.OfficeCount, this.nudHall);
            this.nudToilet.Value = ToDecimal(data.HouseType.ToiletCount, this.nudToilet);
            this.nudFloor.Value = ToDecimal(data.HouseFloor.ProFloor, this.nudFloor);
            this.nudFloorNum.Value = ToDecimal(data.HouseFloor.FloorNum, this.nudFloorNum);
            this.cbFitment.Text = data.FitmentType;
            this.cbHouseOri.Text = data.HouseOri;
            this.txtContent.Text = data.Content;
            this.txtCustomer.Text = data.CustomerData.Customer;
            this.txtCustomerTel.Text = data.CustomerData.CustomerTel;
        }

        private static decimal ToDecimal(float value, NumericUpDown nud)
        {
            // Clamps into the control's range. For example, 250 with Maximum 100 gives 100, and -3
            // with Minimum 0 gives 0.
            return Math.Max(nud.Minimum, Math.Min(nud.Maximum, (decimal)value));
        }

        /// <summary>
        /// 框里显示的数：Mono 的 NumericUpDown 不把载入后第一次键入的文字算作 Value
        /// </summary>
        internal static decimal Typed(NumericUpDown nud)
        {
            decimal value;
            // Prefers the visible text. If Text is "85.5" while Value still holds its old number,
            // this returns 85.5 clamped. Text that doesn't parse falls back to Value.
            return decimal.TryParse(nud.Text, out value) ? ToDecimal((float)value, nud) : nud.Value;
        }

        private void cbDataType_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Rent shows the price per month in yuan; any other index shows it in units of ten
            // thousand yuan.
            this.lbPriceUnit.Text = this.cbDataType.SelectedIndex == (int)HouseDataType.Rent ? "元/月" : "万元";
        }

        private void btnSave_Click(object sender, EventArgs e)
        {
            // The title is the only required field; every other field may be left blank or zero.
            if (this.txtTitle.Text.Trim().Length == 0)
            {
                ShowError("标题不能为空", this.txtTitle);
                return;
            }
            // Writes into the same object the caller passed in, so the caller's instance changes
            // even if the cloud save later fails.
            HouseData data = this.CurrentData;
            data.DataType = (HouseDataType)this.cbDataType.SelectedIndex;
            data.SubType = (HouseDataSubType)this.cbSubType.SelectedIndex;
            data.Title = this.txtTitle.Text.Trim();
            data.AreaName = this.txtAreaName.Text.Trim();
            data.Address = this.txtAddress.Text.Trim();
            data.BuildArea = (float)Typed(this.nudBuildArea);
            data.Price = (float)Typed(this.nudPrice);
            // The (int) casts truncate toward zero, so a typed 2.7 rooms is saved as 2.
            data.HouseType.RoomCount = (int)Typed(this.nudRoom);
            data.HouseType.OfficeCount = (int)Typed(this.nudHall);
            data.HouseType.ToiletCount = (int)Typed(this.nudToilet);
            data.HouseFloor.ProFloor = (int)Typed(this.nudFloor);
            data.HouseFloor.FloorNum = (int)Typed(this.nudFloorNum);
            data.FitmentType = this.cbFitment.Text.Trim();
            data.HouseOri = this.cbHouseOri.Text.Trim();
            // The description alone is not trimmed, so its leading and trailing spaces and line
            // breaks are kept.
            data.Content = this.txtContent.Text;
            data.CustomerData.Customer = this.txtCustomer.Text.Trim();
            data.CustomerData.CustomerTel = this.txtCustomerTel.Text.Trim();
            // The customer's house address always mirrors the listing address.
            data.CustomerData.HouseAddress = data.Address;
            data.UserId = HouseGlobal.CurrentUser.UserId;
            // DateTime.MinValue marks a listing that was never saved, so the creation time is set
            // once and kept on later edits.
            if (data.CreateTime == DateTime.MinValue)
            {
                data.CreateTime = DateTime.Now;
            }
            data.UpdateTime = DateTime.Now;
            if (HouseGlobal.CurrentUser.SaveModel == HouseSaveMode.Net)
            {
                // 云端模式下房源只存到云端（CouldHelper 在本机留一份），存好后才关闭
                this.btnSave.Enabled = false;
                CouldHelper.SaveHouseData(data, (ok, result) =>
                {
                    this.btnSave.Enabled = true;
                    if (!ok)
                    {
                        // On failure the dialog stays open with its entered values and the button
                        // re-enabled, so the user can retry.
                        ShowError("保存失败", this.txtTitle);
                        return;
                    }
                    CloseSaved(data);
                });
                // Returns so the local HouseDbHelper save below runs only in non-Net mode.
                return;
            }
            HouseDbHelper.SaveHouseData(data);
            CloseSaved(data);
        }

        /// <summary>
        /// 房源存好后关闭窗口，IsSave 和 DataType 告诉调用方存了哪类房源
        /// </summary>
        private void CloseSaved(HouseData data)
        {
            // Takes the saved type from the data, so the caller sees the type chosen in cbDataType
            // and not the one the form opened with.
            this.DataType = data.DataType;
            this.IsSave = true;
            // Setting DialogResult on a modal form closes it.
            this.DialogResult = DialogResult.OK;
        }
    }
}
