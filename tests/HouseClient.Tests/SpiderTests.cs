/*
 * Runs the website spiders offline. Subclasses override DownloadPage so that Run reads fixed HTML
 * from a Feed, which also records each address asked for. They also expose the protected
 * detail-page parser so it can be tested alone. Page markers come from the program's decoder,
 * which D reaches by reflection. The last test calls the PerDataExtracter parsing helpers
 * directly.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using HouseClient.WebInfoExtracter;
using HouseClient.WebInfoExtracter.Website;
using Xunit;

namespace HouseClient.Tests
{
    // The spiders read pages fed to them here instead of fetched (no network). The markers of the pages are
    // the spiders' own hidden strings: kept here as they stand in the spiders and decoded at run time by the
    // program's own decoder.
    public class SpiderTests
    {
        /// <summary>
        /// Finds the non-public decoder type by name in the spiders' assembly and calls its static
        /// method with a null target. If that type or method is renamed, every test that builds a
        /// page fails here.
        /// </summary>
        static string D(string s) => (string)typeof(Spider).Assembly.GetType("TextDecoder")
            .GetMethod("DecodeBase64Unicode", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, new object[] { s });

        // Serves Pages by address, the list page for any other address, and records the addresses read.
        class Feed
        {
            /// <summary>
            /// An empty default means any address that was neither set as List nor put in Pages
            /// reads as an empty page.
            /// </summary>
            public string List = "";
            public Dictionary<string, string> Pages = new Dictionary<string, string>();
            /// <summary>
            /// Holds every request in order, repeats included, so tests can check the order of
            /// reads and count them.
            /// </summary>
            public List<string> Read = new List<string>();
            public string Get(string url) { Read.Add(url); return Pages.TryGetValue(url, out var p) ? p : List; }
        }

        class FedNhaidu : NhaiduSpider
        {
            public Feed Feed = new Feed();
            /// <summary>
            /// These constructor arguments are passed through as they stand. Only the downloads are
            /// changed, so Run's own paging and parsing logic is what gets tested.
            /// </summary>
            public FedNhaidu() : base("nhaidu", SpiderType.RentInfo, "kw") { }
            protected override string DownloadPage(string url) => Feed.Get(url);
        }

        class FedFfw : FfwSpider
        {
            public Feed Feed = new Feed();
            public FedFfw() : base("ffw", SpiderType.SellInfo, "") { }
            protected override string DownloadPage(string url) => Feed.Get(url);
            /// <summary>
            /// Wraps the protected parser with a fresh RemindHouseInfo so that a test can pass in
            /// detail HTML without running the list pages.
            /// </summary>
            public RemindHouseInfo Detail(string html) => GetResultFromDetailPage(new RemindHouseInfo("ffw", SpiderType.SellInfo, HouseDataSubType.None), html);
        }

        class FedXmhouse : XmhouseSpider
        {
            public FedXmhouse() : base("xmhouse", SpiderType.RentInfo, "") { }
            public RemindHouseInfo Detail(string html) => GetResultFromDetailPage(new RemindHouseInfo("xmhouse", SpiderType.RentInfo, HouseDataSubType.None), html);
        }

        class FedXiaomayi : XiaomayiSpider
        {
            public Feed Feed = new Feed();
            public FedXiaomayi() : base("xiaomayi", SpiderType.GetRentUrl, "") { }
            protected override string DownloadPage(string url) => Feed.Get(url);
            /// <summary>
            /// new hides the base method behind a public one, so a test can pass its own data
            /// object, for example with another SpiderType.
            /// </summary>
            public new RemindHouseInfo GetResultFromDetailPage(RemindHouseInfo data, string html) => base.GetResultFromDetailPage(data, html);
        }

        [Fact]
        public void NhaiduRunReadsListPagesNextPageAndDetails()
        {
            string td = D("PAAvAHQAZAA+AA=="), a = D("YQA=");
            string List(string detail, string next) => "<div id=\"" + D("YwBhAHQAZQBnAG8AcgB5AFQAYQBiAHMALQAxAA==") + "\"><" + D("aAAzAA==") + "><" + a + " href=\"" + detail + "\">Flat " + detail.Substring(9) + "</" + a + "></" + D("aAAzAA==") + "></div>"
                + (next == null ? "" : "<" + a + " href=\"" + next + "\">" + D("C04ATnWY") + "</" + a + ">");
            var spider = new FedNhaidu();
            // The feed serves List for the starting address. Page 2 carries no next link, so
            // paging ends there.
            spider.Feed.List = List("http://d/1", "http://list/2");
            spider.Feed.Pages["http://list/2"] = List("http://d/2", null);
            // Raw cells such as "1500/month", "89.5 m2" and "3室2厅1卫" must parse to 1500, 89.5 and
            // 3 rooms, 2 halls and 1 toilet. The address must join its bold part and the road part
            // into "Siming Road 1".
            spider.Feed.Pages["http://d/1"] = "<p>2014-05-06 10:30</p>" + D("c1E=") + "<table><tr><td>" + D("0ZEa/w==") + "1500/month" + td
                + "<td>" + D("73ka/w==") + "89.5 m2" + td + "<td>" + D("i1ca/w==") + "3室2厅1卫" + td
                + "<td>" + D("D1w6Uxr/") + "<b>Siming</b>" + D("WwA=") + "map]" + td + "<td>" + D("QFca/w==") + "Road 1" + td
                + "<td>" + D("VID7fDV13Ysa/w==") + "13800000000" + td + D("PAAvAHQAYQBiAGwAZQA+AA==")
                + "<span class=" + D("IgA=") + D("YQB1AHQAaABvAHIATgBhAG0AZQA=") + D("IgA=") + D("PgA=") + "Wang" + D("PAA=") + "/span>";

            // Addresses passed to Run are ones to skip: d/2 is never downloaded and is not
            // returned.
            List<RemindHouseInfo> found = spider.Run(new List<string> { "http://d/2" });

            // The third address read is page 2, which shows that the next-page link was followed.
            Assert.Equal(new[] { "http://list/2" }, spider.Feed.Read.GetRange(2, 1));
            Assert.DoesNotContain("http://d/2", spider.Feed.Read);
            var r = Assert.Single(found);
            Assert.Equal(("http://d/1", "Flat 1", 1500f, 89.5f, 3, 2, 1), (r.PageURL, r.Title, r.Price, r.BuildArea, r.HouseType.RoomCount, r.HouseType.OfficeCount, r.HouseType.ToiletCount));
            Assert.Equal(("Siming Road 1", "13800000000", new DateTime(2014, 5, 6, 10, 30, 0)), (r.Address, r.ContacterTelNO, r.PublishTime));
            Assert.Equal("Wang", r.Contacter);
        }

        [Fact]
        public void FfwListFindsNothingButItsDetailPageIsRead()
        {
            // The list's "no results" marker is blank in the first commit, and every page contains "".
            var spider = new FedFfw();
            spider.Feed.List = "<div class=\"" + D("aQB0AGUAbQBfAGMAbwBuAHQAZQBuAHQA") + "\"><a class=\"" + D("YgBsAHUAZQAyAA==") + "\" href=\"http://d/1\">Flat</a></div>";
            // With no skip list and nothing found on the list, only the list page itself is
            // downloaded and no detail page is fetched.
            Assert.Empty(spider.Run(null));
            Assert.Single(spider.Feed.Read);

            string font = D("PAAvAGYAbwBuAHQAPgA="), lt = D("PAA="), li = D("PAAvAGwAaQA+AA=="), div = D("PAAvAGQAaQB2AD4A");
            // Price and area are bare numbers here. The layout "两室一厅" written in Chinese numerals
            // must give 2 rooms and 1 hall, and the short date "14-05-06" must read as 6 May 2014.
            var r = spider.Detail("<p>" + D("0ZEa/w==") + "120" + font + D("i1ca/w==") + "两室一厅" + lt + "/p>" + D("73ka/w==") + "95" + lt + "/p>"
                + D("OlMa/w==") + "<a>Huli" + D("PAAvAGEAPgA=") + D("QFca/w==") + "Lane 2" + lt + "/p>" + D("IgBzAGgAbwB3AF8AcgAiAA==")
                + "<div " + D("IgBzAHUAYgBfAG4AYQB2ACIA") + ">" + D("PABzAHAAYQBuAD4A") + "14-05-06" + D("0VMDXg==") + div
                + "<div " + D("IgBqAGoAcgAgAGYAZAAiAA==") + "><li>" + D("HE4a/w==") + "Li" + li + "<li>" + D("Omca/w==") + "0592-1234567" + li + div);
            Assert.Equal((120f, 95f, 2, 1, "Huli Lane 2", "Li", "0592-1234567", new DateTime(2014, 5, 6)),
                (r.Price, r.BuildArea, r.HouseType.RoomCount, r.HouseType.OfficeCount, r.Address, r.Contacter, r.ContacterTelNO, r.PublishTime));
        }

        [Fact]
        public void XmhouseDetailPageIsRead()
        {
            // The price sits inside a bold tag and the phone number inside a dd element. Both must
            // still be found, along with the 08:00 time.
            var r = new FedXmhouse().Detail("2014-05-06 08:00" + D("KAA=") + ")<dd>" + D("PGga/w==") + "<b>2000</b>" + D("Q1E=") + "</dd><dd>" + D("YpfveRr/") + "70" + D("KAA=")
                + ")</dd><dd " + D("IgBDAG8AbgB0AGEAYwB0AFQAZQBsACIA") + ">13900000000" + D("PAAvAGQAZAA+AA=="));
            Assert.Equal((2000f, 70f, "13900000000", new DateTime(2014, 5, 6, 8, 0, 0)), (r.Price, r.BuildArea, r.ContacterTelNO, r.PublishTime));
        }

        [Fact]
        public void XiaomayiRunStopsAtThePageCap()
        {
            // Its rows are never read (the cell tag is blank in the first commit) and it always has a next page.
            var spider = new FedXiaomayi();
            spider.Feed.List = "<table id=\"" + D("dABoAHIAZQBhAGQAbABpAHMAdAA=") + "\"><tr><td>1</td><td><a href=\"http://d/1\">Flat</a></td></tr></table>";
            Assert.Empty(spider.Run(null));
            // The number of reads equals the cap and every address read is distinct. So each page
            // leads to a new address, and only MaxPageCount ends the run.
            Assert.Equal(Spider.MaxPageCount, spider.Feed.Read.Count);
            Assert.Equal(Spider.MaxPageCount, new HashSet<string>(spider.Feed.Read).Count);
        }

        [Fact]
        public void XiaomayiDetailPageWithItsTimeNearTheStartOrWithoutItIsRead()
        {
            var spider = new FedXiaomayi();
            // Rent and sell data objects go through the same parse and must give the same results.
            foreach (SpiderType type in new[] { SpiderType.GetRentUrl, SpiderType.GetSellUrl })
            {
                // The time stands at the very start of the page, before its marker. The second
                // call has no time at all and must still read the contact name from the first list
                // item.
                var r = spider.GetResultFromDetailPage(new RemindHouseInfo("xiaomayi", type, HouseDataSubType.None), "2014-05-06" + D("IgA=") + D("0VNoiI5OOgA=") + "<ul><li>Li</li></ul>");
                Assert.Equal(new DateTime(2014, 5, 6), r.PublishTime);
                Assert.Equal("Li", spider.GetResultFromDetailPage(new RemindHouseInfo("xiaomayi", type, HouseDataSubType.None), "<ul><li>Li</li></ul>").Contacter);
            }
        }

        [Fact]
        public void PerDataExtracterReadsRelativeTimesChineseNumeralsAndSkipsMissingNumbers()
        {
            var r = new RemindHouseInfo("x", SpiderType.RentInfo, HouseDataSubType.None);
            // "3小时前" means three hours ago, so the result should be now minus 180 minutes. The 179
            // to 181 range allows for the time the call takes.
            Assert.True(PerDataExtracter.TryParseTime("发布于 3小时前", ref r));
            Assert.InRange(DateTime.Now - r.PublishTime, TimeSpan.FromMinutes(179), TimeSpan.FromMinutes(181));
            // "Yesterday 09:15" resolves to midnight today minus one day, plus 9 hours and 15
            // minutes.
            Assert.True(PerDataExtracter.TryParseTime("昨天 09:15", ref r));
            Assert.Equal(DateTime.Today.AddDays(-1).AddHours(9).AddMinutes(15), r.PublishTime);
            // A price text with no number in it gives false.
            Assert.False(PerDataExtracter.TryParsePrice("面议", ref r));
            // A text with a number but no room layout gives false for the house type.
            Assert.False(PerDataExtracter.TryParseHouseType("90平米", ref r));
        }
    }
}
