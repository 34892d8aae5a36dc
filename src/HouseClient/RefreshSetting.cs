/*
 * Edits the daily refresh times in a dialog and keeps them as XML in the user folder. The
 * constructor fills the list from Load; Add and Delete change only the list box. Save rebuilds the
 * hour-to-minutes map from the list text, writes it and exposes it as Result. Load and Save are
 * static, so other code can use the same file without the dialog.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using System.Xml.Serialization;
using HouseCommon;

namespace HouseClient
{
    /// <summary>
    /// 定时刷新的时间点。Result 以小时为键、该小时里的各分钟为值（主窗口转成 PostEnableSiteManage.RefreshTimes）；
    /// 保存时也写入用户目录的 refreshsetting.xml，下次打开时读回
    /// </summary>
    public class RefreshSetting : BaseForm
    {
        public const string FileName = "refreshsetting.xml";

        public RefreshSetting()
        {
            InitializeComponent();
            // Shows times saved earlier; Load gives an empty map when there are none.
            foreach (KeyValuePair<int, List<int>> item in Load())
            {
                foreach (int minute in item.Value)
                {
                    AddTime(item.Key, minute);
                }
            }
        }

        /// <summary> 是否保存了 </summary>
        public bool IsSave { get; private set; }

        /// <summary> 小时 → 分钟 </summary>
        public Dictionary<int, List<int>> Result { get; private set; } = new Dictionary<int, List<int>>();

        private static string SettingFile
        {
            get { return Path.Combine(CityManager.UserPath, FileName); }
        }

        /// <summary>
        /// 读回上次保存的刷新时间；没有时为空
        /// </summary>
        public static Dictionary<int, List<int>> Load()
        {
            Dictionary<int, List<int>> result = new Dictionary<int, List<int>>();
            if (File.Exists(SettingFile))
            {
                try
                {
                    using (FileStream stream = File.OpenRead(SettingFile))
                    {
                        // Entries are grouped by hour in file order. A malformed file makes
                        // Deserialize throw; the error is logged and the map comes back empty.
                        foreach (RefreshTime time in (List<RefreshTime>)new XmlSerializer(typeof(List<RefreshTime>)).Deserialize(stream))
                        {
                            if (!result.ContainsKey(time.Hour))
                            {
                                result[time.Hour] = new List<int>();
                            }
                            result[time.Hour].Add(time.Minute);
                        }
                    }
                }
                catch (Exception ex)
                {
                    LogManager.Error("RefreshSetting.Load", ex);
                }
            }
            return result;
        }

        /// <summary>
        /// 保存刷新时间
        /// </summary>
        public static void Save(Dictionary<int, List<int>> result)
        {
            // Flattens the map to one RefreshTime per minute: {8: [0, 30]} becomes (8,0) and
            // (8,30). File.Create replaces any earlier file, and errors are not caught here.
            List<RefreshTime> list = new List<RefreshTime>();
            foreach (KeyValuePair<int, List<int>> item in result)
            {
                foreach (int minute in item.Value)
                {
                    list.Add(new RefreshTime { Hour = item.Key, Minute = minute });
                }
            }
            using (FileStream stream = File.Create(SettingFile))
            {
                new XmlSerializer(typeof(List<RefreshTime>)).Serialize(stream, list);
            }
        }

        private void AddTime(int hour, int minute)
        {
            // Zero-padded text such as "08:05" for 8 and 5. The padding makes the sorted list box
            // order follow time order, and btnSave_Click reads the values back from fixed
            // positions. Equal text is not added twice.
            string text = string.Format("{0:00}:{1:00}", hour, minute);
            if (!this.lbTimes.Items.Contains(text))
            {
                this.lbTimes.Items.Add(text);
            }
        }

        private void btnAdd_Click(object sender, EventArgs e)
        {
            AddTime(this.dtpTime.Value.Hour, this.dtpTime.Value.Minute);
        }

        private void btnDelete_Click(object sender, EventArgs e)
        {
            if (this.lbTimes.SelectedIndex >= 0)
            {
                this.lbTimes.Items.RemoveAt(this.lbTimes.SelectedIndex);
            }
        }

        private void btnSave_Click(object sender, EventArgs e)
        {
            Dictionary<int, List<int>> result = new Dictionary<int, List<int>>();
            foreach (string text in this.lbTimes.Items)
            {
                // Characters 0–1 of the AddTime text are the hour and 3–4 are the minute.
                int hour = int.Parse(text.Substring(0, 2));
                if (!result.ContainsKey(hour))
                {
                    result[hour] = new List<int>();
                }
                result[hour].Add(int.Parse(text.Substring(3, 2)));
            }
            // Saved before Result and IsSave are set. Cancel closes the dialog without saving and
            // leaves Result as the empty map it started with.
            Save(result);
            this.Result = result;
            this.IsSave = true;
            this.DialogResult = DialogResult.OK;
        }

        #region 窗体设计器生成的代码

        private void InitializeComponent()
        {
            this.label1 = new System.Windows.Forms.Label();
            this.dtpTime = new System.Windows.Forms.DateTimePicker();
            this.btnAdd = new System.Windows.Forms.Button();
            this.lbTimes = new System.Windows.Forms.ListBox();
            this.btnDelete = new System.Windows.Forms.Button();
            this.btnSave = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(15, 18);
            this.label1.Name = "label1";
            this.label1.Text = "刷新时间：";
            // 
            // dtpTime
            // 
            this.dtpTime.CustomFormat = "HH:mm";
            this.dtpTime.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.dtpTime.Location = new System.Drawing.Point(90, 15);
            this.dtpTime.Name = "dtpTime";
            this.dtpTime.ShowUpDown = true;
            this.dtpTime.Size = new System.Drawing.Size(80, 21);
            // 
            // btnAdd
            // 
            this.btnAdd.Location = new System.Drawing.Point(180, 14);
            this.btnAdd.Name = "btnAdd";
            this.btnAdd.Size = new System.Drawing.Size(75, 23);
            this.btnAdd.Text = "添加";
            this.btnAdd.Click += new System.EventHandler(this.btnAdd_Click);
            // 
            // lbTimes
            // 
            this.lbTimes.Location = new System.Drawing.Point(90, 45);
            this.lbTimes.Name = "lbTimes";
            this.lbTimes.Size = new System.Drawing.Size(80, 160);
            this.lbTimes.Sorted = true;
            // 
            // btnDelete
            // 
            this.btnDelete.Location = new System.Drawing.Point(180, 45);
            this.btnDelete.Name = "btnDelete";
            this.btnDelete.Size = new System.Drawing.Size(75, 23);
            this.btnDelete.Text = "删除";
            this.btnDelete.Click += new System.EventHandler(this.btnDelete_Click);
            // 
            // btnSave
            // 
            this.btnSave.Location = new System.Drawing.Point(100, 220);
            this.btnSave.Name = "btnSave";
            this.btnSave.Size = new System.Drawing.Size(75, 23);
            this.btnSave.Text = "保存";
            this.btnSave.Click += new System.EventHandler(this.btnSave_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(180, 220);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.Text = "取消";
            // 
            // RefreshSetting
            // 
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(275, 256);
            this.Controls.AddRange(new System.Windows.Forms.Control[] { this.label1, this.dtpTime, this.btnAdd, this.lbTimes, this.btnDelete, this.btnSave, this.btnCancel });
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "RefreshSetting";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "定时刷新设置";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.DateTimePicker dtpTime;
        private System.Windows.Forms.Button btnAdd;
        private System.Windows.Forms.ListBox lbTimes;
        private System.Windows.Forms.Button btnDelete;
        private System.Windows.Forms.Button btnSave;
        private System.Windows.Forms.Button btnCancel;
    }

    /// <summary>
    /// With XmlAttribute, each pair is stored as one element carrying Hour and Minute attributes.
    /// </summary>
    public class RefreshTime
    {
        [XmlAttribute]
        public int Hour;
        [XmlAttribute]
        public int Minute;
    }
}
