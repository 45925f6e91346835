using System;

namespace BellaTra
{
	#region GridInplaceCalendar
	/// <summary>
	/// Calendar editor shown inside a grid cell. Cell is (-1, -1) until assigned.
	/// </summary>
	public class GridInplaceCalendar : TorlafenCalendarControl
	{
		private TorlafenSimpleGrid grid;
		private GridCell cell = new GridCell(-1, -1);

		public GridInplaceCalendar(TorlafenSimpleGrid aGrid)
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
			Cursor = System.Windows.Forms.Cursors.Default;
		}
	}
	#endregion
}
