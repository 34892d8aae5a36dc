/*
 * Recolours a bitmap pixel by pixel. Each pixel's saturation and lightness are read through
 * System.Drawing, scaled and capped, then rebuilt with one fixed hue by the two HSL-to-RGB
 * helpers. Pixels that match a key colour are left alone.
 */
using System;
using System.Drawing;

namespace Melrovik.Client.Utils
{
    /// <summary>
    /// Holds only the red, green and blue channels, so the key-colour test against it cannot take
    /// alpha into account.
    /// </summary>
    public class RGB
    {
        public int R;
        public int G;
        public int B;

        public RGB(Color color)
        {
            R = color.R;
            G = color.G;
            B = color.B;
        }
    }

    public static class HSLFilter
    {
        /// <summary>
        /// Gives every pixel that is not the transparent colour the hue, and scales its saturation
        /// and luminance by sat and lum.
        /// </summary>
        public static void ChangeImageColor(ref Bitmap bitmap, int hue, double sat, double lum, RGB transparent)
        {
            if (bitmap == null)
            {
                return;
            }
            for (int y = 0; y < bitmap.Height; y++)
            {
                for (int x = 0; x < bitmap.Width; x++)
                {
                    Color c = bitmap.GetPixel(x, y);
                    // A pixel matching the key colour is skipped whatever its alpha.
                    if (c.R == transparent.R && c.G == transparent.G && c.B == transparent.B)
                    {
                        continue;
                    }
                    // Products above 1 are capped at 1. The pixel's own alpha is passed through
                    // unchanged.
                    double s = Math.Min(1.0, c.GetSaturation() * sat);
                    double l = Math.Min(1.0, c.GetBrightness() * lum);
                    bitmap.SetPixel(x, y, FromHsl(c.A, hue, s, l));
                }
            }
        }

        static Color FromHsl(int alpha, double h, double s, double l)
        {
            // Worked example: hue 0, s 1 and l 0.5 give q 1 and p 0. Red uses t = 1/3, which lands
            // in the q band (255). Green uses t = 0 and gives p (0). Blue wraps to about 2/3 and
            // also gives 0, so the result is pure red.
            double q = l < 0.5 ? l * (1 + s) : l + s - l * s;
            double p = 2 * l - q;
            h = (h % 360) / 360.0;
            return Color.FromArgb(alpha, ToByte(p, q, h + 1.0 / 3), ToByte(p, q, h), ToByte(p, q, h - 1.0 / 3));
        }

        static int ToByte(double p, double q, double t)
        {
            if (t < 0) t += 1;
            if (t > 1) t -= 1;
            double v = t < 1.0 / 6 ? p + (q - p) * 6 * t : t < 0.5 ? q : t < 2.0 / 3 ? p + (q - p) * (2.0 / 3 - t) * 6 : p;
            return (int)Math.Round(v * 255);
        }
    }
}
