/*
 * Maps horizontal header cells to merged grid regions.
 */
using System.Drawing;

namespace BellaTra
{
	public class HorizontalGridHeader : GridHeader
	{
		internal HorizontalGridHeader(CompositeHeadersGrid aGrid) : base(aGrid)
		{
		}

		/// <summary>
		/// X runs along the header and Y across the levels. A cell at position 3 and level 0, with
		/// 2 leaves and CrossSpan 1, spans (3,0) to (4,0). The cell is stored in the region's Tag,
		/// and cell and grid-line drawing are turned off.
		/// </summary>
		protected override MergedRegion CreateMergedRegion(GridHeaderCell aCell)
		{
			int length = aCell.GetEndwiseLengthInCells();
			MergedRegion aRegion = grid.AddMergedRegion(
				new Point(aCell.AbsolutePosition, aCell.Level),
				new Point(aCell.AbsolutePosition + length - 1, aCell.Level + aCell.CrossSpan - 1));
			if (!HasRepeatingPattern)
				aCell.HeaderCoordinates = new GridCell(aCell.PositionInLevel, aCell.Level);
			aRegion.Tag = aCell;
			aRegion.DrawCells = false;
			aRegion.VertGrid = false;
			aRegion.HorGrid = false;
			return aRegion;
		}
	}
}
