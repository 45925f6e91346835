using System;

using System.Runtime.InteropServices;

namespace AlfaWin
{
	/// <summary>
	/// Native rectangle; sequential layout keeps the field order of the Win32 RECT.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public struct RECT
	{
		public int left, top, right, bottom;

		public RECT(int left, int top, int right, int bottom)
		{
			this.left = left;
			this.top = top;
			this.right = right;
			this.bottom = bottom;
		}
	}
}
