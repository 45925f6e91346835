/*
 * Gives name-based access to the cells of the data set and edits its column structure. Every
 * accessor turns a column name into a position with columns.IndexOf, throws an AlfaCoreException
 * with a translated message when the name is missing, and then hands the row and position to the
 * row's own typed getter or to the cell's Set. Adding, inserting and removing a column must keep
 * several structures in step: the columns list, sortCols, each row's Values and Cells, the
 * valueTypes array and the column indices held in dsInfo. GroupBy and GroupByEx rebuild a flat row
 * list into main rows with child rows and mark the set as a tree. The Replace methods check every
 * column name first and then pass each level-0 row to the row's own replace method.
 */
using System;
using System.Collections;
using System.Linq;
using System.Drawing;
using QuanoLix;

namespace AlfaCore
{
  //************************************************************************
  public partial class AlfaDataSet : IDisposable
  {
    //***************************************************************************************************
    #region Values of the data set
    public void SetValue(int iRow, string aColName, object aVal)
    {
      // The name is resolved before the row is touched, so a bad column name throws even when iRow
      // is also out of range; iRow itself is not checked here and is left to the rows indexer.
      int iCol = columns.IndexOf(aColName);
      if (iCol == -1)
      {
        throw new AlfaCoreException(Tr.Translate("Column does not exist in the dataset:") + " " + aColName);
      }
      AlfaDataSetRow row = rows[iRow];
      // The value is written through the cell object already in the row; how aVal is converted to
      // the column's type is decided by that cell's Set.
      row[iCol].Set(aVal);
    }
    //***************************************************************************************************
    public void SetValue(AlfaDataSetRow aRow, string aColName, object aVal)
    {
      // The row is not checked to belong to this data set; its Values are indexed with this set's
      // column positions, so it must share this set's column layout.
      int iCol = columns.IndexOf(aColName);
      if (iCol == -1)
      {
        throw new AlfaCoreException(Tr.Translate("Column does not exist in the dataset:") + " " + aColName);
      }
      aRow[iCol].Set(aVal);
      return;
    }
    //***************************************************************************************************
    public AlfaValue GetValueByRowRef(AlfaReference aRef, string aColName)
    {
      // The column is checked before the row lookup, so a bad column name throws even when the
      // reference matches no row.
      int iCol = columns.IndexOf(aColName);
      if (iCol == -1)
      {
        throw new AlfaCoreException(Tr.Translate("Column does not exist in the dataset:") + " " + aColName);
      }
      // The lookup runs over the entries of rows by reference, not by position.
      int iRow = rows.IndexOf(aRef);
      // An unknown reference yields a new empty string value instead of null, so callers can read
      // the result without a null check.
      if (iRow == -1) { return new AlfaStrValue(); }
      return rows[iRow].Values[iCol];
    }
    //***************************************************************************************************
    public AlfaValue GetValue(int aRow, string aColName)
    {
      int iCol = columns.IndexOf(aColName);
      if (iCol == -1)
      {
        throw new AlfaCoreException(Tr.Translate("Column does not exist in the dataset:") + " " + aColName);
      }
      return rows[aRow].Values[iCol];
    }
    //***************************************************************************************************
    public string GetString(int aRow, string aColName)
    {
      // Reads the translated text by default.
      return GetString(aRow, aColName, true);
    }
    public string GetString(int aRow, string aColName, bool bTranslated)
    {
      int iCol = columns.IndexOf(aColName);
      if (iCol == -1)
      {
        throw new AlfaCoreException(Tr.Translate("Column does not exist in the dataset:") + " " + aColName);
      }
      // The row builds the text; bTranslated chooses between translated and plain text.
      return rows[aRow].GetString(iCol, bTranslated);
    }
    //***************************************************************************************************
    public TEnum GetEnum<TEnum>(int aRow, string aColName, TEnum defaultVal) where TEnum : struct
    {
      int iCol = columns.IndexOf(aColName);
      if (iCol == -1)
      {
        throw new AlfaCoreException(Tr.Translate("Column does not exist in the dataset:") + " " + aColName);
      }
      // defaultVal is passed through unchanged; when it is returned instead of a parsed value is
      // decided by the row.
      return rows[aRow].GetEnum<TEnum>(iCol, defaultVal);
    }
    //***************************************************************************************************
    public string GetCombinedString(int aRow, string aColNames, string aSep, bool bTranslated = true)
    {
      AlfaValue val;
      // aColNames is a comma-separated list. Each name must exist or the call throws, and the
      // values are collected in list order. For example "A,B" with separator " - " joins the
      // values of A and B in that order.
      AlfaStrArray arr = new AlfaStrArray(aColNames, ',');
      AlfaValArray valArr = new AlfaValArray();
      for (int iCol = 0; iCol < arr.Count; iCol++)
      {
        int i = columns.IndexOf(arr[iCol]);
        if (i == -1)
        {
          throw new AlfaCoreException(Tr.Translate("Column does not exist in the dataset") + " " + arr[iCol]);
        }
        val = rows[aRow].Values[i];
        valArr.Add(val);
      }
      return GetCombinedString(valArr, aSep, bTranslated);
    }
    /************************************************************************************/
    public string GetCombinedString(AlfaValArray values, string aSep, bool bTranslated = true)
    {
      // An empty list gives an empty string and skips the container check below.
      if (values.Count == 0) { return ""; }
      AlfaValue val = values[0];
      string result;
      // The first value decides the mode for the whole list: a scalar first value treats all
      // values as scalars, and a container first value treats all of them as containers indexed by
      // item position.
      if (!val.IsContainer())
      {
        result = "";
        for (int iCol = 0; iCol < values.Count; iCol++)
        {
          // Undefined values are skipped entirely. A separator goes in only after some text has
          // been added, so "x", undefined and "y" with ", " give "x, y". A defined value that
          // prints as empty does not leave a leading separator.
          if (values[iCol].Defined())
          {
            if (result != "")
            {
              result += aSep;
            }
            result += bTranslated ? values[iCol].ToTranslatedString() : values[iCol].ToString();
          }
        }
        return result;
      }
      
      // The item count comes from the first value only. Every other value is indexed with the same
      // positions, so each must hold at least that many items.
      int valItemCount = val.Size();
      string str = "";
      for (int i = 0; i < valItemCount; i++)
      {
        string itemStr = "";
        for (int j = 0; j < values.Count; j++)
        {
          // Unlike scalar mode, undefined items are not skipped here. Two containers [a,b] and
          // [1,2] with "=" give "a=1", a line break, then "b=2".
          val = values[j][i];
          if (itemStr != "")
          {
            itemStr += aSep;
          }
          itemStr += bTranslated ? val.ToTranslatedString() : val.ToString();
        }
        // Item lines that stay empty are dropped, so the result has no blank lines and no line
        // break before the first text.
        if (itemStr != "")
        {
          if (str != "")
          {
            str += "\r\n";
          }
          str += itemStr;
        }
      }
      return str;
    }
    //***************************************************************************************************
    public string GetCombinedString(string aColNames, string aSep)
    {
      // Whole-table form: names are resolved once into positions, then each entry of rows,
      // whatever its Level, is rendered as translated text through the list overload above.
      AlfaValue val;
      AlfaStrArray arr = new AlfaStrArray(aColNames, ',');
      AlfaIntArray colIndices = new AlfaIntArray(arr.Count);
      for (int iCol = 0; iCol < arr.Count; iCol++)
      {
        int i = columns.IndexOf(arr[iCol]);
        if (i == -1)
        {
          throw new AlfaCoreException(Tr.Translate("Column does not exist in the dataset") + " " + arr[iCol]);
        }
        colIndices.Add(i);
      }
      String result = "";
      AlfaValArray valArr = new AlfaValArray();
      for (int i = 0; i < rows.Count; i++)
      {
        AlfaDataSetRow row = rows[i];
        // The same value list is reused for every row, so it is cleared before the row's values
        // are added.
        valArr.Clear();
        for (int iCol = 0; iCol < colIndices.Count; iCol++)
        {
          val = row[colIndices[iCol]];
          valArr.Add(val);
        }
        string s = GetCombinedString(valArr, aSep, true);
        // Rows are joined with CRLF. A row whose text is empty still adds a line break once
        // earlier text exists, so blank lines can appear here, unlike in the list overload. A
        // container cell can also put several lines into one row's text.
        if (result != "")
        {
          result += "\r\n";
        }
        result += s;
      }
      return result;
    }
    //***************************************************************************************************
    public bool GetBool(int aRow, string aColName)
    {
      int iCol = columns.IndexOf(aColName);
      if (iCol == -1)
      {
        throw new AlfaCoreException(Tr.Translate("Column does not exist in the dataset:") + " " + aColName);
      }
      // The typed getters below all follow this pattern; conversion of the cell and the handling
      // of undefined cells are left to the row.
      return rows[aRow].GetBool(iCol);
    }
    //***************************************************************************************************
    public bool? GetNullableBool(int aRow, string aColName)
    {
      int iCol = columns.IndexOf(aColName);
      if (iCol == -1)
      {
        throw new AlfaCoreException(Tr.Translate("Column does not exist in the dataset:") + " " + aColName);
      }
      // The row decides when null is returned instead of true or false.
      return rows[aRow].GetNullableBool(iCol);
    }
    //***************************************************************************************************
    public int GetInt(int aRow, string aColName)
    {
      int iCol = columns.IndexOf(aColName);
      if (iCol == -1)
      {
        throw new AlfaCoreException(Tr.Translate("Column does not exist in the dataset:") + " " + aColName);
      }
      // Returns the row's integer reading of the cell; conversion is left to the row.
      return rows[aRow].GetInt(iCol);
    }
    //***************************************************************************************************
    public double GetReal(int aRow, string aColName)
    {
      int iCol = columns.IndexOf(aColName);
      if (iCol == -1)
      {
        throw new AlfaCoreException(Tr.Translate("Column does not exist in the dataset:") + " " + aColName);
      }
      // Returns the row's real-number reading of the cell.
      return rows[aRow].GetReal(iCol);      
    }
    //***************************************************************************************************
    public DateTime GetDate(int aRow, string aColName)
    {
      int iCol = columns.IndexOf(aColName);
      if (iCol == -1)
      {
        throw new AlfaCoreException(Tr.Translate("Column does not exist in the dataset:") + " " + aColName);
      }
      // Returns the row's date reading of the cell.
      return rows[aRow].GetDate(iCol);
     }
    //***************************************************************************************************
    public AlfaReference GetReference(int aRow, string aColName)
    {
      int iCol = columns.IndexOf(aColName);
      if (iCol == -1)
      {
        throw new AlfaCoreException(Tr.Translate("Column does not exist in the dataset:") + " " + aColName);
      }
      // The reference is read by the row; an empty cell's result is the row's choice.
      return rows[aRow].GetReference(iCol);
    }
    //***************************************************************************************************
    public AlfaRefArray GetRefArray(int aRow, string aColName)
    {
      int iCol = columns.IndexOf(aColName);
      if (iCol == -1)
      {
        throw new AlfaCoreException(Tr.Translate("Column does not exist in the dataset:") + " " + aColName);
      }
      // The array types below are read the same way, each through the row getter of the same name.
      return rows[aRow].GetRefArray(iCol);
    }
    //***************************************************************************************************
    public AlfaStrArray GetStrArray(int aRow, string aColName)
    {
      int iCol = columns.IndexOf(aColName);
      if (iCol == -1)
      {
        throw new AlfaCoreException(Tr.Translate("Column does not exist in the dataset:") + " " + aColName);
      }
      return rows[aRow].GetStrArray(iCol);
    }

    //***************************************************************************************************
    public AlfaIntArray GetIntArray(int aRow, string aColName)
    {
      int iCol = columns.IndexOf(aColName);
      if (iCol == -1)
      {
        throw new AlfaCoreException(Tr.Translate("Column does not exist in the dataset:") + " " + aColName);
      }
      return rows[aRow].GetIntArray(iCol);
    }
    //***************************************************************************************************
    public AlfaRealArray GetRealArray(int aRow, string aColName)
    {
      int iCol = columns.IndexOf(aColName);
      if (iCol == -1)
      {
        throw new AlfaCoreException(Tr.Translate("Column does not exist in the dataset:") + " " + aColName);
      }
      return rows[aRow].GetRealArray(iCol);
    }
    //***************************************************************************************************
    public AlfaRefImage GetRefImageValue(int aRow, string aColName)
    {
      int iCol = columns.IndexOf(aColName);
      if (iCol == -1)
      {
        throw new AlfaCoreException(Tr.Translate("Column does not exist in the dataset:") + " " + aColName);
      }
      // The image value pairs a reference with text; see CreateRefImageColumn, which fills such
      // columns.
      return rows[aRow].GetRefImageValue(iCol);
    }
    //***************************************************************************************************
    public void PutValue(int aRow, string aColName, AlfaValue aValue)
    {
      int iCol = columns.IndexOf(aColName);
      if (iCol == -1)
      {
        throw new AlfaCoreException(Tr.Translate("Column does not exist in the dataset:") + " " + aColName);
      }
      // The PutValue overloads differ only in which Set overload of the cell they reach; the name
      // resolution and the lack of a row range check are the same in all of them.
      rows[aRow][iCol].Set(aValue);
    }
    //***************************************************************************************************
    public void PutValue(int aRow, string aColName, string aValue)
    {
      int iCol = columns.IndexOf(aColName);
      if (iCol == -1)
      {
        throw new AlfaCoreException(Tr.Translate("Column does not exist in the dataset:") + " " + aColName);
      }
      rows[aRow][iCol].Set(aValue);
    }
    //***************************************************************************************************
    public void PutValue(int aRow, string aColName, bool aValue)
    {
      int iCol = columns.IndexOf(aColName);
      if (iCol == -1)
      {
        throw new AlfaCoreException(Tr.Translate("Column does not exist in the dataset:") + " " + aColName);
      }
      rows[aRow][iCol].Set(aValue);
    }
    //***************************************************************************************************
    public void PutValue(int aRow, string aColName, int aValue)
    {
      int iCol = columns.IndexOf(aColName);
      if (iCol == -1)
      {
        throw new AlfaCoreException(Tr.Translate("Column does not exist in the dataset:") + " " + aColName);
      }
      rows[aRow][iCol].Set(aValue);
    }
    //***************************************************************************************************
    public void PutValue(int aRow, string aColName, double aValue)
    {
      int iCol = columns.IndexOf(aColName);
      if (iCol == -1)
      {
        throw new AlfaCoreException(Tr.Translate("Column does not exist in the dataset:") + " " + aColName);
      }
      rows[aRow][iCol].Set(aValue);
    }
    //***************************************************************************************************
    public void PutValue(int aRow, string aColName, DateTime aValue)
    {
      int iCol = columns.IndexOf(aColName);
      if (iCol == -1)
      {
        throw new AlfaCoreException(Tr.Translate("Column does not exist in the dataset:") + " " + aColName);
      }
      rows[aRow][iCol].Set(aValue);
    }
    //***************************************************************************************************
    public void PutValue(int aRow, string aColName, AlfaReference aValue)
    {
      int iCol = columns.IndexOf(aColName);
      if (iCol == -1)
      {
        throw new AlfaCoreException(Tr.Translate("Column does not exist in the dataset:") + " " + aColName);
      }
      rows[aRow][iCol].Set(aValue);
    }
    //***************************************************************************************************
    public void PutValue(int aRow, string aColName, AlfaRefArray aValue)
    {
      int iCol = columns.IndexOf(aColName);
      if (iCol == -1)
      {
        throw new AlfaCoreException(Tr.Translate("Column does not exist in the dataset:") + " " + aColName);
      }
      rows[aRow][iCol].Set(aValue);
    }
    //***************************************************************************************************
    public void PutValue(int aRow, string aColName, AlfaRefImage aValue)
    {
      int iCol = columns.IndexOf(aColName);
      if (iCol == -1)
      {
        throw new AlfaCoreException(Tr.Translate("Column does not exist in the dataset:") + " " + aColName);
      }
      rows[aRow][iCol].Set(aValue);
    }

    #endregion
    //***************************************************************************************************
    public string AddUniqueColumn(string aColName, AlfaValueType aValueType, bool bAsSort)
    {
      // A free name is used as given. Otherwise the suffixes 1 to 1000 are tried in turn, so with
      // "Price" and "Price1" taken, the column becomes "Price2". Callers must use the returned
      // name, not the one they passed in.
      if (columns.IndexOf(aColName) == -1)
      {
        AddColumn(aColName, aValueType, bAsSort);
        return aColName;
      }
      for (int i = 0; i < 1000; i++)
      {
        string newName = aColName + (i + 1).ToString();
        if (columns.IndexOf(newName) == -1)
        {
          AddColumn(newName, aValueType, bAsSort);
          return newName;
        }
      }
      // Reached only when the name and all 1000 suffixed forms are taken.
      throw new AlfaCoreException(string.Format(Tr.Translate("Data set column name duplication {0}."), aColName));
    }

    /*************************************************************************************************/
    public void PutValueWithValidation(AlfaValue aVal, string aStrVal)
    {
      // For Boolean, Real, Integer and Date the string is parsed only to validate it. The parsed
      // result is discarded and the original string is stored through Set. A failed parse throws
      // before Set, so "12a" for an Integer cell leaves the cell unchanged. Blank or
      // whitespace-only text skips the check. The parse methods use the current culture.
      switch (aVal.Type)
      {
        case AlfaValueType.Boolean:
          if (aStrVal.Trim() != "") { bool.Parse(aStrVal); }
          aVal.Set(aStrVal);
          break;
        case AlfaValueType.Real:
          if (aStrVal.Trim() != "") { double.Parse(aStrVal); }
          aVal.Set(aStrVal);
          break;
        case AlfaValueType.Integer:
          if (aStrVal.Trim() != "") { int.Parse(aStrVal); }
          aVal.Set(aStrVal);
          break;
        case AlfaValueType.Date:
          if (aStrVal.Trim() != "") { DateTime.Parse(aStrVal); }
          aVal.Set(aStrVal);
          break;
        default:
          aVal.Set(aStrVal);
          break;
      }
    }
    //***************************************************************************************************
    public void AddColumn(string aColName, AlfaValueType aValueType, bool bAsSort)
    {
      // The name is appended without a duplicate check; AddUniqueColumn is the form that
      // guarantees a new name.
      columns.Add(aColName);
      if (bAsSort) { sortCols.Add(aColName); }
      for (int iRow = 0; iRow < rows.Count; iRow++)
      {
        // Only level-0 entries start a walk, so a child row is reached only through its level-0
        // ancestor. An expanded child that also sits in rows is not given a second value.
        if (rows[iRow].Level == 0)
        {
          if (rows[iRow].Rows == null || rows[iRow].Rows.Count == 0)
          {
            // A row with no children gets the new value directly. A row with children gets it
            // through the array that GetAllChildRows fills.
            rows[iRow].Values.Add(AlfaValue.MakeValue(aValueType));
          }
          else
          {
            AlfaDataSetRowArray allRows = new AlfaDataSetRowArray();
            rows[iRow].GetAllChildRows(allRows);
            for (int iChildRow = 0; iChildRow < allRows.Count; iChildRow++)
            {
              allRows[iChildRow].Values.Add(AlfaValue.MakeValue(aValueType));
            }
          }
        }
      }
      // valueTypes is kept the same length as columns, with the new type in the last slot. When it
      // was null, the earlier slots of the new array hold the enum's default zero value.
      if (valueTypes != null)
      {
        AlfaValueType[] newVTs = new AlfaValueType[columns.Count];
        for (int i = 0; i < valueTypes.Length; i++) { newVTs[i] = valueTypes[i]; }
        newVTs[newVTs.Length - 1] = aValueType;
        valueTypes = newVTs;
      }
      else
      {
        valueTypes = new AlfaValueType[columns.Count];
        valueTypes[valueTypes.Length - 1] = aValueType;
      }
    }
    //***************************************************************************************************
    public void InsertColumn(int index, string aColName, AlfaValueType aValueType, bool bAsSort)
    {
      // dsInfo end-column positions at or after the insert point move up by one so they still
      // point at the same columns. An info at index 2 becomes 3 when inserting at 2, while an info
      // at 1 stays.
      if (dsInfo != null)
      {
        AlfaDataSetColInfoArray endCols = dsInfo.GetEndColumns();
        for (int i = 0; i < endCols.Count; i++)
        {
          AlfaDataSetColInfo dscInfo = endCols[i];
          if (dscInfo.ColIndex >= index)
          {
            dscInfo.ColIndex++;
          }
        }
      }
      // index must lie between 0 and the column count; the insert shifts every later name one
      // place right.
      columns.Insert(index, aColName);
      // Unlike AddColumn, a name already in the sort list is not added a second time.
      if (bAsSort && sortCols.IndexOf(aColName) == -1) { sortCols.Add(aColName); }
      for (int iRow = 0; iRow < rows.Count; iRow++)
      {
        if (rows[iRow].Level == 0)
        {
          // Every level-0 row is walked through GetAllChildRows, whether or not it has children,
          // and every row that array holds gets the new cell at index.
          AlfaDataSetRowArray allRows = new AlfaDataSetRowArray();
          rows[iRow].GetAllChildRows(allRows);
          for (int iChildRow = 0; iChildRow < allRows.Count; iChildRow++)
          {
            AlfaDataSetRow curRow = allRows[iChildRow];
            curRow.Values.Insert(index, AlfaValue.MakeValue(aValueType));
            for (int iCol = 0; iCol < curRow.Values.Count; iCol++)
            {
              // Cell entries at or after the insert point move right by one to match the shifted
              // Values. A null entry compares false through the null-conditional and is skipped.
              if (curRow.Cells[iCol]?.Col >= index)
              {
                curRow.Cells[iCol].Col += 1;
              }
            }
          }
        }
      }
      if (valueTypes != null)
      {
        // The type array is rebuilt around the new slot: [A,B,C] with X inserted at 1 becomes
        // [A,X,B,C].
        AlfaValueType[] newVTs = new AlfaValueType[columns.Count];
        for (int i = 0; i < index; i++) { newVTs[i] = valueTypes[i]; }
        newVTs[index] = aValueType;
        for (int i = index; i < valueTypes.Length; i++) { newVTs[i + 1] = valueTypes[i]; }
        valueTypes = newVTs;
      }
      else
      {
        // With no existing type array, only the new slot is set and the others keep the enum's
        // default value.
        valueTypes = new AlfaValueType[columns.Count];
        valueTypes[index] = aValueType;
      }
    }
    //***************************************************************************************************
    public void RemoveColumns(string aColNames)
    {
      // Names missing from the set are ignored, because RemoveColumn returns without error for
      // them.
      AlfaStrArray arr = new AlfaStrArray(aColNames, ',');
      for (int i = 0; i < arr.Count; i++)
      {
        RemoveColumn(arr[i]);
      }
    }

    /// <summary>
    /// The position is turned into a name and removed by name, so both overloads share one path.
    /// </summary>
    public void RemoveColumn(int iCol)
    {
      string colName = columns[iCol];
      RemoveColumn(colName);
    }
    //***************************************************************************************************
    public void RemoveColumn(string aColName)
    {
      // An unknown name is a no-op, not an error.
      int iCol = columns.IndexOf(aColName);
      if (iCol == -1)
      {
        return;
      }
      // Positions change when a column goes, so each surviving end-column info is recorded under
      // its column name and looked up again after removal. The removed column's info is marked -1.
      // Two infos on the same column name would make Hashtable.Add throw ArgumentException.
      Hashtable oldInfoCols = new Hashtable();
      if (dsInfo != null)
      {
        AlfaDataSetColInfoArray endCols = dsInfo.GetEndColumns();
        for (int i = 0; i < endCols.Count; i++)
        {
          string currCol = columns[endCols[i].ColIndex];
          if (aColName != currCol)
          {
            oldInfoCols.Add(currCol, endCols[i]);
          }
          else
          {
            endCols[i].ColIndex = -1;
          }
        }
      }
      // The name is taken out of the sort list here, so callers need not do it separately.
      sortCols.Remove(aColName);
      columns.RemoveAt(iCol);
      for (int i = 0; i < rows.Count; i++)
      {
        if (rows[i].Level == 0)
        {
          AlfaDataSetRowArray allRows = new AlfaDataSetRowArray();
          rows[i].GetAllChildRows(allRows);
          foreach (AlfaDataSetRow curRow in allRows)
          {
            // Each row in each level-0 subtree drops the value and the cell entry at the removed
            // position. Cells to its right move one place left, so removing column 1 turns a cell
            // at Col 3 into Col 2, and then the cell collection's own key adjustment runs.
            curRow.Values.RemoveAt(iCol);
            curRow.Cells.Remove(iCol);
            foreach(AlfaDataSetCellInfo curCell in curRow.Cells)
            {
              if (curCell.Col > iCol) { curCell.Col -= 1; }
            }
            curRow.Cells.AdaptKeysAfterRemoveColumn();
          }
        }
      }
      if (dsInfo != null)
      {
        // Each surviving info gets its new position by looking up its column name in the shrunk
        // column list.
        IDictionaryEnumerator enumerator = oldInfoCols.GetEnumerator();
        while (enumerator.MoveNext())
        {
          string oldColumnName = (string)enumerator.Key;
          ((AlfaDataSetColInfo)enumerator.Value).ColIndex = columns.IndexOf(oldColumnName);
        }
        // The loop runs backwards so RemoveAt does not skip the next entry. An info is dropped
        // only when, after RemoveEmptyColumns, it has no sub-columns and no column index.
        for (int i = dsInfo.Columns.Count - 1; i >= 0; i--)
        {
          AlfaDataSetColInfo curInfo = dsInfo.Columns[i];
          curInfo.RemoveEmptyColumns();
          if (curInfo.Columns.Count == 0 && curInfo.ColIndex == -1)
          {
            dsInfo.Columns.RemoveAt(i);
          }
        }
      }
      // The removed slot is skipped while copying, so [A,B,C] without column 1 becomes [A,C]. The
      // array becomes null when no columns remain.
      if (valueTypes != null)
      {
        if (columns.Count == 0)
        {
          valueTypes = null;
        }
        else
        {
          AlfaValueType[] newVTs = new AlfaValueType[columns.Count];
          int counter = 0;
          for (int i = 0; i < valueTypes.Length; i++)
          {
            if (i != iCol)
            {
              newVTs[counter++] = valueTypes[i];
            }
          }
          valueTypes = newVTs;
        }
      }
    }
    //***************************************************************************************************
    public void RemoveSortColumns(string aColNames)
    {
      // Only the sort list changes; the columns and row values stay.
      AlfaStrArray arr = new AlfaStrArray(aColNames, ',');
      for (int i = 0; i < arr.Count; i++)
      {
        sortCols.Remove(arr[i]);
      }
    }
    //***************************************************************************************************
    public void RenameColumn(string oldName, string newName)
    {
      // Renaming to the same name does nothing. The old name must exist and the new one must not,
      // otherwise the call throws. Only the name lists change: row values and dsInfo are addressed
      // by position, so they need no update.
      if (oldName == newName) { return; }
      int oldIndex = columns.IndexOf(oldName);
      if (oldIndex == -1)
      {
        throw new AlfaCoreException(string.Format(Tr.Translate("Rename Column: The dataset does not contain the column {0}."), oldName));
      }
      int newIndex = columns.IndexOf(newName);
      if (newIndex != -1)
      {
        throw new AlfaCoreException(string.Format(Tr.Translate("Rename Column: The dataset already contains the column {0}."), newName));
      }
      columns[oldIndex] = newName;
      oldIndex = sortCols.IndexOf(oldName);
      if (oldIndex != -1)
      {
        sortCols[oldIndex] = newName;
      }
    }

    private (int[] GroupColumns, int[] ChildColumns) SelectIndicesGroupAndChildColumns(string aPropPrefix)
    {
      // Group columns are those whose name starts with the prefix, for example "Cls." matches
      // "Cls.Name". Child columns are all the remaining positions in ascending order, so every
      // column falls into exactly one of the two arrays.
      var groupColumns = Enumerable.Range(0, columns.Count)
        .Where(idx => columns[idx].StartsWith(aPropPrefix))
        .ToArray();
      var childColumns = Enumerable.Range(0, columns.Count)
        .Except(groupColumns)
        .ToArray();
      return (groupColumns, childColumns);
    }

    /// <summary>
    /// Rows are grouped only while consecutive: a run of rows with the same group reference shares
    /// one main row, and a group value that comes back later starts a new main row. Main rows keep
    /// only group-class columns and child rows keep only the others. Rows with Level below aLevel
    /// are skipped.
    /// </summary>
    public void GroupBy(string aGroupColumn, string aSubGroupColumn, string aRefCol, int aLevel)
    {
      if (rows.Count == 0) { return; }
      aGroupColumn = aGroupColumn.Trim();
      aSubGroupColumn = aSubGroupColumn.Trim();
      int groupColIndex = columns.IndexOf(aGroupColumn);
      if (groupColIndex == -1)
      {
        throw new AlfaCoreException(string.Format(Tr.Translate("Invalid column name {0}."), aGroupColumn));
      }
      int subGroupColIndex = columns.IndexOf(aSubGroupColumn);
      if (subGroupColIndex == -1)
      {
        throw new AlfaCoreException(string.Format(Tr.Translate("Invalid sub-group column name {0}."), aSubGroupColumn));
      }
      // The group column must be written "ClassName.PropName". Its class part plus a dot is the
      // prefix that selects the group columns.
      AlfaStrArray groupNameParts = new AlfaStrArray(aGroupColumn, '.');
      if (groupNameParts.Count != 2)
      {
        throw new AlfaCoreException(string.Format(Tr.Translate("Invalid group column name {0}. Must be 'ClassName.PropName'"), aGroupColumn));
      }
      string groupClass = groupNameParts[0] + ".";
      var columnIndices = SelectIndicesGroupAndChildColumns(groupClass);
      var groupColumns = columnIndices.Item1;
      var childColumns = columnIndices.Item2;
      // aRefCol is optional: when it is not a column, the index stays -1 and rows keep the group
      // or sub reference they were given.
      int refColIndex = columns.IndexOf(aRefCol);
      // Rows are expanded first, so the loop below sees expanded child rows as entries of rows.
      ExpandAllRows();
      int maxLevel = 0;
      AlfaDataSetRow curMainRow = null;
      AlfaReference curGroupCell = AlfaReference.Empty;
      for (int i = 0; i < rows.Count; i++)
      {
        if (rows[i].Level >= aLevel)
        {
          AlfaReference groupCell = rows[i].GetReference(groupColIndex);
          AlfaReference subCell = rows[i].GetReference(subGroupColIndex);
          // A first row or a changed group reference starts a new main row. If the row has a sub
          // reference, a copy of it becomes the first child, holding the child-column data, while
          // the main row keeps only the group-column data.
          if (curMainRow == null || !groupCell.Equals(curGroupCell))
          {
            curMainRow = rows[i];
            curGroupCell = groupCell;
            if (!subCell.IsEmpty)
            {
              AlfaDataSetRow subRow = curMainRow.CreateCopy(false);
              subRow.Reference = groupCell;
              curMainRow.AddRow(subRow);
              maxLevel = Math.Max(aLevel, subRow.Level);
              // When a reference column exists, its value replaces the group reference just
              // assigned to the child.
              if (refColIndex != -1) { subRow.Reference = rows[i].GetReference(refColIndex); }
              foreach (int iCol in groupColumns)
              {
                subRow[iCol].Clear();
              }
            }
            foreach (int iCol in childColumns)
            {
              curMainRow[iCol].Clear();
            }
          }
          else if (subCell.Equals(curGroupCell))
          {
            curMainRow.AddRow(rows[i]);
            rows[i].Reference = groupCell;
            maxLevel = Math.Max(aLevel, rows[i].Level);
            if (refColIndex != -1) { rows[i].Reference = rows[i].GetReference(refColIndex); }
            foreach (int iCol in groupColumns)
            {
              rows[i][iCol].Clear();
            }
          }
          else
          {
            // Any other row in the same group starts a new main row, exactly as a group change
            // does, except that its child copy takes the sub reference instead of the group
            // reference.
            curMainRow = rows[i];
            curGroupCell = groupCell;
            if (!subCell.IsEmpty)
            {
              AlfaDataSetRow subRow = curMainRow.CreateCopy(false);
              subRow.Reference = subCell;
              curMainRow.AddRow(subRow);
              maxLevel = Math.Max(aLevel, subRow.Level);
              if (refColIndex != -1) { subRow.Reference = rows[i].GetReference(refColIndex); }
              foreach (int iCol in groupColumns)
              {
                subRow[iCol].Clear();
              }
            }
            foreach (int iCol in childColumns)
            {
              curMainRow[iCol].Clear();
            }
          }
        }
      }
      // maxLevel holds the larger of aLevel and the level of the last child attached, so TreeLevel
      // is one above that.
      IsTree = true;
      treeInfoType = DSTreeInfoType.RowReference;
      if (dsInfo != null) { dsInfo.TreeLevel = maxLevel + 1; }
      // The loop runs backwards so RemoveAt does not shift entries still to be visited. Child rows
      // leave the flat list but stay attached to their parents, and each level-0 row is collapsed
      // through its whole subtree.
      for (int i = rows.Count - 1; i >= 0; i--)
      {
        if (rows[i].Level != 0)
        {
          rows.RemoveAt(i);
        }
        else
        {
          rows[i].CollapseDeep();
        }
      }
    }
    //***************************************************************************************************
    public void GroupByEx(string aGroupColumn, string aChildRefCol, string aGroupClass, int aLevel)
    {
      // Unlike GroupBy, the group class is passed in and both columns must exist. The rows are
      // collapsed first instead of expanded, so the loop sees only top-level entries.
      if (rows.Count == 0) { return; }
      aGroupColumn = aGroupColumn.Trim();
      int groupColIndex = columns.IndexOf(aGroupColumn);
      if (groupColIndex == -1)
      {
        throw new AlfaCoreException(string.Format(Tr.Translate("Invalid group column name {0}."), aGroupColumn));
      }
      int childRefColIndex = columns.IndexOf(aChildRefCol);
      if (childRefColIndex == -1)
      {
        throw new AlfaCoreException(string.Format(Tr.Translate("Invalid reference column name {0}."), aChildRefCol));
      }
      string groupClass = aGroupClass + ".";
      CollapseAllRows();
      int curMainRowIndex = -1;
      string strGroupCell = "";
      // resultRows becomes the new row list for level 0; the 1000 is only its starting size.
      AlfaDataSetRowArray resultRows = new AlfaDataSetRowArray(1000);
      var columnIndices = SelectIndicesGroupAndChildColumns(groupClass);
      var groupColumns = columnIndices.Item1;
      var childColumns = columnIndices.Item2;
      for (int i = 0; i < rows.Count; i++)
      {
        if (aLevel == 0)
        {
          // Groups are compared by the cell's trimmed text and only between consecutive rows:
          // group texts "A","A","B","A" produce three main rows. A row with blank group text is
          // kept as it stands at top level.
          string groupCell = rows[i][groupColIndex].ToString().Trim();
          if (groupCell == "")
          {
            resultRows.Add(rows[i]);
          }
          else
          {
            AlfaReference childRef = rows[i].GetReference(childRefColIndex);
            if (!strGroupCell.Equals(groupCell))
            {
              strGroupCell = groupCell;
              curMainRowIndex = i;
              AlfaDataSetRow curMainRow = rows[i];
              resultRows.Add(curMainRow);
              // A row with a child reference also gets a copy of itself as first child, referenced
              // by that child reference and holding the child-column data. The main row is marked
              // collapsed and keeps only the group-column data.
              if (!childRef.IsEmpty)
              {
                AlfaDataSetRow subRow = curMainRow.CreateCopy(false);
                curMainRow.IsExpanded = false;
                subRow.Reference = childRef;
                curMainRow.AddRow(subRow, false);
                foreach (int iCol in groupColumns)
                {
                  subRow[iCol].Clear();
                }
              }
              foreach (int iCol in childColumns)
              {
                curMainRow[iCol].Clear();
              }
            }
            else if (!childRef.IsEmpty)
            if(curMainRowIndex != -1)
            {
              AlfaDataSetRow curMainRow = rows[curMainRowIndex];
              AlfaDataSetRow curRow = rows[i];
              curMainRow.AddRow(curRow, false);
              curRow.Reference = childRef;
              foreach (int iCol in groupColumns)
              {
                curRow[iCol].Clear();
              }
            }
          }
        }
        else
        {
          // For deeper levels each row groups its own sub-rows, and resultRows stays empty.
          rows[i].GroupSubRows(groupColIndex, childRefColIndex, aLevel, aGroupClass, groupColumns, childColumns);
        }
      }
      // rows is replaced only when the level-0 pass collected rows, which keeps the list unchanged
      // for deeper levels.
      if (resultRows.Count > 0)
      {
        rows = resultRows;
      }
      IsTree = true;
      treeInfoType = DSTreeInfoType.RowReference;
      if (dsInfo != null) { dsInfo.TreeLevel = aLevel + 2; }
      CollapseAllRows();
    }
    //***************************************************************************************************
    public void SetRowReferenceFromColumn(string aColName)
    {
      // Only entries of the rows list are changed. An empty or blank column name is a no-op, and a
      // row whose cell holds an empty reference keeps its existing Reference.
      if (rows.Count == 0) { return; }
      aColName = aColName.Trim();
      if (aColName == "") { return; }
      int iGroupCol = columns.IndexOf(aColName);
      if (iGroupCol == -1)
      {
        throw new AlfaCoreException(string.Format(Tr.Translate("Invalid column name {0}."), aColName));
      }
      for (int i = 0; i < rows.Count; i++)
      {
        AlfaReference cellRef = rows[i].GetReference(iGroupCol);
        if (!cellRef.IsEmpty)
        {
          rows[i].Reference = cellRef;
        }
      }
    }
    //***************************************************************************************************
    public void CreateRefImageColumn(string aRefCol, string aTargetCol)
    {
      // The target column's cells become image values that pair a reference with the target's
      // translated text. The reference comes from aRefCol when that column exists and otherwise
      // from each row's own Reference. Identical names or a missing target leave the set
      // unchanged.
      if (aRefCol == aTargetCol) { return; }
      int iTarget = this.Columns.IndexOf(aTargetCol);
      if (iTarget == -1) { return; }
      int iRef = this.Columns.IndexOf(aRefCol);
      // Without a type array no cells are converted, but the reference column is still removed.
      if (valueTypes == null)
      {
        if (iRef != -1)
        {
          this.RemoveColumn(aRefCol);
          this.SortColumns.Remove(aRefCol);
        }
        return;
      }
      AlfaDataSetRowArray allRows = new AlfaDataSetRowArray();
      for (int iRow = 0; iRow < rows.Count; iRow++)
      {
        if (rows[iRow].Level == 0)
        {
          allRows.Clear();
          rows[iRow].GetAllChildRows(allRows);
          for (int iChildRow = 0; iChildRow < allRows.Count; iChildRow++)
          {
            AlfaReference refVal = null;
            if (iRef == -1)
            {
              refVal = allRows[iChildRow].Reference; 
            }
            else
            {
              refVal = allRows[iChildRow].GetReference(iRef);
            }
            // The text is read before the cell is replaced, so it comes from the old value.
            string textVal = allRows[iChildRow].GetString(iTarget, true);
            AlfaRefImage ri = new AlfaRefImage(refVal, textVal);
            allRows[iChildRow].Values[iTarget] = new AlfaRefImageValue(ri);
          }
        }
      }
      // The type array is updated so the column's declared type matches the new cells.
      valueTypes[iTarget] = AlfaValueType.RefImage;
      if (iRef != -1)
      {
        // Removal comes last because it shifts column positions, and iTarget and iRef were
        // resolved before the loop.
        this.RemoveColumn(aRefCol);
        this.SortColumns.Remove(aRefCol);
      }
    }

    //***************************************************************************************************
    public void ReplaceValue(string aColNames, AlfaStrArray aValues, AlfaStrArray aNewValues)
    {
      // Every name is checked before any cell changes, so an invalid name in the list leaves the
      // whole set untouched. The value and replacement arrays are passed to each level-0 row
      // unchanged.
      AlfaStrArray aColumns = new AlfaStrArray(aColNames, ',');
      for (int iName = 0; iName < aColumns.Count; iName++)
      {
        if (GetColIndex(aColumns[iName]) == -1)
        {
          throw new AlfaCoreException(string.Format(Tr.Translate("Replace Values: Invalid column name {0}."), aColumns[iName]));
        }
      }
      for (int iName = 0; iName < aColumns.Count; iName++)
      {
        int iCol = GetColIndex(aColumns[iName]);
        for (int i = 0; i < rows.Count; i++)
        {
          if (rows[i].Level == 0)
          {
            rows[i].ReplaceValue(iCol, aValues, aNewValues);
          }
        }
      }
    }
    //***************************************************************************************************
    public void ReplaceUndefinedValues(string aTargetColumn, string aReplaceColumn)
    {
      // Both columns must exist; each level-0 row then fills undefined cells of the target column
      // from the replace column.
      int iCol = GetColIndex(aTargetColumn);
      if (iCol == -1)
      {
        throw new AlfaCoreException(string.Format(Tr.Translate("Replace Undefined Values: Invalid column name {0}."), aTargetColumn));
      }
      int iRepCol = GetColIndex(aReplaceColumn);
      if (iRepCol == -1)
      {
        throw new AlfaCoreException(string.Format(Tr.Translate("Replace Undefined Values: Invalid column name {0}."), aReplaceColumn));
      }
      for (int i = 0; i < rows.Count; i++)
      {
        if (rows[i].Level == 0)
        {
          rows[i].ReplaceUndefinedValue(iCol, iRepCol);
        }
      }
    }
    //***************************************************************************************************
    public void ReplaceServerVariable(AlfaModelSource aMS, string aColNames, string aServerVariable)
    {
      // As in ReplaceValue, all names are checked before any cell changes. Each level-0 row then
      // receives the model source, the column position and the variable name.
      AlfaStrArray aColumns = new AlfaStrArray(aColNames, ',');
      for (int iName = 0; iName < aColumns.Count; iName++)
      {
        if (GetColIndex(aColumns[iName]) == -1)
        {
          throw new AlfaCoreException(string.Format(Tr.Translate("Replace Server Variable: Invalid column name {0}."), aColumns[iName]));
        }
      }
      for (int iName = 0; iName < aColumns.Count; iName++)
      {
        int iCol = GetColIndex(aColumns[iName]);
        for (int i = 0; i < rows.Count; i++)
        {
          if (rows[i].Level == 0)
          {
            rows[i].ReplaceServerVariable(aMS, iCol, aServerVariable);
          }
        }
      }
    }
  }
  //************************************************************************
}
