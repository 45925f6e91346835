/*
 * Declares the GDI calls for drawing off screen. CreateCompatibleDC gives a memory DC and
 * CreateCompatibleBitmap gives a bitmap, which SelectObject puts into the DC. BitBlt copies pixels
 * between DCs, and DeleteDC and DeleteObject free the handles.
 */
using System;

using System.Runtime.InteropServices;

namespace BellaTra
{
	internal class GDI32
	{
		#region "API"
		/// <summary>
		/// Raster operation that copies the source straight to the destination.
		/// </summary>
		public const int SRCCOPY = 0x00CC0020;

		[DllImport("gdi32.dll")]
		public static extern bool BitBlt(IntPtr hdcDest, int xDest, int yDest, int width, int height,
			IntPtr hdcSrc, int xSrc, int ySrc, int rop);

		[DllImport("gdi32.dll")]
		public static extern IntPtr CreateCompatibleBitmap(IntPtr hdc, int width, int height);

		[DllImport("gdi32.dll")]
		public static extern IntPtr CreateCompatibleDC(IntPtr hdc);

		[DllImport("gdi32.dll")]
		public static extern bool DeleteDC(IntPtr hdc);

		[DllImport("gdi32.dll")]
		public static extern bool DeleteObject(IntPtr hObject);

		/// <summary>
		/// Returns the object that was selected into the DC before. Selecting it back before
		/// DeleteObject lets the bitmap be freed.
		/// </summary>
		[DllImport("gdi32.dll")]
		public static extern IntPtr SelectObject(IntPtr hdc, IntPtr hObject);
		#endregion
	}
}
