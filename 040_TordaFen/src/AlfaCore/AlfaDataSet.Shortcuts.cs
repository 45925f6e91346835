using System;
using QuanoLix;

namespace AlfaCore
{
	public partial class AlfaDataSet : IDisposable
	{
		/// <summary>
		/// Whether a selected row of this data set gets a preview (the web client's preview pane);
		/// true unless a handler turns it off.
		/// </summary>
		public bool CreatePreviewDataSet { get; set; } = true;

		/// <summary>
		/// Appends a column of strings that is not a sort column; every row gets an empty string
		/// value in it.
		/// </summary>
		public void AddColumn(string aColName)
		{
			AddColumn(aColName, AlfaValueType.String, false);
		}

		/// <summary>
		/// Inserts a column of strings at index, not as a sort column; every row gets an empty
		/// string value in it.
		/// </summary>
		public void InsertColumn(int index, string aColName)
		{
			InsertColumn(index, aColName, AlfaValueType.String, false);
		}

		/// <summary>Appends a column of the given type that is not a sort column.</summary>
		public void AddColumn(string aColName, AlfaValueType aValueType)
		{
			AddColumn(aColName, aValueType, false);
		}

		/// <summary>Inserts a column of the given type at index, not as a sort column.</summary>
		public void InsertColumn(int index, string aColName, AlfaValueType aValueType)
		{
			InsertColumn(index, aColName, aValueType, false);
		}

		/// <summary>
		/// Appends a column of the given type, not as a sort column, under aColName or, when that
		/// name is taken, under a numbered variant of it; returns the name used.
		/// </summary>
		public string AddUniqueColumn(string aColName, AlfaValueType aValueType)
		{
			return AddUniqueColumn(aColName, aValueType, false);
		}

		/// <summary>Selects every top-level row.</summary>
		public void SelectAll()
		{
			SelectAll(true);
		}

		/// <summary>
		/// Appends the rows of aDataSet (shared, not copied) after the rows of this set, keeping
		/// their order: no resort.
		/// </summary>
		public void AddDataSet(AlfaDataSet aDataSet)
		{
			AddDataSet(aDataSet, false);
		}

		/// <summary>Creates the cell information of the cell at iRow, iCol (range checked).</summary>
		public AlfaDataSetCellInfo CreateCellInfo(int iRow, int iCol)
		{
			if ((iRow < 0) || (iRow >= Rows.Count))
			{
				throw new AlfaCoreException(Tr.Translate("Row index out of range."));
			}
			if ((iCol < 0) || (iCol >= columns.Count))
			{
				throw new AlfaCoreException(Tr.Translate("Column index out of range."));
			}
			return rows[iRow].CreateCellInfo(iCol);
		}
	

		/// <summary>
		/// Translates the texts of the data set through the meta-model translation
		/// (AlfaValue.TranslateMM): every string and text cell of every row, child rows included.
		/// Cells of other types stay as they are.
		/// </summary>
		public void TranslateMMDataSet()
		{
			foreach (AlfaDataSetRow row in TraverseAllRows())
			{
				for (int c = 0; c < row.Values.Count; c++)
				{
					AlfaValue v = row.Values[c];
					if ((v is AlfaStrValue || v is AlfaTextValue) && v.Defined())
						v.Set(AlfaValue.TranslateMM(v));
				}
			}
		}

		/// <summary>
		/// Marks the row at anIndex as selected; other rows keep their state, so repeated calls
		/// build a multiple selection. Inferred from ValueFieldFactoryHelper.SetRangeSelection, which
		/// selects a range row by the index FindRowIndexByValue returned.
		/// </summary>
		public void Select(int anIndex)
		{
			if (anIndex >= 0 && anIndex < rows.Count)
				rows[anIndex].IsSelected = true;
		}

		/// <summary>
		/// Selects the row whose first-column text is aText; nothing when no row matches. Inferred
		/// from ValueFieldFactoryHelper.SetRangeSelection (a value is matched as text in column 0).
		/// </summary>
		public void Select(string aText)
		{
			Select(FindRowIndexByValue(0, new AlfaStrValue(aText)));
		}
	}
}
