/*
 * Declares user32.dll imports for getting the desktop window, getting and releasing a window's
 * device context, and reading a window's rectangle.
 */
using System;

using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace BellaTra
{
	internal class User32
	{
		#region "API"
		[DllImport("user32.dll")]
		public static extern IntPtr GetDesktopWindow();

		[DllImport("user32.dll")]
		public static extern IntPtr GetWindowDC(IntPtr hWnd);

		[DllImport("user32.dll")]
		public static extern IntPtr ReleaseDC(IntPtr hWnd, IntPtr hDC);

		[DllImport("user32.dll")]
		public static extern IntPtr GetWindowRect(IntPtr hWnd, ref RECT rect);

	   	/// <summary>
	   	/// Sequential layout keeps the Win32 field order left, top, right, bottom. Right and bottom
	   	/// are edges, not a width and height.
	   	/// </summary>
	   	[StructLayout(LayoutKind.Sequential)]
		public struct RECT
		{
			public int left, top, right, bottom;
		}
		#endregion
	}
}
