/*
 * Two Windows Forms helpers that are safe to call from worker threads. FlashTip shows text in a
 * given panel, centred near the bottom of its parent, and hides it after 3 seconds. MarqueePanel
 * keeps a list of items and moves its label to the next item every 5 seconds; clicking the label
 * calls the shown item's callback with that item. List changes go through Run on InvokeControl, or
 * on the panel itself, so they reach the UI thread.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace HouseClient.UI
{
    /// <summary> 悬浮提示：在主窗体下方显示几秒 </summary>
    public class FlashTip
    {
        private readonly Label label;
        private readonly Panel panel;
        /// <summary>
        /// A Windows Forms timer ticks on the UI thread; 3000 ms is how long a tip stays up.
        /// </summary>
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
                // BeginInvoke posts the call without waiting, so a worker thread showing a tip is
                // not blocked.
                panel.BeginInvoke(new Action<string>(ShowTip), text);
                return;
            }
            label.Text = text;
            Control parent = panel.Parent;
            if (parent != null)
            {
                // Centred across the parent and 40 pixels above its bottom edge. A parent 800×600
                // and a panel 300×40 give (250, 520).
                panel.Location = new Point((parent.ClientSize.Width - panel.Width) / 2, parent.ClientSize.Height - panel.Height - 40);
            }
            panel.Visible = true;
            panel.BringToFront();
            // Stop followed by Start restarts the countdown, so a tip shown while another is up
            // gets the full 3 seconds.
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
        /// <summary>
        /// Index of the shown item; -1 means the next ShowNext starts at item 0.
        /// </summary>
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
                // An index past the end appends the item. A negative index is not clamped, and
                // Insert then throws.
                items.Insert(Math.Min(index, items.Count), item);
                // Setting current one before the new item makes ShowNext show it at once: inserted
                // at 2, current becomes 1, and item 2 is shown. If the same object is already in
                // the list, IndexOf finds its first place.
                current = items.IndexOf(item) - 1;
                ShowNext();
                timer.Start();
            });
        }

        public void ReplaceWithNewOne(MarqueeItem oldItem, MarqueeItem newItem, int index)
        {
            // Removing first means the new item's index is applied to the shortened list. A
            // missing oldItem changes nothing.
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
            // Wraps to the start: with 3 items and current 2, the next shown is 0.
            current = (current + 1) % items.Count;
            lbItem.Text = items[current].Title;
            lbItem.Tag = items[current];
        }

        private void Run(Action action)
        {
            Control ctrl = InvokeControl ?? this;
            if (ctrl.InvokeRequired)
            {
                // Invoke waits for the UI thread, so the list is already changed when the caller
                // continues.
                ctrl.Invoke(action);
            }
            else
            {
                action();
            }
        }
    }
}
