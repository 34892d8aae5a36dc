/*
 * Drives the client's WinForms windows and helpers: where the sale and rent radio buttons sit,
 * export and re-import of houses with images, HouseEdit and DelHouseManage through their controls,
 * and the watermark and refresh-time settings. Tests build a temporary directory holding a 120×80
 * solid blue PNG, and they reach private fields and handlers of forms by reflection. Timers answer
 * the modal windows that a click opens. Settings saved under CityManager.UserPath are removed by
 * Dispose, which xUnit calls after each test.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using HouseClient.WebInfoExtracter;
using HouseClientHelper;
using HouseCommon;
using Xunit;

namespace HouseClient.Tests
{
    public class HouseFormsTests : IDisposable
    {
        // The classes after this one save pictures without a watermark and have no saved refresh times: the settings
        // that the tests enable and save go, with their files.
        public void Dispose()
        {
            new WaterSetting().Save();
            File.Delete(Path.Combine(CityManager.UserPath, WaterSetting.FileName));
            File.Delete(Path.Combine(CityManager.UserPath, RefreshSetting.FileName));
        }

        private static string NewDir()
        {
            // The prefix and a Guid give a new, empty directory on each call.
            string dir = Path.Combine(Path.GetTempPath(), "forms7-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>
        /// The name is fixed, so a second call in the same directory overwrites the file. The
        /// picture is solid blue, so any pixel that is not blue later must have been drawn on it.
        /// </summary>
        private static string NewImage(string dir)
        {
            string file = Path.Combine(dir, "room.png");
            using (Bitmap bmp = new Bitmap(120, 80))
            {
                using (Graphics g = Graphics.FromImage(bmp))
                {
                    g.Clear(Color.Blue);
                }
                bmp.Save(file, ImageFormat.Png);
            }
            return file;
        }

        // 导入网站房源 and 内部采集: 出售 and 出租 lie clear of each other and of the controls beside them, so each takes
        // its own clicks (under Mono a radio button's AutoSize is not applied; it keeps the size it is given).
        [Fact]
        public void SellAndRentChoicesLieClearOfTheirNeighbours()
        {
            // The forms are built but never shown. Find with true searches nested containers, and
            // [0] throws if the control is absent.
            foreach (Form form in new Form[] { new WebInfoImport.WebInfoImportForm(), new HouseManage.SpiderCapture.UI.CaptureMainForm() })
            {
                using (form)
                {
                    foreach (string name in new[] { "rdoSell", "rdoRent" })
                    {
                        Control radio = form.Controls.Find(name, true)[0];
                        // Only siblings in the same parent are compared, since their Bounds share
                        // one coordinate space.
                        foreach (Control other in radio.Parent.Controls)
                        {
                            // The message names the overlapping control, to show which neighbour
                            // takes the click.
                            Assert.True(other == radio || !other.Bounds.IntersectsWith(radio.Bounds), name + " overlaps " + other.Name);
                        }
                    }
                }
            }
        }

        [Fact]
        public void ExportedHousesReadBackWithTheirImages()
        {
            string dir = NewDir();
            string image = NewImage(dir);
            HouseData data = new HouseData { DbId = 7, Title = "两房出租", AreaName = "城东", DataType = HouseDataType.Rent, Price = 2500, BuildArea = 80.5f };
            data.HouseType.RoomCount = 2;
            data.HouseFloor.ProFloor = 5;
            data.CustomerData.CustomerTel = "13800000000";
            data.Images.Add(new HouseImage { LocalImage = image, ImageType = HouseImageEnum.RoomImage });
            // The same file backs both image lists, to check that the import writes it only once.
            data.HouseTypeImages.Add(new HouseImage { LocalImage = image, ImageType = HouseImageEnum.HouseTypeImage });

            string file = Path.Combine(dir, "houses.hdb");
            // Export writes the houses to one file. Read loads them back and writes their pictures
            // into the given directory, pointing LocalImage at the new copies.
            HouseMainHelper.Export(new List<HouseData> { data }, file);
            List<HouseData> list = HouseMainHelper.Read(file, Path.Combine(dir, "imported"));

            HouseData back = Assert.Single(list);
            Assert.Equal("两房出租", back.Title);
            Assert.Equal(HouseDataType.Rent, back.DataType);
            Assert.Equal(2500f, back.Price);
            Assert.Equal(2, back.HouseType.RoomCount);
            Assert.Equal(5, back.HouseFloor.ProFloor);
            Assert.Equal("13800000000", back.CustomerData.CustomerTel);
            // 同一个图片文件只写入一次，两处图片都指向导入后的新文件
            Assert.Single(Directory.GetFiles(Path.Combine(dir, "imported")));
            Assert.Equal(back.Images[0].LocalImage, back.HouseTypeImages[0].LocalImage);
            Assert.NotEqual(image, back.Images[0].LocalImage);
            // The copy lives at a new path but holds the same bytes as the source picture.
            Assert.Equal(File.ReadAllBytes(image), File.ReadAllBytes(back.Images[0].LocalImage));
        }

        // HouseEdit saves the numbers the boxes show, typed ones too (Mono takes up a first typed text late)
        [Fact]
        public void HouseEditSavesTypedNumbers()
        {
            // The same database setup as DatabaseTests, because saving goes through HouseDbHelper.
            DbHelper.Initial();
            HouseDbHelper.InitTalbe();
            using (HouseEdit edit = new HouseEdit())
            {
                edit.Show();
                edit.Controls.Find("txtTitle", true)[0].Text = "三房";
                // Setting Text rather than Value imitates typing into the box.
                edit.Controls.Find("nudRoom", true)[0].Text = "3";
                ((Button)edit.Controls.Find("btnSave", true)[0]).PerformClick();
                // After the save, CurrentData carries the DbId of the saved row, so the stored
                // room count can be read back.
                Assert.Equal(3, HouseDbHelper.GetHouseData(edit.CurrentData.DbId).HouseType.RoomCount);
            }
        }

        // 清空房源 picks by the days the box shows, typed ones too: a house saved today is not older than 1 day.
        [Fact]
        public void ClearingHousesTakesTheTypedDays()
        {
            DbHelper.Initial();
            HouseDbHelper.InitTalbe();
            using (HouseEdit edit = new HouseEdit())
            using (DelHouseManage manage = new DelHouseManage())
            using (Timer answer = new Timer { Interval = 100 })
            {
                edit.Show();
                edit.Controls.Find("txtTitle", true)[0].Text = "今天的房源";
                ((Button)edit.Controls.Find("btnSave", true)[0]).PerformClick();
                // A modal dialog runs its own message loop, so the timer keeps ticking while the
                // dialog waits, and each tick answers every open modal form with Yes.
                answer.Tick += (s, e) => Application.OpenForms.Cast<Form>().Where(f => f.Modal).ToList().ForEach(f => f.DialogResult = DialogResult.Yes);
                answer.Start();
                // The manager is tied to the edit window before the days are typed and the delete
                // is clicked.
                manage.Initial(edit, null);
                manage.Show();
                manage.Controls.Find("nudDays", true)[0].Text = "1";
                ((Button)manage.Controls.Find("btnDelete", true)[0]).PerformClick();
                // The house saved moments ago survives a delete of houses older than 1 day.
                Assert.NotNull(HouseDbHelper.GetHouseData(edit.CurrentData.DbId));
            }
        }

        [Fact]
        public void WatermarkIsDrawnOnlyWhenEnabled()
        {
            string image = NewImage(NewDir());
            byte[] before = File.ReadAllBytes(image);

            new WaterSetting { Enabled = false, WaterText = "水印" }.DrawImage(image);
            // With Enabled false, DrawImage leaves the file byte for byte as it was.
            Assert.Equal(before, File.ReadAllBytes(image));

            // Full alpha and a 20-point font make the mark plainly visible against the blue.
            new WaterSetting { Enabled = true, WaterText = "水印", Alpha = 255, FontSize = 20 }.DrawImage(image);
            using (Bitmap bmp = (Bitmap)ImageDeal.GetImageFromFile(image))
            {
                Assert.Equal(120, bmp.Width);
                // The corner pixel stays blue, so the mark is not drawn at the top left.
                Assert.Equal(Color.Blue.ToArgb(), bmp.GetPixel(2, 2).ToArgb());
                bool marked = false;
                // Scans the lower right quarter, x 60 to 119 and y 40 to 79, and stops at the
                // first pixel that is not blue.
                for (int x = 60; x < 120 && !marked; x++)
                {
                    for (int y = 40; y < 80 && !marked; y++)
                    {
                        marked = bmp.GetPixel(x, y).ToArgb() != Color.Blue.ToArgb();
                    }
                }
                Assert.True(marked);
            }
        }

        // A watermark saved in 水印设置 applies to the next picture saved, through the handler that MainForm binds at its start.
        [Fact]
        public void SavedWatermarkAppliesToTheNextPicture()
        {
            BindingFlags flags = BindingFlags.NonPublic | BindingFlags.Instance;
            // The delegate is bound to this instance while Enabled is false, so a mark can appear
            // later only if the form's save changes this same object.
            WaterSetting.Instance.Enabled = false;
            WaterDelegate handler = new WaterDelegate(WaterSetting.Instance.DrawImage);
            using (WaterForm form = new WaterForm())
            {
                ((CheckBox)typeof(WaterForm).GetField("cbEnabled", flags).GetValue(form)).Checked = true;
                ((TextBox)typeof(WaterForm).GetField("txtText", flags).GetValue(form)).Text = "水印";
                // Runs the save handler directly with a null sender, as a click on the button
                // would.
                typeof(WaterForm).GetMethod("btnSave_Click", flags).Invoke(form, new object[] { null, EventArgs.Empty });
            }
            string image = NewImage(NewDir());
            byte[] before = File.ReadAllBytes(image);
            handler(image);
            Assert.NotEqual(before, File.ReadAllBytes(image));
        }

        [Fact]
        public void SettingsSurviveAReload()
        {
            new WaterSetting { Enabled = true, WaterText = "某某地产", Alpha = 100 }.Save();
            // Load reads the saved file into a new object, whose values must match what was saved.
            WaterSetting water = WaterSetting.Load();
            Assert.True(water.Enabled);
            Assert.Equal("某某地产", water.WaterText);
            Assert.Equal(100, water.Alpha);

            // Keys are hours and values are the minutes in that hour, so 9 → {0, 30} stands for
            // 9:00 and 9:30.
            RefreshSetting.Save(new Dictionary<int, List<int>> { { 9, new List<int> { 0, 30 } }, { 14, new List<int> { 15 } } });
            Dictionary<int, List<int>> times = RefreshSetting.Load();
            Assert.Equal(new List<int> { 0, 30 }, times[9]);
            Assert.Equal(new List<int> { 15 }, times[14]);

            // Each user has his own settings: the next one to log in, who saved none, gets the defaults, not the watermark or
            // the personal-listing interval of the one before.
            HouseUser user = HouseGlobal.CurrentUser;
            // A value other than 10 shows that Load resets the interval to 10 for a user with no
            // saved file.
            ExtracterConfig.Interval = 5;
            // A Guid in the name gives a user with no settings folder yet.
            HouseGlobal.CurrentUser = new HouseUser { UserName = "colleague-" + Guid.NewGuid().ToString("N") };
            try
            {
                // WaterSetting.Instance follows CurrentUser, so the watermark enabled above does
                // not carry over.
                Assert.False(WaterSetting.Instance.Enabled);
                ExtracterConfig.Load();
                Assert.Equal(10, ExtracterConfig.Interval);
            }
            finally
            {
                // UserPath points at the new user's folder here, and the folder is removed with
                // everything in it.
                Directory.Delete(CityManager.UserPath, true);
                HouseGlobal.CurrentUser = user;
                ExtracterConfig.Interval = 10;
            }
            // Back on the first user, Instance again gives that user's saved text.
            Assert.Equal("某某地产", WaterSetting.Instance.WaterText);
        }
    }
}
