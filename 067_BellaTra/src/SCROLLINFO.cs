using System;

using System.Runtime.InteropServices;

namespace AlfaWin
{
	/// <summary>
	/// Native SCROLLINFO; sequential layout keeps the field order of the Win32 structure.
	/// cbSize must hold the size of the structure and fMask says which fields are valid.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public struct SCROLLINFO
	{
		public uint cbSize;
		public uint fMask;
		public int nMin;
		public int nMax;
		public uint nPage;
		public int nPos;
		public int nTrackPos;
	}
}
