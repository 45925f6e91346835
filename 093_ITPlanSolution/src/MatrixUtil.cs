/*
 * Rearranges the items of a matrix in place, with most loops skipping row 0 and column 0. Level
 * assignment gives items with the same key the same level across a row or column. Duplicates
 * inside one cell are merged, and items on the same level whose spans touch in neighbouring cells
 * are joined into one spanning item. With squeezing, the joined items are then repacked first-fit
 * so that spans on one level never overlap. Two helpers set and clear a 0/1 marker on all items,
 * and no state is kept between calls.
 */
using QuanoLix;
using AlfaCore;
using PrideRen;
using System;
using System.Collections;

namespace ITPlanSolution
{
	public class MatrixUtil
	{		
		#region OptimizeLayout Methods 
		/// <summary>
		/// Within a row, a key seen for the first time takes the next free level, and later cells
		/// reuse that level. A key repeated inside the same cell gets a fresh level that is not
		/// remembered. Example: cell 1 holds X,Y and cell 2 holds Y,Z,Z, which gives X=0, Y=1, Y=1
		/// again, Z=2 and the second Z=3.
		/// </summary>
		public void OptimizeLayoutHor (AlfaMatrix aMatrix, string aType) 
		{ 
			for (int row = 1; row < aMatrix.RowCount; row++) 
			{
				// The level map and the counter restart for every row, so levels can only be
				// compared within one row.
				Hashtable itemLevels = new Hashtable();
				int maxLevel = 0;
				for (int col = 1; col < aMatrix.ColCount; col++) 
				{
					AlfaMatrixCell cell = aMatrix.GetCell(row, col); 
					// Records the keys already used in this cell, so that a second occurrence can
					// be told apart from a key seen in an earlier cell.
					Hashtable tmpLevels = new Hashtable();
					for (int itemCnt = 0; itemCnt < cell.Items.Count; itemCnt++) 
					{
						AlfaMatrixItem item = (AlfaMatrixItem)cell.Items[itemCnt];
						// The key is the item's Image, or its UserData when aType is "UserData"
						// and UserData is set; UserData must then be a string, or the cast throws.
						string levelKey = item.Image;
						if (item.UserData != null && aType == "UserData")
						{
							levelKey = (string)item.UserData;
						}
						if (tmpLevels.ContainsKey(levelKey))
						{
							item.Level = maxLevel;
							maxLevel += 1;
						}
						else if (!itemLevels.ContainsKey(levelKey))
						{
							itemLevels.Add(levelKey, maxLevel);
							tmpLevels.Add(levelKey, maxLevel);
							item.Level = maxLevel;
							maxLevel += 1;
						}
						else
						{
							item.Level = (int)itemLevels[levelKey];
							tmpLevels.Add(levelKey, item.Level);
						}
					}
				}
			}
		}

		/// <summary>
		/// Vertical counterpart working per column. A key repeated within one cell gets a fresh
		/// level.
		/// </summary>
		public void OptimizeLayoutVer (AlfaMatrix aMatrix, string aType) 
		{ 
			// The loops are swapped relative to the row version, so the level map and the counter
			// restart for every column.
			for (int col = 1; col < aMatrix.ColCount; col++) 
			{
				Hashtable itemLevels = new Hashtable();
				int maxLevel = 0;
				for (int row = 1; row < aMatrix.RowCount; row++) 
				{
					AlfaMatrixCell cell = aMatrix.GetCell(row, col); 
					Hashtable tmpLevels = new Hashtable();
					for (int itemCnt = 0; itemCnt < cell.Items.Count; itemCnt++) 
					{
						AlfaMatrixItem item = (AlfaMatrixItem)cell.Items[itemCnt];
						string levelKey = item.Image;
						if (item.UserData != null && aType == "UserData")
						{
							levelKey = (string)item.UserData;
						}
						if (tmpLevels.ContainsKey(levelKey))
						{
							item.Level = maxLevel;
							maxLevel += 1;
						}
						else if (!itemLevels.ContainsKey(levelKey))
						{
							itemLevels.Add(levelKey, maxLevel);
							tmpLevels.Add(levelKey, maxLevel);
							item.Level = maxLevel;
							maxLevel += 1;
						}
						else
						{
							item.Level = (int)itemLevels[levelKey];
							tmpLevels.Add(levelKey, item.Level);
						}
					}
				}
			}
		}
		#endregion OptimizeLayout Methods

        #region Matrix Items Methods

        /// <summary>
        /// For each cell from index 1, keeps one item per key and removes the others, handing their
        /// children to the item that is kept.
        /// </summary>
        public virtual void RemoveEqualItems(AlfaMatrix anObject, bool bJoinItems) 
		{ 
			for (int col = 1; col < anObject.ColCount; col++) 
			{ 
				for (int row = 1; row < anObject.RowCount; row++) 
				{ 
					AlfaMatrixCell cell = anObject.GetCell(row, col); 
					Hashtable ht = new Hashtable();
					// Walks backward so RemoveAt does not shift items not yet visited; as a result
					// the last item with a given key is kept and the earlier ones are removed.
					for (int itemIdx = cell.Items.Count - 1; itemIdx >= 0; itemIdx--) 
					{ 						
						AlfaMatrixItem item = cell.Items[itemIdx]; 
						// The key is the Reference text, or the string UserData when bJoinItems is
						// set. When Tag is an int, "_" and the Tag are appended, so equal
						// references with different int tags stay separate.
						string itemKey = item.Reference.ToString();
						if (bJoinItems && item.UserData is string)
						{
							itemKey = (String)item.UserData;
						}
						if (item.Tag is int)
						{
							itemKey = itemKey + "_" + (item.Tag).ToString();
						}
						AlfaMatrixItem storedItem = (AlfaMatrixItem)ht[itemKey]; 
						if (storedItem != null) 
						{ 
							AlfaMatrixItem currItem = cell.Items[itemIdx]; 
							cell.Items.RemoveAt(itemIdx);
							// The removed item is detached from its parent, and its children are
							// added under the kept item.
							if (currItem.Parent != null) 
								currItem.RemoveParent();
							if (currItem.HasChildren) 
							{
								for (int i = 0; i < currItem.Children.Count; i++)
								{
									storedItem.AddChild(currItem.Children[i]);
								}
							}
						} 
						else
						{
							ht.Add(itemKey, cell.Items[itemIdx]); 
						}
					} 
				} 
			} 
		}

		/// <summary>
		/// For each row and each level, walks the cells left to right and merges an item into the
		/// previous item on that level when their spans touch. The absorbed item is removed from
		/// its cell, and its links and children move to the surviving item.
		/// </summary>
		public void JoinItemsHor(AlfaMatrix anObject, bool bSqueeze) 
		{ 
			int startRow = 1; 
			int startCol = 1; 
			for (int row = startRow; row < anObject.RowCount; row++) 
			{ 
				int lastLevel = 0; 
				for (int col = startCol; col < anObject.ColCount; col++) 
				{ 
					AlfaMatrixCell cell = anObject.GetCell(row, col); 
					lastLevel = Math.Max(lastLevel, cell.GetMaxItemLevel()); 
				} 
				for (int level = 0; level <= lastLevel; level++) 
				{ 
					AlfaMatrixItem lastItem = null; 
					for (int col = startCol; col < anObject.ColCount; col++) 
					{ 
						AlfaMatrixCell cell = anObject.GetCell(row, col); 
						AlfaMatrixItem item = cell.GetItemByLevel(level); 
						if (item == null) 
						{
							continue; 
						}
						if (lastItem == null) 
						{ 
							lastItem = item; 
						} 
						else 
						{ 
							// Spans touch when the item starts one column after the previous one
							// ends: previous 2–3 and item 4–4 become a single item spanning 2–4.
							// Otherwise the item becomes the new merge target.
							if (item.StartCol - 1 == lastItem.EndCol) 
							{ 
								lastItem.StartCol = Math.Min(lastItem.StartCol, item.StartCol); 
								lastItem.EndCol = Math.Max(lastItem.EndCol, item.EndCol); 
								cell.Items.RemoveObject(item); 
								// Every link from or to the absorbed item is redirected to the
								// survivor, which can create duplicate links; those are cleared
								// below.
								for (int l = anObject.Links.Count - 1; l >= 0; l--) 
								{ 
									AlfaMatrixLink link = anObject.Links[l]; 
									if (link.From == item) 
									{ 
										link.From = lastItem; 
									} 
									if (link.To == item) 
									{ 
										link.To = lastItem; 
									} 
								} 
								if (item.Parent != null) 
								{ 
									item.RemoveParent(); 
								} 
								if (item.HasChildren) 
								{ 
									for (int ip = 0; ip < item.Children.Count; ip++) 
									{ 
										lastItem.AddChild(item.Children[ip]); 
									} 
								} 
							} 
							else 
							{ 
								lastItem = item; 
							} 
						} 
					} 
				} 
			} 
			// Flags each later link whose From and To equal those of an earlier live link; the
			// backward loop then removes every link flagged IsDeleted, including links flagged
			// before this call.
			for (int iLink1 = 0; iLink1 < anObject.Links.Count; iLink1++) 
			{ 
				AlfaMatrixLink link1 = anObject.Links[iLink1]; 
				if (link1.IsDeleted) 
				{ 
					continue; 
				} 
				for (int iLink2 = iLink1 + 1; iLink2 < anObject.Links.Count; iLink2++) 
				{ 
					AlfaMatrixLink link2 = anObject.Links[iLink2]; 
					if (link2.IsDeleted || link1.From != link2.From || link1.To != link2.To) continue;					
					link2.IsDeleted = true; 
				} 
			} 
			for (int i = anObject.Links.Count - 1; i >= 0; i--) 
			{ 
				if (anObject.Links[i].IsDeleted)
				{
					anObject.Links.RemoveAt(i);
				}
			} 
			// Without squeezing, levels keep the values they had during the join; with squeezing,
			// every row from 1 is repacked.
			if (!bSqueeze)
			{
				return;
			}
			for (int rowIdx = startRow; rowIdx < anObject.RowCount; rowIdx++)
			{
				PlaceItemsHor(anObject, rowIdx);
			}

		} 

		/// <summary>
		/// Builds a slot grid of itemsCount rows by ColCount columns, flattened as
		/// slot*ColCount+col, and places the row's items in cell order. itemsCount slots are enough
		/// because each item could take a slot of its own.
		/// </summary>
		public void PlaceItemsHor (AlfaMatrix anObject, int iRow) 
		{ 
			int startCol = 1; 
			int itemsCount = 0; 
			for (int col = startCol; col < anObject.ColCount; col++) 
			{ 
				AlfaMatrixCell rowCell = anObject.GetCell(iRow, col);
				itemsCount += ((AlfaMatrixItem[])rowCell.Items.ToArray(typeof(AlfaMatrixItem))).Length; 
			} 
			AlfaObjectArray places = new AlfaObjectArray(); 
			for (int placeIdx = 0; placeIdx < itemsCount; placeIdx++) 
			{ 
				for (int col = 0; col < anObject.ColCount; col++) 
				{ 
					places.Add(null); 
				} 
			} 
			for (int col = startCol; col < anObject.ColCount; col++) 
			{ 
				AlfaMatrixCell rowCell = anObject.GetCell(iRow, col); 
				for (int i = 0; i < rowCell.Items.Count; i++) 
				{ 
					PlaceItemHor((AlfaMatrixItem)rowCell.Items[i], places, itemsCount, anObject.ColCount); 
				} 
			}
		}  

		/// <summary>
		/// First fit: the item takes the lowest slot whose columns StartCol..EndCol are all free,
		/// and that slot index becomes its Level. Example: A on 1–2, then B on 2, then C on 3 gives
		/// A=0, B=1, C=0. If no slot is free, Level is left unchanged. Column indexes are expected
		/// to stay below colCount so a span stays inside one slot row.
		/// </summary>
		public void PlaceItemHor (AlfaMatrixItem anItem, AlfaObjectArray places, int itemsCount, int colCount) 
		{ 
			for (int placeIdx = 0; placeIdx < itemsCount; placeIdx++) 
			{ 
				bool canAll = true; 
				for (int col = anItem.StartCol; col <= anItem.EndCol; col++) 
				{ 
					if (places[placeIdx * colCount + col] != null) 
					{ 
						canAll = false; 
						break; 
					} 
				} 
				if (canAll) 
				{ 
					for (int col = anItem.StartCol; col <= anItem.EndCol; col++) 
					{
						places[placeIdx * colCount + col] = anItem;						
					}
					anItem.Level = placeIdx; 
					return;
				}
			} 
		}

		/// <summary>
		/// Column counterpart of the row join: an item merges into the previous item on its level
		/// when it starts one row after that item ends. This merge only extends the earlier item's
		/// row span and removes the later item from its cell.
		/// </summary>
		public void JoinItemsVer (AlfaMatrix anObject, bool bSqueeze) 
		{ 
			int startRow = 1; 
			int startCol = 1; 
			for (int col = startCol; col < anObject.ColCount; col++) 
			{ 
				int lastLevel = 0; 
				for (int row = startRow; row < anObject.RowCount; row++) 
				{ 
					AlfaMatrixCell cell = anObject.GetCell(row, col); 
					lastLevel = Math.Max(lastLevel, cell.GetMaxItemLevel()); 
				} 
				for (int level = 0; level <= lastLevel; level++) 
				{ 
					AlfaMatrixItem lastItem = null; 
					for (int row = startRow; row < anObject.RowCount; row++) 
					{ 
						AlfaMatrixCell cell = anObject.GetCell(row, col); 
						AlfaMatrixItem item = cell.GetItemByLevel(level); 
						if (item == null) 
						{
							continue; 
						}
						if (lastItem == null) 
						{ 
							lastItem = item; 
						} 
						else 
						{ 
							if (item.StartRow - 1 == lastItem.EndRow) 
							{ 
								lastItem.StartRow = Math.Min(lastItem.StartRow, item.StartRow); 
								lastItem.EndRow = Math.Max(lastItem.EndRow, item.EndRow); 
								cell.Items.RemoveObject(item);
							} 							
							else
							{
								lastItem = item; 
							}							
						} 
					} 
				} 
			} 
			if (!bSqueeze)
			{
				return;
			}
			for (int colIdx = startCol; colIdx < anObject.ColCount; colIdx++)
			{
				PlaceItemsVer(anObject, colIdx);
			}			
		}

		/// <summary>
		/// Same first-fit repacking, done per column, with RowCount as the stride of the flattened
		/// slot grid.
		/// </summary>
		public void PlaceItemsVer (AlfaMatrix anObject, int iCol) 
		{ 
			int startRow = 1; 
			int itemsCount = 0; 
			for (int row = startRow; row < anObject.RowCount; row++) 
			{ 
				AlfaMatrixCell colCell = anObject.GetCell(row, iCol); 
				itemsCount += ((AlfaMatrixItem[])colCell.Items.ToArray(typeof (AlfaMatrixItem))).Length; 
			} 
			AlfaObjectArray places = new AlfaObjectArray(); 
			for (int placeIdx = 0; placeIdx < itemsCount; placeIdx++) 
			{ 
				for (int col = 0; col < anObject.RowCount; col++) 
				{ 
					places.Add(null); 
				} 
			} 
			for (int row = startRow; row < anObject.RowCount; row++) 
			{ 
				AlfaMatrixCell colCell = anObject.GetCell(row, iCol); 
				for (int itIdx = 0; itIdx < colCell.Items.Count; itIdx++) 
				{ 
					PlaceItemVer((AlfaMatrixItem)colCell.Items[itIdx], places, itemsCount, 
						anObject.RowCount); 
				} 
			} 
		} 

		/// <summary>
		/// Level becomes the lowest slot that is free over StartRow..EndRow, and stays unchanged if
		/// no slot is free.
		/// </summary>
		public void PlaceItemVer (AlfaMatrixItem anItem, AlfaObjectArray places, int itemsCount, int rowCount) 
		{ 
			for (int placeIdx = 0; placeIdx < itemsCount; placeIdx++) 
			{ 
				bool canAll = true; 
				for (int row = anItem.StartRow; row <= anItem.EndRow; row++) 
				{ 
					if (places[placeIdx * rowCount + row] != null) 
					{ 
						canAll = false; 
						break; 
					} 
				} 
				if (canAll) 
				{ 
					for (int row = anItem.StartRow; row <= anItem.EndRow; row++) 
					{ 
						places[placeIdx * rowCount + row] = anItem; 
					} 
					anItem.Level = placeIdx; 
					return; 
				} 
			} 
		}

		/// <summary>
		/// Unlike the methods above, this covers row and column 0 and skips null cells. Each item's
		/// Marker becomes 1 when its Image equals aMarker and 0 otherwise, so earlier marks are
		/// cleared.
		/// </summary>
		public void MarkEqualItems(AlfaMatrix aMatrix, string aMarker)
		{
			for (int row = 0; row < aMatrix.RowCount; row++)
			{
				for (int col = 0; col < aMatrix.ColCount; col++)
				{
					AlfaMatrixCell cell = aMatrix.GetCell(row, col);
					if (cell == null) continue;
					for (int ix = 0; ix < cell.Items.Count; ix++)
					{
						AlfaMatrixItem item = cell.Items[ix];
						item.Marker = 0;
						if (item.Image.Equals(aMarker))
						{
							item.Marker = 1;
						}
					}
				}
			}
		}

		/// <summary>
		/// Resets Marker to 0 on every item in every non-null cell, undoing MarkEqualItems.
		/// </summary>
		public void RemoveEqualFlag(AlfaMatrix aMatrix)
		{
			for (int row = 0; row < aMatrix.RowCount; row++)
			{
				for (int col = 0; col < aMatrix.ColCount; col++)
				{
					AlfaMatrixCell cell = aMatrix.GetCell(row, col);
					if (cell == null) continue;
					for (int ix = 0; ix < cell.Items.Count; ix++)
					{
						AlfaMatrixItem item = cell.Items[ix];
						item.Marker = 0;
					}
				}
			}
		}
		#endregion Matrix Items Methods
	}
}
