using System.Drawing;

namespace Melrovik.Client.BizControls.NotifyWindows
{
    public delegate void NotifyWindowEventHandler(object sender, NotifyWindowEventArgs e);

    /// <summary>
    /// An element that a NotifyWindow paints and to which it routes the mouse.
    /// </summary>
    public interface INotifyWindowElement
    {
        void Draw(Graphics g);
        bool IsMouseOver { get; }
        Rectangle Rectangle { get; }
        bool Clickable { get; }
        void OnMouseOver(NotifyWindowEventArgs e);
        void OnMouseOut(NotifyWindowEventArgs e);
        void OnMouseDown(NotifyWindowEventArgs e);
        void OnMouseUp(NotifyWindowEventArgs e);
        void OnClick(NotifyWindowEventArgs e);
    }
}
