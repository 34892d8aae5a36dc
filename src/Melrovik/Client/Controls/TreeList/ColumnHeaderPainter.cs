/*
 * Paints the tree list's column headers: the empty filler area, each header cell with its caption,
 * and the vertical divider lines. When visual styles are off, flat buttons are drawn instead of
 * themed header items. All three methods are virtual and can be overridden.
 */
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;

namespace Melrovik.Client.Controls.TreeList
{
	/// <summary>
	/// Summary description for ColumnHeaderPainter.
	/// </summary>
	public class ColumnHeaderPainter
	{
		public ColumnHeaderPainter()
		{
		}

		/// <summary>
		/// 绘制表头背景（填充表头的空白区）
		/// </summary>
		public virtual void DrawHeaderFiller(Graphics dc, Rectangle r)
		{
			if (!Application.RenderWithVisualStyles)
			{
				ControlPaint.DrawButton(dc, r, ButtonState.Flat);
				return;
			}

			VisualStyleElement element = VisualStyleElement.Header.Item.Normal;

			if (VisualStyleRenderer.IsElementDefined(element))
			{
				VisualStyleRenderer renderer = new VisualStyleRenderer(element);
				renderer.DrawBackground(dc, r);
			}
		}

		/// <summary>
		/// 绘制表头
		/// </summary>
		public virtual void DrawHeader(Graphics dc, Rectangle cellRect, TreeListColumn column, 
			TextFormatting format, bool isHot)
		{
			// Unlike DrawHeaderFiller this does not return here, so the background color and
			// caption below are also drawn over the flat button.
			if (!Application.RenderWithVisualStyles)
			{
				ControlPaint.DrawButton(dc, cellRect, ButtonState.Flat);
			}

			VisualStyleElement element = VisualStyleElement.Header.Item.Normal;

			if (isHot)
				element = VisualStyleElement.Header.Item.Hot;

			if (Application.RenderWithVisualStyles && VisualStyleRenderer.IsElementDefined(element))
			{
				VisualStyleRenderer renderer = new VisualStyleRenderer(element);
				renderer.DrawBackground(dc, cellRect);
			}

			// A transparent BackColor skips the fill, leaving the themed or flat background
			// visible.
			if (format.BackColor != Color.Transparent)
			{
				SolidBrush brushBackground = new SolidBrush(format.BackColor);
				dc.FillRectangle(brushBackground, cellRect);
				brushBackground.Dispose();
			}

			// Padding shrinks the rectangle before the text is drawn, and long captions are cut
			// with an ellipsis.
			cellRect = cellRect.ApplyMargins(format.Padding);
			Color fc = format.ForeColor;

			TextFormatFlags flags = TextFormatFlags.EndEllipsis | format.GetFormattingFlags();
			TextRenderer.DrawText(dc, column.Caption, column.Font, cellRect, fc, flags);
		}

		/// <summary>
		/// 绘制表头分割线
		/// </summary>
		public virtual void DrawVerticalGridLines(TreeListColumnCollection columns, Graphics dc, 
			Rectangle r, int hScrollOffset)
		{
			int xPos;
			foreach (TreeListColumn column in columns.VisibleColumns)
			{
				// Each line sits on a visible column's right edge shifted by the horizontal
				// scroll, and negative positions are skipped: a right edge of 80 with offset 100
				// gives -20, so no line is drawn.
				xPos = column.CalculatedRect.Right - hScrollOffset;
				if (xPos >= 0)
				{
					dc.DrawLine(GridPen.Instance.Pen, xPos, r.Top, xPos, r.Bottom);
				}
			}
		}
	}
}
