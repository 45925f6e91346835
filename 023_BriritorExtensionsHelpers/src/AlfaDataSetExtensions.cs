/*
 * Static helpers that build, read and search AlfaDataSet objects. Most builders make a single
 * "Name" column, optionally start with a blank row, and fill one row per enum item, string,
 * reference, report, stereotype or bool label; translated display text goes into the value's
 * TranslatedDatum or an AlfaStrValue. Readers go the other way: they pull typed column values back
 * out, map native values to translated ones and back, or return the selected row's text. Tree
 * helpers walk nested child rows recursively to find a row, stamp references on rows or measure
 * the deepest Level. A few helpers query the context for class data, either by SQL or from the
 * active memory transaction.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using QuanoLix;
using AlfaCore;

namespace Briritor.Extensions.Helpers
{
	/*
	 * AlfaDataSet extension methods, e.g like System.Data.DataSet has in .Net
	 */
	public static class AlfaDataSetExtensions
	{
		/// <summary>
		/// Resolves the column index once, then walks rows 0..Count-1. Values that are not
		/// Defined() are skipped, so the result can be shorter than the row count. Each kept Datum
		/// is cast to T, and the cast throws if the stored object is not a T.
		/// </summary>
		public static List<T> ColumnValues<T>(this AlfaDataSet ds, string columnName)
		{
			List<T> values = new List<T>();

			int idx = ds.GetColIndex(columnName);

			for (int i = 0; i < ds.Count; i++)
			{
				var value = ds.Rows[i].Values[idx];
				if (value.Defined())
				{
					values.Add((T)value.Datum);
				}
			}

			return values;
		}

		/// <summary>
		/// Stores each item's native value as the datum and uses the caption, or the native value
		/// if there is no caption, passed through ExtensionsTr.Tr as the display text. bSort is
		/// passed to AddColumn and also triggers Sort().
		/// </summary>
		public static AlfaDataSet CreateEnumDataSet(this AlfaEnum anEnum, bool bSort, bool bEmptyLine)
		{
			AlfaDataSet ds = new AlfaDataSet();
			ds.AddColumn("Name", AlfaValueType.String, bSort);

			// Records whether the enum already has an item with native value "", so a second blank
			// row is not inserted.
			bool gotEmptyLine = false;

			for (int i = 0; i < anEnum.Items.Count; i++)
			{
				AlfaEnumItem item = anEnum.Items[i];
				AlfaDataSetRow row = ds.AddEmptyRow();
				row[0].Set(item.NativeValue);

				// The item with an empty native value gets no TranslatedDatum.
				if (item.NativeValue == "")
				{
					gotEmptyLine = true;
				} else if (!String.IsNullOrEmpty(item.Caption))	// if caption:for user is there use it
				{					
					row[0].TranslatedDatum = ExtensionsTr.Tr(item.Caption);
				} else
				{
					row[0].TranslatedDatum = ExtensionsTr.Tr(item.NativeValue);
				}
			}

			if (bSort)
			{
				ds.Sort();
			}

			// Inserting after sorting keeps the blank row at index 0. Example: items "B", "" with
			// bEmptyLine=true gives two rows and no extra one.
			if (bEmptyLine && !gotEmptyLine)
			{
				ds.InsertRow(0);
			}
			return ds;
		}

		/// <summary>
		/// Throws if no enum has this name. The display text is the caption, or the native value if
		/// there is no caption, translated for the given culture. A blank or whitespace translation
		/// falls back to the untranslated display text. Unlike the AlfaEnum overload, the "" item
		/// is translated too.
		/// </summary>
		public static AlfaDataSet CreateTranslatedEnumDataSet(this IAlfaContext aCntx, string anEnumName, int culture, bool bSort, bool bEmptyLine)
        {
			var anEnum = aCntx.ModelSource.EnumManager.FindEnum(anEnumName);
			if (anEnum == null)
				throw new Exception(Tr.Translate("The enum does not exist: ") + anEnumName);
			AlfaDataSet ds = new AlfaDataSet();
			ds.AddColumn("Name", AlfaValueType.String, bSort);

			bool gotEmptyLine = false;

			for (int i = 0; i < anEnum.Items.Count; i++)
			{
				AlfaEnumItem item = anEnum.Items[i];
				AlfaDataSetRow row = ds.AddEmptyRow();
				string displayName = item.NativeValue;
				if (!String.IsNullOrEmpty(item.Caption))         // if caption:for user is there use it
				{
					displayName = item.Caption;
				}

				string translatedVal = Tr.TranslateMM(displayName, culture);
				if (string.IsNullOrWhiteSpace(translatedVal))
                {
					translatedVal = displayName;
                }
				// Set returns the value object, so TranslatedDatum is written on the same cell.
				row[0].Set(item.NativeValue).TranslatedDatum = translatedVal;

				if (item.NativeValue == "")
				{
					gotEmptyLine = true;
				}
			}

			if (bSort)
			{
				ds.SortByColumn("Name");
			}

			if (bEmptyLine && !gotEmptyLine)
			{
				ds.InsertRow(0);
			}
			return ds;
		}

		/// <summary>
		/// Linear scan of column 0 comparing untranslated strings with string.Equals, which is
		/// case-sensitive. Returns the translated text of the first match, or null if nothing
		/// matches.
		/// </summary>
		public static string GetTranslatedValue(this AlfaDataSet ds, string nativeValue)
		{
			foreach(AlfaDataSetRow row in ds.Rows)			
				if (row.GetString(0, false).Equals(nativeValue))
					return row.GetString(0, true);

			return null;
		}

		/// <summary>
		/// Mirror of GetTranslatedValue: matches on translated text and returns the native string
		/// of the first hit, or null.
		/// </summary>
		public static string GetNativeValue(this AlfaDataSet ds, string trValue)
		{
			foreach (AlfaDataSetRow row in ds.Rows)
				if (row.GetString(0, true).Equals(trValue))
					return row.GetString(0, false);

			return null;
		}

		/// <summary>
		/// Enum names from EnumExtensions.GetEnumValues are handed to the context's
		/// CreateStringDataSet along with the sort and blank-row flags.
		/// </summary>
		public static AlfaDataSet CreateEnumDataSet(IAlfaContext aCntx, Enum anEnum, bool bSort, bool bEmptyLine)
		{
			string[] values = EnumExtensions.GetEnumValues(anEnum);
			return aCntx.CreateStringDataSet(values, bSort, bEmptyLine, false);
		}

		/// <summary>
		/// Builds the set through GetStringDataSet(string[], bEmptyLine), so rows follow the order
		/// GetEnumValues returns.
		/// </summary>
		public static AlfaDataSet CreateEnumDataSet(this Enum anEnum, bool bSort, bool bEmptyLine)
		{
			string[] values = EnumExtensions.GetEnumValues(anEnum);
			return GetStringDataSet(values, bEmptyLine);
		}

		/// <summary>
		/// MapEnumToDictionary gives integer keys mapped to names. Each key's text goes into one
		/// array and its name into a parallel array at the same position, and both arrays are
		/// passed to CreateStringDataSet.
		/// </summary>
		public static AlfaDataSet CreateIntegerEnumDataSet(this IAlfaContext aCntx, Enum anEnum, bool bSort, bool bEmptyLine)
		{
			var values = anEnum.MapEnumToDictionary();
			AlfaStrArray keys = new AlfaStrArray();
			AlfaStrArray noUisedValues = new AlfaStrArray();
			foreach (int key in values.Keys)
            {
				noUisedValues.Add(key.ToString());
				keys.Add(values[key]);
            }
			return aCntx.CreateStringDataSet(noUisedValues, keys, true, false);
		}

		/// <summary>
		///   if (translate) -> the same as ds.GetSelectedValue(iCol)
		///   else
		///    -> get the selected value (not translate it)
		/// </summary>
		/// <param name="ds"></param>
		/// <param name="iCol"></param>
		/// <param name="translate"></param>
		/// <returns></returns>
		public static string GetSelectedValue(this AlfaDataSet ds, int iCol, bool translate = true)
		{
			// ds.GetSelectedValue(iCol) binds to AlfaDataSet's own instance method, because
			// instance methods win over extensions, so this call does not recurse.
			if (translate)			
				return ds.GetSelectedValue(iCol);			

			// Returns the untranslated text of the first selected row, or "" when no row is
			// selected.
			for(int i = 0; i < ds.Rows.Count; i++)
            {
				if (ds.Rows[i].IsSelected)
					return ds.Rows[i].GetString(iCol, false);
            }

			return "";
		}

		/// <summary>
		/// Chooses the label pair by style; any style not listed falls back to "True"/"False". The
		/// labels are then built through the context's CreateStringDataSet.
		/// </summary>
		public static AlfaDataSet GetBoolDataSet(this IAlfaContext aCntx, CaseStyles style, bool bSort = false, bool bEmptyLine = false)
		{
			AlfaStrArray boolStr = new AlfaStrArray();
			switch (style)
			{
				case CaseStyles.AllCaps: // (like BPA OleDB provider)
					boolStr.Add("TRUE");
					boolStr.Add("FALSE");
					break;
				case CaseStyles.AllSmall:
					boolStr.Add("true");
					boolStr.Add("false");
					break;

				case CaseStyles.PascalCase:
					boolStr.Add("True");
					boolStr.Add("False");
					break;
				case CaseStyles.YesNo:
					boolStr.Add("Yes");
					boolStr.Add("No");
					break;
				default: // PascalCase
					boolStr.Add("True");
					boolStr.Add("False");
					break;
			}
			return aCntx.CreateStringDataSet(boolStr, bSort, bEmptyLine, false);
		}

		/// <summary>
		/// CaseStyles.YesNo is not listed in this switch, so it reaches the default and yields
		/// "True"/"False". The set is built with GetStringDataSet(AlfaStrArray), which sorts by
		/// Name.
		/// </summary>
		public static AlfaDataSet GetBoolDataSet(CaseStyles style, bool bEmptyLine = false)
		{
			AlfaStrArray boolStr = new AlfaStrArray();
			switch (style)
			{
				case CaseStyles.AllCaps: // (like BPA OleDB provider)
					boolStr.Add("TRUE");
					boolStr.Add("FALSE");
					break;
				case CaseStyles.AllSmall:
					boolStr.Add("true");
					boolStr.Add("false");
					break;

				case CaseStyles.PascalCase:
					boolStr.Add("True");
					boolStr.Add("False");
					break;
				default: // PascalCase
					boolStr.Add("True");
					boolStr.Add("False");
					break;
			}
			return GetStringDataSet(boolStr, bEmptyLine);
		}

		/// <summary>
		/// Depth-first search: FindRowByValue is tried on the top-level rows first, then on each
		/// row's children in turn, one level at a time. Returns the first hit, or null when no
		/// level matches.
		/// </summary>
		public static AlfaDataSetRow FindRowInTree(this AlfaDataSet ds, string columnName, string value)
		{
			var row = ds.FindRowByValue(columnName, value);
			if (row != null)
				return row;

			foreach(AlfaDataSetRow dsRow in ds.Rows)
			{
				if (dsRow.Rows != null && dsRow.Rows.Count > 0)
				{
					// The child rows are wrapped in an empty copy of this set so that
					// FindRowByValue and the recursion can search them with the same columns.
					AlfaDataSet newDs = ds.CreateEmptyCopy(true);
					newDs.Rows.AddRange(dsRow.Rows);
					row = FindRowInTree(newDs, columnName, value);
					if (row != null)
						return row;
				}
			}

			return null;
		}

		/// <summary>
		/// A "Name" column with exactly one blank row.
		/// </summary>
		public static AlfaDataSet GetStringDataSet()
		{
			AlfaStrArray strings = new AlfaStrArray();
			strings.Add("Name");

			AlfaDataSet ds1 = new AlfaDataSet(strings);
			ds1.AddEmptyRow();			

			return ds1;
		}

		/// <summary>
		/// Each string becomes an AlfaStrValue holding the string and its TranslateMM translation.
		/// A null values argument yields just the optional blank row.
		/// </summary>
		public static AlfaDataSet GetStringDataSetWithMMTr(this AlfaStrArray values, bool emptyLine = true)
		{
			AlfaDataSet ds = new AlfaDataSet();
			ds.AddColumn("Name", AlfaValueType.String, false);
			if (emptyLine)
				ds.AddEmptyRow();
			if (values == null)
				return ds;

			foreach (string str in values)
            {
				ds.AddEmptyRow()[0].Set(
					new AlfaStrValue(str,
						Tr.TranslateMM(str))
					);
            }

			return ds;
		}

		/// <summary>
		/// Each item is stored boxed as object. The blank row is added before Sort() runs, so where
		/// it ends up depends on Sort's ordering.
		/// </summary>
		public static AlfaDataSet GetStringDataSet<T>(this IEnumerable<T> values, bool emptyLine = true, bool sort = false)
		{
			AlfaDataSet ds = new AlfaDataSet();
			ds.AddColumn("Name", AlfaValueType.String, false);
			if (emptyLine)
				ds.AddEmptyRow();
			if (values == null)
				return ds;

			foreach (var str in values)
			{
				ds.AddEmptyRow()[0].Set((object)str);
			}
			if (sort)
			{
				ds.Sort();
			}
			return ds;
		}

		/// <summary>
		/// Keeps the array order; nothing is sorted here.
		/// </summary>
		public static AlfaDataSet GetStringDataSet(string[] values, bool emptyLine = true)
		{
			AlfaStrArray strings = new AlfaStrArray();
			strings.Add("Name");

			AlfaDataSet ds = new AlfaDataSet(strings);
			if (emptyLine)
				ds.AddEmptyRow();
			if (values == null)
				return ds;

			foreach (string str in values)
			{
				ds.AddEmptyRow()[0].Set(str);
			}
			return ds;
		}

		/// <summary>
		/// Each row carries the dictionary key as its Reference and the mapped string as its value,
		/// in the dictionary's enumeration order.
		/// </summary>
		public static AlfaDataSet GetStringDataSet(this Dictionary<AlfaReference, string> refValues, bool emptyLine = true)
		{
			AlfaStrArray strings = new AlfaStrArray();
			strings.Add("Name");

			AlfaDataSet ds = new AlfaDataSet(strings);
			if (emptyLine)
				ds.AddEmptyRow();
			if (refValues == null)
				return ds;

			foreach (var @ref in refValues.Keys)
            {
				var row = ds.AddEmptyRow();
				row.Reference = @ref;
				row[0].Set(refValues[@ref]);
			}
			return ds;
		}

		/// <summary>
		/// Creates DataSet with Stereotype names
		/// </summary>
		public static AlfaDataSet GetStereotypeDateSet(this IAlfaContext aCntx, string clasName, bool emptyLine = true)
		{
			// The blank row is added before the class lookup, so an unknown class or a class
			// without stereotypes still returns it.
			var ds = new AlfaDataSet();
			ds.AddColumn("Name", AlfaValueType.String, false);
			if (emptyLine)
				ds.AddEmptyRow();

			AlfaClass cls = aCntx.ModelSource.FindClassByName(clasName);
			if (cls == null)
				return ds;
			if (!cls.HasStereotypes)
				return ds;
			
			for (int i = 0; i < cls.Stereotypes.Count; i++)
			{
				AlfaStereotype ste = cls.Stereotypes[i];
				ds.AddEmptyRow();
				// ds[ds.Count - 1] is the row just added. It stores the stereotype name as the
				// native value and the TranslateMM of its caption as the display text.
				ds[ds.Count - 1][0].Set(new AlfaStrValue(ste.Name, Tr.TranslateMM(ste.Caption)));
			}

			return ds;
		}

		/// <summary>
		/// Create a DateSet from the AlfaStrArray values
		/// </summary>
		/// <param name="values">Values to convert to DataSet</param>
		/// <returns></returns>
		public static AlfaDataSet GetStringDataSet(this AlfaStrArray values, bool emptyLine = true)
		{
			// All rows are sorted by "Name" at the end, the blank row included.
			AlfaStrArray strings = new AlfaStrArray();
			strings.Add("Name");

			AlfaDataSet ds = new AlfaDataSet(strings);
			if (emptyLine)
				ds.AddEmptyRow();
			if (values == null)
				return ds;

			foreach (string str in values)
			{
				ds.AddEmptyRow()[0].Set(str);
			}
			ds.SortByColumn("Name");
			return ds;
		}

		/// <summary>
		/// AlfaStrValue items are stored as they are, keeping any translation they already hold,
		/// then sorted by Name.
		/// </summary>
		public static AlfaDataSet GetStringDataSet(List<AlfaStrValue> values, bool emptyLine = true)
		{
			AlfaStrArray strings = new AlfaStrArray();
			strings.Add("Name");

			AlfaDataSet ds = new AlfaDataSet(strings);
			if (emptyLine)
				ds.AddEmptyRow();
			if (values == null)
				return ds;

			foreach (var str in values)
			{
				ds.AddEmptyRow()[0].Set(str);
			}
			ds.SortByColumn("Name");
			return ds;
		}

		/// <summary>
		/// Create the DataSet for bool "True", "False" values
		/// </summary>
		/// <returns></returns>
		public static AlfaDataSet GetBoolDataSet()
		{
			// No blank row; the two labels are sorted by Name.
			AlfaStrArray boolStrings = new AlfaStrArray();
			boolStrings.Add("True");
			boolStrings.Add("False");

			AlfaStrArray strings = new AlfaStrArray();
			strings.Add("Name");

			AlfaDataSet ds = new AlfaDataSet(strings);

			foreach (var str in boolStrings)
			{
				ds.AddEmptyRow()[0].Set(str);
			}

			ds.SortByColumn("Name");
			return ds;
		}

		/// <summary>
		/// Creates the dummy AlfaRef for DataSet
		/// </summary>
		/// <param name="aCntx"></param>
		/// <param name="ds"></param>
		public static void CreateDummyInstanceRowReference(this IAlfaContext aCntx, AlfaDataSet ds, string className = null)
		{
			// A null class name falls back to "CntxDummy".
			if (className == null)
				className = "CntxDummy";
			
			SetInstanceRowRef(aCntx, className, ds.Rows);
		}

        /// <summary>
        /// Creates the dummy AlfaRef for DataSet with pesistent class reference
        /// </summary>
        /// <param name="aCntx"></param>
        /// <param name="ds"></param>
		/// <param name="className">Default is CntxDummy</param>
        public static void CreatePveDummyInstanceRowReference(this IAlfaContext aCntx, AlfaDataSet ds, string className = null)
        {
            if (className == null)
                className = "CntxDummy";
            SetPtvInstanceRowRef(aCntx, className, ds.Rows);
        }
        /// <summary>
        /// Takes a row array directly, so any subtree can be stamped without a surrounding data
        /// set.
        /// </summary>
        public static void CreatePveDummyInstanceRowReference(this IAlfaContext aCntx, AlfaDataSetRowArray rows, string className = null)
        {
            if (className == null)
                className = "CntxDummy";
            SetPtvInstanceRowRef(aCntx, className, rows);
        }

        /// <summary>
        /// Creates one temporary instance per row, nested child rows included, and assigns that
        /// instance's reference to the row.
        /// </summary>
        private static void SetInstanceRowRef(IAlfaContext aCntx, string className, AlfaDataSetRowArray rows)
		{
			foreach (AlfaDataSetRow row in rows)
			{
				AlfaInstance i = aCntx.CreateTmpInstance(className);
				
				row.Reference = i.Reference;

				if (row.Rows != null)
					SetInstanceRowRef(aCntx, className, row.Rows);
			}
		}

        /// <summary>
        /// Builds references without instances: class id plus a running position as oid. The
        /// counter runs on through child lists, so every row in the tree gets its own oid.
        /// </summary>
        private static void SetPtvInstanceRowRef(IAlfaContext aCntx, string className, AlfaDataSetRowArray rows)
        {
            // The counter restarts at 0 on each call. Example: top rows A (with child A1) and B
            // get oids A=0, A1=1, B=2.
            int posOid = 0;
            SetPtvChildRowRef(aCntx.GetClassId(className), rows, ref posOid);
        }

        private static void SetPtvChildRowRef(int classId, AlfaDataSetRowArray rows, ref int posOid)
        {
            foreach (AlfaDataSetRow row in rows)
            {
                row.Reference = new AlfaReference(classId, posOid, 0);
                posOid++;

                if (row.Rows != null)
                    SetPtvChildRowRef(classId, row.Rows, ref posOid);
            }
        }

        /// <summary>
        /// AlfaDataSet generation from a list of AlfaReports.
        /// Only Name column is added.
        /// Replacing CreateDataSet method for AlfaReports
        /// </summary>
        /// <param name="reports">The values to convert to AlfaDataSet</param>
        /// <param name="addEmptyRow">If need empty row should be added as a first row</param>
        /// <returns></returns>
        public static AlfaDataSet GetReportDataSet(this ExReportArray reports, bool addEmptyRow = true)
        {
            // A null report list returns the set without a blank row even when addEmptyRow is
            // true. Caption, or Name if there is no caption, is both the stored value and the text
            // that is translated.
            var existColumns = new AlfaStrArray();
            existColumns.Add("Name");
            var ds = new AlfaDataSet(existColumns);

            if (reports == null)
                return ds;

            if (addEmptyRow)
                ds.AddEmptyRow(); // AlfaDataSetRow added

            foreach (ExReport report in reports)
            {
                var row = ds.AddEmptyRow();
                var strValue = report.Caption ?? report.Name;
                row[0].Set(strValue).TranslatedDatum = Tr.TranslateMM(strValue);
                row.Reference = report.AlfaRef;
            }

            return ds;
        }

		/// <summary>
		/// AlfaDataSet generation from Adif reports list.
		/// Only Name column is used.
		/// Replacing CreateDataSet method for AlfaReports
		/// </summary>
		/// <param name="aCntx"></param>
		/// <param name="categories"></param>
		/// <returns></returns>
		public static AlfaDataSet GetReportDataSet(IAlfaContext aCntx, AlfaStrArray categories)
		{
			var existColumns = new AlfaStrArray();
			existColumns.Add("Name");
			var ds = new AlfaDataSet(existColumns);

            // Unlike the list overload, this stores report.Name as the native value and uses the
            // translated caption-or-name only as display text. The reference is rebuilt from
            // RefStr.
            var reports = AlfaReportExtensions.GetReports(aCntx, categories, null);
			if (reports == null)
				return ds;

			// The blank row is added whenever reports is non-null, with no flag to turn it off.
			ds.AddEmptyRow(); //  null and "" -> AlfaDataSetRow added

			foreach (ExReport report in reports)
			{
				var row = ds.AddEmptyRow();
                var strValue = report.Caption ?? report.Name;
                row[0].Set(report.Name).TranslatedDatum = Tr.TranslateMM(strValue);
				row.Reference = new AlfaReference(report.RefStr);
			}

			return ds;
		}

		/// <summary>
		/// Copies attribute value of a single column to a AlfaValArray
		/// </summary>
		public static AlfaValArray GetAllColData(AlfaDataSet ds, int colIndx)
		{
			// Copies every row's value object, undefined ones included; there is no filtering,
			// unlike ColumnValues.
			AlfaValArray vals = new AlfaValArray();
			foreach(AlfaDataSetRow row in ds.Rows)
			{
				vals.Add(row.Values[colIndx]);
			}
			return vals;
		}

		public static List<T> GetAllColData<T>(this AlfaDataSet ds, int colIndx)
		{
			List<T> vals = new List<T>();
			foreach (AlfaDataSetRow row in ds.Rows)
			{
				var aval = row.Values[colIndx];
				// Undefined values are not skipped, so every row's Datum must be castable to T.
				var val = (T)aval.Datum;
				vals.Add(val);				
			}
			return vals;
		}

		/// <summary>
		/// Creates DataSet with class attribute values limited by optional stereotype list and property list params 
		/// </summary>
		/// <param name="aCntx"></param>
		/// <param name="className">Name of the class to take attributes values from</param>
		/// <param name="stereotypes">Limit som classes by their stereotypes</param>
		/// <param name="properties">Limit for some wanted attribute values</param>
		/// <returns></returns>
		public static AlfaDataSet GetAllTableData (IAlfaContext aCntx, string className, List<string> stereotypes = null, AlfaStrArray properties = null)
		{
			// Returns null when the class is missing, has no global properties, or when any step
			// throws; exceptions are logged instead of being raised.
			AlfaDataSet ds = null;
			try
			{				
				AlfaClass cls = aCntx.FindClassByName(className);				 
				if (cls == null || cls.GlobalProperties == null || cls.GlobalProperties.Count == 0)
					return ds;
				// A null or empty property list means all global properties of the class.
				if (properties == null || properties.Count == 0)
					properties = cls.GetGlobalPropertiesNames();

				AlfaSql sql = new AlfaSql(className, properties.ToCommaString(), "");
				if (stereotypes != null && stereotypes.Count > 0)
				{
					// Null stereotypes become empty strings and single quotes are doubled.
					// Example: ["MOC", "O'X"] becomes 'MOC','O''X'.
					string list = "'" + String.Join("','", stereotypes.Select(s => (s ?? "").Replace("'", "''"))) + "'"; // result: 'MOC','FUT'
					sql.Where = "Stereotype IN (" + list + ")";
				}

				ds = aCntx.GetDataSet(sql);
			}
			catch (Exception exc)
			{
				FileHelper.WriteLogs(ExceptionExtensions.GetCombinedMessageFromAllExceptions(exc), aCntx.LogWriter, AlfaLogEntryType.ERROR);
			}

			return ds;
		}

		/// <summary>
		/// Returns the highest row.Level found anywhere in the tree, or 0 for an empty set. When
		/// set is true, the result is also written to Info.TreeLevel.
		/// </summary>
		public static int FindDataSetDepth(this AlfaDataSet ds, bool set = false)
		{
			int depth = 0;			
			if (ds.Rows != null && ds.Rows.Count > 0)
			{
				FindDepth(ds.Rows, ref depth);
			}
			if (set)
			{
				ds.Info.TreeLevel = depth;
			}
			return depth;
		}

		/// <summary>
		/// Recurses through every child list and keeps the maximum Level in depth. Starting from 0
		/// means negative levels never lower the result.
		/// </summary>
		private static void FindDepth(AlfaDataSetRowArray rows, ref int depth)
		{
			foreach (AlfaDataSetRow row in rows)
			{
				if (row.Level > depth)
				{
					depth = row.Level;
				}
				if (row.Rows != null && row.Rows.Count > 0)
				{
					FindDepth(row.Rows, ref depth);
				}

			}
		}

		/// <summary>
		/// Same walk as FindDataSetDepth(true), but the result is only stored, not returned.
		/// </summary>
		public static void SetTreeLevel(this AlfaDataSet ds)
		{
			int depth = 0;
			if (ds.Rows != null && ds.Rows.Count > 0)
			{
				FindDepth(ds.Rows, ref depth);
			}
			ds.Info.TreeLevel = depth;
		}

		/// <summary>
		/// Creates DataSet
		/// </summary>
		/// <param name="aCntx"></param>
		/// <param name="refList"></param>
		/// <param name="properties"></param>
		/// <returns></returns>
		public static AlfaDataSet GetDataSetFromReferences(this IAlfaContext aCntx, AlfaRefArray refList, AlfaStrArray properties = null)
		{
			// Returns null for a null or empty list. The class comes from the first reference
			// only. Only a null property list means all global properties; an empty one is passed
			// through as it is.
			if (refList == null || refList.Count == 0)
				return null;

			AlfaClass cls = aCntx.FindClassById(refList[0].ClassId);
			if (properties == null)
				properties = cls.GetGlobalPropertiesNames();

			AlfaSelectSql sql = new AlfaSelectSql(cls.Name, refList, properties.ToCommaString());
			return aCntx.GetDataSet(sql);
		}

		/// <summary>
		/// Create a DateSet contains the available primitive data types
		/// </summary>
		/// <returns></returns>
		public static AlfaDataSet GetPrimitiveDataType()
		{
			// Five rows in fixed order, unsorted and with no blank row.
			AlfaDataSet ds = new AlfaDataSet();
			ds.AddColumn("Name", AlfaValueType.String, false);
			ds.AddRow(AlfaValueType.String.ToString());
			ds.AddRow(AlfaValueType.Boolean.ToString());
			ds.AddRow(AlfaValueType.Date.ToString());
			ds.AddRow(AlfaValueType.Real.ToString());
			ds.AddRow(AlfaValueType.Integer.ToString());
			return ds;
		}

		/// <summary>
		/// Creates DataSet of the instances of the class created in the active transaction
		/// </summary>
		/// <param name="aCntx"></param>
		/// <param name="className"></param>
		/// <returns></returns>
		public static AlfaDataSet GetActiveTransactionDS(this IAlfaContext aCntx, string className)
		{
			// Matches instances created in the memory transaction by exact class-name equality.
			// When none match, an empty AlfaDataSet without columns is returned; otherwise all
			// global properties are loaded transactionally.
			AlfaDataSet ds = new AlfaDataSet();
			AlfaClass cls = aCntx.FindClassByName(className);
			AlfaRefArray rArr = new AlfaRefArray();

			foreach (AlfaInstance transInstance in aCntx.ModelSource.MemTransaction.CreatedInstances)
			{
				if (transInstance.Class.Name.Equals(className))
				{
					rArr.Add(transInstance.Reference);
				}
			}
			if (rArr.Count == 0)
				return ds;

			ds = aCntx.GetTransactionalDataSet(rArr, cls.GetGlobalPropertiesNames().ToCommaString(), "");
			return ds;
		}
	}
}
