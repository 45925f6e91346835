using System;
using System.Drawing;
using System.Runtime.InteropServices;

namespace AlfaWin
{
	/// <summary>
	/// A Win32 device context taken from a Graphics (GetHdc) for the drawing that GDI+ cannot do:
	/// raster-operation (XOR/NOT) frames that a second draw erases, and the printer's hard
	/// margins. Pens and brushes selected here are selected back out by RestoreOldObjects or
	/// Flush, before the HDC goes back to its Graphics (ReleaseHdc).
	/// </summary>
	public class AlfaDC
	{
		#region Win32 constants
		/// <summary>Raster operation: the inverse of the screen colour.</summary>
		public const int R2_NOT = 6;
		/// <summary>Raster operation: pen colour XOR screen colour.</summary>
		public const int R2_XORPEN = 7;
		/// <summary>Raster operation: the pen colour (the normal drawing).</summary>
		public const int R2_COPYPEN = 13;
		/// <summary>Stock object: the brush that fills nothing.</summary>
		public const int NULL_BRUSH = 5;
		/// <summary>Pen style: solid.</summary>
		public const int PS_SOLID = 0;
		/// <summary>Pen style: dotted.</summary>
		public const int PS_DOT = 2;

		private const int PHYSICALOFFSETX = 112;
		private const int PHYSICALOFFSETY = 113;
		#endregion

		private IntPtr hdc = IntPtr.Zero;
		private IntPtr oldPen = IntPtr.Zero;
		private IntPtr oldBrush = IntPtr.Zero;

		/// <summary>
		/// Takes the device context to draw on; what an earlier Init selected is forgotten.
		/// </summary>
		public void Init(IntPtr aHdc)
		{
			hdc = aHdc;
			oldPen = IntPtr.Zero;
			oldBrush = IntPtr.Zero;
		}

		public IntPtr Hdc
		{
			get { return hdc; }
		}

		/// <summary>
		/// Selects the original pen and brush back and lets GDI finish the queued drawing.
		/// </summary>
		public void Flush()
		{
			RestoreOldObjects();
			GdiFlush();
		}

		public void SetROP(int aRop)
		{
			SetROP2(hdc, aRop);
		}

		/// <summary>
		/// Selects a stock brush (NULL_BRUSH: rectangles are drawn as frames only).
		/// </summary>
		public void SelectStockBrush(int aStockBrush)
		{
			IntPtr old = SelectObject(hdc, GetStockObject(aStockBrush));
			if (oldBrush == IntPtr.Zero)
				oldBrush = old;
		}

		/// <summary>
		/// A new pen; the caller deletes it (DeleteObject) once it is selected out again.
		/// </summary>
		public int CreatePen(int aStyle, int aWidth, Color aColor)
		{
			return (int)(long)CreatePen(aStyle, aWidth, ColorTranslator.ToWin32(aColor));
		}

		public void SelectPen(int aPen)
		{
			IntPtr old = SelectObject(hdc, new IntPtr(aPen));
			if (oldPen == IntPtr.Zero)
				oldPen = old;
		}

		/// <summary>
		/// Draws aRect with the selected pen, filled with the selected brush.
		/// </summary>
		public void Rectangle(Rectangle aRect)
		{
			Rectangle(hdc, aRect.Left, aRect.Top, aRect.Right, aRect.Bottom);
		}

		/// <summary>
		/// Selects the pen and brush back that were selected before this object's first selection.
		/// </summary>
		public void RestoreOldObjects()
		{
			if (oldPen != IntPtr.Zero)
			{
				SelectObject(hdc, oldPen);
				oldPen = IntPtr.Zero;
			}
			if (oldBrush != IntPtr.Zero)
			{
				SelectObject(hdc, oldBrush);
				oldBrush = IntPtr.Zero;
			}
		}

		public void DeleteObject(int anObject)
		{
			DeleteObject(new IntPtr(anObject));
		}

		/// <summary>
		/// A dotted frame that inverts what lies under it, so that drawing the same rectangle again
		/// erases it (the rubber band of an area selection).
		/// </summary>
		public void ReversibleDotRectangle(Rectangle aRect)
		{
			SetROP(R2_NOT);
			SelectStockBrush(NULL_BRUSH);
			int pen = CreatePen(PS_DOT, 1, Color.Black);
			SelectPen(pen);
			Rectangle(aRect);
			SetROP(R2_COPYPEN);
			RestoreOldObjects();
			DeleteObject(pen);
		}

		/// <summary>
		/// The printer's hard margins: the distance in device units from the paper's corner to the
		/// first printable pixel, which a page drawn from the paper's corner is shifted back by.
		/// </summary>
		public Size GetPrintingOffset()
		{
			return new Size(GetDeviceCaps(hdc, PHYSICALOFFSETX), GetDeviceCaps(hdc, PHYSICALOFFSETY));
		}

		#region API
		[DllImport("gdi32.dll")]
		private static extern int SetROP2(IntPtr hdc, int fnDrawMode);

		[DllImport("gdi32.dll")]
		private static extern IntPtr GetStockObject(int fnObject);

		[DllImport("gdi32.dll")]
		private static extern IntPtr SelectObject(IntPtr hdc, IntPtr hgdiobj);

		[DllImport("gdi32.dll")]
		private static extern IntPtr CreatePen(int fnPenStyle, int nWidth, int crColor);

		[DllImport("gdi32.dll")]
		private static extern bool DeleteObject(IntPtr hObject);

		[DllImport("gdi32.dll")]
		private static extern bool Rectangle(IntPtr hdc, int nLeftRect, int nTopRect, int nRightRect, int nBottomRect);

		[DllImport("gdi32.dll")]
		private static extern int GetDeviceCaps(IntPtr hdc, int nIndex);

		[DllImport("gdi32.dll")]
		private static extern bool GdiFlush();
		#endregion
	}
}
