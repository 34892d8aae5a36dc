/*
 * Abstract owner-drawn control that shows subclass-drawn text plus an optional dropdown arrow
 * image, and pops up a context menu below itself on left click. Every background paint first
 * rebuilds the layout rectangles in AdjustSize, which sizes the control's content from the
 * subclass's MeasureTextWidth and AdjustTextSize. It then picks the hover, pressed or plain
 * background from mouseStatus and isMenuPopup. OnPaint draws text and the arrow into rectangles
 * computed in that background pass, so it relies on the pass running first. Mouse handlers move
 * mouseStatus between Normal, Hover and Down and repaint at once on each change.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Melrovik.Client.Utils;

namespace Melrovik.Client.BizControls
{
    public abstract class BDropdownControl : BControl
    {
        #region Variables
        protected Color mouseOverBorderColor = System.Drawing.Color.FromArgb(72, 144, 200);
        protected Color mouseDownBorderColor = System.Drawing.Color.FromArgb(152, 200, 232);
        protected Color mouseOverBackColor = Color.White;
        protected Color mouseDownBackColor = Color.White;
        protected Color backColor = Color.White;

        /// <summary>
        /// When false, the dropdown image is neither measured nor drawn, even if one is set.
        /// </summary>
        protected bool mEnableDropdownButton = true;
        /// <summary>
        /// Pixels of space on each side of the dropdown image, so it counts twice in
        /// dropDownButtonWidth.
        /// </summary>
        protected int dropDownButtonPadding = 2;

        protected Image dropDownButtonImage;
        protected Image mouseOverBackgroundImage;
        protected Image mouseDownBackgroundImage;

        protected ContextMenuStrip dropDownMenu;

        /// <summary>
        /// Rebuilt by AdjustSize on every background paint; the mouse handlers hit-test against
        /// rectBorder, so they use the layout from the last paint.
        /// </summary>
        protected Rectangle rectBorder;
        protected Rectangle rectBackgroundImage;
        protected Rectangle rectText;
        protected Rectangle rectDropDownButton;
        protected Rectangle rectDropDownButtonImage;

        protected MouseStatus mouseStatus;
        /// <summary>
        /// True while the dropdown menu is shown, which keeps the hover background painted even
        /// after the mouse has left.
        /// </summary>
        protected bool isMenuPopup;

        protected Size preferredSize;
        protected int dropDownButtonWidth;
        /// <summary>
        /// Content width as laid out (fixed margin, text and button), which can differ from the
        /// control's own Width.
        /// </summary>
        protected int totalWidth;
        #endregion

        #region Properties
        public bool EnableDropdownButton
        {
            get { return this.mEnableDropdownButton; }
            set { this.mEnableDropdownButton = value; }
        }
        /// <summary>
        /// 鼠标拂过时背景色
        /// </summary>
        public Color MouseOverBackColor
        {
            set { mouseOverBackColor = value; }
            get { return mouseOverBackColor; }
        }
        /// <summary>
        /// 鼠标按下时背景色
        /// </summary>
        public Color MouseDownBackColor
        {
            set { mouseDownBackColor = value; }
            get { return mouseDownBackColor; }
        }
        /// <summary>
        /// 鼠标拂过时边框颜色
        /// </summary>
        public Color MouseOverBorderColor
        {
            set { mouseOverBorderColor = value; }
            get { return mouseOverBorderColor; }
        }
        /// <summary>
        /// 鼠标按下时边框颜色
        /// </summary>
        public Color MouseDownBorderColor
        {
            set { mouseDownBorderColor = value; }
            get { return mouseDownBorderColor; }
        }
        /// <summary>
        /// 下拉按钮图像
        /// </summary>
        public Image DropDownButtonImage
        {
            set { dropDownButtonImage = value; }
            get { return dropDownButtonImage; }
        }
        /// <summary>
        /// 鼠标拂过时背景图像
        /// </summary>
        public Image MouseOverBackgroundImage
        {
            set { mouseOverBackgroundImage = value; }
            get { return mouseOverBackgroundImage; }
        }
        /// <summary>
        /// 鼠标按下时背景图像
        /// 如果用户设置了mouseDownBackgroundImage，就使用用户设置的mouseDownBackgroundImage
        /// 如果用户没有设置mouseDownBackgroundImage，就使用mouseOverBackgroundImage
        /// </summary>
        public Image MouseDownBackgroundImage
        {
            set { mouseDownBackgroundImage = value; }
            get
            {
                if (mouseDownBackgroundImage == null)
                {
                    return mouseOverBackgroundImage;
                }
                return mouseDownBackgroundImage;
            }
        }
        /// <summary>
        /// 背景色
        /// </summary>
        public Color BackColor
        {
            set { backColor = value; }
            get { return backColor; }
        }
        /// <summary>
        /// 下拉菜单
        /// </summary>
        public ContextMenuStrip DropDownMenu
        {
            get
            {
                return dropDownMenu;
            }
            // Moves the VisibleChanged subscription from the old menu to the new one, so a
            // replaced menu no longer repaints this control.
            set
            {
                if (dropDownMenu != null)
                {
                    dropDownMenu.VisibleChanged -= new System.EventHandler(dropDownMenu_VisibleChanged);
                }
                dropDownMenu = value;
                if (dropDownMenu != null)
                {
                    dropDownMenu.VisibleChanged += new System.EventHandler(dropDownMenu_VisibleChanged);
                }
            }
        }
        private void dropDownMenu_VisibleChanged(object sender, EventArgs e)
        {
            // Runs both when the menu opens and when it closes; the repaint switches between the
            // hover and the normal background.
            isMenuPopup = DropDownMenu.Visible;
            this.Invalidate();
        }
        #endregion

        #region Constructors
        public BDropdownControl()
        {
            // UserPaint with double buffering puts both paint passes under this class without
            // flicker; ResizeRedraw repaints after resizing so the rectangles are recomputed.
            this.SetStyle(ControlStyles.UserPaint |
                ControlStyles.ResizeRedraw |
                ControlStyles.OptimizedDoubleBuffer |
                ControlStyles.SupportsTransparentBackColor, true);

            // The BackColor declared here hides Control.BackColor, so the inherited one is set
            // through base to stay transparent behind the custom painting.
            base.BackColor = Color.Transparent;
        }
        #endregion

        #region Methods
        /// <summary>
        /// Lays out the content from left to right: a 4 pixel margin, the text, then the button.
        /// For example, with text 60 wide, an 8x8 image, padding 2 and Height 24, the button is 12
        /// wide, totalWidth is 76, rectBorder is (0,0,75,23), rectText is 59 wide and the image
        /// sits at (64,8).
        /// </summary>
        protected virtual void AdjustSize(Graphics g)
        {
            preferredSize = this.Size;
            // Reset on each pass, so without a shown image the button adds no width.
            dropDownButtonWidth = 0;

            int textWidth = MeasureTextWidth(g);

            this.totalWidth = 4;
            this.totalWidth += textWidth;

            if (dropDownButtonImage != null && mEnableDropdownButton)
            {
                dropDownButtonWidth = dropDownButtonImage.Width + dropDownButtonPadding * 2;
                totalWidth += dropDownButtonWidth;
            }

            // Runs after the widths are summed and before the rectangles are built, so any change
            // it makes to totalWidth carries into every rectangle below.
            AdjustTextSize(g);

            rectBorder = new Rectangle(0, 0, totalWidth - 1, this.Height - 1);
            rectDropDownButton = new Rectangle(totalWidth - dropDownButtonWidth - 2, 0, dropDownButtonWidth - 1, this.Height - 1);
            rectBackgroundImage = new Rectangle(1, 1, totalWidth - 2, this.Height - 2);
            rectText = new Rectangle(0, 0, totalWidth - dropDownButtonWidth - 4 - 1, this.Height - 1);
            // Only rebuilt when the image is shown; otherwise it keeps an older value, which
            // OnPaint skips under the same condition.
            if (dropDownButtonImage != null && mEnableDropdownButton)
            {
                rectDropDownButtonImage = new Rectangle(
                    totalWidth - dropDownButtonWidth + dropDownButtonPadding - 2, (this.Height - dropDownButtonImage.Height) / 2,
                    dropDownButtonImage.Width, dropDownButtonImage.Height);
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;

            PaintText(g);

            // Same condition as in AdjustSize, so the image is drawn into the rectangle computed
            // during this paint cycle.
            if (DropDownButtonImage != null && mEnableDropdownButton)
            {
                g.DrawImage(DropDownButtonImage, rectDropDownButtonImage);
            }
        }

        protected override void OnPaintBackground(PaintEventArgs pevent)
        {
            base.OnPaintBackground(pevent);
            Graphics g = pevent.Graphics;
            AdjustSize(g);

            // An open menu takes priority over the pressed state, so the control looks hovered
            // while its menu is shown.
            if (mouseStatus == MouseStatus.Hover || isMenuPopup)
            {
                PaintMouseHoverBackground(g);
            }
            else if (mouseStatus == MouseStatus.Down)
            {
                PaintMouseDownBackground(g);
            }
            else
            {
                PaintBackground(g);
            }
        }

        protected virtual void PaintBackground(Graphics g)
        {
        }

        protected virtual void PaintMouseHoverBackground(Graphics g)
        {
            using (Brush br = new SolidBrush(MouseOverBackColor))
            {
                g.FillRectangle(br, rectBorder);
            }
            using (Pen pen = new Pen(MouseOverBorderColor))
            {
                g.DrawRectangle(pen, rectBorder);
                // The image area starts one pixel inside the border's top-left corner, so the
                // border line stays visible.
                DrawHelper.DrawBackgroundImage(g, MouseOverBackgroundImage, rectBackgroundImage);
            }
        }
        protected virtual void PaintMouseDownBackground(Graphics g)
        {
            using (Brush br = new SolidBrush(MouseDownBackColor))
            {
                g.FillRectangle(br, rectBorder);
            }
            using (Pen pen = new Pen(MouseDownBorderColor))
            {
                g.DrawRectangle(pen, rectBorder);
                // The getter falls back to the hover image when no pressed image is set.
                DrawHelper.DrawBackgroundImage(g, MouseDownBackgroundImage, rectBackgroundImage);
            }
        }
        #endregion

        #region Events
        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);

            // Only state changes call Refresh, so moving within the same state does not repaint on
            // every move. Leaving rectBorder, which can be narrower than the control, counts as
            // leaving.
            if (mouseStatus != MouseStatus.Normal)
            {
                if (!rectBorder.Contains(e.X, e.Y))
                {
                    if (this.TextToolTip != null)
                    {
                        TextToolTip.Active = false;
                    }
                    this.mouseStatus = MouseStatus.Normal;
                    this.Refresh();
                }
            }
            else
            {
                if (rectBorder.Contains(e.X, e.Y))
                {
                    if (this.TextToolTip != null)
                    {
                        // The tooltip is active only while the pointer is over the drawn content.
                        TextToolTip.Active = true;
                    }
                    this.mouseStatus = MouseStatus.Hover;
                    this.Refresh();
                }
            }
        }
        protected override void OnMouseLeave(EventArgs e)
        {
            base.OnMouseLeave(e);

            // Resets even from Down, so a press that leaves the control ends without a pressed
            // look.
            this.mouseStatus = MouseStatus.Normal;
            this.Refresh();
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            // A press counts only inside rectBorder, not over the control's unused right-hand
            // area.
            if (this.mouseStatus != MouseStatus.Down && rectBorder.Contains(e.X, e.Y))
            {
                this.mouseStatus = MouseStatus.Down;
                this.Refresh();
            }
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            // The release point decides the next state: Hover if still inside the content,
            // otherwise Normal.
            if (this.mouseStatus == MouseStatus.Down)
            {
                if (rectBorder.Contains(e.X, e.Y))
                {
                    this.mouseStatus = MouseStatus.Hover;
                }
                else
                {
                    this.mouseStatus = MouseStatus.Normal;
                }
                this.Refresh();
            }
        }

        protected override void OnMouseClick(MouseEventArgs e)
        {
            base.OnMouseClick(e);
            if (e.Button == MouseButtons.Left)
            {
                if (rectBorder.Contains(e.X, e.Y))
                {
                    if (DropDownMenu != null)
                    {
                        // Opens at the control's bottom-left corner in its own coordinates, so the
                        // menu appears right below it; VisibleChanged then sets isMenuPopup.
                        dropDownMenu.Show(this, new Point(0, this.Height), ToolStripDropDownDirection.BelowRight);
                    }
                }
            }
        }

        /// <summary>
        /// Subclass hooks: the measured width feeds totalWidth, AdjustTextSize runs in the middle
        /// of AdjustSize, and PaintText draws before the arrow image.
        /// </summary>
        protected abstract int MeasureTextWidth(Graphics g);
        protected abstract void AdjustTextSize(Graphics g);
        protected abstract void PaintText(Graphics g);
        #endregion
    }
}
