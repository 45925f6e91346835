using System;
using System.Collections;
using System.Data;
using System.Text;
using QuanoLix;

namespace AlfaCore
{
    /// <summary>
    /// Holds one table or query result in memory as a DataTable. Rows added through AddRecord stay
    /// in newRows and are not in the table until ApplyChanges; positions count table rows first,
    /// then newRows, so for 5 loaded rows and 2 new ones index 6 is newRows[1].
    /// </summary>
    public abstract class AlfaDbCursor : IAlfaDbCursor, IDisposable
    {
        /// <summary>
		/// Creates and initializes TorlafenDbCursor instance
		/// </summary>
		protected AlfaDbCursor(AlfaDatabase aDb)
		{
            db =aDb;
            conn = db.Connection;
            da = db.CreateAdapterObject();
        }

        /// <summary>
        /// Gets the data table of the cursor
        /// </summary>
        public DataTable TableInfo
        {
            get
            {
                return table;
            }
        }

        /// <summary>
        /// Reads the schema of the table
        /// </summary>
        public virtual void ReadTableSchema()
        {}

        /// <summary>
        /// Returns the name of the field in the index specified
        /// </summary>
        /// <param name="iField">The index to use</param>
        /// <returns>The field name for the index specified</returns>
        public virtual string GetFieldName(int iField)
        {
            return schemaTbl.ColumnName(iField);
        }


        /// <summary>
        /// Returns the index of the given field in the record.
        /// </summary>
        /// <param name="fldName">The Field name of the index</param>
        /// <returns>The index of this field</returns>
        public virtual int GetFieldIndex(string fldName)
        {
            for (int i = 0; i < schemaTbl.ColCount; i++)
            {
                if (schemaTbl.ColumnName(i).Equals(fldName, StringComparison.InvariantCultureIgnoreCase))
                {
                    return i;
                }
            }
            return -1;
        }


        /// <summary>
        /// Returns the number of fields in the record.
        /// </summary>
        /// <returns>The number pf fields</returns>
        public virtual int GetFieldsCount()
        {
            return schemaTbl.ColCount;
        }


        /// <summary>
        /// Returns the Field System.Type in the index specified
        /// </summary>
        /// <param name="iField">The index to use</param>
        /// <returns>The Field type for the index specified</returns>
        public virtual Type GetFieldType(int iField)
        {
            return schemaTbl.SystemType(iField);
        }

        /// <summary>
        /// Returns the Field numeric scale in the index specified
        /// </summary>
        /// <param name="iField">The index to use</param>
        /// <returns>The Field numeric scale for the index specified</returns>
        public virtual int GetFieldNumericScale(int iField)
        {
            return schemaTbl.NumericScale(iField);
        }

        /// <summary>
        /// Returns the provider type in the index specified
        /// </summary>
        /// <param name="iField">The index to use</param>
        /// <returns>The provider type for the index specified</returns>
        public virtual int GetProviderType(int iField)
        {
            return schemaTbl.ProviderType(iField);
        }

        /// <summary>
        /// Returns the Field size in the index specified
        /// </summary>
        /// <param name="iField">The index to use</param>
        /// <returns>The Field size for the index specified</returns>
        public virtual int GetFieldSize(int iField)
        {
            return schemaTbl.ColumnSize(iField);
        }
        
        /// <summary>
        /// Returns a Boolean value indicating whether NULL values are allowed for the field
        /// </summary>
        /// <param name="iField">The index to use</param>
        /// <returns>True if NULL values are allowed for the field</returns>
        public virtual bool IsNullAllowed(int iField)
        {
            return schemaTbl.AllowDBNull(iField);
        }
        
        
        public virtual void OpenBlob(int iField)
        {
        }


        /// <summary>
        /// Frees resources allocated by imp from blob field operations.
        /// </summary>
        public virtual void FreeBlob(int iField) {}

        /// <summary>
        /// Opens the cursor with specified table and read all data available
        /// in this.
        /// </summary>
        /// <param name="aTableName">The Table name to open</param>
        public void Open(string aTableName)
        {
            Open(aTableName,true);
        }
        
        /// <summary>
        /// Opens the cursor with specified table. If readRecords is true,
        /// loads all data available in this.
        /// </summary>
        /// <param name="aTableName">The Table name to open</param>
        /// <param name="bReadRecords">
        /// If true, loads all data available in this.
        /// </param>
        public virtual void Open(string aTableName, bool bReadRecords)
        {
            tableName = aTableName;
            InitDataSet();

            string sql = "SELECT * FROM " + tableName;
            IDbCommand command = db.CreateCommandObject(sql);

            // KeyInfo makes the reader report key columns so the schema table carries them.
            IDataReader schemaReader = db.ExecuteReader(command, CommandBehavior.KeyInfo);
            try
            {
                schemaTbl = new AlfaTableSchema(schemaReader.GetSchemaTable());
                // The reader is closed before FillSchema and Fill, as they run the same command on
                // the same connection and most providers allow only one open reader per
                // connection. Calling Close again in finally does nothing more.
                schemaReader.Close();

                da.SelectCommand = command;
                // AddWithKey copies the primary key into the DataTable; CreateUpdateCommand and
                // CreateDeleteCommand throw when table.PrimaryKey is empty.
                da.MissingSchemaAction = System.Data.MissingSchemaAction.AddWithKey;
                da.FillSchema(dSet,System.Data.SchemaType.Mapped);
                // With bReadRecords false the table has columns but no rows, which is enough to
                // add records and insert them.
                if (bReadRecords)
                    da.Fill(dSet);
				// init cursor after open
				curIdx = -1;
				curRow = null;
            }
            finally 
            {
                if (schemaReader != null)
                    schemaReader.Close();

                if (schemaReader != null)
                    schemaReader.Dispose();
                command.Dispose();	
            }
        }

        /// <summary>
        /// Opens the cursor with specified table.
        /// </summary>
        /// <param name="aTableName">The Table name to open</param>
        public virtual void OpenAuditOrderBy(string aTableName)
        {
            Open(aTableName);
        }

        /// <summary>
        /// Runs any SELECT and always loads its rows. tableName is left unchanged, so ApplyChanges
        /// afterwards writes to the table of the last Open.
        /// </summary>
        public void Execute(string sql)
        {
            IDbCommand command = db.CreateCommandObject(sql);
            InitDataSet();

            IDataReader schemaReader = db.ExecuteReader(command, CommandBehavior.KeyInfo);
            try
            {
                schemaTbl = new AlfaTableSchema(schemaReader.GetSchemaTable());
                schemaReader.Close();

                da.SelectCommand = command;
                da.MissingSchemaAction = System.Data.MissingSchemaAction.AddWithKey;
                da.FillSchema(dSet,System.Data.SchemaType.Mapped);
                da.Fill(dSet);
				// init cursor after open
				curIdx = -1;
            }
            finally 
            {
                if (schemaReader != null)
                    schemaReader.Close();

                if (schemaReader != null)
                    schemaReader.Dispose();
                command.Dispose();	
            }
        }

        /// <summary>
        /// Throws away all tables so the new schema is not merged into the one from the last query.
        /// The table is always called "Table", the name the adapter fills by default.
        /// </summary>
        protected virtual void InitDataSet()
        {
            newRows.Clear();
            dSet.Clear();
            dSet.Tables.Clear();
            dSet.Tables.Add(sysTableName);
            table = dSet.Tables[sysTableName];
        }


        /// <summary>
        /// Cleans the table.
        /// </summary>
        public void Clear()
        {
            dSet.Clear();
            
            for (int col = 0; col < table.Columns.Count; col++)
            {
                DataColumn column = table.Columns[col];
                if (column.ExtendedProperties.ContainsKey("changed"))
                   column.ExtendedProperties.Remove("changed");
            }        
            curRow = null;
            curIdx = -1;
            newRows.Clear();

        }


        /// <summary>
        /// Closes the table.
        /// </summary>
        public void Close()
        {
            table = null;
            dSet.Clear();
            dSet.Tables.Clear();
            newRows.Clear();
        }


        /// <summary>
        /// Initializes the table as it used to be after opening.
        /// </summary>
        public void Init()
        {
			curIdx = -1;
			curRow = null;
        }

        /// <summary>
        /// Returns the count of rows in the table of the database.
        /// </summary>
        /// <returns>The Count of rows in the table of the database</returns>
        public int GetRecordsCount()
        {
            return table.Rows.Count + newRows.Count;
        }

        /// <summary>
        /// Moves to the next row and copies the data from this row into the table
        /// </summary>
        /// <returns>True if the move is succeded,otherwise false</returns>
        public bool NextRecord()
        {
            // Moves through the loaded rows first, then on into the pending new rows.
            int nRecords = table.Rows.Count;
            if (curIdx < nRecords - 1)
            {
                curIdx++;
                curRow = table.Rows[curIdx];
                return true;
            }
            if (curIdx < nRecords + newRows.Count - 1)
            {
                curIdx++;
                curRow = (DataRow)newRows[curIdx - nRecords];
                return true;
            }
            return false;
        }

        /// <summary>
        /// Moves to the previous row and copies the data from this row into the table
        /// </summary>
        /// <returns>True if the move is succeded,otherwise false</returns>
        public bool PriorRecord()
        {
            if (curIdx > 0) 
            {
                return GotoPos(curIdx);
            }
            return false;
        }

        /// <summary>
        /// Relative move from the current row and copies the data from this row into the table
        /// </summary>
        /// <param name="offSet">The offset of the row from the current</param>
        /// <returns>True if the move is succeded,otherwise false</returns>
        public bool RelativeRecord(int offSet)
        {
            // GotoPos is 1-based and curIdx is 0-based, so one is added. From curIdx 2 an offset
            // of -1 calls GotoPos(2) and lands on index 1.
            return GotoPos(curIdx + offSet + 1);
        }

        /// <summary>
        /// Moves to the row from the specified position and copies the data from this row into the table
        /// </summary>
        /// <param name="iPos">The position of the row to be moved</param>
        /// <returns>True if the move is succeded,otherwise false</returns>
        public bool GotoPos(int iPos)
        {
            iPos--;
            if (iPos < 0) 
                return false;
            int nRecords = table.Rows.Count;
            if (iPos < nRecords) 
            {
                curIdx = iPos;
                curRow = table.Rows[curIdx];
                return true;
            }
            if (iPos < nRecords + newRows.Count) 
            {
                curIdx = iPos;
                curRow = (DataRow)newRows[curIdx - nRecords];
                return true;
            }
            return false;
        }


        /// <summary>
        /// Moves to the first row 
        /// </summary>
        /// <returns>True if the move is succeded,otherwise false</returns>
        public bool GotoBegin()
        {
            return GotoPos(1);
        }

        /// <summary>
        /// Moves to the last row of the table
        /// </summary>
        /// <returns>True if the move is succeded,otherwise false</returns>
        public bool GotoEnd()
        {
            // With no rows this is GotoPos(0), which returns false.
            return GotoPos(table.Rows.Count + newRows.Count);
        }

        /// <summary>
        /// Deletes the current row from the database with code logic (maintains  
        /// references)
        /// </summary>
        public void DeleteRecord()
        {
            // New rows are not in the table yet, so they are just dropped from newRows. Loaded
            // rows are only marked Deleted, which keeps them in table.Rows for Update to send the
            // DELETE.
            if (curIdx >= table.Rows.Count)
            {
                newRows.Remove(curRow);
            }
            else
            {
                curRow.Delete();
                curIdx++;
            }
            // Moves on to the next row, which for a dropped new row is at the same position; if
            // there is none, or it is marked Deleted, it steps back until a row is found, and ends
            // at -1 with no current row when none is left.
            while (GotoPos(curIdx + 1) == false || curRow.RowState == DataRowState.Deleted)
            {
                curIdx--;
                if (curIdx == -1)
                {
                    curRow = null;
                    break;
                }
            }
        }

        /// <summary>
        /// Adds new row to the the table. This new row will be added to the 
        /// database table when the TorlafenDbCursor.ApplyChanges() method is called
        /// </summary>
        public void AddRecord()
        {
            // NewRow does not add the row to the table; it stays detached in newRows until
            // ApplyChanges.
            DataRow row = table.NewRow();
            newRows.Add(row);
            curRow = row;        
            curIdx = table.Rows.Count + newRows.Count - 1;
        }


        /// <summary>
        /// Rejects the changes made to the cursor
        /// </summary>
        /// <returns>True if operation succeded</returns>
        public bool RejectChanges()
        {
            // The table rejects its own changes; when the current row was a dropped new row, the
            // position is reset.
            table.RejectChanges();
            newRows.Clear();
            if (curRow != null && curRow.RowState == DataRowState.Detached)
                Init();
            return true;
        }

        /// <summary>
        /// Applies all changes done to the cursor to the database
        /// </summary>
        public void ApplyChanges()
        {
            // This counts all rows, not just changed ones; zero means there is nothing to save.
            int count = table.Rows.Count + newRows.Count;
            if (count == 0)
                return;
            try 
            {
                // New rows are attached here so the adapter sees them as Added.
                for (int i = 0; i < newRows.Count; i++)
                {
                    DataRow row = (DataRow) newRows[i];
                    if (row.RowState == DataRowState.Detached)
                        table.Rows.Add(row);
                }
                // Each builder returns null when its kind of change is not needed;
                // CreateDeleteCommand throws when rows are deleted and there is no primary key.
                da.InsertCommand = CreateInsertCommand();
                da.UpdateCommand = CreateUpdateCommand();
                da.DeleteCommand = CreateDeleteCommand();
                da.Update(dSet);
                // Clear runs only when Update succeeds. If it fails, the new rows are already in
                // the table and still in newRows, so a second ApplyChanges adds only those not
                // yet attached.
                Clear();
            } 
            catch (Exception e) 
            {
                // Only the message is passed on; the inner exception and stack are lost.
                throw new AlfaCoreException(e.Message);
            }
        }

//------- internal routines  ---------------------

        /// <summary>
        /// Creates update command for the updating of the row
        /// </summary>
        /// <returns>The Update command</returns>
        protected virtual IDbCommand CreateUpdateCommand()
        {
            bool withChanges = false;
            // Rows in newRows are not in the table yet, so they do not count here.
            for (int i = 0; i < table.Rows.Count; i++)
            {
                if (table.Rows[i].RowState == DataRowState.Modified)
                {
                    withChanges = true;
                    break;
                }
            }
            if (!withChanges)
                return null;
        
            DataColumn[] key = table.PrimaryKey;
            if (key.Length == 0)
                throw new AlfaCoreException(Tr.Translate("Cannot update records in the MS SQL Server database table if no primary key is defined."));

            IDbCommand command = db.CreateCommandObject("");
            string sql = "UPDATE " + tableName + " SET ";
            bool comma = false;
            for(int i = 0; i < table.Columns.Count; i++)
            {
                DataColumn column = table.Columns[i];

                // Read-only columns such as identity or computed ones are never written, even when
                // marked.
                if (!column.ReadOnly &&  column.ExtendedProperties.ContainsKey("changed"))
                {
                    if (comma) 
                        sql += ",";
                    else 
                        comma = true;
                    
                    sql += column.ColumnName + " = ";
                    IDataParameter par = db.CreateParameterObject(column.ColumnName, column.ColumnName, GetProviderType(i),
                        GetFieldSize(i), true);
                    sql += par.ParameterName;
                    command.Parameters.Add(par);
                }
            }
            if (!comma)
                return null;
            sql += " WHERE ";
            for (int i = 0; i < key.Length; i++)
            {
                if (i > 0) 
                    sql += " AND ";
                string colName = key[i].ColumnName;
                sql += colName + " = ";
                // This assumes the provider's parameter name is "@" plus the given name. The key
                // is matched on its original value through its own "@o_" parameter, so a key
                // column that is also in SET still finds the row it had before the edit.
                string paramName = "@o_" + colName;
                sql += paramName;
                if (!command.Parameters.Contains(paramName))
                {
                    int idx = GetFieldIndex(colName);
                    int pType = GetProviderType(idx);
                    IDataParameter par = db.CreateParameterObject("o_" + colName, colName, pType, GetFieldSize(idx), false);
                    par.SourceVersion = DataRowVersion.Original;
                    command.Parameters.Add(par);
                }
            }
            command.CommandText = sql;
            return command;
        }

        /// <summary>
        /// Creates insert command for the inserting of the row
        /// </summary>
        /// <returns>The Insert command</returns>
        protected virtual IDbCommand CreateInsertCommand()
        {
            bool withNewRecords = false;
            for (int i = 0; i < table.Rows.Count; i++)
            {
                if (table.Rows[i].RowState == DataRowState.Added)
                {
                    withNewRecords = true;
                    break;
                }
            }
            if (!withNewRecords)
                return null;

            IDbCommand command = db.CreateCommandObject("");
            string sql = "INSERT INTO " + tableName + " (";
            string valuesSql = ") VALUES (";
            bool comma = false;
            for (int i = 0; i < table.Columns.Count; i++)
            {
                DataColumn column = table.Columns[i];
                if (column.ReadOnly)
                    continue;
                if (comma) 
                {
                    sql += ",";
                    valuesSql += ",";
                }
                comma = true;				
                sql += column.ColumnName;

                IDataParameter par = db.CreateParameterObject(column.ColumnName, column.ColumnName, 
                    GetProviderType(i), GetFieldSize(i), true);
                valuesSql += par.ParameterName;
                command.Parameters.Add(par);
            }
            if (!comma)
                return null;
            command.CommandText = sql + valuesSql + ")";
            return command;
        }

        /// <summary>
        /// Creates delete command for the deleting of the row
        /// </summary>
        /// <returns>The delete command</returns>
        protected virtual IDbCommand CreateDeleteCommand()
        {
            if (table.GetChanges(DataRowState.Deleted) == null)
                return null;
            DataColumn[] key = table.PrimaryKey;
            if (key.Length == 0)
                throw new AlfaCoreException(Tr.Translate("Cannot update/delete records in the MS SQL Server database table if no primary key is defined."));
            IDbCommand command = db.CreateCommandObject("");
            string sql = "DELETE FROM " + tableName + " WHERE ";
            for (int i = 0; i < key.Length; i++)
            {
                if (i > 0) 
                    sql += " AND ";
                string fieldName = key[i].ColumnName;
                sql += fieldName + " = ";
                int idx = GetFieldIndex(fieldName);
                int providerType = GetProviderType(idx);
                IDataParameter par = db.CreateParameterObject(fieldName, fieldName, providerType, GetFieldSize(idx), true);
                sql += par.ParameterName;
                command.Parameters.Add(par);
            }
            command.CommandText = sql;
            return command;
        }


//  -- cursor specific functions --

        /// <summary>
        /// Gets the String field value.
        /// </summary>
        /// <param name="iField">Index of the field in the row</param>
        /// <param name="isBlank">true if the value is empty</param>
        /// <returns>The String value</returns>
        public string GetStringField(int iField, out bool isBlank)
        {
            // DBNull and the empty string both set isBlank; DBNull returns "" as well.
            try
            {
                isBlank = false;
                object val = curRow[iField];
                if (val == System.DBNull.Value)
                {
                    isBlank = true;
                    return "";
                }
                // This cast throws InvalidCastException when the column is not a string.
                string s0 = (string)val;
                if ((s0 == null) || (s0.Length == 0))
                {
                    isBlank = true;
                }
                else if (db.Alias != null && db.Alias.DBCleanInvalidChars)
                {
                    s0 = s0.CleanInvalidXmlChars();
                }
                return s0;
            }
            catch (System.IndexOutOfRangeException e)
            {
                throw e;
            }
        }

		/// <summary>
		/// Gets the String field value and returns TorlafenReference type.
		/// </summary>
		/// <param name="iField">Index of the field in the row</param>
		/// <param name="isBlank">true if the value is empty</param>
		/// <returns>The String representation of the TorlafenReference type</returns>
	    public string GetReferenceField(int iField, out bool isBlank)
	    {
		    try
		    {
			    isBlank = false;
			    var val = curRow[iField];
			    if (val == DBNull.Value)
			    {
				    isBlank = true;
				    return "";
			    }
			    var s0 = (string)val;
			    if (s0.Equals(""))
			    {
				    isBlank = true;
			    }
			    return s0;
		    }
		    catch (IndexOutOfRangeException e)
		    {
			    throw e;
		    }
		}

		/// <summary>
		/// Gets the Int field value.
		/// </summary>
		/// <param name="iField">Index of the field in the row</param>
		/// <param name="isBlank">true if the value is empty</param>
		/// <returns>The Int value</returns>
		public virtual int GetIntField(int iField, out bool isBlank)
        {
            try
            {
                isBlank = false;
                object val = curRow[iField];
                if (val == System.DBNull.Value)
                {
                    isBlank = true;
                    // MinValue stands for NULL here; check isBlank instead of the number.
                    return Int32.MinValue;
                }
                else return (int)val;
            }
            catch (System.IndexOutOfRangeException e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Gets the Long field value.
        /// </summary>
        /// <param name="iField">Index of the field in the row</param>
        /// <param name="isBlank">true if the value is empty</param>
        /// <returns>The Long value</returns>
        public virtual long GetLongField(int iField, out bool isBlank)
        {
            try
            {
                isBlank = false;
                object val = curRow[iField];
                if (val == System.DBNull.Value)
                {
                    isBlank = true;
                    return Int64.MinValue;
                }
                else return (long)val;
            }
            catch (System.IndexOutOfRangeException e)
            {
                throw e;
            }
        }


        /// <summary>
        /// Gets the DateTime field value.
        /// </summary>
        /// <param name="iField">Index of the field in the row</param>
        /// <param name="isBlank">true if the value is empty</param>
        /// <returns>The DateTime value</returns>
        public virtual DateTime GetDateTimeField(int iField, out bool isBlank)
        {
            try
            {
                isBlank = false;
                object val = curRow[iField];
                if (val == System.DBNull.Value)
                {
                    isBlank = true;
                    return DateTime.MinValue;
                }
                else return (DateTime)val;
            }
            catch (System.IndexOutOfRangeException e)
            {
                throw e;
            }
        }


        /// <summary>
        /// Gets the Float field value.
        /// </summary>
        /// <param name="iField">Index of the field in the row</param>
        /// <param name="isBlank">true if the value is empty</param>
        /// <returns>The Float value</returns>
        public virtual float GetFloatField(int iField, out bool isBlank)
        {
            try
            {
                isBlank = false;
                object val = curRow[iField];
                if (val == System.DBNull.Value)
                {
                    isBlank = true;
                    return float.MinValue;
                }
                else return Convert.ToSingle((double)val);
            }
            catch (System.IndexOutOfRangeException e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Gets the Double field value.
        /// </summary>
        /// <param name="iField">Index of the field in the row</param>
        /// <param name="isBlank">true if the value is empty</param>
        /// <returns>The Double value</returns>
        public virtual double GetDoubleField(int iField, out bool isBlank)
        {
            try
            {
                isBlank = false;
                DataColumn state = table.Columns[iField];

                if (state.DataType == Type.GetType("System.Double"))
                {
                    object val = curRow[iField];
                    if (val == System.DBNull.Value)
                    {
                        isBlank = true;
                        return double.MinValue;
                    }
                    else
                        return (double)val;
                }
                if (state.DataType == Type.GetType("System.Decimal"))
                {
                    object val = curRow[iField];
                    if (val == System.DBNull.Value)
                    {
                        isBlank = true;
                        return double.MinValue;
                    }
                    else
                        return Convert.ToDouble((decimal)val);
                }
            }
            catch (System.IndexOutOfRangeException e)
            {
                throw e;
            }
            throw new AlfaCoreException(errReadMessage);
        }

        /// <summary>
        /// Gets the Bool field value.
        /// </summary>
        /// <param name="iField">Index of the field in the row</param>
        /// <param name="isBlank">true if the value is empty</param>
        /// <returns>The Bool value</returns>
        public virtual bool GetBoolField(int iField, out bool isBlank)
        {
            try
            {
                isBlank = false;
                object val = curRow[iField];
                if (val == System.DBNull.Value)
                {
                    isBlank = true;
                    return false;
                }
                else return (bool)val;
            }
            catch (System.IndexOutOfRangeException e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Gets the Byte field value.
        /// </summary>
        /// <param name="iField">Index of the field in the row</param>
        /// <param name="isBlank">true if the value is empty</param>
        /// <returns>The Byte value</returns>
        public virtual byte GetByteField(int iField, out bool isBlank)
        {
            try
            {
                isBlank = false;
                object val = curRow[iField];
                if (val == System.DBNull.Value)
                {
                    isBlank = true;
                    return 0;
                }
                else return ((byte[])val)[0];
            }
            catch (System.IndexOutOfRangeException e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Gets the Bytes field value.
        /// </summary>
        /// <param name="iField">Index of the field in the row</param>
        /// <param name="isBlank">true if the value is empty</param>
        /// <returns>The Bytes value</returns>
        public virtual byte[] GetBytesField(int iField, out bool isBlank)
        {
            try
            {
                isBlank = false;
                object val = curRow[iField];
                if (val == System.DBNull.Value)
                {
                    isBlank = true;
                    return null;
                }
                else return (byte[])val;
            }
            catch (System.IndexOutOfRangeException e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Gets the blob field value. The blob (Binary Large Object) field is transferred
        /// from database file to the buffer. A begining of the buffer will contain the blob field 
        /// as from database file while its rest portion is not prepared (filled)(that is may contain previous contents of the buffer,
        /// or, if buffer is small, only the specified part of blob field will be transferred). 
        /// </summary>
        /// <param name="iField">Index of the field in the row</param>
        /// <param name="rslt">The buffer to transfer the value into</param>
        /// <param name="isBlank">True if the value is blank</param>
        /// <returns>The size of the blob field in bytes</returns>
        public int GetBlobField(int iField, AlfaBuffer rslt, out bool isBlank)
        {
            try
            {
                isBlank = false;
                object val = curRow[iField];
                if (val == System.DBNull.Value)
                {
                    isBlank = true;
                    return 0;
                }
                else
                {
                    byte[] bytes = (byte[])val;
                    // The buffer is written and then reset to its start so the caller reads from
                    // position 0.
                    rslt.Put(bytes);
                    rslt.Reset();
                    return bytes.Length;
                }
            }
            catch (System.IndexOutOfRangeException e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Gets the size of the blob field
        /// </summary>
        /// <param name="iField">The index of the field</param>
        /// <returns>The size in bytes of the blob field</returns>
        public int GetBlobSize(int iField)
        {
            try
            {
                object val = curRow[iField];
                if (val == System.DBNull.Value)
                {
                    return 0;
                }
                else
                {
                    byte[] bytes = (byte[])val;
                    return bytes.Length;
                }
            }
            catch (System.IndexOutOfRangeException e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Reads the blob field value. The blob (Binary Large Object) field is transferred
        /// from database file to the buffer from a given position. 
        /// </summary>
        /// <param name="iField">Index of the field in the row</param>
        /// <param name="aBuffer">The buffer to transfer the value into</param>
        /// <param name="offset">The offset in the blob field part</param>
        /// <param name="size">The size of the part to be read</param>
        /// <returns>The readed size of the blob field in bytes</returns>
        public int ReadBlob(int iField, AlfaBuffer aBuffer, int offset, int size)
        {
            try
            {
                object val = curRow[iField];
                if (val == System.DBNull.Value)
                {
                    return 0;
                }
                byte[] bytes = (byte[])val;
                aBuffer.Put(bytes, offset, size);
                // Returns the buffer's size after the Put, not how many bytes were copied.
                return aBuffer.Size;
            }
            catch (System.IndexOutOfRangeException e)
            {
                throw e;
            }
        }


        /// <summary>
        /// Returns a Boolean value indicating whether the field holds a NULL value
        /// </summary>
        /// <param name="iField">The index to use</param>
        /// <returns>True if NULL value is inserted in the field,false otherwise</returns>
        public bool IsFieldBlank(int iField)
        {
            // state is not used; only the DBNull test decides.
            DataColumn state = table.Columns[iField];
            object val = curRow[iField];
            if (val == System.DBNull.Value)
            {
                return true;
            }
            return false;
        }



        /// <summary>
        /// Inserts the value into the specified Field index
        /// </summary>
        /// <param name="iField">The index to use for inserting the value</param>
        /// <param name="val">Value to insert in the field</param>
        /// <param name="aType">The type of the value to insert</param>
        protected virtual void PutFieldValue(int iField, object val, Type aType)
        {
            // The type must match the column's DataType exactly; no conversion is made, so an
            // Int32 value is refused by an Int64 column. A successful write marks the column
            // "changed" so the next UPDATE includes it.
            try
            {
                if (table.Columns[iField].DataType == aType)
                {
                    curRow[iField] = val;
                    table.Columns[iField].ExtendedProperties["changed"] = "";
                    return;
                }
            }
            catch (System.IndexOutOfRangeException e)
            {
                throw e;
            }
            throw new AlfaCoreException(errWriteMessage);
        }

        /// <summary>
        /// Inserts the value into the specified Field index.
        /// </summary>
        /// <param name="iField">The index of the field to insert the value</param>
        /// <param name="val">Value to insert in the field</param>
        public virtual void PutStringField(int iField, string val)
        {
            PutFieldValue(iField, val, Type.GetType("System.String"));
        }

        /// <summary>
        /// Inserts the value into the specified Field index.
        /// </summary>
        /// <param name="iField">The index of the field to insert the value</param>
        /// <param name="val">Value to insert in the field</param>
        public virtual void PutReferenceField(int iField, AlfaReference val)
        {
            string s = val.ToString();
            PutFieldValue(iField, s, Type.GetType("System.String"));
        }


        /// <summary>
        /// Inserts the value into the specified Field index.
        /// </summary>
        /// <param name="iField">The index of the field to insert the value</param>
        /// <param name="val">Value to insert in the field</param>
        public virtual void PutIntField(int iField, int val)
        {
            PutFieldValue(iField, val, Type.GetType("System.Int32"));
        }

        /// <summary>
        /// Inserts the value into the specified Field index.
        /// </summary>
        /// <param name="iField">The index of the field to insert the value</param>
        /// <param name="val">Value to insert in the field</param>
        public virtual void PutLongField(int iField, long val)
        {
            PutFieldValue(iField, val, Type.GetType("System.Int64"));
        }

        /// <summary>
        /// Inserts the value into the specified Field index.
        /// </summary>
        /// <param name="iField">The index of the field to insert the value</param>
        /// <param name="val">Value to insert in the field</param>
        public virtual void PutDateTimeField(int iField, DateTime val)
        {
            PutFieldValue(iField, val, Type.GetType("System.DateTime"));
        }

        /// <summary>
        /// Inserts the value into the specified Field index.
        /// </summary>
        /// <param name="iField">The index of the field to insert the value</param>
        /// <param name="val">Value to insert in the field</param>
        /// <param name="prec">Precision</param>
        public virtual void PutFloatField(int iField, float val, int prec)
        {
            // The float is given to a double column, but PutFieldValue compares val's Type
            // argument and not the float itself, and prec is not used.
            PutFieldValue(iField, val, Type.GetType("System.Double"));
        }

        /// <summary>
        /// Inserts the value into the specified Field index.
        /// </summary>
        /// <param name="iField">The index of the field to insert the value</param>
        /// <param name="val">Value to insert in the field</param>
        public virtual void PutDoubleField(int iField, double val)
        {
            PutFieldValue(iField, val, Type.GetType("System.Double"));
        }

        /// <summary>
        /// Inserts the value into the specified Field index.
        /// </summary>
        /// <param name="iField">The index of the field to insert the value</param>
        /// <param name="val">Value to insert in the field</param>
        public virtual void PutBoolField(int iField, bool val)
        {
            PutFieldValue(iField, val, Type.GetType("System.Boolean"));
        }

        /// <summary>
        /// Inserts the value into the specified Field index.
        /// </summary>
        /// <param name="iField">The index of the field to insert the value</param>
        /// <param name="val">Value to insert in the field</param>
        public virtual void PutByteField(int iField, byte val)
        {
            try
            {
                if (table.Columns[iField].DataType == Type.GetType("System.Byte[]"))
                {
                    byte[] b = new byte[1];
                    b[0] = val;
                    curRow[iField] = b;
                    table.Columns[iField].ExtendedProperties["changed"] = "";
                    return;
                }
            }
            catch (System.IndexOutOfRangeException e)
            {
                throw e;
            }

            throw new AlfaCoreException(errWriteMessage);
        }

        /// <summary>
        /// Inserts the value into the specified Field index.
        /// </summary>
        /// <param name="iField">The index of the field to insert the value</param>
        /// <param name="val">Value to insert in the field</param>
        public virtual void PutBytesField(int iField, byte[] val)
        {
            // The array must be exactly the column size, so shorter data has to be padded.
            if (GetFieldSize(iField) != val.Length)
            {
                throw new AlfaCoreException(Tr.Translate("The number of bytes must be equal to the column size in the database."));
            }
            PutFieldValue(iField, val, Type.GetType("System.Byte[]"));
        }


        /// <summary>
        /// Puts the NULL value into the specified Field index.
        /// </summary>
        /// <param name="iField">The index of the field to insert the value</param>
        public virtual void PutEmptyField(int iField)
        {
            // The column is marked "changed", so for an existing row this NULL is part of the
            // UPDATE.
            curRow[iField] = System.DBNull.Value;
            table.Columns[iField].ExtendedProperties["changed"] = "";
        }

        /// <summary>
        /// Inserts the value into the specified Field index. The change operation is referenced to the 
        /// buffer, so only by applying changes, buffer will be read. Buffer must be unchanged till applying changes.
        /// </summary>
        /// <param name="iField">The index of the field to insert the value</param>
        /// <param name="val">Value to insert in the field</param>
        public virtual void PutBlobFieldAsReference(int iField, AlfaBuffer val)
        {
            try
            {
                if (table.Columns[iField].DataType == Type.GetType("System.Byte[]"))
                {
                    // The buffer's array is stored itself, not copied; changes to it before
                    // ApplyChanges show up in what is saved.
                    curRow[iField] = val.GetBuffer();
                    table.Columns[iField].ExtendedProperties["changed"] = "";
                    return;
                }
            }
            catch (System.IndexOutOfRangeException e)
            {
                throw e;
            }
            throw new AlfaCoreException(errWriteMessage);
        }

        /// <summary>
        /// Inserts the value into the specified Field index.
        /// </summary>
        /// <param name="iField">The index of the field to insert the value</param>
        /// <param name="val">Value to insert in the field</param>
        public virtual void PutBlobField(int iField, AlfaBuffer val)
        {
            try
            {
                if (table.Columns[iField].DataType == Type.GetType("System.Byte[]"))
                {
                    // The current size is taken before Reset, and then that many bytes are read
                    // from the start.
                    int sz = val.Size;
                    val.Reset();
                    curRow[iField] = val.GetBytes(sz);
                    table.Columns[iField].ExtendedProperties["changed"] = "";
                    return;
                }
            }
            catch (System.IndexOutOfRangeException e)
            {
                throw e;
            }
            throw new AlfaCoreException(errWriteMessage);
        }
		
        /// <summary>
        /// Inserts the value into the specified Field index.
        /// </summary>
        /// <param name="iField">The index of the field to insert the value</param>
        /// <param name="val">Value to insert in the field</param>
		/// <param name="aSize">size of the value in the buffer to be read (or -1)</param>
        public virtual void PutBlobField(int iField, AlfaBuffer val, int aSize)
        {
            try
            {
                if (table.Columns[iField].DataType == Type.GetType("System.Byte[]"))
                {
                    curRow[iField] = val.GetBytes(aSize);
                    table.Columns[iField].ExtendedProperties["changed"] = "";
                    return;
                }
            }
            catch (System.IndexOutOfRangeException e)
            {
                throw e;
            }
            throw new AlfaCoreException(errWriteMessage);
        }
		#region --- Disposable part ---

		/// <summary>
		/// IDisposable interface provider
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// IDisposable interface provider
		/// </summary>
	    public void Dispose(bool disposing)
        {
	        if (_disposed) return;
	        if(disposing)
	        {
		        // The connection comes from the database object and is disposed here too.
		        conn?.Dispose();
		        dSet?.Dispose();
		        table?.Dispose();
	        }
	        _disposed = true;
        }

		#endregion

        // members
        protected AlfaTableSchema schemaTbl;
        protected AlfaDatabase db;
        protected IDbConnection conn;
        /// <summary>
        /// Created by the database object in the constructor; its commands are set again on each
        /// Open, Execute and ApplyChanges.
        /// </summary>
        protected IDbDataAdapter da = null;
        protected DataSet dSet = new DataSet("AlfaSqlDataSet");
        protected DataTable table;  
        protected DataRow curRow;  
        /// <summary>
        /// Rows added but not yet saved; they are not in table.Rows.
        /// </summary>
        protected ArrayList newRows = new ArrayList();
        protected string tableName = "";
        protected int curIdx = -1;
        /// <summary>
        /// Name of the one table in dSet.
        /// </summary>
        protected const string sysTableName = "Table";
        protected string errReadMessage = "read from database failed reason : type of field and of readed value are different";
        protected string errWriteMessage = "write into database failed reason : type of field and of written value are different";
		private bool _disposed;

	}

}
