/*
 * Tests two parts of the personal house list: counting new listings in the list form, and saving
 * and loading the extracter settings. FedSpider supplies fixed listings without any network, and
 * Crawl pushes it through SpiderManager's private Crawl method on the shared instance, so results
 * arrive the way a real crawl delivers them. The settings test writes the file, scrambles the
 * in-memory values, loads them back and builds spiders from them. Its finally block deletes the
 * file and restores the static settings, because they are shared with every other test.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using HouseClient.WebInfoExtracter;
using HouseClient.WebInfoExtracter.UI;
using HouseCommon;
using Xunit;

namespace HouseClient.Tests
{
    public class PersonalListTests
    {
        // A spider whose list page holds the given addresses (no network).
        class FedSpider : Spider
        {
            /// <summary>
            /// The page addresses to report, in order, one listing each.
            /// </summary>
            private readonly string[] urls;
            public FedSpider(params string[] urls) : base("fed", SpiderType.RentInfo, "") { this.urls = urls; }
            protected override string GetStartPageUrl() => "http://list/";
            protected override string GetNextPageUrl() => null;
            /// <summary>
            /// An empty page keeps the spider off the network; its listings come from the urls
            /// array instead of parsed HTML.
            /// </summary>
            protected override string DownloadPage(string url) => "<html></html>";
            /// <summary>
            /// The detail step returns the listing unchanged, so each result carries only its
            /// PageURL.
            /// </summary>
            protected override RemindHouseInfo GetResultFromDetailPage(RemindHouseInfo data, string html) => data;
            protected override List<RemindHouseInfo> GetResultsFromListPage()
            {
                var list = new List<RemindHouseInfo>();
                foreach (string url in urls)
                    list.Add(new RemindHouseInfo("fed", SpiderType.RentInfo, HouseDataSubType.None) { PageURL = url });
                return list;
            }
        }

        /// <summary>
        /// The private instance method is found by reflection; if it were renamed, GetMethod would
        /// give null and the call would throw, and any exception inside Crawl arrives wrapped in a
        /// TargetInvocationException.
        /// </summary>
        static void Crawl(params string[] urls) => typeof(SpiderManager).GetMethod("Crawl", BindingFlags.Instance | BindingFlags.NonPublic)
            .Invoke(SpiderManager.Instance, new object[] { new FedSpider(urls) });

        /// <summary>
        /// The "N" format gives 32 hex digits with no hyphens, so each address is new and cannot
        /// match a listing from an earlier run.
        /// </summary>
        static string NewUrl() => "http://house/" + Guid.NewGuid().ToString("N");

        [Fact]
        public void NewHouseCountCountsOnlyListingsNotShownNorCountedBefore()
        {
            using (var form = new PersonalHouseListForm())
            {
                string a = NewUrl(), b = NewUrl();
                // These two are crawled before the form is shown, so by the time of the count they
                // are already known.
                Crawl(a, b);
                form.Show();
                // The second crawl repeats a and b and adds two fresh addresses.
                Crawl(a, b, NewUrl(), NewUrl());

                // Only the two fresh addresses count, so the result is 2 and not 4.
                Assert.Equal(2, form.GetNewHouseCount());
                // Once counted, listings are not counted again, so an immediate second call gives
                // 0.
                Assert.Equal(0, form.GetNewHouseCount());
            }
        }

        [Fact]
        public void SavedSettingsComeBackOnReloadAndDriveTheSpiders()
        {
            string file = Path.Combine(CityManager.UserPath, ExtracterConfig.FileName);
            try
            {
                ExtracterConfig.KeyWords = new List<string> { "a", "b", "c" };
                ExtracterConfig.IsRemind = false;
                ExtracterConfig.Interval = 5;
                ExtracterConfig.Save();
                // The in-memory values are overwritten after Save, so the asserts that follow
                // prove that Load read them from the file.
                ExtracterConfig.KeyWords = new List<string>();
                ExtracterConfig.IsRemind = true;
                ExtracterConfig.Interval = 10;

                ExtracterConfig.Load();

                Assert.Equal(new[] { "a", "b", "c" }, ExtracterConfig.KeyWords);
                Assert.Equal(5, ExtracterConfig.Interval);
                Assert.False(SpiderManager.IsPersonalHouseSrcRemind());
                var spiders = (List<Spider>)typeof(SpiderManager).GetMethod("CreateSpiders", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, null);
                // Per keyword: rent and sell on nhaidu, ffw (and xmhouse in its cities); xiaomayi's two pages take no keyword.
                int sites = HouseClient.WebInfoExtracter.Website.XmhouseSpider.SupportArea(HouseGlobal.CurrentUser.City ?? "") ? 3 : 2;
                // With 3 keywords and 2 sites this is 3 × 2 × 2 + 2 = 14 spiders; with xmhouse as
                // well it is 3 × 3 × 2 + 2 = 20.
                Assert.Equal(3 * sites * 2 + 2, spiders.Count);
            }
            finally
            {
                File.Delete(file);
                // The statics go back to the values the test overwrote (no keywords, reminders on,
                // interval 10).
                ExtracterConfig.KeyWords = new List<string>();
                ExtracterConfig.IsRemind = true;
                ExtracterConfig.Interval = 10;
            }
        }
    }
}
