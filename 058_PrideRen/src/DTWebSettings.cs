/*
 * Holds the state of a data table view in the web client: row and column counts, current page,
 * scroll position, default column width, cell position, and a table of cells keyed by each cell's
 * hash key.
 */
using System.Collections;
using System.Runtime.Serialization;

using QuanoLix;
using AlfaCore;
using MibeNor;
using ObveVo;

namespace PrideRen
{
	[DataContract]
	public class DTWebSettings
	{
		private string key; // Controller+PO
		private int rowCount;
		private int colCount;
		private int curPage;
		private double scrollX;
		private double scrollY;

		/// <summary>
		/// Keyed by DTCell.HashKey, so AddCell with a key already present replaces the stored cell.
		/// </summary>
		private Hashtable cells = new Hashtable();

		private float defaultColWidth = 120;

		private string cellPos = "";

		public DTWebSettings()
		{
		}


		public Hashtable Cells
		{
			get { return cells; }
			set { cells = value; }
		}

		public string Key
		{
			get { return key; }
			set { key = value; }
		}

		public float DefaultColWidth
		{
			get { return defaultColWidth; }
			set { defaultColWidth = value; }
		}

		public int RowCount
		{
			get
			{
				return rowCount;
			}
			set
			{
				rowCount = value;
			}
		}

		public int ColCount
		{
			get
			{
				return colCount;
			}
			set
			{
				colCount = value;
			}
		}

		public string CellPos
		{
			get { return cellPos; }
			set { cellPos = value; }
		}

		public int CurPage
		{
			get
			{
				return curPage;
			}
			set
			{
				curPage = value;
			}
		}

		public double ScrollX
		{
			get
			{
				return scrollX;
			}
			set
			{
				scrollX = value;
			}
		}

		public double ScrollY
		{
			get
			{
				return scrollY;
			}
			set
			{
				scrollY = value;
			}
		}

		/// <summary>
		/// Builds the settings key from the data set through AlfaPresentationObject.CreateHashKey,
		/// tagging it with "DT".
		/// </summary>
		public static string CreateHashKey(AlfaPresentationDataSet aPO)
		{
			return AlfaPresentationObject.CreateHashKey(aPO, "DT");
		}

		public void AddCell(DTCell aCell)
		{
			cells[aCell.HashKey] = aCell;
		}
	}
}
