/*
 * Reads SQL Server result sets for the Alfa database layer. The constructor takes the database's
 * connection, opens it if it is closed and sets the session date format. Each open or execute
 * method builds a command through db, runs it with sequential access and keeps the command, reader
 * and a column schema in inherited fields. Typed getters then read the current row's columns by
 * index, report SQL NULL through an isBlank flag plus a sentinel return value, and log and rethrow
 * index errors. GetAllValues dispatches on each column's CLR type to those getters to build a row
 * of value objects. The command and reader are shared instance state, so each reader holds one
 * active query, and Close releases it under LockObject.
 */
using System;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Text;
using System.Threading;
using QuanoLix;
using AlfaCore;
using Microsoft.Data.SqlClient;

namespace BelteNix
{
	/// <summary>
	/// SQL Server reader; it relies on the connection being a SqlConnection and on the reader being
	/// a SqlDataReader for GUID reads and streamed BLOB reads.
	/// </summary>
	public class AlfaDbMsSqlReader : AlfaDbReader
	{
		/// <summary>
		/// Taken from db at construction and used for opening the connection and running the init
		/// command; the BLOB copies read db.OperationCanellationToken directly instead.
		/// </summary>
		private readonly CancellationToken _cancelToken;

		/// <summary>
		///     Создание читателя в БД
		/// </summary>		
		public AlfaDbMsSqlReader(AlfaDatabase aDb)
            : base(aDb)
		{
		    db = aDb;
            conn = db.Connection;
            // The connection must be a SqlConnection; any other provider's connection makes this
            // cast throw InvalidCastException before the state check.
            var sqlConn = (SqlConnection) conn;
            _cancelToken = db.OperationCanellationToken;

			// Shared scratch buffer of BlobReadChunk bytes, reused by every chunked BLOB loop
			// below.
			blobBuffer = new byte[BlobReadChunk];
			// ConnectionState is a flags enum, so the combined Open|Connecting value needs its own
			// case; a null connection gives a null state, which matches no case.
			switch (conn?.State)
			{
				case ConnectionState.Open:
				case ConnectionState.Open | ConnectionState.Connecting:

					break;
				case ConnectionState.Executing:
				case ConnectionState.Fetching:

					// Executing or Fetching means another command still holds this connection.
					throw new AlfaDBException("Cannot use connection, this connection is already in use");
				case ConnectionState.Closed:
					try
					{
						// Blocks until the open completes; a failed or cancelled open surfaces as
						// an exception that the catch below logs.
						sqlConn.OpenAsync(_cancelToken).Wait();
						using (var cmdInit = sqlConn.CreateCommand())
						{

							// Makes this session read ambiguous date strings in day-month-year
							// order.
							cmdInit.CommandText = "SET DATEFORMAT dmy";
							LogHelper.WriteDebug(LogSubjects.Query,
								$"Create Command Object Thread {System.Threading.Thread.CurrentThread.ManagedThreadId}, DB ID : {db.AlfaDatabaseId}, Using Connection with ID {((SqlConnection)conn).ClientConnectionId}\n{"SET DATEFORMAT dmy"}");

							// Runs the init command only if the open actually succeeded.
							if (sqlConn.State == ConnectionState.Open)
							{
								cmdInit.ExecuteNonQueryAsync(_cancelToken).Wait();
							}
						}
					}
					catch (Exception e)
					{
						// Failures here are logged and swallowed, so construction finishes and
						// later calls meet the connection in whatever state it was left.
						LogHelper.WriteError(LogSubjects.Query,
							"A ConnectionState.Closed - after waiting ", e);
					}

					break;
				case ConnectionState.Connecting:
				case ConnectionState.Broken:
					// A connection that is only Connecting, or Broken, is rejected outright.
					throw new AlfaDBException($"Cannot use connection, it is in wrong state {conn.State}");
			}
		}

		public override void Open(string aTableName)
		{
			StartReadTransaction();
			// The table name is concatenated into the SQL text as given, so it must already be a
			// valid table expression.
			var commandText = "SELECT * FROM " + aTableName;
			cmd = db.CreateCommandObject(commandText);
			// With SequentialAccess, columns of a row must be read in ascending index order, and a
			// column already read cannot be read again.
			reader = db.ExecuteReader(cmd, CommandBehavior.SequentialAccess);
			ReadTableSchema();
		}

		public override void Close()
		{
			
			// Logs the connection ID before anything is released.
			LogHelper.WriteInfo(LogSubjects.Query, "Reader.Close() for Connection " + db.GetConnectionID(conn));
			var log = new StringBuilder();
			try
			{
				lock (LockObject)
				{
					// Cancelling before closing lets Close skip reading the rows still pending on
					// the server.
					cmd?.Cancel();
					reader?.Close();

					cmd?.Dispose();
				}
			}
			catch (Exception ex)
			{
				// Cleanup failures are only logged at debug level and never rethrown, so Close
				// does not throw from these steps.
				LogHelper.WriteDebug(LogSubjects.Query, "DbReader.Close internal exception: " + ex.Message, ex);
			}
			finally
			{
				if (!string.IsNullOrWhiteSpace(log.ToString())) LogHelper.WriteInfo(LogSubjects.Query, log.ToString());
			}
		}

		public override void OpenAuditOrderBy(string aTableName)
		{
			StartReadTransaction();
			// Orders rows by REFSTR, and within each REFSTR newest first by AUDIT_TIME1 and then
			// AUDIT_TIME2.
			var commandText = "SELECT * FROM " + aTableName + " ORDER BY REFSTR, AUDIT_TIME1 DESC, AUDIT_TIME2 DESC ";
			cmd = db.CreateCommandObject(commandText);
			reader = db.ExecuteReader(cmd, CommandBehavior.SequentialAccess);
			ReadTableSchema();
		}

		/// <summary>
		/// Intentionally empty for this driver, so every StartReadTransaction call in this class
		/// does nothing.
		/// </summary>
		protected override void StartReadTransaction()
		{
			//Уже убрали
		}

		/// <summary>
		///     Получение следующей строки выборки
		/// </summary>
		/// <returns>Получена ли следующая строка</returns>
		public override bool NextRecord()
		{
			return base.NextRecord();
		}

		/// <summary>
		///     Выполнение произвольного SQL-выражения SELECT
		/// </summary>
		/// <param name="selectSql"></param>
		public override void Execute(string selectSql)
		{
			StartReadTransaction();
			// db rewrites the text into this driver's SQL dialect before the command is built.
			selectSql = db.GetDriverSpecificSql(selectSql);
			cmd = db.CreateCommandObject(selectSql);
			reader = db.ExecuteReader(cmd, CommandBehavior.SequentialAccess);
			// The schema comes straight from the reader; unlike the stored-procedure path there is
			// no null check here.
			schemaTbl = new AlfaTableSchema(reader.GetSchemaTable());
		}

		public override void ExecuteSelectStoredProcedure(string aStoredProcedure, NativeSqlParamArray aParams)
		{
			cmd = db.CreateCommandObject(aStoredProcedure);
			cmd.CommandType = CommandType.StoredProcedure;

			// Each parameter is sent as an input string, whatever type the procedure declares, and
			// the server converts it.
			for (int i = 0; i < aParams.Count; i++)
			{
				var param = db.CreateParameterObject();
				param.ParameterName = aParams[i].Name;

				// Null or empty values become SQL NULL.
				if (string.IsNullOrEmpty(aParams[i].Value))
				{
					param.Value = DBNull.Value;
				}
				else
				{
					string str = aParams[i].Value;
					// Strips one level of literal quoting: N'abc' and 'abc' both become abc, while
					// abc is left unchanged.
					if (str.StartsWith("N'"))
					{
						str = str.Remove(0, 2);
						if (str.EndsWith("'"))
						{
							// The string ends with a quote, so the last quote is the trailing one,
							// and only it is removed.
							str = str.Remove(str.LastIndexOf("'", StringComparison.Ordinal), 1);
						}
					}
					else if (str.StartsWith("'"))
					{
						str = str.Remove(0, 1);
						if (str.EndsWith("'"))
						{
							str = str.Remove(str.LastIndexOf("'", StringComparison.Ordinal), 1);
						}
					}

					param.Value = str;
				}

				param.DbType = DbType.String;
				param.Direction = ParameterDirection.Input;
				cmd.Parameters.Add(param);
			}

			reader = db.ExecuteReader(cmd, CommandBehavior.SequentialAccess);
			var st = reader.GetSchemaTable();
			// A procedure that returns no result set yields a null schema table, which is reported
			// with a translated message.
			if (st == null)
				throw new Exception(string.Format(Tr.Translate("Error in stored procedure: {0}. Stored procedure does not return data set."), aStoredProcedure));

			schemaTbl = new AlfaTableSchema(st);
		}

		public override void Run_SelectWithDataTableInput(string selectText, string tmpTableParamName, string typeName, DataTable tmpTable)
		{
			cmd = db.CreateCommandObject(selectText);
			cmd.CommandType = CommandType.Text;
			// Sends tmpTable as a table-valued parameter; typeName must name a user-defined table
			// type on the server whose columns match the DataTable.
			var tableShareParameter = new SqlParameter(tmpTableParamName, SqlDbType.Structured)
				{Direction = ParameterDirection.Input, TypeName = typeName, Value = tmpTable, Size = int.MaxValue};
			cmd.Parameters.Add(tableShareParameter);
			reader = db.ExecuteReader(cmd, CommandBehavior.SequentialAccess);
			var tbl = reader.GetSchemaTable();
			if (tbl == null)
				throw new Exception(string.Format(Tr.Translate("Error in query: {0}. Query does not return data set."), selectText));

			schemaTbl = new AlfaTableSchema(tbl);
		}

		public override void ExecuteWithLimit(string selectSql, int resMaxCount)
		{
			StartReadTransaction();
			selectSql = db.GetDriverSpecificSql(selectSql);
			// db wraps the statement so that at most resMaxCount rows come back.
			string sql = db.GetSqlWithLimit(selectSql, resMaxCount);
			cmd = db.CreateCommandObject(sql);
			reader = db.ExecuteReader(cmd, CommandBehavior.SequentialAccess);
			schemaTbl = new AlfaTableSchema(reader.GetSchemaTable());
		}

		/// <summary>
		///     Взять значение поля типа "ссылка"
		///     По всему протяжению кода, значения этого типа сравниваются по строкам, т.е.
		///     все через вызовы UTIL.StrCmp. В 4-ку было так.
		///     Для совместимости все осталось так же
		///     Однако это ведет к некой мешанине с идентификаторами, поэтому лучше
		///     сразу конвертировать в хакс
		/// </summary>
		/// <param name="iField">индекс поля</param>
		/// <param name="isBlank"> пустое ли поле</param>
		/// <returns>значение</returns>
		public override AlfaReference GetReferenceField(int iField, out bool isBlank)
		{
			try{
				// IsDBNull is checked first because the typed getters throw on SQL NULL.
				if (reader.IsDBNull(iField))
				{
					isBlank = true;
					return AlfaReference.Empty;
				}

				isBlank = false;
				return new AlfaReference(reader.GetString(iField));
			}catch (IndexOutOfRangeException e)
			{
				LogHelper.WriteError(LogSubjects.Query, "GetReferenceField IndexOutOfRangeException: " + e.Message, e);
				throw;
			}
		}

		/// <summary>
		///     Взять значение строкового поля
		/// </summary>
		/// <param name="iField">индекс поля</param>
		/// <param name="isBlank">пустое ли поле</param>
		/// <returns>значение</returns>
		public override string GetStringField(int iField, out bool isBlank)
		{
			try{
				if (reader.IsDBNull(iField))
				{
					isBlank = true;
					return "";
				}

				isBlank = false;
				// Cleaning of invalid XML characters applies only when the alias exists and
				// enables it.
				if (db.Alias != null && db.Alias.DBCleanInvalidChars)
				{
					var str = reader.GetString(iField);
					if (!string.IsNullOrEmpty(str)) str = str.CleanInvalidXmlChars();
					return str;
				}

				return reader.GetString(iField);
			}catch (IndexOutOfRangeException e)
			{
				LogHelper.WriteError(LogSubjects.Query, "GetStringField IndexOutOfRangeException: " + e.Message, e);
				throw;
			}
		}
		public string GetGuidField(int iField, out bool isBlank)
		{
			try{
				if (reader.IsDBNull(iField))
				{
					isBlank = true;
					return "";
				}

				isBlank = false;
				if (db.Alias != null && db.Alias.DBCleanInvalidChars)
				{
					// Needs a uniqueidentifier column; the cast also requires the reader to be a
					// SqlDataReader.
					var str = ((SqlDataReader)reader).GetGuid(iField).ToString();
					if (!string.IsNullOrEmpty(str)) str = str.CleanInvalidXmlChars();
					return str;
				}

				return ((SqlDataReader)reader).GetGuid(iField).ToString();
			}
			catch (IndexOutOfRangeException e)
			{
				LogHelper.WriteError(LogSubjects.Query, "GetStringField GetGuidField: " + e.Message, e);
				throw;
			}
		}

		/// <summary>
		///     Взять значение текстового поля
		/// </summary>
		/// <param name="iField">индекс поля</param>
		/// <param name="isBlank">пустое ли поле</param>
		/// <returns>значение</returns>
		public override string GetTextField(int iField, out bool isBlank)
		{
			// Text columns are read exactly like string columns.
			return GetStringField(iField, out isBlank);
		}

		public override void GetTextField(int iField, out bool isBlank, ref string aStr)
		{
			aStr = GetStringField(iField, out isBlank);
		}

		/// <summary>
		///     Взять значение целочисленного поля
		/// </summary>
		/// <param name="iField">индекс поля</param>
		/// <param name="isBlank">пустое ли поле</param>
		/// <returns>значение</returns>
		public override int GetIntField(int iField, out bool isBlank)
		{
			try
			{
				if (reader.IsDBNull(iField))
				{
					isBlank = true;
					// Int32.MinValue only marks NULL; callers must test isBlank, since a stored
					// Int32.MinValue looks the same.
					return Int32.MinValue;
				}
				isBlank = false;
				return reader.GetInt32(iField);
			}catch (IndexOutOfRangeException e)
			{
				LogHelper.WriteError(LogSubjects.Query, "GetStringField GetIntField: " + e.Message, e);
				throw;
			}
		}

		public override long GetInt64Field(int iField, out bool isBlank)
		{
			try{
				if (reader.IsDBNull(iField))
				{
					isBlank = true;
					return Int64.MinValue;
				}

				isBlank = false;
				// Needs a bigint column; GetInt64Field and GetLongField behave identically.
				return reader.GetInt64(iField);
			}
			catch (IndexOutOfRangeException e)
			{
				LogHelper.WriteError(LogSubjects.Query, "GetStringField GetInt64Field: " + e.Message, e);
				throw;
			}
		}

		/// <summary>
		///     Взять значение целочисленного поля
		/// </summary>
		/// <param name="iField">индекс поля</param>
		/// <param name="isBlank">пустое ли поле</param>
		/// <returns>значение</returns>
		public override long GetLongField(int iField, out bool isBlank)
		{
			try{
				if (reader.IsDBNull(iField))
				{
					isBlank = true;
					return Int64.MinValue;
				}

				isBlank = false;
				return reader.GetInt64(iField);
			}catch (IndexOutOfRangeException e)
			{
				LogHelper.WriteError(LogSubjects.Query, "GetStringField GetLongField: " + e.Message, e);
				throw;
			}
		}

		/// <summary>
		///     Взять значение поля типа DateTime
		/// </summary>
		/// <param name="iField">индекс поля</param>
		/// <param name="isBlank">пустое ли поле</param>
		/// <returns>значение</returns>
		public override DateTime GetDateTimeField(int iField, out bool isBlank)
		{
			try{
				if (reader.IsDBNull(iField))
				{
					isBlank = true;
					return DateTime.MinValue;
				}

				isBlank = false;
				return reader.GetDateTime(iField);
			}catch (IndexOutOfRangeException e)
			{
				LogHelper.WriteError(LogSubjects.Query, "GetStringField GetDateTimeField: " + e.Message, e);
				throw;
			}
		}

		/// <summary>
		///     Взять значение поля типа Single
		/// </summary>
		/// <param name="iField">индекс поля</param>
		/// <param name="isBlank">пустое ли поле</param>
		/// <returns>значение</returns>
		public override float GetSingleField(int iField, out bool isBlank)
		{
			try{
				if (reader.IsDBNull(iField))
				{
					isBlank = true;
					return Single.MinValue;
				}

				isBlank = false;
				// GetFloat needs a real (single-precision) column.
				return reader.GetFloat(iField);
			}catch (IndexOutOfRangeException e)
			{
				LogHelper.WriteError(LogSubjects.Query, "GetStringField GetSingleField: " + e.Message, e);
				throw;
			}
		}

		public override float GetFloatField(int iField, out bool isBlank)
		{
			try{
				if (reader.IsDBNull(iField))
				{
					isBlank = true;
					return Single.MinValue;
				}

				isBlank = false;
				// Reads a double-precision column and narrows it, so digits beyond single
				// precision are lost, for example 0.1 becomes the nearest float.
				return Convert.ToSingle(reader.GetDouble(iField));
			}catch (IndexOutOfRangeException e)
			{
				LogHelper.WriteError(LogSubjects.Query, "GetStringField GetFloatField: " + e.Message, e);
				throw;
			}
		}

		/// <summary>
		///     Взять значение поля типа Double
		/// </summary>
		/// <param name="iField">индекс поля</param>
		/// <param name="isBlank">пустое ли поле</param>
		/// <returns>значение</returns>
		public override double GetDoubleField(int iField, out bool isBlank)
		{
			try{
				if (reader.IsDBNull(iField))
				{

					isBlank = true;
					return Double.MinValue;
				}

				isBlank = false;
				// Only double and decimal columns are accepted here.
				switch (Type.GetTypeCode(reader.GetFieldType(iField)))
				{
					case TypeCode.Double:
						return reader.GetDouble(iField);
					case TypeCode.Decimal:
						// Decimal values are converted to the nearest double, so decimals with
						// more significant digits than a double holds are rounded.
						return Convert.ToDouble(reader.GetDecimal(iField));
				}
			}catch (IndexOutOfRangeException e)
			{
				LogHelper.WriteError(LogSubjects.Query, "GetStringField GetDoubleField: " + e.Message, e);
				throw;
			}
			// Columns of any other type fall out of the switch and end here.
			throw new AlfaMsSqlDatabaseException(errMessage);
		}

		/// <summary>
		///     Взять значение поля типа Boolean
		/// </summary>
		/// <param name="iField">индекс поля</param>
		/// <param name="isBlank">пустое ли поле</param>
		/// <returns>значение</returns>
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
				// Needs a bit column.
				return reader.GetBoolean(iField);
			}catch (IndexOutOfRangeException e)
			{
				LogHelper.WriteError(LogSubjects.Query, "GetStringField GetBoolField: " + e.Message, e);
				throw;
			}
		}

		/// <summary>
		///     Взять значение байтового поля
		/// </summary>
		/// <param name="iField">индекс поля</param>
		/// <param name="isBlank">пустое ли поле</param>
		/// <returns>значение</returns>
		public override byte GetByteField(int iField, out bool isBlank)
		{
			try{
				if (reader.IsDBNull(iField))
				{
					isBlank = true;
					return 0;
				}

				isBlank = false;
				// Single-element buffer so that both branches can fill the same slot.
				var b = new[]{Byte.MinValue};
				// A tinyint column gives its value; of a binary column only the first byte is returned.
				if (reader.GetFieldType(iField) == typeof(byte))
					b[0] = reader.GetByte(iField);
				else
					reader.GetBytes(iField, 0, b, 0, 1);
				return b[0];
			}catch (IndexOutOfRangeException e)
			{
				LogHelper.WriteError(LogSubjects.Query, "GetStringField GetByteField: " + e.Message, e);
				throw;
			}
		}

		/// <summary>
		///     Взять значение массива байтов
		/// </summary>
		/// <param name="iField">индекс поля</param>
		/// <param name="isBlank">пустое ли поле</param>
		/// <returns>значение</returns>
		public override byte[] GetBytesField(int iField, out bool isBlank)
		{
			try{
				if (reader.IsDBNull(iField))
				{
					isBlank = true;
					return null;
				}

				isBlank = false;
				// The array length comes from GetFieldSize, and at most that many bytes are
				// copied.
				var b = new byte[GetFieldSize(iField)];
				reader.GetBytes(iField, 0, b, 0, b.Length);
				return b;
			}catch (IndexOutOfRangeException e)
			{
				LogHelper.WriteError(LogSubjects.Query, "GetStringField GetBytesField: " + e.Message, e);
				throw;
			}
		}

		public override int GetBinaryFieldPart(int iField, out bool isBlank, long anOffset, byte[] aBuffer,
			int aStartIndex, int aCount)
		{
			try{
				// Unlike the other getters, any exception type is logged here before it is
				// rethrown.
				return base.GetBinaryFieldPart(iField, out isBlank, anOffset, aBuffer, aStartIndex, aCount);
			}
			catch (Exception e)
			{
				LogHelper.WriteError(LogSubjects.Query, "GetBinaryFieldPart: " + e.Message, e);
				throw;
			}
		}

		/// <summary>
		///     Взять значение BLOB поля
		/// </summary>
		/// <param name="iField">индекс поля</param>
		/// <param name="aBuffer">буфер назначения</param>
		/// <param name="isBlank">пустое ли поле</param>
		/// <returns>фактическое количество взятых байтов</returns>

		public override int GetBlobField(int iField, AlfaBuffer aBuffer, out bool isBlank)
		{
			try{
				// Null when the reader is not a SqlDataReader, which selects the chunked path
				// below.
				var sqlReader = reader as SqlDataReader;
				if (reader.IsDBNull(iField))
				{
					isBlank = true;
					return 0;
				}

				isBlank = false;
				if (sqlReader == null)
				{
					int pos = 0;
					int actuallyRead = BlobReadChunk;
					// A short read ends the loop: with a chunk size of N and a BLOB of 2.5N, reads
					// return N, N and 0.5N, and pos ends at 2.5N; an exact multiple of N ends with
					// a final read of 0.
					while (actuallyRead == BlobReadChunk)
					{
						actuallyRead = (int)reader.GetBytes(iField, pos, blobBuffer, 0, BlobReadChunk);
						aBuffer.Put(blobBuffer, actuallyRead);
						pos += actuallyRead;
						}
					aBuffer.Reset();
					return pos;
				}

				// Streams the column instead of buffering it whole; under sequential access this
				// consumes the column.
				using var blob = sqlReader.GetStream(iField);
				blob.CopyToAsync(aBuffer, db.OperationCanellationToken).Wait();
				// Rewinds the buffer so the caller reads from its start.
				aBuffer.Seek(0, SeekOrigin.Begin);
				// The count is the buffer's total length, and Convert.ToInt32 throws
				// OverflowException above int.MaxValue bytes.
				return Convert.ToInt32(aBuffer.Length);
			}catch (IndexOutOfRangeException e)
			{
				LogHelper.WriteError(LogSubjects.Query, "GetStringField GetBlobField: " + e.Message, e);
				throw;
			}
		}

		public override int GetBlobField(int iField, Stream aStream, out bool isBlank)
		{
			try{
				var sqlReader = reader as SqlDataReader;
				if (reader.IsDBNull(iField))
				{
					isBlank = true;
					return 0;
				}

				if (sqlReader == null)
				{
					isBlank = false;
					int pos = 0;
					var sos = 0;
					var size = 0;
					var actuallyRead = BlobReadChunk;
					while (actuallyRead == BlobReadChunk)
					{
						// Chunks always land at the start of blobBuffer, and each is written out
						// before the next read overwrites it.
						actuallyRead = (int)reader.GetBytes(iField, pos, blobBuffer, sos, BlobReadChunk);
						size += actuallyRead;
						pos += actuallyRead;
						aStream.WriteAsync(blobBuffer, 0, actuallyRead, db.OperationCanellationToken).Wait();
					}

					// This path does not rewind aStream, unlike the streamed path below.
					return size;
				}

				using (var blob = sqlReader.GetStream(iField))
				{
					blob.CopyToAsync(aStream, db.OperationCanellationToken).Wait();
					// Seek requires aStream to be seekable, and the returned length counts the
					// whole stream, so it equals the bytes copied only when aStream starts empty.
					aStream.Seek(0, SeekOrigin.Begin);
				}

				isBlank = false;
				return Convert.ToInt32(aStream.Length);
			}
			catch (IndexOutOfRangeException e)
			{
				LogHelper.WriteError(LogSubjects.Query, "GetStringField GetBlobField: " + e.Message, e);
				throw;
			}
		}
		/// <summary>
		///     Взять размер BLOB-поля без фставки его содержимого в выборку результатов
		/// </summary>
		/// /// <param name="iField">индекс поля</param>
		/// <returns>размер BLOB-поля</returns>
		public override int GetBlobSize(int iField)
		{
			try{
				if (reader.IsDBNull(iField))
				{
					return 0;
				}

				int pos = 0, sos = 0;
				var actuallyRead = BlobReadChunk;
				// The size is found by reading the whole value through blobBuffer with the same
				// short-read rule as GetBlobField.
				while (actuallyRead == BlobReadChunk)
				{
					actuallyRead = (int)reader.GetBytes(iField, pos, blobBuffer, sos, BlobReadChunk);
					pos += actuallyRead;
				}

				return pos;
			}catch (IndexOutOfRangeException e)
			{
				LogHelper.WriteError(LogSubjects.Query, "GetStringField GetBlobSize: " + e.Message, e);
				throw;
			}
		}


		/// <summary>
		///     Проверка, является ли поле пустым (MSSql)
		/// </summary>
		/// <param name="iField">индекс поля</param>
		/// <returns>результат проверки</returns>
		/// <remarks>Всегда возвращает false для MSSql</remarks>
		public override bool IsFieldBlank(int iField)
		{
			// NULL is reported through the isBlank out parameters of the typed getters instead.
			return false;
		}
		/// <summary>
		///     Получение всех значений строки выборки
		/// </summary>
		/// <returns>Массив значений TorlafenValue (StrValue, IntValue, RealValue, BoolValue etc.)</returns>
		public override AlfaValArray GetAllValues()
		{
			// Preallocates for one value per field, then fills it through the overload below.
			var values = new AlfaValArray(GetFieldsCount());
			GetAllValues(values);
			return values;
		}
		public override void GetAllValues(AlfaValArray values)
		{
			// The passed array is cleared first, so it can be reused row after row.
			values.Clear();
			var fieldCount = GetFieldsCount();
			for (var iField = 0; iField < fieldCount; iField++)
			{
				var fieldType = GetFieldType(iField);
				bool isBlank;
				// NULL fields still add an unset value of their type, so handled types keep their
				// column positions.
				switch (Type.GetTypeCode(fieldType))
				{
					case TypeCode.String:
					{
						var str = GetStringField(iField, out isBlank);
						var value = new AlfaStrValue();
						if (!isBlank)
							value.Set(str);
						values.Add(value);
						break;
					}
					case TypeCode.Int32:
					{
						var v = GetIntField(iField, out isBlank);
						var value = new AlfaIntValue();
						if (!isBlank)
							value.Set(v);
						values.Add(value);
						break;
					}
					case TypeCode.Double:
					case TypeCode.Decimal:
					{
						var v = GetDoubleField(iField, out isBlank);
						var value = new AlfaRealValue();
						if (!isBlank)
							value.Set(v);
						values.Add(value);
						break;
					}
					case TypeCode.DateTime:
					{
						var v = GetDateTimeField(iField, out isBlank);
						var value = new AlfaDateTimeValue();
						if (!isBlank)
							value.Set(v);
						values.Add(value);
						break;
					}
					case TypeCode.Boolean:
					{
						var v = GetBoolField(iField, out isBlank);
						var value = new AlfaBoolValue();
						if (!isBlank)
							value.Set(v);
						values.Add(value);
						break;
					}
					default:
					{
						// Byte arrays, single, and 64-bit fields are matched by exact type; other
						// types add no entry, so values then holds fewer entries than there are
						// fields.
						if (fieldType == Type.GetType("System.Byte[]"))
						{
							// The buffer is disposed when this block ends, after the value has
							// been built from it.
							using var buf = new AlfaBuffer();
							GetBlobField(iField, buf, out isBlank);
							var value = isBlank ? new AlfaBufferValue() : new AlfaBufferValue(buf);
							values.Add(value);
						}
						else if (fieldType == Type.GetType("System.Single"))
						{
							var v = GetSingleField(iField, out isBlank);
							var value = new AlfaRealValue();
							if (!isBlank)
								value.Set(v);
							values.Add(value);
						}
						else if (fieldType == Type.GetType("System.Int64"))
						{
							var v = GetInt64Field(iField, out isBlank);
							var value = new AlfaIntValue();
							if (!isBlank)
								value.Set(v);
							values.Add(value);
						}

						break;
					}
				}
			}
		}
	}
}
