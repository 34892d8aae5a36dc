/*
 * Panel that paints its own frame after the base paint: an outer rectangle in BorderColor, inner
 * left and top lines in BorderInsideColor and, with ClearBottomLine set, a white line over the
 * bottom edge. SetDisplayRect recomputes the rectangles from the current size on every paint, and
 * ResizeRedraw with double buffering makes the frame repaint on resize without flicker. The
 * property setters do not invalidate, so changes show at the next repaint.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Melrovik.Client.Controls
{
    /// <summary>
    /// 自定义Panel控件
    /// </summary>
    public class XPanel : Panel
    {
        #region fields

        private Rectangle borderOutsideRect;

        private Rectangle borderInsideRect;

        private Rectangle borderDisp;

        private bool clearBottomLine = false;

        private Color borderColor = Color.FromArgb(101, 147, 207);

        private Color borderInsideColor = Color.White;

        /// <summary>
        /// Has no property, so the cleared bottom line is always white.
        /// </summary>
        private Color bottomColor = Color.White;

        private int borderWidth = 1;

        private int borderInsideWidth = 1;

        #endregion

        #region contructure
        /// <summary>
        /// 构造函数
        /// </summary>
        public XPanel()
        {
            SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
        }
        #endregion

        #region property

        /// <summary>
        /// 去除底部线条
        /// </summary>
        public bool ClearBottomLine
        {
            get { return clearBottomLine; }
            set { clearBottomLine = value; }
        }

        /// <summary>
        /// 内侧线条颜色
        /// </summary>
        public Color BorderInsideColor
        {
            get { return borderInsideColor; }
            set { borderInsideColor = value; }
        }

        /// <summary>
        /// 内侧线条宽度
        /// </summary>
        public int BorderInsideWidth
        {
            get { return borderInsideWidth; }
            set { borderInsideWidth = value; }
        }

        /// <summary>
        /// 边框颜色
        /// </summary>
        public Color BorderColor
        {
            get { return borderColor; }
            set { borderColor = value; }
        }

        /// <summary>
        /// 边框宽度
        /// </summary>
        public int BorderWidth
        {
            get { return borderWidth; }
            set { borderWidth = value; }
        }

        #endregion

        #region override
        /// <summary>
        /// 事件触发重绘边框
        /// </summary>
        /// <param name="e"></param>
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            SetDisplayRect();
            Graphics g = e.Graphics;
            using (Pen linePen = new Pen(BorderColor, BorderWidth))
            {
                g.DrawRectangle(linePen, borderOutsideRect);

                // A zero or negative inner width skips the inner lines.
                if (BorderInsideWidth > 0)
                {
                    linePen.Color = BorderInsideColor;
                    linePen.Width = BorderInsideWidth;
                    // With BorderWidth 1 and BorderInsideWidth 1 the offset is 1 + 0 = 1, so the
                    // left line runs at x 1 from y 1 to Height - 2 and the top line at y 1 from x
                    // 1 to Width - 3.
                    g.DrawLine(linePen, BorderWidth + BorderInsideWidth / 2, BorderWidth + BorderInsideWidth / 2, BorderWidth + BorderInsideWidth / 2, Height - BorderWidth - BorderInsideWidth);
                    g.DrawLine(linePen, BorderWidth + BorderInsideWidth / 2, BorderWidth + BorderInsideWidth / 2, Width - BorderWidth * 2 - BorderInsideWidth, BorderWidth + BorderInsideWidth / 2);
                }
            }

            if (clearBottomLine)
            {
                using (Pen bottomPen = new Pen(bottomColor, 1))
                {
                    // With BorderWidth 1 and Height 100 this paints row 99, the bottom edge of the
                    // outer rectangle, from x 1 to Width - 2.
                    g.DrawLine(bottomPen, BorderWidth, Height - BorderWidth, Width - BorderWidth * 2, Height - BorderWidth);
                }
            }
        }

        #endregion

        #region FUNCTION
        /// <summary>
        /// 设置各矩形框
        /// </summary>
        private void SetDisplayRect()
        {
            // The pen is centred on the rectangle's outline, so insetting by half the width keeps
            // a thick border inside the client area: with Width 200, Height 100 and BorderWidth 3
            // the rectangle is 1, 1, 197, 97 and the pen covers x 0 to 199.
            borderOutsideRect = new Rectangle(BorderWidth / 2, BorderWidth / 2, Width - BorderWidth, Height - BorderWidth);
            borderInsideRect = new Rectangle(BorderWidth + BorderInsideWidth / 2, BorderWidth + BorderInsideWidth / 2, Width - BorderWidth * 2 - BorderInsideWidth, Height - BorderWidth * 2 - BorderInsideWidth);
            borderDisp = new Rectangle(BorderWidth + BorderInsideWidth, BorderWidth + BorderInsideWidth, Width - BorderWidth - BorderInsideWidth, Height - BorderWidth - BorderInsideWidth);
        }
        #endregion
    }
}
