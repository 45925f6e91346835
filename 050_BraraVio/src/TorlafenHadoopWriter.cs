/*
 * Builds this backend's INSERT and UPDATE SQL from the column schema in schemaTbl, using '?'
 * placeholders.
 */
using System;

using AlfaCore;
using QuanoLix;

namespace BraraVio
{
  public class AlfaHadoopWriter : AlfaDbWriter
  {
    #region Construction/Destruction
    public AlfaHadoopWriter(AlfaDatabase aDb, DbWriteOperation anOperation) : base(aDb, anOperation) { }

    #endregion

    #region Override

    /// <summary>
    /// Lists every schema column in order, so columns A and B give INSERT INTO t (A, B) VALUES (?,
    /// ?); ODBC placeholders are positional, so parameters must follow the same column order.
    /// </summary>
    protected override string GetInsertStatement()
    {
      bool bFirstEntry = true;

      string sqlStatement = "INSERT INTO " + tableName + " (";

      string valuesStatement = " VALUES (";

      for (int i = 0; i < schemaTbl.ColCount; i++)
      {
        string columnName = GetFieldName(i);

        // bFirstEntry keeps the comma separator off the first column.
        if (bFirstEntry == true)
        {
          sqlStatement += columnName;
          valuesStatement += "?";

          bFirstEntry = false;
        }
        else
        {
          sqlStatement += ", " + columnName;
          valuesStatement += ", ?";
        }
      }

      sqlStatement += ")";
      valuesStatement += ")";
      sqlStatement += valuesStatement;

      return sqlStatement;
    }

    /// <summary>
    /// No extra command preparation is done before writing.
    /// </summary>
    protected override void PrepareCommandForWrite()
    {

    }

    /// <summary>
    /// Non-key columns go into SET and primary-key columns into WHERE, joined by AND. For key ID
    /// with columns ID, NAME and AGE, this gives UPDATE t SET NAME=?, AGE=? WHERE ID=?. aRef is not
    /// used.
    /// </summary>
    protected override string GetUpdateStatement(AlfaReference aRef = null)
    {
      string sqlStatement = "UPDATE " + tableName + " SET ";

      bool bFirstEntry = true;
      bool bFirstKeyEntry = true;
      string condLine = " WHERE ";

      for (int i = 0; i < schemaTbl.ColCount; i++)
      {
        string columnName = schemaTbl.ColumnName(i);

        // A column counts as a key only if its name is found exactly in primKeyClnNames.
        bool isKeyColumn = primKeyClnNames.IndexOf(columnName) != -1;

        if (isKeyColumn)
        {
          if (bFirstKeyEntry == true)
          {
            condLine = condLine + columnName + "=" + db.ParamPrefix;

            bFirstKeyEntry = false;
          }
          else
          {
            condLine = condLine + " AND " + columnName + "=" + db.ParamPrefix;
          }
        }
        else
        {
          if (bFirstEntry == true)
          {
            sqlStatement = sqlStatement + columnName + "=" + db.ParamPrefix;

            bFirstEntry = false;
          }
          else
          {
            sqlStatement = sqlStatement + ", " + columnName + "=" + db.ParamPrefix;
          }
        }
      }

      sqlStatement += condLine;

      return sqlStatement;

    }

    #endregion
  }
}
