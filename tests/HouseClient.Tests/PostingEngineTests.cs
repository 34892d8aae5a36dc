/*
 * Runs PostHouseDataManager against a fake site class registered under "fake", and checks three
 * things: one login, a status for each house, and an empty resume list at the end. FakePost is
 * created by the engine rather than by the test, so its log and login flag are static; Run clears
 * the log, and each test sets LoginOk before running. The last test checks HousePostWebPage's
 * helpers for ticking radios and choosing select options by their text.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using Xunit;

namespace HouseClient.Tests
{
    public class PostingEngineTests
    {
        /// <summary>
        /// A site that logs in at once (or refuses), fails the house titled "b", and reports the house
        /// titled "a" twice (as PostCylafen can); it records each step with the resume list's size.
        /// </summary>
        public class FakePost : HousePostBase
        {
            /// <summary>
            /// Static because the engine creates FakePost itself from the registered type name, so
            /// the test cannot hold the instance.
            /// </summary>
            public static List<string> Log = new List<string>();
            public static bool LoginOk = true;

            public FakePost() : base(Encoding.UTF8)
            {
            }

            protected override void LoginProc()
            {
                Log.Add("login");
                // A refused login passes its message to the engine, which puts it on every house.
                LoginCallback(LoginOk, LoginOk ? string.Empty : "密码错误");
            }

            protected override void PostHouseData()
            {
                // Each entry is the title followed by the total number of houses on the resume
                // list at that moment, e.g. "a3" when a, b and c all remain.
                Log.Add(CurrentHouseData.Title + LasterPostStatus.Instance.GetLastInfo().Values.Sum(l => l.Count));
                if (CurrentHouseData.Title == "b")
                {
                    // "b" fails through PostNext with a message and returns before any success is
                    // reported.
                    PostNext("发布失败");
                    return;
                }
                ItemPostStop(HousePostStatus.Create(true, "http://site/" + CurrentHouseData.Title, "1"));
                if (CurrentHouseData.Title == "a")
                {
                    // "a" reports a second time after its success. The log still holds a single
                    // "a" entry and the status stays successful, so the repeat neither starts
                    // another post nor overwrites the result.
                    PostNext("again");
                }
            }
        }

        private static List<PostItem> Run(params string[] titles)
        {
            // Registered by assembly-qualified name so the manager can create the fake for
            // SiteName "fake".
            HousePostBaseManager.CreateManager.PostClasses["fake"] = typeof(FakePost).AssemblyQualifiedName;
            PostHouseDataManager.Instance.Clear();
            FakePost.Log.Clear();
            SiteUserInfo user = new SiteUserInfo { SiteName = "fake", UserName = "u", WebSite = new PostWebSite { SiteId = 1, SiteKeyName = "fake" } };
            PostHouseDataManager.Instance.AddPostInfo(new List<SiteUserInfo> { user }, titles.Select(t => new HouseData { Title = t }).ToList());
            PostHouseDataManager.Instance.Start();
            // Waits at most 100 × 50 ms, about 5 seconds, for the run to end.
            for (int i = 0; i < 100 && PostHouseDataManager.Instance.IsRun; i++)
            {
                Thread.Sleep(50);
            }
            // The items come back in the order the houses were added, which the tests rely on when
            // indexing.
            return PostHouseDataManager.Instance.Items;
        }

        [Fact]
        public void LogsInOnceThenPostsEachHouseAndGoesOnAfterAFailure()
        {
            FakePost.LoginOk = true;
            List<PostItem> items = Run("a", "b", "c");

            // The numbers are the houses still on the resume list when each one starts.
            Assert.Equal(new[] { "login", "a3", "b2", "c1" }, FakePost.Log);
            Assert.True(items[0].Status.IsSuccess);
            Assert.Equal("http://site/a", items[0].Status.Url);
            Assert.False(items[1].Status.IsSuccess);
            Assert.Equal("发布失败", items[1].Status.Message);
            Assert.True(items[2].Status.IsSuccess);
            // Every house has finished, so nothing is left to resume.
            Assert.Empty(LasterPostStatus.Instance.GetLastInfo());
        }

        [Fact]
        public void AFailedLoginFailsEveryHouseWithItsMessage()
        {
            // Static, so the next test that needs a working login sets it back to true itself.
            FakePost.LoginOk = false;
            List<PostItem> items = Run("a", "c");

            // Only "login" is logged, so no house reached PostHouseData.
            Assert.Equal(new[] { "login" }, FakePost.Log);
            Assert.All(items, i => Assert.Equal("密码错误", i.Status.Message));
            Assert.Empty(LasterPostStatus.Instance.GetLastInfo());
        }

        [Fact]
        public void AFormPageTicksTheRadioByItsTextAndFallsBackToTheGivenOption()
        {
            // The form holds a hidden field, two radios named "type" with the first one checked,
            // and a select with two options.
            HousePostWebPage page = HousePostWebPage.Create("<form action='post.aspx'><input type='hidden' name='vs' value='1'/>"
                + "<input type='radio' name='type' value='1' checked/>个人信息 <input type='radio' name='type' value='2'/>商家信息"
                + "<select name='area'><option value='0'>请选择</option><option value='11'>福田区</option></select></form>");
            // Input index 0 is the hidden field, so index 1 is the first radio; the text "商家信息"
            // follows the second radio, so that radio becomes checked and the first one unchecked.
            page.SelectRadioByNextText(page.Form.GetElementsByTagName("input")[1], "商家信息", 1);
            // No option reads "罗湖", so the fallback index 1 is used, which chooses value "11".
            page.SetSelectByText(page.Form.GetElementsByTagName("select")[0], "罗湖", 1);

            Assert.Equal(new[] { false, true }, page.GetFieldsByName("type").Select(f => f.Checked));
            Assert.Equal("2", page.GetFieldsByName("type")[1].FieldValue);
            Assert.Equal("11", page.GetFieldByName("area").FieldValue);
            // The hidden field keeps its value.
            Assert.Equal("1", page.GetFieldByName("vs").FieldValue);
        }
    }
}
