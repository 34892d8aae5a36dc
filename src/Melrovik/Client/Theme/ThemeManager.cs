using System.IO;
using System.Windows.Forms;
using System.Xml;

namespace Melrovik.Client.Theme
{
    /// <summary>
    /// The current theme: the folder Theme beside the program, holding Theme.xml (one element per
    /// style class, named after the class, whose attributes the style reads) and the images it names.
    /// </summary>
    public static class ThemeManager
    {
        private static XmlDocument themeDoc;

        public static string ThemePath
        {
            get { return Path.Combine(Application.StartupPath, "Theme"); }
        }

        public static string GetImagePath(string fileName)
        {
            return Path.Combine(ThemePath, fileName);
        }

        /// <summary>
        /// The element of the style class, or null when the theme has none.
        /// </summary>
        public static XmlElement GetStyleElement(string styleName)
        {
            if (themeDoc == null)
            {
                string file = Path.Combine(ThemePath, "Theme.xml");
                if (!File.Exists(file))
                {
                    return null;
                }
                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                doc.Load(file);
                themeDoc = doc;
            }
            return themeDoc.DocumentElement[styleName];
        }
    }

    /// <summary>
    /// Attribute names shared by the control styles in Theme.xml.
    /// </summary>
    public static class ControlStyleFields
    {
        public const string Image = "image";
        public const string TransparentRedValue = "transparentRed";
        public const string TransparentGreenValue = "transparentGreen";
        public const string TransparentBlueValue = "transparentBlue";
    }

    /// <summary>
    /// Attribute names of the NotifyWindowStyle element in Theme.xml.
    /// </summary>
    public static class NotifyWindowFields
    {
        public const string BackgroundImageNotify = "backgroundImageNotify";
        public const string CloseImage = "closeImage";
        public const string CaptionImage = "captionImage";
        public const string ImageWidth = "imageWidth";
        public const string ImageHeight = "imageHeight";
        public const string Left = "left";
        public const string Top = "top";
        public const string Bottom = "bottom";
        public const string Right = "right";
        public const string CaptionX = "captionX";
        public const string CaptionY = "captionY";
    }
}
