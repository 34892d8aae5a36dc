/*
 * A three-frame image button for notify windows. The mouse handlers only set two flags, Draw picks
 * a frame from them, and OnClick raises Click. None of the handlers repaints, so the new frame
 * appears on the next Draw call.
 */
using System.Drawing;

namespace Melrovik.Client.BizControls.NotifyWindows
{
    /// <summary>
    /// Clickable image whose bitmap holds three frames side by side: normal, mouse over, pressed.
    /// </summary>
    public class NotifyWindowImageButton : INotifyWindowElement
    {
        private Bitmap image;
        private Rectangle rectangle;
        private bool isMouseOver;
        private bool isMouseDown;

        public event NotifyWindowEventHandler Click;

        public NotifyWindowImageButton(Bitmap image, Rectangle rect)
        {
            this.image = image;
            this.rectangle = rect;
        }

        public void Draw(Graphics g)
        {
            if (image == null)
            {
                return;
            }
            int frameWidth = image.Width / 3;
            // Pressed wins over hover. Example: a 90-pixel-wide bitmap gives 30-pixel frames, and
            // while pressed the strip at x 60–89 is scaled into the button's rectangle. If the
            // width does not divide by three, the leftover columns on the right are never drawn.
            int frame = isMouseDown ? 2 : isMouseOver ? 1 : 0;
            g.DrawImage(image, rectangle, new Rectangle(frame * frameWidth, 0, frameWidth, image.Height), GraphicsUnit.Pixel);
        }

        public bool IsMouseOver
        {
            get { return isMouseOver; }
        }

        public Rectangle Rectangle
        {
            get { return rectangle; }
        }

        public bool Clickable
        {
            get { return true; }
        }

        public void OnMouseOver(NotifyWindowEventArgs e)
        {
            isMouseOver = true;
        }

        public void OnMouseOut(NotifyWindowEventArgs e)
        {
            isMouseOver = false;
            // Leaving the button also clears the pressed flag, so the pressed frame does not stay
            // after the mouse has left.
            isMouseDown = false;
        }

        public void OnMouseDown(NotifyWindowEventArgs e)
        {
            isMouseDown = true;
        }

        public void OnMouseUp(NotifyWindowEventArgs e)
        {
            isMouseDown = false;
        }

        public void OnClick(NotifyWindowEventArgs e)
        {
            if (Click != null)
            {
                Click(this, e);
            }
        }
    }
}
