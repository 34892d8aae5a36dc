using System;
using System.Collections.Generic;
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
                return float.TryParse(Text, NumberStyles.Float, CultureInfo.InvariantCulture, out value) ? value : 0;
            }
        }

        protected override void OnKeyPress(KeyPressEventArgs e)
        {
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
            SetPager(0, 0);
        }

        public int PageIndex
        {
            get { return pageIndex; }
            set { pageIndex = Math.Max(1, value); ShowInfo(); }
        }

        /// <summary> 设置总页数与总记录数 </summary>
        public void SetPager(int pageCount, int recordCount)
        {
            this.pageCount = pageCount;
            lbInfo.Tag = recordCount;
            ShowInfo();
        }

        public void SetBackColor(int rgb)
        {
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
            lbInfo.Text = string.Format("第 {0}/{1} 页，共 {2} 条", pageCount == 0 ? 0 : pageIndex, pageCount, lbInfo.Tag);
            btnPrev.Enabled = pageIndex > 1;
            btnNext.Enabled = pageIndex < pageCount;
        }
    }
}

namespace HouseClient
{
    /// <summary> 右下角弹出的提示窗 </summary>
    public class NotifyWindow : Form
    {
        private readonly Label lbTitle = new Label() { Dock = DockStyle.Top, Height = 24, Font = new Font(Control.DefaultFont, FontStyle.Bold), Cursor = Cursors.Hand };
        private readonly Label lbText = new Label() { Dock = DockStyle.Fill, Cursor = Cursors.Hand };
        private readonly PictureBox pbClose = new PictureBox() { Size = new Size(16, 16), SizeMode = PictureBoxSizeMode.StretchImage, Cursor = Cursors.Hand };

        public event EventHandler TextClicked;

        public event EventHandler TitleClicked;

        public NotifyWindow(string title, string text)
        {
            FormBorderStyle = FormBorderStyle.FixedToolWindow;
            ShowInTaskbar = false;
            TopMost = true;
            StartPosition = FormStartPosition.Manual;
            Size = new Size(260, 150);
            Text = title;
            lbTitle.Text = title;
            lbText.Text = text;
            pbClose.Location = new Point(Width - 36, 4);
            Controls.Add(lbText);
            Controls.Add(lbTitle);
            lbTitle.Controls.Add(pbClose);
            pbClose.Click += (s, e) => Close();
            lbTitle.Click += (s, e) => { if (TitleClicked != null) TitleClicked(this, e); };
            lbText.Click += (s, e) => { if (TextClicked != null) TextClicked(this, e); };
        }

        public void SetCloseButton(Image image)
        {
            pbClose.Image = image;
        }

        public void SetBackgroudImage(Image image)
        {
            BackgroundImage = image;
        }

        /// <summary> 在屏幕右下角显示 </summary>
        public void Notify(Form owner)
        {
            Rectangle area = Screen.PrimaryScreen.WorkingArea;
            Location = new Point(area.Right - Width, area.Bottom - Height);
            Show(owner);
        }
    }

    /// <summary> 带提示音的提醒窗 </summary>
    public class Notify
    {
        public event EventHandler TextClicked;

        public event EventHandler TitleClicked;

        public void Show(string title, string text, string soundFile)
        {
            NotifyWindow window = new NotifyWindow(title, text);
            window.TextClicked += (s, e) => { if (TextClicked != null) TextClicked(this, e); };
            window.TitleClicked += (s, e) => { if (TitleClicked != null) TitleClicked(this, e); };
            try
            {
                if (System.IO.File.Exists(soundFile))
                {
                    new System.Media.SoundPlayer(soundFile).Play();
                }
            }
            catch (Exception)
            {
            }
            window.Notify(Form.ActiveForm);
        }
    }

    /// <summary> 菜单、工具栏命令 </summary>
    public class HouseMenuItem
    {
        public string Key { get; set; }

        public string Text { get; set; }
    }
}

namespace HouseClient.UI
{
    /// <summary> 悬浮提示：在主窗体下方显示几秒 </summary>
    public class FlashTip
    {
        private readonly Label label;
        private readonly Panel panel;
        private readonly Timer timer = new Timer() { Interval = 3000 };

        public FlashTip(Label label, Panel panel)
        {
            this.label = label;
            this.panel = panel;
            timer.Tick += (s, e) => Close();
        }

        public void ShowTip(string text)
        {
            if (panel.InvokeRequired)
            {
                panel.BeginInvoke(new Action<string>(ShowTip), text);
                return;
            }
            label.Text = text;
            Control parent = panel.Parent;
            if (parent != null)
            {
                panel.Location = new Point((parent.ClientSize.Width - panel.Width) / 2, parent.ClientSize.Height - panel.Height - 40);
            }
            panel.Visible = true;
            panel.BringToFront();
            timer.Stop();
            timer.Start();
        }

        public void Close()
        {
            if (panel.InvokeRequired)
            {
                panel.BeginInvoke(new Action(Close));
                return;
            }
            timer.Stop();
            panel.Visible = false;
        }
    }

    public enum MarqueeItemType
    {
        System,
        MyHouse
    }

    /// <summary> 滚动提示条中的一项 </summary>
    public class MarqueeItem
    {
        public string Title { get; set; }

        public MarqueeItemType Type { get; set; }

        public Action<object> Callback { get; set; }
    }

    /// <summary> 滚动提示条：轮流显示各项，点击执行该项的回调 </summary>
    public class MarqueePanel : Panel
    {
        private readonly List<MarqueeItem> items = new List<MarqueeItem>();
        private readonly Label lbItem = new Label() { Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleLeft, Cursor = Cursors.Hand };
        private readonly Timer timer = new Timer() { Interval = 5000 };
        private int current;

        public Control InvokeControl { get; set; }

        public MarqueePanel()
        {
            Controls.Add(lbItem);
            timer.Tick += (s, e) => ShowNext();
            lbItem.Click += (s, e) =>
            {
                MarqueeItem item = lbItem.Tag as MarqueeItem;
                if (item != null && item.Callback != null)
                {
                    item.Callback(item);
                }
            };
        }

        public void ReSetList(List<MarqueeItem> list)
        {
            Run(() =>
            {
                items.Clear();
                if (list != null)
                {
                    items.AddRange(list);
                }
                current = -1;
                ShowNext();
                timer.Start();
            });
        }

        /// <summary> 加入一项，index 为插入位置 </summary>
        public void AddMarqueeItem(MarqueeItem item, int index)
        {
            Run(() =>
            {
                items.Insert(Math.Min(index, items.Count), item);
                current = items.IndexOf(item) - 1;
                ShowNext();
                timer.Start();
            });
        }

        public void ReplaceWithNewOne(MarqueeItem oldItem, MarqueeItem newItem, int index)
        {
            Run(() => items.Remove(oldItem));
            AddMarqueeItem(newItem, index);
        }

        public void Stop()
        {
            timer.Stop();
        }

        private void ShowNext()
        {
            if (items.Count == 0)
            {
                lbItem.Text = string.Empty;
                lbItem.Tag = null;
                return;
            }
            current = (current + 1) % items.Count;
            lbItem.Text = items[current].Title;
            lbItem.Tag = items[current];
        }

        private void Run(Action action)
        {
            Control ctrl = InvokeControl ?? this;
            if (ctrl.InvokeRequired)
            {
                ctrl.Invoke(action);
            }
            else
            {
                action();
            }
        }
    }
}
