/*
 * A borderless, topmost popup form that stays out of the taskbar and is placed by explicit
 * coordinates.
 */
using System.Windows.Forms;

namespace Melrovik.Client.Controls
{
    public enum PopupDirection
    {
        Up,
        Down
    }

    /// <summary>
    /// Borderless topmost form that is not in the taskbar and is shown without taking the focus.
    /// </summary>
    public class PopupWindow : Form
    {
        public PopupWindow()
        {
            FormBorderStyle = FormBorderStyle.None;
            ShowInTaskbar = false;
            TopMost = true;
            StartPosition = FormStartPosition.Manual;
        }

        /// <summary>
        /// Makes Show display the form without taking the focus from the active window.
        /// </summary>
        protected override bool ShowWithoutActivation
        {
            get { return true; }
        }

        public void MoveWindow(int x, int y, int width, int height)
        {
            SetBounds(x, y, width, height);
        }

        public void ShowWindow(bool activate)
        {
            if (!Visible)
            {
                Show();
            }
            // Show runs only while the form is hidden, and the focus is taken, through Activate,
            // only when asked for.
            if (activate)
            {
                Activate();
            }
        }
    }
}
