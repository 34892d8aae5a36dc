/*
 * Builds a new bitmap of the same size and redraws the image into it through a colour matrix that
 * scales only alpha. The source image is not changed, and the caller owns the returned bitmap.
 */
using System.Drawing;
using System.Drawing.Imaging;

namespace Melrovik.Client.Utils
{
    public static class ImageHelper
    {
        /// <summary>
        /// A copy of the image drawn with the given opacity (0..1).
        /// </summary>
        public static Image TryGetTransparentImage(Image image, float opacity)
        {
            Bitmap result = new Bitmap(image.Width, image.Height);
            ColorMatrix matrix = new ColorMatrix();
            // Matrix33 multiplies alpha. Values above 1 are capped at 1.
            matrix.Matrix33 = opacity > 1f ? 1f : opacity;
            using (ImageAttributes attributes = new ImageAttributes())
            using (Graphics g = Graphics.FromImage(result))
            {
                attributes.SetColorMatrix(matrix);
                g.DrawImage(image, new Rectangle(0, 0, image.Width, image.Height), 0, 0, image.Width, image.Height, GraphicsUnit.Pixel, attributes);
            }
            return result;
        }
    }
}
