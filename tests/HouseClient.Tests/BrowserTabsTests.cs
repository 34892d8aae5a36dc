using System;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using HouseClient.WebInfoImport;
using HouseCommon;
using Xunit;

namespace HouseClient.Tests
{
    public class BrowserTabsTests : IDisposable
    {
        private readonly string city = "b12test" + Guid.NewGuid().ToString("N");
        private readonly string listFile = Path.Combine(CityManager.CurrentPath, SelectHouseList.FileName);

        public BrowserTabsTests()
        {
            HouseGlobal.CurrentUser = new HouseUser { UserId = 7, UserName = "demo", Password = "demo 123", City = city };
        }

        public void Dispose()
        {
            File.Delete(listFile);
            string dir = Path.Combine(CityManager.CurrentPath, city);
            if (Directory.Exists(dir))
            {
                Directory.Delete(dir, true);
            }
        }

        // MainForm "SelectHouseList": the chosen list's URL gets the site's city code from AreaManager.CheckSite,
        // then a link in it opens as a detail page only when it matches the site's pattern for that list type.
        [Fact]
        public void SelectedListGetsCityCodeAndOnlyDetailLinksOpenAsHouses()
        {
            File.WriteAllText(listFile, "<HouseList><WebSite EnName=\"demosite\" Name=\"示例网\" RentReg=\"/rent/(\\d+)\\.html\">"
                + "<List Type=\"Rent\" Name=\"个人出租\" Url=\"http://{0}.demosite.test/rent/\"/>"
                + "<List Type=\"collect\" Url=\"http://{0}.demosite.test/sale/\"/></WebSite></HouseList>");
            File.WriteAllText(Path.Combine(HouseAreaManager.GetCurrentPath, "SiteArea.config"), "demosite=hz\n");

            HouseListUrl item = Assert.Single(SelectHouseList.GetLists(WebSiteType.Rent, HouseDataSubType.None));
            string code = null;
            Assert.True(AreaManager.Instance.CheckSite(item.WebSite.EnName, ref code));
            Assert.Equal("http://hz.demosite.test/rent/", string.Format(item.Url, code));

            Regex reg = null;
            Assert.True(item.WebSite.CheckIsRightUrl("http://hz.demosite.test/rent/4711.html", item.WebSiteType, ref reg));
            Assert.Equal("4711", reg.Match("http://hz.demosite.test/rent/4711.html").Groups[1].Value);
            Assert.False(item.WebSite.CheckIsRightUrl("http://hz.demosite.test/rent/?page=2", item.WebSiteType, ref reg));
            // No sell pattern for this site: no sell link counts as a house page.
            Assert.False(item.WebSite.CheckIsRightUrl("http://hz.demosite.test/rent/4711.html", WebSiteType.collect, ref reg));
        }

        // SelectHouseList: where the data folder has no list file nor city codes, those shipped with the program serve.
        [Fact]
        public void ShippedListsAndCityCodesServeWhereTheDataFolderHasNone()
        {
            HouseGlobal.CurrentUser.City = "杭州";
            HouseListUrl item = Assert.Single(SelectHouseList.GetLists(WebSiteType.Rent, HouseDataSubType.None));
            string code = null;
            Assert.True(AreaManager.Instance.CheckSite(item.WebSite.EnName, ref code));
            Assert.Equal("http://hz.qd8.com.cn/fangwucz/", string.Format(item.Url, code));
        }

        // The company's list pages carry the user; a reminder's URL keeps its own query.
        [Fact]
        public void PartnerPagesCarryTheUser()
        {
            Assert.Equal(StringResource.ServerHost + "user/sharehouse.aspx?username=demo&password=demo+123",
                         HouseListForm.GetPartnerUrl(HousePartnerType.ShareHouse, string.Empty));
            Assert.Equal("http://127.0.0.1:8090/user/rentedhouse.aspx?id=2&username=demo&password=demo+123",
                         HouseListForm.GetPartnerUrl(HousePartnerType.LiveMySelf, "http://127.0.0.1:8090/user/rentedhouse.aspx?id=2"));
        }

        // ImportSoufunHouse: a rent page is read into a house of the current user and handed, on the main window's
        // thread, to the handler that downloads its images and saves it.
        [Fact]
        public void ImportedPageBecomesAHouseHandedToTheSaveHandler()
        {
            string html = "<html><head><title>页面</title></head><body><h1>西溪花园 两室一厅</h1><ul>"
                + "<li>租金：3200元/月</li><li>面积：89.5平米</li><li>户型：2室1厅1卫</li><li>楼层：5/18层</li>"
                + "<li>小区：西溪花园</li><li>联系人：王先生</li><li>电话：13800000000</li><li>租金：9999元/月</li></ul>"
                + "<img src=\"/pic/1.jpg\"></body></html>";
            string url = "http://hz.demosite.test/rent/4711.html";
            HouseData data = WebInfoImportBase.Create(HouseDataType.Rent).Import(Openlab.Utils.Html.HtmlDocument.Create(html), url, "demosite");

            Assert.Equal(HouseDataType.Rent, data.DataType);
            Assert.Equal(7, data.UserId);
            Assert.Equal("西溪花园 两室一厅", data.Title);
            Assert.Equal(3200f, data.Price);
            Assert.Equal(89.5f, data.BuildArea);
            Assert.Equal(2, data.HouseType.RoomCount);
            Assert.Equal(5, data.HouseFloor.ProFloor);
            Assert.Equal("西溪花园", data.CommName);
            Assert.Equal("13800000000", data.CustomerData.CustomerTel);
            Assert.Equal("demosite4711", data.Id);
            // Saved as a new house of now, as 新增房源 gives, so its new row shows the time.
            Assert.InRange(data.CreateTime, DateTime.Now.AddMinutes(-1), DateTime.Now);
            Assert.Equal(data.CreateTime, data.UpdateTime);
            Assert.Equal("http://hz.demosite.test/pic/1.jpg", Assert.Single(data.Images).Image);

            using (Form main = new Form())
            {
                IntPtr handle = main.Handle;
                string savedSite = null;
                WebInfoImportBase.DownloadImgAndSaveDBHandlerControl = main;
                WebInfoImportBase.DownloadImgAndSaveDBHandler = (d, site, callback) => { savedSite = site; callback(d); };
                HouseData done = null;
                WebInfoImportBase.Save(data, "demosite", d => done = d);
                Assert.Equal("demosite", savedSite);
                Assert.Same(data, done);
            }
        }

        // ImportSoufunHouse and 内部采集: an address whose page can't be had fails (the form logs it as failed, the capture
        // tab shows 抓取失败) rather than giving a page.
        [Fact]
        public void AnAddressThatFailsGivesNoPage()
        {
            Assert.Throws<System.Net.WebException>(() => PostHouseDataManager.GetCurrentProxyDocumentProc("b12none", CompanyServerFixture.NothingListens() + "house/1.html"));
            Assert.Throws<System.Net.WebException>(() => HouseClient.HouseManage.SpiderCapture.UI.CaptureMainForm.Capture(CompanyServerFixture.NothingListens() + "house/1.html", HouseDataType.Sell));
        }

        /// <summary>A site whose login accepts only the password "ok".</summary>
        public class LoginOnlyPost : HousePostBase
        {
            public LoginOnlyPost() : base(Encoding.UTF8)
            {
            }

            protected override void LoginProc()
            {
                LoginCallback(CurrentSiteUser.Password == "ok", CurrentSiteUser.Password == "ok" ? string.Empty : "密码错误");
            }

            protected override void PostHouseData()
            {
            }
        }

        // LoginWebSite: a stored account is logged in by its site's own login, whose answer comes back.
        [Fact]
        public void AutoLoginUsesTheSiteClassLogin()
        {
            HousePostBaseManager.CreateManager.PostClasses["b12login"] = typeof(LoginOnlyPost).AssemblyQualifiedName;
            string result = null;
            AutoLoginForm.Login(new SiteUserInfo { SiteName = "b12login", UserName = "u", Password = "ok" }, (ok, msg) => result = ok + msg);
            Assert.Equal("True", result);
            Assert.True(PostHouseDataManager.GetCurrentProxyStateProc("b12login"));
            AutoLoginForm.Login(new SiteUserInfo { SiteName = "b12login", UserName = "u", Password = "x" }, (ok, msg) => result = ok + msg);
            Assert.Equal("False密码错误", result);
            // Only a login that succeeded counts for the import.
            Assert.False(PostHouseDataManager.GetCurrentProxyStateProc("b12login"));
            AutoLoginForm.Login(new SiteUserInfo { SiteName = "nosuchsite", UserName = "u" }, (ok, msg) => result = ok + msg);
            Assert.Equal("False不支持该网站：nosuchsite", result);
        }
    }
}
