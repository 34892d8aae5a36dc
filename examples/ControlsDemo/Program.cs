/*
 * Builds a demo window with a tab control. The first page holds a three-column tree list of
 * districts and flats, and the second holds a label. Once the window is shown, a text toast pops
 * up in the bottom-right of the screen. An optional first argument closes the window after that
 * many seconds, which ends the program.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Melrovik.Client.BizControls.NotifyWindows;
using Melrovik.Client.BizControls.NotifyWindows.Templates;
using Melrovik.Client.Controls;
using Melrovik.Client.Controls.TreeList;
using Melrovik.Client.XControls;

namespace ControlsDemo
{
    /// <summary>
    /// A toast with the theme's placeholder images and a line of text.
    /// </summary>
    class TextToast : NotifyWindowTemplateBase
    {
        readonly string text;

        /// <summary>
        /// Both fields are set before InitContent is called, because CreateContent reads title and
        /// text.
        /// </summary>
        public TextToast(string title, string text)
        {
            this.title = title;
            this.text = text;
            InitContent();
        }

        protected override void CreateContent(NotifyWindowContent content)
        {
            // Title and text are joined by a newline into one word-wrapped element, inset 10 px on
            // both sides (width is background width minus 20) and placed 30 px from the top.
            content.Elements.Add(new TextElement(title + "\n" + text, new Rectangle(10, 30, content.BackgroundImage.Width - 20, 60)));
        }
    }

    /// <summary>
    /// Draws fixed text in a fixed rectangle and ignores the mouse: it is never hovered or
    /// clickable, and every handler is empty.
    /// </summary>
    class TextElement : INotifyWindowElement
    {
        readonly string text;
        readonly Rectangle rect;

        public TextElement(string text, Rectangle rect) { this.text = text; this.rect = rect; }
        public void Draw(Graphics g) { TextRenderer.DrawText(g, text, SystemFonts.MessageBoxFont, rect, Color.Black, TextFormatFlags.WordBreak); }
        public bool IsMouseOver { get { return false; } }
        public Rectangle Rectangle { get { return rect; } }
        public bool Clickable { get { return false; } }
        public void OnMouseOver(NotifyWindowEventArgs e) { }
        public void OnMouseOut(NotifyWindowEventArgs e) { }
        public void OnMouseDown(NotifyWindowEventArgs e) { }
        public void OnMouseUp(NotifyWindowEventArgs e) { }
        public void OnClick(NotifyWindowEventArgs e) { }
    }

    static class Program
    {
        /// <param name="args">optional: seconds after which the demo closes itself</param>
        [STAThread]
        static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            // Manual start position places the window at (20, 20) on the screen instead of letting
            // Windows choose.
            var form = new Form { Text = "Controls demo", ClientSize = new Size(460, 260), StartPosition = FormStartPosition.Manual, Location = new Point(20, 20) };

            var tree = new TreeListView { Dock = DockStyle.Fill };
            tree.Columns.Add(new TreeListColumn("name", "Name") { Width = 180 });
            tree.Columns.Add(new TreeListColumn("price", "Price") { Width = 90 });
            tree.Columns.Add(new TreeListColumn("area", "Area") { Width = 90 });
            // After the second Add, house holds the "3 rooms, 2nd floor" node, so that second flat
            // is the one selected below.
            var district = new Node("North district");
            var house = district.Add(new Node("2 rooms, 5th floor"));
            house["price"] = "1 200 000";
            house["area"] = "86 m²";
            house = district.Add(new Node("3 rooms, 2nd floor"));
            house["price"] = "1 650 000";
            house["area"] = "112 m²";
            tree.Nodes.Add(district);
            tree.Nodes.Add(new Node("South district"));
            tree.SelectedNode = house;

            var tabs = new XTabControl { Dock = DockStyle.Fill };
            var housesPage = new XTabPage("Houses");
            housesPage.Controls.Add(tree);
            tabs.TabPages.Add(housesPage);
            var notesPage = new XTabPage("Notes");
            notesPage.Controls.Add(new Label { Text = "Second page", Location = new Point(10, 10) });
            tabs.TabPages.Add(notesPage);
            form.Controls.Add(tabs);

            // The toast is created in Shown, after the form is first displayed, and stays 5000 ms.
            form.Shown += delegate
            {
                var toast = new TextToast("New listing", "3 rooms, 2nd floor: 1 650 000");
                toast.TimeToStay = 5000;
                Rectangle area = Screen.PrimaryScreen.WorkingArea;
                // The toast's right edge sits 10 px inside the working area and its bottom 10 px
                // above it, and it grows upward. For example, a 1920-wide area and RealWidth 300
                // give x = 1610.
                toast.Notify(new Point(area.Right - toast.RealWidth - 10, area.Bottom - 10), PopupDirection.Up);
            };
            if (args.Length > 0)
            {
                // The argument is in seconds. "5" gives an Interval of 5000 ms, and a non-numeric
                // argument makes int.Parse throw before the form runs.
                var timer = new Timer { Interval = int.Parse(args[0]) * 1000 };
                // This is the Windows Forms timer, so Tick runs on the UI thread, and closing the
                // main form ends Application.Run.
                timer.Tick += delegate { form.Close(); };
                timer.Start();
            }
            Application.Run(form);
        }
    }
}
