/*
 * Gives the data set its row and column helpers: building a flat list from tree rows, collecting
 * row references and email cells, composing display images of rows from their values, filling
 * format strings, picking default column widths, pruning entries of parallel array columns,
 * pulling out column contents, resolving cell display info, and writing or clearing whole columns.
 * Nearly every method walks the shared rows list by index and resolves column names through the
 * columns list. So the row order set by InsertTreeRow, Reverse or SortByClass decides both the
 * order of results and which row an index means. The image builders share one joining rule:
 * translated text is preferred, Bindata and StringArray cells are skipped, and the separator goes
 * only between non-empty parts.
 */
namespace AlfaCore;

using QuanoLix;
using Novell.Directory.Ldap;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Printing;
using System.Linq;

public partial class AlfaDataSet : IDisposable
{
    /// <summary>
    /// Appends the row to the end of rows. Only if the row is expanded and has children, each child
    /// then follows in order by the same rule, which gives a depth-first list. For A (expanded)
    /// with children B (collapsed, with child C) and D, the order is A, B, D; C is left out because
    /// its parent B is collapsed. Nothing is cleared first.
    /// </summary>
    public void InsertTreeRow(AlfaDataSetRow aRow)
    {
        rows.Add(aRow);
        if ((aRow.IsExpanded) && (aRow.Rows != null))
        {
            for (int i = 0; i < aRow.Rows.Count; i++)
            {
                this.InsertTreeRow(aRow.Rows[i]);
            }
        }
    }

    //---------------------------------------------------------------
    public AlfaRefArray GetRowsReferences()
    {
        // One reference per row in current row order, so position i in the result matches row
        // index i.
        AlfaRefArray result = new AlfaRefArray();
        for (int i = 0; i < rows.Count; i++)
        {
            result.Add(rows[i].Reference);
        }

        return result;
    }

    //---------------------------------------------------------------
    public AlfaStrArray GetAllEmailValues()
    {
        // Adds one entry per Email-typed cell, row by row and column by column within a row. An
        // undefined email cell adds an empty string, so the count stays one per cell. With two
        // rows and two Email columns the result has four entries, and the first two come from row
        // 0. The type is read from each cell's value, not from the column.
        AlfaStrArray result = new AlfaStrArray();
        for (int i = 0; i < rows.Count; i++)
        {
            for (int j = 0; j < columns.Count; j++)
            {
                AlfaValue valueEmail = GetData(i, columns[j]);
                if (valueEmail.Type == AlfaValueType.Email)
                {
                    if ((valueEmail != null) && (valueEmail.Defined()))
                    {
                        result.Add((string)valueEmail.Datum);
                    }
                    else
                    {
                        result.Add("");
                    }
                }
            }
        }

        return result;
    }

    //--------------------------------------------------------------
    public AlfaRefArray GetRowsReferences(int iStartPos, int iCount)
    {
        //---------------------------------------------------------------

        AlfaRefArray result = new AlfaRefArray();
        // A start outside 0 to Count-1 gives an empty array rather than an exception.
        if ((iStartPos < 0) || (iStartPos >= rows.Count))
        {
            return result;
        }

        // The end is clamped to the row count, so a count that runs past the last row is cut
        // short. Start 5, count 10 and 8 rows give rows 5, 6 and 7. A zero or negative count puts
        // the end at or before the start and returns nothing.
        int iEndPos = iStartPos + iCount;
        iEndPos = Math.Min(iEndPos, rows.Count);
        for (int i = iStartPos; i < iEndPos; i++)
        {
            result.Add(rows[i].Reference);
        }

        return result;
    }

    //---------------------------------------------------------------
    public void Reverse()
    {
        //---------------------------------------------------------------
        AlfaDataSetRowArray newRows = new AlfaDataSetRowArray(this.Count);
        // Builds a new array from last to first and swaps it in. The same row objects are kept and
        // only their order flips, so row 0 becomes the former last row for every index-based
        // caller.
        for (int i = (rows.Count-1); i >= 0; i--)
        {
            newRows.Add(rows[i]);
        }

        rows = newRows;
    }

    //--------------------------------------------------------------
    public AlfaRefImage GetRefImageByInfo(int index, string aSep)
    {
        //---------------------------------------------------------------
        return GetRefImageByInfo(index, aSep, true);        
    }

    //---------------------------------------------------------------
    public AlfaRefImage GetRefImageByInfo(int index, string aSep, bool bGetTranslated)
    {
        //---------------------------------------------------------------
        if (dsInfo != null)
        {
            // Composes the image from the end columns of dsInfo in their layout order, so the
            // image follows the layout rather than the raw value order. index must be a valid row
            // index; otherwise rows[index] throws.
            AlfaDataSetRow row = rows[index];
            AlfaRefImage refImage = new AlfaRefImage(row.Reference);

            AlfaDataSetColInfoArray cols = dsInfo.GetEndColumns();
            // With no end columns, the plain image over all values is used and no columns are
            // excluded.
            if (cols.Count == 0)
            {
                return GetRefImage(index, aSep, bGetTranslated, null);
            }

            int iVals = 0;
    
            for (int i = 0; i < cols.Count; i++)
            {
                AlfaDataSetColInfo info = cols[i];
                // A ColIndex of -1 is skipped, and so is one at or past the row's value count, so
                // layout columns without backing data add nothing.
                if (info.ColIndex == -1)
                {
                    continue;
                }

                if (info.ColIndex >= row.Values.Count)
                {
                    continue;
                }

                AlfaValue val = rows[index].Values[info.ColIndex];
                // Bindata and StringArray values never appear in an image.
                if ((val.Type == AlfaValueType.Bindata) || (val.Type == AlfaValueType.StringArray))
                {
                    continue;
                }

                // Translated text wins when it is requested and present. It is appended without
                // trimming or an emptiness check, unlike the untranslated branch below.
                if ((bGetTranslated) && (val.TranslationDefined()))
                {
                    if ((refImage.Image != "") && (aSep != ""))
                    {
                        refImage.Image += aSep;
                    }

                    refImage.Image += val.ToTranslatedString();
                    iVals++;
                }
                else if (val.Defined())
                {
                    // Untranslated values are trimmed and dropped when blank, so the separator
                    // falls only between real parts. Values Smith, blank and John with separator
                    // ", " give "Smith, John".
                    string valStr = val.ToString().Trim();
                    if (valStr != "")
                    {
                        if ((refImage.Image != "") && (aSep != ""))
                        {
                            refImage.Image += aSep;
                        }

                        refImage.Image += valStr;
                        iVals++;
                    }
                }
            }

            return refImage;
        }

        // Without dsInfo, the image falls back to every value in stored order.
        return GetRefImage(index, aSep, bGetTranslated);
    }

    //--------------------------------------------------------------
    /// <summary>The row's reference with its column values joined by a blank.</summary>
    public AlfaRefImage GetRefImage(int index)
    {
        return GetRefImage(index, " ");
    }

    //--------------------------------------------------------------
    public AlfaRefImage GetRefImage(int index, string aSep)
    {
        //---------------------------------------------------------------
        return GetRefImage(index, aSep, true);
    }

    //---------------------------------------------------------------
    public AlfaRefImage GetRefImage(int index, string aSep, bool bGetTranslated, IList<int> anExceptColIndices = null)
    {
        // Walks all values in stored order and skips the indices listed in anExceptColIndices;
        // null means none are skipped. The joining rules match GetRefImageByInfo: Bindata and
        // StringArray are skipped, translation is preferred when bGetTranslated is set, plain
        // values are trimmed and blanks dropped, and aSep goes only between non-empty parts. An
        // empty aSep joins the parts directly.
        AlfaDataSetRow row = rows[index];
        AlfaRefImage refImage = new AlfaRefImage(row.Reference);

        int iVals = 0;
        // Contains is called once per value, so the cost grows with the number of excluded indices
        // times the number of values.
        IList<int> exceptColIndices = anExceptColIndices ?? Array.Empty<int>();
        for (int i = 0; i < row.Values.Count; i++)
        {
            if (exceptColIndices.Contains(i))
            {
                continue;
            }

            AlfaValue val = row.Values[i];
            if ((val.Type == AlfaValueType.Bindata) || (val.Type == AlfaValueType.StringArray))
            {
                continue;
            }

            if ((bGetTranslated) && (val.TranslationDefined()))
            {
                if ((refImage.Image != "") && (aSep != ""))
                {
                    refImage.Image += aSep;
                }

                refImage.Image += val.ToTranslatedString();
                iVals++;
            }
            else if (val.Defined())
            {
                string valStr = val.ToString().Trim();
                if (valStr != "")
                {
                    if ((refImage.Image != "") && (aSep != ""))
                    {
                        refImage.Image += aSep;
                    }

                    refImage.Image += valStr;
                    iVals++;
                }
            }
        }

        return refImage;
    }

    /// <summary>
    /// Image built from named columns with translation on; see the four-argument overload for how
    /// the names are resolved.
    /// </summary>
    public AlfaRefImage GetRefImage(int index, string aCols, string aSep)
    {
        return GetRefImage(index, aCols, aSep, true);
    }
    //---------------------------------------------------------------
    public AlfaRefImage GetRefImage(int index, string aCols, string aSep, bool bGetTranslated)
    {
        // aCols is a comma-separated list of column names. Names not found in columns are dropped
        // silently, and the matches keep the order given, so "Code,Name" puts Code first.
        AlfaStrArray colsToAdd = new AlfaStrArray(aCols, ',');
        AlfaIntArray iColsToAdd = new AlfaIntArray();

        
        for (int i = 0; i < colsToAdd.Count; i++)
        {
            int iCol = columns.IndexOf(colsToAdd[i]);
            if (iCol >= 0)
            {
                iColsToAdd.Add(iCol);
            }
        }

        // Unlike GetRefImages(string, bool), an empty match list is not replaced by all columns
        // here; it goes to row.Image as it is.
        AlfaDataSetRow row = rows[index];
        string image = row.Image(iColsToAdd, aSep, bGetTranslated);
        AlfaRefImage refImage = new AlfaRefImage(row.Reference);
        refImage.Image = image;

        return refImage;
    }

    /// <summary>
    /// One image per row over all values, with translation on.
    /// </summary>
    public AlfaRefImageArray GetRefImages()
    {
        return GetRefImages(true);
    }
    //---------------------------------------------------------------
    public AlfaRefImageArray GetRefImages(bool bGetTranslated)
    {
        // Capacity is preset to the row count, and entries line up with row indices.
        AlfaRefImageArray refImages = new AlfaRefImageArray(rows.Count);
        for (int i = 0; i < rows.Count; i++)
        {
            AlfaRefImage refImage = new AlfaRefImage(rows[i].Reference, rows[i].Image(bGetTranslated));
            refImages.Add(refImage);
        }

        return refImages;
    }

    public AlfaRefImageArray GetRefImages(string aCols)
    {
        return GetRefImages(aCols, true);
    }

    //---------------------------------------------------------------
    public AlfaRefImageArray GetRefImages(string aCols, bool bGetTranslated)
    {
        // Column names resolve as in GetRefImage(int, string, string, bool): names that are not
        // found are dropped.
        AlfaStrArray colsToAdd = new AlfaStrArray(aCols, ',');
        AlfaIntArray iColsToAdd = new AlfaIntArray();

        
        for (int i = 0; i < colsToAdd.Count; i++)
        {
            int iCol = columns.IndexOf(colsToAdd[i]);
            if (iCol >= 0)
            {
                iColsToAdd.Add(iCol);
            }
        }

        // If none of the names match, every row falls back to its full image instead of an empty
        // one.
        if (iColsToAdd.Count == 0)
        {
            return GetRefImages(bGetTranslated);
        }

        AlfaRefImageArray refImages = new AlfaRefImageArray(rows.Count);
        for (int i = 0; i < rows.Count; i++)
        {
            AlfaRefImage refImage = new AlfaRefImage(rows[i].Reference, rows[i].Image(iColsToAdd, bGetTranslated));
            refImages.Add(refImage);
        }

        return refImages;
    }


    //--------------------------------------------------------------
    public string GetFormatImage(int index, AlfaStrArray aCols, string aFormatStr)
    {
        // When ms is set and a format string is given, the format string first goes through
        // ReplaceUnits, before any placeholders are filled.
        if ((ms != null) && (aFormatStr != ""))
        {
            aFormatStr = ms.Solution.CustomUnitManager.ReplaceUnits(aFormatStr);
        }
        
        // There are two modes. With a format string, each {ColumnName} placeholder is replaced by
        // that column's value. With an empty one, the values are joined by single spaces in aCols
        // order.
        bool bUseFormatStr = (aFormatStr != "");
        string result = aFormatStr;

        
        for (int i = 0; i < aCols.Count; i++)
        {            
            string sColName = aCols[i];
            // A name missing from the dataset has its placeholder removed, so its raw braces do
            // not show in the output; in join mode it adds nothing.
            if (columns.IndexOf(sColName) == -1)
            {
                if (bUseFormatStr)
                {
                    result = result.Replace("{" + sColName + "}", "");
                }

                continue;
            }

            AlfaValue value = GetValue(index, sColName);
            // A value with neither a defined datum nor a translation is treated like a missing
            // column. Format "{Name} ({Code})" with Name Box and Code undefined gives "Box ()".
            if ((value == null) || ((!value.Defined()) && (!value.TranslationDefined())))
            {
                if (bUseFormatStr)
                {
                    result = result.Replace("{" + sColName + "}", "");
                }

                continue;
            }

            // Every value is rendered with ToTranslatedString, and the <ClassCaption> column gets
            // a further pass through Tr.TranslateMM.
            string sValue = value.ToTranslatedString();
            if (sColName.Equals("<ClassCaption>"))
            {
                sValue = Tr.TranslateMM(sValue);
            }

            if (bUseFormatStr)
            {
                result = result.Replace("{" + sColName + "}", sValue);
            }
            else
            {
                // In join mode a space goes only before parts after the first, so Box and 12 give
                // "Box 12".
                if (result != "")
                {
                    result += " ";
                }

                result += sValue;
            }
        }

        return result;
    }

    //--------------------------------------------------------------
    public string GetFormatImage(AlfaDataSetRow aRow, AlfaIntArray aCols, string aFormatStr)
    {
        //---------------------------------------------------------------
        bool bUseFormatStr = (aFormatStr != "");
        // Works in the same two modes as the index overload, but values come from aRow by column
        // index and aCols holds indices into columns. ReplaceUnits is not applied here. aCols
        // entries are used as column indices without a range check.
        string result = aFormatStr;

        
        for (int i = 0; i < aCols.Count; i++)
        {            
            int iCol = aCols[i];
            string sColName = columns[iCol];

            AlfaValue value = aRow[iCol];
            // An empty value removes the name placeholder in format mode and adds nothing in join
            // mode.
            if ((value == null) || ((!value.Defined()) && (!value.TranslationDefined())))
            {
                if (bUseFormatStr)
                {
                    result = result.Replace("{" + sColName + "}", "");
                }

                continue;
            }

            string sValue = value.ToTranslatedString();
            if (sColName.Equals("<ClassCaption>"))
            {
                sValue = Tr.TranslateMM(sValue);
            }

            if (bUseFormatStr)
            {
                // The index key {#n} takes precedence. If the format holds {#3}, column 3's value
                // fills it and that column's {name} placeholder stays as it is; otherwise the name
                // placeholder is filled.
                string key = "{#" + iCol + "}";
                if (result.IndexOf(key) != -1)
                {
                    result = result.Replace(key ,sValue);
                }
                else
                {
                    result = result.Replace("{" + sColName + "}", sValue);
                }
            }
            else
            {
                if (result != "")
                {
                    result += " ";
                }

                result += sValue;
            }
        }

        return result;
    }

    //---------------------------------------------------------------
    public static int GetDataSetColDefaultWidth(AlfaClass aClass, string aPropName)
    {
        //---------------------------------------------------------------
        return GetDataSetColDefaultWidth(aClass.GetProperty(aPropName));
    }

    //--------------------------------------------------------------
    public static int GetDataSetColDefaultWidth(AlfaProperty aProp)
    {
        //---------------------------------------------------------------
        if (aProp == null)
        {
            // A null property, including one passed through from the class overload, gets width
            // 30.
            return 30;
        }

        // These six system property names get the narrow width 10, whatever their type.
        if (aProp.Name == "ID")
        {
            return 10;
        }

        if (aProp.Name == "LevelID")
        {
            return 10;
        }

        if (aProp.Name == "Version")
        {
            return 10;
        }

        if (aProp.Name == "ObjectState")
        {
            return 10;
        }

        if (aProp.Name == "Status")
        {
            return 10;
        }

        if (aProp.Name == "ShortName")
        {
            return 10;
        }

        switch (aProp.Type)
        {
            case AlfaValueType.String:
            case AlfaValueType.RefImage:
                // String and RefImage widths step with the declared size: below 16 gives 10, 16 to
                // 63 gives 20, and 64 or more gives 50. A size of 40 gives 20.
                if (aProp.Size < 16)
                {
                    return 10;
                }
                else if (aProp.Size < 64)
                {
                    return 20;
                }
                else
                {
                    return 50;
                }

            // Integer, Boolean, Date, DateTime and Real properties always get 10.
            case AlfaValueType.Integer:
            case AlfaValueType.Boolean:
            case AlfaValueType.Date:
            case AlfaValueType.DateTime:
            case AlfaValueType.Real:
                return 10;
        }


        // Every other type, such as references or arrays, falls through to 50.
        return 50;

    }

    //--------------------------------------------------------------
    public void SortByClass()
    {
        //---------------------------------------------------------------
        rows.SortByClass();
    }

    //--------------------------------------------------------------
    public void RemoveSubRowsIfEqual(int iCol, string aVal)
    {
        //---------------------------------------------------------------
        for (int iRow = 0; iRow < rows.Count; iRow++)
        {
            // Treats the columns from iCol to the end as parallel arrays, where position k of each
            // array belongs to the same sub-row. For every row whose iCol cell is defined, each
            // sub-row whose iCol string equals aVal is removed from all defined array columns at
            // and after iCol. Columns before iCol are untouched.
            AlfaDataSetRow row = this[iRow];
            AlfaValue value = row.Values[iCol];
            // Undefined cells are skipped. A defined cell of any type other than StringArray
            // throws, possibly after earlier rows have already been pruned.
            if (value.Defined())
            {
                if (value.Type != AlfaValueType.StringArray)
                {
                   throw new AlfaCoreException(Tr.Translate("Invalid row value for operation."));   
                }

                AlfaStrArray colValues = ((AlfaStrCValue) value).Datum;
                // Walking from the last index down means each removal shifts only positions
                // already visited, so the remaining indices stay aligned. Strings a, b, a paired
                // with integers 1, 2, 3 and aVal a leave only b with 2.
                for (int iValue = (colValues.Count-1); iValue >=0; iValue--)
                {
                    // The string == operator compares ordinally and is case-sensitive.
                    if (colValues[iValue] == aVal)
                    {
                        // Every defined array column from iCol on must be at least as long as the
                        // iCol array, or RemoveAt throws.
                        for (int iCopyCol = iCol; iCopyCol < row.Values.Count; iCopyCol++)
                        {
                            AlfaValue valueToRemove = row.Values[iCopyCol];
                            if (valueToRemove.Defined())
                            {
                                // Only the five array types listed are shortened; values of any
                                // other type in the range are left alone.
                                switch (valueToRemove.Type)
                                {
                                    case AlfaValueType.StringArray:
                                        ((AlfaStrCValue) valueToRemove).Datum.RemoveAt(iValue);
                                        break;
               
                                    case AlfaValueType.ReferenceArray:
                                        ((AlfaRefCValue) valueToRemove).Datum.RemoveAt(iValue);
                                        break;
                                    
                                    case AlfaValueType.IntegerArray:
                                        ((AlfaIntCValue) valueToRemove).Datum.RemoveAt(iValue);
                                        break;
                                
                                    case AlfaValueType.RealArray:
                                        ((AlfaRealCValue) valueToRemove).Datum.RemoveAt(iValue);
                                        break;
                                          
                                    case AlfaValueType.DateTimeArray:
                                        ((AlfaDateTimeCValue) valueToRemove).Datum.RemoveAt(iValue);
                                        break;
                                    
                                }
                            }
                        }
                    }
                }
            }
        }
    }
    

    //--------------------------------------------------------------
    public void RemoveSubRowsIfNotEqual(int iCol, string aVal)
    {
        //---------------------------------------------------------------
        
        for (int iRow = 0; iRow < rows.Count; iRow++)
        {
            // Prunes the same way as RemoveSubRowsIfEqual, but keeps only the sub-rows whose iCol
            // string equals aVal. If aVal does not occur in a row, all of that row's sub-rows are
            // removed.
            AlfaDataSetRow row = this[iRow];
            AlfaValue value = row.Values[iCol];
            if (value.Defined())
            {
                if (value.Type != AlfaValueType.StringArray)
                {
                   throw new AlfaCoreException(Tr.Translate("Invalid row value for operation."));   
                }

                AlfaStrArray colValues = ((AlfaStrCValue) value).Datum;
                for (int iValue = (colValues.Count-1); iValue >=0; iValue--)
                {
                    // A null entry is unequal to a non-null aVal and so is removed.
                    if (colValues[iValue] != aVal)
                    {
                        for (int iCopyCol = iCol; iCopyCol < row.Values.Count; iCopyCol++)
                        {
                            AlfaValue valueToRemove = row.Values[iCopyCol];
                            if (valueToRemove.Defined())
                            {
                                switch (valueToRemove.Type)
                                {
                                    case AlfaValueType.StringArray:
                                        ((AlfaStrCValue) valueToRemove).Datum.RemoveAt(iValue);
                                        break;
               
                                    case AlfaValueType.ReferenceArray:
                                        ((AlfaRefCValue) valueToRemove).Datum.RemoveAt(iValue);
                                        break;
                                    
                                    case AlfaValueType.IntegerArray:
                                        ((AlfaIntCValue) valueToRemove).Datum.RemoveAt(iValue);
                                        break;
                                
                                    case AlfaValueType.RealArray:
                                        ((AlfaRealCValue) valueToRemove).Datum.RemoveAt(iValue);
                                        break;
                                          
                                    case AlfaValueType.DateTimeArray:
                                        ((AlfaDateTimeCValue) valueToRemove).Datum.RemoveAt(iValue);
                                        break;
                                        
                                }
                            }
                        }
                    }
                }
            }
        }
    }
    
    
    
    //--------------------------------------------------------------
    public void RemoveSubRowsIfLike(int iCol, string aVal)
    {
        //---------------------------------------------------------------
        for (int iRow = 0; iRow < rows.Count; iRow++)
        {
            // Prunes the same way, removing the sub-rows whose iCol string contains aVal as a
            // substring.
            AlfaDataSetRow row = this[iRow];
            AlfaValue value = row.Values[iCol];
            if (value.Defined())
            {
                if (value.Type != AlfaValueType.StringArray)
                {
                   throw new AlfaCoreException(Tr.Translate("Invalid row value for operation."));   
                }

                AlfaStrArray colValues = ((AlfaStrCValue) value).Datum;
                for (int iValue = (colValues.Count-1); iValue >=0; iValue--)
                {
                    // IndexOf(string) compares using the current culture. An empty aVal is found
                    // in every string, so every sub-row is removed.
                    if (colValues[iValue].IndexOf(aVal) != -1)
                    {
                        for (int iCopyCol = iCol; iCopyCol < row.Values.Count; iCopyCol++)
                        {
                            AlfaValue valueToRemove = row.Values[iCopyCol];
                            if (valueToRemove.Defined())
                            {
                                switch (valueToRemove.Type)
                                {
                                    case AlfaValueType.StringArray:
                                        ((AlfaStrCValue) valueToRemove).Datum.RemoveAt(iValue);
                                        break;
               
                                    case AlfaValueType.ReferenceArray:
                                        ((AlfaRefCValue) valueToRemove).Datum.RemoveAt(iValue);
                                        break;
                                    
                                    case AlfaValueType.IntegerArray:
                                        ((AlfaIntCValue) valueToRemove).Datum.RemoveAt(iValue);
                                        break;
                                
                               case AlfaValueType.RealArray:
                                        ((AlfaRealCValue) valueToRemove).Datum.RemoveAt(iValue);
                                        break;
                                          
                                    case AlfaValueType.DateTimeArray:
                                        ((AlfaDateTimeCValue) valueToRemove).Datum.RemoveAt(iValue);
                                        break;
                                        
                                }
                            }
                        }
                    }
                }
            }
        }
    }
    
    //--------------------------------------------------------------
    public void RemoveSubRowsIfNotLike(int iCol, string aVal)
    {
        //---------------------------------------------------------------
        for (int iRow = 0; iRow < rows.Count; iRow++)
        {
            // Keeps only the sub-rows whose iCol string contains aVal. An empty aVal is found in
            // every string, so all sub-rows are kept.
            AlfaDataSetRow row = this[iRow];
            AlfaValue value = row.Values[iCol];
            if (value.Defined())
            {
                if (value.Type != AlfaValueType.StringArray)
                {
                   throw new AlfaCoreException(Tr.Translate("Invalid row value for operation."));   
                }

                AlfaStrArray colValues = ((AlfaStrCValue) value).Datum;
                for (int iValue = (colValues.Count-1); iValue >=0; iValue--)
                {
                    if (colValues[iValue].IndexOf(aVal) == -1)
                    {
                        for (int iCopyCol = iCol; iCopyCol < row.Values.Count; iCopyCol++)
                        {
                            AlfaValue valueToRemove = row.Values[iCopyCol];
                            if (valueToRemove.Defined())
                            {
                                switch (valueToRemove.Type)
                                {
                                    case AlfaValueType.StringArray:
                                        ((AlfaStrCValue) valueToRemove).Datum.RemoveAt(iValue);
                                        break;
               
                                    case AlfaValueType.ReferenceArray:
                                        ((AlfaRefCValue) valueToRemove).Datum.RemoveAt(iValue);
                                        break;
                                    
                                    case AlfaValueType.IntegerArray:
                                        ((AlfaIntCValue) valueToRemove).Datum.RemoveAt(iValue);
                                        break;
                                
                                    case AlfaValueType.RealArray:
                                        ((AlfaRealCValue) valueToRemove).Datum.RemoveAt(iValue);
                                        break;
                                          
                                    case AlfaValueType.DateTimeArray:
                                        ((AlfaDateTimeCValue) valueToRemove).Datum.RemoveAt(iValue);
                                        break;
                                        
                                }
                            }
                        }
                    }
                }
            }
        }
    }
    
    
    //--------------------------------------------------------------
    public void RemoveSubRowsIfClassEqual(int iCol, int aVal)
    {
        //---------------------------------------------------------------
        for (int iRow = 0; iRow < rows.Count; iRow++)
        {
            // Prunes the same way, but the iCol cell must be a ReferenceArray and sub-rows are
            // chosen by the class id of each reference. Those whose ClassId equals aVal are
            // removed.
            AlfaDataSetRow row = this[iRow];
            AlfaValue value = row.Values[iCol];
            if (value.Defined())
            {
                // The type check differs from the string variants: here a defined StringArray cell
                // throws.
                if (value.Type != AlfaValueType.ReferenceArray)
                {
                   throw new AlfaCoreException(Tr.Translate("Invalid row value for operation."));   
                }

                AlfaRefArray colValues = ((AlfaRefCValue) value).Datum;
                for (int iValue = (colValues.Count-1); iValue >=0; iValue--)
                {
                    if (colValues[iValue].ClassId == aVal)
                    {
                        for (int iCopyCol = iCol; iCopyCol < row.Values.Count; iCopyCol++)
                        {
                            AlfaValue valueToRemove = row.Values[iCopyCol];
                            if (valueToRemove.Defined())
                            {
                                switch (valueToRemove.Type)
                                {
                                    case AlfaValueType.StringArray:
                                        ((AlfaStrCValue) valueToRemove).Datum.RemoveAt(iValue);
                                        break;
               
                                    case AlfaValueType.ReferenceArray:
                                        ((AlfaRefCValue) valueToRemove).Datum.RemoveAt(iValue);
                                        break;
                                    
                                    case AlfaValueType.IntegerArray:
                                        ((AlfaIntCValue) valueToRemove).Datum.RemoveAt(iValue);
                                        break;
                                
                                    case AlfaValueType.RealArray:
                                        ((AlfaRealCValue) valueToRemove).Datum.RemoveAt(iValue);
                                        break;
                                          
                                    case AlfaValueType.DateTimeArray:
                                        ((AlfaDateTimeCValue) valueToRemove).Datum.RemoveAt(iValue);
                                        break;
                                        
                                }
                            }
                        }
                    }
                }
            }
        }
    }
    
    
    //--------------------------------------------------------------
    public void RemoveSubRowsIfClassNotEqual(int iCol, int aVal)
    {
        //---------------------------------------------------------------
        for (int iRow = 0; iRow < rows.Count; iRow++)
        {
            // Keeps only the sub-rows whose reference ClassId equals aVal, using the same backward
            // removal across all columns from iCol on.
            AlfaDataSetRow row = this[iRow];
            AlfaValue value = row.Values[iCol];
            if (value.Defined())
            {
                if (value.Type != AlfaValueType.ReferenceArray)
                {
                   throw new AlfaCoreException(Tr.Translate("Invalid row value for operation."));   
                }

                AlfaRefArray colValues = ((AlfaRefCValue) value).Datum;
                for (int iValue = (colValues.Count-1); iValue >=0; iValue--)
                {
                    if (colValues[iValue].ClassId != aVal)
                    {
                        for (int iCopyCol = iCol; iCopyCol < row.Values.Count; iCopyCol++)
                        {
                            AlfaValue valueToRemove = row.Values[iCopyCol];
                            if (valueToRemove.Defined())
                            {
                                switch (valueToRemove.Type)
                                {
                                    case AlfaValueType.StringArray:
                                        ((AlfaStrCValue) valueToRemove).Datum.RemoveAt(iValue);
                                        break;
               
                                    case AlfaValueType.ReferenceArray:
                                        ((AlfaRefCValue) valueToRemove).Datum.RemoveAt(iValue);
                                        break;
                                    
                                    case AlfaValueType.IntegerArray:
                                        ((AlfaIntCValue) valueToRemove).Datum.RemoveAt(iValue);
                                        break;
                                
                                    case AlfaValueType.RealArray:
                                        ((AlfaRealCValue) valueToRemove).Datum.RemoveAt(iValue);
                                        break;
                                          
                                    case AlfaValueType.DateTimeArray:
                                        ((AlfaDateTimeCValue) valueToRemove).Datum.RemoveAt(iValue);
                                        break;
                                        
                                }
                            }
                        }
                    }
                }
            }
        }
    }
    
    //--------------------------------------------------------------
    public AlfaRefArray GetColumnRefArray(string aColName)
    {
        //---------------------------------------------------------------
        if (columns.Count == 0)
        {
            // An empty column list returns an empty array before the name is checked, so any name
            // passes then. Otherwise an unknown name throws.
            return new AlfaRefArray();
        }

        int iCol = Columns.IndexOf(aColName);
        if (iCol == -1)
        {
            throw new AlfaCoreException(Tr.Translate("Column does not exist in the dataset:") + " " + aColName);
        }

        return GetColumnRefArray(iCol);
    }

    //--------------------------------------------------------------
    public AlfaRefArray GetColumnRefArray(int iCol)
    {
        //---------------------------------------------------------------
        AlfaRefArray result = new AlfaRefArray();
        // Gathers the references each row reports for the cell through GetCellReferences, in row
        // order. Duplicates are kept.
        for (int i = 0; i < rows.Count; i++)
        {
            AlfaDataSetRow row = this[i];
            foreach (AlfaReference reference in row.GetCellReferences(iCol))
            {
                result.Add(reference);
            }
        }

        return result;
    }
    
    //--------------------------------------------------------------
    public AlfaRefArray GetColumnDistinctNonEmptyRefArray(string aColName)
    {
        //---------------------------------------------------------------
        if (columns.Count == 0)
        {
            // Handles the name the same way as GetColumnRefArray(string).
            return new AlfaRefArray();
        }

        int iCol = Columns.IndexOf(aColName);
        if (iCol == -1)
        {
            throw new AlfaCoreException(Tr.Translate("Column does not exist in the dataset:") + " " + aColName);
        }

        return GetColumnDistinctNonEmptyRefArray(iCol);
    }
    
    //--------------------------------------------------------------
    public AlfaRefArray GetColumnDistinctNonEmptyRefArray(int iCol)
    {
        //---------------------------------------------------------------
        AlfaRefArray result = new AlfaRefArray();
        // The dictionary is used as a seen-set. Each non-empty reference is added the first time
        // it appears, so the result keeps first-appearance order across rows. Whether two
        // references count as equal depends on AlfaReference's equality and hash code.
        Dictionary<AlfaReference, AlfaReference> refCache = new Dictionary<AlfaReference, AlfaReference>();
        for (int i = 0; i < rows.Count; i++)
        {
            AlfaDataSetRow row = this[i];
            AlfaValue val = row.Values[iCol];
            // Undefined cells add nothing.
            if (val.Defined())
            {
                // Only Reference, RefImage, String and ReferenceArray cells yield references;
                // cells of other types add nothing.
                switch (val.Type)
                {
                    case AlfaValueType.Reference:
                        AlfaReference valRef = ((AlfaRefValue) val).Datum;
                        if ((!valRef.IsEmpty) && (!refCache.ContainsKey(valRef)))
                        {
                            result.Add(valRef);
                            refCache[valRef] = valRef;
                        }

                        break;

                    case AlfaValueType.RefImage:
                        AlfaReference valRefImage = ((AlfaRefImageValue) val).Datum.Reference;
                        if ((!valRefImage.IsEmpty) && (!refCache.ContainsKey(valRefImage)))
                        {
                            result.Add(valRefImage);
                            refCache[valRefImage] = valRefImage;
                        }

                        break;
                    
                    case AlfaValueType.String:
                        // A String cell is turned into a reference by the AlfaReference string
                        // constructor and then filtered like the others.
                        AlfaReference imageRefImage = new AlfaReference(((AlfaStrValue) val).Datum);
                        if ((!imageRefImage.IsEmpty) && (!refCache.ContainsKey(imageRefImage)))
                        {
                            result.Add(imageRefImage);
                            refCache[imageRefImage] = imageRefImage;
                        }

                        break;
                    
                    case AlfaValueType.ReferenceArray:
                        // Reference arrays are read through GetReferences, whose result is cast to
                        // ArrayList. Each item is filtered against the same cache, so duplicates
                        // inside one array are dropped too.
                        foreach (AlfaReference valRefItem in (ArrayList) val.GetReferences())
                        {
                            if ((!valRefItem.IsEmpty) && (!refCache.ContainsKey(valRefItem)))
                            {
                                result.Add(valRefItem);
                                refCache[valRefItem] = valRefItem;
                            }
                        }

                        break;
                }
            }
        }

        return result;
    }
    
    //--------------------------------------------------------------
    public void CheckDataSetColWidth()
    {
        //---------------------------------------------------------------
        try
        {
            // Nothing is rescaled when dsInfo is null or the layout is Fixed.
            if ((dsInfo == null) || (Info.Layout == AlfaDataSetLayout.Fixed))
            {
                return;
            }

            int iTotalWidth = 0;
            AlfaDataSetColInfoArray endCols = dsInfo.GetEndColumns();
            if (endCols.Count == 0)
            {
                return;
            }

            for (int i = 0; i < endCols.Count; i++)
            {
                iTotalWidth += endCols[i].Width;
            }

            // Widths are treated as shares of 100, so a total at or below 100 is left as it is.
            if (iTotalWidth <= 100)
            {
                return;
            }

            // Above 100, each width is divided by total/100 and truncated. Widths 50, 100 and 50
            // total 200, so coefix is 2.0 and the new widths are 25, 50 and 25. Truncation can
            // leave the new total slightly below 100.
            double coefix = iTotalWidth * 1.0 / 100.0;
            for (int i = 0; i < endCols.Count; i++)
            {
                int iWidth = (int) (endCols[i].Width / coefix);
                // A width that truncates to 0 is raised to 1, so no column gets zero width. With a
                // total of 300, a width of 2 becomes 0 and then 1.
                if (iWidth == 0)
                {
                    iWidth = 1;
                }

                endCols[i].Width = iWidth;
            }
        }
        catch (Exception ex)
        {
            // Any exception is passed to LogHelper.WriteDebug and swallowed. Widths already
            // changed before the failure stay changed.
            LogHelper.WriteDebug(LogSubjects.General, ex.Message, ex);
        }
    }
    
    //--------------------------------------------------------------
    public AlfaStrArray GetColumnStrArray(string aColName, bool bGetTranslated = false)
    {
        //---------------------------------------------------------------
        if (columns.Count == 0)
        {
            // Handles the name the same way as GetColumnRefArray(string).
            return new AlfaStrArray();
        }

        int iCol = Columns.IndexOf(aColName);
        if (iCol == -1)
        {
            throw new AlfaCoreException(Tr.Translate("Column does not exist in the dataset:") + " " + aColName);
        }

        return GetColumnStrArray(iCol, bGetTranslated);
    }

    //--------------------------------------------------------------
    public AlfaStrArray GetColumnStrArray(int iCol, bool bGetTranslated = false)
    {
        //---------------------------------------------------------------
        AlfaStrArray result = new AlfaStrArray();
        // Only defined cells produce text, so the result can be shorter than the row count, and
        // its positions need not match row indices.
        for (int i = 0; i < rows.Count; i++)
        {
            AlfaDataSetRow row = this[i];
            AlfaValue val = row.Values[iCol];
            if (val.Defined())
            {
                // String cells give their datum, or the translated text when bGetTranslated is
                // set.
                if (val.Type == AlfaValueType.String)
                {
                    if (bGetTranslated)
                    {
                        result.Add(val.ToTranslatedString());
                    }
                    else
                    {
                        result.Add(((AlfaStrValue) val).Datum);
                    }
                }

                // StringArray cells pass their whole array to Add when untranslated, or a single
                // translated string when translation is requested.
                if (val.Type == AlfaValueType.StringArray)
                {
                    if (bGetTranslated)
                    {
                        result.Add(val.ToTranslatedString());
                    }
                    else
                    {
                        result.Add(((AlfaStrCValue) val).Datum);
                    }
                }
                
                
                // Integers use ToString. Reals use the N2 format of the current culture, so 1234.5
                // becomes 1,234.50 under an English culture.
                if (val.Type == AlfaValueType.Integer)
                {
                    result.Add(val.ToString());
                }
                
                if (val.Type == AlfaValueType.Real)
                {
                    result.Add(((AlfaRealValue) val).Datum.ToString("N2"));
                }
                
                // RefImage cells add their image text only when it is non-empty, unlike String
                // cells, whose empty values are kept. Dates, booleans and references add nothing.
                if (val.Type == AlfaValueType.RefImage)
                {
                    string img = ((AlfaRefImageValue) val).Datum.Image;
                    if (img != "")
                    {
                        result.Add(img);
                    }
                }
            }
        }

        return result;
    }

    //--------------------------------------------------------------
    public AlfaDataSetCellInfo GetExtendedCellInfo(int iRow, int iCol)
    {
        //---------------------------------------------------------------
        AlfaDataSetCellInfo result = new AlfaDataSetCellInfo();
        // iCol is a display position among the end columns, not a data column; colInfo.ColIndex
        // maps it to the data column passed to GetCellInfo. An iCol of -1 skips the column lookup
        // and starts from a default info.
        AlfaDataSetColInfoArray endCols = Info.GetEndColumns();

        AlfaDataSetColInfo colInfo = null;
        if (iCol != -1)
        {
            colInfo = endCols[iCol];
            // A stored cell info is used when one exists. Otherwise a new one is filled from the
            // column's read-only flag, range, sub type and alignment.
            result = GetCellInfo(iRow, colInfo.ColIndex);
            if (result == null)
            {
                result = new AlfaDataSetCellInfo();
                result.ReadOnly = colInfo.ReadOnly;
                result.Range = colInfo.Range;
                result.SubType = colInfo.SubType;
                result.Alignment = colInfo.Alignment;
            }
            else
            {
                // A new info is built from the stored one before the font and colours below are
                // set on it.
                result = new AlfaDataSetCellInfo(result);
            }
        }

        AlfaDataSetRowInfo rowInfo = this[iRow].RowInfo;
        // When the cell has no font, the column's text font is taken first, and the row font then
        // overrides it if the row has one.
        if (result.Font == null)
        {
            if (colInfo != null)
            {
                result.Font = colInfo.TextFont;
            }

            if ((rowInfo != null) && (rowInfo.Font != null))
            {
                result.Font = rowInfo.Font;
            }
        }

        if (result.Font == null)
        {
            // Arial 8 is the last fallback, so the result always carries a font.
            result.Font = new Font("Arial", 8.0f);
        }

        // Rectangle cells return before the row colours are applied, so they keep their own
        // colours.
        if (result.SubType == AlfaDataSetColSubType.Rectangle)
        {
            return result;
        }

        // Color.Transparent marks a colour as unset. Only then does the row's foreground or
        // background fill in, and only if the row's own colour is set.
        if ((result.FgColor == Color.Transparent) && (rowInfo != null) && (rowInfo.FgColor != Color.Transparent))
        {
            result.FgColor = rowInfo.FgColor;
        }

        if ((result.BgColor == Color.Transparent) && (rowInfo != null) && (rowInfo.BgColor != Color.Transparent))
        {
            result.BgColor = rowInfo.BgColor;
        }

        return result;
    }
    
    //--------------------------------------------------------------
    public void ClearColums(string aColNames)
    {
        //---------------------------------------------------------------
        AlfaStrArray cols = new AlfaStrArray(aColNames, ',');
        // All names are resolved before any cell is touched, so one unknown name throws with the
        // data unchanged.
        AlfaIntArray iCols = new AlfaIntArray();
        for (int i = 0; i < cols.Count; i++)
        {
            int iCol = columns.IndexOf(cols[i]);
            if (iCol == -1)
            {
                throw new AlfaCoreException(Tr.Translate("Column does not exist in the dataset") + " " + cols[i]);
            }

            iCols.Add(iCol);
        }

        // Only the rows in the rows list are cleared; child rows nested in a tree are not visited
        // here.
        for (int i = 0; i < rows.Count; i++)
        {
            for (int j = 0; j < iCols.Count; j++)
            {
                this.rows[i][iCols[j]].Clear();
            }
        }
    }

    //--------------------------------------------------------------
    public void SetColumnValue(string aColName, object aVal)
    {
        //---------------------------------------------------------------
        int iCol = columns.IndexOf(aColName);
        // The name is checked once up front, so an unknown name throws before any row changes.
        if (iCol == -1)
        {
            throw new AlfaCoreException(Tr.Translate("Column does not exist in the dataset:") + " " + aColName);
        }


        for (int i = 0; i < rows.Count; i++)
        {
            // In tree mode, the value goes to the rows that GetAllChildRows collects under each
            // top-level row; otherwise each row's own cell is set directly.
            if (IsTree)
            {
                // A fresh list for each top-level row keeps each subtree's collected rows separate
                // from the others.
                AlfaDataSetRowArray childRows = new AlfaDataSetRowArray();
                rows[i].GetAllChildRows(childRows);

                for (int j = 0; j < childRows.Count; j++)
                {
                    childRows[j][iCol].Set(aVal);
                }
            }
            else
            {
                rows[i][iCol].Set(aVal);
            }
        }
    }
}
