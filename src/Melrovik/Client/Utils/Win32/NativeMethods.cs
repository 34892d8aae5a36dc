/*
 * Gathers Win32 constants and user32 imports for window styles, window longs, positioning and
 * hooks. It also declares sequential-layout classes for passing rectangles and points by
 * reference. Many flag names state only the value they hold, so their meaning comes from the call
 * that receives them. Every import here is a direct user32 call and works only on Windows.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Melrovik.Client.Utils.Win32
{
    partial class NativeMethods
    {
        #region Constants
        #region Hook codes
        public const int HookCodeAction = 0;
        public const int HookCodeGetNext = 1;
        public const int HookCodeNone = -1;
        public const int HookCodeSkip = -2;
        #endregion

        #region Keyboard messages
        /// <summary>
        /// The three keyboard message values are consecutive. A range test from KeyDownMessage to
        /// CharMessage therefore covers exactly these three.
        /// </summary>
        public const int KeyDownMessage = 0x0100;
        public const int KeyUpMessage = 0x0101;
        public const int CharMessage = 0x0102;
        #endregion

        #region Signed flags
        /// <summary>
        /// These are single-bit values from 1 to 1024, each twice the one before, so any of them
        /// can be OR-ed together without overlap.
        /// </summary>
        public const int FlagValue1 = 0x0001;
        public const int FlagValue2 = 0x0002;
        public const int FlagValue4 = 0x0004;
        public const int FlagValue8 = 0x0008;
        public const int FlagValue16 = 0x0010;
        public const int FlagValue32 = 0x0020;
        public const int FlagValue64 = 0x0040;
        public const int FlagValue128 = 0x0080;
        public const int FlagValue256 = 0x0100;
        public const int FlagValue512 = 0x0200;
        public const int FlagValue1024 = 0x0400;
        #endregion

        #region Window styles
        /// <summary>
        /// FrameFlagMask and CaptionFlagMask both equal FlagValue8388608 | FlagValue4194304. So
        /// (style &amp; FrameFlagMask) == FrameFlagMask holds only when both bits are set.
        /// FlagValue262144 and AltFlagValue262144 are also equal.
        /// </summary>
        public const uint FrameFlagMask = 0x00C00000;
        public const uint FlagValue67108864 = 0x04000000;
        public const uint FlagValue33554432 = 0x02000000;
        public const uint CaptionFlagMask = 0x00C00000;
        public const uint FlagValue8388608 = 0x00800000;
        public const uint FlagValue4194304 = 0x00400000;
        public const uint FlagValue2097152 = 0x00200000;
        public const uint FlagValue1048576 = 0x00100000;
        public const uint FlagValue524288 = 0x00080000;
        public const uint FlagValue262144 = 0x00040000;
        public const uint FlagValue131072 = 0x00020000;
        public const uint FlagValue65536 = 0x00010000;
        public const uint AltFlagValue262144 = 0x00040000;
        /// <summary>
        /// 0x80000000 exceeds int.MaxValue, which is why this group is typed uint.
        /// </summary>
        public const uint FlagValue2147483648 = 0x80000000;
        public const uint FlagValue1073741824 = 0x40000000;
        public const uint FlagValue268435456 = 0x10000000;
        public const uint FlagValue134217728 = 0x08000000;
        #endregion

        #region Unsigned flags
        /// <summary>
        /// UnsignedZero, UnsignedZeroAlt and UnsignedZeroB are all 0, so OR-ing them adds nothing
        /// and a bit test against them is always false. UnsignedFlag768 is UnsignedFlag256 and
        /// UnsignedFlag512 combined.
        /// </summary>
        public const uint UnsignedFlag1 = 0x0001;
        public const uint UnsignedFlag4 = 0x0004;
        public const uint UnsignedFlag8 = 0x0008;
        public const uint UnsignedFlag16 = 0x0010;
        public const uint UnsignedFlag32 = 0x0020;
        public const uint UnsignedFlag64 = 0x0040;
        public const uint UnsignedFlag128 = 0x0080;
        public const uint UnsignedFlag256 = 0x0100;
        public const uint UnsignedFlag512 = 0x0200;
        public const uint UnsignedFlag1024 = 0x0400;
        public const uint UnsignedFlag4096 = 0x1000;
        public const uint UnsignedZero = 0x0000;
        public const uint UnsignedFlag8192 = 0x2000;
        public const uint UnsignedZeroAlt = 0x0000;
        public const uint UnsignedFlag16384 = 0x4000;
        public const uint UnsignedZeroB = 0x0000;
        public const uint UnsignedFlag65536 = 0x10000;
        public const uint UnsignedFlag131072 = 0x20000;
        public const uint UnsignedFlag262144 = 0x40000;
        public const uint UnsignedFlag768 = 0x0300;
        #endregion

        #region Indexes
        /// <summary>
        /// These negative indexes select a window's style and extended style in GetWindowLong and
        /// SetWindowLong.
        /// </summary>
        public const int GwlStyleIndex = -16;
        public const int GwlExStyleIndex = -20;
        public const int IndexTwo = 2;
        public const int IndexSeven = 7;
        public const int IndexThirteen = 13;
        public const int IndexFourteen = 14;
        #endregion
        #endregion

        #region APIs

        /// <summary>
        /// GetWindowLong returns an IntPtr, but SetWindowLong takes an int. A value read here must
        /// be narrowed to int before it is written back.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "GetWindowLong", CharSet = CharSet.Auto)]
        public static extern IntPtr GetWindowLong(IntPtr hWnd, int nIndex);

        [DllImport("user32.dll", EntryPoint = "SetWindowLong", CharSet = CharSet.Auto)]
        public static extern IntPtr SetWindowLong(IntPtr hWnd, int nIndex, int newLong);

        /// <summary>
        /// This overloads the managed SetWindowPos. A call with an IntPtr insert-after and int
        /// flags binds to this user32 import. A call with an int insert-after and uint flags binds
        /// to the WinForms version.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "SetWindowPos", ExactSpelling = true, CharSet = CharSet.Auto)]
        public static extern bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int X, int Y, int cx, int cy, int uFlags);

        #region Hooks
        /// <summary>
        /// Returns the hook handle that UnhookWindowsHookEx and CallNextHookEx take. IntPtr.Zero
        /// means the hook was not installed.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "SetWindowsHookEx", CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall)]
        public static extern IntPtr SetWindowsHookEx(int idHook, HookProc lpfn, IntPtr hInstance, int threadId);

        [DllImport("user32.dll", EntryPoint = "UnhookWindowsHookEx", CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall)]
        public static extern bool UnhookWindowsHookEx(IntPtr idHook);

        [DllImport("user32.dll", EntryPoint = "CallNextHookEx", CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall)]
        public static extern int CallNextHookEx(IntPtr idHook, int nCode, IntPtr wParam, IntPtr lParam);

        #endregion

        #endregion

        #region Classes
        /// <summary>
        /// These are declared as classes, so they marshal by reference and null can be passed.
        /// Fields are laid out in the order written, and NativeRect carries a Flags int after the
        /// four edges.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public class NativeRect
        {
            public int Left;
            public int Top;
            public int Right;
            public int Bottom;
            public int Flags;
        }

        [StructLayout(LayoutKind.Sequential)]
        public class NativePoint
        {
            public int X;
            public int Y;
        }

        [StructLayout(LayoutKind.Sequential)]
        public class NativeSizeInfo
        {
            public NativePoint Origin;
            public int Width;
            public int Height;
            public int Flags;
        }
        #endregion
   }
}
