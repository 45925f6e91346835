/*
 * Runs the data-set instructions that translate, decrypt, total, tile and link column values, plus
 * the helpers those instructions call. Each Execute method checks the instruction's arguments,
 * resolves comma-separated column names with GetColIndex and throws AlfaCoreException on a bad
 * name. It then hands each column to a per-column method, which loops over rows and delegates to
 * the matching AlfaDataSetRow method. Columns are handled in list order, so a bad name late in a
 * list throws after the earlier columns have already been changed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using QuanoLix;
using QuanoLix.Utilities;

namespace AlfaCore;

public partial class AlfaDataSet : IDisposable
{
	public void JoinTranslation(int aColIndex1, int aColIndex2)
	{
		// Only top-level rows (Level 0) are visited, and each row handles the two columns itself.
		for (int i = 0; i < Count; i++)
		{
			AlfaDataSetRow row = rows[i];
			if (row.Level == 0)
			{
				row.JoinTranslation(aColIndex1, aColIndex2);
			}
		}
	}

	protected void ExecuteTranslateLifecycle(AlfaDataSetInstruction anInstr)
	{
		if (anInstr.Args.Count != 1)
		{
			throw new AlfaCoreException(string.Format(Tr.Translate("Invalid number of arguments in instruction {0}."), anInstr.Expression));
		}
		AlfaStrArray columnNames = new AlfaStrArray(DecodeColumnNames(anInstr.Args[0]), ',');
		if (columnNames.Count == 0)
		{
			throw new AlfaCoreException(string.Format(Tr.Translate("Invalid column name(s) in instruction {0}."), anInstr.Expression));
		}
		// One Hashtable serves all the named columns and all rows, so whatever the row methods
		// store in it carries over from one column to the next.
		Hashtable aHash = new Hashtable();
		for (int i = 0; i < columnNames.Count; i++)
		{
			int colIndex = GetColIndex(columnNames[i]);
			if (colIndex == -1)
			{
				throw new AlfaCoreException(string.Format(Tr.Translate("Invalid column name {0} in instruction {1}."), columnNames[i], anInstr.Expression));
			}
			// The instruction takes exactly one argument, a comma-separated list of column names;
			// each resolved column is translated over every row before the next name is looked up.
			TranslateLifecycleValues(colIndex, aHash);
		}
	}

	protected void ExecuteTranslateIndicators(AlfaDataSetInstruction anInstr)
	{
		if (anInstr.Args.Count != 1)
		{
			throw new AlfaCoreException(string.Format(Tr.Translate("Invalid number of arguments in instruction {0}."), anInstr.Expression));
		}
		AlfaStrArray columnNames = new AlfaStrArray(DecodeColumnNames(anInstr.Args[0]), ',');
		if (columnNames.Count == 0)
		{
			throw new AlfaCoreException(string.Format(Tr.Translate("Invalid column name(s) in instruction {0}."), anInstr.Expression));
		}
		Hashtable aHash = new Hashtable();
		for (int i = 0; i < columnNames.Count; i++)
		{
			int colIndex = GetColIndex(columnNames[i]);
			if (colIndex == -1)
			{
				throw new AlfaCoreException(string.Format(Tr.Translate("Invalid column name {0} in instruction {1}."), columnNames[i], anInstr.Expression));
			}
			TranslateIndicatorValues(colIndex, aHash);
		}
	}

	protected void ExecuteTranslateColumnContent(AlfaDataSetInstruction anInstr)
	{
		// The first argument names the columns and the second holds the values list passed to each
		// row; both are decoded with DecodeColumnNames and split on commas.
		if (anInstr.Args.Count != 2)
		{
			throw new AlfaCoreException(string.Format(Tr.Translate("Invalid number of arguments in instruction {0}."), anInstr.Expression));
		}
		AlfaStrArray columnNames = new AlfaStrArray(DecodeColumnNames(anInstr.Args[0]), ',');
		AlfaStrArray values = new AlfaStrArray(DecodeColumnNames(anInstr.Args[1]), ',');
		if (columnNames.Count == 0)
		{
			throw new AlfaCoreException(string.Format(Tr.Translate("Invalid column name(s) in instruction {0}."), anInstr.Expression));
		}
		// An empty values list ends the instruction quietly, before any column name is resolved,
		// so unknown names go unreported in that case.
		if (values.Count == 0)
		{
			return;
		}
		Hashtable aHash = new Hashtable();
		for (int i = 0; i < columnNames.Count; i++)
		{
			string columnName = columnNames[i];
			int colIndex = GetColIndex(columnName);
			if (colIndex == -1)
			{
				throw new AlfaCoreException(string.Format(Tr.Translate("Invalid column name {0} in instruction {1}."), columnName, anInstr.Expression));
			}
			TranslateColumnContents(colIndex, values, aHash);
		}
	}

	protected void ExecuteTranslateEnums(AlfaDataSetInstruction anInstr)
	{
		if (anInstr.Args.Count != 1)
		{
			throw new AlfaCoreException(string.Format(Tr.Translate("Invalid number of arguments in instruction {0}."), anInstr.Expression));
		}
		AlfaStrArray columnNames = new AlfaStrArray(DecodeColumnNames(anInstr.Args[0]), ',');
		if (columnNames.Count == 0)
		{
			throw new AlfaCoreException(string.Format(Tr.Translate("Invalid column name(s) in instruction {0}."), anInstr.Expression));
		}
		Hashtable translations = new Hashtable();
		for (int i = 0; i < columnNames.Count; i++)
		{
			string columnName = columnNames[i];
			int colIndex = GetColIndex(columnName);
			if (colIndex == -1)
			{
				throw new AlfaCoreException(string.Format(Tr.Translate("Invalid column name {0} in instruction {1}."), columnName, anInstr.Expression));
			}
			TranslateEnumValues(colIndex, translations);
			// Each translated column is also recorded in Info.TranslatedEnumColumns through
			// Adjoin.
			Info.TranslatedEnumColumns.Adjoin(columnName);
		}
	}

	protected void ProcessIntegerEnums(AlfaDataSetInstruction anInstr)
	{
		if (anInstr.Args.Count < 0)
		{
			throw new AlfaCoreException(string.Format(Tr.Translate("Invalid number of arguments in instruction {0}."), anInstr.Expression));
		}
		// Each argument is a "column,enumName" pair, giving a map from column name to enum name;
		// entries with a blank column name are skipped below.
		Dictionary<string, string> columnAndEnumDetails = GetColumnAndEnumDetails(anInstr.Args);
		if (!columnAndEnumDetails.Any())
		{
			return;
		}
		foreach (KeyValuePair<string, string> entry in columnAndEnumDetails)
		{
			if (string.IsNullOrWhiteSpace(entry.Key))
			{
				continue;
			}
			// A companion column named with the suffix "_EnumValue" is added before the source
			// column and the enum are checked, so it exists even when a pair is then skipped.
			AddColumn(entry.Key + "_EnumValue", AlfaValueType.Enum, false);
			AlfaEnum aEnum = ms.EnumManager.FindEnum(entry.Value);
			int colIndex = Columns.IndexOf(entry.Key);
			if (colIndex == -1 || aEnum == null)
			{
				continue;
			}
			foreach (AlfaDataSetRow row in rows)
			{
				AlfaValue value = GetValue(rows.IndexOf(row), entry.Key);
				string fallback = string.Empty;
				// The fallback caption is the raw value in invariant culture, except that an
				// Integer holding int.MinValue gives an empty string. Example: raw 3 with an enum
				// item whose native value is "3" and caption "Open" shows "Open"; with no such
				// item it shows "3".
				if (value.Type != AlfaValueType.Integer || (int)value.Datum != int.MinValue)
				{
					fallback = Convert.ToString(value.Datum, CultureInfo.InvariantCulture);
				}
				string enumCaption = aEnum.Items.FindByNative(Convert.ToString(value.Datum))?.Caption ?? fallback;
				// The raw value moves into the "_EnumValue" column, and the original column gets a
				// string value holding the caption, with TranslateMM supplying its translated
				// form.
				row.Values[GetColIndex(entry.Key + "_EnumValue")] = value;
				AlfaValue captionValue = AlfaValue.MakeValue(enumCaption);
				captionValue.TranslatedDatum = Tr.TranslateMM(enumCaption);
				row.Values[colIndex] = captionValue;
			}
		}
	}

	protected Dictionary<string, string> GetColumnAndEnumDetails(AlfaStrArray input)
	{
		Dictionary<string, string> details = new Dictionary<string, string>();
		foreach (string entry in input)
		{
			// Only the first two comma parts are used. An entry with no comma throws
			// IndexOutOfRangeException, and a repeated column name throws ArgumentException from
			// Dictionary.Add.
			string[] parts = entry.Split(',');
			details.Add(parts[0], parts[1]);
		}
		return details;
	}

	protected void ExecuteDecryptValues(AlfaDataSetInstruction anInstr)
	{
		// With no model source the instruction does nothing, and its arguments are not checked.
		if (ms == null)
		{
			return;
		}
		if (anInstr.Args.Count != 1)
		{
			throw new AlfaCoreException(string.Format(Tr.Translate("Invalid number of arguments in instruction {0}."), anInstr.Expression));
		}
		AlfaStrArray columnNames = new AlfaStrArray(DecodeColumnNames(anInstr.Args[0]), ',');
		if (columnNames.Count == 0)
		{
			throw new AlfaCoreException(string.Format(Tr.Translate("Invalid column name(s) in instruction {0}."), anInstr.Expression));
		}
		for (int i = 0; i < columnNames.Count; i++)
		{
			int colIndex = GetColIndex(columnNames[i]);
			if (colIndex == -1)
			{
				throw new AlfaCoreException(string.Format(Tr.Translate("Invalid column name {0} in instruction {1}."), columnNames[i], anInstr.Expression));
			}
			// Decryption is done by each top-level row for the given column index.
			for (int j = 0; j < Count; j++)
			{
				AlfaDataSetRow row = rows[j];
				if (row.Level == 0)
				{
					row.DecryptColumn(colIndex);
				}
			}
		}
	}

	public void TranslateIndicatorValues(int aColIndex)
	{
		new Hashtable();
	}

	public void TranslateLifecycleValues(int aColIndex, Hashtable aHash)
	{
		// The row-level methods below receive the caller's Hashtable unchanged; each visits rows 0
		// to Count-1 through the indexer.
		for (int i = 0; i < Count; i++)
		{
			this[i].TranslateLifecycle(aColIndex, aHash);
		}
	}

	public void TranslateColumnContents(int aColIndex, AlfaStrArray values, Hashtable aHash)
	{
		for (int i = 0; i < Count; i++)
		{
			this[i].TranslateColumnContent(aColIndex, values, aHash);
		}
	}

	public void TranslateIndicatorValues(int aColIndex, Hashtable aHash)
	{
		for (int i = 0; i < Count; i++)
		{
			this[i].TranslateIndicator(aColIndex, aHash);
		}
	}

	public void TranslateEnumValues(string aColNames)
	{
		Hashtable aHash = new Hashtable();
		AlfaStrArray columnNames = new AlfaStrArray(aColNames, ',');
		for (int i = 0; i < columnNames.Count; i++)
		{
			// Names are trimmed, and unknown names are skipped without an error, unlike in the
			// instruction-driven methods.
			int colIndex = GetColIndex(columnNames[i].Trim());
			if (colIndex != -1)
			{
				TranslateEnumValues(colIndex, aHash);
			}
		}
	}

	/// <summary>Translates the values of every column of that value type.</summary>
	public void TranslateEnumValues(AlfaValueType aType)
	{
		// A single Hashtable serves every column that matches the type.
		Hashtable aHash = new Hashtable();
		for (int i = 0; i < Columns.Count; i++)
		{
			if (GetColumnType(i) == aType)
				TranslateEnumValues(i, aHash);
		}
	}

	public void TranslateEnumValues(int aColIndex)
	{
		Hashtable aHash = new Hashtable();
		TranslateEnumValues(aColIndex, aHash);
	}

	public void TranslateEnumValues(int aColIndex, Hashtable aHash)
	{
		for (int i = 0; i < Count; i++)
		{
			this[i].TranslateEnum(aColIndex, aHash);
		}
	}

	public void TranslateGenericAttributeGroup(string aColName)
	{
		// An unknown column name does nothing. Otherwise a map from property-group name to
		// translated caption is built, using the group's Name when its Caption is empty, and each
		// row looks up its value in that map.
		int colIndex = GetColIndex(aColName);
		if (colIndex != -1)
		{
			Hashtable captions = new Hashtable();
			for (int i = 0; i < ms.ClassModelManager.PropertyGroups.Count; i++)
			{
				AlfaPropertyGroup group = ms.ClassModelManager.PropertyGroups[i];
				captions[group.Name] = Tr.TranslateMM(string.IsNullOrEmpty(group.Caption) ? group.Name : group.Caption);
			}
			TranslateGenericAttributeGroup(colIndex, captions);
		}
	}

	public void TranslateGenericAttributeGroup(int aColIndex, Hashtable aHash)
	{
		for (int i = 0; i < Count; i++)
		{
			this[i].TranslateGenericAttributeGroup(aColIndex, aHash);
		}
	}

	public void TranslateStereotype(AlfaModelSource aMS, string aRefCol, string aStereotypeCol)
	{
		Hashtable aHash = new Hashtable();
		// Only a missing stereotype column stops the method; a missing reference column passes -1
		// on to every row.
		int refColIndex = GetColIndex(aRefCol);
		int stereotypeColIndex = GetColIndex(aStereotypeCol);
		if (stereotypeColIndex == -1)
		{
			return;
		}
		for (int i = 0; i < Count; i++)
		{
			this[i].TranslateStereotype(aMS, refColIndex, stereotypeColIndex, aHash);
		}
	}

	public void TranslatePlatformStrings(string aColName)
	{
		int colIndex = GetColIndex(aColName);
		if (colIndex < 0)
		{
			return;
		}
		for (int i = 0; i < Count; i++)
		{
			// The cast expects the column to hold AlfaStrValue objects and throws
			// InvalidCastException otherwise. Undefined values are left as they are; defined ones
			// keep Datum and get a platform translation in TranslatedDatum.
			AlfaStrValue strValue = (AlfaStrValue)this[i][colIndex];
			if (strValue.Defined())
			{
				strValue.TranslatedDatum = Tr.Translate(strValue.Datum);
			}
		}
	}

	public void TranslateMMStrings(string aColName)
	{
		int colIndex = GetColIndex(aColName);
		if (colIndex < 0)
		{
			return;
		}
		for (int i = 0; i < Count; i++)
		{
			// Same as TranslatePlatformStrings, except that TranslatedDatum comes from
			// Tr.TranslateMM rather than Tr.Translate.
			AlfaStrValue strValue = (AlfaStrValue)this[i][colIndex];
			if (strValue.Defined())
			{
				strValue.TranslatedDatum = Tr.TranslateMM(strValue.Datum);
			}
		}
	}

	protected void ExecuteCreateColumnSumInstruction(AlfaDataSetInstruction anInstr)
	{
		// Without data-set info the instruction is skipped silently.
		if (dsInfo == null)
		{
			return;
		}
		if (anInstr.Args.Count < 1)
		{
			throw new AlfaCoreException(string.Format(Tr.Translate("Invalid number of arguments in instruction {0}."), anInstr.Expression));
		}
		string numCol = DecodeColumnNames(anInstr.Args[0]);
		AlfaStrArray columnNames = new AlfaStrArray(numCol, ',');
		// CreateColumnSum runs once for each listed column and adds a new sum row each time, so
		// two columns give two sum rows. The caption column and caption come from arguments two
		// and three and are the same for every listed column.
		for (int i = 0; i < columnNames.Count; i++)
		{
			numCol = columnNames[i];
			if (GetColIndex(numCol) == -1)
			{
				throw new AlfaCoreException(string.Format(Tr.Translate("Invalid column name in instruction {0}."), anInstr.Expression));
			}
			string capCol = string.Empty;
			if (anInstr.Args.Count > 1)
			{
				capCol = DecodeColumnNames(anInstr.Args[1]);
				if (GetColIndex(capCol) == -1)
				{
					throw new AlfaCoreException(string.Format(Tr.Translate("Invalid column name in instruction {0}."), anInstr.Expression));
				}
			}
			string sumCaption = string.Empty;
			if (anInstr.Args.Count > 2)
			{
				sumCaption = Tr.TranslateMM(anInstr.Args[2]);
			}
			CreateColumnSum(numCol, capCol, sumCaption);
		}
	}

	protected void ExecuteCreateRowSumInstruction(AlfaDataSetInstruction anInstr)
	{
		if (dsInfo == null)
		{
			return;
		}
		if (anInstr.Args.Count < 2)
		{
			throw new AlfaCoreException(string.Format(Tr.Translate("Invalid number of arguments in instruction {0}."), anInstr.Expression));
		}
		// Both arguments are decoded here, and CreateRowSum does the validation: it needs at least
		// two source columns and an existing sum column.
		string aCols = DecodeColumnNames(anInstr.Args[0]);
		string aSumCol = DecodeColumnNames(anInstr.Args[1]);
		CreateRowSum(aCols, aSumCol);
	}

	protected void ExecuteNtileWeightedInstruction(AlfaDataSetInstruction anInstr)
	{
		if (dsInfo == null)
		{
			return;
		}
		if (anInstr.Args.Count < 3)
		{
			throw new AlfaCoreException(string.Format(Tr.Translate("Invalid number of arguments in instruction {0}."), anInstr.Expression));
		}
		string aFromCol = DecodeColumnNames(anInstr.Args[0]);
		string aToCol = DecodeColumnNames(anInstr.Args[1]);
		string tileArg = anInstr.Args[2];
		int tileCount = 1;
		int toColIndex;
		try
		{
			// A parse failure is only logged, so tileCount stays 1 and the check below throws. "5"
			// goes through, while "abc" or "1" is rejected.
			tileCount = int.Parse(tileArg);
		}
		catch (Exception ex)
		{
			LogHelper.WriteDebug(LogSubjects.General, ex.Message, ex, false);
		}
		if (tileCount <= 1)
		{
			throw new AlfaCoreException(string.Format(Tr.Translate("The third argument in the instruction {0} is not valid. You must enter an integer between 2 and N."), anInstr.Expression));
		}
		int fromColIndex = GetColIndex(aFromCol);
		toColIndex = GetColIndex(aToCol);
		if (fromColIndex == -1 || toColIndex == -1)
		{
			throw new AlfaCoreException(string.Format(Tr.Translate("Invalid column names in instruction {0}. Integer between 2 and N is expected"), anInstr.Expression));
		}
		CreateNtileWeighted(aFromCol, aToCol, tileCount);
	}

	protected void ExecuteSetDynamicWebLinkInstruction(AlfaDataSetInstruction anInstr)
	{
		if (dsInfo == null)
		{
			return;
		}
		if (anInstr.Args.Count < 6)
		{
			throw new AlfaCoreException(string.Format(Tr.Translate("Invalid number of arguments in instruction {0}."), anInstr.Expression));
		}
		AlfaStrArray args = anInstr.Args;
		// The arguments are, in order: object-reference column, web view column, web link column,
		// button caption column, operation caption column, and a comma list of category columns.
		// These names are resolved with columns.IndexOf, not GetColIndex.
		int objRefIndex = columns.IndexOf(DecodeColumnNames(args[0]));
		if (objRefIndex < 0)
		{
			throw new AlfaCoreException(Tr.Translate($"Invalid object reference column in instruction {anInstr.Expression}. {anInstr.Expression}."));
		}
		int wepViewIndex = columns.IndexOf(DecodeColumnNames(args[1]));
		if (wepViewIndex < 0)
		{
			throw new AlfaCoreException(Tr.Translate("Invalid Web View column in instruction " + anInstr.Expression + "."));
		}
		int linkIndex = columns.IndexOf(DecodeColumnNames(args[2]));
		if (linkIndex < 0)
		{
			throw new AlfaCoreException(Tr.Translate("Invalid Web Link column in instruction " + anInstr.Expression + "."));
		}
		int buttonIndex = columns.IndexOf(DecodeColumnNames(args[3]));
		if (buttonIndex < 0)
		{
			throw new AlfaCoreException(Tr.Translate("Invalid button caption column in instruction " + anInstr.Expression + "."));
		}
		int operationIndex = columns.IndexOf(DecodeColumnNames(args[4]));
		if (operationIndex < 0)
		{
			throw new AlfaCoreException(Tr.Translate("Invalid operation caption column in instruction " + anInstr.Expression + "."));
		}
		// The category list is reversed and unknown names are dropped; an error is raised only
		// when none of the names resolve.
		int[] categoryIndexes = (from colIndex in (from colName in DecodeColumnNames(args[5]).Split(',').AsEnumerable().Reverse()
				select columns.IndexOf(colName))
			where colIndex >= 0
			select colIndex).ToArray();
		if (categoryIndexes.Length == 0)
		{
			throw new AlfaCoreException(Tr.Translate("Invalid category column in instruction " + anInstr.Expression + "."));
		}
		foreach (AlfaDataSetRow row in TraverseAllRows())
		{
			// The first pass collects each row's defined, non-empty category strings into
			// row._categories, creating the list when needed and adding no duplicates. The order
			// follows the reversed column list.
			string[] categories = categoryIndexes.Select((int colIndex) => new { colIndex, v = row.Values[colIndex] })
				.Where(a => a.v.Defined())
				.Select(a => a.v.ToString())
				.Where((string s) => s.HasContent())
				.ToArray();
			if (categories.Any())
			{
				List<string> rowCatList = row._categories ?? (row._categories = new List<string>());
				foreach (string category in categories.Where((string c) => !rowCatList.Contains(c)))
				{
					rowCatList.Add(category);
				}
			}
		}
		foreach (AlfaDataSetRow row in TraverseAllRows())
		{
			string webViewName = row.GetString(wepViewIndex);
			string webLinkName = row.GetString(linkIndex);
			AlfaReference reference = row.GetReference(objRefIndex);
			// The second pass adds a dynamic web link only when the row has a non-empty reference
			// and both a web view name and a web link name; WebViewManager resolves the definition
			// from the referenced object's class and stereotype names.
			if (!AlfaReference.Empty.Equals(reference) && !webViewName.IsEmptyOrNull() && !webLinkName.IsEmptyOrNull())
			{
				AlfaContext context = ms.Context;
				string className = context.GetClassName(reference);
				string classAndStereotypeName = context.GetClassAndStereotypeName(reference);
				WebLinkDef webLinkDef = WebViewManager.GetWebLinkDef(context, className, classAndStereotypeName, webViewName, webLinkName);
				(row.DynamicWebLinks ?? (row.DynamicWebLinks = new List<AlfaDataSetRowDynamicWebLink>())).Add(new AlfaDataSetRowDynamicWebLink
				{
					LinkDef = webLinkDef,
					ButtonCaption = row.GetString(buttonIndex, autoCorrectRefValue: true),
					OperationCaption = row.GetString(operationIndex, autoCorrectRefValue: true),
					WebViewName = webViewName,
					ObjRef = reference
				});
			}
		}
	}

	public void CreateNtileWeighted(string aFromCol, string aToCol, int aTile)
	{
		int colIndex = GetColIndex(aFromCol);
		int colIndex2 = GetColIndex(aToCol);
		if (aTile <= 1 || colIndex == -1 || colIndex2 == -1)
		{
			throw new AlfaCoreException(Tr.Translate("Invalid arguments for CreateNtileWeighted instruction"));
		}
		// Both the source and the target column must be Integer or Real.
		if (valueTypes[colIndex] != AlfaValueType.Integer && valueTypes[colIndex] != AlfaValueType.Real)
		{
			throw new AlfaCoreException(Tr.Translate("Invalid arguments for CreateNtileWeighted instruction. Integer/Real column is expected"));
		}
		if (valueTypes[colIndex2] != AlfaValueType.Integer && valueTypes[colIndex2] != AlfaValueType.Real)
		{
			throw new AlfaCoreException(Tr.Translate("Invalid arguments for CreateNtileWeighted instruction. Integer/Real column is expected"));
		}
		// Rows are expanded before the two passes, which each read this[i] up to Count;
		// double.MinValue from GetReal marks a missing value, which is skipped.
		ExpandAllRows();
		double maxValue = 0.0;
		for (int i = 0; i < Count; i++)
		{
			double real = this[i].GetReal(colIndex);
			if (real != double.MinValue)
			{
				maxValue = Math.Max(maxValue, real);
			}
		}
		// maxValue starts at 0.0 rather than the first value, so the tile size is always measured
		// from zero up to the largest value. If every value is zero or negative, tileSize is 0 and
		// no tiles are assigned.
		double tileSize = maxValue / (double)aTile;
		for (int j = 0; j < Count; j++)
		{
			double value = this[j].GetReal(colIndex);
			if (value != double.MinValue && tileSize > 0.0)
			{
				// Example: maxValue 100 and aTile 4 give tileSize 25, so value 30 gets ceil(1.2) =
				// 2, value 100 gets 4 and value 0 gets 0. Negative values get tile 0 or lower.
				int tile = (int)Math.Ceiling(value / tileSize);
				this[j][colIndex2].Set(tile);
			}
		}
	}

	public void CreateColumnSum(string aNumCol, string aCapCol, string aCaption)
	{
		int colIndex = GetColIndex(aNumCol);
		if (colIndex == -1)
		{
			throw new AlfaCoreException(string.Format(Tr.Translate("Invalid column name: {0}."), aNumCol));
		}
		double sum = 0.0;
		// The total adds GetColumnSum from each top-level row only.
		for (int i = 0; i < Count; i++)
		{
			if (this[i].Level == 0)
			{
				sum += this[i].GetColumnSum(colIndex);
			}
		}
		// The total goes into a freshly appended empty row. Row IDs are regenerated before
		// Info.SumRow is set from calculatedTotalRowsNumber minus one.
		AlfaDataSetRow sumRow = AddEmptyRow();
		sumRow[colIndex].Set(sum);
		GenerateRowID();
		Info.SumRow = calculatedTotalRowsNumber - 1;
		// The caption is written only when both a caption column and a caption text are given, and
		// an unknown caption column is ignored here.
		if (!string.IsNullOrEmpty(aCapCol) && !string.IsNullOrEmpty(aCaption))
		{
			int capColIndex = GetColIndex(aCapCol);
			if (capColIndex != -1)
			{
				sumRow[capColIndex].Set(aCaption);
			}
		}
	}

	public void CreateRowSum(string aCols, string aSumCol)
	{
		int sumColIndex = GetColIndex(aSumCol);
		if (sumColIndex == -1)
		{
			throw new AlfaCoreException(string.Format(Tr.Translate("Invalid column name: {0}."), aSumCol));
		}
		AlfaStrArray columnNames = new AlfaStrArray(aCols, ',');
		if (columnNames.Count < 2)
		{
			throw new AlfaCoreException(Tr.Translate("Invalid number of columns."));
		}
		AlfaIntArray colIndexes = new AlfaIntArray(columnNames.Count);
		// All source columns are resolved before anything is written, so a bad name leaves the
		// data unchanged.
		for (int i = 0; i < columnNames.Count; i++)
		{
			int sourceColIndex = GetColIndex(columnNames[i]);
			if (sourceColIndex == -1)
			{
				throw new AlfaCoreException(string.Format(Tr.Translate("Invalid column name: {0}."), columnNames[i]));
			}
			colIndexes.Add(sourceColIndex);
		}
		// The sum column index is recorded in dsInfo, and each top-level row then fills it from
		// the listed columns.
		dsInfo.SumCol = sumColIndex;
		for (int j = 0; j < Count; j++)
		{
			if (this[j].Level == 0)
			{
				this[j].CreateRowSum(colIndexes, sumColIndex);
			}
		}
	}

	protected void SetDefaultColumnDateSubType()
	{
		try
		{
			// Every DateTime column not yet listed in formattedColumns defaults to the Date
			// sub-type. Any exception is logged and swallowed.
			if (valueTypes == null)
			{
				return;
			}
			for (int i = 0; i < columns.Count; i++)
			{
				string columnName = columns[i];
				if (!formattedColumns.Contains(columnName) && valueTypes[i] == AlfaValueType.DateTime)
				{
					SetColDateSubType(columnName, AlfaValueType.Date);
				}
			}
		}
		catch (Exception ex)
		{
			LogHelper.WriteDebug(LogSubjects.General, ex.Message, ex, false);
		}
	}

	protected void SetColumnDateSubType(AlfaDataSetInstruction anInstr)
	{
		if (anInstr.Args.Count != 2)
		{
			throw new AlfaCoreException(string.Format(Tr.Translate("Invalid number of arguments in instruction {0}."), anInstr.Expression));
		}
		string columnName = DecodeColumnNames(anInstr.Args[0]);
		string argument = anInstr.Args[1];
		AlfaStrArray columnNames = new AlfaStrArray(columnName, ',');
		for (int i = 0; i < columnNames.Count; i++)
		{
			columnName = columnNames[i];
			int colIndex = GetColIndex(columnName);
			if (colIndex == -1)
			{
				throw new AlfaCoreException(string.Format(Tr.Translate("Invalid column name in instruction {0}."), anInstr.Expression));
			}
			if (valueTypes[colIndex] != AlfaValueType.Date && valueTypes[colIndex] != AlfaValueType.DateTime)
			{
				throw new AlfaCoreException(string.Format(Tr.Translate("Invalid column type in instruction {0}."), anInstr.Expression));
			}
			// The sub-type must be exactly "Date", "DateTime" or "POSIX"; the ordinal-style
			// comparison is case-sensitive, so "date" is rejected.
			if (!argument.Equals("Date", StringComparison.InvariantCulture) && !argument.Equals("DateTime", StringComparison.InvariantCulture) && !argument.Equals("POSIX", StringComparison.InvariantCulture))
			{
				throw new AlfaCoreException(string.Format(Tr.Translate("Invalid date sub-type in instruction {0}."), anInstr.Expression));
			}
			if (argument.Equals("Date", StringComparison.InvariantCulture))
			{
				SetColDateSubType(columnName, AlfaValueType.Date);
			}
			if (argument.Equals("DateTime", StringComparison.InvariantCulture))
			{
				SetColDateSubType(columnName, AlfaValueType.DateTime);
			}
			if (argument.Equals("POSIX", StringComparison.InvariantCulture))
			{
				SetColDateSubType(columnName, AlfaValueType.POSIX);
				for (int j = 0; j < Rows.Count; j++)
				{
					AlfaValue value = GetValue(j, columnName);
					if (value == null || !value.Defined())
					{
						continue;
					}
					if (value.Type == AlfaValueType.Date || value.Type == AlfaValueType.DateTime)
					{
						try
						{
							// POSIX stores whole seconds since 1970-01-01 as a string; a value one
							// day after that gives "86400". A result outside the int range makes
							// the checked cast throw, and the catch keeps Datum.ToString()
							// instead.
							int seconds = checked((int)((DateTime)value.Datum).Subtract(new DateTime(1970, 1, 1)).TotalSeconds);
							AlfaValue converted = new AlfaStrValue(seconds.ToString());
							rows[j][colIndex] = converted;
							continue;
						}
						catch (Exception)
						{
							AlfaValue converted = new AlfaStrValue(value.Datum.ToString());
							rows[j][colIndex] = converted;
							continue;
						}
					}
				}
			}
			// Adding the column to formattedColumns keeps SetDefaultColumnDateSubType from later
			// resetting it to Date.
			formattedColumns.Add(columnName);
		}
	}

	protected void RemoveEmptyRows()
	{
		// Rows are collapsed first, and the loop runs backward so RemoveAt does not shift rows
		// still to be visited.
		CollapseAllRows();
		for (int i = Count - 1; i >= 0; i--)
		{
			if (this[i].Reference.IsEmpty)
			{
				rows.RemoveAt(i);
				continue;
			}
			// Rows with a reference are kept, and their child rows are cleaned the same way. A row
			// left with no children is marked as having none and collapsed.
			this[i].RemoveEmptyRows();
			if (this[i].Rows == null || this[i].Rows.Count == 0)
			{
				this[i].HasChildren = false;
				this[i].IsExpanded = false;
			}
		}
	}
}
