/*
 * Executes the column, filter, display-info and value instructions of a dataset, each handler
 * taking an AlfaDataSetInstruction whose Args are checked for count, passed through
 * DecodeColumnNames where they name columns, and resolved with GetColIndex, where -1 means an
 * unknown column. Handlers then either call a dataset operation, such as grouping, joining,
 * sorting or converting values, or edit the AlfaDataSetColInfo entries held in the shared dsInfo
 * field. Several handlers validate every argument before changing anything, so a malformed
 * instruction is rejected whole. Handlers that only adjust display info return silently when
 * dsInfo is null, while the alignment handlers first create default info.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using QuanoLix;
namespace AlfaCore
{
	/// <summary>
	/// Class encapsulating functionality regarding datasets.
	/// </summary>
	public partial class AlfaDataSet : IDisposable
	{
		/// <summary>
		/// Reads the optional arguments after the first two: positions 2 and 3 are each sorted by
		/// AlfaDsFilter.IsStepPageArg into the step-page part or the column part, and position 4,
		/// if present, always becomes the column. For args [a, b, x, S], where only S is a
		/// step-page argument, the result is col "x" and parm "S". When positions 2 and 3 are both
		/// step-page arguments they are joined as "p2|p3". When neither is, the later one wins as
		/// column.
		/// </summary>
		private static (string colParameter, string stepPageParameter) GetEditLinkOptionalParams(AlfaStrArray args)
		{
			string col = "";
			string parm = "";

			if (args.Count > 2)
			{
				var value = args[2];

				if (!AlfaDsFilter.IsStepPageArg(value))
				{
					// parm is considered as col name
					col = value;
				}
				else
				{
					parm = value;
				}
			}
			if (args.Count > 3)
			{
				var value = args[3];

				if (!AlfaDsFilter.IsStepPageArg(value))
				{
					// parm is considered as col name
					col = value;
				}
				else
				{
					// The separator is added only when a value is already present, so a single
					// step-page argument carries no leading '|'.
					if (!string.IsNullOrEmpty(parm))
					{
						parm += '|';
					}
					parm += value;
				}
			}

			if (args.Count > 4)
			{
				col = args[4];
			}

			return (colParameter: col, stepPageParameter: parm);
		}


		#region Filters 

		/// <summary>
		/// Attaches a MAKEREFERENCEVALUE filter to the source column's info and applies it at once.
		/// The source column must exist and have a leaf column info. The target name in the second
		/// argument is stored as given, without decoding or lookup here.
		/// </summary>
		protected void ExecuteMakeReferenceValueInstruction(AlfaDataSetInstruction anInstr)
		{
			// {MAKEREFERENCEVALUE:colNameSource; colNameTarget}
			if (anInstr.Args.Count < 2)
			{
				throw new AlfaCoreException(string.Format(Tr.Translate("Invalid number of arguments in instruction {0}"), anInstr.Expression));
			}

			string colName = DecodeColumnNames(anInstr.Args[0]);

			if (GetColIndex(colName) == -1)
			{
				throw new AlfaCoreException(string.Format(Tr.Translate("Invalid column name in: {0}"), anInstr.Expression));
			}

			AlfaDataSetColInfo colInfo = GetColInfo(colName);

			// Only a column info without child columns can carry the filter; a missing info and a
			// grouped header column are both rejected.
			if (colInfo == null || colInfo.Columns.Count > 0)
			{
				throw new AlfaCoreException(string.Format(Tr.Translate("Cannot create link assignment for column {0} in {1}.") + "\r\n" + Tr.Translate("Column information does not exist or has children."), colName, anInstr.Expression));
			}
			string colName2 = anInstr.Args[1];

			AlfaDsFilter filter = new AlfaDsFilter("MAKEREFERENCEVALUE");
			filter.ColumnName = colName;
			filter.ColumnName2 = colName2;
			// The filter is registered in colInfo.Filters before it is applied, so it stays part
			// of the column info alongside the immediate effect.
			colInfo.Filters.Add(filter);


			ApplyFilter(colInfo, filter);
		}

		protected void ExecuteSetRowsStereotypeIndexInstruction(AlfaDataSetInstruction anInstr)
		{
			// {SETROWSSTEREOTYPEINDEX:colNameSource}
			if (anInstr.Args.Count < 1)
			{
				throw new AlfaCoreException(string.Format(Tr.Translate("Invalid number of arguments in instruction {0}."), anInstr.Expression));
			}

			string colName = DecodeColumnNames(anInstr.Args[0]);

			int colIndex = GetColIndex(colName);

			if (colIndex == -1)
			{
				throw new AlfaCoreException(string.Format(Tr.Translate("Invalid column name in: {0}."), anInstr.Expression));
			}
			// The model source ms is passed along with the resolved index; the column name itself
			// is not passed on.
			SetRowsStereotypeIndex(ms, colIndex);
		}
		#endregion
		#region Info
		/// <summary>
		/// Builds a new AlfaDataSetInfo holding only the listed columns and replaces dsInfo with
		/// it. Grid-wide settings are copied from the previous info when one exists. Existing
		/// column info objects are reused with their new show name, so their other settings
		/// survive. Widths are applied only when there was no previous info. For instance, with no
		/// prior info, columns A;B, names X;Y and widths 100, A gets width 100 and B the default
		/// width.
		/// </summary>
		protected void ExecuteCreateDSInfoInstruction(AlfaDataSetInstruction anInstr)
		{
			// {CREATEDSINFO:colNames;showNames;showWidths}
			if (anInstr.Args.Count < 2)
			{
				throw new AlfaCoreException(string.Format(Tr.Translate("Invalid number of arguments in instruction {0}"), anInstr.Expression));
			}

			AlfaStrArray colNames = new AlfaStrArray(DecodeColumnNames(anInstr.Args[0]));
			AlfaStrArray showNames = new AlfaStrArray(anInstr.Args[1]);
			AlfaStrArray showWidths = new AlfaStrArray();
			// Show names are read by the same index as column names, so the two lists must be the
			// same length; widths may be shorter.
			if (colNames.Count != showNames.Count)
			{
				throw new AlfaCoreException(
																		string.Format(Tr.Translate("Count of column names and count of Show property names must be equal: {0}"),
																		anInstr.Expression));
			}

			if (anInstr.Args.Count > 2)
			{
				showWidths = new AlfaStrArray(anInstr.Args[2]);
			}

			AlfaDataSetInfo info = new AlfaDataSetInfo();
			if (dsInfo != null)
			{
				info.TreeLevel = dsInfo.TreeLevel;
				info.RowHeight = dsInfo.RowHeight;
				info.ShowRowNumbers = dsInfo.ShowRowNumbers;
				info.IsRowNumberColVisible = dsInfo.IsRowNumberColVisible;
				info.PersistClientSideState = dsInfo.PersistClientSideState;
				info.ShowGrid = dsInfo.ShowGrid;
			}

			for (int i = 0; i < colNames.Count; i++)
			{
				int colIndex = GetColIndex(colNames[i]);

				if (colIndex == -1)
				{
					throw new AlfaCoreException(string.Format(Tr.Translate("Invalid column name in: {0}"), anInstr.Expression));
				}
				// With a previous info present, the third argument is ignored entirely.
				if (dsInfo != null)
				{
					AlfaDataSetColInfo colInfo = dsInfo.FindColumnByIndex(colIndex);
					if (colInfo == null)
					{
						info.CreateColInfo(showNames[i], colIndex);
					}
					else
					{
						// The reused object is also referenced by the old info, so this rename
						// happens even if a later column in the list then fails.
						colInfo.ShowName = showNames[i];
						info.Columns.Add(colInfo);
					}
				}
				else
				{
					if (i < showWidths.Count)
					{
						// int.Parse throws on a width that is not a whole number, aborting the
						// instruction before dsInfo is replaced.
						AlfaDataSetColInfo colInfo = info.CreateColInfo(showNames[i], colIndex, int.Parse(showWidths[i]));
					}
					else
					{
						info.CreateColInfo(showNames[i], colIndex);
					}
				}
			}
			// Assigned only after every column succeeded, so a failure leaves the previous dsInfo
			// in place.
			dsInfo = info;
		}

		/// <summary>
		/// Each argument has the form alignment:columns, with alignment left, right or center in
		/// any letter case. A column info must exist for the lookup in SetColumnsAlignment, hence
		/// the default info or default column infos are created first.
		/// </summary>
		protected void ExecuteSetColumnsAlignmentInstruction(AlfaDataSetInstruction anInstr)
		{
			if (dsInfo == null)
			{
				CreateDefaultInfo();
			}
			else if (dsInfo.Columns == null)
			{
				CreateDefaultColInfos(true);
			}

			// All arguments are checked in a first pass and applied in a second, so one bad
			// alignment word leaves every column untouched.
			var argsStrings = new List<string>();

			for (int i = 0; i < anInstr.Args.Count; i++)
			{
				string argsStr = anInstr.Args[i];
				AlfaStrArray args = new AlfaStrArray(argsStr, ':');
				if (args.Count < 2 || (
																args[0].ToLowerInvariant() != "left" &&
																args[0].ToLowerInvariant() != "right" &&
																args[0].ToLowerInvariant() != "center"
																)
					)
				{
					throw new AlfaCoreException(string.Format(Tr.Translate("Invalid argument: {0}"), argsStr));
				}
				argsStrings.Add(argsStr);
			}

			for (int i = 0; i < argsStrings.Count; i++)
			{
				SetColumnsAlignment(argsStrings[i]);
			}
		}

		/// <summary>
		/// Same argument form and two-pass check as the column alignment instruction, but
		/// SetCellAlignment also aligns the existing cells of every row.
		/// </summary>
		protected void ExecuteSetCellAlignmentInstruction(AlfaDataSetInstruction anInstr)
		{
			if (dsInfo == null)
			{
				CreateDefaultInfo();
			}
			else if (dsInfo.Columns == null)
			{
				CreateDefaultColInfos(true);
			}

			var argsStrings = new List<string>();

			for (int i = 0; i < anInstr.Args.Count; i++)
			{
				string argsStr = anInstr.Args[i];
				AlfaStrArray args = new AlfaStrArray(argsStr, ':');
				if (args.Count < 2 || (
																args[0].ToLowerInvariant() != "left" &&
																args[0].ToLowerInvariant() != "right" &&
																args[0].ToLowerInvariant() != "center"
																)
					)
				{
					throw new AlfaCoreException(string.Format(Tr.Translate("Invalid argument: {0}"), argsStr));
				}
				argsStrings.Add(argsStr);
			}

			for (int i = 0; i < argsStrings.Count; i++)
			{
				SetCellAlignment(argsStrings[i]);
			}

		}

		/// <summary>
		/// Expects an argument already checked by the caller: the part before ':' is parsed
		/// case-insensitively as a HorizontalAlignment, the part after is a column list. Columns
		/// are updated in list order, so an unknown column or a column without info throws after
		/// earlier columns were already changed.
		/// </summary>
		private void SetColumnsAlignment(string argsStr)
		{
			AlfaStrArray args = new AlfaStrArray(argsStr, ':');
			string alignment = args[0];
			HorizontalAlignment horizontalAlignment =
							(HorizontalAlignment)Enum.Parse(typeof(HorizontalAlignment), alignment, true);
			AlfaStrArray colNames = new AlfaStrArray(DecodeColumnNames(args[1]));


			for (int j = 0; j < colNames.Count; j++)
			{
				string colName = colNames[j];

				int colNameIndex = GetColIndex(colName);
				if (colNameIndex == -1)
				{
					throw new AlfaCoreException(string.Format(Tr.Translate("Invalid column name in: {0}"), colName));
				}
				AlfaDataSetColInfo ci =
					dsInfo.FindColumnByIndex(colNameIndex);
				if (ci == null)
				{
					throw new AlfaCoreException(string.Format(Tr.Translate("Column info for {0} not found."), colName));
				}

				ci.Alignment = horizontalAlignment;
			}
		}

		/// <summary>
		/// Like SetColumnsAlignment, with the same partial-update behaviour on a bad column, and
		/// also pushes the alignment into each row.
		/// </summary>
		private void SetCellAlignment(string argsStr)
		{
			AlfaStrArray args = new AlfaStrArray(argsStr, ':');
			string alignment = args[0];
			HorizontalAlignment horizontalAlignment =
							(HorizontalAlignment)Enum.Parse(typeof(HorizontalAlignment), alignment, true);
			AlfaStrArray colNames = new AlfaStrArray(DecodeColumnNames(args[1]));


			for (int j = 0; j < colNames.Count; j++)
			{
				string colName = colNames[j];

				int colNameIndex = GetColIndex(colName);
				if (colNameIndex == -1)
				{
					throw new AlfaCoreException(string.Format(Tr.Translate("Invalid column name in: {0}"), colName));
				}
				AlfaDataSetColInfo ci =
					dsInfo.FindColumnByIndex(colNameIndex);
				if (ci == null)
				{
					throw new AlfaCoreException(string.Format(Tr.Translate("Column info for {0} not found."), colName));
				}

				ci.Alignment = horizontalAlignment;
				// Uses ci.ColIndex from the column info rather than the looked-up index, and
				// touches every row currently in the dataset.
				for (int i = 0; i < Count; i++)
				{
					this[i].SetCellAlignment(horizontalAlignment, ci.ColIndex);
				}
			}
		}
		#endregion
		#region Columns 
		/// <summary>
		/// The single argument is split into a list and each name is added in order; the names are
		/// not passed through DecodeColumnNames.
		/// </summary>
		protected void ExecuteAddColumnsInstruction(AlfaDataSetInstruction anInstr)
		{
			if (anInstr.Args.Count != 1)
			{
				throw new AlfaCoreException(string.Format(Tr.Translate("Invalid number of arguments in instruction {0}."), anInstr.Expression));
			}
			AlfaStrArray args = new AlfaStrArray(anInstr.Args[0]);
			for (int i = 0; i < args.Count; i++)
			{
				AddColumn(args[i]);
			}
		}

		/// <summary>
		/// The count must parse as a non-negative integer; when Info is null the valid value is
		/// dropped without error.
		/// </summary>
		protected void ExecuteSetFreezeHeaderInstruction(AlfaDataSetInstruction anInstr)
		{
			if (anInstr.Args.Count != 1)
			{
				throw new AlfaCoreException(string.Format(Tr.Translate("Invalid number of arguments in instruction {0}."), anInstr.Expression));
			}
			int count;
			if (!int.TryParse(anInstr.Args[0], out count))
			{
				throw new AlfaCoreException(string.Format(Tr.Translate("Invalid argument value in instruction {0}."), anInstr.Expression));
			}
			if (count < 0)
			{
				throw new AlfaCoreException(string.Format(Tr.Translate("Invalid number of columns in instruction {0}."), anInstr.Expression));
			}
			if (Info != null)
			{
				Info.FixedColCount = count;
			}
		}

		protected void ExecuteInsertColumnInstruction(AlfaDataSetInstruction anInstr)
		{
			if (anInstr.Args.Count != 2)
			{
				throw new AlfaCoreException(string.Format(Tr.Translate("Invalid number of arguments in instruction {0}."), anInstr.Expression));
			}

			int colIndex = 0;
			int.TryParse(anInstr.Args[0], out colIndex);
			// The upper bound is inclusive, so an index equal to the current column count appends
			// the new column at the end.
			if (colIndex < 0 || colIndex > columns.Count)
			{
				throw new AlfaCoreException(string.Format(Tr.Translate("Invalid column index argument in instruction {0}."), anInstr.Expression));
			}
			string colName = anInstr.Args[1];
			InsertColumn(colIndex, anInstr.Args[1]);

			if (Info != null)
			{
				// Stays true only when no existing column info already has this column index, and
				// only then is a column info inserted for the new column.
				bool infoExists = true;
				for (int i = 0; i < Info.Columns.Count; i++)
				{
					if (Info.Columns[i].ColIndex == colIndex)
					{
						infoExists = false;
						break;
					}
				}
				if (infoExists)
				{
					Info.InsertColInfo(colName, colIndex);
				}
			}
		}

		/// <summary>
		/// A third argument starting with FORMAT:, in any letter case, selects the formatted join
		/// with the prefix removed, so FORMAT:xyz passes xyz; otherwise the argument is used
		/// unchanged as the field name.
		/// </summary>
		protected void ExecuteJoinColumnsInstruction(AlfaDataSetInstruction anInstr)
		{
			if (anInstr.Args.Count != 3)
			{
				throw new AlfaCoreException(string.Format(Tr.Translate("Invalid number of arguments in instruction {0}."), anInstr.Expression));
			}
			string colName1 = DecodeColumnNames(anInstr.Args[0]);
			string colName2 = DecodeColumnNames(anInstr.Args[1]);
			string formatPrefix = "FORMAT:";
			string fieldName = anInstr.Args[2];
			if (fieldName.StartsWith(formatPrefix, System.StringComparison.InvariantCultureIgnoreCase))
			{
				fieldName = fieldName.Substring(formatPrefix.Length);
				JoinColumnsFormat(colName1, colName2, fieldName);
				return;
			}

			JoinColumns(colName1, colName2, anInstr.Args[2]);
		}

		/// <summary>
		/// Same FORMAT: prefix rule as JOINCOLUMNS, but the two columns are combined into a
		/// reference image.
		/// </summary>
		protected void ExecuteCreateRefImageInstruction(AlfaDataSetInstruction anInstr)
		{
			if (anInstr.Args.Count != 3)
			{
				throw new AlfaCoreException(string.Format(Tr.Translate("Invalid number of arguments in instruction {0}."), anInstr.Expression));
			}
			string colName1 = DecodeColumnNames(anInstr.Args[0]);
			string colName2 = DecodeColumnNames(anInstr.Args[1]);
			string formatPrefix = "FORMAT:";
			string fieldName = anInstr.Args[2];
			if (fieldName.StartsWith(formatPrefix, System.StringComparison.InvariantCultureIgnoreCase))
			{
				fieldName = fieldName.Substring(formatPrefix.Length);
				JoinColumnsToRefImageWithFormat(colName1, colName2, fieldName);
				return;
			}

			JoinColumnsToRefImage(colName1, colName2, anInstr.Args[2]);
		}

		protected void ExecuteSetRowCategoriesInstruction(AlfaDataSetInstruction anInstr)
		{
			if (anInstr.Args.Count != 1)
			{
				throw new AlfaCoreException(string.Format(Tr.Translate("Invalid number of arguments in instruction {0}."), anInstr.Expression));
			}
			string colName = DecodeColumnNames(anInstr.Args[0]);
			SetRowCategoriesFromColumns(colName);
		}

		protected void ExecuteRemoveColumnsInstruction(AlfaDataSetInstruction anInstr)
		{
			if (anInstr.Args.Count != 1)
			{
				throw new AlfaCoreException(string.Format(Tr.Translate("Invalid number of arguments in instruction {0}."), anInstr.Expression));
			}

			string colName = DecodeColumnNames(anInstr.Args[0]);
			RemoveColumns(colName);
		}

		protected void ExecuteRemoveSortColumnsInstruction(AlfaDataSetInstruction anInstr)
		{
			if (anInstr.Args.Count != 1)
			{
				throw new AlfaCoreException(string.Format(Tr.Translate("Invalid number of arguments in instruction {0}."), anInstr.Expression));
			}

			string colName = DecodeColumnNames(anInstr.Args[0]);
			RemoveSortColumns(colName);
		}

		/// <summary>
		/// The level must parse to a non-negative integer. A parse failure is only logged at debug
		/// level, leaving level at -1, so it is reported as the same invalid-level error as a
		/// negative value. All three column lists are decoded.
		/// </summary>
		protected void ExecuteGroupByInstruction(AlfaDataSetInstruction anInstr)
		{
			// GroupBy implementation with levels
			// {GROUPBY:criteria_columns;group_columns; count_columns; levels}
			if (anInstr.Args.Count != 4)
			{
				throw new AlfaCoreException(string.Format(Tr.Translate("Invalid number of arguments in instruction {0}."), anInstr.Expression));
			}

			int level = -1;
			try
			{
				level = int.Parse(anInstr.Args[3]);
			}
			catch (Exception e)
			{
				LogHelper.WriteDebug(LogSubjects.Core, e.Message, e);
			}
			if (level < 0)
			{
				throw new AlfaCoreException(
					string.Format(Tr.Translate("Invalid level argument in instruction {0}."), anInstr.Expression));
			}

			string criteriaCols = DecodeColumnNames(anInstr.Args[0]);
			string groupCols = DecodeColumnNames(anInstr.Args[1]);
			string countCols = DecodeColumnNames(anInstr.Args[2]);

			GroupBy(criteriaCols, groupCols, countCols, level);
		}

		/// <summary>
		/// Same level handling as GROUPBY, but the third argument goes to GroupByEx undecoded.
		/// </summary>
		protected void ExecuteGroupByExInstruction(AlfaDataSetInstruction anInstr)
		{
			// GroupByEx implementation with levels
			// {GROUPBYEX:criteria_columns; group_columns; sum_columns; levels}
			if (anInstr.Args.Count != 4)
			{
				throw new AlfaCoreException(string.Format(Tr.Translate("Invalid number of arguments in instruction {0}."), anInstr.Expression));
			}

			int level = -1;
			try
			{
				level = int.Parse(anInstr.Args[3]);
			}
			catch (Exception e)
			{
				LogHelper.WriteDebug(LogSubjects.Core, e.Message, e);
			}
			if (level < 0)
			{
				throw new AlfaCoreException(
					string.Format(Tr.Translate("Invalid level argument in instruction {0}."), anInstr.Expression));
			}

			string criteriaCols = DecodeColumnNames(anInstr.Args[0]);
			string groupCols = DecodeColumnNames(anInstr.Args[1]);

			GroupByEx(criteriaCols, groupCols, anInstr.Args[2], level);
		}

		protected void ExecuteSetRowReferenceInstruction(AlfaDataSetInstruction anInstr)
		{
			if (anInstr.Args.Count != 1)
			{
				throw new AlfaCoreException(string.Format(Tr.Translate("Invalid number of arguments in instruction {0}."), anInstr.Expression));
			}

			string colName = DecodeColumnNames(anInstr.Args[0]);
			SetRowReferenceFromColumn(colName);
		}

		/// <summary>
		/// The null check comes before the argument-count check, so without display info even a
		/// malformed instruction does nothing.
		/// </summary>
		protected void ExecuteSetColFormatInstruction(AlfaDataSetInstruction anInstr)
		{
			if (dsInfo == null)
			{
				return;
			}

			if (anInstr.Args.Count != 2)
			{
				throw new AlfaCoreException(string.Format(Tr.Translate("Invalid number of arguments in instruction {0}."), anInstr.Expression));
			}

			string colName = DecodeColumnNames(anInstr.Args[0]);
			AlfaStrArray colNames = new AlfaStrArray(colName);
			for (int i = 0; i < colNames.Count; i++)
			{
				colName = colNames[i];
				int colIndex = GetColIndex(colName);
				if (colIndex == -1)
				{
					throw new AlfaCoreException(string.Format(Tr.Translate("Invalid column name in instruction {0}."), anInstr.Expression));
				}
				AlfaDataSetColInfo colInfo = dsInfo.FindColumnByIndex(colIndex);
				if (colInfo == null)
				{
					// The first listed column without column info ends the method, so columns
					// after it keep their previous format.
					return;
				}

				colInfo.ValueFormat = anInstr.Args[1];
			}
		}

		protected void ExecuteRenameColumnInstruction(AlfaDataSetInstruction anInstr)
		{
			if (anInstr.Args.Count != 2)
			{
				throw new AlfaCoreException(string.Format(Tr.Translate("Invalid number of arguments in instruction {0}."), anInstr.Expression));
			}

			string colName = DecodeColumnNames(anInstr.Args[0]);
			RenameColumn(colName, anInstr.Args[1]);
		}

		/// <summary>
		/// Every name is checked before SortColumns is replaced, so an unknown name keeps the
		/// previous sort order, and Sort runs only once the new columns are set.
		/// </summary>
		protected void ExecuteSortByInstruction(AlfaDataSetInstruction anInstr)
		{
			if (anInstr.Args.Count != 1)
			{
				throw new AlfaCoreException(string.Format(Tr.Translate("Invalid number of arguments in instruction {0}."), anInstr.Expression));
			}

			AlfaStrArray colNames = new AlfaStrArray(DecodeColumnNames(anInstr.Args[0]));
			for (int i = 0; i < colNames.Count; i++)
			{
				if (GetColIndex(colNames[i]) == -1)
				{
					throw new AlfaCoreException(string.Format(Tr.Translate("Invalid column name {0} in instruction {1}."), colNames[i], anInstr.Expression));
				}
			}
			SortColumns.Set(colNames);
			Sort();

		}
		#endregion
		#region Values

		/// <summary>
		/// The model source is needed by ReplaceServerVariable; the replacement value is applied to
		/// each listed column in turn.
		/// </summary>
		protected void ExecuteReplaceServerVariableInstruction(AlfaModelSource aMS, AlfaDataSetInstruction anInstr)
		{
			// replaces in values of column(s) {<name of virtual dir>} with specified value.
			// {REPLACESERVERVARIABLES:colNames;value}
			if (anInstr.Args.Count != 2)
			{
				throw new AlfaCoreException(string.Format(Tr.Translate("Invalid number of arguments in instruction {0}."), anInstr.Expression));
			}

			string colName = DecodeColumnNames(anInstr.Args[0]);
			string varValue = anInstr.Args[1];
			AlfaStrArray colNames = new AlfaStrArray(colName);
			for (int i = 0; i < colNames.Count; i++)
			{
				colName = colNames[i];
				ReplaceServerVariable(aMS, colName, varValue);
			}

		}

		protected void ExecuteJoinUrlLinkInstruction(AlfaModelSource aMS, AlfaDataSetInstruction anInstr)
		{
			if (anInstr.Args.Count != 2)
			{
				throw new AlfaCoreException(string.Format(Tr.Translate("Invalid number of arguments in instruction {0}."), anInstr.Expression));
			}

			// Both arguments are handed on as written, without column-name decoding.
			JoinUrlLink(aMS, anInstr.Args[0], anInstr.Args[1]);
		}

		/// <summary>
		/// The old and new value lists pair up by position, so a list of two old values needs
		/// exactly two new values. The column argument is not decoded.
		/// </summary>
		protected void ExecuteReplaceValuesInstruction(AlfaDataSetInstruction anInstr)
		{
			if (anInstr.Args.Count != 3)
			{
				throw new AlfaCoreException(string.Format(Tr.Translate("Invalid number of arguments in instruction {0}."), anInstr.Expression));
			}
			string colName = anInstr.Args[0];
			string valToReplace = anInstr.Args[1];
			string newValue = anInstr.Args[2];
			AlfaStrArray valsToReplace = new AlfaStrArray(valToReplace);
			AlfaStrArray newValues = new AlfaStrArray(newValue);
			if (valsToReplace.Count != newValues.Count)
			{
				throw new AlfaCoreException(
								string.Format(Tr.Translate("Invalid number of values to replace in instruction {0}."),
								anInstr.Expression));
			}

			ReplaceValue(colName, valsToReplace, newValues);
		}

		protected void ExecuteRetrieveIDOCPathInstruction(AlfaDataSetInstruction anInstr)
		{
			if (anInstr.Args.Count != 1)
			{
				throw new AlfaCoreException(string.Format(Tr.Translate("Invalid number of arguments in instruction {0}."), anInstr.Expression));
			}

			string colName = DecodeColumnNames(anInstr.Args[0]);

			RetrieveIDOCPath(colName);
		}

		/// <summary>
		/// Takes one or two arguments; when no decimal separator is given, an empty string is
		/// passed on to ConvertValuesToPosix.
		/// </summary>
		protected void ExecuteConvertToPosixInstruction(AlfaDataSetInstruction anInstr)
		{
			if (anInstr.Args.Count < 1 || anInstr.Args.Count > 2)
			{
				throw new AlfaCoreException(string.Format(Tr.Translate("Invalid number of arguments in instruction {0}."), anInstr.Expression));
			}

			string colName = DecodeColumnNames(anInstr.Args[0]);
			string decimalSeparator = "";
			if (anInstr.Args.Count > 1)
			{
				decimalSeparator = anInstr.Args[1];
			}
			var colNames = new AlfaStrArray(colName);
			for (int i = 0; i < colNames.Count; i++)
			{
				colName = colNames[i];
				ConvertValuesToPosix(colName, decimalSeparator);
			}
		}

		/// <summary>
		/// Any count of one or more is accepted, but only the first two arguments are read; the
		/// text meaning true defaults to "true".
		/// </summary>
		protected void ExecuteConvertToBooleanInstruction(AlfaDataSetInstruction anInstr)
		{
			if (anInstr.Args.Count < 1)
			{
				throw new AlfaCoreException(string.Format(Tr.Translate("Invalid number of arguments in instruction {0}."), anInstr.Expression));
			}

			string trueValue = "true";
			if (anInstr.Args.Count > 1)
			{
				trueValue = anInstr.Args[1];
			}

			string colName = DecodeColumnNames(anInstr.Args[0]);
			var colNames = new AlfaStrArray(colName);
			for (int i = 0; i < colNames.Count; i++)
			{
				colName = colNames[i];
				ConvertValuesToBoolean(colName, trueValue);
			}
		}

		/// <summary>
		/// Arguments are column, true text, false text and an optional null text that defaults to
		/// an empty string.
		/// </summary>
		protected void ExecuteConvertBooleanToStringInstruction(AlfaDataSetInstruction anInstr)
		{
			if (anInstr.Args.Count < 3 || anInstr.Args.Count > 4)
			{
				throw new AlfaCoreException(string.Format(Tr.Translate("Invalid number of arguments in instruction {0}."), anInstr.Expression));
			}

			string trueValue = anInstr.Args[1];
			string falseValue = anInstr.Args[2];
			string nullValue = "";
			if (anInstr.Args.Count > 3)
			{
				nullValue = anInstr.Args[3];
			}

			string colName = DecodeColumnNames(anInstr.Args[0]);
			ConvertBooleanValuesToString(colName, trueValue, falseValue, nullValue);
		}

		#endregion

		/// <summary>
		/// Without display info the instruction is ignored. The show name goes through
		/// Tr.TranslateMM, and a column info is created when the column has none yet.
		/// </summary>
		protected void ExecuteSetColumnShowNameInstruction(AlfaDataSetInstruction anInstr)
		{
			if (dsInfo == null)
			{
				return;
			}

			if (anInstr.Args.Count != 2)
			{
				throw new AlfaCoreException(string.Format(Tr.Translate("Invalid number of arguments in instruction {0}."), anInstr.Expression));
			}

			string colName = DecodeColumnNames(anInstr.Args[0]);
			int colIndex = GetColIndex(colName);
			if (colIndex == -1)
			{
				throw new AlfaCoreException(string.Format(Tr.Translate("Invalid column name in instruction {0}."), anInstr.Expression));
			}
			AlfaDataSetColInfo colInfo = dsInfo.FindColumnByIndex(colIndex);
			if (colInfo != null)
			{
				colInfo.ShowName = Tr.TranslateMM(anInstr.Args[1]);
			}
			else
			{
				this.dsInfo.CreateColInfo(Tr.TranslateMM(anInstr.Args[1]), colIndex);
			}
		}

		/// <summary>
		/// Works on per-culture columns named base + "_" + culture, for each culture in
		/// MultiCultureManager.DataCultures. It does nothing without a model source or without data
		/// cultures. With the invariant data culture every translation column is dropped and the
		/// base column is kept as is. Otherwise the column of the current data culture is first
		/// merged into the base column, then all translation columns are dropped.
		/// </summary>
		protected void ExecuteSetTranslatedValue(AlfaDataSetInstruction anInstr)
		{
			if (ms == null)
			{
				return;
			}

			if (ms.MultiCultureManager.DataCultures.Count < 1)
			{
				return;
			}


			if (anInstr.Args.Count != 1)
			{
				throw new AlfaCoreException(string.Format(
																						Tr.Translate("Invalid number of arguments in instruction {0}."),
																						anInstr.Expression));
			}
			AlfaStrArray colNames = new AlfaStrArray(DecodeColumnNames(anInstr.Args[0]));
			// An empty column list is rejected rather than treated as nothing to do.
			if (colNames.Count == 0)
			{
				throw new AlfaCoreException(
					string.Format(Tr.Translate("Invalid column name(s) in instruction {0}."), anInstr.Expression));
			}

			for (int i = 0; i < colNames.Count; i++)
			{
				int index = GetColIndex(colNames[i]);
				if (index == -1)
				{
					throw new AlfaCoreException(string.Format(Tr.Translate("Invalid column name {0} in instruction {1}."), colNames[i], anInstr.Expression));
				}

				if (ms.DataCulture == System.Globalization.CultureInfo.InvariantCulture.LCID)
				{
					for (int j = 0; j < ms.MultiCultureManager.DataCultures.Count; j++)
					{
						var valueColName = colNames[i] + "_" + ms.MultiCultureManager.DataCultures[j];
						var valueColIndex = GetColIndex(valueColName);
						if (valueColIndex != -1)
						{
							// remove this column
							RemoveColumn(valueColIndex);
						}
					}
				}
				else
				{
					for (int j = 0; j < ms.MultiCultureManager.DataCultures.Count; j++)
					{
						var valueColName = colNames[i] + "_" + ms.MultiCultureManager.DataCultures[j];
						var valueColIndex = GetColIndex(valueColName);
						// Cultures without a matching column are skipped, so a dataset may carry
						// translations for only some cultures.
						if (valueColIndex == -1)
						{
							continue;
						}
						if (ms.MultiCultureManager.DataCultures[j] == ms.DataCulture)
						{
							// use the translation and store into the original value column, remove the translation column.
							JoinTranslation(index, valueColIndex);
						}
						// Runs for every found translation column, merged or not, so only the base
						// column remains afterwards. The index is looked up again by name on each
						// pass, after earlier removals.
						RemoveColumn(valueColIndex);
					}
				}
			}
		}
	}
}
