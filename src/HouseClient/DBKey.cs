/*
 * Builds the paths of a SQLite house database and its image folder under a chosen directory.
 * Default uses the per-user directory in Net save mode and the current data directory otherwise.
 * Init(userId) always uses the current data directory, and the private Init fills all three
 * properties.
 */
using System.IO;
using HouseCommon;

namespace HouseClient
{
    /// <summary>
    /// 本地房源库的键：库文件、图片目录，以及只看某个用户房源时的用户编号
    /// </summary>
    public class DBKey
    {
        public const string DbFileName = "House.db";
        public const string ImageFolder = "HouseImages";

        /// <summary>0 表示不按用户区分</summary>
        public int UserId { get; private set; }

        public string DbFile { get; private set; }

        public string ImagePath { get; private set; }

        public string ConnectionString
        {
            get { return "Data Source=" + DbFile; }
        }

        /// <summary>
        /// 当前数据目录下的库，不按用户区分；云端模式下是用户目录下的库，存 CouldHelper 留在本机的云端房源，与本地房源分开
        /// </summary>
        public static DBKey Default
        {
            // This is evaluated on each access, so a change of save mode or directory is picked up
            // the next time it is read.
            get { return Init(0, HouseGlobal.CurrentUser.SaveModel == HouseSaveMode.Net ? CityManager.UserPath : CityManager.CurrentPath); }
        }

        /// <summary>
        /// 当前数据目录下的库，只看 userId 的房源
        /// </summary>
        public static DBKey Init(int userId)
        {
            return Init(userId, CityManager.CurrentPath);
        }

        private static DBKey Init(int userId, string path)
        {
            return new DBKey
            {
                UserId = userId,
                DbFile = Path.Combine(path, DbFileName),
                ImagePath = Path.Combine(path, ImageFolder)
            };
        }
    }
}
