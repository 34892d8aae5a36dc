/*
 * Builds a region from a bitmap by scanning each row left to right. Runs of the transparent colour
 * are skipped, and each remaining run is added as a one-pixel-high rectangle. Pixels are matched
 * on red, green and blue only, so alpha plays no part.
 */
using System.Drawing;

namespace Melrovik.Client.Utils
{
    public static class BitmapToRegion
    {
        /// <summary>
        /// The region of the bitmap's pixels that are not the transparent colour, row by row.
        /// </summary>
        public static Region Convert(Bitmap bitmap, Color transparent)
        {
            // Starts empty, so an all-transparent bitmap gives an empty region.
            Region region = new Region(Rectangle.Empty);
            // Masking with 0xFFFFFF drops the alpha byte on both sides of the comparison.
            int key = transparent.ToArgb() & 0xFFFFFF;
            for (int y = 0; y < bitmap.Height; y++)
            {
                int x = 0;
                while (x < bitmap.Width)
                {
                    while (x < bitmap.Width && (bitmap.GetPixel(x, y).ToArgb() & 0xFFFFFF) == key)
                    {
                        x++;
                    }
                    // Example: a row T T O O O T, where T is transparent, yields one rectangle at
                    // x 2 with width 3.
                    int start = x;
                    while (x < bitmap.Width && (bitmap.GetPixel(x, y).ToArgb() & 0xFFFFFF) != key)
                    {
                        x++;
                    }
                    // Zero only when the row ended inside a transparent run.
                    if (x > start)
                    {
                        region.Union(new Rectangle(start, y, x - start, 1));
                    }
                }
            }
            return region;
        }
    }
}
