/*
 * Runs one SQL query and returns its result one row at a time through a single-row data set. The
 * constructor either shares the caller's database or opens a separate connection with the same
 * alias. Execute applies an optional row limit, opens a reader and calls CreateDataSetFromReader,
 * which builds one column and one type code per result field. GetNextRow uses those type codes to
 * pick the typed getter for each field. Close releases the reader and, only when this object
 * opened it, the database connection; Execute must run before GetNextRow, which throws while no
 * reader is open.
 */
using QuanoLix;
using System;
using System.Data;

namespace AlfaCore
{
    public class DataSetReader
  {

    /// <summary>
    /// True when the constructor opened its own connection; only then does Close also close db and
    /// drop it.
    /// </summary>
    protected bool bNewConnection;
    protected AlfaDatabase db;
    protected AlfaDbReader dbReader;

    protected int colCount;
    /// <summary>
    /// Type code of each result field, indexed like the reader's fields. GetNextRow switches on it
    /// to choose the getter, so it has to line up with the columns made in CreateDataSetFromReader.
    /// </summary>
    protected TypeCode[] colTypes;
    protected AlfaDataSet dataSet;

    public DataSetReader(AlfaDatabase aDB, bool aNewConnection, string applicationUniqueID)
    {
      bNewConnection = aNewConnection;
      if (bNewConnection)
      {
        // A separate database object with the same alias, so the query runs on its own connection.
        // This reader owns that connection and Close shuts it.
        db = AlfaDatabase.CreateDatabaseObject(aDB.Alias, applicationUniqueID);
        db.OpenBriritorConnection(false);
      }
      else
      {
        db = aDB;
      }
    }


    public AlfaDataSet DataSet => dataSet;

    public void Close()
    {
      if (dbReader != null)
      {
        dbReader.Close();
        dbReader = null;
      }

      if (bNewConnection)
      {
        db.Close();
        db = null;
      }
    }

    public void Execute(string nativeSql, int maxCount)
    {
      // -1 means no limit; any other value, e.g. 100, has the database rewrite the SQL in its own
      // row-limit syntax.
      if (maxCount != -1)
      {
        nativeSql = db.GetSqlWithLimit(nativeSql, maxCount);
      }

      // Cleared before the try so that, if CreateReader throws, the Close in the catch has no
      // reader to close.
      dbReader = null;
      try
      {
        dbReader = db.CreateReader();
        dbReader.Execute(nativeSql);

        CreateDataSetFromReader();
      }
      catch (Exception ex)
      {
        LogHelper.WriteDebug(LogSubjects.Core, ex.Message, ex);
        // Releases the reader and an owned connection before the exception goes on to the caller.
        Close();
        throw;
      }
    }

    public void CreateDataSetFromReader()
    {
      dataSet = new AlfaDataSet();

      // Column and sort-column lookups ignore case.
      dataSet.Columns.CaseInsensitive = true;
      dataSet.SortColumns.CaseInsensitive = true;

      colCount = dbReader.GetFieldsCount();

      if (colCount == 0)
      {
        // A query with no result fields is rejected; when called through Execute, this also closes
        // the reader.
        throw new AlfaCoreException(Tr.Translate("Query does not return any columns."));
      }

      colTypes = new TypeCode[colCount];

      for (int i = 0; i < colCount; i++)
      {
        var aName = dbReader.GetFieldName(i);
        var aType = dbReader.GetFieldType(i);
        colTypes[i] = Type.GetTypeCode(aType);

        switch (colTypes[i])
        {
          case TypeCode.String:
            dataSet.AddUniqueColumn(aName, AlfaValueType.String);
            break;
          case TypeCode.Int16:
          case TypeCode.Int32:
            dataSet.AddUniqueColumn(aName, AlfaValueType.Integer);
            break;
          case TypeCode.Single:
          case TypeCode.Double:
          case TypeCode.Decimal:
            // On Oracle a numeric field with scale 0, such as NUMBER(10), becomes an Integer
            // column. With any other scale, or on other drivers, it becomes Real.
            if (db.DriverType == AlfaDbDriverType.Oracle)
            {
              if(dbReader.GetFieldNumericScale(i) == 0)
                  dataSet.AddUniqueColumn(aName, AlfaValueType.Integer);
              else
                  dataSet.AddUniqueColumn(aName, AlfaValueType.Real);
            }
            else 
                  dataSet.AddUniqueColumn(aName, AlfaValueType.Real);
            break;
          case TypeCode.DateTime:
            dataSet.AddUniqueColumn(aName, AlfaValueType.DateTime);
            break;
          case TypeCode.Boolean:
            dataSet.AddUniqueColumn(aName, AlfaValueType.Boolean);
            break;
          default:
            // Among the remaining types, only byte arrays get a column, typed ByteArray.
            if (aType == Type.GetType("System.Byte[]"))
            {
              dataSet.AddUniqueColumn(aName, AlfaValueType.ByteArray);
            }
            break;
        }
      }
    }

    #region GetNextRow

    public AlfaDataSetRow GetNextRow()
    {
      if (dbReader == null)
      {
        throw new AlfaCoreException(Tr.Translate("The dataset reader is not open. Call the Execute function to open the dataset reader."));
      }

      // The data set holds only the current row, because the previous row is removed before each
      // fetch. A returned row therefore belongs to the data set only until the next call.
      dataSet.Rows.Clear();
      if (dbReader.NextRecord() == false)
      {
        // null marks the end of the result; the reader stays open until Close.
        return null;
      }
      AlfaDataSetRow aRow = dataSet.AddEmptyRow();

      bool bIsnull = true;

      for (int i = 0; i < colCount; i++)
      {
        switch (colTypes[i])
        {
          case TypeCode.String:
            {
              string strValue = dbReader.GetStringField(i, out bIsnull);
              // On a database null the column is left unset in the empty row.
              if (!bIsnull)
              {
                aRow[i].Set(strValue);
              }
            }
            break;
          case TypeCode.Int32:
            {
              int intValue = dbReader.GetIntField(i, out bIsnull);
              if (!bIsnull)
              {
                aRow[i].Set(intValue);
              }
            }
            break;
          case TypeCode.Single:
            {
              double singleValue = dbReader.GetSingleField(i, out bIsnull);
              if (!bIsnull)
              {
                aRow[i].Set(singleValue);
              }
            }
            break;
          case TypeCode.Double:
          case TypeCode.Decimal:
            {
              double doubleValue = dbReader.GetDoubleField(i, out bIsnull);
              if (!bIsnull)
              {
                aRow[i].Set(doubleValue);
              }
            }      
            break;
          case TypeCode.DateTime:
            {
              DateTime dtValue = dbReader.GetDateTimeField(i, out bIsnull);
              if (!bIsnull)
              {
                aRow[i].Set(dtValue);
              }
            }
            break;
          case TypeCode.Boolean:
            {
              bool bValue = dbReader.GetBoolField(i, out bIsnull);
              if (!bIsnull)
              {
                    aRow[i].Set(bValue);
                }
            }
            break;
          default:
            // byte[] has type code Object, so this test matches every field whose code is Object.
            // The blob is read into a buffer and stored as text; a failed read is logged and
            // leaves the column unset.
            if (colTypes[i] == Type.GetTypeCode(Type.GetType("System.Byte[]")))
            {
              using (AlfaBuffer aBuffer = new AlfaBuffer())
              {
                try
                {
                  dbReader.GetBlobField(i, aBuffer, out bIsnull);
                  if (!bIsnull)
                  {
                    string strValue = aBuffer.GetString();
                    aRow[i].Set(strValue);
                  }
                }
                catch (Exception ex)
                {                  
                    LogHelper.WriteDebug(LogSubjects.Core, ex.Message, ex); 
                }
              }
            }
            break;
        }
      }

      return aRow;
    }
  }

  #endregion
}
