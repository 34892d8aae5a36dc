/*
 * Holds what a notify window shows: a background image, a rectangle and the elements drawn over
 * it. The element list is made once and has only a getter, so callers can add or remove elements
 * but cannot swap the list.
 */
using System.Collections.Generic;
using System.Drawing;

namespace Melrovik.Client.BizControls.NotifyWindows
{
    /// <summary>
    /// What a NotifyWindow shows: a background image and the elements drawn over it.
    /// </summary>
    public class NotifyWindowContent
    {
        private Image backgroundImage;
        private Rectangle rectangle;
        private List<INotifyWindowElement> elements = new List<INotifyWindowElement>();

        public Image BackgroundImage
        {
            get { return backgroundImage; }
            set { backgroundImage = value; }
        }

        public Rectangle Rectangle
        {
            get { return rectangle; }
            set { rectangle = value; }
        }

        public List<INotifyWindowElement> Elements
        {
            get { return elements; }
        }
    }
}
