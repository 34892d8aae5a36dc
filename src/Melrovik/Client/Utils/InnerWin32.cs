using System;
using System.Windows.Forms;

namespace Melrovik.Client.Utils
{
    /// <summary>
    /// Window calls done through WinForms: only forms of this process can be brought forward
    /// (bringing another program's window forward is Windows-only).
    /// </summary>
    internal static class InnerWin32
    {
        public static bool SetForegroundWindow(IntPtr hWnd)
        {
            Form form = Control.FromHandle(hWnd) as Form;
            if (form == null)
            {
                return false;
            }
            form.Activate();
            return true;
        }
    }
}
