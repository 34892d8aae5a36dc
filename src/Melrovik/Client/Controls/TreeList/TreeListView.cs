/*
 * Draws and runs a tree list control. Painting fills the header strip and draws each visible
 * column header at the rectangle the column collection computed. It then flattens the node tree
 * into the rows currently shown, a node followed by its children only while it is expanded, and
 * draws one fixed-height row per node, highlighting the selected one. The first visible column
 * shows the node's text indented by its level; every other column shows the node's value for that
 * column's field name. Clicks map a point back onto the same flattened list through CalcHitNode,
 * so painting and hit testing agree only while both use the same header and row heights.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Melrovik.Client.Controls.TreeList
{
    /// <summary>
    /// A tree whose rows have columns: a header painted by ColumnHeaderPainter, then one row per
    /// visible node, the first column indented by level. Clicking a row selects its node;
    /// double-clicking expands or collapses it.
    /// </summary>
    public class TreeListView : Control
    {
        /// <summary>
        /// Pixels of indent per tree level in the first column.
        /// </summary>
        const int Indent = 16;

        private TreeListColumnCollection columns;
        private CollumnSetting columnsOptions;
        private List<Node> nodes = new List<Node>();
        private ColumnHeaderPainter painter = new ColumnHeaderPainter();
        private TextFormatting cellFormat = new TextFormatting();
        private Node selectedNode;
        /// <summary>
        /// Fixed row height shared by painting and CalcHitNode; the two must agree for clicks to
        /// land on the row drawn there.
        /// </summary>
        private int rowHeight = 18;

        public event NodeEventHandler AfterSelect;

        public TreeListView()
        {
            // ColumnsOptions must exist before any column is added, because
            // TreeListColumnCollection.Add reads its margin and header height.
            columnsOptions = new CollumnSetting(this);
            columns = new TreeListColumnCollection(this);
            BackColor = SystemColors.Window;
            SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint
                | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw, true);
        }

        public TreeListColumnCollection Columns { get { return columns; } }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public CollumnSetting ColumnsOptions { get { return columnsOptions; } }

        /// <summary>
        /// The live top-level list; changing it does not repaint by itself.
        /// </summary>
        public List<Node> Nodes { get { return nodes; } }

        public Node SelectedNode
        {
            get { return selectedNode; }
            set
            {
                // Every assignment repaints and raises AfterSelect, even for the node already
                // selected or for null.
                selectedNode = value;
                Invalidate();
                if (AfterSelect != null)
                {
                    AfterSelect(this, value);
                }
            }
        }

        /// <summary>
        /// The node of the row at the point, or null.
        /// </summary>
        public Node CalcHitNode(Point pt)
        {
            // Example: header 20 and row height 18 with Y 45 give (45 - 20) / 18 = 1, the second
            // visible row. Division truncates toward zero, so a Y just inside the header would
            // also give 0; the Y check below rejects it.
            int row = (pt.Y - columnsOptions.HeaderHeight) / rowHeight;
            List<Node> rows = VisibleNodes();
            if (pt.Y < columnsOptions.HeaderHeight || row >= rows.Count)
            {
                return null;
            }
            return rows[row];
        }

        private List<Node> VisibleNodes()
        {
            List<Node> rows = new List<Node>();
            AddVisible(nodes, rows);
            return rows;
        }

        /// <summary>
        /// Depth-first with each parent before its children; a collapsed node is listed but its
        /// subtree is not.
        /// </summary>
        private static void AddVisible(IEnumerable<Node> list, List<Node> rows)
        {
            foreach (Node node in list)
            {
                rows.Add(node);
                if (node.Expanded)
                {
                    AddVisible(node.Nodes, rows);
                }
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            Graphics g = e.Graphics;
            int headerHeight = columnsOptions.HeaderHeight;
            painter.DrawHeaderFiller(g, new Rectangle(0, 0, Width, headerHeight));
            foreach (TreeListColumn column in columns.VisibleColumns)
            {
                // Headers use CalculatedRect, so they sit wherever the last layout put them.
                painter.DrawHeader(g, column.CalculatedRect, column, column.HeaderFormat, false);
            }

            int y = headerHeight;
            foreach (Node node in VisibleNodes())
            {
                if (node == selectedNode)
                {
                    // The selected row is filled across the whole control width.
                    g.FillRectangle(SystemBrushes.Highlight, 0, y, Width, rowHeight);
                }
                Color fore = node == selectedNode ? SystemColors.HighlightText : ForeColor;
                bool first = true;
                foreach (TreeListColumn column in columns.VisibleColumns)
                {
                    Rectangle cell = new Rectangle(column.CalculatedRect.X, y, column.Width, rowHeight);
                    string text;
                    if (first)
                    {
                        // Example: a level-2 node is indented 32 pixels, and its first cell loses
                        // 32 pixels of width.
                        int indent = node.Level * Indent;
                        cell = new Rectangle(cell.X + indent, y, cell.Width - indent, rowHeight);
                        text = node.Text;
                        first = false;
                    }
                    else
                    {
                        object value = node[column.Fieldname];
                        // A field never set on the node shows as empty text.
                        text = value == null ? string.Empty : value.ToString();
                    }
                    TextRenderer.DrawText(g, text, Font, cell.ApplyMargins(cellFormat.Padding), fore,
                        TextFormatFlags.EndEllipsis | cellFormat.GetFormattingFlags());
                }
                y += rowHeight;
            }
            // Vertical lines reach down to the bottom of the last painted row.
            painter.DrawVerticalGridLines(columns, g, new Rectangle(0, 0, Width, y), 0);
        }

        protected override void OnMouseClick(MouseEventArgs e)
        {
            base.OnMouseClick(e);
            Node node = CalcHitNode(e.Location);
            if (node != null)
            {
                SelectedNode = node;
            }
        }

        protected override void OnMouseDoubleClick(MouseEventArgs e)
        {
            base.OnMouseDoubleClick(e);
            Node node = CalcHitNode(e.Location);
            // Only nodes that have children toggle; the row is repainted after the flag flips.
            if (node != null && node.Nodes.Count > 0)
            {
                node.Expanded = !node.Expanded;
                Invalidate();
            }
        }
    }
}
