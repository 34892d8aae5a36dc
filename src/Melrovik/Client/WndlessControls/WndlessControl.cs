/*
 * A windowless child element that holds its bounds, visibility, enabled state, cursor and anchor,
 * and asks the owning collection to repaint its area when its bounds, visibility or enabled state
 * change. It paints and reacts to the mouse only through the empty virtual On* hooks, which the
 * anchor layout calls, so subclasses override those. The layout also sets the hover and pressed
 * flags through the internal Invalidate*Status methods.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Melrovik.Client.WndlessControls
{
    /// <summary>
    /// A child without a window handle: it lives in its owner's WndlessControlCollection, paints on
    /// the owner and gets the owner's mouse events (WndlessAnchorLayout).
    /// </summary>
    public class WndlessControl : IDisposable
    {
        private WndlessControlCollection owner;
        private Rectangle bounds;
        private bool visible = true;
        private bool enabled = true;
        private Cursor cursor = Cursors.Default;
        /// <summary>
        /// Top|Left keeps both the position and the size unchanged when the owner is resized.
        /// </summary>
        private AnchorStyles anchor = AnchorStyles.Top | AnchorStyles.Left;
        /// <summary>
        /// These are the hover and pressed flags that subclasses use when painting. They are set
        /// only by InvalidateMouseStatus and InvalidateMouseDownStatus, which also repaint.
        /// </summary>
        protected bool isMouseOver;
        protected bool isMouseDown;

        public WndlessControlCollection Owner
        {
            get { return owner; }
            set { owner = value; }
        }

        public Rectangle Bounds
        {
            get { return bounds; }
            set { SetBounds(value.X, value.Y, value.Width, value.Height, BoundsSpecified.All); }
        }

        public int Left { get { return bounds.X; } }
        public int Top { get { return bounds.Y; } }
        public int Width { get { return bounds.Width; } }
        public int Height { get { return bounds.Height; } }

        public bool Visible
        {
            get { return visible; }
            set { visible = value; Invalidate(); }
        }

        public bool Enabled
        {
            get { return enabled; }
            set { enabled = value; Invalidate(); }
        }

        public Cursor Cursor
        {
            get { return cursor; }
            set { cursor = value; }
        }

        public AnchorStyles Anchor
        {
            get { return anchor; }
            set { anchor = value; }
        }

        /// <summary>
        /// Rectangle.Contains excludes the right and bottom edges, so a control 10 wide at X 0
        /// covers X 0 to 9.
        /// </summary>
        public bool ContainsPoint(Point pt)
        {
            return bounds.Contains(pt);
        }

        public void SetBounds(int x, int y, int width, int height, BoundsSpecified specified)
        {
            Rectangle old = bounds;
            if ((specified & BoundsSpecified.X) != 0) bounds.X = x;
            if ((specified & BoundsSpecified.Y) != 0) bounds.Y = y;
            if ((specified & BoundsSpecified.Width) != 0) bounds.Width = width;
            if ((specified & BoundsSpecified.Height) != 0) bounds.Height = height;
            // The union of the old and new areas is repainted so the vacated part is cleared too;
            // e.g. moving (0,0,10,10) to (20,0,10,10) invalidates (0,0,30,10). Nothing is
            // invalidated without an owner or when the bounds are unchanged.
            if (owner != null && old != bounds)
            {
                owner.Invalidate(Rectangle.Union(old, bounds));
            }
        }

        public void Invalidate()
        {
            if (owner != null)
            {
                owner.Invalidate(bounds);
            }
        }

        internal void InvalidateMouseStatus(bool mouseOver)
        {
            isMouseOver = mouseOver;
            Invalidate();
        }

        internal void InvalidateMouseDownStatus(bool mouseDown)
        {
            isMouseDown = mouseDown;
            Invalidate();
        }

        protected internal virtual void OnMouseEnter(EventArgs e) { }
        protected internal virtual void OnMouseLeave(EventArgs e) { }
        protected internal virtual void OnMouseHover(EventArgs e) { }
        protected internal virtual void OnMouseMove(MouseEventArgs e) { }
        protected internal virtual void OnMouseClick(MouseEventArgs e) { }
        protected internal virtual void OnPaint(PaintEventArgs e) { }

        public virtual void Dispose()
        {
        }
    }
}
