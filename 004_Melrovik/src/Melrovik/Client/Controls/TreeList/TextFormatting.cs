using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Melrovik.Client.Controls.TreeList
{
    /// <summary>
    /// Colours, padding and alignment of a cell's text.
    /// </summary>
    public class TextFormatting
    {
        private Color backColor = Color.Transparent;
        private Color foreColor = SystemColors.ControlText;
        private Padding padding = new Padding(2, 0, 2, 0);
        private ContentAlignment textAlignment = ContentAlignment.MiddleLeft;

        public Color BackColor { get { return backColor; } set { backColor = value; } }
        public Color ForeColor { get { return foreColor; } set { foreColor = value; } }
        public Padding Padding { get { return padding; } set { padding = value; } }

        public TextFormatFlags GetFormattingFlags()
        {
            TextFormatFlags flags = TextFormatFlags.SingleLine;
            int a = (int)textAlignment;
            if ((a & 0x007) != 0) flags |= TextFormatFlags.Top;
            else if ((a & 0x070) != 0) flags |= TextFormatFlags.VerticalCenter;
            else flags |= TextFormatFlags.Bottom;
            if ((a & 0x111) != 0) flags |= TextFormatFlags.Left;
            else if ((a & 0x222) != 0) flags |= TextFormatFlags.HorizontalCenter;
            else flags |= TextFormatFlags.Right;
            return flags;
        }
    }

    public class GridPen
    {
        private static readonly GridPen instance = new GridPen();
        private readonly Pen pen = new Pen(Color.FromArgb(210, 210, 210));

        public static GridPen Instance { get { return instance; } }
        public Pen Pen { get { return pen; } }
    }

    public static class RectangleExtensions
    {
        public static Rectangle ApplyMargins(this Rectangle r, Padding margins)
        {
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
