using System;
using System.Runtime.InteropServices;

namespace  Melrovik.Client.Controls
{
	/// <summary>
	/// Tool information passed to the native tooltip control
	/// </summary>
	[StructLayout(LayoutKind.Sequential,CharSet=CharSet.Auto)]
	public struct TOOLINFO
	{
		public int cbSize;
		public int uFlags;
		public IntPtr hwnd;
		public IntPtr uId;
		public RECT rect;
		public IntPtr hinst;
		/// <summary>
		/// Marshalled to unmanaged code as a BSTR
		/// </summary>
		[MarshalAs(UnmanagedType.BStr)]
		public string lpszText;
		public uint lParam;
	}
}
