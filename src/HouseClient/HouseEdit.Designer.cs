namespace HouseClient
{
    partial class HouseEdit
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
            this.label1 = new System.Windows.Forms.Label();
            this.cbDataType = new System.Windows.Forms.ComboBox();
            this.label2 = new System.Windows.Forms.Label();
            this.cbSubType = new System.Windows.Forms.ComboBox();
            this.label3 = new System.Windows.Forms.Label();
            this.txtTitle = new System.Windows.Forms.TextBox();
            this.label4 = new System.Windows.Forms.Label();
            this.txtAreaName = new System.Windows.Forms.TextBox();
            this.label5 = new System.Windows.Forms.Label();
            this.txtAddress = new System.Windows.Forms.TextBox();
            this.label6 = new System.Windows.Forms.Label();
            this.nudBuildArea = new System.Windows.Forms.NumericUpDown();
            this.label7 = new System.Windows.Forms.Label();
            this.nudPrice = new System.Windows.Forms.NumericUpDown();
            this.label8 = new System.Windows.Forms.Label();
            this.nudRoom = new System.Windows.Forms.NumericUpDown();
            this.label9 = new System.Windows.Forms.Label();
            this.nudFloor = new System.Windows.Forms.NumericUpDown();
            this.label10 = new System.Windows.Forms.Label();
            this.cbFitment = new System.Windows.Forms.ComboBox();
            this.label11 = new System.Windows.Forms.Label();
            this.cbHouseOri = new System.Windows.Forms.ComboBox();
            this.label12 = new System.Windows.Forms.Label();
            this.txtCustomer = new System.Windows.Forms.TextBox();
            this.label13 = new System.Windows.Forms.Label();
            this.txtCustomerTel = new System.Windows.Forms.TextBox();
            this.label14 = new System.Windows.Forms.Label();
            this.txtContent = new System.Windows.Forms.TextBox();
            this.label20 = new System.Windows.Forms.Label();
            this.lbPriceUnit = new System.Windows.Forms.Label();
            this.label21 = new System.Windows.Forms.Label();
            this.nudHall = new System.Windows.Forms.NumericUpDown();
            this.label22 = new System.Windows.Forms.Label();
            this.nudToilet = new System.Windows.Forms.NumericUpDown();
            this.label23 = new System.Windows.Forms.Label();
            this.label24 = new System.Windows.Forms.Label();
            this.nudFloorNum = new System.Windows.Forms.NumericUpDown();
            this.label25 = new System.Windows.Forms.Label();
            this.btnSave = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.nudBuildArea)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudPrice)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudRoom)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudFloor)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudHall)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudToilet)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudFloorNum)).BeginInit();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(15, 18);
            this.label1.Name = "label1";
            this.label1.Text = "交易类型：";
            // 
            // cbDataType
            // 
            this.cbDataType.Location = new System.Drawing.Point(90, 15);
            this.cbDataType.Name = "cbDataType";
            this.cbDataType.Size = new System.Drawing.Size(100, 21);
            this.cbDataType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbDataType.SelectedIndexChanged += new System.EventHandler(this.cbDataType_SelectedIndexChanged);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(265, 18);
            this.label2.Name = "label2";
            this.label2.Text = "物业类型：";
            // 
            // cbSubType
            // 
            this.cbSubType.Location = new System.Drawing.Point(340, 15);
            this.cbSubType.Name = "cbSubType";
            this.cbSubType.Size = new System.Drawing.Size(100, 21);
            this.cbSubType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(15, 50);
            this.label3.Name = "label3";
            this.label3.Text = "标　　题：";
            // 
            // txtTitle
            // 
            this.txtTitle.Location = new System.Drawing.Point(90, 47);
            this.txtTitle.Name = "txtTitle";
            this.txtTitle.Size = new System.Drawing.Size(420, 21);
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(15, 82);
            this.label4.Name = "label4";
            this.label4.Text = "区　　域：";
            // 
            // txtAreaName
            // 
            this.txtAreaName.Location = new System.Drawing.Point(90, 79);
            this.txtAreaName.Name = "txtAreaName";
            this.txtAreaName.Size = new System.Drawing.Size(150, 21);
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(265, 82);
            this.label5.Name = "label5";
            this.label5.Text = "地　　址：";
            // 
            // txtAddress
            // 
            this.txtAddress.Location = new System.Drawing.Point(340, 79);
            this.txtAddress.Name = "txtAddress";
            this.txtAddress.Size = new System.Drawing.Size(150, 21);
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(15, 114);
            this.label6.Name = "label6";
            this.label6.Text = "建筑面积：";
            // 
            // nudBuildArea
            // 
            this.nudBuildArea.Location = new System.Drawing.Point(90, 111);
            this.nudBuildArea.Maximum = new decimal(100000);
            this.nudBuildArea.DecimalPlaces = 2;
            this.nudBuildArea.Name = "nudBuildArea";
            this.nudBuildArea.Size = new System.Drawing.Size(80, 21);
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Location = new System.Drawing.Point(265, 114);
            this.label7.Name = "label7";
            this.label7.Text = "价　　格：";
            // 
            // nudPrice
            // 
            this.nudPrice.Location = new System.Drawing.Point(340, 111);
            this.nudPrice.Maximum = new decimal(100000000);
            this.nudPrice.DecimalPlaces = 2;
            this.nudPrice.Name = "nudPrice";
            this.nudPrice.Size = new System.Drawing.Size(80, 21);
            // 
            // label8
            // 
            this.label8.AutoSize = true;
            this.label8.Location = new System.Drawing.Point(15, 146);
            this.label8.Name = "label8";
            this.label8.Text = "户　　型：";
            // 
            // nudRoom
            // 
            this.nudRoom.Location = new System.Drawing.Point(90, 143);
            this.nudRoom.Maximum = new decimal(99);
            this.nudRoom.DecimalPlaces = 0;
            this.nudRoom.Name = "nudRoom";
            this.nudRoom.Size = new System.Drawing.Size(40, 21);
            // 
            // label9
            // 
            this.label9.AutoSize = true;
            this.label9.Location = new System.Drawing.Point(265, 146);
            this.label9.Name = "label9";
            this.label9.Text = "所在楼层：";
            // 
            // nudFloor
            // 
            this.nudFloor.Location = new System.Drawing.Point(340, 143);
            this.nudFloor.Maximum = new decimal(200);
            this.nudFloor.DecimalPlaces = 0;
            this.nudFloor.Name = "nudFloor";
            this.nudFloor.Size = new System.Drawing.Size(50, 21);
            // 
            // label10
            // 
            this.label10.AutoSize = true;
            this.label10.Location = new System.Drawing.Point(15, 178);
            this.label10.Name = "label10";
            this.label10.Text = "装　　修：";
            // 
            // cbFitment
            // 
            this.cbFitment.Location = new System.Drawing.Point(90, 175);
            this.cbFitment.Name = "cbFitment";
            this.cbFitment.Size = new System.Drawing.Size(100, 21);
            // 
            // label11
            // 
            this.label11.AutoSize = true;
            this.label11.Location = new System.Drawing.Point(265, 178);
            this.label11.Name = "label11";
            this.label11.Text = "朝　　向：";
            // 
            // cbHouseOri
            // 
            this.cbHouseOri.Location = new System.Drawing.Point(340, 175);
            this.cbHouseOri.Name = "cbHouseOri";
            this.cbHouseOri.Size = new System.Drawing.Size(100, 21);
            // 
            // label12
            // 
            this.label12.AutoSize = true;
            this.label12.Location = new System.Drawing.Point(15, 210);
            this.label12.Name = "label12";
            this.label12.Text = "业主姓名：";
            // 
            // txtCustomer
            // 
            this.txtCustomer.Location = new System.Drawing.Point(90, 207);
            this.txtCustomer.Name = "txtCustomer";
            this.txtCustomer.Size = new System.Drawing.Size(150, 21);
            // 
            // label13
            // 
            this.label13.AutoSize = true;
            this.label13.Location = new System.Drawing.Point(265, 210);
            this.label13.Name = "label13";
            this.label13.Text = "业主电话：";
            // 
            // txtCustomerTel
            // 
            this.txtCustomerTel.Location = new System.Drawing.Point(340, 207);
            this.txtCustomerTel.Name = "txtCustomerTel";
            this.txtCustomerTel.Size = new System.Drawing.Size(150, 21);
            // 
            // label14
            // 
            this.label14.AutoSize = true;
            this.label14.Location = new System.Drawing.Point(15, 242);
            this.label14.Name = "label14";
            this.label14.Text = "房源描述：";
            // 
            // txtContent
            // 
            this.txtContent.Location = new System.Drawing.Point(90, 239);
            this.txtContent.Name = "txtContent";
            this.txtContent.Multiline = true;
            this.txtContent.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.txtContent.Size = new System.Drawing.Size(420, 150);
            // 
            // label20
            // 
            this.label20.AutoSize = true;
            this.label20.Location = new System.Drawing.Point(175, 114);
            this.label20.Name = "label20";
            this.label20.Text = "平米";
            // 
            // lbPriceUnit
            // 
            this.lbPriceUnit.AutoSize = true;
            this.lbPriceUnit.Location = new System.Drawing.Point(425, 114);
            this.lbPriceUnit.Name = "lbPriceUnit";
            this.lbPriceUnit.Text = "万元";
            // 
            // label21
            // 
            this.label21.AutoSize = true;
            this.label21.Location = new System.Drawing.Point(132, 146);
            this.label21.Name = "label21";
            this.label21.Text = "室";
            // 
            // nudHall
            // 
            this.nudHall.Location = new System.Drawing.Point(150, 143);
            this.nudHall.Maximum = new decimal(99);
            this.nudHall.DecimalPlaces = 0;
            this.nudHall.Name = "nudHall";
            this.nudHall.Size = new System.Drawing.Size(40, 21);
            // 
            // label22
            // 
            this.label22.AutoSize = true;
            this.label22.Location = new System.Drawing.Point(192, 146);
            this.label22.Name = "label22";
            this.label22.Text = "厅";
            // 
            // nudToilet
            // 
            this.nudToilet.Location = new System.Drawing.Point(210, 143);
            this.nudToilet.Maximum = new decimal(99);
            this.nudToilet.DecimalPlaces = 0;
            this.nudToilet.Name = "nudToilet";
            this.nudToilet.Size = new System.Drawing.Size(40, 21);
            // 
            // label23
            // 
            this.label23.AutoSize = true;
            this.label23.Location = new System.Drawing.Point(252, 146);
            this.label23.Name = "label23";
            this.label23.Text = "卫";
            // 
            // label24
            // 
            this.label24.AutoSize = true;
            this.label24.Location = new System.Drawing.Point(392, 146);
            this.label24.Name = "label24";
            this.label24.Text = "层，共";
            // 
            // nudFloorNum
            // 
            this.nudFloorNum.Location = new System.Drawing.Point(435, 143);
            this.nudFloorNum.Maximum = new decimal(200);
            this.nudFloorNum.DecimalPlaces = 0;
            this.nudFloorNum.Name = "nudFloorNum";
            this.nudFloorNum.Size = new System.Drawing.Size(50, 21);
            // 
            // label25
            // 
            this.label25.AutoSize = true;
            this.label25.Location = new System.Drawing.Point(487, 146);
            this.label25.Name = "label25";
            this.label25.Text = "层";
            // 
            // btnSave
            // 
            this.btnSave.Location = new System.Drawing.Point(370, 399);
            this.btnSave.Name = "btnSave";
            this.btnSave.Size = new System.Drawing.Size(75, 23);
            this.btnSave.Text = "保存";
            this.btnSave.Click += new System.EventHandler(this.btnSave_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.Location = new System.Drawing.Point(450, 399);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.Text = "取消";
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            // 
            // HouseEdit
            // 
            this.AcceptButton = this.btnSave;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(540, 437);
            this.Controls.AddRange(new System.Windows.Forms.Control[] {
            this.label1,
            this.cbDataType,
            this.label2,
            this.cbSubType,
            this.label3,
            this.txtTitle,
            this.label4,
            this.txtAreaName,
            this.label5,
            this.txtAddress,
            this.label6,
            this.nudBuildArea,
            this.label7,
            this.nudPrice,
            this.label8,
            this.nudRoom,
            this.label9,
            this.nudFloor,
            this.label10,
            this.cbFitment,
            this.label11,
            this.cbHouseOri,
            this.label12,
            this.txtCustomer,
            this.label13,
            this.txtCustomerTel,
            this.label14,
            this.txtContent,
            this.label20,
            this.lbPriceUnit,
            this.label21,
            this.nudHall,
            this.label22,
            this.nudToilet,
            this.label23,
            this.label24,
            this.nudFloorNum,
            this.label25,
            this.btnSave,
            this.btnCancel});
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "HouseEdit";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "房源";
            this.Load += new System.EventHandler(this.HouseEdit_Load);
            ((System.ComponentModel.ISupportInitialize)(this.nudBuildArea)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudPrice)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudRoom)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudFloor)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudHall)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudToilet)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudFloorNum)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.ComboBox cbDataType;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.ComboBox cbSubType;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.TextBox txtTitle;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.TextBox txtAreaName;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.TextBox txtAddress;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.NumericUpDown nudBuildArea;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.NumericUpDown nudPrice;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.NumericUpDown nudRoom;
        private System.Windows.Forms.Label label9;
        private System.Windows.Forms.NumericUpDown nudFloor;
        private System.Windows.Forms.Label label10;
        private System.Windows.Forms.ComboBox cbFitment;
        private System.Windows.Forms.Label label11;
        private System.Windows.Forms.ComboBox cbHouseOri;
        private System.Windows.Forms.Label label12;
        private System.Windows.Forms.TextBox txtCustomer;
        private System.Windows.Forms.Label label13;
        private System.Windows.Forms.TextBox txtCustomerTel;
        private System.Windows.Forms.Label label14;
        private System.Windows.Forms.TextBox txtContent;
        private System.Windows.Forms.Label label20;
        private System.Windows.Forms.Label lbPriceUnit;
        private System.Windows.Forms.Label label21;
        private System.Windows.Forms.NumericUpDown nudHall;
        private System.Windows.Forms.Label label22;
        private System.Windows.Forms.NumericUpDown nudToilet;
        private System.Windows.Forms.Label label23;
        private System.Windows.Forms.Label label24;
        private System.Windows.Forms.NumericUpDown nudFloorNum;
        private System.Windows.Forms.Label label25;
        private System.Windows.Forms.Button btnSave;
        private System.Windows.Forms.Button btnCancel;
    }
}
