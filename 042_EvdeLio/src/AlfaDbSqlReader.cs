/*
 * Reads query results from SQL Server for the AlfaDatabase layer. The open and execute methods
 * build a command through the database object, open a reader with sequential access and record the
 * result schema. The typed getters then read columns of the current row by index, reporting SQL
 * NULL through an isBlank out parameter plus a sentinel value, and logging and rethrowing
 * out-of-range indexes. GetAllValues converts a whole row into Alfa value objects by dispatching
 * on each column's .NET type. Close cancels the command before closing the reader, then releases
 * the command and the connection.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text;
using System.Security.Cryptography;
using QuanoLix;
using AlfaCore;
using System.Data;
using System.Data.SqlClient;

namespace EvdeLio
{
	public class AlfaDbSqlReader : AlfaDbReader
	{
		/// <summary>
		/// The connection is built from the database's last connection string and kept in conn,
		/// which Close closes; blobBuffer is one chunk long and is reused by every chunked blob
		/// read.
		/// </summary>
		public AlfaDbSqlReader(AlfaDatabase aDb) : base (aDb)
		{
			db = aDb;
			conn = new SqlConnection (db.LastConnectionString);
			blobBuffer = new byte[BlobReadChunk];
		}

		public override void Open(string aTableName)
		{
			StartReadTransaction();
			// The table name is appended as is. Reads use SequentialAccess, so each row's columns
			// must be read in ascending index order and each value's bytes only forward.
			string sql = "SELECT * FROM " + aTableName;
			cmd = db.CreateCommandObject (sql);
			reader = db.ExecuteReader(cmd, CommandBehavior.SequentialAccess);

			ReadTableSchema ();
		}


		public override void Close()
		{
			LogHelper.WriteInfo(LogSubjects.Query, $"Reader.Close()");
			var sb = new StringBuilder();
			try
			{
				lock (LockObject)
				{
					// Cancelling the command before closing the reader lets Close return without
					// draining the remaining rows from the server; the command is disposed only
					// after the reader is closed.
					if (cmd != null)
						cmd.Cancel();
					if (reader != null)
						reader.Close();
					if(cmd != null)
						cmd.Dispose();
					if (conn != null)
					{
						sb.AppendLine("Reader connection close");
						conn.Close();
					}
				}
			}
			catch (Exception ex)
			{
				// Failures while closing are logged at debug level and not rethrown.
				LogHelper.WriteDebug(LogSubjects.Query, "DbReader.Close internal exception: " + ex.Message, error: ex);
			}
			finally
			{
				// The builder only has text when a connection was closed, so this message is
				// logged only in that case.
				var msg = sb.ToString();
				if (!string.IsNullOrWhiteSpace(msg))
				{
					LogHelper.WriteInfo(LogSubjects.Query, sb.ToString());
				}
			}
		}

		public override void OpenAuditOrderBy(string aTableName)
		{
			StartReadTransaction();
			// Rows come grouped by REFSTR, with the most recent audit times first inside each
			// group.
			string sql = "SELECT * FROM " + aTableName + " ORDER BY REFSTR, AUDIT_TIME1 DESC, AUDIT_TIME2 DESC ";
			cmd = db.CreateCommandObject(sql);
			reader = db.ExecuteReader(cmd, CommandBehavior.SequentialAccess);

			ReadTableSchema ();
		}

		/// <summary>
		/// Empty here, so the calls to it in the open methods start no transaction.
		/// </summary>
		protected override void StartReadTransaction()
		{
		}

		public override void Execute (string selectSql)
		{
			StartReadTransaction();
			// The statement is first rewritten by the database for this driver. The cancellation
			// scope covers only running the command and reading the schema, not the later row
			// reads.
			selectSql = db.GetDriverSpecificSql(selectSql);
			cmd = db.CreateCommandObject (selectSql);
			using (new DbCommandCancellationSource(cmd, db))
			{
				reader = db.ExecuteReader(cmd, CommandBehavior.SequentialAccess);
				schemaTbl = new AlfaTableSchema(reader.GetSchemaTable());
			}
		}

		public override void ExecuteSelectStoredProcedure(string aStoredProcedure, NativeSqlParamArray aParams)
		{
			cmd = db.CreateCommandObject(aStoredProcedure);
			using (new DbCommandCancellationSource(cmd, db))
			{
				cmd.CommandType = CommandType.StoredProcedure;
				for (int i = 0; i < aParams.Count; i++)
				{
					var p = db.CreateParameterObject();
					p.ParameterName = aParams[i].Name;
					// Null or empty values are sent as DBNull.
					if (string.IsNullOrEmpty(aParams[i].Value))
					{
						p.Value = DBNull.Value;
					}
					else
					{
						// Strips SQL literal quoting so the procedure gets the raw text.
						// N'O''Brien' loses N' and the last quote, giving O''Brien with its
						// doubled inner quotes kept; 'abc' gives abc; a value without an opening
						// quote is sent unchanged.
						var val = aParams[i].Value;
						if (val.StartsWith("N'"))
						{
							val = val.Remove(0, 2);
							if (val.EndsWith("'"))
							{
								val = val.Remove(val.LastIndexOf("'", StringComparison.Ordinal), 1);
							}
						}
						else if (val.StartsWith("'"))
						{
							val = val.Remove(0, 1);
							if (val.EndsWith("'"))
							{
								val = val.Remove(val.LastIndexOf("'", StringComparison.Ordinal), 1);
							}
						}
						p.Value = val;
					}
					// Every parameter is bound as an input string, whatever the procedure
					// declares.
					p.DbType = DbType.String;
					p.Direction = ParameterDirection.Input;
					cmd.Parameters.Add(p);
				}

				reader = db.ExecuteReader(cmd, CommandBehavior.SequentialAccess);
				var schema = reader.GetSchemaTable();
				// A procedure that returns no result set has no schema table; this is turned into
				// a translated error naming the procedure.
				if (schema == null)
					throw new Exception(string.Format(Tr.Translate("Error in stored procedure: {0}. " +
						"Stored procedure does not return data set."), aStoredProcedure));
				schemaTbl = new AlfaTableSchema(schema);
			}
		}

		public override void ExecuteWithLimit(string selectSql, int resMaxCount)
		{
			StartReadTransaction();
			selectSql = db.GetDriverSpecificSql(selectSql);
			// The row limit is applied to the driver-specific text, so the rewrite happens before
			// the limit is added.
			string limitSelSql = db.GetSqlWithLimit(selectSql, resMaxCount);
			cmd = db.CreateCommandObject (limitSelSql);
			using (new DbCommandCancellationSource(cmd, db))
			{
				reader = db.ExecuteReader(cmd, CommandBehavior.SequentialAccess);
				schemaTbl = new AlfaTableSchema(reader.GetSchemaTable());
			}
		}
		/// <summary>
		/// All typed getters follow one pattern. SQL NULL sets isBlank and returns a sentinel, so
		/// callers must test isBlank rather than the value. An index outside the row is logged and
		/// rethrown with its stack, while type mismatches from the reader propagate unlogged.
		/// </summary>
		public override AlfaReference GetReferenceField(int iField, out bool isBlank)
		{
			try
			{
				if (reader.IsDBNull(iField))
				{
					isBlank = true;
					return AlfaReference.Empty;
				}
				isBlank = false;
				var str = reader.GetString(iField);
				var r = new AlfaReference(str);
				return r;
			}
			catch (IndexOutOfRangeException ex)
			{
				LogHelper.WriteError(LogSubjects.Query, $"GetReferenceField IndexOutOfRangeException: {ex.Message}", ex);
				throw;
			}
		}

		public override string GetStringField(int iField, out bool isBlank)
		{
			try
			{
				if (reader.IsDBNull(iField))
				{
					isBlank = true;
					return "";
				};
				isBlank = false;
				// When DBCleanInvalidChars is set on the alias, non-empty text is passed through
				// CleanInvalidXmlChars before being returned.
				if (db.Alias != null && db.Alias.DBCleanInvalidChars)
				{
					var str = reader.GetString(iField);
					if (!string.IsNullOrEmpty(str))
						str = str.CleanInvalidXmlChars();
					return str;
				}
				else
				{
					return reader.GetString(iField);
				}
			}
			catch (IndexOutOfRangeException ex)
			{
				LogHelper.WriteError(LogSubjects.Query, $"GetStringField IndexOutOfRangeException: {ex.Message}", ex);
				throw;
			}
		}
		/// <summary>
		/// Not an override: it casts the reader to SqlDataReader and returns the uniqueidentifier
		/// in its default 36-character hyphenated form.
		/// </summary>
		public string GetGuidField(int iField, out bool isBlank)
		{
			try
			{
				if (reader.IsDBNull(iField))
				{
					isBlank = true;
					return "";
				};
				isBlank = false;
				if (db.Alias != null && db.Alias.DBCleanInvalidChars)
				{
					var str = ((SqlDataReader)reader).GetGuid(iField).ToString(); ;
					if (!string.IsNullOrEmpty(str))
						str = str.CleanInvalidXmlChars();
					return str;
				}
				else
				{
					return ((SqlDataReader)reader).GetGuid(iField).ToString();
				}
			}
			catch (IndexOutOfRangeException ex)
			{
				LogHelper.WriteError(LogSubjects.Query, $"GetStringField GetGuidField: {ex.Message}", ex);
				throw;
			}
		}

		public override string GetTextField(int iField, out bool isBlank)
		{
			// Text columns are read exactly like string columns.
			return GetStringField(iField, out isBlank);
		}

		public override void GetTextField(int iField, out bool isBlank, ref string aStr)
		{
			aStr = GetStringField(iField, out isBlank);
		}

		public override int GetIntField(int iField, out bool isBlank)
		{
			try
			{
				if (reader.IsDBNull(iField))
				{
					isBlank = true;
					// Int32.MinValue marks NULL. GetInt32 needs an int column and does not convert
					// from other integer types.
					return Int32.MinValue;
				}
				isBlank = false;
				return reader.GetInt32(iField);
			}
			catch (IndexOutOfRangeException ex)
			{
				LogHelper.WriteError(LogSubjects.Query, $"GetStringField GetIntField: {ex.Message}", ex);
				throw;
			}
		}//GetIntField

		public override long GetInt64Field(int iField, out bool isBlank)
		{
			try
			{
				if (reader.IsDBNull(iField))
				{
					isBlank = true;
					return Int64.MinValue;
				}
				isBlank = false;
				return reader.GetInt64(iField);
			}
			catch (IndexOutOfRangeException ex)
			{
				LogHelper.WriteError(LogSubjects.Query, $"GetStringField GetInt64Field: {ex.Message}", ex);
				throw;
			}
		}


		/// <summary>
		/// Same as GetInt64Field; both read through GetInt64.
		/// </summary>
		public override long GetLongField(int iField, out bool isBlank)
		{
			try
			{
				if (reader.IsDBNull(iField))
				{
					isBlank = true;
					return Int64.MinValue;
				}
				isBlank = false;
				return reader.GetInt64(iField);
			}
			catch (IndexOutOfRangeException ex)
			{
				LogHelper.WriteError(LogSubjects.Query, $"GetStringField GetLongField: {ex.Message}", ex);
				throw;
			}
		}


		public override DateTime GetDateTimeField(int iField, out bool isBlank)
		{
			try
			{
				if (reader.IsDBNull(iField))
				{
					isBlank = true;
					return DateTime.MinValue;
				}
				isBlank = false;
				return reader.GetDateTime(iField);
			}
			catch (IndexOutOfRangeException ex)
			{
				LogHelper.WriteError(LogSubjects.Query, $"GetStringField GetDateTimeField: {ex.Message}", ex);
				throw;
			}
		}

		public override float GetSingleField(int iField, out bool isBlank)
		{
			try
			{
				if(reader.IsDBNull(iField))
				{
					isBlank = true;
					return Single.MinValue;
				}
				isBlank = false;
				// GetFloat reads a SQL real column.
				return reader.GetFloat(iField);
			}
			catch (IndexOutOfRangeException ex)
			{
				LogHelper.WriteError(LogSubjects.Query, $"GetStringField GetSingleField: {ex.Message}", ex);
				throw;
			}
		}

		public override float GetFloatField (int iField, out bool isBlank)
		{
			try
			{
				if(reader.IsDBNull(iField))
				{
					isBlank = true;
					return Single.MinValue;
				}
				isBlank = false;
				// A SQL float is read as double and narrowed to float, keeping about seven
				// significant digits; for example 0.1234567891 becomes about 0.1234568.
				return Convert.ToSingle(reader.GetDouble(iField));
			}
			catch (IndexOutOfRangeException ex)
			{
				LogHelper.WriteError(LogSubjects.Query, $"GetStringField GetFloatField: {ex.Message}", ex);
				throw;
			}
		}

		public override double GetDoubleField (int iField, out bool isBlank)
		{
			try
			{
				if(reader.IsDBNull(iField))
				{
					isBlank = true;
					return Double.MinValue;
				}
				isBlank = false;
				// Only double and decimal columns are accepted. Decimal is converted to double and
				// may lose digits beyond about 15; any other type throws errMessage.
				Type t = reader.GetFieldType(iField);
				switch (Type.GetTypeCode(t))
				{
				case TypeCode.Double:
					return reader.GetDouble(iField);
				case TypeCode.Decimal:
					return Convert.ToDouble(reader.GetDecimal(iField));
				}

				throw new Exception(errMessage);
			}
			catch (IndexOutOfRangeException ex)
			{
				LogHelper.WriteError(LogSubjects.Query, $"GetStringField GetDoubleField: {ex.Message}", ex);
				throw;
			}
		}

		public override bool GetBoolField(int iField, out bool isBlank)
		{
			try
			{
				if (reader.IsDBNull(iField))
				{
					isBlank = true;
					return false;
				}
				isBlank = false;
				return reader.GetBoolean(iField);
			}
			catch (IndexOutOfRangeException ex)
			{
				LogHelper.WriteError(LogSubjects.Query, $"GetStringField GetBoolField: {ex.Message}", ex);
				throw;
			}
		}

		public override byte GetByteField(int iField, out bool isBlank)
		{
			try
			{
				if (reader.IsDBNull(iField))
				{
					isBlank = true;
					return 0;
				}
				isBlank = false;
				var b = new byte[1];
				// A tinyint column is read directly. Otherwise the first byte of a binary value is
				// returned: bytes 10, 20 give 10, and an empty value leaves 0.
				if (reader.GetFieldType(iField) == typeof(byte))
					b[0] = reader.GetByte(iField);
				else
					reader.GetBytes(iField, 0, b, 0, 1);
				return b[0];
			}
			catch (IndexOutOfRangeException ex)
			{
				LogHelper.WriteError(LogSubjects.Query, $"GetStringField GetByteField: {ex.Message}", ex);
				throw;
			}
		}

		public override byte[] GetBytesField (int iField, out bool isBlank)
		{
			try
			{
				if (reader.IsDBNull(iField))
				{
					isBlank = true;
					return null;
				}
				isBlank = false;
				// The array length comes from GetFieldSize; if the stored value is shorter, the
				// bytes after it stay zero.
				var buffer = new byte [GetFieldSize (iField)];
				reader.GetBytes (iField, 0, buffer, 0, buffer.Length);
				return buffer;
			}
			catch (IndexOutOfRangeException ex)
			{
				LogHelper.WriteError(LogSubjects.Query, $"GetStringField GetBytesField: {ex.Message}", ex);
				throw;
			}
		}

		public override int GetBinaryFieldPart(int iField, out bool isBlank, long anOffset, byte[] aBuffer, int aStartIndex, int aCount)
		{
			try
			{
				// Unlike the other getters, any exception from the base read is logged here before
				// being rethrown.
				return base.GetBinaryFieldPart(iField, out isBlank, anOffset, aBuffer, aStartIndex, aCount);
			}
			catch (Exception ex)
			{
				LogHelper.WriteError(LogSubjects.Query, $"GetBinaryFieldPart: {ex.Message}", ex);
				throw;
			}
		}

		public override int GetBlobField (int iField, AlfaBuffer aBuffer, out bool isBlank)
		{
			try
			{
				var sqlRdr = (reader as SqlDataReader);

				if (reader.IsDBNull(iField))
				{
					isBlank = true;
					return 0;
				}
				isBlank = false;
				// For a SqlDataReader the value is streamed into the buffer, which is then rewound
				// so the caller reads from the start. The returned length is converted to int,
				// which throws above int.MaxValue bytes.
				if (sqlRdr != null)
				{
					//budu cist pres proud
					using (var fs = sqlRdr.GetStream(iField))
					{
						fs.CopyTo(aBuffer);
						aBuffer.Seek(0, SeekOrigin.Begin);
					}
					return Convert.ToInt32(aBuffer.Length);
				}
				
				//jedeme jako drive klasikou
				int offset = 0;
				// Fallback for other readers: chunks are read as long as each one fills
				// blobBuffer, and a short or zero read ends the loop. A value of 2.5 chunks reads
				// full, full, half; exactly 2 chunks reads full, full, then 0 bytes.
				int currBytes = BlobReadChunk;
				while (currBytes == BlobReadChunk)
				{
					currBytes = (int)reader.GetBytes (iField, offset, blobBuffer, 0, BlobReadChunk);
					aBuffer.Put (blobBuffer, currBytes);
					offset += currBytes;
				}
				aBuffer.Reset ();
				return offset;
			}
			catch (IndexOutOfRangeException ex)
			{
				LogHelper.WriteError(LogSubjects.Query, $"GetStringField GetBlobField: {ex.Message}", ex);
				throw;
			}

		}

		public override int GetBlobField(int iField, Stream aStream, out bool isBlank)
		{
			try
			{
				var sqlRdr = (reader as SqlDataReader);
				
				if (reader.IsDBNull(iField))
				{
					isBlank = true;
					return 0;
				}

				// The stream must support Seek and Length here. The returned count is the stream's
				// whole length, so bytes already in aStream before the call are counted too, and
				// the position is left at 0.
				if (sqlRdr != null)
				{
					//budu cist pres proud
					using (var fs = sqlRdr.GetStream(iField))
					{
						fs.CopyTo(aStream);
						aStream.Seek(0, SeekOrigin.Begin);
					}
					isBlank = false;
					return Convert.ToInt32(aStream.Length);
				}
				else
				{
				    //OK, jedeme klasikou
					isBlank = false;
					// The chunked path writes at the stream's current position, does not rewind
					// it, and returns only the bytes copied by this call.
					int totalBytes = 0;
					int startIndex = 0;
					int offset = 0;
					int currBytes = BlobReadChunk;
					while (currBytes == BlobReadChunk)
					{
						currBytes = (int)reader.GetBytes(iField, offset, blobBuffer, startIndex, BlobReadChunk);
						totalBytes += currBytes;
						offset += currBytes;

						aStream.Write(blobBuffer, 0, currBytes);
					}
					return totalBytes;
				}

				
			}
			catch (IndexOutOfRangeException ex)
			{
				LogHelper.WriteError(LogSubjects.Query, $"GetStringField GetBlobField: {ex.Message}", ex);
				throw;
			}

		}

		public override int GetBlobSize(int iField)
		{
			try
			{
				if (reader.IsDBNull(iField))
					return 0;
				// Counts the bytes by reading the whole value chunk by chunk. Under
				// SequentialAccess this consumes the column, so its data cannot be read again for
				// this row.
				int totalBytes = 0;
				int startIndex = 0;
				int offset = 0;
				int currBytes = BlobReadChunk;
				while (currBytes == BlobReadChunk)
				{
					currBytes = (int)reader.GetBytes (iField, offset, blobBuffer, startIndex, BlobReadChunk);
					totalBytes += currBytes;
					offset += currBytes;
				}

				return totalBytes;
			}
			catch (IndexOutOfRangeException ex)
			{
				LogHelper.WriteError(LogSubjects.Query, $"GetStringField GetBlobSize: {ex.Message}", ex);
				throw;
			}

		}

		public override bool IsFieldBlank (int iField)
		{
			// Always false; NULL is reported only through the isBlank out parameters of the
			// getters.
			return false;
		}

		public override AlfaValArray GetAllValues ()
		{
			var values = new AlfaValArray (GetFieldsCount ());
			GetAllValues (values);
			return values;
		}

		public override void GetAllValues (AlfaValArray values)
		{
			// Columns are visited in ascending order, which suits the sequential reader, and a
			// blank column still adds an unset value object.
			values.Clear();

			int fieldsCount = GetFieldsCount ();
			Type type;
			for (int i = 0; i < fieldsCount; i++)
			{
				type = GetFieldType (i);
				switch (Type.GetTypeCode (type))
				{
					case TypeCode.String:
					{
						bool isBlank;
						string value = GetStringField (i, out isBlank);
						AlfaStrValue v = new AlfaStrValue ();
						if (!isBlank)
							v.Set(value);
						values.Add (v);
						break;
					}
					case TypeCode.Int32:
					{
						bool isBlank;
						int value = GetIntField (i, out isBlank);
						AlfaIntValue v = new AlfaIntValue ();
						if (!isBlank)
							v.Set(value);
						values.Add (v);
						break;
					}
					case TypeCode.Double:
					case TypeCode.Decimal:
					{
						bool isBlank;
						double value = GetDoubleField (i, out isBlank);
						AlfaRealValue v = new AlfaRealValue ();
						if (!isBlank)
							v.Set(value);
						values.Add (v);
						break;
					}
					case TypeCode.DateTime:
					{
						bool isBlank;
						DateTime value = GetDateTimeField (i, out isBlank);
						AlfaDateTimeValue v = new AlfaDateTimeValue ();
						if (!isBlank)
							v.Set(value);
						values.Add (v);
						break;
					}
					case TypeCode.Boolean:
					{
						bool isBlank;
						bool value = GetBoolField (i, out isBlank);
						AlfaBoolValue v = new AlfaBoolValue ();
						if (!isBlank)
							v.Set(value);
						values.Add (v);
						break;
					}
					default:
					{
						// Byte arrays go through a temporary AlfaBuffer that is disposed after the
						// value is built; single and Int64 columns widen into real and int values.
						// Any other type, such as Guid or Int16, adds nothing, so later entries
						// shift and values can hold fewer items than there are columns.
						if (type == Type.GetType ("System.Byte[]"))
						{
							bool isBlank;
							using (AlfaBuffer buf = new AlfaBuffer ())
							{
								GetBlobField (i, buf, out isBlank);
								AlfaBufferValue v;
								if (isBlank)
									v = new AlfaBufferValue ();
								else
									v = new AlfaBufferValue (buf);
								values.Add (v);
							}
						}
						else if (type == Type.GetType ("System.Single"))
						{
							bool isBlank;
							double value = GetSingleField (i, out isBlank);
							AlfaRealValue v = new AlfaRealValue ();
							if (!isBlank)
								v.Set(value);
							values.Add (v);
						}
						else if (type == Type.GetType ("System.Int64"))
						{
							bool isBlank;
							long value = GetInt64Field (i, out isBlank);
							AlfaIntValue v = new AlfaIntValue ();
							if (!isBlank)
								v.Set(value);
							values.Add (v);
						}
						break;
					}//TypeCode.Default:
				}//switch Type

			}//for fieldsCount
		}
	}
}
