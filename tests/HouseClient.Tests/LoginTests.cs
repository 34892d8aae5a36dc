/*
 * Runs login, save-mode, logout and upgrade checks against a local server process that
 * CompanyServerFixture starts once for the LoginTests class. The fixture finds the solution root,
 * builds the server if its exe is absent, starts it under mono on a free port, polls it until it
 * answers and then sets StringResource.ServerHost. Tests log in through LoginHelper or through
 * ClientLoginForm's private text boxes and click handler, then check HouseGlobal.CurrentUser and
 * the site managers. The free-port helpers also serve MainFormTests, which needs an address that
 * refuses every call.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using HouseClient.Updater;
using HousePostBaseManager;
using HouseCommon;
using Xunit;

namespace HouseClient.Tests
{
    // Starts the company server stand-in (stubs/CompanyServer, built here if the solution has not) on a free port
    // and points the client's ServerHost at it.
    public class CompanyServerFixture : IDisposable
    {
        /// <summary>
        /// Ends with a slash, so request paths are appended straight to it.
        /// </summary>
        public readonly string Host;
        private readonly Process server;

        public CompanyServerFixture()
        {
            var dir = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(dir, "HouseClient.slnx"))) dir = Path.GetDirectoryName(dir);
            var exe = Path.Combine(dir, "stubs", "CompanyServer", "bin", "Debug", "net48", "CompanyServer.exe");
            if (!File.Exists(exe))
                Process.Start(new ProcessStartInfo("dotnet", "build \"" + Path.Combine(dir, "stubs", "CompanyServer") + "\"") { UseShellExecute = false }).WaitForExit();
            int port = FreePort();
            // The port is the server's only argument after the quoted exe path.
            server = Process.Start(new ProcessStartInfo("mono", "\"" + exe + "\" " + port) { UseShellExecute = false, RedirectStandardOutput = true });
            // Its log of requests is read and dropped, so a full pipe never stops it.
            server.BeginOutputReadLine();
            Host = "http://127.0.0.1:" + port + "/";
            // Up to 50 tries 200 ms apart, about 10 seconds in all. The loop leaves at the first
            // successful read of test.html and goes on either way after the last try.
            for (int i = 0; i < 50; i++)
            {
                try { using (new WebClient().OpenRead(Host + "test.html")) break; }
                catch (WebException) { Thread.Sleep(200); }
            }
            StringResource.ServerHost = Host;
        }

        /// <summary>
        /// xUnit disposes the class fixture after the last LoginTests test, and that ends the
        /// server process.
        /// </summary>
        public void Dispose() => server.Kill();

        // A port on this machine where nothing listens.
        public static int FreePort()
        {
            // Port 0 lets the system pick an unused port; the listener is stopped again so the
            // caller can bind that port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        // An address on this machine where nothing listens.
        public static string NothingListens() => "http://127.0.0.1:" + FreePort() + "/";
    }

    public class LoginTests : IClassFixture<CompanyServerFixture>
    {
        private readonly CompanyServerFixture fixture;

        /// <summary>
        /// xUnit passes in the one fixture shared by every test in this class.
        /// </summary>
        public LoginTests(CompanyServerFixture fixture) { this.fixture = fixture; }

        [Fact]
        public void LoginRefusesAWrongPasswordAndFillsTheUserForTheRightOne()
        {
            // A blank user lets the failed login below be checked for leaving UserName unfilled.
            HouseGlobal.CurrentUser = new HouseUser();
            Assert.False(LoginHelper.Login("demo", "wrong", out string error));
            Assert.False(string.IsNullOrEmpty(error));
            Assert.NotEqual("demo", HouseGlobal.CurrentUser.UserName);

            Assert.True(LoginHelper.Login("demo", "demo123", out error));
            Assert.Equal("demo", HouseGlobal.CurrentUser.UserName);
            // These values come from the server's answer for the demo account.
            Assert.Equal(1, HouseGlobal.CurrentUser.UserId);
            Assert.Equal(HouseSaveMode.Local, HouseGlobal.CurrentUser.SaveModel);
            Assert.Equal(0, HouseGlobal.En);
            Assert.True(LoginHelper.KeepAlive());
        }

        // The mode chosen in 数据保存方式 holds over the server's SaveModel at the next login.
        [Fact]
        public void ChosenSaveModeHoldsAtTheNextLogin()
        {
            Assert.True(LoginHelper.Login("demo", "demo123", out string error), error);
            // The chosen mode is written to a file per user, which the finally block deletes under
            // SetUserMode.FileName.
            SetUserMode.SaveSaveMode(HouseSaveMode.Net);
            try
            {
                Assert.True(LoginHelper.Login("demo", "demo123", out error), error);
                Assert.Equal(HouseSaveMode.Net, HouseGlobal.CurrentUser.SaveModel);
            }
            finally
            {
                File.Delete(Path.Combine(CityManager.UserPath, SetUserMode.FileName));
                // CurrentUser is shared, so its mode is put back to what the server gives.
                HouseGlobal.CurrentUser.SaveModel = HouseSaveMode.Local;
            }
        }

        private static void LogIn(ClientLoginForm login, string userName, string password)
        {
            // Each tuple pairs a private TextBox field name with the text to put in it.
            foreach (var field in new[] { ("txtUserName", userName), ("txtPassword", password) })
                ((TextBox)typeof(ClientLoginForm).GetField(field.Item1, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(login)).Text = field.Item2;
            typeof(ClientLoginForm).GetMethod("btnLogin_Click", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(login, new object[] { null, EventArgs.Empty });
        }

        // After 注销 the next user to log in works with their own site list and site accounts, and no site session
        // that the last user logged in to is used for an import. Both users have no rented houses: MainForm's rented-house
        // reminder would wait for a window that the logout has closed.
        [Fact]
        public void TheNextUserAfterALogoutGetsNoneOfTheLastUsersSitesAccountsOrSessions()
        {
            // Other tests point ServerHost elsewhere, so it is set back to the fixture's server
            // first.
            StringResource.ServerHost = fixture.Host;
            // Maps the site key to LoginOnlyPost, so any engine made for b12login is that class.
            CreateManager.PostClasses["b12login"] = typeof(BrowserTabsTests.LoginOnlyPost).AssemblyQualifiedName;
            using (ClientLoginForm login = new ClientLoginForm())
            {
                LogIn(login, "colleague", "colleague123");
                using (MainForm first = MainForm.Instance)
                {
                    PostWebSiteManager.Instance.WebSiteList.Add(new PostWebSite { SiteKeyName = "b12login", Users = new List<PostWebSiteUser> { new PostWebSiteUser { Id = 28, UserName = "agent", Password = "ok" } } });
                    SiteUserInfo account = new SiteUserInfo { Id = 28, SiteName = "b12login", UserName = "agent", Password = "ok" };
                    SiteUserManager.Instance.AppendUserInfo(account);
                    string result = null;
                    // The login answers through its callback, and WaitFor waits until the callback
                    // has filled result.
                    AutoLoginForm.Login(account, (ok, msg) => result = ok + msg);
                    CloudTests.WaitFor(() => result != null);
                    // A true state here means the engine holds a logged-in session for b12login.
                    Assert.True(PostHouseDataManager.GetCurrentProxyStateProc("b12login"));
                    // The UserUnRegister menu key runs the logout.
                    typeof(MainForm).GetMethod("MenuClicked", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(first, new object[] { new HouseMenuItem { Key = "UserUnRegister" } });
                }
                // The same login form takes the second user after the logout.
                LogIn(login, "sample_user01", "sample123");
                using (MainForm next = MainForm.Instance)
                {
                    Assert.Equal("sample_user01", HouseGlobal.CurrentUser.UserName);
                    // The site, its account and its session were added only for the first user, so
                    // none may remain.
                    Assert.DoesNotContain(PostWebSiteManager.Instance.WebSiteList, s => s.SiteKeyName == "b12login");
                    Assert.Null(SiteUserManager.Instance.GetSiteUserInfo("b12login"));
                    Assert.False(PostHouseDataManager.GetCurrentProxyStateProc("b12login"));
                    next.Close();
                }
            }
        }

        [Fact]
        public void UpgradeCheckAnswersNoUpgradeForTheCurrentVersion()
        {
            // Stays null unless the callback runs, so a missing answer cannot pass as false.
            bool? needUpgrade = null;
            var done = new ManualResetEvent(false);
            // The callback may come on another thread, so the event signals it and the wait allows
            // 30 seconds.
            UpdaterManager.StartUpdater(need => { needUpgrade = need; done.Set(); });
            Assert.True(done.WaitOne(30000));
            Assert.False(needUpgrade);
            // The upgrade check also stores the server it used, which must be the fixture's.
            Assert.Equal(fixture.Host, SystemSettingManager.Setting.UpgradeServerHost);
        }
    }
}
