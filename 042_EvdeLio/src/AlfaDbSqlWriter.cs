/*
 * Writes rows to SQL Server. Rows buffered by the base writer are sent in one SqlBulkCopy inside
 * the database's current transaction, and DateTime values are stored only into DateTime columns.
 */
using System;
using System.Runtime.CompilerServices;
using QuanoLix;
using AlfaCore;

namespace EvdeLio
{
	public class AlfaDbSqlWriter : AlfaDbWriter
	{
		public AlfaDbSqlWriter (AlfaDatabase aDb, DbWriteOperation anOperation) : base(aDb, anOperation) { }


		public override void PutDateTimeField (int iField, DateTime val)
		{
			try
			{
				// Nullable.GetUnderlyingType unwraps DateTime?, so nullable DateTime columns are
				// accepted too; any other column type falls through to the exception below.
				if ((Nullable.GetUnderlyingType (GetFieldType (iField)) ?? GetFieldType (iField)) == System.Type.GetType ("System.DateTime"))
				{
					currRow [iField] = val;
					return;
				}
			}
			catch (IndexOutOfRangeException ex)
			{
				throw ex;
			}

			throw new Exception (errMessage);
		}

		public override int ApplyBulk ()
		{
			if (rows.Count == 0)
				return 0;

			// KeepIdentity writes the identity values carried in the rows instead of
			// server-generated ones, and KeepNulls stores nulls rather than column defaults.
			// Passing db.Transaction enlists the copy in the open transaction.
			using (System.Data.SqlClient.SqlBulkCopy bulkCopy =
				new System.Data.SqlClient.SqlBulkCopy ((System.Data.SqlClient.SqlConnection)(conn),
				System.Data.SqlClient.SqlBulkCopyOptions.KeepIdentity | System.Data.SqlClient.SqlBulkCopyOptions.KeepNulls,
															 (System.Data.SqlClient.SqlTransaction)db.Transaction))
			{
				// All rows go in one batch, and a timeout of 0 lets the copy run without a time
				// limit.
				bulkCopy.BatchSize = rows.Count;
				bulkCopy.BulkCopyTimeout = 0;

				bulkCopy.DestinationTableName = tableName;

				System.Data.DataTable tmpTable = new System.Data.DataTable();

				int colCnt = schemaTbl.ColCount;
				for (int i = 0; i < colCnt; ++i)
				{
					var colName = GetFieldName(i);
					var colType = GetFieldType(i);
					// We must use underlaying type for nullable types
					tmpTable.Columns.Add(colName, Nullable.GetUnderlyingType(colType) ?? colType);
					bulkCopy.ColumnMappings.Add(colName, colName);
				}

				int cnt = rows.Count;
				for (int j=0; j<cnt; ++j)
				{
					var tmpTableRow = tmpTable.NewRow();
					var row = (System.Collections.ArrayList)(rows[j]);
					for (int i = 0, count = row.Count; i < count; ++i)
					{
						// Values are copied by position, so each buffered row must hold its values
						// in the schema's column order.
						tmpTableRow[i] = row[i];
					}
					tmpTable.Rows.Add(tmpTableRow);
				}

				//Copy generated records
				bulkCopy.WriteToServer(tmpTable);
			}

			// The count is taken before Clear empties the row buffer.
			int result = rows.Count;
			Clear();
			return result;
		}
	}
}
