/*
 * Supplies small drawing helpers for the tree list. TextFormatting holds the back and fore colours
 * and padding of cell or header text and the fixed flags for drawing it. GridPen hands out one
 * shared light grey pen, and ApplyMargins shrinks a rectangle by a Padding.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Melrovik.Client.Controls.TreeList
{
    /// <summary>
    /// Colours and padding of a cell's text, which is drawn on one line, vertically centred, at the left.
    /// </summary>
    public class TextFormatting
    {
        private Color backColor = Color.Transparent;
        private Color foreColor = SystemColors.ControlText;
        /// <summary>
        /// Two pixels on the left and right, none at top or bottom; ApplyMargins turns this into
        /// the text rectangle.
        /// </summary>
        private Padding padding = new Padding(2, 0, 2, 0);

        public Color BackColor { get { return backColor; } set { backColor = value; } }
        public Color ForeColor { get { return foreColor; } set { foreColor = value; } }
        public Padding Padding { get { return padding; } set { padding = value; } }

        public TextFormatFlags GetFormattingFlags()
        {
            // The same flags on every call; TreeListView adds EndEllipsis so text too long for its
            // cell is cut with an ellipsis.
            return TextFormatFlags.SingleLine | TextFormatFlags.VerticalCenter | TextFormatFlags.Left;
        }
    }

    public class GridPen
    {
        /// <summary>
        /// One instance shared by all callers, and through it one Pen object.
        /// </summary>
        private static readonly GridPen instance = new GridPen();
        private readonly Pen pen = new Pen(Color.FromArgb(210, 210, 210));

        public static GridPen Instance { get { return instance; } }
        public Pen Pen { get { return pen; } }
    }

    public static class RectangleExtensions
    {
        public static Rectangle ApplyMargins(this Rectangle r, Padding margins)
        {
            // Example: Rectangle(10, 0, 100, 18) with Padding(2, 0, 2, 0) gives (12, 0, 96, 18);
            // margins wider than the rectangle give a negative width.
            return new Rectangle(r.X + margins.Left, r.Y + margins.Top,
                r.Width - margins.Horizontal, r.Height - margins.Vertical);
        }
    }

    /// <summary>
    /// Shows CollumnSetting's properties expanded in the designer.
    /// </summary>
    public class CollumnSettingConverter : ExpandableObjectConverter
    {
    }
}
