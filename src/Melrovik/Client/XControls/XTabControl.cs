/*
 * A tab control that keeps its pages as child panels stacked in one area and shows only the
 * selected one, while an IXTabDrawer paints the border, tabs and scroll buttons. Every change that
 * affects layout goes through LayoutPages, which sizes all pages to the page area inside the
 * border and shows the selected page. The mouse handlers hit-test against the tab and scroll
 * button rectangles stored on the pages and the control, which the drawer supplies. Scrolling only
 * changes currentOffSet, which GetTabIndexAt adds to the horizontal tab rectangles.
 */
using System;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Windows.Forms;

namespace Melrovik.Client.XControls
{
    /// <summary>
    /// Tab control painted by a DefaultDrawer (tabs on top). Shows the selected page in
    /// XTabPageRectangle; the scroll buttons move the tabs.
    /// </summary>
    public class XTabControl : Control
    {
        /// <summary>
        /// The number of pixels each scroll button press moves the tabs.
        /// </summary>
        const int ScrollStep = 20;

        private XTabPageCollection tabPages;
        private IXTabDrawer drawer = new DefaultDrawer();
        private TabAlignment alignment = TabAlignment.Top;
        private Color borderColor = Color.FromArgb(127, 157, 185);
        private Color selectedTabBackColor = Color.White;
        private Color hoverTabBackColor = Color.FromArgb(225, 235, 248);
        private int borderWidth = 1;
        private int tabHeight = 22;
        private int tabWidth = 80;
        /// <summary>
        /// -1 means no page is selected; the first inserted page sets it to 0.
        /// </summary>
        private int selectedIndex = -1;
        private int hoverIndex = -1;
        /// <summary>
        /// The horizontal scroll of the tabs in pixels. It starts at 0; scroll button A raises it
        /// toward 0 and button B lowers it.
        /// </summary>
        private int currentOffSet;
        private bool hideTabWhenOneTab;
        private Image scrollImageButton;
        /// <summary>
        /// The scroll button areas, written through ScrollRectA/ScrollRectB and read by the mouse
        /// handlers; they stay empty until set.
        /// </summary>
        private Rectangle scrollRectA, scrollRectB;
        private bool mouseInRectA, mouseInRectB;

        public XTabControl()
        {
            tabPages = new XTabPageCollection(this);
            // The control uses double-buffered user painting, with a full repaint on every resize.
            SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint
                | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw, true);
        }

        #region properties
        public XTabPageCollection TabPages { get { return tabPages; } }
        public int TabCount { get { return tabPages.Count; } }

        public TabAlignment Alignment
        {
            get { return alignment; }
            set { alignment = value; LayoutPages(); }
        }

        public Color BorderColor { get { return borderColor; } set { borderColor = value; Invalidate(); } }
        public Color SelectedTabBackColor { get { return selectedTabBackColor; } set { selectedTabBackColor = value; Invalidate(); } }
        public Color HoverTabBackColor { get { return hoverTabBackColor; } set { hoverTabBackColor = value; Invalidate(); } }
        public int BorderWidth { get { return borderWidth; } set { borderWidth = value; LayoutPages(); } }
        public int TabHeight { get { return tabHeight; } set { tabHeight = value; LayoutPages(); } }
        public int TabWidth { get { return tabWidth; } set { tabWidth = value; LayoutPages(); } }
        public bool HideTabWhenOneTab { get { return hideTabWhenOneTab; } set { hideTabWhenOneTab = value; LayoutPages(); } }
        public Image ScrollImageButton { get { return scrollImageButton; } set { scrollImageButton = value; Invalidate(); } }
        public int HoverIndex { get { return hoverIndex; } }
        public int CurrentOffSet { get { return currentOffSet; } }
        public Rectangle ScrollRectA { get { return scrollRectA; } set { scrollRectA = value; } }
        public Rectangle ScrollRectB { get { return scrollRectB; } set { scrollRectB = value; } }
        public bool MouseInRectA { get { return mouseInRectA; } }
        public bool MouseInRectB { get { return mouseInRectB; } }

        /// <summary>
        /// Tabs move without animation here.
        /// </summary>
        public bool Animating { get { return false; } }

        public int SelectedIndex
        {
            get { return selectedIndex; }
            set
            {
                // Values from -1 (hide every page) through TabCount-1 are accepted; any other
                // value throws. The pages are laid out again even when the value is unchanged.
                if (value < -1 || value >= TabCount)
                {
                    throw new ArgumentOutOfRangeException("value");
                }
                selectedIndex = value;
                LayoutPages();
            }
        }

        /// <summary>
        /// The tab strip; empty when no tab is drawn.
        /// </summary>
        public Rectangle TabRectangle
        {
            get
            {
                // No strip is shown with no pages, or with a single page when HideTabWhenOneTab is
                // set. For example, top alignment in a 300x200 client gives (0,0,300,22).
                if (TabCount == 0 || (hideTabWhenOneTab && TabCount < 2))
                {
                    return Rectangle.Empty;
                }
                Rectangle r = ClientRectangle;
                switch (alignment)
                {
                    case TabAlignment.Left: return new Rectangle(r.X, r.Y, tabWidth, r.Height);
                    case TabAlignment.Right: return new Rectangle(r.Right - tabWidth, r.Y, tabWidth, r.Height);
                    case TabAlignment.Bottom: return new Rectangle(r.X, r.Bottom - tabHeight, r.Width, tabHeight);
                    default: return new Rectangle(r.X, r.Y, r.Width, tabHeight);
                }
            }
        }

        /// <summary>
        /// The area of the pages (the client area less the tab strip), border included.
        /// </summary>
        public Rectangle XTabPageRectangle
        {
            get
            {
                Rectangle r = ClientRectangle;
                Rectangle tabs = TabRectangle;
                if (tabs != Rectangle.Empty)
                {
                    switch (alignment)
                    {
                        case TabAlignment.Left: r = new Rectangle(tabs.Right, r.Y, r.Width - tabs.Width, r.Height); break;
                        case TabAlignment.Right: r = new Rectangle(r.X, r.Y, r.Width - tabs.Width, r.Height); break;
                        case TabAlignment.Bottom: r = new Rectangle(r.X, r.Y, r.Width, r.Height - tabs.Height); break;
                        default: r = new Rectangle(r.X, tabs.Bottom, r.Width, r.Height - tabs.Height); break;
                    }
                }
                // Width and height lose one pixel so a border drawn on this rectangle stays inside
                // the client area; e.g. a 300x200 client with a 22-high top strip gives
                // (0,22,299,177).
                return new Rectangle(r.X, r.Y, r.Width - 1, r.Height - 1);
            }
        }
        #endregion

        public Image GetTabImage(XTabPage page)
        {
            return page.Image;
        }

        /// <summary>
        /// The index of the visible tab at the point, or -1.
        /// </summary>
        public int GetTabIndexAt(Point pt)
        {
            // Tabs are checked in page order and the first hit wins; hidden tabs never match.
            for (int i = 0; i < TabCount; i++)
            {
                Rectangle r = tabPages[i].TabRectangle;
                if (alignment == TabAlignment.Top || alignment == TabAlignment.Bottom)
                {
                    // DefaultDrawer keeps the rectangles unscrolled and draws them shifted
                    r.Offset(currentOffSet, 0);
                }
                if (!tabPages[i].Hided && r.Contains(pt))
                {
                    return i;
                }
            }
            return -1;
        }

        internal void LayoutPages()
        {
            Rectangle r = XTabPageRectangle;
            // Pages sit inside the border: with a border of 1, the rectangle (0,22,299,177)
            // becomes (1,23,297,175).
            r.Inflate(-borderWidth, -borderWidth);
            for (int i = 0; i < TabCount; i++)
            {
                XTabPage page = tabPages[i];
                page.Bounds = r;
                // Every page gets the same bounds and only the selected one is visible, so a
                // selection of -1 hides them all.
                page.Visible = i == selectedIndex;
            }
            Invalidate();
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            LayoutPages();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            // Nothing is drawn with no pages or no selection. Otherwise the border, the tabs and
            // then the scroll buttons are drawn, so the buttons paint over the tabs.
            if (TabCount == 0 || selectedIndex < 0)
            {
                return;
            }
            drawer.DrawBorder(e.Graphics, this);
            drawer.DrawTabs(e.Graphics, this);
            drawer.DrawScrollButton(e.Graphics, this);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            int index = GetTabIndexAt(e.Location);
            bool inA = scrollRectA.Contains(e.Location), inB = scrollRectB.Contains(e.Location);
            // The control repaints only when the hovered tab or either scroll button's hover state
            // changes, not on every move.
            if (index != hoverIndex || inA != mouseInRectA || inB != mouseInRectB)
            {
                hoverIndex = index;
                mouseInRectA = inA;
                mouseInRectB = inB;
                Invalidate();
            }
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            base.OnMouseLeave(e);
            // All hover state is cleared so nothing stays highlighted after the pointer leaves.
            hoverIndex = -1;
            mouseInRectA = mouseInRectB = false;
            Invalidate();
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            if (scrollRectA.Contains(e.Location))
            {
                // The scroll buttons take precedence over the tabs. Button A raises the offset by
                // 20 but never above 0, e.g. -50 → -30 → -10 → 0.
                currentOffSet = Math.Min(0, currentOffSet + ScrollStep);
                Invalidate();
                return;
            }
            if (scrollRectB.Contains(e.Location))
            {
                // Button B lowers the offset by 20 on every press.
                currentOffSet -= ScrollStep;
                Invalidate();
                return;
            }
            int index = GetTabIndexAt(e.Location);
            // A press on the already selected tab, or on no tab at all, changes nothing.
            if (index >= 0 && index != selectedIndex)
            {
                SelectedIndex = index;
            }
        }

        /// <summary>
        /// Keeps the page list and the control's child controls in step, and relays the pages out
        /// on every change.
        /// </summary>
        public class XTabPageCollection : Collection<XTabPage>
        {
            private XTabControl owner;

            internal XTabPageCollection(XTabControl owner)
            {
                this.owner = owner;
            }

            protected override void InsertItem(int index, XTabPage item)
            {
                base.InsertItem(index, item);
                // Each page becomes a child control; inserting into an empty control selects page
                // 0.
                owner.Controls.Add(item);
                if (owner.selectedIndex < 0)
                {
                    owner.selectedIndex = 0;
                }
                owner.LayoutPages();
            }

            protected override void RemoveItem(int index)
            {
                // The page is removed from Controls before it leaves the list, while this[index]
                // still names it.
                owner.Controls.Remove(this[index]);
                base.RemoveItem(index);
                // The selection is an index: if it now points past the end it moves to the last
                // page, or -1 when none remain. Otherwise it stays, so removing an earlier page
                // selects whichever page now holds that index.
                if (owner.selectedIndex >= Count)
                {
                    owner.selectedIndex = Count - 1;
                }
                owner.LayoutPages();
            }
        }
    }
}
