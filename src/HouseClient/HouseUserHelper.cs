/*
 * Loads the default image from the user directory once, so publishing can fall back to it; Initial
 * must run before DefaultImage is read.
 */
using System.IO;
using HouseCommon;

namespace HouseClient
{
    /// <summary>
    /// 当前用户的房源设置
    /// </summary>
    public static class HouseUserHelper
    {
        public const string DefaultImageFile = "DefaultImage.jpg";

        /// <summary>
        /// 房源没有图片时发布用的默认图，用户目录下没有 DefaultImage.jpg 时为 null
        /// </summary>
        public static HouseImage DefaultImage { get; private set; }

        public static void Initial()
        {
            // The file is looked up under CityManager.UserPath. It is tagged as a room image, and
            // DefaultImage is null when the file is missing.
            string file = Path.Combine(CityManager.UserPath, DefaultImageFile);
            DefaultImage = File.Exists(file) ? new HouseImage { LocalImage = file, ImageType = HouseImageEnum.RoomImage } : null;
        }
    }
}
