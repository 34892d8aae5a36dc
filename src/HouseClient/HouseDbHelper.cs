/*
 * Keeps a local SQLite store of houses and their images, contacts, post records, image checksums
 * and follow-ups. Each table keeps a few plain columns for filtering and sorting, plus the whole
 * object as XML in a Data column. Writers serialize with ToXml. Readers restore with FromXml and
 * then overwrite DbId, HasPosted or Id from the row's own columns, so for those fields the columns
 * win over the XML. Saving a house writes the House row first, so a new DbId exists before its
 * image and contact rows are replaced under it, all in one transaction. Post records and the
 * HasPosted flag are kept in step by UpdatePost, DeletePostInfo and the save query, and
 * watermarking runs after commit.
 */
using System;
using System.Collections.Generic;
using System.IO;
using HouseClient.CouldAres;
using HouseClient.Domain;
using HouseCommon;
using System.Xml.Serialization;
using Melrovik.Client.Utils;
using Microsoft.Data.Sqlite;

namespace HouseClient
{
    /// <summary>
    /// 给房源图片加水印，imageFile 为要画上水印的图片文件
    /// </summary>
    public delegate void WaterDelegate(string imageFile);

    /// <summary>
    /// 本地房源库：房源、图片、联系人、发布记录、图片校验码、跟进
    /// 表里的列是查询要用的字段，整条记录以 XML 存在 Data 列
    /// </summary>
    public static class HouseDbHelper
    {
        /// <summary>
        /// Rows per page for GetLocalHouseData when isAll is false. The offset is (pageIndex - 1) *
        /// PageSize, so page 3 at 20 rows skips 40 rows. It is a public static field, so changing
        /// it affects every later paged query.
        /// </summary>
        public static int PageSize = 20;

        /// <summary>
        /// Assigned from outside this class. While it is null, SafeWaterProc returns at once, so no
        /// image gets a .source copy and none is drawn on.
        /// </summary>
        public static WaterDelegate WaterHandler = null;

        /// <summary>
        /// InitTalbe runs these statements in order. Each one uses IF NOT EXISTS, so running them
        /// again on an existing database leaves tables and rows as they are. It also adds no column
        /// to a table that already exists.
        /// </summary>
        private static readonly string[] Tables = new string[]
        {
            "CREATE TABLE IF NOT EXISTS House (Id INTEGER PRIMARY KEY AUTOINCREMENT, UserId INTEGER, DataType INTEGER, RootType INTEGER, HouseStatus TEXT, AreaName TEXT, ShortPy TEXT, Py TEXT, UserDefineCode TEXT, Title TEXT, CommName TEXT, RoomCount INTEGER, BuildArea REAL, Price REAL, ProFloor INTEGER, HasPosted INTEGER, CreateTime TEXT, UpdateTime TEXT, Data TEXT)",
            "CREATE TABLE IF NOT EXISTS HouseImage (Id INTEGER PRIMARY KEY AUTOINCREMENT, HouseId INTEGER, Md5 TEXT, Data TEXT)",
            "CREATE TABLE IF NOT EXISTS CustomerInfo (Id INTEGER PRIMARY KEY AUTOINCREMENT, HouseId INTEGER, UserId INTEGER, Customer TEXT, CustomerTel TEXT, Data TEXT)",
            "CREATE TABLE IF NOT EXISTS PostInfo (Id INTEGER PRIMARY KEY AUTOINCREMENT, HouseId INTEGER, SiteId INTEGER, Title TEXT, Url TEXT, DataId TEXT, AccountName TEXT, PostTime TEXT)",
            "CREATE TABLE IF NOT EXISTS ImageCrc (Crc TEXT PRIMARY KEY, ServerId INTEGER, CDate TEXT)",
            "CREATE TABLE IF NOT EXISTS HouseFollowUp (Id INTEGER PRIMARY KEY AUTOINCREMENT, HouseId INTEGER, UserId INTEGER, CreateTime TEXT, Data TEXT)",
            "CREATE TABLE IF NOT EXISTS RentHouseInfo (Id INTEGER PRIMARY KEY AUTOINCREMENT, HouseId INTEGER, Data TEXT)",
            "CREATE TABLE IF NOT EXISTS Setting (Name TEXT PRIMARY KEY, Value TEXT)"
        };

        /// <summary>
        /// 列表列名对应的排序字段
        /// </summary>
        private static readonly Dictionary<string, string> SortColumns = new Dictionary<string, string>
        {
            { "Title", "Title" }, { "AreaName", "AreaName" }, { "HouseType", "RoomCount" }, { "BuildArea", "BuildArea" },
            { "Price", "Price" }, { "Floor", "ProFloor" }, { "HouseStatus", "HouseStatus" }, { "CreateDate", "UpdateTime" }
        };

        /// <summary>
        /// 建表
        /// </summary>
        public static void InitTalbe()
        {
            // Only the default database gets its tables here; other DBKey databases are not
            // touched by this method.
            using (SqliteConnection conn = DbHelper.Open(DBKey.Default))
            {
                foreach (string sql in Tables)
                {
                    DbHelper.Command(conn, sql).ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// 建立库的图片目录，key 为 null 时用默认库
        /// </summary>
        public static void Initial(DBKey key)
        {
            // CreateDirectory leaves an existing folder as it is, so repeated calls are allowed.
            Directory.CreateDirectory((key ?? DBKey.Default).ImagePath);
        }

        #region 房源
        /// <summary>
        /// Saves to the default database with images, contact, a fresh update time and watermarking
        /// all enabled.
        /// </summary>
        public static void SaveHouseData(HouseData data)
        {
            SaveHouseData(data, false);
        }

        /// <summary>
        /// 保存到默认库，onlyHouse 为 true 时只改房源本身（如列表里改状态），不动图片与联系人
        /// </summary>
        public static void SaveHouseData(HouseData data, bool onlyHouse)
        {
            // onlyHouse is inverted for three of the four switches: true passes saveImages,
            // saveCustomer and water as false. updateTime stays true either way.
            SaveHouseData(DBKey.Default, data, !onlyHouse, !onlyHouse, true, !onlyHouse);
        }

        /// <summary>
        /// 保存房源，DbId 为 0 时新增并回填 DbId，否则按 DbId 新增或覆盖；有发布记录的房源保持已发布
        /// </summary>
        /// <param name="saveImages">以房源的室内图、户型图、小区图替换库里的图片</param>
        /// <param name="saveCustomer">以 data.CustomerData 替换库里的联系人</param>
        /// <param name="updateTime">把更新时间设为现在（云端同步下来的房源保留云端的时间）</param>
        /// <param name="water">给还没加过水印的室内图加水印</param>
        public static void SaveHouseData(DBKey key, HouseData data, bool saveImages, bool saveCustomer, bool updateTime, bool water)
        {
            // When false, the caller's UpdateTime is written unchanged. That value drives the
            // default list order, which is UpdateTime DESC.
            if (updateTime)
            {
                data.UpdateTime = DateTime.Now;
            }
            // The pinyin search codes come from the community name. They fall back to the area
            // name when the community name is null or empty.
            string pyName = string.IsNullOrEmpty(data.CommName) ? data.AreaName : data.CommName;
            // All row changes share one transaction. If anything throws before Commit, disposing
            // the uncommitted transaction rolls back, leaving the House row, images and contact as
            // they were.
            using (SqliteConnection conn = DbHelper.Open(key))
            using (SqliteTransaction tran = conn.BeginTransaction())
            {
                // INSERT OR REPLACE is keyed on Id. A null @Id lets AUTOINCREMENT pick a new Id,
                // while a given Id replaces that row or inserts it under that Id. HasPosted
                // becomes 1 when the caller says so or when any PostInfo row already points at
                // this Id, so an edit cannot clear a flag set by UpdatePost. For a new house,
                // HouseId=NULL matches nothing, so only data.HasPosted counts.
                string sql = "INSERT OR REPLACE INTO House (Id, UserId, DataType, RootType, HouseStatus, AreaName, ShortPy, Py, UserDefineCode, Title, CommName, RoomCount, BuildArea, Price, ProFloor, HasPosted, CreateTime, UpdateTime, Data) "
                    + "VALUES (@Id, @UserId, @DataType, @RootType, @HouseStatus, @AreaName, @ShortPy, @Py, @UserDefineCode, @Title, @CommName, @RoomCount, @BuildArea, @Price, @ProFloor, CASE WHEN @HasPosted=1 OR EXISTS (SELECT 1 FROM PostInfo WHERE HouseId=@Id) THEN 1 ELSE 0 END, @CreateTime, @UpdateTime, @Data)";
                // @Id is bound as null when DbId is 0 or below, so the database assigns the key.
                // Data stores a clone made with Clone(false), and ReadHouses later overwrites its
                // DbId and HasPosted from the columns.
                DbHelper.Command(conn, sql,
                    "@Id", data.DbId > 0 ? (object)data.DbId : null,
                    "@UserId", data.UserId,
                    "@DataType", (int)data.DataType,
                    "@RootType", (int)data.SubType,
                    "@HouseStatus", data.Status,
                    "@AreaName", data.AreaName,
                    "@ShortPy", SpellHelper.MakeSpellCode(pyName, SpellOptions.FirstLetter),
                    "@Py", SpellHelper.MakeSpellCode(pyName, SpellOptions.Default),
                    "@UserDefineCode", data.UserDefineCode,
                    "@Title", data.Title,
                    "@CommName", data.CommName,
                    "@RoomCount", data.HouseType.RoomCount,
                    "@BuildArea", data.BuildArea,
                    "@Price", data.Price,
                    "@ProFloor", data.HouseFloor.ProFloor,
                    "@HasPosted", data.HasPosted ? 1 : 0,
                    "@CreateTime", data.CreateTime,
                    "@UpdateTime", data.UpdateTime,
                    "@Data", ToXml(data.Clone(false))).ExecuteNonQuery();
                if (data.DbId <= 0)
                {
                    // last_insert_rowid is per connection. It is read on this connection right
                    // after the House insert and before any image or contact insert changes it.
                    // The id is then used as HouseId for the child rows.
                    data.DbId = Convert.ToInt32(DbHelper.Command(conn, "SELECT last_insert_rowid()").ExecuteScalar());
                }
                if (saveImages)
                {
                    // Images are replaced, not merged. Every row for the house is deleted and the
                    // current set is reinserted, so HouseImage Ids change on each save. The ORDER
                    // BY Id in ReadImages therefore follows the order of AllImagesWithoutDefault.
                    DbHelper.Command(conn, "DELETE FROM HouseImage WHERE HouseId=@HouseId", "@HouseId", data.DbId).ExecuteNonQuery();
                    foreach (HouseImage img in data.AllImagesWithoutDefault)
                    {
                        InsertImage(conn, data.DbId, img);
                    }
                }
                if (saveCustomer)
                {
                    // Deleting first means a house whose CustomerData is null ends up with no
                    // contact row. ReadCustomer then keeps the contact carried in the house XML.
                    DbHelper.Command(conn, "DELETE FROM CustomerInfo WHERE HouseId=@HouseId", "@HouseId", data.DbId).ExecuteNonQuery();
                    if (data.CustomerData != null)
                    {
                        DbHelper.Command(conn, "INSERT INTO CustomerInfo (HouseId, UserId, Customer, CustomerTel, Data) VALUES (@HouseId, @UserId, @Customer, @CustomerTel, @Data)",
                            "@HouseId", data.DbId, "@UserId", data.UserId, "@Customer", data.CustomerData.Customer,
                            "@CustomerTel", data.CustomerData.CustomerTel, "@Data", ToXml(data.CustomerData)).ExecuteNonQuery();
                    }
                }
                tran.Commit();
            }
            // Runs after commit and outside the transaction, so a watermark failure cannot undo
            // the save, and SafeWaterProc logs rather than throws. Only Images are walked, and
            // only room images are drawn on. An existing .source file marks an image as already
            // watermarked, so it is not drawn twice.
            if (saveImages && water)
            {
                foreach (HouseImage img in data.Images)
                {
                    if (img.ImageType == HouseImageEnum.RoomImage && !File.Exists(img.LocalImage + ".source"))
                    {
                        SafeWaterProc(img);
                    }
                }
            }
        }

        /// <summary>
        /// 从默认库读出房源及其图片、联系人，没有时返回 null
        /// </summary>
        public static HouseData GetHouseData(int id)
        {
            // Reads from the default database only.
            DBKey key = DBKey.Default;
            using (SqliteConnection conn = DbHelper.Open(key))
            {
                // ReadHouses fills DbId and HasPosted from the columns. Images and contact live in
                // their own tables and are loaded afterwards on the same connection.
                List<HouseData> list = ReadHouses(DbHelper.Command(conn, "SELECT Id, HasPosted, Data FROM House WHERE Id=@Id", "@Id", id));
                if (list.Count == 0)
                {
                    return null;
                }
                HouseData data = list[0];
                ReadImages(conn, data);
                ReadCustomer(conn, data);
                return data;
            }
        }

        /// <summary>
        /// 按条件分页查询本地房源
        /// </summary>
        /// <param name="key">UserId 不为 0 时只查 userId 的房源</param>
        /// <param name="isAll">不分页，返回全部</param>
        /// <param name="withImages">同时读出图片</param>
        /// <param name="where">界面拼好的条件</param>
        /// <param name="pageIndex">页码，从 1 开始</param>
        /// <param name="count">符合条件的总数</param>
        /// <param name="columnFlag">0x01 读出联系人，0x02 读出跟进、带看次数</param>
        /// <param name="sortName">排序的列名，为空时按更新时间倒序</param>
        /// <param name="sortOrder">0 升序，其它降序</param>
        public static List<HouseData> GetLocalHouseData(DBKey key, bool isAll, bool withImages, int userId, string where, int pageIndex, out int count, int columnFlag, string sortName, int sortOrder)
        {
            // An empty or null where becomes 1=1, so the clause is always well formed. The same
            // condition string feeds both the count and the page query, so count describes the
            // rows being paged.
            string condition = " WHERE (" + (string.IsNullOrEmpty(where) ? "1=1" : where) + ")";
            if (key.UserId > 0)
            {
                condition += " AND UserId=@UserId";
            }
            string orderBy;
            // Only names in SortColumns are accepted, and each is mapped to its column. For
            // example, "Floor" with sortOrder 0 gives "ProFloor ASC". A null or unknown name falls
            // back to newest update first.
            if (sortName == null || !SortColumns.TryGetValue(sortName, out orderBy))
            {
                orderBy = "UpdateTime DESC";
            }
            else
            {
                orderBy += sortOrder == 0 ? " ASC" : " DESC";
            }
            // Id DESC breaks ties, so rows with equal sort values keep a fixed order from page to
            // page.
            string sql = "SELECT Id, HasPosted, Data FROM House" + condition + " ORDER BY " + orderBy + ", Id DESC";
            if (!isAll)
            {
                sql += " LIMIT @PageSize OFFSET @Offset";
            }
            using (SqliteConnection conn = DbHelper.Open(key))
            {
                count = Convert.ToInt32(DbHelper.Command(conn, "SELECT COUNT(*) FROM House" + condition, "@UserId", userId).ExecuteScalar());
                // Example: pageIndex 3 with PageSize 20 gives offset 40, and a pageIndex of 0 or
                // below is clamped to the first page. When isAll is true, the paging parameters
                // are bound but the SQL does not use them.
                List<HouseData> list = ReadHouses(DbHelper.Command(conn, sql, "@UserId", userId, "@PageSize", PageSize, "@Offset", Math.Max(pageIndex - 1, 0) * PageSize));
                // Each extra read is one more query per house, so a page of 20 with images,
                // contact and follow-up counts all requested runs 60 further queries.
                foreach (HouseData data in list)
                {
                    if (withImages)
                    {
                        ReadImages(conn, data);
                    }
                    // columnFlag is a bit mask, so 0x03 asks for both contact and follow-up count.
                    if ((columnFlag & 0x01) != 0)
                    {
                        ReadCustomer(conn, data);
                    }
                    if ((columnFlag & 0x02) != 0)
                    {
                        ReadFollowUpCount(conn, data);
                    }
                }
                return list;
            }
        }

        /// <summary>
        /// 删除房源及其图片、联系人、发布记录、跟进
        /// </summary>
        public static void Delete(int id)
        {
            using (SqliteConnection conn = DbHelper.Open(DBKey.Default))
            using (SqliteTransaction tran = conn.BeginTransaction())
            {
                // The house row and its child rows go in one transaction. ImageCrc rows and image
                // files on disk are left as they are.
                DbHelper.Command(conn, "DELETE FROM House WHERE Id=@Id", "@Id", id).ExecuteNonQuery();
                foreach (string table in new string[] { "HouseImage", "CustomerInfo", "PostInfo", "HouseFollowUp", "RentHouseInfo" })
                {
                    DbHelper.Command(conn, "DELETE FROM " + table + " WHERE HouseId=@Id", "@Id", id).ExecuteNonQuery();
                }
                tran.Commit();
            }
        }

        /// <summary>
        /// Takes ownership of cmd and disposes it. Expects the columns in the order Id, HasPosted,
        /// Data.
        /// </summary>
        private static List<HouseData> ReadHouses(SqliteCommand cmd)
        {
            List<HouseData> list = new List<HouseData>();
            using (cmd)
            using (SqliteDataReader reader = cmd.ExecuteReader())
            {
                while (reader.Read())
                {
                    HouseData data = FromXml<HouseData>(reader.GetString(2));
                    data.DbId = reader.GetInt32(0);
                    // Only a stored value of exactly 1 counts as posted.
                    data.HasPosted = reader.GetInt32(1) == 1;
                    list.Add(data);
                }
            }
            return list;
        }

        /// <summary>
        /// ExecuteScalar reads only the first contact row; SaveHouseData writes at most one per
        /// house.
        /// </summary>
        private static void ReadCustomer(SqliteConnection conn, HouseData data)
        {
            using (SqliteCommand cmd = DbHelper.Command(conn, "SELECT Data FROM CustomerInfo WHERE HouseId=@HouseId", "@HouseId", data.DbId))
            {
                // 没有联系人记录时（云端房源在本机的一份不存联系人）用房源自己带的
                string xml = cmd.ExecuteScalar() as string;
                if (xml != null)
                {
                    data.CustomerData = FromXml<CustomerData>(xml);
                }
            }
        }

        /// <summary>
        /// FlowCount becomes the number of HouseFollowUp rows for the house, which is 0 when there
        /// are none.
        /// </summary>
        private static void ReadFollowUpCount(SqliteConnection conn, HouseData data)
        {
            using (SqliteCommand cmd = DbHelper.Command(conn, "SELECT COUNT(*) FROM HouseFollowUp WHERE HouseId=@HouseId", "@HouseId", data.DbId))
            {
                data.FlowCount = Convert.ToInt32(cmd.ExecuteScalar());
            }
        }
        #endregion

        #region 图片
        /// <summary>
        /// Appends one image row on its own connection, with no transaction and without deleting
        /// existing rows, so calling it twice stores two rows. data.DbId must already be set.
        /// </summary>
        public static void InsertImagesToDb(HouseData data, HouseImage img, DBKey key)
        {
            using (SqliteConnection conn = DbHelper.Open(key))
            {
                InsertImage(conn, data.DbId, img);
            }
        }

        /// <summary>
        /// Removes only the rows; the image files stay on disk.
        /// </summary>
        public static void DeleteHouseImages(DBKey key, int houseId)
        {
            DbHelper.ExecuteNonQuery(key, "DELETE FROM HouseImage WHERE HouseId=@HouseId", "@HouseId", houseId);
        }

        private static void InsertImage(SqliteConnection conn, int houseId, HouseImage img)
        {
            // HouseId is set before serializing, so the stored XML carries the owning house id.
            img.HouseId = houseId;
            DbHelper.Command(conn, "INSERT INTO HouseImage (HouseId, Md5, Data) VALUES (@HouseId, @Md5, @Data)",
                "@HouseId", houseId, "@Md5", img.Md5, "@Data", ToXml(img)).ExecuteNonQuery();
        }

        private static void ReadImages(SqliteConnection conn, HouseData data)
        {
            // The three lists are cleared first, so reading twice does not duplicate images.
            data.Images.Clear();
            data.HouseTypeImages.Clear();
            data.AreaImages.Clear();
            using (SqliteCommand cmd = DbHelper.Command(conn, "SELECT Data FROM HouseImage WHERE HouseId=@HouseId ORDER BY Id", "@HouseId", data.DbId))
            using (SqliteDataReader reader = cmd.ExecuteReader())
            {
                while (reader.Read())
                {
                    HouseImage img = FromXml<HouseImage>(reader.GetString(0));
                    // Rows are split by ImageType: house-type images and community images go to
                    // their own lists, and every other type goes to Images.
                    if (img.ImageType == HouseImageEnum.HouseTypeImage)
                    {
                        data.HouseTypeImages.Add(img);
                    }
                    else if (img.ImageType == HouseImageEnum.CommonImage)
                    {
                        data.AreaImages.Add(img);
                    }
                    else
                    {
                        data.Images.Add(img);
                    }
                }
            }
        }

        /// <summary>
        /// 给图片加水印：当前文件作为原图存到 LocalImage.source，再在文件上画水印，出错只记日志
        /// </summary>
        public static void SafeWaterProc(HouseImage img)
        {
            // Returns quietly when no handler is set or the image file is missing.
            if (WaterHandler == null || !File.Exists(img.LocalImage))
            {
                return;
            }
            try
            {
                // The untouched file is copied to LocalImage.source before drawing, overwriting
                // any earlier copy. SaveHouseData treats that copy as the mark of a watermarked
                // image, so the copy still counts as a mark even if the handler then fails.
                File.Copy(img.LocalImage, img.LocalImage + ".source", true);
                WaterHandler(img.LocalImage);
            }
            catch (Exception ex)
            {
                // Errors from the copy or from the handler are logged and swallowed, so the caller
                // cannot tell whether the watermark was drawn.
                LogManager.Error("SafeWaterProc:" + ex.ToString());
            }
        }

        public static void SaveImageCrc(string crc, int serverId, string createDate)
        {
            // Crc is the primary key, so saving the same crc again replaces its ServerId and date.
            DbHelper.ExecuteNonQuery(DBKey.Default, "INSERT OR REPLACE INTO ImageCrc (Crc, ServerId, CDate) VALUES (@Crc, @ServerId, @CDate)",
                "@Crc", crc, "@ServerId", serverId, "@CDate", createDate);
        }

        /// <summary>
        /// 图片上传记录，没有时 ServerId 为 -1
        /// </summary>
        public static ImageCrcInfo GetCrc(string crc)
        {
            // -1 is the not-found marker. CDate stays null when no row exists and also when the
            // stored date is NULL.
            ImageCrcInfo info = new ImageCrcInfo { ServerId = -1 };
            using (SqliteConnection conn = DbHelper.Open(DBKey.Default))
            using (SqliteCommand cmd = DbHelper.Command(conn, "SELECT ServerId, CDate FROM ImageCrc WHERE Crc=@Crc", "@Crc", crc))
            using (SqliteDataReader reader = cmd.ExecuteReader())
            {
                if (reader.Read())
                {
                    info.ServerId = reader.GetInt32(0);
                    info.CDate = reader.IsDBNull(1) ? null : reader.GetString(1);
                }
            }
            return info;
        }
        #endregion

        #region 发布记录
        /// <summary>
        /// 房源在该网站上用该账号最近一次发布得到的网站编号（刷新、删除时用），没有时为 null
        /// </summary>
        public static string GetPostDataId(int houseId, int siteId, string accountName)
        {
            // UpdatePost appends a new row for every post, so ORDER BY Id DESC LIMIT 1 picks the
            // latest one. A missing row gives null through the as cast.
            using (SqliteConnection conn = DbHelper.Open(DBKey.Default))
            using (SqliteCommand cmd = DbHelper.Command(conn, "SELECT DataId FROM PostInfo WHERE HouseId=@HouseId AND SiteId=@SiteId AND AccountName=@AccountName ORDER BY Id DESC LIMIT 1", "@HouseId", houseId, "@SiteId", siteId, "@AccountName", accountName))
            {
                return cmd.ExecuteScalar() as string;
            }
        }

        /// <summary>
        /// 用该账号发布到该网站的房源（定时刷新用）
        /// </summary>
        public static List<HouseData> GetPostedHouses(int siteId, string accountName)
        {
            // Ids are collected and the reader is closed before GetHouseData opens a connection
            // for each id.
            List<int> ids = new List<int>();
            using (SqliteConnection conn = DbHelper.Open(DBKey.Default))
            using (SqliteCommand cmd = DbHelper.Command(conn, "SELECT DISTINCT HouseId FROM PostInfo WHERE SiteId=@SiteId AND AccountName=@AccountName", "@SiteId", siteId, "@AccountName", accountName))
            using (SqliteDataReader reader = cmd.ExecuteReader())
            {
                while (reader.Read())
                {
                    ids.Add(reader.GetInt32(0));
                }
            }
            List<HouseData> list = ids.ConvertAll(GetHouseData);
            // An id whose House row is gone makes GetHouseData return null; these entries are
            // dropped.
            list.RemoveAll(d => d == null);
            return list;
        }

        /// <summary>
        /// 房源是否已用同一账号、同一标题发布到该网站；该网站有此房源的发布记录时 isExists 设为 true
        /// </summary>
        public static bool CheckIsPost(int houseId, int siteId, string title, string accountName, ref bool isExists)
        {
            // isExists is only ever set to true here, never reset, so the caller must set its
            // starting value.
            bool isPost = false;
            using (SqliteConnection conn = DbHelper.Open(DBKey.Default))
            using (SqliteCommand cmd = DbHelper.Command(conn, "SELECT Title, AccountName FROM PostInfo WHERE HouseId=@HouseId AND SiteId=@SiteId", "@HouseId", houseId, "@SiteId", siteId))
            using (SqliteDataReader reader = cmd.ExecuteReader())
            {
                while (reader.Read())
                {
                    // This is set for any record of the house on the site, whatever its account or
                    // title.
                    isExists = true;
                    // Title and account must both match on the same row. A NULL column read as
                    // null matches only a null argument.
                    if (reader[0] as string == title && reader[1] as string == accountName)
                    {
                        isPost = true;
                    }
                }
            }
            return isPost;
        }

        /// <summary>
        /// 记下一次发布并把房源标为已发布，isUpload 为 true 时同时交给云端
        /// </summary>
        public static void UpdatePost(int houseId, int siteId, string title, string url, string dataId, string accountName, DateTime postTime, bool isUpload)
        {
            using (SqliteConnection conn = DbHelper.Open(DBKey.Default))
            using (SqliteTransaction tran = conn.BeginTransaction())
            {
                DbHelper.Command(conn, "INSERT INTO PostInfo (HouseId, SiteId, Title, Url, DataId, AccountName, PostTime) VALUES (@HouseId, @SiteId, @Title, @Url, @DataId, @AccountName, @PostTime)",
                    "@HouseId", houseId, "@SiteId", siteId, "@Title", title, "@Url", url, "@DataId", dataId, "@AccountName", accountName, "@PostTime", postTime).ExecuteNonQuery();
                DbHelper.Command(conn, "UPDATE House SET HasPosted=1 WHERE Id=@Id", "@Id", houseId).ExecuteNonQuery();
                tran.Commit();
            }
            // The cloud hand-off happens after commit, so if it throws, the local record is
            // already saved.
            if (isUpload)
            {
                CouldHelper.AppendPostItem(new HousePostItem { HouseId = houseId, SiteId = siteId, Title = title, Url = url, DataId = dataId, AccountName = accountName });
            }
        }

        /// <summary>
        /// 删除房源的发布记录并标为未发布
        /// </summary>
        public static void DeletePostInfo(DBKey key, int houseId)
        {
            // Unlike the other post methods, this one takes a DBKey instead of always using the
            // default database.
            using (SqliteConnection conn = DbHelper.Open(key))
            using (SqliteTransaction tran = conn.BeginTransaction())
            {
                DbHelper.Command(conn, "DELETE FROM PostInfo WHERE HouseId=@Id", "@Id", houseId).ExecuteNonQuery();
                DbHelper.Command(conn, "UPDATE House SET HasPosted=0 WHERE Id=@Id", "@Id", houseId).ExecuteNonQuery();
                tran.Commit();
            }
        }
        #endregion

        #region 跟进
        /// <summary>
        /// 新增一条跟进，回填 Id
        /// </summary>
        public static void SaveHouseFollowUp(HouseFollowUp followUp)
        {
            using (SqliteConnection conn = DbHelper.Open(DBKey.Default))
            {
                // CreateTime is also kept as a column so GetHouseFollowUpList can sort without
                // reading the XML.
                DbHelper.Command(conn, "INSERT INTO HouseFollowUp (HouseId, UserId, CreateTime, Data) VALUES (@HouseId, @UserId, @CreateTime, @Data)",
                    "@HouseId", followUp.HouseId, "@UserId", followUp.UserId, "@CreateTime", followUp.CreateTime, "@Data", ToXml(followUp)).ExecuteNonQuery();
                // The Id is set only on the object after serializing, so the Data XML keeps the Id
                // the object had before the insert. Readers overwrite it from the column.
                followUp.Id = Convert.ToInt32(DbHelper.Command(conn, "SELECT last_insert_rowid()").ExecuteScalar());
            }
        }

        /// <summary>
        /// 房源的跟进，新的在前；args.UserId 不为 0 时只要该用户的
        /// </summary>
        public static HouseFollowUpSearchResult GetHouseFollowUpList(HouseFollowUpSearchArgs args)
        {
            HouseFollowUpSearchResult result = new HouseFollowUpSearchResult { List = new List<HouseFollowUp>() };
            // @UserId=0 turns the user filter off inside the SQL, so one query serves both cases.
            // Ties on CreateTime fall back to the newest Id.
            using (SqliteConnection conn = DbHelper.Open(DBKey.Default))
            using (SqliteCommand cmd = DbHelper.Command(conn, "SELECT Id, Data FROM HouseFollowUp WHERE HouseId=@HouseId AND (@UserId=0 OR UserId=@UserId) ORDER BY CreateTime DESC, Id DESC",
                "@HouseId", args.HouseId, "@UserId", args.UserId))
            using (SqliteDataReader reader = cmd.ExecuteReader())
            {
                while (reader.Read())
                {
                    HouseFollowUp followUp = FromXml<HouseFollowUp>(reader.GetString(1));
                    // The column Id replaces whatever Id the stored XML holds.
                    followUp.Id = reader.GetInt32(0);
                    result.List.Add(followUp);
                }
            }
            return result;
        }
        #endregion

        /// <summary>
        /// Serializes with the compile-time type T, and FromXml must be given the same T to read
        /// the data back.
        /// </summary>
        private static string ToXml<T>(T obj)
        {
            using (StringWriter writer = new StringWriter())
            {
                new XmlSerializer(typeof(T)).Serialize(writer, obj);
                return writer.ToString();
            }
        }

        /// <summary>
        /// Throws when the XML does not fit T. The readers above do not catch it, so one bad Data
        /// row makes their whole query fail.
        /// </summary>
        private static T FromXml<T>(string xml)
        {
            using (StringReader reader = new StringReader(xml))
            {
                return (T)new XmlSerializer(typeof(T)).Deserialize(reader);
            }
        }
    }
}
