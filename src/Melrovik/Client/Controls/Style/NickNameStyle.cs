/*
 * Holds the layout, colors, fonts and images for a nickname display, filled from the attributes of
 * an XML element. LoadStyle first resets the colors, fonts and images to built-in defaults, then
 * reads position, size and four alignments, and replaces each color only when its attribute is
 * present. The static constructor creates one shared instance, exposed through Instance, though
 * the public constructor also allows separate instances.
 */
namespace Melrovik.Client.Controls.Style
{
    using Melrovik.Client.Controls;
    using System.Drawing;
    using System.Xml;

    public class NickNameStyle : EStyleBase
    {
        public Point _location;
        public Color _displayNameColor;
        public Font _displayNameFont;
        public Color _onlineStatusColor;
        public Font _onlineStatusFont;
        public Bitmap _dropDownImage;
        public Bitmap _mouseOverBackgroundImage;
        public Bitmap _mouseDownBackgroundImage;
        public Size _size;
        public EAlignment _xAlignment;
        public EAlignment _yAlignment;
        public EAlignment _horAlignment;
        public EAlignment _verAlignment;
        /// <summary>
        /// Created once in the static constructor, which runs before any static member is first
        /// used, so Instance never returns null.
        /// </summary>
        private static NickNameStyle _instance;

        static NickNameStyle()
        {
            _instance = new NickNameStyle();
        }

        public NickNameStyle()
        {
        }

        /// <summary>
        /// Sets the values LoadStyle falls back on: both text colors become opaque gray RGB
        /// 100,100,100, both fonts are 9 point with the display name font bold, and all three
        /// images are cleared.
        /// </summary>
        private void InitNonStandardAttributes()
        {
            this._displayNameColor = Color.FromArgb(100, 100, 100);
            this._displayNameFont = new Font(StringDecoder.Decode(""), 9f, FontStyle.Bold);
            this._onlineStatusColor = Color.FromArgb(100, 100, 100);
            this._onlineStatusFont = new Font(StringDecoder.Decode(""), 9f);
            this._dropDownImage = null;
            this._mouseOverBackgroundImage = null;
            this._mouseDownBackgroundImage = null;
        }

        protected override void LoadStyle(XmlElement elem)
        {
            // Must run first so that a missing color attribute leaves the gray default in place
            // instead of a value kept from an earlier load.
            this.InitNonStandardAttributes();
            this._location.X = base.GetIntegerAttribute(elem, StringDecoder.Decode("bABlAGYAdAA="));
            this._location.Y = base.GetIntegerAttribute(elem, StringDecoder.Decode("dABvAHAA"));
            this._size.Width = base.GetIntegerAttribute(elem, StringDecoder.Decode(""));
            this._size.Height = base.GetIntegerAttribute(elem, StringDecoder.Decode(""));
            // The second argument is the fallback handed to AlignmentStringToValue:
            // EAlignment.left for the horizontal pair and EAlignment.top for the vertical pair.
            this._xAlignment = EStyleBase.AlignmentStringToValue(base.GetStringAttribute(elem, StringDecoder.Decode("")), EAlignment.left);
            this._yAlignment = EStyleBase.AlignmentStringToValue(base.GetStringAttribute(elem, StringDecoder.Decode("")), EAlignment.top);
            this._horAlignment = EStyleBase.AlignmentStringToValue(base.GetStringAttribute(elem, StringDecoder.Decode("aABvAHIAaQB6AG8AbgB0AGEAbABBAGwAaQBnAG4AbQBlAG4AdAA=")), EAlignment.left);
            this._verAlignment = EStyleBase.AlignmentStringToValue(base.GetStringAttribute(elem, StringDecoder.Decode("")), EAlignment.top);
            // Colors are read only when the attribute exists; otherwise the default set by
            // InitNonStandardAttributes stays.
            if (elem.HasAttribute(StringDecoder.Decode("ZABpAHMAcABsAGEAeQBOAGEAbQBlAEMAbwBsAG8AcgA=")))
            {
                this._displayNameColor = base.GetColorAttribute(elem, StringDecoder.Decode("ZABpAHMAcABsAGEAeQBOAGEAbQBlAEMAbwBsAG8AcgA="));
            }
            if (elem.HasAttribute(StringDecoder.Decode("")))
            {
                this._onlineStatusColor = base.GetColorAttribute(elem, StringDecoder.Decode(""));
            }
            // Images are assigned whatever GetImageAttribute returns, with no presence check, so
            // the null set earlier is always replaced by that result.
            this._dropDownImage = base.GetImageAttribute(elem, StringDecoder.Decode("ZAByAG8AcABEAG8AdwBuAEkAbQBhAGcAZQA="));
            this._mouseOverBackgroundImage = base.GetImageAttribute(elem, StringDecoder.Decode("bQBvAHUAcwBlAEgAbwB2AGUAcgBJAG0AYQBnAGUA"));
            this._mouseDownBackgroundImage = base.GetImageAttribute(elem, StringDecoder.Decode(""));
        }

        public static NickNameStyle Instance
        {
            get
            {
                return _instance;
            }
        }
    }
}
