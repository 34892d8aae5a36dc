/*
 * Returns icons and one image from embedded resources through Manager. GetIcon prepends a decoded
 * segment to the name it is given, and Logo goes through it. LogoPng and GetAppIcon pass complete
 * names straight to Manager. A missing or unreadable icon comes back null.
 */
using System.Drawing;

namespace Melrovik.Client.Resource
{
    public class Icons
    {
        #region fields
        private const string prefix = "Icons.";
        #endregion

        public static Icon Logo
        {
            get { return GetIcon(StringDecoder.DecodeBase64Text("LwBsAG8AZwBvAC4AaQBjAG8A")); }
        }

        public static Image LogoPng
        {
            get { return Manager.GetImage(StringDecoder.DecodeBase64Text("LwBsAG8AZwBvAC4AcABuAGcA")); }
        }

        public static Icon GetIcon(string fileName)
        {
            return Manager.GetIcon(StringDecoder.DecodeBase64Text("LwA=") + fileName);
        }

        /// <summary>
        /// 获取应用程序图标
        /// </summary>
        public static Icon GetAppIcon()
        {
            return Manager.GetIcon(StringDecoder.DecodeBase64Text("LwBrAHMALgBpAGMAbwA="));
        }
    }
}
