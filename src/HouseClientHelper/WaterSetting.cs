/*
 * Keeps each user's watermark settings in an XML file and stamps a watermark onto an image file in
 * place. Instance caches one settings object per settings path and reloads it when the logged-in
 * user changes. Load falls back to defaults when the file is missing or cannot be read, and Save
 * writes the file and becomes the cached instance. DrawImage copies the picture into a new bitmap,
 * lets Draw put either a translucent image or shadowed text in the bottom-right corner, and saves
 * the result over the source in its original format where possible.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Xml.Serialization;
using HouseCommon;

namespace HouseClientHelper
{
    /// <summary>
    /// 水印设置：保存房源图片时在右下角画上文字或图片水印。设置存在用户目录的 watersetting.xml
    /// </summary>
    public class WaterSetting
    {
        public const string FileName = "watersetting.xml";

        /// <summary>
        /// Path the cached instance was read from; comparing it with SettingFile detects a user
        /// switch.
        /// </summary>
        private static WaterSetting _instance;
        private static string _instanceFile;

        /// <summary> 是否加水印 </summary>
        public bool Enabled { get; set; }
        /// <summary> 水印文字 </summary>
        public string WaterText { get; set; }
        /// <summary> 水印图片文件（有时优先于文字） </summary>
        public string WaterImage { get; set; }
        /// <summary> 文字大小 </summary>
        public float FontSize { get; set; } = 16;
        /// <summary> 不透明度 0-255 </summary>
        public int Alpha { get; set; } = 128;

        public static WaterSetting Instance
        {
            get
            {
                // 每个用户自己的设置：换了用户（注销后另一账号登录）时读入该用户的，没保存过时为默认设置
                if (_instance == null || _instanceFile != SettingFile)
                {
                    _instance = Load();
                    _instanceFile = SettingFile;
                }
                return _instance;
            }
        }

        private static string SettingFile
        {
            get { return Path.Combine(CityManager.UserPath, FileName); }
        }

        /// <summary>
        /// 从用户目录读入设置，没有或读不出时为默认设置
        /// </summary>
        public static WaterSetting Load()
        {
            if (File.Exists(SettingFile))
            {
                try
                {
                    using (FileStream stream = File.OpenRead(SettingFile))
                    {
                        // XmlSerializer builds a fresh object before setting the elements present
                        // in the file, so a missing FontSize or Alpha keeps its initializer value
                        // (16 and 128).
                        return (WaterSetting)new XmlSerializer(typeof(WaterSetting)).Deserialize(stream);
                    }
                }
                catch (Exception ex)
                {
                    LogManager.Error("WaterSetting.Load", ex);
                }
            }
            return new WaterSetting();
        }

        public void Save()
        {
            using (FileStream stream = File.Create(SettingFile))
            {
                new XmlSerializer(typeof(WaterSetting)).Serialize(stream, this);
            }
            // The saved object replaces the cache, so later Instance reads return it without
            // re-reading the file.
            _instance = this;
        }

        /// <summary>
        /// 在图片文件上画水印，存回原文件（HouseDbHelper.WaterHandler）
        /// </summary>
        public void DrawImage(string imageFile)
        {
            // Nothing is drawn when watermarking is off or when there is neither text nor an
            // existing image file; a null WaterImage becomes "", so File.Exists returns false.
            if (!Enabled || (string.IsNullOrEmpty(WaterText) && !File.Exists(WaterImage ?? string.Empty)))
            {
                return;
            }
            using (Image source = ImageDeal.GetImageFromFile(imageFile))
            {
                if (source == null)
                {
                    return;
                }
                ImageFormat format = source.RawFormat;
                // Drawing onto a new Bitmap instead of the source avoids Graphics.FromImage, which
                // throws on indexed-pixel images.
                using (Bitmap bitmap = new Bitmap(source.Width, source.Height))
                {
                    using (Graphics g = Graphics.FromImage(bitmap))
                    {
                        g.DrawImage(source, 0, 0, source.Width, source.Height);
                        Draw(g, bitmap.Size);
                    }
                    // Formats are compared by Guid because RawFormat is a different ImageFormat
                    // instance from the static ones.
                    if (format.Guid == ImageFormat.Jpeg.Guid)
                    {
                        ImageDeal.SaveQuality(bitmap, imageFile, 90);
                    }
                    else
                    {
                        // MemoryBmp has no encoder, so such images are saved as PNG.
                        bitmap.Save(imageFile, format.Guid == ImageFormat.MemoryBmp.Guid ? ImageFormat.Png : format);
                    }
                }
            }
        }

        private void Draw(Graphics g, Size size)
        {
            const int margin = 5;
            // An image watermark wins when its file exists and loads; if loading returns null, the
            // text watermark is drawn instead.
            if (File.Exists(WaterImage ?? string.Empty))
            {
                using (Image water = ImageDeal.GetImageFromFile(WaterImage))
                {
                    if (water != null)
                    {
                        // Matrix33 scales the alpha channel of the identity matrix; Alpha 128
                        // gives 128/255 ≈ 0.5 opacity.
                        ColorMatrix matrix = new ColorMatrix { Matrix33 = Alpha / 255f };
                        using (ImageAttributes attributes = new ImageAttributes())
                        {
                            attributes.SetColorMatrix(matrix);
                            // The image sits 5 px from the bottom-right corner: for an 800×600
                            // picture and a 100×40 mark, the top-left is (695, 555).
                            Rectangle dest = new Rectangle(size.Width - water.Width - margin, size.Height - water.Height - margin, water.Width, water.Height);
                            g.DrawImage(water, dest, 0, 0, water.Width, water.Height, GraphicsUnit.Pixel, attributes);
                        }
                        return;
                    }
                }
            }
            // GraphicsUnit.Pixel makes FontSize a pixel height, whatever the screen DPI.
            using (Font font = new Font(FontFamily.GenericSansSerif, FontSize, FontStyle.Bold, GraphicsUnit.Pixel))
            using (Brush brush = new SolidBrush(Color.FromArgb(Alpha, Color.White)))
            using (Brush shadow = new SolidBrush(Color.FromArgb(Alpha, Color.Black)))
            {
                SizeF textSize = g.MeasureString(WaterText, font);
                float x = size.Width - textSize.Width - margin;
                float y = size.Height - textSize.Height - margin;
                // A black copy drawn 1 px down and right under the white text gives a shadow that
                // stays readable on both light and dark backgrounds.
                g.DrawString(WaterText, font, shadow, x + 1, y + 1);
                g.DrawString(WaterText, font, brush, x, y);
            }
        }
    }
}
