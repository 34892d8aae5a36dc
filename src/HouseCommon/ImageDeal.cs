/*
 * Loads images from disk, shrinks them to fit a box with bicubic resampling, and saves them as
 * JPEG at a given quality. The three methods share no state. Only loading catches its errors,
 * logging them through LogManager and returning null; the other two let exceptions reach the
 * caller.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;

namespace HouseCommon
{
    public static class ImageDeal
    {
        /// <summary>
        /// 读入图片而不占用文件；读不出时为 null
        /// </summary>
        public static Image GetImageFromFile(string fileName)
        {
            try
            {
                // The whole file is read into memory so the file is closed at once. The
                // MemoryStream is not disposed because Image.FromStream needs its stream for as
                // long as the image lives.
                return Image.FromStream(new MemoryStream(File.ReadAllBytes(fileName)));
            }
            catch (Exception ex)
            {
                LogManager.Error("ImageDeal.GetImageFromFile:" + fileName, ex);
                return null;
            }
        }

        /// <summary>
        /// 按比例缩小到 width×height 以内（不放大）
        /// </summary>
        public static Image ScaleCutEx(Image image, int width, int height)
        {
            // Example: 800×600 into 200×200 gives scale min(1, 0.25, 0.333) = 0.25, so the result
            // is 200×150. A 100×50 image gives scale 1 and is copied at its own size.
            double scale = Math.Min(1.0, Math.Min((double)width / image.Width, (double)height / image.Height));
            int w = Math.Max(1, (int)(image.Width * scale));
            int h = Math.Max(1, (int)(image.Height * scale));
            Bitmap bitmap = new Bitmap(w, h);
            using (Graphics g = Graphics.FromImage(bitmap))
            {
                g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                g.DrawImage(image, 0, 0, w, h);
            }
            return bitmap;
        }

        /// <summary>
        /// 以 JPEG 按 quality（0-100）保存
        /// </summary>
        public static void SaveQuality(Image image, string fileName, long quality)
        {
            ImageCodecInfo jpeg = Array.Find(ImageCodecInfo.GetImageEncoders(), c => c.FormatID == ImageFormat.Jpeg.Guid);
            using (EncoderParameters parameters = new EncoderParameters(1))
            {
                parameters.Param[0] = new EncoderParameter(Encoder.Quality, quality);
                image.Save(fileName, jpeg, parameters);
            }
        }
    }
}
