/*
 * Builds the INSERT and UPDATE text that the base writer executes, with one positional ? marker
 * per column of schemaTbl. Because ODBC binds by position, parameters must be added in the order
 * the markers appear: for updates, all non-key columns in schema order first, then the key columns
 * from primKeyClnNames.
 */
using QuanoLix;
using AlfaCore;

namespace AlfaODBCDriver
{
    /// <summary>
    /// Class for manipulating data from AlfaODBC Database.
    /// </summary>
    public class AlfaODBCWriter : AlfaDbWriter
    {
        public AlfaODBCWriter(AlfaODBCDatabase aDb, DbWriteOperation anOperation) : base(aDb, anOperation)
        {
            
        }

        protected override void PrepareCommandForWrite()
        {
            // nop
        }

        protected override string GetInsertStatement()
        {
            string sql = "";

            bool bFirstCol = true;

            // Constructing the SQL statement.
            sql = "INSERT INTO " + tableName + " (";
            string paramPart = " VALUES (";

            // Every column is included, keys too; for example, columns ID and NAME in table T give
            // INSERT INTO T (ID, NAME) VALUES (?, ?).
            for (int i = 0; i < schemaTbl.ColCount; i++)
            {
                string aColName = GetFieldName(i);

                if (bFirstCol)
                {
                    sql += aColName;
                    paramPart += "?" ;
                    bFirstCol = false;
                }
                else
                {
                    sql += ", " + aColName;
                    paramPart += ", ?";
                }
            }

            sql += ")";
            paramPart += ")";
            sql += paramPart;

            return sql;
        }

        protected override string GetUpdateStatement(AlfaReference aRef = null)
        {
            string sql = "UPDATE " + tableName + " SET ";

            bool bFirstCol = true, bFirstItem = true;
            string sqlFinalPart = " WHERE ";

            for (int i = 0; i < schemaTbl.ColCount; i++)
            {
                string aColName = schemaTbl.ColumnName(i);
                bool isClassDataColumn = false;
                // Columns found in primKeyClnNames go to the WHERE clause joined by AND; for
                // example, ID as key with NAME and AGE gives UPDATE T SET NAME=?, AGE=? WHERE
                // ID=?.
                if (primKeyClnNames.IndexOf(aColName) != -1)
                {
                    isClassDataColumn = true;
                }

                if (isClassDataColumn)
                {
                    if (bFirstItem)
                    {
                        sqlFinalPart += aColName + "=" + db.ParamPrefix;
                        bFirstItem = false;
                    }
                    else
                    {
                        sqlFinalPart += " AND " + aColName +"=" + db.ParamPrefix ;
                    }

                    continue;
                }

                if (bFirstCol)
                {
                    sql += aColName + "=" + db.ParamPrefix ;
                    bFirstCol = false;
                }
                else
                {
                    sql += ", " + aColName + "=" + db.ParamPrefix ;
                }
            }


            sql += sqlFinalPart;
            return sql;
        }
    }
}
