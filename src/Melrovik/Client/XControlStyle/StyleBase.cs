using System;
using System.Xml;
using Melrovik.Client.Theme;

namespace Melrovik.Client.XControlStyle
{
    /// <summary>
    /// Base of the themed styles: loads the style's element of the current theme (named after the
    /// style class) when created, and tells when the style changes.
    /// </summary>
    public abstract class StyleBase
    {
        public event EventHandler StyleChanged;

        protected StyleBase()
        {
            XmlElement elem = ThemeManager.GetStyleElement(GetType().Name);
            if (elem != null)
            {
                LoadStyle(elem);
            }
        }

        public virtual void ChangeColor(int hue, double sat, double lum)
        {
            OnStyleChanged();
        }

        protected virtual void LoadStyle(XmlElement elem)
        {
        }

        protected void OnStyleChanged()
        {
            if (StyleChanged != null)
            {
                StyleChanged(this, EventArgs.Empty);
            }
        }
    }
}
