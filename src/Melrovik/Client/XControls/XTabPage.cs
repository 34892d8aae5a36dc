using System.Drawing;
using System.Windows.Forms;

namespace Melrovik.Client.XControls
{
    /// <summary>
    /// A page of an XTabControl; the drawer sets TabRectangle, the area of its tab.
    /// </summary>
    public class XTabPage : Panel
    {
        private Rectangle tabRectangle;
        private Image image;
        private bool hided;

        public XTabPage()
        {
        }

        public XTabPage(string text)
        {
            Text = text;
        }

        public Rectangle TabRectangle
        {
            get { return tabRectangle; }
            set { tabRectangle = value; }
        }

        public Image Image
        {
            get { return image; }
            set { image = value; }
        }

        /// <summary>
        /// The tab is not drawn.
        /// </summary>
        public bool Hided
        {
            get { return hided; }
            set { hided = value; }
        }
    }
}
