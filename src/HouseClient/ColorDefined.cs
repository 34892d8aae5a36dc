using System.Drawing;

namespace HouseClient
{
    /// <summary>
    /// 发房界面用的颜色
    /// </summary>
    public static class ColorDefined
    {
        /// <summary>
        /// 标出选中的网站、发布成功的行的底色
        /// </summary>
        public static readonly Color PostRightColor = Color.FromArgb(0xDF, 0xF5, 0xDF);
    }
}
