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
        /// 当前数据目录下的库，不按用户区分
        /// </summary>
        public static DBKey Default
        {
            get { return Init(0); }
        }

        /// <summary>
        /// 当前数据目录下的库，只看 userId 的房源
        /// </summary>
        public static DBKey Init(int userId)
        {
            return new DBKey
            {
                UserId = userId,
                DbFile = Path.Combine(CityManager.CurrentPath, DbFileName),
                ImagePath = Path.Combine(CityManager.CurrentPath, ImageFolder)
            };
        }
    }
}
