using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading;
using HouseCommon;
using Xunit;

namespace HouseClient.Tests
{
    // Starts the listing-site stand-in (stubs/CrawledSites, brought up to date here) on a free port with the
    // client built for these tests, and points the posting HttpClient's proxy at it.
    public class ListingSitesFixture : IDisposable
    {
        public readonly string Proxy;
        private readonly Process server;

        public ListingSitesFixture()
        {
            var dir = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(dir, "HouseClient.slnx"))) dir = Path.GetDirectoryName(dir);
            var exe = Path.Combine(dir, "stubs", "CrawledSites", "bin", "Debug", "net48", "CrawledSites.exe");
            Process.Start(new ProcessStartInfo("dotnet", "build \"" + Path.Combine(dir, "stubs", "CrawledSites") + "\"") { UseShellExecute = false }).WaitForExit();
            File.Delete(Path.Combine(Path.GetDirectoryName(exe), "data", "posted.json"));
            int port = CompanyServerFixture.FreePort();
            server = Process.Start(new ProcessStartInfo("mono", "\"" + exe + "\" " + port + " \"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "HouseClient.exe") + "\"")
            { UseShellExecute = false, RedirectStandardOutput = true });
            // Its log of requests is read and dropped, so a full pipe never stops it.
            server.BeginOutputReadLine();
            Proxy = "http://127.0.0.1:" + port + "/";
            for (int i = 0; i < 100; i++)
            {
                try { Get("http://listing.standin/code/szxx"); break; }
                catch (WebException) { Thread.Sleep(200); }
            }
            HttpClient.ProxyUrl = Proxy;
            HouseGlobal.CurrentUser.DisplayName = "王先生";
            HouseGlobal.CurrentUser.MobileNO = "13800138000";
        }

        // A page through the stand-in, in the given encoding.
        public string Get(string url, Encoding encode = null)
        {
            using (var client = new WebClient { Proxy = new WebProxy(Proxy), Encoding = encode ?? Encoding.UTF8 })
                return client.DownloadString(url);
        }

        public void Dispose() => server.Kill();
    }

    public class SitePostTests : IClassFixture<ListingSitesFixture>
    {
        private readonly ListingSitesFixture sites;

        public SitePostTests(ListingSitesFixture sites)
        {
            this.sites = sites;
            HouseGlobal.CurrentUser = new HouseUser { MobileNO = "13800000000" };
        }

        private static readonly string Picture = MakePicture();

        private static string MakePicture()
        {
            string file = Path.Combine(Path.GetTempPath(), "sitepost-room.jpg");
            using (var bmp = new Bitmap(40, 30))
                bmp.Save(file, System.Drawing.Imaging.ImageFormat.Jpeg);
            return file;
        }

        private static HouseData House(string title, HouseDataType type = HouseDataType.Sell)
        {
            var house = new HouseData
            {
                Title = title, DataType = type, SubType = HouseDataSubType.LiveHouse, Content = "<p>南北通透，拎包入住</p>",
                CommName = "阳光花园", Wymc = "阳光花园", AreaName = "福田", Address = "福华路88号", Price = 120, BuildArea = 89, HouseAge = 2008, HouseOri = "南北", FitmentType = "精装修",
            };
            house.HouseType.RoomCount = 3;
            house.HouseType.OfficeCount = 2;
            house.HouseType.ToiletCount = 1;
            house.HouseFloor.ProFloor = 5;
            house.HouseFloor.FloorNum = 18;
            house.Images.Add(new HouseImage { LocalImage = Picture, ImageType = HouseImageEnum.House, Title = "客厅" });
            return house;
        }

        // Posts (or deletes) the houses through the engine with one account of the site; a captcha is read off the
        // stand-in and typed (by type, where given).
        private List<PostItem> Post(string site, string password, int seconds, HouseData[] houses, bool delete = false, Action<InputImageCodeArgs, string> type = null)
        {
            PostHouseDataManager.Instance.Clear();
            PostHouseDataManager.Instance.InputImageCodeHandler = args =>
            {
                Assert.NotNull(args.Image);
                string code = sites.Get("http://listing.standin/code/" + site);
                ThreadPool.QueueUserWorkItem(_ => (type ?? ((a, c) => a.Input(c, (ok, msg) => { }))).Invoke(args, code));
            };
            SiteUserInfo user = new SiteUserInfo { SiteName = site, UserName = "agent", Password = password, WebSite = new PostWebSite { SiteId = 1, SiteKeyName = site } };
            if (delete)
                PostHouseDataManager.Instance.AddDeleteInfo(new List<SiteUserInfo> { user }, houses.ToList());
            else
                PostHouseDataManager.Instance.AddPostInfo(new List<SiteUserInfo> { user }, houses.ToList());
            PostHouseDataManager.Instance.Start();
            for (int i = 0; i < seconds * 10 && PostHouseDataManager.Instance.IsRun; i++)
            {
                Thread.Sleep(100);
            }
            return PostHouseDataManager.Instance.Items;
        }

        // A sell and a rent house posted to the site end stored there, at the addresses the class reports (the page
        // shows the title, or for a site whose form has no title, the given field of the house). Where the class
        // deletes, deleting them (by the site's id kept in the post records) removes their pages.
        private void PostsAndStores(string site, int seconds = 30, Encoding encode = null, Func<HouseData, string> shown = null, bool deletes = false, Action<HouseData> change = null)
        {
            long n = DateTime.Now.Ticks % 1000;
            HouseData[] houses = { House(site + "阳光花园三房" + n), House(site + "阳光花园出租" + n, HouseDataType.Rent) };
            DbHelper.Initial();
            HouseDbHelper.InitTalbe();
            foreach (HouseData house in houses)
            {
                change?.Invoke(house);
                HouseDbHelper.SaveHouseData(house);
            }
            List<PostItem> items = Post(site, "agent123", seconds * 2, houses);

            Assert.Equal(2, items.Count);
            for (int i = 0; i < 2; i++)
            {
                Assert.True(items[i].Status != null && items[i].Status.IsSuccess, items[i].Status?.Message);
                Assert.Contains((shown ?? (h => h.Title))(houses[i]), sites.Get(items[i].Status.Url, encode));
            }
            if (!deletes)
                return;
            List<PostItem> deleted = Post(site, "agent123", seconds * 2, houses, true);
            Assert.All(deleted, d => Assert.True(d.Status != null && d.Status.IsSuccess, d.Status?.Message));
            Assert.All(items, i => Assert.Throws<WebException>(() => sites.Get(i.Status.Url, encode)));
        }

        // The current city (深圳) with the site's code for it in the city's SiteArea.config.
        private static void CityCode(string site)
        {
            HouseGlobal.CurrentUser.City = "深圳";
            string config = Path.Combine(HouseAreaManager.GetCurrentPath, "SiteArea.config");
            if (!File.Exists(config) || !File.ReadAllText(config).Contains(site + "="))
                File.AppendAllText(config, "\n" + site + "=sz\n");
        }

        [Fact]
        public void Szxx() => PostsAndStores("szxx");

        // Masff waits 30 s after each post (its own wait).
        [Fact]
        public void Masff() => PostsAndStores("masff", 60, shown: h => h.Address);

        // The house's property name holds the town that the site's area list names.
        [Fact]
        public void Bxxx() => PostsAndStores("bxxx", deletes: true, change: h => h.Wymc = "敦化市丹江小区", shown: h => h.Title + "（敦化）");

        [Fact]
        public void Wz577() => PostsAndStores("wz577");

        // Cylafen finds the user's city on its portal and posts in it; its form asks for a code.
        [Fact]
        public void Cylafen()
        {
            if (string.IsNullOrEmpty(HouseGlobal.CurrentUser.City))
                HouseGlobal.CurrentUser.City = "深圳";
            PostsAndStores("cylafen");
        }

        // A post that Cylafen refuses (a blank title) after the code is typed ends failed.
        [Fact]
        public void CylafenRefusedPostFails()
        {
            HouseGlobal.CurrentUser.City = "深圳";
            Assert.Equal(StringResource.FormError, Post("cylafen", "agent123", 30, new[] { House("") })[0].Status?.Message);
        }

        // HF365 waits 2 × 10 s in each post (its own waits); the sell's page shows its monthly payment (84万 over 240
        // months at 6.55 %).
        [Fact]
        public void HF365() => PostsAndStores("hf365", 50, shown: h => h.DataType == HouseDataType.Sell ? "月供6287元" : h.Title);

        // Sjz98 waits 30 s before each submit (its own wait); its page shows the community, address, floor and floor count.
        [Fact]
        public void Sjz98() => PostsAndStores("sjz98", 60, Encoding.GetEncoding("GBK"), h => h.CommName + " " + h.Address + " 5/18层");

        [Fact]
        public void ZsHouse() => PostsAndStores("zshouse", 30, Encoding.GetEncoding("gb2312"));

        // An estate that ZsHouse's lookup finds once is taken (the site adds no second one of its name).
        [Fact]
        public void ZsHouseTakesTheOneEstateFound()
        {
            HouseData house = House("中山花园两房");
            house.AreaName = "中山花园";
            Assert.True(Post("zshouse", "agent123", 30, new[] { house })[0].Status.IsSuccess);
        }

        [Fact]
        public void Home0577() => PostsAndStores("home0577", deletes: true);

        // Meltaria finds the user's city among its links; its form asks for a code.
        [Fact]
        public void Meltaria()
        {
            if (string.IsNullOrEmpty(HouseGlobal.CurrentUser.City))
                HouseGlobal.CurrentUser.City = "深圳";
            PostsAndStores("meltaria");
        }

        // Taltelor's city code comes from SiteArea.config.
        [Fact]
        public void Taltelor()
        {
            CityCode("taltelor");
            PostsAndStores("taltelor");
        }

        // AqLife waits 120 s before each post (its own wait); its login asks for the seccode.
        [Fact]
        public void AqLife() => PostsAndStores("aqlife", 150, Encoding.GetEncoding("gb2312"));

        // AqLife posts in the district that the property name holds.
        [Fact]
        public void AqLifeTakesTheDistrictOfThePropertyName()
        {
            var post = new AqLifeZjPost { CurrentHouseData = House("a") };
            post.CurrentHouseData.Wymc = "迎江区阳光花园";
            BindingFlags flags = BindingFlags.NonPublic | BindingFlags.Instance;
            var districts = (Dictionary<string, string>)typeof(AqLifeZjPost).GetField("areaDict", flags).GetValue(post);
            districts["市区"] = "29";
            districts["迎江"] = "3";
            Assert.Contains("&districtid=3&", (string)typeof(AqLifeZjPost).GetMethod("GetPostUrl", flags).Invoke(post, null));
        }

        // Qd8's city sub-domain comes from SiteArea.config; it waits 300 s after each submit (its own wait).
        [Fact]
        public void Qd8()
        {
            CityCode("qd8");
            PostsAndStores("qd8", 330);
        }

        // Sytatec's city sub-domain comes from SiteArea.config.
        [Fact]
        public void Sytatec()
        {
            CityCode("sytatec");
            PostsAndStores("sytatec", 30, Encoding.GetEncoding("gb2312"));
        }

        // Eldavexx's city sub-domain comes from SiteArea.config.
        [Fact]
        public void Eldavexx()
        {
            CityCode("eldavexx");
            PostsAndStores("eldavexx", 30, Encoding.GetEncoding("GBK"));
        }

        // The network failing after the captcha is read: the login post gets no answer, the login fails, the typed code is answered.
        [Theory]
        [InlineData("bxxx")]
        [InlineData("home0577")]
        public void ALoginPostWithoutAnswerFailsTheLogin(string site)
        {
            bool answered = false;
            List<PostItem> items = Post(site, "agent123", 30, new[] { House("a") }, type: (args, code) =>
            {
                HttpClient.ProxyUrl = "http://127.0.0.1:1/";
                args.Input(code, (ok, msg) => answered = true);
            });
            HttpClient.ProxyUrl = sites.Proxy;

            Assert.True(answered);
            Assert.Equal("请确认网络连接是否正确，并且检查服务是否打开", Assert.Single(items).Status?.Message);
        }

        [Fact]
        public void AWrongPasswordFailsThePostWithTheSitesMessage()
        {
            List<PostItem> items = Post("szxx", "wrong", 30, new[] { House("a"), House("b") });

            Assert.All(items, i => Assert.Equal("用户名或密码错误", i.Status.Message));
        }
    }
}
