/*
 * Small UI pieces for the main window. NotifyWindow is a tool-window popup placed at the bottom
 * right of the primary screen. Notify wraps it with an optional sound and forwards its click
 * events with itself as sender. HouseMenuItem pairs a command key with its display text. Each
 * Notify.Show call creates a new window.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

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
            // Positioned from the form's 260-pixel width, so the close picture lands at x 224
            // inside the title label.
            pbClose.Location = new Point(Width - 36, 4);
            // The text is added before the title, so the title's Top docking is applied first and
            // the Fill text takes the space below it.
            Controls.Add(lbText);
            Controls.Add(lbTitle);
            lbTitle.Controls.Add(pbClose);
            pbClose.Click += (s, e) => Close();
            // Raised with the window as sender; nothing happens when no handler is attached.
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
            // Lines up the window's bottom-right corner with the working area's, so it sits above
            // the taskbar.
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
            // Sound errors are swallowed, so a bad sound file doesn't stop the popup.
            try
            {
                if (System.IO.File.Exists(soundFile))
                {
                    // SoundPlayer.Play is asynchronous, so the popup appears while the sound is
                    // still playing.
                    new System.Media.SoundPlayer(soundFile).Play();
                }
            }
            catch (Exception)
            {
            }
            // ActiveForm is null when no window of the application is active, so the owner passed
            // here can be null.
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
