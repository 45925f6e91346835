/*
 * A corner header holding at most one cell, which fills the space where the column and row headers
 * meet.
 */
using System.Drawing;

namespace BellaTra
{
	public class LeftTopGridHeader : HorizontalGridHeader
	{
		internal LeftTopGridHeader(CompositeHeadersGrid aGrid) : base(aGrid)
		{
		}

		internal GridHeaderCell CreateDefaultCell()
		{
			GridHeaderCell rc = null;
			// The cell is made only when both header sizes are positive; otherwise null is
			// returned. With 2 header rows and 3 header columns, the cell spans 2 levels and 3
			// positions, its length taken directly from EndwiseSpan.
			if (grid.ColHeadersRowCount > 0 && grid.RowHeadersColCount > 0)
			{
				rc = CreateCell(null);
				rc.CrossSpan = grid.ColHeadersRowCount;
				rc.EndwiseSpan = grid.RowHeadersColCount;
				rc.SingleRegionForBothSpans = true;
			}
			return rc;
		}

		/// <summary>
		/// Same region geometry as the horizontal header, but HeaderCoordinates is never set here.
		/// </summary>
		protected override MergedRegion CreateMergedRegion(GridHeaderCell aCell)
		{
			int length = aCell.GetEndwiseLengthInCells();
			MergedRegion aRegion = grid.AddMergedRegion(
				new Point(aCell.AbsolutePosition, aCell.Level),
				new Point(aCell.AbsolutePosition + length - 1, aCell.Level + aCell.CrossSpan - 1));
			aRegion.Tag = aCell;
			aRegion.DrawCells = false;
			aRegion.VertGrid = false;
			aRegion.HorGrid = false;
			return aRegion;
		}
	}
}
