/*
 * Lays out a tree of header cells along one edge of a CompositeHeadersGrid and turns each cell
 * into a merged grid region; subclasses decide how a cell's level and position map to X and Y.
 * Cells are built with CreateCell. CalculateCellsPositions then gives each cell a level and an
 * absolute position and ranks the cells within each level, AdjustCellsPositions shifts them by an
 * offset, and CreateMergedRegions emits one region per cell. When the header's sole top-level cell
 * is Repeating, it is laid out on demand instead: CreateTmpMergedRegions stamps copies of that
 * pattern over a requested cell range and collects their regions in RepeatingMergedRegions.
 */
using AlfaCore;

namespace BellaTra
{
	public abstract class GridHeader
	{
		protected CompositeHeadersGrid grid;
		protected GridHeaderCellArray children = new GridHeaderCellArray();
		// These regions are described in the repeating pattern (only).
		protected MergedRegionArray repeatingMergedRegions = new MergedRegionArray();

		internal GridHeader(CompositeHeadersGrid aGrid)
		{
			grid = aGrid;
		}

		public bool IsEmpty
		{
			get {return children.Count == 0;}
		}

		public GridHeaderCellArray Children
		{
			get {return children;}
		}

		/// <summary>
		/// Throws only when there are several top-level cells and the first one is Repeating; a
		/// Repeating cell at a later index goes unnoticed and the result is false.
		/// </summary>
		public bool HasRepeatingPattern
		{
			get
			{
				if (children.Count > 1 && ((GridHeaderCell)children[0]).Repeating)
					throw new System.Exception(Tr.Translate("There can only be one repeating pattern in a grid header."));
				return children.Count == 1 && ((GridHeaderCell)children[0]).Repeating;
			}
		}

		internal GridHeaderCell RepeatingPattern
		{
			get
			{
				GridHeaderCell rc = null;
				if (HasRepeatingPattern)
					rc = (GridHeaderCell)children[0];
				return rc;
			}
		}
		internal MergedRegionArray RepeatingMergedRegions
		{
			get {return repeatingMergedRegions;}
		}


		protected abstract MergedRegion CreateMergedRegion (GridHeaderCell aCell);

		public GridHeaderCell CreateCell(GridHeaderCell aParent)
		{
			GridHeaderCell aCell = new GridHeaderCell(this,aParent);
			if (aParent != null)
				aParent.Children.Add(aCell);
			else
				children.Add(aCell);
			return aCell;
		}

		// Get the levels count (vertical header).
		public int GetLevelsCount()
		{
			// Adds up CrossSpan down the first-child chain only; for example, a top cell spanning
			// 2 levels whose first child spans 1 gives 3.
			int rc = 0;
			if (!IsEmpty)
				((GridHeaderCell)children[0]).GetLevelsCount(ref rc);
			return rc;
		}

		// Get the endwise length (horizontal headers).
		public int GetEndwiseLengthInCells()
		{
			// An empty header reports 0, and so does a repeating one.
			int length = 0;
			if (!IsEmpty && !HasRepeatingPattern)
			{
				for (int i = 0; i < children.Count; i++)
				{
					GridHeaderCell aCell = (GridHeaderCell)children[i];
					length += aCell.GetEndwiseLengthInCells();
				}
			}
			return length;
		}

		internal void CalculateCellsPositions()
		{
			if (!IsEmpty && !HasRepeatingPattern)
			{
				// Top-level cells sit side by side at level 0, each starting where the previous
				// one's leaf count ends.
				int pos = 0;
				for (int i = 0; i < children.Count; i++)
				{
					GridHeaderCell aCell = (GridHeaderCell)children[i];
					CalculateCellsPosition(aCell, 0, pos);
					pos += aCell.GetEndwiseLengthInCells();
				}
				SetCellsPositionsInLevel();
			}
		}

		/// <summary>
		/// Children start at level + CrossSpan. In a vertical header they are placed from the
		/// parent's far end backwards, so for a parent at 0 with children of lengths 1 and 2, the
		/// first child lands at 2 and the second at 0. Horizontally the same children land at 0 and
		/// 1.
		/// </summary>
		protected void CalculateCellsPosition(GridHeaderCell aCell, int level, int position)
		{
			aCell.Level = level;
			aCell.AbsolutePosition = position;
			level += aCell.CrossSpan;
			
			if (this is VerticalGridHeader)
			{
				position += aCell.GetEndwiseLengthInCells();
				for (int i = 0; i < aCell.Children.Count; i++)
				{
					GridHeaderCell aChild = aCell.Children[i];
					position -= aChild.GetEndwiseLengthInCells();
					CalculateCellsPosition(aChild, level, position);
				}
			}
			else
				for (int i = 0; i < aCell.Children.Count; i++)
				{
					GridHeaderCell aChild = aCell.Children[i];
					CalculateCellsPosition(aChild, level, position);
					position += aChild.GetEndwiseLengthInCells();
				}
		}

		// Sets cells positions in level - after all cells positions have been calculated.
		protected void SetCellsPositionsInLevel()
		{
			if (!IsEmpty)
			{
				// Cells are walked breadth-first from the top. A cell is listed when it starts at
				// lvl, and its children are visited only when its span ends before lvl. After
				// sorting by AbsolutePosition, the list index becomes PositionInLevel, reversed
				// for vertical levels above 0 to match the backward child placement.
				int levelsCount = GetLevelsCount();
				for (int lvl = 0, last = levelsCount; lvl < last; lvl++)
				{
					GridHeaderCellArray descCells = (GridHeaderCellArray)children.Copy();
					GridHeaderCellArray cellsInLevel = new GridHeaderCellArray();
					
					// advance cell while it is starting or covering the level, add to cellsInLevel if just started the level
					int aLevel = lvl;
					while (descCells.Count > 0)
					{
						GridHeaderCell aCell = (GridHeaderCell)descCells[0];
						descCells.RemoveAt(0);
						if (aCell.Level == aLevel)
							cellsInLevel.Add(aCell);
						if (aCell.Level + aCell.CrossSpan - 1 < aLevel)
							for (int i = 0; i < aCell.Children.Count; i++)
								descCells.Add(aCell.Children[i]);
					}
					
					// sort the cells of the level
					cellsInLevel.Sort();
					
					// set the positions per cell in level
					for (int i = 0; i < cellsInLevel.Count; i++)
					{
						GridHeaderCell aCell = (GridHeaderCell)cellsInLevel[i];
						int thisPosition = i;
						if (aLevel > 0 && this is VerticalGridHeader)
							thisPosition = cellsInLevel.Count - 1 - i;
						aCell.PositionInLevel = thisPosition;
					}
				}
			}
		}
		
		internal void AdjustCellsPositions(int toMove)
		{
			if (!IsEmpty && !HasRepeatingPattern)
			{
				for (int i = 0; i < children.Count; i++)
				{
					GridHeaderCell aCell = (GridHeaderCell)children[i];
					AdjustCellsPosition(aCell, toMove);
				}
			}
		}
		
		protected void AdjustCellsPosition(GridHeaderCell aCell, int toMove)
		{
			// DataPosition keeps the position from before the shift, so this must run once after
			// CalculateCellsPositions; a second call would record the already shifted value.
			aCell.DataPosition = aCell.AbsolutePosition;
			aCell.AbsolutePosition = aCell.AbsolutePosition + toMove;
			for (int i = 0; i < aCell.Children.Count; i++)
			{
				GridHeaderCell aChild = (GridHeaderCell)aCell.Children[i];
				AdjustCellsPosition(aChild, toMove);
			}
		}
		
		
		internal void CreateMergedRegions()
		{
			if (!HasRepeatingPattern)
			{
				// The shallow copy serves as a breadth-first queue, so children can be queued
				// without altering the header's own list; each cell yields one region.
				GridHeaderCellArray remainingCells = (GridHeaderCellArray)children.Copy();
				while (remainingCells.Count > 0)
				{
					GridHeaderCell aCell = (GridHeaderCell)remainingCells[0];
					remainingCells.RemoveAt(0);
					CreateMergedRegion(aCell);
					for (int i = 0; i < aCell.Children.Count; i++)
						remainingCells.Add(aCell.Children[i]);
				}
			}
		}
		
		internal void CreateTmpMergedRegions(int firstHeaderCell, int startCell, int endCell)
		{
			// Nothing is produced when the range starts before the first header cell.
			if (HasRepeatingPattern && startCell >= firstHeaderCell)
			{
				GridHeaderCell headerCell = RepeatingPattern;
				
				// get position of first repeat repeating header cell
				int length = headerCell.GetEndwiseLengthInCells();
				// The range start is snapped back to the start of its repeat. With firstHeaderCell
				// 2, a length of 3 and startCell 10: shift is 2 and the first repeat is at 8. With
				// endCell 14, cellsCount is 7, giving 3 repeats, at 8, 11 and 14. The length is at
				// least 1, because both of its sources are clamped to 1.
				int shift = (startCell - firstHeaderCell) % length;
				int firstRepeatingPos = startCell - shift;

				// determine repeats count	
				int cellsCount = endCell - firstRepeatingPos + 1;
				int repeats = cellsCount / length;
				if (cellsCount % length > 0)
					repeats++;
				
				GridHeaderCellArray temp = new GridHeaderCellArray();
				for (int i = 0; i < repeats; i++)
				{
					int pos = firstRepeatingPos + i * length;
					// Each repeat is a deep copy numbered by its repeat index from the first
					// header cell, (8 - 2) / 3 = 2 in the example, and laid out at level 0 from
					// pos. Per-level ranks are not computed, which is why subclasses skip
					// HeaderCoordinates for repeating headers.
					GridHeaderCell aCell = GridHeaderCell.GetCopy(null, headerCell);
					aCell.SetHierarchicalPositions(null, (pos - firstHeaderCell)/ length);
					CalculateCellsPosition(aCell, 0, pos);
					aCell.Tag = firstHeaderCell.ToString()+":"+startCell.ToString()+":"+endCell.ToString();
					temp.Add(aCell);

					while (temp.Count > 0)
					{
						GridHeaderCell aHeaderCell = (GridHeaderCell)temp[0];
						temp.RemoveAt(0);
						// The regions add to RepeatingMergedRegions and are not cleared here.
						MergedRegion aRegion = 	CreateMergedRegion(aHeaderCell);
						RepeatingMergedRegions.Add(aRegion);
						for (int j = 0; j < aHeaderCell.Children.Count; j++)
							temp.Add(aHeaderCell.Children[j]);
					}
					temp.Clear();
				}
			}
		}
	}
}
