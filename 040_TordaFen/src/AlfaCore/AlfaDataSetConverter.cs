using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using QuanoLix;
using QuanoLix.Utilities;

namespace AlfaCore
{
    /// <summary>Helper static class for translating AlfaDataSet objects to
    /// and from System.Data.DataSet, System.Data.DataTable, etc.
    /// </summary>    
    public static class AlfaDataSetConverter
    {
        #region Public methods

        /// <summary>
        /// Converts an AlfaDataSet to a System.Data.DataSet.  The DataSet contains a single DataTable called "t".
        /// The returned DataSet may have few extended properties as additional information that might be used when
        /// using the data in UI: \n
        ///  ExtendedProperties["INVARIANTNAME"]: contains the invariant column name (i.e. from Alfa dataset) \n
        ///  ExtendedProperties["REFSTR"]: marks the column that holds reference strings \n
        /// </summary>
        /// <param name="aDs">The AlfaDataSet to convert.</param>
        /// <param name="bAddRefs">Indicates whether to add an additional column with the string representations of the given
        /// row's unique Alfa reference, pertinent to the unique line in the set.</param>
        public static System.Data.DataSet AlfaDataSetToDotNetDataSet(AlfaDataSet aDs, bool bAddRefs = false)
        {
            // Create a new dataset with one data table.
            System.Data.DataSet dotNetDs = new System.Data.DataSet("ds");
            // The table always gets one column per visible in-range column info, plus an optional
            // reference column.
            System.Data.DataTable dtMain = new System.Data.DataTable("t");
            dotNetDs.Tables.Add(dtMain);

            // Create all columns and record pertinent data for later filling of data rows and extended properties.
            AlfaDataSetColInfoArray colInfos = GetColumnsInfo(aDs);

            // Only infos marked visible whose ColIndex lies within aDs.Columns are turned into
            // table columns, in colInfos order.
            List<int> visibleCols = new List<int>();
            for (int i = 0; i < colInfos.Count; i++)
            {
                AlfaDataSetColInfo colInfo = colInfos[i];
                if (colInfo.IsVisible && colInfo.ColIndex >= 0 && colInfo.ColIndex < aDs.Columns.Count)
                {
                    visibleCols.Add(colInfo.ColIndex);
                }
            }

            Dictionary<int, string> localizedColNames = new Dictionary<int, string>();
            int ixRefsStr = -1;
            string lclRefsStr = REFSTRCOL;
            foreach (int i in visibleCols)
            {
                AlfaValueType type = aDs.GetColumnType(i);
                AlfaDataSetColInfo colInfo = colInfos.FindByColIndex(i);
                string colName = aDs.Columns[i];
                // The display name falls back from ShowName, to the raw column name, to "Column"
                // plus the index, e.g. "Column3". If two columns end up with the same display
                // name, Columns.Add throws DuplicateNameException. If two infos share one
                // ColIndex, the Add call on localizedColNames throws.
                string localName = (colInfo != null && colInfo.ShowName.HasContent()) ? colInfo.ShowName :
                                   colName.HasContent() ? colName :
                                   "Column" + i.ToString("0");

                // A visible REFSTR column in the source is reused as the reference column instead
                // of adding a second one.
                if (colName == REFSTRCOL)
                {
                    ixRefsStr = i;
                    lclRefsStr = localName;
                }

                localizedColNames.Add(i, localName);
                DataColumn otherCol = new DataColumn(localName,
                    FromAlfaType(type)) { AllowDBNull = true, ExtendedProperties = { { INVARIANTCOLNAME, colName } } };
                dtMain.Columns.Add(otherCol);
            }

            if (bAddRefs)
            {
                // When REFSTR is not visible, a column named REFSTR is added. ixRefsStr stays -1
                // when the source has no REFSTR column at all, and rows then fall back to the
                // row's own Reference.
                if (ixRefsStr == -1)
                {
                    ixRefsStr = aDs.Columns.IndexOf(REFSTRCOL);
                    DataColumn otherCol = new DataColumn(REFSTRCOL, typeof(String)) { AllowDBNull = true };
                    dtMain.Columns.Add(otherCol);
                }
                // This extended-property marker is what GetRowRefColumnName looks for.
                dtMain.Columns[lclRefsStr].ExtendedProperties.Add(REFSTRCOL, 1);
            }

            // Copy data from the parental rows to the constructed .NET DataSet's DataTable.
            for (int i = 0; i < aDs.Count; i++)
            {
                AlfaDataSetRow adsr = aDs.Rows[i];

                // Only level-0 rows are iterated; the table receives whatever GetAllChildRows
                // collects for each of them.
                if (adsr.Level != 0)
                {
                    continue;
                }

                AlfaDataSetRowArray children = new AlfaDataSetRowArray();
                adsr.GetAllChildRows(children);

                for (int k = 0; k < children.Count; k++)
                {
                    AlfaDataSetRow adsrChild = children[k];
                    var dotNetRow = dtMain.NewRow();
                    dtMain.Rows.Add(dotNetRow);

                    foreach (int col in visibleCols)
                    {
                        AlfaValueType type = aDs.GetColumnType(col);
                        dotNetRow[localizedColNames[col]] = FromAlfaValue(adsrChild[col], type);
                    }

                    if (bAddRefs)
                    {
                        if (ixRefsStr != -1)
                        {
                            // The source column's value is converted to text as-is, even when it
                            // is undefined.
                            dotNetRow[lclRefsStr] = adsrChild[ixRefsStr].ToString();
                        }
                        else
                        {
                            var adsrRef = adsrChild.Reference;
                            // An empty reference leaves the cell as DBNull.
                            if (!adsrRef.IsEmpty)
                            {
                                dotNetRow[lclRefsStr] = adsrRef.ToString();
                            }
                        }
                    }
                }
            }

            return dotNetDs;
        }

        /// <summary>
        /// Returns the localized column name for the sole column that holds raw Alfa line reference strings.  If the 
        /// dataset does not contain such a column, returns null.
        /// </summary>
        /// <param name="aDataSet">The dataset to query.</param>
        public static string GetRowRefColumnName(System.Data.DataSet aDataSet)
        {
            // Returns the first marked column, or null when none is marked. The DataSet must have
            // at least one table.
            return aDataSet.Tables[0].Columns.Cast<DataColumn>().Where((c) => c.ExtendedProperties.ContainsKey(REFSTRCOL)).Select((c) => c.ColumnName).FirstOrDefault();
        }

        /// <summary>
        /// Returns an enumerable of tuples that map the column names in the given dataset to the names of the
        /// corresponding Alfa data columns.
        /// </summary>
        /// <param name="aDataSet">The dataset to query.</param>
        public static IEnumerable<Tuple<string, string>> GetMapLocalizedColNamesToInvariantColNames(System.Data.DataSet aDataSet)
        {
            // The added reference column has no INVARIANTNAME property, so it is left out of this
            // map.
            return aDataSet.Tables[0].Columns.Cast<DataColumn>().Where((c) => c.ExtendedProperties.ContainsKey(INVARIANTCOLNAME)).Select((c) => Tuple.Create(c.ColumnName, c.ExtendedProperties[INVARIANTCOLNAME] as string));
        }
        #endregion

        #region Private helpers

        /// <summary> Checks if an external Info is present, and if not builds one on the fly to be used further by tabled data interface classes.
        /// </summary>
        /// <returns>The info for the dataset's columns.</returns>
        static AlfaDataSetColInfoArray GetColumnsInfo(AlfaDataSet ds)
        {
            // A null ds, or one without Info, gets an info built on the fly: one column info per
            // column, keyed by its property path and position.
            AlfaDataSetInfo dsInfo = null;
            if (ds?.Info != null)
            {
                dsInfo = ds.Info;
            }
            else
            {
                dsInfo = new AlfaDataSetInfo();
                if (ds != null)
                {
                    for (int i = 0; i < ds.Columns.Count; i++)
                    {
                        string propPath = ds.Columns[i];
                        dsInfo.CreateColInfo(propPath, i);
                    }
                }
            }
            return dsInfo.GetEndColumns();
        }

        /// <summary>
        /// Returns a .NET type corresponding to the given Alfa value type.
        /// </summary>
        /// <param name="aVt">The input Alfa type.</param>
        /// <returns>The output .NET type.</returns>
        static Type FromAlfaType(AlfaValueType aVt)
        {
            // Types missing from the map become string columns, matching FromAlfaValue's ToString
            // fallback.
            if (_alfaTypeToNetTypeMap.TryGetValue(aVt, out Type retVal))
            {
                return retVal;
            }
            return typeof(string);
        }

        /// <summary>
        /// Returns a .NET object value corresponding to the given Alfa data value.
        /// </summary>
        /// <param name="aV">The Alfa value.</param>
        /// <param name="aT">The type of the Alfa value.</param>
        /// <returns>A .NET object value corresponding to the given Alfa data value.</returns>
        static object FromAlfaValue(AlfaValue aV, AlfaValueType aT)
        {
            // Enum values become translated text when a translation exists, otherwise plain text.
            // Other mapped types pass Datum through unchanged, so it must be assignable to the
            // column's .NET type. Unmapped types are stringified. Undefined values become DBNull.
            if (_alfaTypeToNetTypeMap.ContainsKey(aT))
            {
                if (aT == AlfaValueType.Enum)
                {
                    if (!aV.Defined())
                    {
                        return DBNull.Value;
                    }
                    else
                    {
                        return aV.TranslationDefined() ? aV.ToTranslatedString() : aV.ToString();
                    }
                }
                // A defined value whose Datum is null also becomes DBNull.
                object oRetVal = aV.Defined() ? aV.Datum : null;
                if (oRetVal == null)
                {
                    oRetVal = DBNull.Value;
                }
                return oRetVal;
            }
            return aV.Defined() ? aV.Datum.ToString() : DBNull.Value;
        }

        #endregion

        #region Static data members

        /// <summary>
        /// The name of the extended property in a DataSet's DataColumns (i.e. DataTable's DataColumn) that indicates
        /// whether this DataTable's column contains string representations of the unique Alfa line for the row.
        /// </summary>
        private const string REFSTRCOL = "REFSTR";

        /// <summary>
        /// The name of the extended property in a DataSet's DataColumns (i.e. DataTable's DataColumn) that returns the
        /// name of the column that's invariant and can be used for cross-session references.
        /// </summary>
        private const string INVARIANTCOLNAME = "INVARIANTNAME";

        /// <summary>
        /// A map from Alfa value types to .NET value types.
        /// </summary>
        /// <remarks>
        /// Needless to say, this is strictly a one-way map: the strict map from .NET types to Alfa value types would
        /// require collapsing all Int's to a single value type, Float's to another value type, etc.
        /// </remarks>
        private static readonly Dictionary<AlfaValueType, Type> _alfaTypeToNetTypeMap = new Dictionary<AlfaValueType, Type>
        {
            { AlfaValueType.Boolean, typeof(bool) },
            { AlfaValueType.Date, typeof(DateTime) },
            { AlfaValueType.DateTime, typeof(DateTime) },
            { AlfaValueType.Bindata, typeof(byte[]) },
            { AlfaValueType.Integer, typeof(int) },
            { AlfaValueType.DateTime, typeof(byte[]) },
            { AlfaValueType.Real, typeof(double) },
            { AlfaValueType.Time, typeof(DateTime) },
            { AlfaValueType.Enum, typeof(string) }
        };
        #endregion
    }
}
