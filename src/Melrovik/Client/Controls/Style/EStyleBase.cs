using System;
using System.Drawing;
using System.Xml;
using Melrovik.Client.Theme;

namespace Melrovik.Client.Controls.Style
{
    public enum EAlignment
    {
        left,
        top,
        right,
        bottom,
        center
    }

    /// <summary>
    /// Base of the element styles: loads the style's element of the current theme (named after the
    /// style class) when created, and reads typed attributes from it.
    /// </summary>
    public abstract class EStyleBase
    {
        protected EStyleBase()
        {
            XmlElement elem = ThemeManager.GetStyleElement(GetType().Name);
            if (elem != null)
            {
                LoadStyle(elem);
            }
        }

        protected virtual void LoadStyle(XmlElement elem)
        {
        }

        public static EAlignment AlignmentStringToValue(string value, EAlignment defaultValue)
        {
            EAlignment result;
            if (!string.IsNullOrEmpty(value) && Enum.TryParse(value, true, out result))
            {
                return result;
            }
            return defaultValue;
        }

        protected int GetIntegerAttribute(XmlElement elem, string name)
        {
            int value;
            int.TryParse(elem.GetAttribute(name), out value);
            return value;
        }

        protected string GetStringAttribute(XmlElement elem, string name)
        {
            return elem.GetAttribute(name);
        }

        /// <summary>
        /// An HTML colour (#RRGGBB or a colour name).
        /// </summary>
        protected Color GetColorAttribute(XmlElement elem, string name)
        {
            return ColorTranslator.FromHtml(elem.GetAttribute(name));
        }

        /// <summary>
        /// The theme image the attribute names, or null without the attribute.
        /// </summary>
        protected Bitmap GetImageAttribute(XmlElement elem, string name)
        {
            if (!elem.HasAttribute(name))
            {
                return null;
            }
            return new Bitmap(ThemeManager.GetImagePath(elem.GetAttribute(name)));
        }
    }
}
