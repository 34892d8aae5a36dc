/*
 * Tests the posting forms: adding and deleting site accounts, choosing sites and accounts in
 * SelectPostSite, and the captcha window. xUnit builds a new PostFormsTests for each test, so the
 * constructor points the client at the fixture's host and logs in every time. Masff() refreshes
 * the site list before each read, so the accounts that were just saved or deleted show up.
 * CaptchaWindowTests drives InputImageCode with a site that accepts only one code and asks again
 * for anything else.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using HouseCommon;
using Xunit;

namespace HouseClient.Tests
{
    // The site accounts live on the company server stand-in, which allows 6 changes a day: these tests make 6.
    public class PostFormsTests : IClassFixture<CompanyServerFixture>
    {
        public PostFormsTests(CompanyServerFixture fixture)
        {
            // The host must be set before Login, or the login goes to another server.
            StringResource.ServerHost = fixture.Host;
            // If the login fails, its error text becomes the assert message.
            Assert.True(LoginHelper.Login("demo", "demo123", out string error), error);
        }

        private static PostWebSite Masff()
        {
            // Refresh first, so the list holds accounts changed since the last read; Find gives
            // null if no site has this key.
            PostWebSiteManager.Instance.Refresh();
            return PostWebSiteManager.Instance.WebSiteList.Find(s => s.SiteKeyName == "masff");
        }

        [Fact]
        public void AnAccountAddedInEditSiteUserIsKeptAndReadBackUntilDeleted()
        {
            // 200 is the success status the tests expect from both save and delete.
            Assert.Equal(200, EditSiteUser.SaveSiteUser(1, 0, "agent1", "pw1"));
            PostWebSiteUser user = Masff().Users.Find(u => u.UserName == "agent1");
            Assert.Equal("pw1", user.Password);

            Assert.Equal(200, EditSiteUser.DeleteSiteUser(user.Id));
            Assert.False(Masff().HasAddedUser);
            // Deleting the same id a second time is refused, so the result is no longer 200.
            Assert.NotEqual(200, EditSiteUser.DeleteSiteUser(user.Id));
        }

        [Fact]
        public void SelectPostSiteRefusesASiteOutOfServiceAndGivesTheChosenAccount()
        {
            EditSiteUser.SaveSiteUser(1, 0, "first", "p");
            // Two accounts are added so that the account list has indexes 0 and 1.
            EditSiteUser.SaveSiteUser(1, 0, "second", "p");
            PostWebSite site = Masff();
            try
            {
                // Before Free is set, ticking the site and pressing OK yields an empty selection.
                Assert.Empty(Choose());

                site.Free = true;
                using (SelectPostSite form = Open())
                {
                    ((CheckedListBox)form.Controls.Find("clbSites", true)[0]).SetItemChecked(0, true);
                    ((CheckedListBox)form.Controls.Find("clbAccounts", true)[0]).SetItemChecked(1, true);
                    ((Button)form.Controls.Find("btnOk", true)[0]).PerformClick();
                    // Index 1 is the second account ("second"), and the chosen site still carries
                    // both accounts.
                    Assert.True(form.IsSave);
                    Assert.Equal("masff", Assert.Single(form.SelectSiteList).SiteKeyName);
                    Assert.Equal(new[] { 1 }, form.SelectedAccountsIndex);
                    Assert.Equal(2, form.SelectSiteList[0].Users.Count);
                }
            }
            finally
            {
                // Every account on the site is deleted, including any left by another test, so the
                // next test starts with none.
                foreach (PostWebSiteUser user in site.Users)
                {
                    EditSiteUser.DeleteSiteUser(user.Id);
                }
            }
        }

        private static SelectPostSite Open()
        {
            // Action and IsSell are set before Initial. Show makes the controls visible, which
            // PerformClick needs before it will raise Click.
            SelectPostSite form = new SelectPostSite { Action = PostAction.Post, IsSell = true };
            form.Initial();
            form.Show();
            return form;
        }

        private static System.Collections.Generic.List<PostWebSite> Choose()
        {
            using (SelectPostSite form = Open())
            {
                ((CheckedListBox)form.Controls.Find("clbSites", true)[0]).SetItemChecked(0, true);
                ((Button)form.Controls.Find("btnOk", true)[0]).PerformClick();
                // The selection is taken before the form is disposed.
                return form.SelectSiteList;
            }
        }
    }

    public class CaptchaWindowTests
    {
        // A site that takes "good" as its captcha and asks again for anything else.
        public class CaptchaPost : HousePostBase
        {
            /// <summary>
            /// The last code the window passed to the site.
            /// </summary>
            public string Code;

            public CaptchaPost() : base(Encoding.UTF8) { }

            protected override void LoginProc() { }

            protected override void PostHouseData() { }

            public override void InputImageCodeCallback(string imageCode, Action<bool, string> callback)
            {
                Code = imageCode;
                // Only "good" is accepted; any other code gets the error message, which makes the
                // window ask again.
                callback(imageCode == "good", "验证码错误");
            }
        }

        [Fact]
        public void TheCodeTypedInTheCaptchaWindowGoesToTheSiteAndAWrongOneIsAskedAgain()
        {
            CaptchaPost post = new CaptchaPost();
            int windows = 0;
            using (Form owner = new Form())
            {
                owner.Show();
                InputImageCode.Open(owner, new InputImageCodeArgs(post, new Bitmap(60, 20), "请输入登录验证码"), string.Empty);
                // Gives up after 100 rounds of 50 ms, about 5 seconds.
                for (int i = 0; i < 100 && post.Code != "good"; i++)
                {
                    // The site answers on its posting thread; a wrong code opens the window again through owner.
                    Application.DoEvents();
                    // DoEvents lets queued UI work run first, so a window reopened by the site's
                    // answer is visible when searched for.
                    InputImageCode form = Application.OpenForms.OfType<InputImageCode>().FirstOrDefault(f => f.Visible);
                    if (form != null)
                    {
                        windows++;
                        // The first window gets the wrong code and every later one the right one,
                        // so exactly two windows should appear.
                        form.Controls.Find("txtCode", true)[0].Text = windows == 1 ? "bad" : "good";
                        ((Button)form.Controls.Find("btnOk", true)[0]).PerformClick();
                    }
                    Thread.Sleep(50);
                }
            }
            Assert.Equal("good", post.Code);
            Assert.Equal(2, windows);
        }
    }
}
