/*
 * Reshapes and queries the columns and rows of a data set that stores cells as per-row value
 * lists, with one value type per column in valueTypes. The transforming methods first resolve
 * column names to indices. They then walk the rows whose Level is 0 and either hand each row a
 * per-row operation or gather its rows with GetAllChildRows and rewrite cells directly. Finally
 * they update valueTypes, or drop merged source columns from both the column list and SortColumns.
 * Lookup methods scan the row list linearly and compare cells by value type and datum, while
 * column and cell display metadata in dsInfo and per-row cell infos are created, fetched, removed
 * or marked read-only.
 */
using QuanoLix;
using System;
using System.Collections.Generic;
using System.Drawing;

namespace AlfaCore
{
    public partial class AlfaDataSet : IDisposable
    {
        /// <summary>
        /// Both column names are validated before any row is touched, so a bad second name throws
        /// without having changed anything. The pairing itself is done per row by the row's
        /// JoinUrlLink, using the two resolved indices.
        /// </summary>
        public void JoinUrlLink(AlfaModelSource aMS, string aColName1, string aColName2)
        {
            int iCol1 = GetColIndex(aColName1);
            if (iCol1 == -1)
            {
                throw new AlfaCoreException(String.Format(Tr.Translate("Join Url Link: Invalid column name {0}."), aColName1));
            }
            int iCol2 = GetColIndex(aColName2);
            if (iCol2 == -1)
            {
                throw new AlfaCoreException(String.Format(Tr.Translate("Join Url Link: Invalid column name {0}."), aColName2));
            }
            // Only rows whose Level is 0 are called here; what happens to their nested rows is
            // left to the row method.
            for (int r = 0; r < rows.Count; r++)
            {
                if (rows[r].Level != 0)
                {
                    continue;
                }
                rows[r].JoinUrlLink(aMS, iCol1, iCol2);
            }
        }
        /// <summary>
        /// Works in two passes. The first only checks that every comma-separated name resolves, so
        /// one unknown name throws before any column is converted. The second converts each
        /// column's top-level cells with aKind and then records POSIX in valueTypes.
        /// </summary>
        public void ConvertValuesToPosix(string aColNames, string aKind)
        {
            AlfaStrArray aList = new AlfaStrArray(aColNames, ',');
            for (int fi = 0; fi < aList.Count; fi++)
            {
                int iCol = GetColIndex(aList[fi]);
                if (iCol == -1)
                {
                    throw new AlfaCoreException(String.Format(Tr.Translate("Invalid column name {0}."), aList[fi]));
                }
            }
            for (int fi = 0; fi < aList.Count; fi++)
            {
                int iCol = GetColIndex(aList[fi]);
                // A column already typed POSIX is skipped. This also makes a name listed twice
                // harmless: after the first occurrence converts the column, the second sees POSIX
                // and does nothing.
                if (valueTypes[iCol] == AlfaValueType.POSIX)
                {
                    continue;
                }
                for (int r = 0; r < rows.Count; r++)
                {
                    if (rows[r].Level != 0)
                    {
                        continue;
                    }
                    rows[r].ConvertValueToPosix(iCol, aKind);
                }
                // The type is switched only after every top-level row of this column has been
                // converted, so valueTypes and the cell contents agree at the end of each column.
                valueTypes[iCol] = AlfaValueType.POSIX;
            }
        }
        /// <summary>
        /// Throws on an unknown column. Otherwise each row with Level 0 resolves the path itself
        /// and receives this data set along with the column index.
        /// </summary>
        public void RetrieveIDOCPath(string aColName)
        {
            int iCol = GetColIndex(aColName);
            if (iCol == -1)
            {
                throw new AlfaCoreException(String.Format(Tr.Translate("Retrieve IDOC Path: Invalid column name {0}."), aColName));
            }
            for (int r = 0; r < rows.Count; r++)
            {
                if (rows[r].Level != 0)
                {
                    continue;
                }
                rows[r].RetrieveIDOCPath(this, iCol);
            }
        }

        /// <summary>
        /// Follows the same two-pass pattern as the POSIX conversion. All names are validated
        /// first, then each column not yet Boolean has its top-level cells converted with aPattern
        /// and is retyped Boolean.
        /// </summary>
        public void ConvertValuesToBoolean(string aColNames, string aPattern)
        {
            AlfaStrArray aList = new AlfaStrArray(aColNames, ',');
            for (int fi = 0; fi < aList.Count; fi++)
            {
                int iCol = GetColIndex(aList[fi]);
                if (iCol == -1)
                {
                    throw new AlfaCoreException(String.Format(Tr.Translate("Invalid column name {0}."), aList[fi]));
                }
            }
            for (int fi = 0; fi < aList.Count; fi++)
            {
                int iCol = GetColIndex(aList[fi]);
                // Columns already typed Boolean are left alone, so aPattern is not reapplied to
                // them and a duplicated name converts only once.
                if (valueTypes[iCol] == AlfaValueType.Boolean)
                {
                    continue;
                }
                for (int r = 0; r < rows.Count; r++)
                {
                    if (rows[r].Level != 0)
                    {
                        continue;
                    }
                    rows[r].ConvertValueToBoolean(iCol, aPattern);
                }
                valueTypes[iCol] = AlfaValueType.Boolean;
            }
        }
        /// <summary>
        /// Reverses the Boolean conversion. After every name is validated, only columns currently
        /// typed Boolean are rewritten with the three replacement texts and retyped String; listed
        /// columns of any other type are silently left unchanged.
        /// </summary>
        public void ConvertBooleanValuesToString(string aColNames, string aTrueValue, string aFalseValue, string anUndefinedValue)
        {
            AlfaStrArray aList = new AlfaStrArray(aColNames, ',');
            for (int fi = 0; fi < aList.Count; fi++)
            {
                int iCol = GetColIndex(aList[fi]);
                if (iCol == -1)
                {
                    throw new AlfaCoreException(String.Format(Tr.Translate("Invalid column name {0}."), aList[fi]));
                }
            }
            for (int fi = 0; fi < aList.Count; fi++)
            {
                int iCol = GetColIndex(aList[fi]);
                if (valueTypes[iCol] == AlfaValueType.Boolean)
                {
                    for (int r = 0; r < rows.Count; r++)
                    {
                        if (rows[r].Level != 0)
                        {
                            continue;
                        }
                        rows[r].ConvertBooleanValueToString(iCol, aTrueValue, aFalseValue, anUndefinedValue);
                    }
                    valueTypes[iCol] = AlfaValueType.String;
                }
            }
        }

        /// <summary>
        /// Merges several source columns into one target column, cell by cell, and then deletes the
        /// source columns. Unknown source names are dropped rather than reported, and an unknown
        /// target makes the call a no-op.
        /// </summary>
        public void JoinColumns(string srcCols, string targetCol, string aSep)
        {
            // Early exit when the raw list is exactly the target name, for example "Total" joined
            // into "Total".
            if (srcCols == targetCol)
            {
                return;
            }
            int iTarget = Columns.IndexOf(targetCol);
            if (iTarget == -1)
            {
                return;
            }
            AlfaStrArray sourceCols = new AlfaStrArray(srcCols, ',');
            AlfaIntArray sources = new AlfaIntArray();
            // Walking the list backwards lets RemoveAt drop unknown names without shifting the
            // entries still to visit, and Insert(0) keeps sources in the same order as the
            // surviving names. For "A,X,B" with X unknown, sourceCols becomes "A,B" and sources
            // holds the index of A, then of B.
            for (int c = sourceCols.Count - 1; c >= 0; c--)
            {
                int iSource = Columns.IndexOf(sourceCols[c]);
                if (iSource == -1)
                {
                    sourceCols.RemoveAt(c);
                    continue;
                }
                sources.Insert(0, iSource);
            }
            if (sourceCols.Count == 0)
            {
                return;
            }
            // Checked again after normalising, because a list such as "Total,Unknown" shrinks to
            // "Total" and would otherwise merge the target into itself.
            srcCols = sourceCols.ToCommaString();
            if ((srcCols == targetCol))
            {
                return;
            }
            AlfaDataSetRowArray rowList = new AlfaDataSetRowArray();
            for (int r = 0; r < rows.Count; r++)
            {
                if (rows[r].Level != 0)
                {
                    continue;
                }
                rowList.Clear();
                // Each row that GetAllChildRows collects for this Level 0 row has its target cell
                // rewritten.
                rows[r].GetAllChildRows(rowList);
                for (int ri = 0; ri < rowList.Count; ri++)
                {
                    AlfaValue vt = rowList[ri][iTarget];
                    string cv = "";
                    string cv2 = "";
                    // Two strings are built side by side: cv from each value's plain text and cv2
                    // from its translated text. Undefined source cells add neither text nor a
                    // separator. With separator " " and cells "x", undefined, "z", the result is
                    // "x z", not "x  z".
                    for (int c = 0; c < sources.Count; c++)
                    {
                        AlfaValue v = rowList[ri][sources[c]];
                        if (!v.Defined())
                        {
                            continue;
                        }
                        if (cv != "")
                        {
                            cv += aSep;
                        }
                        if (cv2 != "")
                        {
                            cv2 += aSep;
                        }
                        cv += v.ToString();
                        cv2 += v.ToTranslatedString();
                    }
                    // The target is set even when no source cell was defined, leaving it with an
                    // empty string; TranslatedDatum is not touched in that case.
                    vt.Set(cv);
                    if (!string.IsNullOrEmpty(cv2))
                    {
                        vt.TranslatedDatum = cv2;
                    }
                }
            }
            // The target is taken out of the list so that, if it was also named as a source, the
            // merged column itself is not deleted. Columns are removed only after all rows are
            // rewritten, because each removal would shift the indices held in sources and iTarget.
            // Each removed column is also dropped from SortColumns.
            sourceCols.Remove(targetCol);
            for (int l = 0; l < sourceCols.Count; l++)
            {
                RemoveColumn(sourceCols[l]);
                SortColumns.Remove(sourceCols[l]);
            }
        }

        /// <summary>
        /// Convenience overload that joins the source values with a single space.
        /// </summary>
        public void JoinColumns(string srcCols, string targetCol)
        {
            JoinColumns(srcCols, targetCol, " ");
        }

        /// <summary>
        /// Works like JoinColumns, but builds each target cell from aFormatString through
        /// GetFormatImage instead of a separator join. It acts only when the target column is typed
        /// String or Enum; any other target type makes the call return without changes.
        /// </summary>
        public void JoinColumnsFormat(string srcCols, string targetCol, string aFormatString)
        {
            if (srcCols == targetCol)
            {
                return;
            }
            int iTarget = Columns.IndexOf(targetCol);
            if (iTarget == -1 || ((valueTypes[iTarget] != AlfaValueType.String) && (valueTypes[iTarget] != AlfaValueType.Enum)))

                return;
            AlfaStrArray sourceCols = new AlfaStrArray(srcCols, ',');
            AlfaIntArray sources = new AlfaIntArray();
            for (int c = sourceCols.Count - 1; c >= 0; c--)
            {
                int is1 = Columns.IndexOf(sourceCols[c]);
                if (is1 == -1)
                {
                    sourceCols.RemoveAt(c);
                    continue;
                }
                sources.Insert(0, is1);
            }
            if (sourceCols.Count == 0)
            {
                return;
            }
            srcCols = sourceCols.ToCommaString();
            if ((srcCols == targetCol))
            {
                return;
            }
            // With a model source attached and a non-empty format, the format goes once through
            // CustomUnitManager.ReplaceUnits before the row loop, so every row is formatted with
            // the same replaced string. Without ms, the format is used exactly as given.
            if (ms != null)
                if (aFormatString != "")
                    aFormatString = ms.Solution.CustomUnitManager.ReplaceUnits(aFormatString);
            AlfaDataSetRowArray rowList = new AlfaDataSetRowArray();
            for (int r = 0; r < rows.Count; r++)
            {
                if (rows[r].Level != 0)
                {
                    continue;
                }
                rowList.Clear();
                rows[r].GetAllChildRows(rowList);
                for (int ri = 0; ri < rowList.Count; ri++)
                {
                    AlfaValue vt = rowList[ri][iTarget];
                    // GetFormatImage receives the source indices in the order the surviving names
                    // were listed.
                    string cv = GetFormatImage(rowList[ri], sources, aFormatString);
                    vt.Clear();
                    vt.Set(cv);
                }
            }
            // As in JoinColumns, the target is kept, and the other sources are deleted only after
            // every row has been rewritten.
            sourceCols.Remove(targetCol);
            for (int l = 0; l < sourceCols.Count; l++)
            {
                RemoveColumn(sourceCols[l]);
                SortColumns.Remove(sourceCols[l]);
            }
        }

        /// <summary>
        /// Turns a reference column into a reference-with-caption column. Each cell keeps its
        /// reference and gains a caption joined from the source columns, and the sources are then
        /// deleted. The target must currently be typed Reference or String; otherwise the call
        /// returns before changing anything.
        /// </summary>
        public void JoinColumnsToRefImage(string srcCols, string refCol, string aSep)
        {
            if (srcCols == refCol)
            {
                return;
            }
            int iTarget = Columns.IndexOf(refCol);
            if (iTarget == -1)
            {
                return;
            }
            AlfaStrArray sourceCols = new AlfaStrArray(srcCols, ',');
            // The reference column is taken out of the sources up front, so it never contributes
            // to its own caption and is never deleted at the end.
            sourceCols.Remove(refCol);
            AlfaIntArray sources = new AlfaIntArray();
            for (int c = sourceCols.Count - 1; c >= 0; c--)
            {
                int iSource = Columns.IndexOf(sourceCols[c]);
                if (iSource == -1)
                {
                    sourceCols.RemoveAt(c);
                    continue;
                }
                sources.Insert(0, iSource);
            }
            if (sourceCols.Count == 0)
            {
                return;
            }
            if ((valueTypes[iTarget] != AlfaValueType.Reference) && (valueTypes[iTarget] != AlfaValueType.String))
            {
                return;
            }
            // The column type is switched before the loop. Every cell reached through the Level 0
            // rows is then replaced by a RefImage value, so none of those cells keeps its old
            // Reference or String value under the new type.
            valueTypes[iTarget] = AlfaValueType.RefImage;
            AlfaDataSetRowArray rowList = new AlfaDataSetRowArray();
            for (int r = 0; r < rows.Count; r++)
            {
                if (rows[r].Level != 0)
                {
                    continue;
                }
                rowList.Clear();
                rows[r].GetAllChildRows(rowList);
                for (int ri = 0; ri < rowList.Count; ri++)
                {
                    AlfaValue vt = rowList[ri][iTarget];
                    if (!vt.Defined())
                    {
                        rowList[ri][iTarget] = new AlfaRefImageValue();
                    }
                    else
                    {
                        // A String cell is turned into a reference built from its text. Any other
                        // cell type leaves rv empty, and an empty reference becomes an empty
                        // RefImage value rather than one with a caption.
                        AlfaReference rv = AlfaReference.Empty;
                        string cv = "";
                        if (vt.Type == AlfaValueType.Reference)
                        {
                            rv = ((AlfaRefValue)vt).Datum;
                        }
                        else if (vt.Type == AlfaValueType.String)
                        {
                            rv = new AlfaReference(((AlfaStrValue)vt).Datum);
                        }
                        if (rv.IsEmpty)
                        {
                            rowList[ri][iTarget] = new AlfaRefImageValue();
                        }
                        else
                        {
                            // The caption uses translated text only, joined by aSep with undefined
                            // cells skipped. For example, sources "Name,Code" holding "Pump" and
                            // "P1" with aSep " - " give the caption "Pump - P1".
                            for (int c = 0; c < sources.Count; c++)
                            {
                                AlfaValue v = rowList[ri][sources[c]];
                                if (!v.Defined())
                                {
                                    continue;
                                }
                                if (cv != "")
                                {
                                    cv += aSep;
                                }
                                cv += v.ToTranslatedString();
                            }
                            vt = new AlfaRefImageValue(new AlfaRefImage(rv, cv));
                            rowList[ri][iTarget] = vt;
                        }
                    }
                }
            }
            // Sources are removed after the loop so that the indices in sources and iTarget stay
            // valid while cells are read.
            for (int l = 0; l < sourceCols.Count; l++)
            {
                RemoveColumn(sourceCols[l]);
                SortColumns.Remove(sourceCols[l]);
            }
        }

        /// <summary>
        /// Same as JoinColumnsToRefImage, except that the caption comes from GetFormatImage with
        /// aFormatStr rather than from a separator join. Unlike JoinColumnsFormat, the format
        /// string here does not go through ReplaceUnits.
        /// </summary>
        public void JoinColumnsToRefImageWithFormat(string srcCols, string refCol, string aFormatStr)
        {
            if (srcCols == refCol)
            {
                return;
            }
            int iTarget = Columns.IndexOf(refCol);
            if (iTarget == -1)
            {
                return;
            }
            AlfaStrArray sourceCols = new AlfaStrArray(srcCols, ',');
            sourceCols.Remove(refCol);
            AlfaIntArray sources = new AlfaIntArray();
            for (int c = sourceCols.Count - 1; c >= 0; c--)
            {
                int iSource = Columns.IndexOf(sourceCols[c]);
                if (iSource == -1)
                {
                    sourceCols.RemoveAt(c);
                    continue;
                }
                sources.Insert(0, iSource);
            }
            if (sourceCols.Count == 0)
            {
                return;
            }
            if ((valueTypes[iTarget] != AlfaValueType.Reference) && (valueTypes[iTarget] != AlfaValueType.String))
            {
                return;
            }
            // Retyped before the loop; each collected cell is then replaced by a RefImage value,
            // which is empty when the cell is undefined or yields no reference.
            valueTypes[iTarget] = AlfaValueType.RefImage;
            AlfaDataSetRowArray rowList = new AlfaDataSetRowArray();
            for (int r = 0; r < rows.Count; r++)
            {
                if (rows[r].Level != 0)
                {
                    continue;
                }
                rowList.Clear();
                rows[r].GetAllChildRows(rowList);
                for (int ri = 0; ri < rowList.Count; ri++)
                {
                    AlfaValue vt = rowList[ri][iTarget];
                    if (!vt.Defined())
                    {
                        rowList[ri][iTarget] = new AlfaRefImageValue();
                    }
                    else
                    {
                        AlfaReference rv = AlfaReference.Empty;
                        if (vt.Type == AlfaValueType.Reference)
                        {
                            rv = ((AlfaRefValue)vt).Datum;
                        }
                        else if (vt.Type == AlfaValueType.String)
                        {
                            rv = new AlfaReference(((AlfaStrValue)vt).Datum);
                        }
                        if (rv.IsEmpty)
                        {
                            rowList[ri][iTarget] = new AlfaRefImageValue();
                        }
                        else
                        {
                            // GetFormatImage is called only for cells that produced a non-empty
                            // reference.
                            string cv = GetFormatImage(rowList[ri], sources, aFormatStr);
                            vt = new AlfaRefImageValue(new AlfaRefImage(rv, cv));
                            rowList[ri][iTarget] = vt;
                        }
                    }
                }
            }
            for (int l = 0; l < sourceCols.Count; l++)
            {
                RemoveColumn(sourceCols[l]);
                SortColumns.Remove(sourceCols[l]);
            }
        }

        /// <summary>
        /// Builds each row's Category from the listed columns without removing any column. Unknown
        /// names are dropped, and if none remain nothing changes.
        /// </summary>
        public void SetRowCategoriesFromColumns(string aSrcCols)
        {
            AlfaStrArray sourceCols = new AlfaStrArray(aSrcCols, ',');
            AlfaIntArray sources = new AlfaIntArray();
            for (int c = sourceCols.Count - 1; c >= 0; c--)
            {
                int iSource = Columns.IndexOf(sourceCols[c]);
                if (iSource == -1)
                {
                    sourceCols.RemoveAt(c);
                    continue;
                }
                sources.Insert(0, iSource);
            }
            if (sourceCols.Count == 0)
            {
                return;
            }
            AlfaDataSetRowArray rowList = new AlfaDataSetRowArray();
            for (int r = 0; r < rows.Count; r++)
            {
                if (rows[r].Level != 0)
                {
                    continue;
                }
                rowList.Clear();
                rows[r].GetAllChildRows(rowList);
                for (int ri = 0; ri < rowList.Count; ri++)
                {
                    string cv = "";
                    // Undefined cells and cells whose text is empty are both skipped, so no empty
                    // entries or doubled commas appear. Columns "Area,Type" holding "North" and ""
                    // give the category "North".
                    for (int c = 0; c < sources.Count; c++)
                    {
                        AlfaValue v = rowList[ri][sources[c]];
                        if (!v.Defined())
                        {
                            continue;
                        }
                        string s = v.ToString();
                        if (string.IsNullOrEmpty(s))
                        {
                            continue;
                        }
                        if (cv != "")
                        {
                            cv += ",";
                        }
                        cv += s;
                    }
                    // A row whose sources yield no text keeps its existing Category instead of
                    // having it set to an empty string.
                    if (!string.IsNullOrEmpty(cv))
                    {
                        rowList[ri].Category = cv;
                    }
                }
            }
        }

        /// <summary>
        /// Surrounds each defined cell of one column with a prefix and a suffix, on both the plain
        /// and the translated text. An unknown column name is ignored, and the column's entry in
        /// valueTypes is not changed.
        /// </summary>
        public void WrapColumn(string aColName, string aPrefix, string aSuffix)
        {
            int iCol = Columns.IndexOf(aColName);
            if (iCol == -1)
            {
                return;
            }
            AlfaDataSetRowArray rowList = new AlfaDataSetRowArray();
            for (int r = 0; r < rows.Count; r++)
            {
                if (rows[r].Level != 0)
                {
                    continue;
                }
                rowList.Clear();
                rows[r].GetAllChildRows(rowList);
                for (int ri = 0; ri < rowList.Count; ri++)
                {
                    AlfaValue vt = rowList[ri][iCol];
                    string cv = "";
                    string cv2 = "";
                    // Undefined cells stay undefined rather than becoming just the prefix and
                    // suffix.
                    if (!vt.Defined())
                    {
                        continue;
                    }
                    if (!string.IsNullOrEmpty(aPrefix))
                    {
                        cv += aPrefix;
                        cv2 += aPrefix;
                    }
                    // With prefix "(" and suffix " m)", a cell whose text is "12" becomes "(12
                    // m)". A null or empty prefix or suffix adds nothing.
                    cv += vt.ToString();
                    cv2 += vt.ToTranslatedString();
                    if (!string.IsNullOrEmpty(aSuffix))
                    {
                        cv += aSuffix;
                        cv2 += aSuffix;
                    }
                    vt.Set(cv);
                    if (!string.IsNullOrEmpty(cv2))
                    {
                        vt.TranslatedDatum = cv2;
                    }
                }
            }
        }

        /// <summary>
        /// Drops the column info for one column from dsInfo. When there is no dsInfo the call
        /// returns at once, even for an unknown name; when dsInfo exists, an unknown column name
        /// throws.
        /// </summary>
        public void RemoveColInfo(string aColName)
        {
            if (dsInfo == null)
            {
                return;
            }
            int iCol = columns.IndexOf(aColName);
            if (iCol == -1)
            {
                throw new AlfaCoreException(Tr.Translate("Invalid column name: ") + aColName);
            }
            // Entries are visited from the last one backwards. The first entry whose ColIndex
            // equals iCol is removed and the loop stops. Every entry visited before that match is
            // passed RemoveColInfo(iCol), and entries in front of the match are not visited.
            for (int r = dsInfo.Columns.Count - 1; r >= 0; r--)
            {
                if (dsInfo.Columns[r].ColIndex == iCol)
                {
                    dsInfo.Columns.RemoveAt(r);
                    break;
                }
                dsInfo.Columns[r].RemoveColInfo(iCol);
            }
        }

        /// <summary>
        /// Unlike RemoveColInfo, a null dsInfo is an error here, as is an unknown column name; the
        /// lookup by index is handed to dsInfo.GetColInfo.
        /// </summary>
        public AlfaDataSetColInfo GetColInfo(string aColName)
        {
            if (dsInfo == null)
            {
                throw new AlfaCoreException(Tr.Translate("Data Set Info property is null."));
            }
            int iCol = columns.IndexOf(aColName);
            if (iCol == -1)
            {
                throw new AlfaCoreException(Tr.Translate("Invalid column name: ") + aColName);
            }
            return dsInfo.GetColInfo(iCol);
        }

        /// <summary>
        /// Resolves the name and searches by index. Throws on an unknown column and returns null
        /// when no row matches.
        /// </summary>
        public AlfaDataSetRow FindRowByValue(string aColName, AlfaValue aVal)
        {
            int iCol = columns.IndexOf(aColName);
            if (iCol == -1)
            {
                throw new AlfaCoreException(Tr.Translate("Invalid column name: ") + aColName);
            }
            return FindRowByValue(iCol, aVal);
        }
        /// <summary>
        /// The typed overloads wrap the argument in the matching value class, so a search matches
        /// only cells of that exact value type; for example, an int 5 is not found in a column
        /// holding the real value 5.0.
        /// </summary>
        public AlfaDataSetRow FindRowByValue(string aColName, string aStr)
        {
            int iCol = columns.IndexOf(aColName);
            if (iCol == -1)
            {
                throw new AlfaCoreException(Tr.Translate("Invalid column name: ") + aColName);
            }
            return FindRowByValue(iCol, new AlfaStrValue(aStr));
        }
        public AlfaDataSetRow FindRowByValue(string aColName, int aVal)
        {
            int iCol = columns.IndexOf(aColName);
            if (iCol == -1)
            {
                throw new AlfaCoreException(Tr.Translate("Invalid column name: ") + aColName);
            }
            return FindRowByValue(iCol, new AlfaIntValue(aVal));
        }
        public AlfaDataSetRow FindRowByValue(string aColName, double aVal)
        {
            int iCol = columns.IndexOf(aColName);
            if (iCol == -1)
            {
                throw new AlfaCoreException(Tr.Translate("Invalid column name: ") + aColName);
            }
            return FindRowByValue(iCol, new AlfaRealValue(aVal));
        }
        public AlfaDataSetRow FindRowByValue(string aColName, DateTime aVal)
        {
            int iCol = columns.IndexOf(aColName);
            if (iCol == -1)
            {
                throw new AlfaCoreException(Tr.Translate("Invalid column name: ") + aColName);
            }
            return FindRowByValue(iCol, new AlfaDateTimeValue(aVal));
        }
        public AlfaDataSetRow FindRowByValue(string aColName, AlfaReference aRef)
        {
            int iCol = columns.IndexOf(aColName);
            if (iCol == -1)
            {
                throw new AlfaCoreException(Tr.Translate("Invalid column name: ") + aColName);
            }
            return FindRowByValue(iCol, new AlfaRefValue(aRef));
        }
        /// <summary>
        /// Linear scan over the whole row list with no Level filter, returning the first match. Two
        /// undefined cells match each other, and a defined and an undefined cell never match.
        /// Defined cells match only when their Type is equal and Datum.Equals holds.
        /// </summary>
        public AlfaDataSetRow FindRowByValue(int iCol, AlfaValue aVal)
        {
            for (int r = 0; r < rows.Count; r++)
            {
                AlfaValue vt = rows[r].Values[iCol];
                if (!vt.Defined())
                {
                    if (!aVal.Defined())
                    {
                        return rows[r];
                    }
                }
                else if (aVal.Defined())
                {
                    if ((vt.Type == aVal.Type) && vt.Datum.Equals(aVal.Datum))
                    {
                        return rows[r];
                    }
                }
            }
            return null;
        }

        public AlfaDataSetRow FindByTag(object anObj)
        {
            // anObj must not be null, because GetType is called on it before the loop. Rows whose
            // Tag is null are skipped.
            Type t = anObj.GetType();
            for (int r = 0; r < rows.Count; r++)
            {
                AlfaDataSetRow row = rows[r];
                if (row.Tag == null)
                {
                    continue;
                }
                // The runtime type of the tag must equal that of anObj exactly, so a tag of a
                // derived type is skipped even when its Equals would accept anObj.
                if (row.Tag.GetType() != t)
                {
                    continue;
                }
                if (row.Tag.Equals(anObj))
                {
                    return row;
                }
            }
            return null;
        }

        /// <summary>
        /// Collects, in index order, every row whose Reference equals aRef, reading rows through
        /// Count and the indexer. When nothing matches, the result is an empty list, not null.
        /// </summary>
        public List<AlfaDataSetRow> FindRowsByReference(AlfaReference aRef)
        {
            List<AlfaDataSetRow> aList = new List<AlfaDataSetRow>();
            for (int r = 0; r < Count; r++)
            {
                AlfaDataSetRow adsr = this[r];
                if (!adsr.Reference.Equals(aRef))
                {
                    continue;
                }
                aList.Add(adsr);
            }
            return aList;
        }

        /// <summary>
        /// Only rows with Level 0 are asked, and each searches its own hierarchy through
        /// GetRowById. The first hit is returned, or null if there is none.
        /// </summary>
        public AlfaDataSetRow FindRowByRowID(int aRowId)
        {
            for (int r = 0; r < rows.Count; r++)
            {
                AlfaDataSetRow row = rows[r];
                if (row.Level != 0)
                {
                    continue;
                }
                AlfaDataSetRow row2 = row.GetRowById(aRowId);
                if (row2 != null)
                {
                    return row2;
                }
            }
            return null;
        }

        /// <summary>
        /// Matches row IDs against the flat row list without calling GetRowById. The result follows
        /// row order, not the order of rowsId, and an ID listed twice still yields each matching
        /// row once.
        /// </summary>
        public AlfaDataSetRowArray FindRowsByRowID(AlfaIntArray rowsId)
        {
            AlfaDataSetRowArray res = new AlfaDataSetRowArray();
            for (int r = 0; r < rows.Count; r++)
            {
                AlfaDataSetRow row = rows[r];
                if (rowsId.IndexOf(row.RowID) == -1)
                {
                    continue;
                }
                res.Add(row);
            }
            return res;
        }
        /// <summary>
        /// Index form of FindRowByValue with the same matching rules. Returns the position in the
        /// row list, or -1 when no row matches.
        /// </summary>
        public int FindRowIndexByValue(int iCol, AlfaValue aVal)
        {
            for (int r = 0; r < rows.Count; r++)
            {
                AlfaValue vt = rows[r].Values[iCol];
                if (!vt.Defined())
                {
                    if (!aVal.Defined())
                    {
                        return r;
                    }
                }
                else if (aVal.Defined())
                {
                    if ((vt.Type == aVal.Type) && vt.Datum.Equals(aVal.Datum))
                    {
                        return r;
                    }
                }
            }
            return -1;
        }
        /// <summary>
        /// Throws on an unknown column name. The typed overloads below wrap their argument in the
        /// matching value class, so a match requires that exact value type.
        /// </summary>
        public int FindRowIndexByValue(string aColName, AlfaValue aVal)
        {
            int iCol = columns.IndexOf(aColName);
            if (iCol == -1)
            {
                throw new AlfaCoreException(Tr.Translate("Invalid column name: ") + aColName);
            }
            return FindRowIndexByValue(iCol, aVal);
        }
        public int FindRowIndexByValue(string aColName, string aStr)
        {
            int iCol = columns.IndexOf(aColName);
            if (iCol == -1)
            {
                throw new AlfaCoreException(Tr.Translate("Invalid column name: ") + aColName);
            }
            return FindRowIndexByValue(iCol, new AlfaStrValue(aStr));
        }
        public int FindRowIndexByValue(string aColName, int aVal)
        {
            int iCol = columns.IndexOf(aColName);
            if (iCol == -1)
            {
                throw new AlfaCoreException(Tr.Translate("Invalid column name: ") + aColName);
            }
            return FindRowIndexByValue(iCol, new AlfaIntValue(aVal));
        }
        public int FindRowIndexByValue(string aColName, double aVal)
        {
            int iCol = columns.IndexOf(aColName);
            if (iCol == -1)
            {
                throw new AlfaCoreException(Tr.Translate("Invalid column name: ") + aColName);
            }
            return FindRowIndexByValue(iCol, new AlfaRealValue(aVal));
        }
        public int FindRowIndexByValue(string aColName, DateTime aVal)
        {
            int iCol = columns.IndexOf(aColName);
            if (iCol == -1)
            {
                throw new AlfaCoreException(Tr.Translate("Invalid column name: ") + aColName);
            }
            return FindRowIndexByValue(iCol, new AlfaDateTimeValue(aVal));
        }
        public int FindRowIndexByValue(string aColName, AlfaReference aRef)
        {
            int iCol = columns.IndexOf(aColName);
            if (iCol == -1)
            {
                throw new AlfaCoreException(Tr.Translate("Invalid column name: ") + aColName);
            }
            return FindRowIndexByValue(iCol, new AlfaRefValue(aRef));
        }

        /// <summary>
        /// Returns all matches in row order, as an empty array when there are none; an unknown
        /// column name throws.
        /// </summary>
        public AlfaDataSetRowArray FindRowsByValue(string aColName, AlfaValue aVal)
        {
            int iCol = columns.IndexOf(aColName);
            if (iCol == -1)
            {
                throw new AlfaCoreException(Tr.Translate("Invalid column name: ") + aColName);
            }
            return FindRowsByValue(iCol, aVal);
        }

        public AlfaDataSetRowArray FindRowsByValue(string aColName, string aVal)
        {
            int iCol = columns.IndexOf(aColName);
            if (iCol == -1)
            {
                throw new AlfaCoreException(Tr.Translate("Invalid column name: ") + aColName);
            }
            return FindRowsByValue(iCol, new AlfaStrValue(aVal));
        }

        public AlfaDataSetRowArray FindRowsByValue(string aColName, AlfaReference aVal)
        {
            int iCol = columns.IndexOf(aColName);
            if (iCol == -1)
            {
                throw new AlfaCoreException(Tr.Translate("Invalid column name: ") + aColName);
            }
            return FindRowsByValue(iCol, new AlfaRefValue(aVal));
        }

        public AlfaDataSetRowArray FindRowsByValue(string aColName, int aVal)
        {
            int iCol = columns.IndexOf(aColName);
            if (iCol == -1)
            {
                throw new AlfaCoreException(Tr.Translate("Invalid column name: ") + aColName);
            }
            return FindRowsByValue(iCol, new AlfaIntValue(aVal));
        }

        /// <summary>
        /// Uses the same matching as FindRowByValue but keeps every hit. An undefined cell is added
        /// only when aVal is undefined too. The check that follows cannot add that row a second
        /// time: it runs only for a defined aVal, and for a defined aVal an undefined cell has
        /// already been skipped by continue.
        /// </summary>
        public AlfaDataSetRowArray FindRowsByValue(int iCol, AlfaValue aVal)
        {
            AlfaDataSetRowArray res = new AlfaDataSetRowArray();
            for (int r = 0; r < rows.Count; r++)
            {
                AlfaValue vt = rows[r].Values[iCol];
                if (!vt.Defined())
                {
                    if (aVal.Defined())
                    {
                        continue;
                    }
                    res.Add(rows[r]);
                }
                if (aVal.Defined())
                {
                    if ((vt.Type == aVal.Type) && vt.Datum.Equals(aVal.Datum))
                    {
                        res.Add(rows[r]);
                    }
                }
            }
            return res;
        }

        /// <summary>
        /// Clears repeated values down each listed column. A cell is cleared when its datum equals
        /// that of the last uncleared cell above it, with no null datum in between. For the column
        /// A, A, B, B, A the result is A, empty, B, empty, A.
        /// </summary>
        public void ClearEqualValues(string aColNames)
        {
            AlfaStrArray aColList = new AlfaStrArray(aColNames, ',');
            // Columns are handled one at a time, so an unknown name throws only after the columns
            // listed before it have already been cleared.
            for (int co = 0; co < aColList.Count; co++)
            {
                int iCol = columns.IndexOf(aColList[co]);
                if (iCol == -1)
                {
                    throw new AlfaCoreException(String.Format(Tr.Translate("Column {0} does not exist."), aColList[co]));
                }
                object prevObj = null;
                for (int r = 0; r < Count; r++)
                {
                    AlfaValue val = rows[r][iCol];
                    object obj = val.Datum;
                    // A null datum breaks the chain, so in A, null, A the second A is kept.
                    if (obj is null)
                    {
                        prevObj = null;
                        continue;
                    }
                    // prevObj is not reassigned after a clear, but it already equals obj, so A, A,
                    // A becomes A, empty, empty.
                    if ((prevObj is not null) && obj.Equals(prevObj))
                    {
                        val.Clear();
                        continue;
                    }
                    prevObj = obj;
                }
            }
        }

        public void ApplyRights()
        {
        }

        /// <summary>
        /// Creates info only when none exists, so an existing dsInfo and its column infos are never
        /// replaced. Each column then gets a column info whose caption is the translated column
        /// name.
        /// </summary>
        public void CreateDefaultInfo()
        {
            if (dsInfo == null)
            {
                dsInfo = new AlfaDataSetInfo();

                CreateDefaultColInfos(true);
            }
        }

        /// <summary>
        /// Adds one column info per column, in column order, pairing each caption with its column
        /// index. Captions go through Tr.TranslateMM only when bTranslate is set.
        /// </summary>
        private void CreateDefaultColInfos(bool bTranslate)
        {
            for (int i = 0; i < columns.Count; i++)
            {
                string sColName = columns[i];
                string sColCaption = bTranslate ? Tr.TranslateMM(sColName) : sColName;
                dsInfo.CreateColInfo(sColCaption, i);
            }
        }
        /// <summary>
        /// Same as CreateDefaultInfo, but the raw column names are used as captions.
        /// </summary>
        public void CreateDefaultInfoNoTranslation()
        {
            if (dsInfo == null)
            {
                dsInfo = new AlfaDataSetInfo();

                CreateDefaultColInfos(false);
            }
        }

        /// <summary>
        /// Out-of-range row or column indices are ignored here, whereas the CreateCellInfo
        /// overloads throw for them.
        /// </summary>
        public void RemoveCellInfo(int iRow, int iCol)
        {
            if ((iRow < 0) || (iRow >= Rows.Count))
            {
                return;
            }
            if ((iCol < 0) || (iCol >= columns.Count))
            {
                return;
            }
            rows[iRow].RemoveCellInfo(iCol);
        }

        /// <summary>
        /// Checks both indices, throwing if either is out of range, then lets the row create the
        /// cell info with the read-only flag.
        /// </summary>
        public AlfaDataSetCellInfo CreateCellInfo(int iRow, int iCol, bool bReadOnly)
        {
            if ((iRow < 0) || (iRow >= Rows.Count))
            {
                throw new AlfaCoreException(Tr.Translate("Row index out of range."));
            }
            if ((iCol < 0) || (iCol >= columns.Count))
            {
                throw new AlfaCoreException(Tr.Translate("Column index out of range."));
            }
            return rows[iRow].CreateCellInfo(iCol, bReadOnly);
        }

        /// <summary>
        /// Range-checked like the other overloads, then handed to the row's CreateCellInfo together
        /// with aRange.
        /// </summary>
        public AlfaDataSetCellInfo CreateCellInfo(int iRow, int iCol, AlfaDataSet aRange)
        {
            if ((iRow < 0) || (iRow >= Rows.Count))
            {
                throw new AlfaCoreException(Tr.Translate("Row index out of range."));
            }
            if ((iCol < 0) || (iCol >= columns.Count))
            {
                throw new AlfaCoreException(Tr.Translate("Column index out of range."));
            }
            return rows[iRow].CreateCellInfo(iCol, aRange);
        }

        /// <summary>
        /// Range-checked like the other overloads; the row creates the cell info with the given
        /// fore and back colors.
        /// </summary>
        public AlfaDataSetCellInfo CreateCellInfo(int iRow, int iCol, Color aForeColor, Color aBackColor)
        {
            if ((iRow < 0) || (iRow >= Rows.Count))
            {
                throw new AlfaCoreException(Tr.Translate("Row index out of range."));
            }
            if ((iCol < 0) || (iCol >= columns.Count))
            {
                throw new AlfaCoreException(Tr.Translate("Column index out of range."));
            }
            return rows[iRow].CreateCellInfo(iCol, aForeColor, aBackColor);
        }

        /// <summary>
        /// The row creates the cell info without extra settings, and the subtype is then assigned
        /// on the returned object.
        /// </summary>
        public AlfaDataSetCellInfo CreateCellInfo(int iRow, int iCol, AlfaDataSetColSubType aSubType)
        {
            if ((iRow < 0) || (iRow >= Rows.Count))
            {
                throw new AlfaCoreException(Tr.Translate("Row index out of range."));
            }
            if ((iCol < 0) || (iCol >= columns.Count))
            {
                throw new AlfaCoreException(Tr.Translate("Column index out of range."));
            }
            AlfaDataSetCellInfo dsci = rows[iRow].CreateCellInfo(iCol);
            dsci.SubType = aSubType;
            return dsci;
        }

        /// <summary>
        /// Returns null for out-of-range indices instead of throwing, so callers such as
        /// MakeDataSetReadOnly can probe any position.
        /// </summary>
        public AlfaDataSetCellInfo GetCellInfo(int iRow, int iCol)
        {
            if ((iRow < 0) || (iRow >= Rows.Count))
            {
                return null;
            }
            if ((iCol < 0) || (iCol >= columns.Count))
            {
                return null;
            }
            return rows[iRow].GetCellInfo(iCol);
        }

        /// <summary>
        /// Marks every column info read-only when Info is present, then sets ReadOnly on each cell
        /// info that already exists. Cells without a cell info do not get one created.
        /// </summary>
        public void MakeDataSetReadOnly()
        {
            if (Info != null)
            {
                for (int cind = 0; cind < Info.Columns.Count; cind++)
                {
                    Info.Columns[cind].SetReadOnly(true);
                }
            }
            for (int rind = 0; rind < Count; rind++)
            {
                for (int cind = 0; cind < Columns.Count; cind++)
                {
                    AlfaDataSetCellInfo dsii = GetCellInfo(rind, cind);
                    if (dsii == null)
                    {
                        continue;
                    }
                    dsii.ReadOnly = true;
                }
            }
        }
    }
}
