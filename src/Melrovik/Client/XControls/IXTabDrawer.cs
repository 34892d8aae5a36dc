using System.Drawing;

namespace Melrovik.Client.XControls
{
    /// <summary>
    /// Paints an XTabControl: the border, the tabs (setting each page's TabRectangle) and the
    /// scroll buttons (setting ScrollRectA/ScrollRectB).
    /// </summary>
    public interface IXTabDrawer
    {
        void DrawBorder(Graphics g, XTabControl xTab);
        void DrawTabs(Graphics g, XTabControl xTab);
        void DrawScrollButton(Graphics g, XTabControl xTab);
    }

    public enum ScrollDirection
    {
        Left,
        Right
    }
}
