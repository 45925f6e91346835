/*
 * Records a rectangular hot spot on a grid panel, together with the cell's row, column, column
 * info and an optional button. Row and column stay -1 until they are assigned. Callers set the
 * geometry either through the constructor or through the properties.
 */
using System.Windows.Forms;

using System.Drawing;
using QuanoLix;
using AlfaCore;

namespace BellaTra
{
	public class GridHotSpot
	{
		private Panel panel = null;
		private int x = 0;
  		private int y = 0;
		private int w = 0;
		private int h = 0;
		private int iCol = -1;
		private int iRow = -1;
		
		private AlfaDataSetColInfo colInfo = null;
		
		private QuanoLix.AlfaButton button = null;
		
		public GridHotSpot()
		{
		}

		public GridHotSpot( Panel aPanel, int aLeft, int aTop, int aWidth, int aHeight)
		{
			panel   = aPanel;
			x       = aLeft;
			y       = aTop;
			w       = aWidth;
			h       = aHeight;
		}

		public int  X
		{
			get { return x; } 
			set { x = value; }
		}
		public int  Y
		{
			get { return y; } 
			set { y = value; }
		}
		public int  Width
		{
			get { return w; } 
			set { w = value; }
		}
		public int  Height
		{
			get { return h; } 
			set { h = value; }
		}

		public int Right
		{
			get { return x + w; } 
		}
		public int Bottom
		{
			get { return y + h; }
		}
		public Rectangle Rectangle
		{
			get { return new Rectangle( x, y, w, h); }
		}

		public int Row
		{
			get { return iRow; }
			set { iRow = value; }
		}
			
		public int Column
		{
			get { return iCol; }
			set { iCol = value;	}
		}
		public AlfaDataSetColInfo ColInfo
		{
			get { return colInfo;	} 
			set { colInfo = value;	}
		}
		public Panel Panel
		{
			get { return panel; }
			set { panel = value;}
		}

		public AlfaButton Button
		{
			get { return button; }
			set { button = value;}
		}
	
		public bool IsEmpty
		{
			get
			{
				// Only a zero width and zero height together count as empty; a 0x5 spot is not
				// empty.
				return w == 0 && h == 0;
			}
		}

		public bool ContainsPoint(Point aPoint)
		{
			// Right and Bottom are inclusive here. A spot at X 10 with width 20 accepts X from 10
			// through 30, one pixel more than Rectangle.Contains would.
			if (aPoint.X >=x && aPoint.X <= Right && aPoint.Y >=y && aPoint.Y <= Bottom)
				return true;
			
			return false;
		}
	
	}
}
