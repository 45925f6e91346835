/*
 * Sends each row through one parameterised command, creating the parameters on the first row and
 * reusing them for later rows.
 */
using System;
using System.Collections;
using System.Data;

using AlfaCore;

namespace SyleNix
{
	/// <summary>
	/// Summary description for TorlafenOleDbWriter.
	/// </summary>
	public class AlfaOleDbWriter : AlfaDbWriter
	{
		public AlfaOleDbWriter(AlfaOleDbDatabase aDb, DbWriteOperation anOperation) : base(aDb, anOperation)
		{
		}

		protected override int ProcessRow(ArrayList aRow)
		{
            // An empty parameter list marks the first row; the parameters then stay on cmd, so
            // each later row must have the schema's column count and order.
            bool isFirstTimeProcessed = (cmd.Parameters.Count == 0);
            
            for (int i = 0; i < schemaTbl.ColCount; i++)
			{
                String colName = GetFieldName(i);
                int maxDataSize = GetFieldSize(i);
                IDataParameter par = null;
                if (isFirstTimeProcessed)
                {
                    // Casting the schema's ProviderType to DbType selects the DbType overload of
                    // CreateParameterObject; the field name serves as both parameter and source
                    // column, the size comes from the field, and nulls are allowed.
                    DbType dataType = (DbType)schemaTbl.DataTable.Rows[i]["ProviderType"];
                    par = ((AlfaOleDbDatabase)db).CreateParameterObject(colName, colName, dataType, maxDataSize, true);
                    cmd.Parameters.Add(par);
                }
                else par = (IDataParameter)cmd.Parameters[i];

                // Values are matched to parameters by position, so aRow[i] must belong to schema
                // column i.
                par.Value = aRow[i];
			}
            // Returns whatever count the database's ExecuteNonQuery reports for this row.
            return db.ExecuteNonQuery(cmd);
		}
	}
}
