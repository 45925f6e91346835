/*
 * Maps vertical header cells to merged grid regions, with the axes transposed.
 */
using System.Drawing;

namespace BellaTra
{
	public class VerticalGridHeader : GridHeader
	{
		internal VerticalGridHeader(CompositeHeadersGrid aGrid) : base(aGrid)
		{
		}

		protected override MergedRegion CreateMergedRegion(GridHeaderCell aCell)
		{
			int length = aCell.GetEndwiseLengthInCells();
			// X is the level and Y is the position; for example, a cell at level 1 and position 4
			// with 2 leaves spans (1,4) to (1,5).
			MergedRegion aRegion = grid.AddMergedRegion(
				new Point(aCell.Level, aCell.AbsolutePosition),
				new Point(aCell.Level + aCell.CrossSpan - 1, aCell.AbsolutePosition + length - 1));
			if (!HasRepeatingPattern)
				aCell.HeaderCoordinates = new GridCell(aCell.Level, aCell.PositionInLevel);
			aRegion.Tag = aCell;
			aRegion.DrawCells = false;
			aRegion.VertGrid = false;
			aRegion.HorGrid = false;
			return aRegion;
		}



	}
}
