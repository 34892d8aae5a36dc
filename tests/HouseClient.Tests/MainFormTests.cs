using System;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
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

                pager.PageIndex = 2;
                Search(form);
                Assert.Equal(2, grid.Rows.Count);

                pager.PageIndex = 1;
                Field<TextBox>(form, "txtAreaName").Text = "西湖花园";
                Search(form);
                Assert.Equal(1, grid.Rows.Count);
                Assert.Equal("西湖花园 0", Assert.IsType<HouseData>(grid.Rows[0].Tag).Title);
            }
        }

        /// <summary>A site whose login asks for a captcha and takes "good".</summary>
        public class CaptchaLoginPost : HousePostBase
        {
            public CaptchaLoginPost() : base(Encoding.UTF8) { }

            protected override void LoginProc() => AutoYzmEx("请输入登录验证码", code => LoginCallback(code == "good", string.Empty));

            protected override void PostHouseData() { }
        }

        private static void Pump(Func<bool> done)
        {
            for (int i = 0; i < 100 && !done(); i++)
            {
                Application.DoEvents();
                Thread.Sleep(50);
            }
        }

        // LoginWebSite before the post window was ever opened: the main window asks for the captcha, and the login
        // is the engine's own session for that account, which the import then uses.
        [Fact]
        public void ALoginWebSiteCaptchaIsAskedInAWindowAndTheLoginIsKeptForTheImport()
        {
            HousePostBaseManager.CreateManager.PostClasses["b19captcha"] = typeof(CaptchaLoginPost).AssemblyQualifiedName;
            HouseGlobal.CurrentUser = new HouseUser { UserId = 19, UserName = "main19", Password = "p", City = "杭州", SaveModel = HouseSaveMode.Local, RegisterTime = DateTime.Now };
            StringResource.ServerHost = CompanyServerFixture.NothingListens();
            PostHouseDataManager.Instance.Clear();
            PostHouseDataManager.Instance.InputImageCodeHandler = null;
            using (MainForm form = new MainForm())
            {
                IntPtr handle = form.Handle;
                string result = null;
                AutoLoginForm.Login(new SiteUserInfo { SiteName = "b19captcha", UserName = "u" }, (ok, msg) => result = ok + msg);
                Pump(() =>
                {
                    InputImageCode captcha = Application.OpenForms.OfType<InputImageCode>().FirstOrDefault(f => f.Visible);
                    if (captcha != null)
                    {
                        captcha.Controls.Find("txtCode", true)[0].Text = "good";
                        ((Button)captcha.Controls.Find("btnOk", true)[0]).PerformClick();
                    }
                    return result != null;
                });
                Assert.Equal("True", result);
                Assert.True(PostHouseDataManager.GetCurrentProxyStateProc("b19captcha"));
            }
        }
    }
}
