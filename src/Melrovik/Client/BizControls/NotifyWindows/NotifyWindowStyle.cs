/*
 * Loads a notification window's skin from an XML style element into one shared instance: bitmaps
 * for the body, background, caption and close button, a transparency key colour, and integer
 * layout offsets. LoadStyle reads every attribute and then hands the element to the base loader.
 * ChangeColor recolours three of the bitmaps by hue, saturation and luminance, then defers to the
 * base. Bitmap setters dispose the bitmap they replace, and getters hand out the stored instance
 * itself, so every window using the style shares the same bitmaps.
 */
using System.Drawing;
using System.Xml;

using Melrovik.Client.Utils;
using Melrovik.Client.Resource;
using Melrovik.Client.Theme;

namespace Melrovik.Client.BizControls.NotifyWindows
{
    public class NotifyWindowStyle : Melrovik.Client.XControlStyle.StyleBase
    {
        /// <summary>
        /// Created lazily on the first read of Instance, after which every reader gets this same
        /// object.
        /// </summary>
        static NotifyWindowStyle _instance;
        public static NotifyWindowStyle Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new NotifyWindowStyle();
                }
                return _instance;
            }
        }

        Bitmap image;
        internal Bitmap Image
        {
            get { return image; }
            set
            {
                // The outgoing bitmap is disposed, so any reference still held to it becomes
                // unusable once a reload assigns a new one; the other three bitmap setters follow
                // the same rule.
                if (image != null)
                    image.Dispose();
                image = value;
            }
        }

        Bitmap backgroundImageNotify;
        internal Bitmap BackgroundImageNotify
        {
            get { return backgroundImageNotify; }
            set
            {
                if (backgroundImageNotify != null)
                    backgroundImageNotify.Dispose();
                backgroundImageNotify = value;
            }
        }

        Bitmap closeImage;
        internal Bitmap CloseImage
        {
            get { return closeImage; }
            set
            {
                if (closeImage != null)
                    closeImage.Dispose();
                closeImage = value;
            }
        }

        Bitmap captionImage;
        internal Bitmap CaptionImage
        {
            get { return captionImage; }
            set
            {
                if (captionImage != null)
                    captionImage.Dispose();
                captionImage = value;
            }
        }

        Color transparentColor;
        internal Color TransparentColor
        {
            get { return transparentColor; }
            set { transparentColor = value; }
        }

        int captionX;
        public int CaptionX
        {
            get { return captionX; }
            set { captionX = value; }
        }

        int captionY;
        public int CaptionY
        {
            get { return captionY; }
            set { captionY = value; }
        }

        /// <summary>
        /// Left, Top, ImageWidth and ImageHeight form the content rectangle. Right is the close
        /// button's gap from the body image's right edge, and Bottom is used as the button's y
        /// coordinate.
        /// </summary>
        int imageWidth; 
        int imageHeight;
        int left;
        int top;
        int bottom;
        int right;

        internal int ImageWidth
        {
            get { return imageWidth; }
            set { imageWidth = value; }
        }

        internal int ImageHeight
        {
            get { return imageHeight; }
            set { imageHeight = value; }
        }

        internal int Left
        {
            get { return left; }
            set { left = value; }
        }

        internal int Top
        {
            get { return top; }
            set { top = value; }
        }

        internal int Bottom
        {
            get { return bottom; }
            set { bottom = value; }
        }

        internal int Right
        {
            get { return right; }
            set { right = value; }
        }

        public override void ChangeColor(int hue, double sat, double lum)
        {
            // The fields are passed by ref, bypassing the disposing setters, so whatever bitmap
            // the filter leaves in each field is what later reads return.
            HSLFilter.ChangeImageColor(ref image, hue, sat, lum,
                new Melrovik.Client.Utils.RGB(TransparentColor));
            HSLFilter.ChangeImageColor(ref backgroundImageNotify, hue, sat, lum,
                new Melrovik.Client.Utils.RGB(TransparentColor));
            HSLFilter.ChangeImageColor(ref closeImage, hue, sat, lum,
                new Melrovik.Client.Utils.RGB(TransparentColor));

            base.ChangeColor(hue, sat, lum);
        }

        protected override void LoadStyle(XmlElement elem)
        {
            // Each image attribute names a file resolved through the theme manager; a missing
            // attribute yields null, which the setter stores after disposing the previous bitmap.
            Image = LoadImage(elem, ControlStyleFields.Image);
            BackgroundImageNotify = LoadImage(elem, NotifyWindowFields.BackgroundImageNotify);
            CloseImage = LoadImage(elem, NotifyWindowFields.CloseImage);
            CaptionImage = LoadImage(elem, NotifyWindowFields.CaptionImage);

            int r = LoadInt(elem, ControlStyleFields.TransparentRedValue);
            int g = LoadInt(elem, ControlStyleFields.TransparentGreenValue);
            int b = LoadInt(elem, ControlStyleFields.TransparentBlueValue);
            // Missing or unparsable components read as 0, so an absent key gives black;
            // Color.FromArgb throws ArgumentException if any value lies outside 0 to 255, such as
            // 300.
            TransparentColor = Color.FromArgb(r, g, b);

            imageWidth = LoadInt(elem, NotifyWindowFields.ImageWidth);
            imageHeight = LoadInt(elem, NotifyWindowFields.ImageHeight);
            left = LoadInt(elem, NotifyWindowFields.Left);
            top = LoadInt(elem, NotifyWindowFields.Top);
            bottom = LoadInt(elem, NotifyWindowFields.Bottom);
            right = LoadInt(elem, NotifyWindowFields.Right);

            CaptionX = LoadInt(elem, NotifyWindowFields.CaptionX);
            CaptionY = LoadInt(elem, NotifyWindowFields.CaptionY);

            // The base loader runs only after every field here has been set.
            base.LoadStyle(elem);
        }

        /// <summary>
        /// Returns null when the attribute is absent; otherwise ThemeManager.GetImagePath turns the
        /// value into a path and a new Bitmap is loaded from it, which throws if the file cannot be
        /// opened.
        /// </summary>
        Bitmap LoadImage(XmlElement elem, string name)
        {
            Bitmap image = null;
            if (elem.HasAttribute(name))
            {
                image = new Bitmap(
                    ThemeManager.GetImagePath(elem.GetAttribute(name)));
            }
            return image;
        }

        /// <summary>
        /// A missing attribute and unparsable text both give 0, because int.TryParse sets its out
        /// value to 0 on failure: "12" gives 12, "12px" gives 0.
        /// </summary>
        int LoadInt(XmlElement elem, string name)
        {
            int value = 0;
            if (elem.HasAttribute(name))
            {
                int.TryParse(elem.GetAttribute(name), out value);
            }
            else
            {
                value = 0;
            }
            return value;
        }
    	
    }
}
