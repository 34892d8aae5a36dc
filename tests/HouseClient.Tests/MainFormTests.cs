using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Forms;
using HouseCommon;
using Melrovik.Client.Controls;
using Xunit;

namespace HouseClient.Tests
{
    /// <summary>
    /// The main window's house list: houses in the local database show in the sell list, a search
    /// narrows them and the pager moves through the pages.
    /// </summary>
    public class MainFormTests
    {
        private static T Field<T>(MainForm form, string name)
        {
            return (T)typeof(MainForm).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
        }

        private static void Search(MainForm form)
        {
            typeof(MainForm).GetMethod("btnSearch_Click", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, new object[] { null, EventArgs.Empty });
        }

        [Fact]
        public void SellListShowsSearchesAndPagesTheLocalHouses()
        {
            int userId = new Random().Next(1000000, int.MaxValue);
            HouseGlobal.CurrentUser = new HouseUser { UserId = userId, UserName = "main" + userId, Password = "p", City = "Hangzhou", SaveModel = HouseSaveMode.Local, RegisterTime = DateTime.Now };
            // No rented-house reminders: MainForm's reminder would wait for the window after the test has closed it.
            StringResource.ServerHost = CompanyServerFixture.NothingListens();
            using (MainForm form = new MainForm())
            {
                int houses = HouseDbHelper.PageSize + 2;
                for (int i = 0; i < houses; i++)
                {
                    HouseData data = new HouseData { UserId = userId, Title = (i == 0 ? "西湖花园" : "滨江小区") + " " + i, CommName = i == 0 ? "西湖花园" : "滨江小区", AreaName = "西湖", Price = 100 + i, BuildArea = 80 };
                    HouseDbHelper.SaveHouseData(data);
                }
                DevDataGridView grid = Field<DevDataGridView>(form, "dataGrid");
                Pager pager = Field<Pager>(form, "pgSell");

                Search(form);
                Assert.Equal(HouseDbHelper.PageSize, grid.Rows.Count);
                // The query's order (newest first) is the grid's order.
                Assert.Equal("滨江小区 " + (houses - 1), Assert.IsType<HouseData>(grid.Rows[0].Tag).Title);

                pager.PageIndex = 2;
                Search(form);
                Assert.Equal(2, grid.Rows.Count);

                pager.PageIndex = 1;
                Field<TextBox>(form, "txtAreaName").Text = "西湖花园";
                Search(form);
                Assert.Equal(1, grid.Rows.Count);
                Assert.Equal("西湖花园 0", Assert.IsType<HouseData>(grid.Rows[0].Tag).Title);
                // The range fields start the search too.
                Field<NumericTextBox>(form, "txtStartPrice").Text = "101";
                Assert.Equal(0, grid.Rows.Count);
            }
        }

        [Fact]
        public void CurSelectListTakesARowThatTheProgramTickedDuringTheEdit()
        {
            int userId = new Random().Next(1000000, int.MaxValue);
            HouseGlobal.CurrentUser = new HouseUser { UserId = userId, UserName = "main" + userId, Password = "p", City = "Hangzhou", SaveModel = HouseSaveMode.Local, RegisterTime = DateTime.Now };
            StringResource.ServerHost = CompanyServerFixture.NothingListens();
            using (MainForm form = new MainForm())
            {
                HouseData data = new HouseData { UserId = userId, Title = "西湖花园", CommName = "西湖花园", AreaName = "西湖", Price = 100, BuildArea = 80 };
                HouseDbHelper.SaveHouseData(data);
                DevDataGridView grid = Field<DevDataGridView>(form, "dataGrid");
                Search(form);
                // The grid edits its current cell on enter; then the program ticks that row, as for a house just saved.
                grid.CurrentCell = grid.Rows[0].Cells[0];
                grid.BeginEdit(false);
                grid.Rows[0].Cells[0].Value = true;

                object list = typeof(MainForm).GetProperty("CurSelectList", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
                Assert.Equal(data.DbId, Assert.Single((List<HouseData>)list).DbId);
            }
        }
    }
}
