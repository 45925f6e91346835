/*
 * Calendar control that edits one grid cell in place; it keeps the owning grid and the target
 * cell, which is (-1, -1) until Cell is set.
 */
using System;

namespace BellaTra
{
	#region GridInplaceCalendar
	public class GridInplaceCalendar : AlfaCalendarControl
	{
		private AlfaSimpleGrid grid;
		private GridCell cell = new GridCell(-1, -1);

		public GridInplaceCalendar(AlfaSimpleGrid aGrid)
		{
			grid = aGrid;
		}

		public GridCell Cell 
		{
			get { return cell; }
			set { cell = value; }
		}

		protected override void OnEnter(EventArgs e)
		{
			// Entering the control puts the mouse cursor back to the default arrow.
			Cursor = System.Windows.Forms.Cursors.Default;
		}
	}
	#endregion
}
