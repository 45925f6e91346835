/*
 * Buffers rows of column values in memory and writes them to one database table with parameterized
 * INSERT or UPDATE statements. Open reads the table's column schema through a schema-only query.
 * After that, AddRecord starts a row filled with DBNull, and the Put* methods (or PutValues, which
 * picks one by column type) set that row's columns by position. ApplyChanges then builds the
 * statement text from the schema, binds each buffered row to parameters named after the columns,
 * runs the statement once per row, sums the affected counts and empties the buffer. For updates,
 * primary-key columns (REFSTR by default) form the WHERE clause, and changedColumnIndexes can
 * narrow SET to the columns recorded for a reference.
 */
using System;
using System.Data;
using System.Collections;
using System.Data.Common;
using System.IO;
using System.Collections.Generic;
using QuanoLix;
using ObdaLix;

namespace AlfaCore
{
	public abstract class AlfaDbWriter : IAlfaDbCursor, IDisposable
	{
		private const string sysTableName = "AlfaTable";
		/// <summary>
		/// Column schema from the last Open; the field accessors, both statement builders and
		/// ProcessRow all index it by column position, so Open must run before any of them.
		/// </summary>
		protected AlfaTableSchema schemaTbl;
		protected AlfaDatabase db;
		protected IDataReader reader;
		protected IDbCommand cmd;
		protected IDbConnection conn;
		/// <summary>
		/// Set by Open from the reader's field count; AddRecord sizes every new row with it.
		/// </summary>
		protected int fieldsCount;
		/// <summary>
		/// Buffered rows, each an ArrayList holding one value per column in schema order; Close
		/// sets it to null, and ApplyChanges then returns 0.
		/// </summary>
		protected ArrayList rows;
		/// <summary>
		/// Row that the Put* methods write into; Clear sets it to null, so AddRecord must run
		/// before the next Put* call.
		/// </summary>
		protected ArrayList currRow;
		public DbWriteOperation operation;
		/// <summary>
		/// Set by PrepareCommand; while it is true, later calls skip Prepare.
		/// </summary>
		protected bool bCommandPrepared;
		protected string tableName = "";
		private bool _disposed;
		protected string errMessage = "write into database failed reason : type of field and of written " +
			"value are different";
		/// <summary>
		/// Maps a reference to the column positions changed for it; GetUpdateStatement uses it to
		/// choose SET columns, and UpdateRecords may add a merged entry to it.
		/// </summary>
		protected Dictionary<AlfaReference, AlfaIntArray> changedColumnIndexes = new Dictionary<AlfaReference, AlfaIntArray>();
		public void ClearChangedColumnIndex()
		{
			changedColumnIndexes.Clear();
		}
		public void ClearChangedColumnIndex(AlfaReference aRef)
		{
			if (changedColumnIndexes.ContainsKey(aRef))
			{
				changedColumnIndexes.Remove(aRef);
			}
		}

		/// <summary>
		/// Appends index to the list for aRef and creates the list on first use; an index that is
		/// already present is appended again.
		/// </summary>
		public void AddChangedColumnIndex(AlfaReference aRef, int index)
		{
			AlfaIntArray tmp;
			changedColumnIndexes.TryGetValue(aRef, out tmp);
			if (tmp == null)
				tmp = new AlfaIntArray();
			tmp.Add(index);
			changedColumnIndexes[aRef] = tmp;
		}

		/// <summary>
		/// Any column whose name is in this list goes into the UPDATE's WHERE clause and never into
		/// SET.
		/// </summary>
		protected AlfaStrArray primKeyClnNames = new AlfaStrArray("REFSTR");

		public AlfaStrArray PrimaryKeyColumnNames
		{
			get { return primKeyClnNames; }
			set { primKeyClnNames = value; }
		}

		public AlfaDbWriter(AlfaDatabase aDb, DbWriteOperation anOperation)
		{
			db = aDb;
			conn = db.Connection;
			operation = anOperation;
			rows = new ArrayList(100); // 预分配容量避免频繁扩容
		}

		public virtual void ReadTableSchema()
		{
		}

		public virtual string GetFieldName(int iField)
		{
			return schemaTbl.ColumnName(iField);
		}

		/// <summary>
		/// Matches the name ignoring case and returns the first match, or -1 when no column has
		/// that name.
		/// </summary>
		public virtual int GetFieldIndex(string fldName)
		{
			for (int i = 0; i < schemaTbl.ColCount; i++)
			{
				if (schemaTbl.ColumnName(i).Equals(fldName, StringComparison.InvariantCultureIgnoreCase))
					return i;
			}
			return -1;
		}

		public virtual int GetFieldsCount()
		{
			return schemaTbl.ColCount;
		}

		public virtual Type GetFieldType(int iField)
		{
			return schemaTbl.SystemType(iField);
		}

		public virtual int GetFieldNumericScale(int iField)
		{
			return schemaTbl.NumericScale(iField);
		}

		public virtual int GetProviderType(int iField)
		{
			return schemaTbl.ProviderType(iField);
		}

		public virtual int GetFieldSize(int iField)
		{
			return schemaTbl.ColumnSize(iField);
		}

		public virtual bool IsNullAllowed(int iField)
		{
			return schemaTbl.AllowDBNull(iField);
		}

		public virtual void OpenBlob(int iField)
		{
		}

		public virtual void FreeBlob(int iField)
		{
		}
		/// <summary>
		/// Replaces the buffer, which drops any buffered rows; a count of -1 or below gives an
		/// initial capacity of 100.
		/// </summary>
		public void SetRowsCount(int aRowCount)
		{
			if (aRowCount <= -1)
				rows = new ArrayList(100);
			else
				rows = new ArrayList(aRowCount);
		}

		public DbWriteOperation Operation
		{
			get { return operation; }
			set { operation = value; }
		}

		public virtual void PrepareCommand()
		{
			if (bCommandPrepared) return;
			cmd.Prepare();
			bCommandPrepared = true;
		}

		/// <summary>
		/// Only the schema outlives this call, because the reader and command are closed in the
		/// finally block whether or not reading succeeds.
		/// </summary>
		public virtual void Open(string aTableName)
		{
			try
			{
				//
				// Get the schema of the table
				//
				string query = String.Format("SELECT * FROM {0}", aTableName);
				tableName = aTableName;
				cmd = db.CreateCommandObject(query);
				// SchemaOnly returns column metadata without fetching any rows.
				reader = db.ExecuteReader(cmd, CommandBehavior.SchemaOnly);
				schemaTbl = new AlfaTableSchema(reader.GetSchemaTable());
				//
				// Allocate space for an array of parameters 
				// Each parameter represents a column in the result set                       
				//
				currRow = new ArrayList(reader.FieldCount);
				// Recreates the row buffer only when Close has set it to null.
				Init();
				//
				// Method obtains the number of columns in the result set record
				//
				fieldsCount = reader.FieldCount;
			}
			finally
			{
				//
				// Close the reader/command
				//
				if (reader != null)
				{
					reader.Close();
					reader.Dispose();
				}
				cmd.Dispose();
			}
		}
		public virtual void OpenAuditOrderBy(string aTableName)
		{
			Open(aTableName);
		}

		/// <summary>
		/// After this, ApplyChanges returns 0 until Init, Open or SetRowsCount creates a new
		/// buffer.
		/// </summary>
		public virtual void Close()
		{
			rows = null;
			reader = null;
			cmd?.Dispose();
		}

		public void Init()
		{
			if (rows == null)
			{
				rows = new ArrayList();
			}
		}

		/// <summary>
		/// Keeps the same row list object but empties it, and clears currRow.
		/// </summary>
		public void Clear()
		{
			rows.Clear();
			currRow = null;
			cmd?.Dispose();
		}

		/// <summary>
		/// The row is added to rows right away, so values written afterwards by Put* are the ones
		/// ApplyChanges sends; with fieldsCount 3 it starts as [DBNull, DBNull, DBNull], so any
		/// column never set is written as NULL.
		/// </summary>
		public virtual void AddRecord()
		{
			currRow = new ArrayList(fieldsCount);
			rows.Add(currRow);
			for (int i = 0; i < fieldsCount; i++)
				currRow.Add(DBNull.Value);
		}

		/// <summary>
		/// Trailing whitespace is removed first, so "ab  " is stored as "ab"; invalid XML
		/// characters are removed only when the database alias enables DBCleanInvalidChars.
		/// </summary>
		public virtual void PutStringField(int iField, string val, bool bTrimEnd)
		{
			if (bTrimEnd)
				val = val.TrimEnd();
			if (!string.IsNullOrEmpty(val) && db.Alias != null && db.Alias.DBCleanInvalidChars)
			{
				val = val.CleanInvalidXmlChars();
			}
			currRow[iField] = val;
		}

		public virtual void PutStringField(int iField, string val)
		{
			PutStringField(iField, val, true);
		}

		/// <summary>
		/// The reference is stored as its string form.
		/// </summary>
		public virtual void PutReferenceField(int iField, AlfaReference val)
		{
			currRow[iField] =  ((AlfaReference)val).ToString();
		}

		public virtual void PutIntField(int iField, int val)
		{
			currRow[iField] = val;
		}

		public virtual void PutLongField(int iField, long val)
		{
			currRow[iField] = val;
		}

		public virtual void PutDateTimeField(int iField, DateTime val)
		{
			currRow[iField] = val;
		}

		public virtual void PutFloatField(int iField, float val, int prec)
		{
			// NaN and both infinities are stored as NULL, not as the value.
			if (double.IsNaN(val) || double.IsNegativeInfinity(val) || double.IsPositiveInfinity(val))
				currRow[iField] = DBNull.Value;
			else
				currRow[iField] = val;
		}

		public virtual void PutDoubleField(int iField, double val)
		{
			if (double.IsNaN(val) || double.IsNegativeInfinity(val) || double.IsPositiveInfinity(val))
				currRow[iField] = DBNull.Value;
			else
				currRow[iField] = val;
		}

		public virtual void PutBoolField(int iField, bool val)
		{
			currRow[iField] = val;
		}

		public virtual void PutByteField(int iField, byte val)
		{
			// Stored as a one-element byte array so it binds like any other binary column.
			byte[] bytes = new byte[1];
			bytes[0] = val;
			currRow[iField] = bytes;
		}
		public virtual void PutBytesField(int iField, byte[] val)
		{
			// The limit is the column size from the schema; with a size of 16, a 20-byte array
			// throws.
			if (GetFieldSize(iField) < val.Length)
				throw new AlfaCoreException(Tr.Translate("The number of bytes must be less than or equal to the column size in the database."));

			currRow[iField] = val;
		}

		public virtual void PutEmptyField(int iField)
		{
			currRow[iField] = DBNull.Value;
		}

		public virtual void PutBlobFieldAsReference(int iField, AlfaBuffer val)
		{
			// ToArray copies only the data written into the stream.
			currRow[iField] = ((MemoryStream)val).ToArray();
		}

		public virtual void PutBlobFieldAsReference(int iField, byte[] val)
		{
			currRow[iField] = val;
		}

		public virtual void PutBlobField(int iField, AlfaBuffer val)
		{
			// Size is read before Reset, and then exactly that many bytes are read.
			int buffSize = val.Size;
			val.Reset();
			currRow[iField] = val.GetBytes(buffSize);
		}

		public virtual void PutBlobField(int iField, AlfaBuffer val, int aSize)
		{
			// Unlike the two-argument overload, this one does not call Reset before reading aSize
			// bytes.
			currRow[iField] = val.GetBytes(aSize);
		}

		public virtual void PutBlobField(int iField, byte[] aBuffer)
		{
			currRow[iField] = aBuffer;
		}

		public virtual void WriteBlobChunk(int iField, AlfaBuffer aBuffer, int aSize)
		{
		}

		public virtual int GetBlobSize(int iField)
		{
			// A null or DBNull column counts as 0 bytes; any other value is cast to byte[], so a
			// non-binary value throws.
			if (currRow[iField] == null || currRow[iField] == DBNull.Value)
				return 0;
			return ((byte[])currRow[iField]).Length;
		}

		public virtual int ApplyChanges()
		{
			if (rows == null)
			{
				return 0;
			}
			int rowCount;
			// Insert and InsertBatch go through InsertRecords, and every other operation goes
			// through UpdateRecords; Clear runs only if writing does not throw.
			if (operation == DbWriteOperation.Insert || operation == DbWriteOperation.InsertBatch)
			{
				rowCount = InsertRecords();
			}
			else
			{
				rowCount = UpdateRecords();
			}
			Clear();
			return rowCount;
		}

		/// <summary>
		/// Write the records using a database bulk copy facility
		/// In the base class this is not supported and the method
		/// ApplyChanges is called
		/// </summary>
		/// <returns>Number of written records</returns>
		public virtual int ApplyBulk()
		{
			return ApplyChanges();
		}

		/// <summary>
		/// An empty statement writes nothing and returns 0; because Parameters.Clear runs once
		/// here, the first ProcessRow creates the parameters and later rows reuse them.
		/// </summary>
		protected virtual int InsertRecords()
		{
			string queryText = GetInsertStatement();
			if (String.IsNullOrEmpty(queryText))
				return 0;

			cmd = db.CreateCommandObject(queryText);
			
			try
			{
				cmd.Parameters.Clear();
				PrepareCommand();
				PrepareCommandForWrite();
				int rowCount = 0;
				for (int i = 0; i < rows.Count; i++)
					rowCount += ProcessRow((ArrayList)rows[i]);
				return rowCount;
			}
			finally
			{
				cmd.Dispose();
			}
		}

		protected virtual int UpdateRecords()
		{
			AlfaReference refUpdate = null;
			string queryText;
			if (rows != null && rows.Count > 0)
			{
				// Chooses the reference whose column list limits SET: entries with a null list are
				// skipped, and the first non-null entry becomes refUpdate.
				IEnumerator<KeyValuePair<AlfaReference, AlfaIntArray>> e = this.changedColumnIndexes.GetEnumerator();
				AlfaIntArray currentIntArray = null;
				AlfaReference near = null;
				while (e.MoveNext())
				{
					if (currentIntArray == null)
					{
						if (e.Current.Value != null)
						{
							refUpdate = e.Current.Key;
							currentIntArray = e.Current.Value;
							near = null;
							continue;
						}
					}
					if (currentIntArray != null && (e.Current.Value == null))
						continue;
					if (currentIntArray == null && e.Current.Value == null)
					{
						continue;
					}

					// Another entry of the same class with a different list is merged into the
					// first list with Adjoin and marked for a new reference (classId, -1, 0).
					if (!AlfaReference.IsNullOrEmpty(refUpdate) && currentIntArray != null && refUpdate.ClassId == e.Current.Key.ClassId)
					{
						if (currentIntArray.ToString() != e.Current.Value.ToString())
						{
							near = new AlfaReference(refUpdate.ClassId, -1, 0);
							currentIntArray.Adjoin(e.Current.Value);
							continue;
						}
					}

					// Another entry of the same class with an equal list changes nothing.
					if (!AlfaReference.IsNullOrEmpty(refUpdate) && currentIntArray != null && refUpdate.ClassId == e.Current.Key.ClassId && currentIntArray.ToString() == e.Current.Value.ToString())
						continue;
					// An entry of a different class means no single list applies, so refUpdate
					// becomes null and every non-key column is updated; for example, entries of
					// classes 5 and 6 end up here.
					refUpdate = null;
					near = null;
					break;
				}
				if (near != null)
				{
					refUpdate = near;
					// The merged list is stored under the new reference and stays in
					// changedColumnIndexes until ClearChangedColumnIndex removes it.
					this.changedColumnIndexes.Add(near, currentIntArray);
				}
			}
			// A null refUpdate, including when changedColumnIndexes is empty, makes
			// GetUpdateStatement set every non-key column.
			queryText = GetUpdateStatement(refUpdate);
			if (String.IsNullOrEmpty(queryText))
				return 0;
			cmd = db.CreateCommandObject(queryText);
			try
			{
				//
				// Creates and adds the parameters to the command object,
				// Assigns each parameter the appropriate value, and prepares
				// the sql statement 
				cmd.Parameters.Clear();
				PrepareCommand();
				PrepareCommandForWrite();
				//
				// Intialize the number of affected records
				//
				int rowCount = 0;
				//
				// Loop through the rows
				for (int i = 0; i < rows.Count; i++)
				{
					//
					// Assign each rows field to the sql parameter value.
					rowCount += ProcessRow((ArrayList)rows[i]);
				}
				return rowCount;
			}
			finally
			{
				cmd.Dispose();
			}
		}

		protected virtual string GetInsertStatement()
		{
			bool bFirst = true;
			string query = "INSERT INTO " + tableName + " (";
			string values = " VALUES (";
			for (int i = 0; i < schemaTbl.ColCount; i++)
			{
				//
				// Insert "column name"
				string s = GetFieldName(i);
				if (bFirst)
				{
					query += s;
					values += db.ParamPrefix + s;
					bFirst = false;
				}
				else
				{
					query += ", " + s;
					values += ", " + db.ParamPrefix + s;
				}
			}
			query += ")";
			values += ")";
			//
			// Close the parenthesis
			// Append the (Column names) + (values)
			query += values;
			return query;
		}

		protected virtual string GetUpdateStatement(AlfaReference aRef = null)
		{
			bool specificInstance = !AlfaReference.IsNullOrEmpty(aRef);
			if (specificInstance && changedColumnIndexes.Count == 0)
			{
				return "";
			}

			string query = "UPDATE " + tableName + " SET ";
			bool bFirst = true;
			bool bFirstKey = true;
			string whereStr = " WHERE ";
			string field = "";
			//
			// Creates the sql statement
			for (int i = 0; i < schemaTbl.ColCount; i++)
			{
				string fieldName = schemaTbl.ColumnName(i);

				if (primKeyClnNames.IndexOf(fieldName) != -1)
				{
					if (bFirstKey)
					{
						bFirstKey = false;
						// Key columns are joined with AND in schema order.
						whereStr += fieldName + "=" + db.ParamPrefix + fieldName;
					}
					else
						whereStr += " AND " + fieldName + "=" + db.ParamPrefix + fieldName;
				}
				else
				{
					AlfaIntArray columnNames = new AlfaIntArray();
					// TryGetValue replaces the empty list created above with the stored list, or
					// with null when aRef has no entry.
					if (!AlfaReference.IsNullOrEmpty(aRef) && !changedColumnIndexes.TryGetValue(aRef, out columnNames))
						continue;
					if (specificInstance)
						if (columnNames == null || !columnNames.Contains(i))
						{
							if (!bFirst) continue; bFirst = false; continue;
						}
					if (field == "")
						field += fieldName + "=" + db.ParamPrefix + fieldName;
					else
						field += ", " + fieldName + "=" + db.ParamPrefix + fieldName;
					if (bFirst)
					{
						bFirst = false;
					}
				}


			}
			// If no column qualifies, field stays empty and no statement is returned.
			if (field == "")
				return "";
			query = query + field + "\r\n" + whereStr;
			return query;
		}

		/// <summary>
		/// Parameters are created from the first row, one per schema column and named after it;
		/// later rows reuse them by position i, so row values must follow schema order.
		/// </summary>
		protected virtual int ProcessRow(ArrayList aRow)
		{
			//
			// Assign the sql parameters with the record value.
			// Creates a sql parameter, assign its value, and add it
			// to the command object
			// If parameter for this command object already exist then
			// just assign its value
			bool bCreateParameters = cmd.Parameters.Count == 0;
			for (int i = 0; i < schemaTbl.ColCount; i++)
			{
				string fieldName = GetFieldName(i);
				int size = GetFieldSize(i);
				IDataParameter prm;
				if (bCreateParameters)
				{
					prm = db.CreateParameterObject(fieldName, fieldName,
						GetProviderType(i), size, true);
					cmd.Parameters.Add(prm);
				}
				else
					prm = (IDataParameter)cmd.Parameters[i];
				prm.Value = aRow[i];
			}
			//
			// Perform the actual SQL operation and return number of 
			// affected records. Error could occur if the database
			// is in readonly mode
			//
			return db.ExecuteNonQuery(cmd);
		}

		protected virtual void PrepareCommandForWrite()
		{
		}

		/// <summary>
		/// Values are matched to columns by position, and the loop stops at whichever is shorter;
		/// undefined values are written as NULL, and any column type or value kind not handled
		/// below leaves the column unchanged.
		/// </summary>
		public virtual void PutValues(AlfaValArray values)
		{
			int fldCount = GetFieldsCount();
			for (int i = 0; i < fldCount; i++)
			{
				if (i >= values.Count)
					break;
				AlfaValue val = values[i];
				if (!values[i].Defined())
				{
					PutEmptyField(i);
					continue;
				}
				Type typ = GetFieldType(i);
				int providerType = GetProviderType(i);

				if (typ == Type.GetType("System.String"))
				{
					string s = val.ToString();
					PutStringField(i, s);
				}
				else if (typ == Type.GetType("System.Int32"))
				{
					if (val is AlfaIntValue)
						PutIntField(i, ((AlfaIntValue)val).Datum);
					if (val is AlfaRealValue)
						PutIntField(i, (int)((AlfaRealValue)val).Datum);
				}
				else if (typ == Type.GetType("System.Double"))
				{
					if (val is AlfaIntValue)
						PutDoubleField(i, ((AlfaIntValue)val).Datum);
					if (val is AlfaRealValue)
						PutDoubleField(i, ((AlfaRealValue)val).Datum);
				}
				else if (typ == Type.GetType("System.Decimal"))
				{
					// Decimal columns receive the value as a double.
					if (val is AlfaIntValue)
						PutDoubleField(i, ((AlfaIntValue)val).Datum);
					if (val is AlfaRealValue)
						PutDoubleField(i, ((AlfaRealValue)val).Datum);
				}
				else if (typ == Type.GetType("System.DateTime"))
				{
					// Requires an AlfaDateTimeValue; any other value kind throws
					// InvalidCastException.
					PutDateTimeField(i, ((AlfaDateTimeValue)val).Datum);
				}
				else if (typ == Type.GetType("System.Boolean"))
				{
					bool bVal = false;
					// Numbers give true only when they equal 1, so 2 is stored as false.
					if (val is AlfaIntValue && ((AlfaIntValue)val).Datum == 1)
						bVal = true;
					if (val is AlfaRealValue && ((AlfaRealValue)val).Datum == 1)
						bVal = true;
					if (val is AlfaBoolValue)
						bVal = ((AlfaBoolValue)val).Datum;
					PutBoolField(i, bVal);
				}
				else if (typ == Type.GetType("System.Byte[]"))
				{
					if (val is AlfaStrValue || val is AlfaTextValue)
					{
						using (AlfaBuffer buf = new AlfaBuffer())
						{
							buf.Put(val.ToString());
							PutBlobField(i, buf);
						}
					}
					else if (val is AlfaBufferValue)
					{
						AlfaBufferValue bufVal = (AlfaBufferValue)val;
						PutBlobFieldAsReference(i, bufVal.Datum);
					}
					else
						PutEmptyField(i);
				}
			}
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		public void Dispose(bool disposing)
		{
			// Later calls do nothing; the connection taken from db.Connection in the constructor
			// is disposed together with the reader and command.
			if (_disposed)
				return;
			if (disposing)
			{
				conn?.Dispose();
				reader?.Dispose();
				cmd?.Dispose();
			}
			_disposed = true;
		}

		public object GetCurrRowValue(int iField)
		{
			// Returns DBNull rather than throwing when there is no current row or iField is out of
			// range.
			if (currRow != null && iField >= 0 && iField < currRow.Count)
			{
				return currRow[iField];
			}
			return DBNull.Value;
		}
	}
}
