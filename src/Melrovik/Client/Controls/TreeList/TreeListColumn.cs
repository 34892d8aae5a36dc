/*
 * Describes the columns of a tree list and lays out their header cells. Each column names the node
 * field it shows through Fieldname, plus caption, width, visibility, font and header formatting.
 * CalculatedRect is not set by the column itself but by the owning collection. The collection
 * takes the visible columns in list order and places them side by side from the owner's left
 * margin at the header height. Its Add recomputes that layout and repaints the owner, but changing
 * Width or Visible on a column does not recompute anything by itself.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using TypeConverters;

namespace Melrovik.Client.Controls.TreeList
{
    /// <summary>
    /// A column of a TreeListView: the node value it shows (Fieldname), its header and width.
    /// </summary>
    [TypeConverter(typeof(TreeListColumnConverter))]
    public class TreeListColumn
    {
        private string fieldname;
        private string caption;
        private int width = 100;
        private bool visible = true;
        private Font font = Control.DefaultFont;
        /// <summary>
        /// Each column owns its formatting object; HeaderFormat has no setter, so it is edited in
        /// place.
        /// </summary>
        private TextFormatting headerFormat = new TextFormatting();
        private Rectangle calculatedRect;

        public TreeListColumn(string fieldname, string caption)
        {
            this.fieldname = fieldname;
            this.caption = caption;
        }

        public string Fieldname { get { return fieldname; } set { fieldname = value; } }
        public string Caption { get { return caption; } set { caption = value; } }
        public int Width { get { return width; } set { width = value; } }
        public bool Visible { get { return visible; } set { visible = value; } }
        public Font Font { get { return font; } set { font = value; } }
        public TextFormatting HeaderFormat { get { return headerFormat; } }

        /// <summary>
        /// The header cell, set by TreeListColumnCollection.RecalcVisibleColumsRect.
        /// </summary>
        [Browsable(false)]
        public Rectangle CalculatedRect
        {
            get { return calculatedRect; }
            // Only code in this assembly can set it, so the layout stays with the collection.
            internal set { calculatedRect = value; }
        }
    }

    public class TreeListColumnCollection : List<TreeListColumn>
    {
        /// <summary>
        /// The view whose ColumnsOptions supply the left margin and header height, and which is
        /// repainted after Add.
        /// </summary>
        private TreeListView owner;

        public TreeListColumnCollection(TreeListView owner)
        {
            this.owner = owner;
        }

        public TreeListColumn[] VisibleColumns
        {
            // A new array on every read, in collection order, so callers that loop over it
            // repeatedly, as OnPaint does, filter each time.
            get { return FindAll(delegate(TreeListColumn c) { return c.Visible; }).ToArray(); }
        }

        /// <summary>
        /// Lays the visible columns side by side from the owner's left margin.
        /// </summary>
        public void RecalcVisibleColumsRect()
        {
            // Example: left margin 0 and visible widths 100 and 80 give header cells at x 0 and x
            // 100; a hidden column gets no new rectangle and keeps its old one.
            int x = owner.ColumnsOptions.LeftMargin;
            foreach (TreeListColumn column in VisibleColumns)
            {
                column.CalculatedRect = new Rectangle(x, 0, column.Width, owner.ColumnsOptions.HeaderHeight);
                x += column.Width;
            }
        }

        /// <summary>
        /// Hides List.Add instead of overriding it, so adding through a List&lt;TreeListColumn&gt;
        /// reference, AddRange or Insert skips the layout and the repaint.
        /// </summary>
        public new void Add(TreeListColumn column)
        {
            base.Add(column);
            RecalcVisibleColumsRect();
            owner.Invalidate();
        }
    }
}
