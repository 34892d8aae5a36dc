/*
 * Reads resources embedded in the executing assembly, whose names all start with HouseResource.
 * Every lookup goes through GetResourceStream, which gives null for an unknown name; GetImage and
 * GetXmlDocument pass that null on.
 */
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Xml;

namespace HouseClient
{
    /// <summary>
    /// 客户端内嵌资源（src/HouseClient/Resources 下的图片与 Menu.xml/Toolbar.xml），资源名为 "HouseResource." + 文件名
    /// </summary>
    public static class ResourceManager
    {
        private const string Prefix = "HouseResource.";

        /// <summary> 提醒声音文件名（程序目录下） </summary>
        public const string SoundFileName = "notify.wav";

        public static Stream GetResourceStream(string name)
        {
            // The name is appended as given, so "Images.Column.png" looks up
            // "HouseResource.Images.Column.png".
            return Assembly.GetExecutingAssembly().GetManifestResourceStream(Prefix + name);
        }

        /// <summary> 取图片，没有该资源时返回 null </summary>
        public static Image GetImage(string name)
        {
            Stream stream = GetResourceStream(name);
            // The stream is not disposed, because Image.FromStream needs it open for the image's
            // lifetime.
            return stream == null ? null : Image.FromStream(stream);
        }

        /// <summary> 取 XML 资源，没有该资源时返回 null </summary>
        public static XmlDocument GetXmlDocument(string name)
        {
            // This stream is disposed after loading. Malformed XML throws from Load.
            using (Stream stream = GetResourceStream(name))
            {
                if (stream == null)
                {
                    return null;
                }
                XmlDocument doc = new XmlDocument();
                doc.Load(stream);
                return doc;
            }
        }
    }
}

namespace HouseResource
{
    /// <summary> 主窗体的图标与图片 </summary>
    public static class HouseResource
    {
        public static Icon House
        {
            get { return new Icon(HouseClient.ResourceManager.GetResourceStream("House.ico")); }
        }

        public static Image Column
        {
            get { return HouseClient.ResourceManager.GetImage("Images.Column.png"); }
        }
    }
}
