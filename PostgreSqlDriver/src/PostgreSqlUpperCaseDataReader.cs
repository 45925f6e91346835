using System;
using System.Data;

namespace AlfaPostgreSqlDriver
{
	/// <summary>
	/// The Npgsql reader with the column names in upper case: PostgreSQL folds unquoted names to
	/// lower case, while the core looks columns up by their upper-case names (AlfaDataSet, the
	/// readers' schema). A typed getter on a column of another type converts the value (flags are
	/// SMALLINT, counts may come as BIGINT or NUMERIC), as SQL Server's types give them.
	/// </summary>
	public class PostgreSqlUpperCaseDataReader : IDataReader
	{
		private readonly IDataReader inner;

		public PostgreSqlUpperCaseDataReader(IDataReader anInner)
		{
			inner = anInner;
		}

		public object this[int i] => inner[i];
		public object this[string name] => inner[name];
		public int Depth => inner.Depth;
		public bool IsClosed => inner.IsClosed;
		public int RecordsAffected => inner.RecordsAffected;
		public int FieldCount => inner.FieldCount;

		public void Close() => inner.Close();
		public void Dispose() => inner.Dispose();
		public bool NextResult() => inner.NextResult();
		public bool Read() => inner.Read();

		/// <summary>
		/// The schema table with ColumnName, BaseColumnName and BaseTableName in upper case.
		/// </summary>
		public DataTable GetSchemaTable()
		{
			DataTable schema = inner.GetSchemaTable();
			if (schema == null)
				return null;
			foreach (string col in new[] { "ColumnName", "BaseColumnName", "BaseTableName" })
			{
				if (!schema.Columns.Contains(col) || schema.Columns[col].ReadOnly)
					continue;
				foreach (DataRow row in schema.Rows)
				{
					if (row[col] is string s)
						row[col] = s.ToUpperInvariant();
				}
			}
			return schema;
		}

		public string GetName(int i) => inner.GetName(i).ToUpperInvariant();
		public int GetOrdinal(string name) => inner.GetOrdinal(name);
		public string GetDataTypeName(int i) => inner.GetDataTypeName(i);
		public Type GetFieldType(int i) => inner.GetFieldType(i);
		public object GetValue(int i) => inner.GetValue(i);
		public int GetValues(object[] values) => inner.GetValues(values);
		public bool IsDBNull(int i) => inner.IsDBNull(i);
		public IDataReader GetData(int i) => inner.GetData(i);

		public bool GetBoolean(int i) => inner.GetFieldType(i) == typeof(bool) ? inner.GetBoolean(i) : Convert.ToBoolean(inner.GetValue(i));
		public byte GetByte(int i) => inner.GetFieldType(i) == typeof(byte) ? inner.GetByte(i) : Convert.ToByte(inner.GetValue(i));
		public long GetBytes(int i, long fieldOffset, byte[] buffer, int bufferoffset, int length) => inner.GetBytes(i, fieldOffset, buffer, bufferoffset, length);
		public char GetChar(int i) => inner.GetChar(i);
		public long GetChars(int i, long fieldoffset, char[] buffer, int bufferoffset, int length) => inner.GetChars(i, fieldoffset, buffer, bufferoffset, length);
		public Guid GetGuid(int i) => inner.GetFieldType(i) == typeof(Guid) ? inner.GetGuid(i) : new Guid(Convert.ToString(inner.GetValue(i)));
		public short GetInt16(int i) => inner.GetFieldType(i) == typeof(short) ? inner.GetInt16(i) : Convert.ToInt16(inner.GetValue(i));
		public int GetInt32(int i) => inner.GetFieldType(i) == typeof(int) ? inner.GetInt32(i) : Convert.ToInt32(inner.GetValue(i));
		public long GetInt64(int i) => inner.GetFieldType(i) == typeof(long) ? inner.GetInt64(i) : Convert.ToInt64(inner.GetValue(i));
		public float GetFloat(int i) => inner.GetFieldType(i) == typeof(float) ? inner.GetFloat(i) : Convert.ToSingle(inner.GetValue(i));
		public double GetDouble(int i) => inner.GetFieldType(i) == typeof(double) ? inner.GetDouble(i) : Convert.ToDouble(inner.GetValue(i));
		public string GetString(int i) => inner.GetFieldType(i) == typeof(string) ? inner.GetString(i) : Convert.ToString(inner.GetValue(i));
		public decimal GetDecimal(int i) => inner.GetFieldType(i) == typeof(decimal) ? inner.GetDecimal(i) : Convert.ToDecimal(inner.GetValue(i));
		public DateTime GetDateTime(int i) => inner.GetFieldType(i) == typeof(DateTime) ? inner.GetDateTime(i) : Convert.ToDateTime(inner.GetValue(i));
	}
}
