/*
 * Stands in for user32 window calls by finding the WinForms control behind a handle with
 * Control.FromHandle. When the handle is not a control of this process, each managed method
 * returns false or IntPtr.Zero and changes nothing. Results come back in the Win32 shapes callers
 * expect: a RECT, a WINDOWPLACEMENT or a high-bit key state. The interop structs these calls use
 * are declared alongside.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Melrovik.Client.Utils.Win32
{
    /// <summary>
    /// The calls that ControlHelper and the notify windows make. Where a WinForms call does the same
    /// work it is used, so these also run under Mono; the message pump (PeekMessage, GetMessage,
    /// TranslateMessage, DispatchMessage) and FlashWindow have no managed counterpart and stay user32
    /// calls (Windows only). The hook and window-long calls are in NativeMethods.cs.
    /// </summary>
    public partial class NativeMethods
    {
        /// <summary>
        /// This one is private, unlike the other two GA values. GetAncestor treats any flag other
        /// than GA_PARENT and GA_ROOTOWNER as GA_ROOT.
        /// </summary>
        const int GA_PARENT = 1;
        public const int GA_ROOT = 2;
        public const int GA_ROOTOWNER = 3;

        public static bool ShowWindow(IntPtr hWnd, int nCmdShow)
        {
            Control ctrl = Control.FromHandle(hWnd);
            if (ctrl == null)
            {
                return false;
            }
            bool wasVisible = ctrl.Visible;
            // Any nonzero show command makes the control visible. The return value is the
            // visibility before the call.
            ctrl.Visible = nCmdShow != 0;
            return wasVisible;
        }

        /// <summary>
        /// Position, size and, for HWND_TOPMOST/HWND_NOTOPMOST (-1/-2), the topmost state of a form
        /// of this process; SWP_NOSIZE (1) and SWP_NOMOVE (2) keep the size or location.
        /// </summary>
        public static bool SetWindowPos(IntPtr hWnd, int hWndInsertAfter, int X, int Y, int cx, int cy, uint uFlags)
        {
            Control ctrl = Control.FromHandle(hWnd);
            if (ctrl == null)
            {
                return false;
            }
            Form form = ctrl as Form;
            // Only these two insert-after values change TopMost, and only for a Form. Any other
            // value leaves the z-order as it is.
            if (form != null && (hWndInsertAfter == -1 || hWndInsertAfter == -2))
            {
                form.TopMost = hWndInsertAfter == -1;
            }
            BoundsSpecified specified = BoundsSpecified.None;
            // A clear flag bit means that part is applied. uFlags 3 has both bits set, so
            // SetBounds changes nothing; uFlags 2 applies only the size.
            if ((uFlags & 0x2) == 0) specified |= BoundsSpecified.Location;
            if ((uFlags & 0x1) == 0) specified |= BoundsSpecified.Size;
            ctrl.SetBounds(X, Y, cx, cy, specified);
            return true;
        }

        public static bool MoveWindow(IntPtr hWnd, int X, int Y, int nWidth, int nHeight, bool bRepaint)
        {
            Control ctrl = Control.FromHandle(hWnd);
            if (ctrl == null)
            {
                return false;
            }
            // For a child control, the coordinates are relative to its parent's client area, as
            // SetBounds takes them.
            ctrl.SetBounds(X, Y, nWidth, nHeight);
            if (bRepaint)
            {
                ctrl.Invalidate();
            }
            return true;
        }

        /// <summary>
        /// High bit (0x8000) set while the key is down. Answered for the modifier keys and mouse
        /// buttons only (what WinForms reports); the state of other keys is Windows-only.
        /// </summary>
        public static short GetKeyState(int nVirtKey)
        {
            bool down;
            switch ((Keys)nVirtKey)
            {
                // Keys.Menu is the Alt key. Each case reads the current WinForms modifier or mouse
                // state, and the toggle bit is never set.
                case Keys.ShiftKey: down = (Control.ModifierKeys & Keys.Shift) != 0; break;
                case Keys.ControlKey: down = (Control.ModifierKeys & Keys.Control) != 0; break;
                case Keys.Menu: down = (Control.ModifierKeys & Keys.Alt) != 0; break;
                case Keys.LButton: down = (Control.MouseButtons & MouseButtons.Left) != 0; break;
                case Keys.RButton: down = (Control.MouseButtons & MouseButtons.Right) != 0; break;
                case Keys.MButton: down = (Control.MouseButtons & MouseButtons.Middle) != 0; break;
                default: down = false; break;
            }
            // 0x8000 does not fit in a short, so the unchecked cast yields -32768. Callers can
            // test either for a negative value or for the 0x8000 bit.
            return down ? unchecked((short)0x8000) : (short)0;
        }

        /// <summary>
        /// GA_PARENT, GA_ROOT or GA_ROOTOWNER of a control of this process.
        /// </summary>
        public static IntPtr GetAncestor(IntPtr hwnd, int gaFlags)
        {
            Control ctrl = Control.FromHandle(hwnd);
            if (ctrl == null)
            {
                return IntPtr.Zero;
            }
            if (gaFlags == GA_PARENT)
            {
                return ctrl.Parent == null ? IntPtr.Zero : ctrl.Parent.Handle;
            }
            // TopLevelControl is null for a control that has no top-level ancestor. In that case
            // the control itself counts as the root.
            Control root = ctrl.TopLevelControl ?? ctrl;
            if (gaFlags == GA_ROOTOWNER)
            {
                // Follows the owner chain to its end. For example, form A owned by B, which is
                // owned by C, resolves to C.
                while (root is Form && ((Form)root).Owner != null)
                {
                    root = ((Form)root).Owner;
                }
            }
            return root.Handle;
        }

        public static bool GetWindowRect(IntPtr hWnd, out RECT lpRect)
        {
            lpRect = RECT.Empty;
            Control ctrl = Control.FromHandle(hWnd);
            if (ctrl == null)
            {
                return false;
            }
            // A top-level control's Bounds are already in screen coordinates, while a child's are
            // converted. A child at (10, 20), in a parent whose client area starts at screen (100,
            // 200), gives Left 110 and Top 220.
            Rectangle r = ctrl.Parent == null ? ctrl.Bounds : ctrl.Parent.RectangleToScreen(ctrl.Bounds);
            lpRect = new RECT(r.Left, r.Top, r.Right, r.Bottom);
            return true;
        }

        public static bool GetWindowPlacement(IntPtr hWnd, ref WINDOWPLACEMENT lpwndpl)
        {
            Form form = Control.FromHandle(hWnd) as Form;
            if (form == null)
            {
                return false;
            }
            // For a maximized or minimized form, RestoreBounds supplies the normal position. Only
            // showCmd and rcNormalPosition are written; the other fields keep the caller's values.
            Rectangle r = form.WindowState == FormWindowState.Normal ? form.Bounds : form.RestoreBounds;
            lpwndpl.showCmd = form.WindowState == FormWindowState.Maximized ? 3 : form.WindowState == FormWindowState.Minimized ? 2 : 1;
            lpwndpl.rcNormalPosition = new RECT(r.Left, r.Top, r.Right, r.Bottom);
            return true;
        }

        /// <summary>
        /// SPI_GETWORKAREA only: writes the primary screen's working area as a RECT to pvParam.
        /// </summary>
        public static bool SystemParametersInfo(uint uiAction, int uiParam, IntPtr pvParam, int fWinIni)
        {
            // Any other action returns false without writing to pvParam. uiParam and fWinIni are
            // never read.
            if (uiAction != (uint)SystemParametersAction.SPI_GETWORKAREA)
            {
                return false;
            }
            Rectangle r = Screen.PrimaryScreen.WorkingArea;
            // pvParam must point to at least a RECT's worth of writable memory. fDeleteOld is
            // false because a RECT of plain ints holds nothing to release.
            Marshal.StructureToPtr(new RECT(r.Left, r.Top, r.Right, r.Bottom), pvParam, false);
            return true;
        }

        /// <summary>
        /// These are true user32 imports, so outside Windows the first call throws
        /// DllNotFoundException.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern bool PeekMessage(ref MSG lpMsg, IntPtr hWnd, int wMsgFilterMin, int wMsgFilterMax, int wRemoveMsg);

        [DllImport("user32.dll")]
        public static extern bool GetMessage(ref MSG lpMsg, IntPtr hWnd, int wMsgFilterMin, int wMsgFilterMax);

        [DllImport("user32.dll")]
        public static extern bool TranslateMessage(ref MSG lpMsg);

        [DllImport("user32.dll")]
        public static extern IntPtr DispatchMessage(ref MSG lpMsg);

        [DllImport("user32.dll")]
        public static extern bool FlashWindow(int hWnd, int bInvert);
    }

    /// <summary>
    /// This is the callback signature for SetWindowsHookEx. Unmanaged code keeps only a function
    /// pointer to it, so the delegate must stay referenced while the hook is installed, or it can
    /// be collected.
    /// </summary>
    public delegate int HookProc(int nCode, IntPtr wParam, IntPtr lParam);

    [StructLayout(LayoutKind.Sequential)]
    public struct MSG
    {
        public IntPtr hwnd;
        public int message;
        public IntPtr wParam;
        public IntPtr lParam;
        public int time;
        public int pt_x;
        public int pt_y;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct WINDOWPLACEMENT
    {
        /// <summary>
        /// Default fills length with the marshalled size. The managed GetWindowPlacement neither
        /// reads nor checks it.
        /// </summary>
        public int length;
        public int flags;
        public int showCmd;
        public int ptMinPosition_x;
        public int ptMinPosition_y;
        public int ptMaxPosition_x;
        public int ptMaxPosition_y;
        public RECT rcNormalPosition;

        public static WINDOWPLACEMENT Default
        {
            get
            {
                WINDOWPLACEMENT result = new WINDOWPLACEMENT();
                result.length = Marshal.SizeOf(typeof(WINDOWPLACEMENT));
                return result;
            }
        }
    }

    public enum SystemParametersAction : uint
    {
        SPI_GETWORKAREA = 0x0030
    }
}
