using System;
using System.Collections;
using System.Data;
using QuanoLix;
using AlfaCore;
using Microsoft.Data.SqlClient;

namespace BelteNix
{
	/// <summary>
	/// Writes rows for SQL Server; rows are buffered and sent in one bulk copy.
	/// </summary>
	public class AlfaDbMsSqlWriter : AlfaDbWriter
	{
		public AlfaDbMsSqlWriter(AlfaDatabase aDb, DbWriteOperation anOperation) : base(aDb, anOperation)
		{
		}

		/// <summary>
		/// Поставить значение поля типа UTC
		/// </summary>
		/// <param name="iField">индекс поля</param>
		/// <param name="val">значение</param>
		public override void PutDateTimeField(int iField, DateTime val)
		{
			try
			{
				// Only DateTime or nullable DateTime columns take the value; any other column type ends in the
				// exception below.
				if ((Nullable.GetUnderlyingType(GetFieldType(iField)) ?? GetFieldType(iField)) == Type.GetType("System.DateTime"))
				{
					currRow[iField] = val;
					return;
				}
			}
			catch (IndexOutOfRangeException e)
			{
				LogHelper.WriteError(LogSubjects.Error, "record must be initialized before put** operation! " + e.Message, e);
				throw;
			}
			throw new AlfaMsSqlDatabaseException(errMessage);
		}

		/// <summary>
		///     Фактическое выполнение массовой вставки для MS-SQL
		/// </summary>
		/// <returns>Количество вставленных записей</returns>
		public override int ApplyBulk()
		{
			if (rows.Count == 0)
				return 0;
			// KeepIdentity writes the supplied identity values instead of server-generated ones;
			// KeepNulls stores NULLs rather than column defaults. The copy joins the current
			// transaction, if there is one.
			using (var bulk = new SqlBulkCopy((SqlConnection) conn, SqlBulkCopyOptions.KeepIdentity | SqlBulkCopyOptions.KeepNulls, (SqlTransaction) db.Transaction))
			{
				// All buffered rows go in one batch, and a timeout of 0 means the copy never times
				// out.
				bulk.BatchSize = rows.Count;
				bulk.BulkCopyTimeout = 0;
				bulk.DestinationTableName = tableName;
				var dataTable = new DataTable();
				var fieldCount = schemaTbl.ColCount;
				for (var i = 0; i < fieldCount; ++i)
				{
					var name = GetFieldName(i);
					Type type = GetFieldType(i);
					// Nullable types are unwrapped because DataTable columns cannot have a
					// Nullable type; nulls must be DBNull instead.
					dataTable.Columns.Add(name, Nullable.GetUnderlyingType(type) ?? type);
					bulk.ColumnMappings.Add(name, name);
				}

				var rowCount = rows.Count;
				for (var iRow = 0; iRow < rowCount; ++iRow)
				{
					var row = dataTable.NewRow();
					var vals = (ArrayList)rows[iRow];
					for (int count = vals.Count, i = 0; i < count; i++)
						row[i] = vals[i];
					dataTable.Rows.Add(row);
				}
				bulk.WriteToServer(dataTable);
			}

			int res = rows.Count;
			// The buffer is cleared only after a successful write; if the copy throws, the rows
			// stay buffered.
			Clear();
			return res;
		}
	}
}
