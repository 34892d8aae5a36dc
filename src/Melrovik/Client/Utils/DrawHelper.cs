using System.Drawing;

namespace Melrovik.Client.Utils
{
    public static class DrawHelper
    {
        /// <summary>
        /// Draws the image stretched over the rectangle; nothing for a null image.
        /// </summary>
        public static void DrawBackgroundImage(Graphics g, Image image, Rectangle rect)
        {
            if (image == null)
            {
                return;
            }
            g.DrawImage(image, rect);
        }
    }
}
