using System;
using System.Windows.Forms;

namespace Melrovik.Client.Utils.Sensmon
{
    /// <summary>
    /// Tells whether a full-screen window covers the screen of a window, so that toasts do not
    /// pop up over it. Only this process's forms are seen (WinForms); other programs' full-screen
    /// windows are seen on Windows only through user32, which this does not use.
    /// </summary>
    public class Sensmon
    {
        public static bool is_fullscreen(IntPtr hwnd)
        {
            Form active = Form.ActiveForm;
            if (active == null || active.Handle == hwnd)
            {
                return false;
            }
            return active.Bounds == Screen.FromHandle(hwnd).Bounds;
        }
    }
}
