namespace AlfaCore.AlfaBinaryExport
{
	using System;
	using System.Collections.Generic;
	using System.Drawing;
	using QuanoLix;

	#region LayoutTableInfo
	/// <summary>
	///		Container for table layout information. 
	///	</summary>
	public class LayoutTableInfo
	{
		/// <summary>
		/// Starts at -1, so the first NextRow call moves to row 0.
		/// </summary>
		private int iCurrentRow = -1;
		private readonly List<LayoutTableCellDef> cellDefs;
		private int iRowCount, iColCount = -1;
		private Font tableFont;

		public LayoutTableInfo()
		{
			cellDefs = new List<LayoutTableCellDef>();
		}

		/// <summary>
		///		Advances to the next row from top-down.
		///		Must be called before the first row is processed.
		/// </summary>
		public bool NextRow()
		{
			iCurrentRow++;
			return iCurrentRow < iRowCount;
		}

		/// <summary>
		///		Retrieves definitions for cells on the current row in a left-to-right order.
		/// </summary>
		public List<LayoutTableCellDef> CurrentRow
		{
			get
			{
				List<LayoutTableCellDef> res = new List<LayoutTableCellDef>(cellDefs.Count);
				for (int i = 0; i < cellDefs.Count; i++)
				{
					LayoutTableCellDef cellDef = cellDefs[i];
					if (cellDef.LayoutRowIndex == iCurrentRow)
					{
						// find position
						int iPos = 0;
						// Keeps the result sorted by column. A cell with an equal column goes
						// after the existing ones, so insertion order breaks ties.
						for (int k = 0; k < res.Count; k++)
						{
							if (res[k].ColIndex > cellDef.ColIndex)
								break;
							iPos++;
						}
						res.Insert(iPos, cellDef);
					}
				}
				return res;
			}
		}

		public bool IsEmpty
		{
			get
			{
				return cellDefs.Count == 0 || iRowCount < 1 || iColCount < 1;
			}
		}
		
		public int RowCount
		{
			get { return iRowCount; }
		}
		public int ColumnCount
		{
			get { return iColCount; }
		}

		public Font TableFont
		{
			get { return tableFont; }
			set { tableFont = value; }
		}

		/// <summary>
		///		Adds a row or cell definition to the definition container.
		/// </summary>
		public void AddCellDefinition(LayoutTableCellDef aCellDef)
		{
			// A new layout row begins only when the source row index increases, so cells must be
			// added in row order. Cells with an equal or lower row index join the current layout
			// row.
			if (cellDefs.Count == 0 || cellDefs[cellDefs.Count - 1].RowIndex < aCellDef.RowIndex)
				iRowCount++;
				// The column count is the furthest right edge reached by any cell.
				iColCount = Math.Max(iColCount, aCellDef.ColIndex + aCellDef.ColSpan);
			// Layout rows are numbered from 0 and have no gaps, whatever the source row indices
			// are.
			aCellDef.LayoutRowIndex = iRowCount - 1;
			cellDefs.Add(aCellDef);
		}
	}

	#endregion

	#region LayoutTableCellDef

	/// <summary>
	/// Data holder class for layout table cells.
	/// </summary>
	public class LayoutTableCellDef
	{
		private AlfaControlDef ctrlDef;
		private AlfaControlStyle style;
		private AlfaObjectArray objects;
		/// <summary>
		/// A value of -1 means not set.
		/// </summary>
		private int row = -1, layoutRow = -1, column = -1, rowSpan = -1, columnSpan = -1;
		float width = -1f, height = -1f;

		public LayoutTableCellDef()
		{
			style = new AlfaControlStyle();
			objects = new AlfaObjectArray();
		}

		public int RowIndex
		{
			get { return row; }
			set { row = value; }
		}

		/// <summary>
		///		Zero based index in the preocessed layout table.
		/// </summary>
		internal int LayoutRowIndex
		{
			get { return layoutRow; }
			set { layoutRow = value; }
		}

		public int RowSpan
		{
			get { return rowSpan; }
			set { rowSpan = value; }
		}

		public int ColIndex
		{
			get { return column; }
			set { column = value; }
		}

		public int ColSpan
		{
			get { return columnSpan; }
			set { columnSpan = value; }
		}

		/// <summary>
		///		Absolute width
		/// </summary>
		public float Width
		{
			get { return width; }
			set { width = value; }
		}
		
		/// <summary>
		///		Absolut height
		/// </summary>
		public float Height
		{
			get { return height; }
			set { height = value; }
		}

		public AlfaControlDef ControlDef
		{
			get { return ctrlDef; }
			set { ctrlDef = value; }
		}

		public AlfaControlStyle Style
		{
			get { return style; }
			set { style = value; }
		}

		public AlfaObjectArray Objects
		{
			get { return objects; }
			set { objects = value; }
		}

		/// <summary>
		///		Returns trues if this cell contains one or more DataSet objects
		/// </summary>
		public  bool HasDataSet
		{
			get
			{
				for (int i = 0; i < Objects.Count; i++)
				{
					if (this.Objects[i] is AlfaDataSet)
						return true;
				}
				return false;
			}
		}

	}
	#endregion
}
