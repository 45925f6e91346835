/*
 * Describes the result of hit-testing a grid: the point (X, Y), a position, and a hot spot that
 * supplies the row, the column and the column info.
 */
using System.Windows.Forms;
using AlfaWin;
using AlfaCore;

namespace BellaTra
{
	public class GridHit
	{

		private GridPosition   position;
		private int            x;
		private int            y;
		private GridHotSpot    hotSpot = new GridHotSpot();
  
		public GridHit() {}

		#region "Properties"

		/// <summary>
		/// Row, Col and ColInfo have no storage of their own. They read through to whichever
		/// HotSpot is currently set, and that starts as a fresh GridHotSpot.
		/// </summary>
		public int Row				{ get { return hotSpot.Row; } }
		public int Col				{ get { return hotSpot.Column; } }

		public int X 				{ get { return x; 	} set { x 	   = value; } }
		public int Y 				{ get { return y; 	} set { y 	   = value; } }
		public GridPosition Position{ get { return position;} set { position = value; } }
		public GridHotSpot HotSpot	{ get { return hotSpot; } set { hotSpot = value; } }

		public AlfaDataSetColInfo ColInfo { get { return hotSpot.ColInfo; } }

		#endregion

	}

}
