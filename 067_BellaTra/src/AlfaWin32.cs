using System;

using System.Runtime.InteropServices;

namespace AlfaWin
{
	/// <summary>
	/// Win32 calls used by the grid, tree and html controls.
	/// </summary>
	public class AlfaWin32
	{
		#region "API"
		/// <summary>
		/// Queues a message for the window and returns at once; the grid handles it after the
		/// current event has finished.
		/// </summary>
		[DllImport("user32.dll")]
		public static extern bool PostMessageA(IntPtr hWnd, uint msg, uint wParam, uint lParam);

		/// <summary>
		/// Moves the pixels of the window by dx/dy and invalidates only the uncovered area.
		/// </summary>
		[DllImport("user32.dll")]
		public static extern int ScrollWindow(IntPtr hWnd, int dx, int dy, ref RECT rect, ref RECT clipRect);

		/// <summary>
		/// nBar 0 (SB_HORZ) gives the position of the horizontal scroll bar, 1 (SB_VERT) the vertical one.
		/// </summary>
		[DllImport("user32.dll")]
		public static extern int GetScrollPos(IntPtr hWnd, int nBar);

		[DllImport("kernel32.dll")]
		public static extern IntPtr GetCurrentProcess();

		/// <summary>
		/// -1 for both sizes trims the working set of the process.
		/// </summary>
		[DllImport("kernel32.dll")]
		public static extern bool SetProcessWorkingSetSize(IntPtr process, int minimumWorkingSetSize, int maximumWorkingSetSize);

		/// <summary>
		/// Opens a file or URL with the program the shell links to it ("open"); values above 32 mean success.
		/// </summary>
		[DllImport("shell32.dll", CharSet = CharSet.Auto)]
		public static extern int ShellExecute(int hwnd, string lpOperation, string lpFile, string lpParameters, string lpDirectory, int nShowCmd);

		/// <summary>
		/// The clipboard calls by which the diagram control puts a picture on the clipboard as an
		/// enhanced metafile handle (format 14, CF_ENHMETAFILE): open, empty, set, close.
		/// </summary>
		[DllImport("user32.dll")]
		public static extern bool OpenClipboard(IntPtr hWndNewOwner);

		[DllImport("user32.dll")]
		public static extern bool EmptyClipboard();

		[DllImport("user32.dll")]
		public static extern IntPtr SetClipboardData(uint uFormat, IntPtr hMem);

		[DllImport("user32.dll")]
		public static extern bool CloseClipboard();

		/// <summary>
		/// Copies an enhanced metafile into the file (a handle of the copy comes back, to be
		/// deleted by DeleteEnhMetaFile).
		/// </summary>
		[DllImport("gdi32.dll", CharSet = CharSet.Unicode, EntryPoint = "CopyEnhMetaFileW")]
		public static extern IntPtr CopyEnhMetaFile(IntPtr hemfSrc, string lpszFile);

		[DllImport("gdi32.dll")]
		public static extern bool DeleteEnhMetaFile(IntPtr hemf);
		#endregion
	}
}
