/*
 * Builds MainForm for a new local-mode user and drives it by reflection, calling btnSearch_Click,
 * MenuClicked, the grid handlers and the reminder timer callback directly. Houses are saved
 * straight into the database with HouseDbHelper, and the grid, pager and context menu are read
 * back to see what the window shows. Timers on the message loop close the editor that a handler
 * opens. CloudTests.WaitFor waits for logins and posting that finish later. The last tests
 * register post classes under site keys in CreateManager.PostClasses and reset the shared posting
 * managers before and after.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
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
        /// <summary>
        /// Reads a private instance field of the form by name and casts it to the expected control
        /// type.
        /// </summary>
        private static T Field<T>(MainForm form, string name)
        {
            return (T)typeof(MainForm).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
        }

        /// <summary>
        /// Takes the same path as pressing the search button, with a null sender.
        /// </summary>
        private static void Search(MainForm form)
        {
            typeof(MainForm).GetMethod("btnSearch_Click", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, new object[] { null, EventArgs.Empty });
        }

        /// <summary>A new local-mode user of its own; no rented-house reminders: MainForm's reminder would wait for the
        /// window after the test has closed it.</summary>
        private static int NewLocalUser()
        {
            // Each call makes its own Random, and the id range matches the one DatabaseTests uses.
            int userId = new Random().Next(1000000, int.MaxValue);
            HouseGlobal.CurrentUser = new HouseUser { UserId = userId, UserName = "main" + userId, Password = "p", City = "Hangzhou", SaveModel = HouseSaveMode.Local, RegisterTime = DateTime.Now };
            // Any server call the window makes at start goes to a port where nothing listens, not
            // to the fixture's server.
            StringResource.ServerHost = CompanyServerFixture.NothingListens();
            return userId;
        }

        [Fact]
        public void SellListShowsSearchesAndPagesTheLocalHouses()
        {
            int userId = NewLocalUser();
            using (MainForm form = new MainForm())
            {
                // Two more houses than a page holds: with a PageSize of 20, 22 houses give a full
                // first page and 2 on the second.
                int houses = HouseDbHelper.PageSize + 2;
                for (int i = 0; i < houses; i++)
                {
                    // Only house 0 is 西湖花园, and prices are 100 + i, so house 0 alone costs 100.
                    HouseData data = new HouseData { UserId = userId, Title = (i == 0 ? "西湖花园" : "滨江小区") + " " + i, CommName = i == 0 ? "西湖花园" : "滨江小区", AreaName = "西湖", Price = 100 + i, BuildArea = 80 };
                    HouseDbHelper.SaveHouseData(data);
                }
                DevDataGridView grid = Field<DevDataGridView>(form, "dataGrid");
                Pager pager = Field<Pager>(form, "pgSell");

                Search(form);
                Assert.Equal(HouseDbHelper.PageSize, grid.Rows.Count);
                // The query's order (newest first) is the grid's order.
                Assert.Equal("滨江小区 " + (houses - 1), Assert.IsType<HouseData>(grid.Rows[0].Tag).Title);

                // Search reads the page from the pager, so the index is set before the call.
                pager.PageIndex = 2;
                Search(form);
                Assert.Equal(2, grid.Rows.Count);

                pager.PageIndex = 1;
                // Every house has AreaName 西湖, which does not contain the longer text, so the
                // match comes through the title or community name of house 0.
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
        public void ARowThatTheProgramTickedDuringTheEditStaysTicked()
        {
            int userId = NewLocalUser();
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
                // The user clicks another cell: the box's edit ends.
                grid.CurrentCell = grid.Rows[0].Cells[1];
                // The tick set during the edit survives the end of the edit.
                Assert.True((bool)grid.Rows[0].Cells[0].Value);

                // CurSelectList holds the houses whose rows are ticked, here only the one saved.
                object list = typeof(MainForm).GetProperty("CurSelectList", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
                Assert.Equal(data.DbId, Assert.Single((List<HouseData>)list).DbId);
            }
        }

        /// <summary>
        /// Calls a private grid handler of the form with the grid as sender, as the grid's own
        /// event would.
        /// </summary>
        private static void Raise(MainForm form, string handler, DataGridView grid, EventArgs e)
        {
            typeof(MainForm).GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, new object[] { grid, e });
        }

        // Clicks on a row's header (column -1, as the grid reports them) act on that row: a right-click opens the row's
        // menu, a double-click its editor.
        [Fact]
        public void ClicksOnARowHeaderActOnThatRow()
        {
            int userId = NewLocalUser();
            using (MainForm form = new MainForm())
            using (Timer closer = new Timer { Interval = 200 })
            {
                HouseDbHelper.SaveHouseData(new HouseData { UserId = userId, Title = "行头花园", CommName = "行头花园", AreaName = "西湖", Price = 100, BuildArea = 80 });
                DevDataGridView grid = Field<DevDataGridView>(form, "dataGrid");
                Search(form);
                // The header click comes first and the right button's release follows, in the
                // order a real mouse gives.
                Raise(form, "dataGrid_CellClick", grid, new DataGridViewCellEventArgs(-1, 0));
                Raise(form, "dataGrid_CellMouseUp", grid, new DataGridViewCellMouseEventArgs(-1, 0, 0, 0, new MouseEventArgs(MouseButtons.Right, 1, 0, 0, 0)));
                ContextMenuStrip menu = Field<ContextMenuStrip>(form, "cmGrid");
                Assert.True(menu.Visible);
                // The menu is closed so it does not stay open during the double-click.
                menu.Close();
                HouseEdit editor = null;
                // The editor opens as a modal window, so Raise returns only after this timer has
                // closed the editor and recorded it.
                closer.Tick += (s, e) => Application.OpenForms.OfType<HouseEdit>().ToList().ForEach(f => { editor = f; f.Close(); });
                closer.Start();
                Raise(form, "dataGrid_CellDoubleClick", grid, new DataGridViewCellEventArgs(-1, 0));
                Assert.Equal("行头花园", editor.CurrentData.Title);
            }
        }

        [Fact]
        public void ClosingTheMainWindowEndsTheProgramWhereLogoutBringsTheLoginBack()
        {
            NewLocalUser();
            using (ClientLoginForm login = new ClientLoginForm())
            {
                // With LoginForm set, a logout shows the login window again.
                using (MainForm form = new MainForm { LoginForm = login })
                {
                    form.Show();
                    typeof(MainForm).GetMethod("MenuClicked", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, new object[] { new HouseMenuItem { Key = "UserUnRegister" } });
                    Assert.True(login.Visible);
                    Assert.False(login.IsDisposed);
                }
                // Hidden again so the second window starts from the same state.
                login.Visible = false;
                using (MainForm form = new MainForm { LoginForm = login })
                {
                    form.Show();
                    form.Close();
                    // Closing the main window without a logout disposes the login form.
                    Assert.True(login.IsDisposed);
                }
            }
        }

        /// <summary>A site whose login asks for a captcha and takes "good".</summary>
        public class CaptchaLoginPost : HousePostBase
        {
            public CaptchaLoginPost() : base(Encoding.UTF8) { }

            /// <summary>
            /// Asks for a code with the given prompt, and the login succeeds only when the code
            /// entered is "good".
            /// </summary>
            protected override void LoginProc() => AutoYzmEx("请输入登录验证码", code => LoginCallback(code == "good", string.Empty));

            protected override void PostHouseData() { }
        }

        // LoginWebSite before the post window was ever opened: the main window asks for the captcha, and the login
        // is the engine's own session for that account, which the import then uses.
        [Fact]
        public void ALoginWebSiteCaptchaIsAskedInAWindowAndTheLoginIsKeptForTheImport()
        {
            HousePostBaseManager.CreateManager.PostClasses["b19captcha"] = typeof(CaptchaLoginPost).AssemblyQualifiedName;
            HouseGlobal.CurrentUser = new HouseUser { UserId = 19, UserName = "main19", Password = "p", City = "杭州", SaveModel = HouseSaveMode.Local, RegisterTime = DateTime.Now };
            StringResource.ServerHost = CompanyServerFixture.NothingListens();
            // The manager and its captcha handler are cleared, so only what this MainForm sets up
            // answers the captcha.
            PostHouseDataManager.Instance.Clear();
            PostHouseDataManager.Instance.InputImageCodeHandler = null;
            using (MainForm form = new MainForm())
            {
                // Reading Handle creates the window's handle although the form is never shown.
                IntPtr handle = form.Handle;
                string result = null;
                AutoLoginForm.Login(new SiteUserInfo { SiteName = "b19captcha", UserName = "u" }, (ok, msg) => result = ok + msg);
                // Each pass fills in and confirms any visible captcha window, and the wait ends
                // once the login callback has set result.
                CloudTests.WaitFor(() =>
                {
                    InputImageCode captcha = Application.OpenForms.OfType<InputImageCode>().FirstOrDefault(f => f.Visible);
                    if (captcha != null)
                    {
                        captcha.Controls.Find("txtCode", true)[0].Text = "good";
                        ((Button)captcha.Controls.Find("btnOk", true)[0]).PerformClick();
                    }
                    return result != null;
                });
                // The message is empty, so a successful login gives exactly "True".
                Assert.Equal("True", result);
                Assert.True(PostHouseDataManager.GetCurrentProxyStateProc("b19captcha"));
            }
        }

        // A saved refresh time, loaded when the main window starts, refreshes the posted houses through the engine
        // when it comes, each on the site and account it was posted with; a site whose service ended is left out.
        [Fact]
        public void ASavedRefreshTimeRefreshesThePostedHousesOnSitesInService()
        {
            HousePostBaseManager.CreateManager.PostClasses["b19paid"] = typeof(PostingEngineTests.FakePost).AssemblyQualifiedName;
            HouseGlobal.CurrentUser = new HouseUser { UserId = 19, UserName = "main19", Password = "p", City = "杭州", SaveModel = HouseSaveMode.Local, RegisterTime = DateTime.Now };
            StringResource.ServerHost = CompanyServerFixture.NothingListens();
            PostHouseDataManager.Instance.Clear();
            // Cleared so that the times are loaded from the saved file when MainForm starts.
            PostEnableSiteManage.Instance.RefreshTimes = null;
            DateTime now = DateTime.Now;
            // Groups the two minutes by hour: at 9:59 this saves {9: [59], 10: [0]}, and at 14:20
            // it saves {14: [20, 21]}.
            RefreshSetting.Save(new[] { now, now.AddMinutes(1) }.GroupBy(t => t.Hour).ToDictionary(g => g.Key, g => g.Select(t => t.Minute).ToList()));
            // Ticks make the title unique for each run.
            HouseData house = new HouseData { UserId = 19, Title = "定时刷新" + now.Ticks };
            try
            {
                using (MainForm form = new MainForm())
                {
                    IntPtr handle = form.Handle;
                    // paid is free to use, while ended's service stopped a day ago.
                    PostWebSite paid = new PostWebSite { SiteId = 9101, SiteKeyName = "b19paid", SiteName = "b19paid", Free = true, Users = new List<PostWebSiteUser> { new PostWebSiteUser { Id = 1, UserName = "u" } } };
                    PostWebSite ended = new PostWebSite { SiteId = 9102, SiteKeyName = "b19ended", SiteName = "b19ended", ServiceEndTime = now.AddDays(-1), Users = new List<PostWebSiteUser> { new PostWebSiteUser { Id = 2, UserName = "u" } } };
                    PostWebSiteManager.Instance.WebSiteList.AddRange(new[] { paid, ended });
                    HouseDbHelper.SaveHouseData(house);
                    // Each site gets a post record for the same house, with its own remote id.
                    HouseDbHelper.UpdatePost(house.DbId, paid.SiteId, house.Title, "http://site/1", "r1", "u", now, false);
                    HouseDbHelper.UpdatePost(house.DbId, ended.SiteId, house.Title, "http://site/2", "r2", "u", now, false);
                    // Calls the reminder timer's callback directly, without waiting for the timer,
                    // and passes a null state.
                    typeof(MainForm).GetMethod("remindTimerCallBack", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, new object[] { null });
                    CloudTests.WaitFor(() => !PostHouseDataManager.Instance.IsRun);

                    // Only one item exists, because the house posted on the ended site is left
                    // out.
                    PostItem item = Assert.Single(PostHouseDataManager.Instance.Items);
                    Assert.Equal(PostAction.Refresh, item.Action);
                    Assert.Equal(new[] { "b19paid", "u", house.Title, "r1" }, new[] { item.SiteUser.SiteName, item.SiteUser.UserName, item.Data.Title, item.DataId });
                    // The detail window that the run opened is disposed before the main window
                    // goes.
                    ShowPostDataDetail.Current.Dispose();
                }
            }
            finally
            {
                // Removes the saved times, so later main windows start with no refresh schedule.
                File.Delete(Path.Combine(CityManager.UserPath, RefreshSetting.FileName));
                // The posted house goes too, so the next run's refresh finds only its own.
                HouseDbHelper.Delete(house.DbId);
                // The shared managers are reset so that their sites, times and items do not reach
                // the next test.
                PostEnableSiteManage.Instance.RefreshTimes = null;
                PostWebSiteManager.Instance.ClearCachePostList();
                PostHouseDataManager.Instance.Clear();
            }
        }
    }
}
