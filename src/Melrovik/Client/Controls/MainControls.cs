/*
 * Windows Forms controls with small defaults or behaviours. Several classes only rename a base
 * control, and the buttons size themselves to their content. NumericTextBox filters typed keys and
 * parses its text. DevDataGridView draws a picture over an empty grid and keeps the edit of the
 * current cell in step with changes made by the program. Pager tracks a 1-based page and raises
 * PageIndexChanged when its buttons move it.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;

namespace Melrovik.Client.Controls
{
    /// <summary> 主菜单 </summary>
    public class StyleMenuStrip : MenuStrip { }

    /// <summary> 工具栏 </summary>
    public class StyleToolStrip : ToolStrip { }

    /// <summary> 状态栏 </summary>
    public class StyleStatusStrip : StatusStrip { }

    /// <summary> 右键菜单 </summary>
    public class StyleContextMenu : ContextMenuStrip { }

    /// <summary> 窗体外观 </summary>
    public class AppearanceControl : Component { }

    /// <summary> 分隔容器 </summary>
    public class XSplitContainer : SplitContainer { }

    /// <summary> 图片按钮 </summary>
    public class ImageButton : Button
    {
        public ImageButton()
        {
            AutoSize = true;
            ImageAlign = ContentAlignment.MiddleLeft;
            // The image goes to the left of the text, and the button grows to fit both.
            TextImageRelation = TextImageRelation.ImageBeforeText;
        }
    }

    /// <summary> 按钮 </summary>
    public class ButtonXP : Button
    {
        public ButtonXP()
        {
            AutoSize = true;
        }
    }

    /// <summary> 数字输入框：只接受数字与小数点 </summary>
    public class NumericTextBox : TextBox
    {
        /// <summary> 输入的数值，为空或不是数字时为 0 </summary>
        public float Value
        {
            get
            {
                float value;
                // Parsed with the invariant culture, so '.' is the decimal point whatever the
                // locale. "12.5" gives 12.5, while "" or "." give 0.
                return float.TryParse(Text, NumberStyles.Float, CultureInfo.InvariantCulture, out value) ? value : 0;
            }
        }

        protected override void OnKeyPress(KeyPressEventArgs e)
        {
            // Control keys such as Backspace pass, and so do digits. '.' passes only while the
            // text has none; any other key is marked handled and dropped.
            if (!char.IsControl(e.KeyChar) && !char.IsDigit(e.KeyChar) && !(e.KeyChar == '.' && !Text.Contains(".")))
            {
                e.Handled = true;
            }
            base.OnKeyPress(e);
        }
    }

    /// <summary> 表格：可在空表时显示背景图 </summary>
    public class DevDataGridView : DataGridView
    {
        public Image BgImage { get; set; }

        protected override void PaintBackground(Graphics graphics, Rectangle clipBounds, Rectangle gridBounds)
        {
            base.PaintBackground(graphics, clipBounds, gridBounds);
            if (BgImage != null && Rows.Count == 0)
            {
                // The image is centred on the whole control, not the grid area, and drawn after
                // the base background. Example: a 400×300 grid and a 100×50 image put the image at
                // (150,125).
                graphics.DrawImage(BgImage, (Width - BgImage.Width) / 2, (Height - BgImage.Height) / 2, BgImage.Width, BgImage.Height);
            }
        }

        /// <summary>
        /// A value the program sets on the cell in edit (a tick on the current row) is taken into the
        /// edit too: under Mono leaving the cell writes the edit's copy, taken before, over the value.
        /// </summary>
        protected override void OnCellValueChanged(DataGridViewCellEventArgs e)
        {
            IDataGridViewEditingCell editCell = CurrentCell as IDataGridViewEditingCell;
            if (editCell != null && IsCurrentCellInEditMode && CurrentCell.RowIndex == e.RowIndex && CurrentCell.ColumnIndex == e.ColumnIndex)
            {
                // false asks the edit not to select all its content while it reloads the value.
                editCell.PrepareEditingCellForEdit(false);
            }
            base.OnCellValueChanged(e);
        }
    }

    /// <summary> 分页控件，页码从 1 开始 </summary>
    public class Pager : FlowLayoutPanel
    {
        private readonly Button btnPrev = new Button() { Text = "上一页", AutoSize = true };
        private readonly Button btnNext = new Button() { Text = "下一页", AutoSize = true };
        private readonly Label lbInfo = new Label() { AutoSize = true, Padding = new Padding(0, 6, 0, 0) };
        private int pageCount;
        private int pageIndex = 1;

        public event EventHandler PageIndexChanged;

        public Pager()
        {
            AutoSize = true;
            WrapContents = false;
            Controls.AddRange(new Control[] { btnPrev, lbInfo, btnNext });
            btnPrev.Click += (s, e) => GoTo(pageIndex - 1);
            btnNext.Click += (s, e) => GoTo(pageIndex + 1);
            // Starts with no pages, so both buttons are disabled.
            SetPager(0, 0);
        }

        public int PageIndex
        {
            get { return pageIndex; }
            // Setting the index clamps it to at least 1 but not to the page count, and does not
            // raise PageIndexChanged. Only the buttons, through GoTo, raise that event.
            set { pageIndex = Math.Max(1, value); ShowInfo(); }
        }

        /// <summary> 设置总页数与总记录数 </summary>
        public void SetPager(int pageCount, int recordCount)
        {
            this.pageCount = pageCount;
            // The record count is kept in the label's Tag for ShowInfo to read; the current page
            // index is left as it is.
            lbInfo.Tag = recordCount;
            ShowInfo();
        }

        public void SetBackColor(int rgb)
        {
            // Reads rgb as 0xRRGGBB with opaque alpha; '>>' binds tighter than '&'. Example:
            // 0x336699 gives red 51, green 102 and blue 153.
            BackColor = Color.FromArgb(rgb >> 16 & 0xFF, rgb >> 8 & 0xFF, rgb & 0xFF);
        }

        private void GoTo(int index)
        {
            if (index < 1 || index > pageCount || index == pageIndex)
            {
                return;
            }
            pageIndex = index;
            ShowInfo();
            if (PageIndexChanged != null)
            {
                PageIndexChanged(this, EventArgs.Empty);
            }
        }

        private void ShowInfo()
        {
            // With no pages the label shows 0 as the current page, though pageIndex stays 1. Prev
            // is enabled only above page 1, and Next only below the last page.
            lbInfo.Text = string.Format("第 {0}/{1} 页，共 {2} 条", pageCount == 0 ? 0 : pageIndex, pageCount, lbInfo.Tag);
            btnPrev.Enabled = pageIndex > 1;
            btnNext.Enabled = pageIndex < pageCount;
        }
    }
}
