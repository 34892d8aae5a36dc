/*
 * Mirrors the Win32 RECT layout with sequential int fields, so it can be passed to native calls
 * and read back from unmanaged memory. Width and height are derived as right minus left and bottom
 * minus top.
 */
using System.Runtime.InteropServices;

namespace Melrovik.Client
{
    /// <summary>
    /// Win32 RECT, shared by Utils.Win32 (ControlHelper) and Controls (TOOLINFO).
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct RECT
    {
        public int Left;
        public int Top;
        public int Right;
        public int Bottom;

        /// <summary>
        /// All edges zero; ControlHelper passes it to mean that there is no parent rectangle.
        /// </summary>
        public static readonly RECT Empty = new RECT();

        public RECT(int left, int top, int right, int bottom)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }

        public int Width
        {
            get { return Right - Left; }
        }

        public int Height
        {
            get { return Bottom - Top; }
        }
    }
}
