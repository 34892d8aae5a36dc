/*
 * Lets the user add and delete schools of one type for the current city. The list is read through
 * SchoolManagerHelper and rebuilt after each successful add. _isSmall picks type 0 when true and
 * type 1 otherwise, and Initial switches it and reloads.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using HouseClientHelper.Common;
using HouseClient;
using HouseCommon;

namespace HouseClientHelper.Ui
{
    public partial class SchoolManager : BaseForm
    {
        public SchoolManager()
        {
            InitializeComponent();
            pbWaiting.Image = ResourceManager.GetImage("Images.Loading.gif");
            pnlWaiting.Visible = false;
            SchoolManagerHelper.SetInvokeContrl(this);
            // The first load uses the default of false for _isSmall, so type 1 schools show until
            // Initial is called.
            RefreshList();
        }

        private bool _isSmall = false;
        void UpdateCallback(bool isUpdate, string msg)
        {
            // UpdateSchool calls back before it returns, so the waiting panel shown by the add
            // click is hidden here on the same thread.
            pnlWaiting.Visible = false;
            if (isUpdate)
            {
                RefreshList();
            }
            else
            {
                ShowError(msg, button1);
            }
        }

        private void RefreshList()
        {
            listView1.Items.Clear();
            List<SchoolInfo> list = SchoolManagerHelper.GetSchoolList(_isSmall?0:1);

            foreach (SchoolInfo s in list)
            {
                ListViewItem item = new ListViewItem();
                item.Text = s.Name;
                // The Tag keeps the SchoolInfo so that delete can read its Id.
                item.Tag = s;
                listView1.Items.Add(item);
            }
        }
        public void Initial(bool isSmall)
        {
            _isSmall = isSmall;
            RefreshList();
        }

        private void button1_Click(object sender, EventArgs e)
        {
            if (textBox1.Text.Length > 0)
            {
                SchoolInfo info = new SchoolInfo();
                info.Name = textBox1.Text;
                int stp=_isSmall?0:1;
                info.SType = stp;
                info.City = HouseGlobal.CurrentUser.City;

                bool exists=false;
                // Duplicates are checked only among schools of the same type in the current city,
                // comparing names with CrawlHelper.EqualsString.
                List<SchoolInfo> list = SchoolManagerHelper.GetSchoolList(stp);
                foreach (SchoolInfo s in list)
                {
                    if (CrawlHelper.EqualsString( s.Name,info.Name))
                    {
                        exists = true;
                        break;
                    }
                }
                

                if (!exists)
                {
                    pnlWaiting.Visible=true;
                    SchoolManagerHelper.UpdateSchool(info, UpdateCallback);
                }
                else
                {
                    ShowError("学区["+textBox1.Text+"]已经存在了",button1);
                }
            }
            else
            {
                ShowError("学区不能为空",button1);
            }
        }

        private void button2_Click(object sender, EventArgs e)
        {
            if (listView1.SelectedItems.Count > 0)
            {
                ListViewItem selected = listView1.SelectedItems[0];
                SchoolInfo s = selected.Tag as SchoolInfo;
                if (s != null)
                {
                    // The row leaves the view before the file is updated, and the list is not
                    // reloaded afterwards.
                    listView1.Items.Remove(selected);
                    SchoolManagerHelper.Delete(s.Id);
                }
            }
        }
    }
}
