/*
 * Routes an owner control's events to the windowless children of a WndlessControlCollection. Mouse
 * events are hit-tested against each child's bounds while the layout tracks which child is pressed
 * and which is hovered; it also paints the visible children onto the owner and moves or stretches
 * them by their Anchor when the owner is resized. The constructor subscribes to the owner's events
 * once, and every handler then reads the shared collection and owner. Hit tests walk the
 * collection from its start and take the first visible, enabled child containing the point, while
 * painting walks it from the end, so the child found first is painted last, on top.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Melrovik.Client.WndlessControls;

namespace WndlessLayout
{
    class WndlessAnchorLayout
    {
        /// <summary>
        /// Throws ArgumentNullException for a null collection. It subscribes to eight owner events
        /// and records the owner's current size as the baseline for the first resize.
        /// </summary>
        public WndlessAnchorLayout(WndlessControlCollection col)
        {
            if (col == null)
            {
                throw new ArgumentNullException("col");
            }

            this.controls = col;

            col.OwnerControl.SizeChanged += new EventHandler(OnOwnerControlSizeChanged);
            col.OwnerControl.Paint += new PaintEventHandler(OnOwnerControlPaint);
            col.OwnerControl.MouseDown += new MouseEventHandler(OnOwnerControlMouseDown);
            col.OwnerControl.MouseUp += new MouseEventHandler(OnOwnerControlMouseUp);
            col.OwnerControl.MouseClick += new MouseEventHandler(OnOwnerControlMouseClick);
            col.OwnerControl.MouseMove += new MouseEventHandler(OnOwnerControlMouseMove);
            col.OwnerControl.Disposed += new EventHandler(OnOwnerControlDispose);
            col.OwnerControl.MouseLeave += new EventHandler(OnOwnerControlMouseLeave);

            this.lastSize = col.OwnerControl.Size;
        }

        #region Fields
        /// <summary>
        /// The child that got the last mouse-down, held until mouse-up; while it is set, mouse
        /// moves are not routed.
        /// </summary>
        private WndlessControl mouseDownControl;
        /// <summary>
        /// The child the pointer was last found over, or null.
        /// </summary>
        private WndlessControl mouseOverControl;
        private WndlessControlCollection controls;
        /// <summary>
        /// The owner's size at the last completed anchor pass; each resize moves the children by
        /// the difference from it.
        /// </summary>
        private Size lastSize;
        #endregion

        #region Methods
        /// <summary>
        /// Setting this clears the pressed flag on the previous child and sets it on the new one,
        /// and each change repaints that child.
        /// </summary>
        WndlessControl MouseDownControl
        {
            get { return this.mouseDownControl; }
            set
            {
                if (this.mouseDownControl != null)
                {
                    this.mouseDownControl.InvalidateMouseDownStatus(false);
                }
                this.mouseDownControl = value;
                if (this.mouseDownControl != null)
                {
                    this.mouseDownControl.InvalidateMouseDownStatus(true);
                }
            }
        }
        /// <summary>
        /// The previous child gets OnMouseLeave and loses its hover flag. The new one gets
        /// OnMouseEnter, then at once OnMouseHover, and gains the flag; there is no hover delay.
        /// Assigning null when it is already null does nothing.
        /// </summary>
        WndlessControl MouseOverControl
        {
            get { return this.mouseOverControl; }
            set
            {
                if (this.mouseOverControl != null)
                {
                    this.mouseOverControl.OnMouseLeave(EventArgs.Empty);
                    this.mouseOverControl.InvalidateMouseStatus(false);
                }
                this.mouseOverControl = value;
                if (this.mouseOverControl != null)
                {
                    this.mouseOverControl.OnMouseEnter(EventArgs.Empty);
                    this.mouseOverControl.OnMouseHover(EventArgs.Empty);
                    this.mouseOverControl.InvalidateMouseStatus(true);
                }
            }
        }
        #endregion

        #region OnOwnerControlMouseLeave,OnOwnerControlDispose
        void OnOwnerControlMouseLeave(object sender, EventArgs e)
        {
            this.MouseOverControl = null;
        }
        void OnOwnerControlDispose(object sender, EventArgs e)
        {
            // Every child is disposed when the owner is disposed.
            foreach (WndlessControl control in this.controls)
            {
                control.Dispose();
            }
        }
        #endregion

        #region OnOwnerControlMouseMove,OnOwnerControlMouseDown,OnOwnerControlMouseUp,OnOwnerControlMouseClick,OnOwnerControlPaint
        void OnOwnerControlMouseMove(object sender, MouseEventArgs e)
        {
            // While a child is pressed, moves are ignored entirely: no OnMouseMove, hover change
            // or cursor change happens until mouse-up.
            if (this.MouseDownControl != null)
            {
                return;
            }
            WndlessControl tarControl;
            foreach (WndlessControl control in this.controls)
            {
                if (control.Visible && control.Enabled && control.ContainsPoint(e.Location))
                {
                    tarControl = control;
                    tarControl.OnMouseMove(e);

                    // OnMouseMove reaches the hit child on every move, but enter/leave and the
                    // owner's cursor change only when the hovered child changes.
                    if (this.MouseOverControl != tarControl)
                    {
                        this.MouseOverControl = tarControl;
                        this.controls.OwnerControl.Cursor = tarControl.Cursor;
                    }
                    return;
                }
            }
            // When the pointer is over no eligible child, the hover is cleared and the default
            // cursor restored.
            this.MouseOverControl = null;
            this.controls.OwnerControl.Cursor = Cursors.Default;
        }
        void OnOwnerControlMouseDown(object sender, MouseEventArgs e)
        {
            foreach (WndlessControl control in this.controls)
            {
                if (control.Visible && control.Enabled && control.ContainsPoint(e.Location))
                {
                    this.MouseDownControl = control;
                    return;
                }
            }
            // A press on empty space, or on a hidden or disabled child, clears any pressed child.
            this.MouseDownControl = null;
        }
        void OnOwnerControlMouseUp(object sender, MouseEventArgs e)
        {
            // Any mouse-up releases the pressed child, wherever the pointer is.
            this.MouseDownControl = null;
        }
        void OnOwnerControlMouseClick(object sender, MouseEventArgs e)
        {
            // Only the first eligible child under the click receives it; a click away from every
            // child goes nowhere.
            foreach (WndlessControl control in this.controls)
            {
                if (control.Visible && control.Enabled && control.ContainsPoint(e.Location))
                {
                    control.OnMouseClick(e);
                    return;
                }
            }
        }
        void OnOwnerControlPaint(object sender, PaintEventArgs e)
        {
            int i = this.controls.Count;
            while (--i >= 0)
            {
                // Hidden children are skipped; disabled ones still paint.
                if (this.controls[i].Visible)
                {
                    try
                    {
                        this.controls[i].OnPaint(e);
                    }
                    catch (Exception exc)
                    {
                        // An exception from one child's OnPaint is written to the trace so the
                        // remaining children still paint.
                        System.Diagnostics.Trace.WriteLine(exc.ToString());
                    }
                }
            }
        }
        #endregion

        #region OnOwnerControlSizeChanged
        void OnOwnerControlSizeChanged(object sender, EventArgs e)
        {
            // Invalidation is suspended over the whole pass, and ResumeInvalidate runs in finally
            // even if a SetBounds throws.
            this.controls.SuspendInvalidate();
            try
            {
                foreach (WndlessControl control in controls)
                {
                    int newLeft;
                    int newWidth;
                    // Horizontal rule, using the change in owner width since lastSize; e.g. from
                    // 400 to 500 wide, Right alone moves Left by 100 and Left with Right widens by
                    // 100. Neither moves Left by 500/2 - 400/2 = 50 (integer halves), and Left
                    // alone keeps both.
                    if ((control.Anchor & AnchorStyles.Left) == 0)
                    {
                        if ((control.Anchor & AnchorStyles.Right) == 0)
                        {
                            newLeft = control.Left + controls.OwnerControl.Size.Width / 2 - this.lastSize.Width / 2;
                        }
                        else
                        {
                            newLeft = control.Left + (controls.OwnerControl.Size.Width - this.lastSize.Width);
                        }
                        newWidth = control.Width;
                    }
                    else
                    {
                        newLeft = control.Left;
                        if ((control.Anchor & AnchorStyles.Right) == 0)
                        {
                            newWidth = control.Width;
                        }
                        else
                        {
                            newWidth = control.Width + (controls.OwnerControl.Size.Width - this.lastSize.Width);
                        }
                    }

                    int newTop;
                    int newHeight;

                    // The vertical rule is the same, with Top/Bottom and heights.
                    if ((control.Anchor & AnchorStyles.Top) == 0)
                    {
                        if ((control.Anchor & AnchorStyles.Bottom) == 0)
                        {
                            newTop = control.Top + controls.OwnerControl.Size.Height / 2 - this.lastSize.Height / 2;
                        }
                        else
                        {
                            newTop = control.Top + (controls.OwnerControl.Size.Height - this.lastSize.Height);
                        }

                        newHeight = control.Height;
                    }
                    else
                    {
                        newTop = control.Top;
                        if ((control.Anchor & AnchorStyles.Bottom) == 0)
                        {
                            newHeight = control.Height;
                        }
                        else
                        {
                            newHeight = control.Height + (controls.OwnerControl.Size.Height - this.lastSize.Height);
                        }
                    }

                    // All four values are set each time; SetBounds repaints only the children
                    // whose bounds actually changed.
                    control.SetBounds(newLeft, newTop, newWidth, newHeight, BoundsSpecified.All);
                }

                // The baseline is updated only after every child has moved, so all children in a
                // pass use the same difference; if a SetBounds throws, it is not updated.
                this.lastSize = controls.OwnerControl.Size;
            }
            finally
            {
                controls.ResumeInvalidate();
            }

        }
        #endregion
    }
}
