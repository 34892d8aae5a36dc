/*
 * Runs the client's cloud path end to end against the server fixture that the class shares. It
 * covers saving, listing, fetching, editing, deleting, clearing, importing and sharing houses,
 * follow-ups, and picking a cloud host from settings. Most tests call UseCloud first, which writes
 * static globals (current user, server hosts, picture host) and sets up the local tables again,
 * and Dispose puts the save mode back to local after each test. CouldHelper answers by marshalling
 * onto InvokeControl, so a test gives it a form whose handle exists and then polls with WaitFor,
 * which pumps messages so those answers can run.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using HouseClient.CouldAres;
using HouseCommon;
using Melrovik.Client.Controls;
using Xunit;

namespace HouseClient.Tests
{
    /// <summary>
    /// IClassFixture gives every test in the class the same CompanyServerFixture instance, and
    /// IDisposable makes xUnit call Dispose after each test.
    /// </summary>
    public class CloudTests : IClassFixture<CompanyServerFixture>, IDisposable
    {
        /// <summary>
        /// Supplies Host, the base address that the tests build addresses from: it is trimmed of a
        /// trailing slash for ServerIps and has paths appended directly elsewhere.
        /// </summary>
        private readonly CompanyServerFixture fixture;

        public CloudTests(CompanyServerFixture fixture)
        {
            this.fixture = fixture;
            // xUnit builds a new instance for each test, so this database setup runs before every
            // test.
            DbHelper.Initial();
            HouseDbHelper.InitTalbe();
        }

        // The classes after this one save and read local houses.
        public void Dispose() => HouseGlobal.CurrentUser.SaveModel = HouseSaveMode.Local;

        // The stand-in's demo account in cloud mode; the cloud and its picture host are the stand-in.
        private void UseCloud()
        {
            // SaveModel Net sends the helpers to the cloud instead of the local database, logging
            // in as the demo account.
            HouseGlobal.CurrentUser = new HouseUser { UserId = 1, UserName = "demo", Password = "demo123", City = "Hangzhou", ServerId = 1, RegisterTime = new DateTime(2024, 1, 1), SaveModel = HouseSaveMode.Net };
            // Both host lists point at the fixture without a trailing slash, because callers
            // append their own paths.
            HouseGlobal.ServerIps = HouseGlobal.MainServerIps = new[] { fixture.Host.TrimEnd('/') };
            // The format item takes the server, and the picture path is appended after "path=".
            CouldHelper.OssImageHost = fixture.Host + "Handler/OssImage.ashx?server={0}&path=";
            // Run again after the user and save mode change, so the table setup sees the cloud
            // user.
            HouseDbHelper.InitTalbe();
        }

        // CouldHelper answers through InvokeControl: the messages are pumped while waiting.
        internal static void WaitFor(Func<bool> done)
        {
            // Waits at most 3000 rounds of 10 ms, about 30 s; DoEvents lets callbacks posted to
            // this thread run.
            for (int i = 0; i < 3000 && !done(); i++)
            {
                Application.DoEvents();
                Thread.Sleep(10);
            }
            // Checks the condition once more, so a timeout fails the test instead of letting it go
            // on with unset results.
            Assert.True(done());
        }

        [Fact]
        public void HouseWithAnImageIsSavedListedFetchedAndDeletedThroughTheCloud()
        {
            UseCloud();
            // No rented-house reminders: MainForm's reminder would wait for the window after the test has closed it.
            StringResource.ServerHost = CompanyServerFixture.NothingListens();
            using (MainForm form = new MainForm())
            {
                int answers = 0;
                CouldHelper.InvokeControl = form;
                // Wraps the form's own list handler and counts its calls, so each search can be
                // awaited as answers reaching 1, 2, 3.
                CouldHelper.Handler = (ok, page) => { form.NetSeachHandler(ok, page); answers++; };
                // Reading Handle creates the window, which marshalling onto the form needs.
                Assert.NotEqual(IntPtr.Zero, form.Handle);
                string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".jpg");
                using (Bitmap bmp = new Bitmap(8, 8))
                {
                    // Random pixels make the picture's bytes, and so its Md5, differ from run to
                    // run.
                    bmp.SetPixel(1, 1, Color.FromArgb(new Random().Next()));
                    bmp.SetPixel(2, 2, Color.FromArgb(new Random().Next()));
                    bmp.Save(file, ImageFormat.Png);
                }
                HouseData data = new HouseData { Title = "云端花园 3室", CommName = "云端花园", AreaName = "西湖", Price = 200, BuildArea = 90 };
                data.HouseFloor.ProFloor = 5;
                data.HouseFloor.FloorNum = 18;
                data.HouseType.RoomCount = 3;
                data.Images.Add(new HouseImage { LocalImage = file, ImageType = HouseImageEnum.RoomImage });
                bool? saved = null;
                // A successful save fills in data.DbId and the image's Md5, which are read next.
                CouldHelper.SaveHouseData(data, (ok, o) => saved = ok);
                WaitFor(() => saved != null);
                Assert.True(saved);
                int id = data.DbId;
                string md5 = data.Images[0].Md5;
                // The copy that CouldHelper keeps names the picture in the house's folder, the one a watermark is drawn on.
                Assert.Equal(Path.Combine(DBKey.Default.ImagePath, id.ToString()), Path.GetDirectoryName(HouseDbHelper.GetHouseData(id).Images[0].LocalImage));

                // A restart with an empty local database: no local house, image file or picture cache.
                HouseDbHelper.Delete(id);
                // Removes the house folder and the Md5-named cached picture, so whatever comes
                // back must come from the cloud.
                Directory.Delete(Path.Combine(DBKey.Default.ImagePath, id.ToString()), true);
                File.Delete(Path.Combine(CityManager.CurrentPath, "crc", "2401", "01", md5));

                // The grid and the event handlers are private, so they are reached by reflection.
                DevDataGridView grid = (DevDataGridView)typeof(MainForm).GetField("dataGrid", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
                MethodInfo search = typeof(MainForm).GetMethod("btnSearch_Click", BindingFlags.NonPublic | BindingFlags.Instance);
                search.Invoke(form, new object[] { null, EventArgs.Empty });
                WaitFor(() => answers == 1);
                // Single also checks that the house is listed exactly once.
                HouseData listed = grid.Rows.Cast<DataGridViewRow>().Select(r => r.Tag as HouseData).Single(h => h.DbId == id);
                Assert.Equal(3, listed.HouseType.RoomCount);

                // 备份全部房源 in cloud mode takes the houses the cloud lists, fetched: this one, not kept here, too.
                List<HouseData> fetched = null;
                HouseMainHelper.GetCloudHouses(list => fetched = list);
                WaitFor(() => fetched != null);
                HouseData back = fetched.Single(h => h.DbId == id);
                // "5/18" is ProFloor 5 over FloorNum 18, as set before saving.
                Assert.Equal("5/18", back.HouseFloor.ToString());
                Assert.Equal(3, back.HouseType.RoomCount);
                // A watermark, when one is set, keeps the downloaded original as <file>.source.
                string local = Assert.Single(back.Images).LocalImage;
                // Compares with the file that was uploaded: the .source copy when a watermark was
                // drawn, otherwise the downloaded file itself.
                Assert.Equal(File.ReadAllBytes(file), File.ReadAllBytes(File.Exists(local + ".source") ? local + ".source" : local));

                // Edited in the main window, the house keeps its picture in the cloud, though the listed house names a file
                // this machine no longer has: the edit starts from the copy that CouldHelper keeps.
                File.Delete(file);
                // A status set in the grid reaches the cloud; the edit starts from the house with that status.
                int statusRow = grid.Rows.Cast<DataGridViewRow>().Single(r => ((HouseData)r.Tag).DbId == id).Index;
                grid.Rows[statusRow].Cells["HouseStatus"].Value = "重点推荐";
                // Setting the cell value alone raises no event, so the end-edit handler is invoked
                // by hand for that cell.
                typeof(MainForm).GetMethod("dataGrid_CellEndEdit", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, new object[] { grid, new DataGridViewCellEventArgs(grid.Columns["HouseStatus"].Index, statusRow) });
                string cloudStatus = null;
                // Asks the cloud up to 50 times until the new status shows; cloudStatus is reset
                // each round so WaitFor waits for that round's answer.
                for (int i = 0; i < 50 && cloudStatus != "重点推荐"; i++)
                {
                    cloudStatus = null;
                    CouldHelper.GetDataList(new HouseListRequest(), (ok, page) => cloudStatus = ((HouseListPage)page).List.Single(h => h.DbId == id).Status);
                    WaitFor(() => cloudStatus != null);
                }
                Assert.Equal("重点推荐", cloudStatus);
                MethodInfo save = typeof(HouseEdit).GetMethod("btnSave_Click", BindingFlags.NonPublic | BindingFlags.Instance);
                using (System.Windows.Forms.Timer saver = new System.Windows.Forms.Timer { Interval = 200 })
                {
                    // The double-click opens the editor and waits on it, so this timer finds the
                    // first open HouseEdit, stops itself so it saves only once, and clicks save.
                    saver.Tick += (s, e) => Application.OpenForms.OfType<HouseEdit>().Take(1).ToList().ForEach(f => { saver.Stop(); save.Invoke(f, new object[] { null, EventArgs.Empty }); });
                    saver.Start();
                    int row = grid.Rows.Cast<DataGridViewRow>().Single(r => ((HouseData)r.Tag).DbId == id).Index;
                    // Column 1 of the house's row; the handler opens the editor for the row's
                    // house.
                    typeof(MainForm).GetMethod("dataGrid_CellDoubleClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, new object[] { grid, new DataGridViewCellEventArgs(1, row) });
                    // Saving from the editor leads to a second call of the list handler.
                    WaitFor(() => answers == 2);
                }
                HouseData edited = null;
                CouldHelper.GetHouseData(id, h => edited = h);
                WaitFor(() => edited != null);
                // One saved image means the picture was kept even though its local file is gone.
                Assert.Single(edited.HouseSaveImages);
                Assert.Equal("重点推荐", edited.Status);

                bool deleted = false;
                CouldHelper.Delete(new List<int> { id }, () => deleted = true);
                WaitFor(() => deleted);
                search.Invoke(form, new object[] { null, EventArgs.Empty });
                // The search after the delete is the handler's third answer.
                WaitFor(() => answers == 3);
                Assert.DoesNotContain(grid.Rows.Cast<DataGridViewRow>(), r => ((HouseData)r.Tag).DbId == id);
                // The deleted house, still kept here, is not backed up.
                fetched = null;
                HouseMainHelper.GetCloudHouses(list => fetched = list);
                WaitFor(() => fetched != null);
                // The house is still kept locally but no longer listed by the cloud, so it is not
                // backed up.
                Assert.DoesNotContain(fetched, h => h.DbId == id);
            }
        }

        // 清空房源 in cloud mode picks from the houses that the cloud lists, as filtered, and deletes them in the cloud.
        [Fact]
        public void ClearingHousesInCloudModeDeletesTheChosenOnesInTheCloud()
        {
            UseCloud();
            using (Form invoker = new Form())
            using (DelHouseManage manage = new DelHouseManage())
            using (System.Windows.Forms.Timer answer = new System.Windows.Forms.Timer { Interval = 100 })
            {
                // Only CouldHelper needs a window here, so a bare form serves as the invoker.
                CouldHelper.InvokeControl = invoker;
                Assert.NotEqual(IntPtr.Zero, invoker.Handle);
                List<int> ids = new List<int>();
                // Two rental houses that differ only in status; just the first matches the status
                // filter chosen below.
                foreach (string status in new[] { "推荐", "有效" })
                {
                    HouseData data = new HouseData { Title = "云端清空 " + status, DataType = HouseDataType.出租, Status = status };
                    bool? saved = null;
                    CouldHelper.SaveHouseData(data, (ok, o) => saved = ok);
                    WaitFor(() => saved != null);
                    ids.Add(data.DbId);
                }
                // The confirmation and the count are answered Yes.
                answer.Tick += (s, e) => Application.OpenForms.Cast<Form>().Where(f => f.Modal).ToList().ForEach(f => f.DialogResult = DialogResult.Yes);
                // The timer answers Yes to every modal form it finds, which lets the confirmation
                // dialogs close.
                answer.Start();
                ((ComboBox)manage.Controls.Find("cbDataType", true)[0]).SelectedItem = "出租";
                ((ComboBox)manage.Controls.Find("cbStatus", true)[0]).SelectedItem = "推荐";
                typeof(DelHouseManage).GetMethod("btnDelete_Click", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(manage, new object[] { null, EventArgs.Empty });
                // The dialog reports OK once the deletion in the cloud has finished.
                WaitFor(() => manage.DialogResult == DialogResult.OK);
                List<HouseData> fetched = null;
                HouseMainHelper.GetCloudHouses(list => fetched = list);
                WaitFor(() => fetched != null);
                Assert.DoesNotContain(fetched, h => h.DbId == ids[0]);
                // The house whose status did not match the filter is still in the cloud.
                Assert.Contains(fetched, h => h.DbId == ids[1]);
            }
        }

        // In cloud mode the edit dialog saves a new house and an edit to the cloud; the copy that CouldHelper keeps
        // is not among the local houses. Each edit gets a copy of the house, as the main window's edits do.
        [Fact]
        public void EditDialogSavesToTheCloudAndLeavesTheLocalHouses()
        {
            UseCloud();
            // A random suffix keeps the title unique, so the local check at the end cannot match
            // houses from other runs.
            string title = "云端编辑 " + Guid.NewGuid().ToString("N").Substring(0, 6);
            MethodInfo save = typeof(HouseEdit).GetMethod("btnSave_Click", BindingFlags.NonPublic | BindingFlags.Instance);
            using (Form invoker = new Form())
            {
                CouldHelper.InvokeControl = invoker;
                Assert.NotEqual(IntPtr.Zero, invoker.Handle);
                HouseData data = new HouseData { Title = title };
                foreach (float price in new[] { 150f, 155f })
                {
                    data.Price = price;
                    using (HouseEdit edit = new HouseEdit())
                    {
                        // Each round binds a fresh clone and keeps it in data; the second clone
                        // carries the DbId given by the first save, so that save updates the same
                        // house.
                        edit.BindHouseData(data = data.Clone(false));
                        edit.Show();
                        save.Invoke(edit, new object[] { null, EventArgs.Empty });
                        // IsSave turns true once the cloud has answered the save.
                        WaitFor(() => edit.IsSave);
                    }
                }
                HouseData back = null;
                CouldHelper.GetHouseData(data.DbId, h => back = h);
                WaitFor(() => back != null);
                // 155 is the second round's price, so the edit reached the cloud.
                Assert.Equal(155f, back.Price);
            }
            HouseGlobal.CurrentUser.SaveModel = HouseSaveMode.Local;
            // Back in local mode, the local tables are read to check that nothing was written
            // there.
            HouseDbHelper.InitTalbe();
            Assert.DoesNotContain(HouseDbHelper.GetLocalHouseData(DBKey.Init(1), true, false, 1, null, 1, out int count, 0, null, 0), h => h.Title == title);
        }

        // A house saved again later (the server's clock 11 s on) reaches the cloud with its change.
        [Fact]
        public void AHouseSavedAgainLaterReachesTheCloud()
        {
            UseCloud();
            using (Form invoker = new Form())
            {
                CouldHelper.InvokeControl = invoker;
                Assert.NotEqual(IntPtr.Zero, invoker.Handle);
                HouseData data = new HouseData { Title = "云端再存" };
                // Keeps the server time so it can be restored after the loop.
                DateTime srvTime = HouseGlobal.SrvDateTime;
                foreach (int seconds in new[] { 0, 11 })
                {
                    // The first save uses the server time as it is; the second uses it plus 11 s.
                    HouseGlobal.SrvDateTime = srvTime.AddSeconds(seconds);
                    // Prices 150 and 161; the fetched 161 proves that the later save was applied.
                    data.Price = 150 + seconds;
                    bool? saved = null;
                    CouldHelper.SaveHouseData(data, (ok, o) => saved = ok);
                    WaitFor(() => saved != null);
                }
                HouseGlobal.SrvDateTime = srvTime;
                HouseData back = null;
                CouldHelper.GetHouseData(data.DbId, h => back = h);
                WaitFor(() => back != null);
                Assert.Equal(161f, back.Price);
            }
        }

        // Run as a server (IsServer in the program's settings), the client takes the cloud host that ServerIds numbers.
        [Fact]
        public void RunAsAServerTheClientTakesTheCloudHostThatServerIdsNumbers()
        {
            string config = Path.GetTempFileName();
            File.WriteAllText(config, "<configuration><appSettings><add key='IsServer' value='true'/><add key='ServerIds' value='2'/><add key='ServerIps' value='http://cloud1,http://cloud2'/></appSettings></configuration>");
            // A new AppDomain reads this temporary file as its configuration, so the client starts
            // up with IsServer set.
            AppDomain server = AppDomain.CreateDomain("server", null, new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory, ConfigurationFile = config });
            try
            {
                // The delegate runs inside the other domain, and the host string comes back
                // through the domain's data slots.
                server.DoCallBack(() => AppDomain.CurrentDomain.SetData("host", CouldHelper.GetServerIp()));
                // ServerIds 2 selects the second entry of ServerIps.
                Assert.Equal("http://cloud2", server.GetData("host"));
            }
            finally
            {
                // Unloads the domain before deleting the file that it uses as its configuration.
                AppDomain.Unload(server);
                File.Delete(config);
            }
        }

        // In cloud mode the houses of a backup file are imported into the cloud; a file without houses is done at once (0 imported).
        [Fact]
        public void ABackupFileIsImportedIntoTheCloudInCloudMode()
        {
            UseCloud();
            string title = "云端导入 " + Guid.NewGuid().ToString("N").Substring(0, 6);
            string file = Path.Combine(Path.GetTempPath(), title + ".hdb");
            // Writes a backup file that holds just one house with the unique title.
            HouseMainHelper.Export(new List<HouseData> { new HouseData { Title = title } }, file);
            using (Form invoker = new Form())
            {
                CouldHelper.InvokeControl = invoker;
                Assert.NotEqual(IntPtr.Zero, invoker.Handle);
                List<HouseData> saved = null;
                HouseMainHelper.ImportToCloud(file, list => saved = list);
                WaitFor(() => saved != null);
                HouseData back = null;
                // Assert.Single also checks that the import produced exactly one saved house.
                CouldHelper.GetHouseData(Assert.Single(saved).DbId, h => back = h);
                WaitFor(() => back != null);
                Assert.Equal(title, back.Title);

                HouseMainHelper.Export(new List<HouseData>(), file);
                saved = null;
                HouseMainHelper.ImportToCloud(file, list => saved = list);
                // There is no WaitFor here: with no houses the callback has already run before
                // ImportToCloud returns.
                Assert.Empty(saved);
            }
        }

        [Fact]
        public void FollowUpIsSavedAndListedInTheCloudInCloudMode()
        {
            UseCloud();
            // A random house id keeps follow-ups from earlier runs out of the list.
            int houseId = new Random().Next(1000000, int.MaxValue);
            HouseFollowUpSearchArgs args = new HouseFollowUpSearchArgs { HouseId = houseId, UserId = 1 };

            // Code 200 is the answer for a successful save.
            Assert.Equal(200, HouseFollowUpM.SaveHouseFollowUp(new HouseFollowUpAddArgs { HouseFollowUp = new HouseFollowUp { HouseId = houseId, Content = "带看一次", CreateTime = DateTime.Now } }).Code);

            Assert.Equal("带看一次", Assert.Single(HouseFollowUpM.GetHouseFollowUpList(args).List).Content);
            // The local follow-up list stays empty in cloud mode; a null List counts as empty.
            Assert.Empty(HouseDbHelper.GetHouseFollowUpList(args).List ?? new List<HouseFollowUp>());
        }

        // A house shared in the share dialog shows on the shared-houses page of the colleague with that mobile number;
        // a number that no user has is refused.
        [Fact]
        public void SharedHouseShowsOnTheColleaguesSharedHousesPage()
        {
            UseCloud();
            // Sharing goes through StringResource.ServerHost, so it points at the fixture.
            StringResource.ServerHost = fixture.Host;
            string title = "共享花园 " + Guid.NewGuid().ToString("N").Substring(0, 6);
            using (ShareHouse dialog = new ShareHouse(new List<HouseData> { new HouseData { Title = title, Price = 300, BuildArea = 88 } }))
            using (System.Windows.Forms.Timer closer = new System.Windows.Forms.Timer { Interval = 200 })
            {
                // Closes the message box that the dialog shows.
                closer.Tick += (s, e) => Application.OpenForms.Cast<Form>().Where(f => f.Modal).ToList().ForEach(f => f.Close());
                closer.Start();
                TextBox mobile = (TextBox)typeof(ShareHouse).GetField("txtMobileNo", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(dialog);
                MethodInfo share = typeof(ShareHouse).GetMethod("btnShare_Click", BindingFlags.NonPublic | BindingFlags.Instance);
                mobile.Text = "13900000009";
                share.Invoke(dialog, new object[] { null, EventArgs.Empty });
                // With a number that no user has, the dialog stays open and DialogResult remains
                // None.
                Assert.Equal(DialogResult.None, dialog.DialogResult);
                mobile.Text = "13900000000";
                share.Invoke(dialog, new object[] { null, EventArgs.Empty });
                // The colleague's number is accepted and the dialog sets OK.
                Assert.Equal(DialogResult.OK, dialog.DialogResult);
            }
            using (WebClient client = new WebClient { Encoding = System.Text.Encoding.UTF8 })
                Assert.Contains(title, client.DownloadString(fixture.Host + "user/sharehouse.aspx?username=colleague&password=colleague123"));
        }

        [Fact]
        public void SaveHouseFollowUpAnswers500WhenTheCloudFails()
        {
            // An address where nothing listens makes the request fail.
            HouseGlobal.ServerIps = new[] { CompanyServerFixture.NothingListens() };
            HouseGlobal.CurrentUser = new HouseUser { ServerId = 1, UserName = "demo", Password = "pw" };
            // The failure comes back as Code 500 instead of an exception.
            Assert.Equal(500, CouldHelper.SaveHouseFollowUp(new HouseFollowUpAddArgs()).Code);
        }
    }
}
