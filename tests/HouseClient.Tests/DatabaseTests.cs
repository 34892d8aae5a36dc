/*
 * Exercises HouseDbHelper against the local database that the constructor prepares; xUnit builds a
 * new instance for each test, so DbHelper.Initial and HouseDbHelper.InitTalbe run before every
 * test. Houses are saved with SaveHouseData, which sets DbId, and are read back either by
 * GetHouseData or by GetLocalHouseData with a where text, page number and sort column. Post
 * records written by UpdatePost feed the HasPosted filter, CheckIsPost and the delete calls. The
 * static WaterHandler hook and PageSize are swapped in for one test each and put back in a finally
 * block.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Xunit;

namespace HouseClient.Tests
{
    public class DatabaseTests
    {
        // Every test works on houses of its own user id, read through DBKey.Init(userId).
        private static readonly Random Ran = new Random();

        public DatabaseTests()
        {
            DbHelper.Initial();
            HouseDbHelper.InitTalbe();
        }

        /// <summary>
        /// Builds the title as commName, a space, the room count and 室, so ("A", ..., 3) gives "A
        /// 3室". The house is saved before it is returned, so the caller's instance already carries
        /// its DbId.
        /// </summary>
        private static HouseData NewHouse(int userId, string commName, float price, float area, int floor, int rooms)
        {
            HouseData data = new HouseData { UserId = userId, Title = commName + " " + rooms + "室", AreaName = "南山", CommName = commName, Price = price, BuildArea = area };
            data.HouseFloor.ProFloor = floor;
            data.HouseType.RoomCount = rooms;
            HouseDbHelper.SaveHouseData(data);
            return data;
        }

        /// <summary>
        /// Passes the user id twice, once through DBKey.Init and once as the owner filter. The
        /// total number of matches comes back in count. In the paging test sortOrder 0 sorts
        /// ascending and 1 descending.
        /// </summary>
        private static List<HouseData> Search(int userId, string where, int page, out int count, string sortName = null, int sortOrder = 0)
        {
            return HouseDbHelper.GetLocalHouseData(DBKey.Init(userId), false, false, userId, where, page, out count, 0x01, sortName, sortOrder);
        }

        [Fact]
        public void HouseIsSavedAndReadBackWithImagesAndCustomer()
        {
            HouseData data = new HouseData { UserId = Ran.Next(1000000, int.MaxValue), Title = "阳光花园 3室", AreaName = "南山", CommName = "阳光花园", Price = 300, BuildArea = 90 };
            data.HouseFloor.ProFloor = 5;
            data.HouseFloor.FloorNum = 18;
            data.HouseType.RoomCount = 3;
            data.CustomerData.Customer = "王先生";
            data.CustomerData.CustomerTel = "13800000000";
            data.Images.Add(new HouseImage { LocalImage = "/tmp/a.jpg", Md5 = "a", ImageType = HouseImageEnum.RoomImage });
            data.HouseTypeImages.Add(new HouseImage { LocalImage = "/tmp/b.jpg", Md5 = "b", ImageType = HouseImageEnum.HouseTypeImage });
            // One save stores the house together with its customer and both image lists, which the
            // reads below check.
            HouseDbHelper.SaveHouseData(data);

            HouseData read = HouseDbHelper.GetHouseData(data.DbId);
            Assert.True(data.DbId > 0);
            Assert.Equal("阳光花园 3室", read.Title);
            // HouseFloor prints as ProFloor/FloorNum, so 5 and 18 become "5/18".
            Assert.Equal("5/18", read.HouseFloor.ToString());
            Assert.Equal(3, read.HouseType.RoomCount);
            Assert.Equal("13800000000", read.CustomerData.CustomerTel);
            // Assert.Single fails unless exactly one image came back, and returns that image.
            Assert.Equal("/tmp/a.jpg", Assert.Single(read.Images).LocalImage);
            Assert.Equal("b", Assert.Single(read.HouseTypeImages).Md5);
        }

        [Fact]
        public void SearchUsesTheWhereTextOfTheMainForm()
        {
            int userId = Ran.Next(1000000, int.MaxValue);
            // Each house after this one differs from match in the single field named in its
            // comment, so each filter in the where text has to reject one house of its own.
            HouseData match = NewHouse(userId, "阳光花园", 300, 90, 5, 3);
            NewHouse(userId, "阳光花园", 300, 90, 5, 2);     // room count
            NewHouse(userId, "阳光花园", 500, 90, 5, 3);     // price
            NewHouse(userId, "阳光花园", 300, 60, 5, 3);     // area
            NewHouse(userId, "阳光花园", 300, 90, 20, 3);    // floor
            // This house equals match in every number, so only the keyword can drop it.
            NewHouse(userId, "翠湖山庄", 300, 90, 5, 3);     // keyword
            // A post record on site 7 is what makes HasPosted=1 keep match and HasPosted=0 drop
            // it.
            HouseDbHelper.UpdatePost(match.DbId, 7, match.Title, "http://site.test/1", "1", "agent", DateTime.Now, false);
            string keyword = "ygh";

            // as btnSearch_Click builds it for the sale tab
            string where = " DataType = 0  AND RootType=0 "
                + " AND (AreaName LIKE '%" + keyword + "%' OR [ShortPy] LIKE '%" + keyword + "%' OR [Py] LIKE '%" + keyword + "%' OR UserDefineCode LIKE '%" + keyword + "%' OR Title LIKE '%" + keyword + "%' OR CommName LIKE '%" + keyword + "%' )"
                + " AND  RoomCount = 3 AND  BuildArea >= 80 AND  BuildArea <= 100 AND  Price >= 200 AND  Price <= 400 AND  ProFloor >= 1 AND  ProFloor <= 10";
            int count;
            Assert.Equal(match.DbId, Assert.Single(Search(userId, where, 1, out count)).DbId);
            Assert.Single(Search(userId, where + " AND HasPosted=1", 1, out count));
            Assert.Empty(Search(userId, where + " AND HasPosted=0", 1, out count));
            // match has no customer yet, so the CustomerInfo subquery finds no HouseId and the
            // search is empty.
            string customer = " AND  Id IN (select HouseId from CustomerInfo where 1=1  AND CustomerTel like '138%' AND Customer like '%王%')";
            Assert.Empty(Search(userId, where + customer, 1, out count));
            match.CustomerData.Customer = "王先生";
            match.CustomerData.CustomerTel = "13800000000";
            // Saving again adds the customer. Because the search still requires HasPosted=1, the
            // single result must be the same house that holds the post record.
            HouseDbHelper.SaveHouseData(match);
            HouseData found = Assert.Single(Search(userId, where + customer + " AND HasPosted=1", 1, out count));
            Assert.Equal("王先生", found.CustomerData.Customer);
        }

        [Fact]
        public void SearchPagesAndSorts()
        {
            int userId = Ran.Next(1000000, int.MaxValue);
            NewHouse(userId, "A", 200, 90, 5, 3);
            NewHouse(userId, "B", 100, 90, 5, 3);
            NewHouse(userId, "C", 300, 90, 5, 3);
            // PageSize is static and shared with other tests, so the old value is kept and
            // restored in finally.
            int pageSize = HouseDbHelper.PageSize;
            HouseDbHelper.PageSize = 2;
            try
            {
                int count;
                // With 3 houses and a page size of 2, page 1 holds the two cheapest in ascending
                // order (100, 200). Page 2 holds the remaining 300, and count is the total of 3,
                // not the page length.
                List<HouseData> page1 = Search(userId, " DataType = 0 ", 1, out count, "Price", 0);
                List<HouseData> page2 = Search(userId, " DataType = 0 ", 2, out count, "Price", 0);
                Assert.Equal(3, count);
                Assert.Equal(new float[] { 100, 200 }, page1.ConvertAll(h => h.Price));
                Assert.Equal(300, Assert.Single(page2).Price);
                // Sort order 1 reverses the price order, so C at 300 comes first.
                Assert.Equal("C", Search(userId, " DataType = 0 ", 1, out count, "Price", 1)[0].CommName);
                // with no sort column the last saved comes first
                Assert.Equal("C", Search(userId, " DataType = 0 ", 1, out count)[0].CommName);
            }
            finally
            {
                HouseDbHelper.PageSize = pageSize;
            }
        }

        [Fact]
        public void DeleteRemovesTheHouseAndItsRecords()
        {
            int userId = Ran.Next(1000000, int.MaxValue);
            HouseData data = NewHouse(userId, "A", 200, 90, 5, 3);
            HouseDbHelper.UpdatePost(data.DbId, 7, data.Title, "http://site.test/1", "1", "agent", DateTime.Now, false);
            HouseDbHelper.Delete(data.DbId);
            bool isExists = false;
            Assert.Null(HouseDbHelper.GetHouseData(data.DbId));
            // After the delete, CheckIsPost finds no post row for site 7, so both the result and
            // isExists are false.
            Assert.False(HouseDbHelper.CheckIsPost(data.DbId, 7, data.Title, "agent", ref isExists));
            Assert.False(isExists);
        }

        [Fact]
        public void CheckIsPostNeedsTheSameTitleAndAccount()
        {
            HouseData data = NewHouse(Ran.Next(1000000, int.MaxValue), "A", 200, 90, 5, 3);
            HouseDbHelper.UpdatePost(data.DbId, 7, data.Title, "http://site.test/1", "1", "agent", DateTime.Now, false);
            bool isExists = false;
            // A different title gives false, yet isExists is true because a post row for this
            // house and site is there.
            Assert.False(HouseDbHelper.CheckIsPost(data.DbId, 7, "new title", "agent", ref isExists));
            Assert.True(isExists);
            Assert.True(HouseDbHelper.CheckIsPost(data.DbId, 7, data.Title, "agent", ref isExists));
            // DeletePostInfo works through DBKey.Default rather than the per-user key; the house
            // then reads as not posted.
            HouseDbHelper.DeletePostInfo(DBKey.Default, data.DbId);
            Assert.False(HouseDbHelper.GetHouseData(data.DbId).HasPosted);
        }

        [Fact]
        public void SavingWatermarksRoomImagesOnceAndKeepsTheSource()
        {
            // A Guid name keeps each run's file separate.
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".jpg");
            File.WriteAllText(file, "a");
            // The handler appends "+w" each time it runs, so the file's text counts the runs.
            HouseDbHelper.WaterHandler = f => File.AppendAllText(f, "+w");
            try
            {
                HouseData data = new HouseData { Title = "A" };
                data.Images.Add(new HouseImage { LocalImage = file, ImageType = HouseImageEnum.RoomImage });
                HouseDbHelper.SaveHouseData(data);
                // The second save must neither mark the file again nor overwrite the copy: "a+w"
                // means one run, and the .source file beside the image keeps the first content
                // "a".
                HouseDbHelper.SaveHouseData(data);
                Assert.Equal("a+w", File.ReadAllText(file));
                Assert.Equal("a", File.ReadAllText(file + ".source"));
            }
            finally
            {
                // The hook is static, so it is cleared to stop later saves in other tests from
                // changing their files.
                HouseDbHelper.WaterHandler = null;
            }
        }
    }
}
