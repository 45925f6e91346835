using System;
using QuanoLix;
using System.Text;
using System.IO;
using System.Data;
using Microsoft.Data.SqlClient;
using System.Data.Common;

namespace AlfaCore;

/// <summary>
/// Класс, реализующий доступ к датасету в базе данных для чтения его записей.
/// </summary>
/// 
public abstract class AlfaDbReader : IAlfaDbCursor, IDisposable
{
    protected AlfaTableSchema schemaTbl = null;
    protected IDataReader reader = null;
    protected IDbCommand cmd = null;
    protected AlfaDatabase db = null;
    protected IDbConnection conn = null;
    /// <summary>
    /// Row counter, reset to -1 by Init and increased on each NextRecord call, including the call
    /// that finds no more rows.
    /// </summary>
    protected int currRow = -1;
    protected string errMessage = "read from database failed reason : type of field and of readed value are different";
    protected byte[] blobBuffer;
    /// <summary>
    /// Chunk size for blob reads. The blob loops stop on the first read shorter than this value, so
    /// a blob whose size is an exact multiple of it takes one extra read that returns 0 bytes.
    /// </summary>
    protected int BlobReadChunk = 65536;


    protected AlfaDbReader()
    { }

    protected AlfaDbReader(AlfaDatabase aDb)
    {
        db = aDb;
        conn = db.Connection;
        // Buffer shared by the blob methods of this instance, which overwrite it on every call.
        blobBuffer = new byte[BlobReadChunk];
    }

    public abstract void Open(string aTableName);

    public abstract void OpenAuditOrderBy(string aTableName);

    /// <summary>
    /// Признак закрытия рида.
    /// </summary>
    /// 
    public bool IsClosed
    {
        get
        {
            // Returns false when no query has been run yet, not only when the reader is open.
            return reader != null && reader.IsClosed;
        }
    }

    /// <summary>
    /// Закрыть dataset.
    /// </summary>
    /// 
    public virtual void Close()
    {
        LogHelper.WriteInfo(LogSubjects.Database, $"Reader.Close() for Connection {db.GetConnectionID(conn)}");

        StringBuilder finalMessage = new StringBuilder();
        try
        {
            // Uses a static lock, so Close calls from all reader instances are serialized against
            // each other.
            lock (LockObject)
            {
                // The command is cancelled before the reader is closed, so a reader that is still
                // streaming rows does not have to drain them first.
                cmd?.Cancel();
                reader?.Close();
                cmd?.Dispose();
            }
        }
        catch (Exception ex)
        {
            // Exceptions during close are logged and swallowed; callers in finally blocks never
            // see them.
            LogHelper.WriteDebug(LogSubjects.Database, "DbReader.Close internal exception: " + ex.Message, ex);
        }
        finally
        {
            if (!String.IsNullOrWhiteSpace(finalMessage.ToString()))
                LogHelper.WriteInfo(LogSubjects.Database, finalMessage.ToString());
        }
    }

    /// <summary>
    /// Выполнить генерированный запрос на выборку(select).
    /// </summary>
    /// <param name="selectSql"></param>
    /// 
    public virtual void Execute(string selectSql)
    {
        StartReadTransaction();
        selectSql = db.GetDriverSpecificSql(selectSql);
        cmd = db.CreateCommandObject(selectSql);
        // Sequential access means columns of a row must be read in increasing ordinal order, and a
        // column's bytes can only be read forward.
        reader = db.ExecuteReader(cmd, CommandBehavior.SequentialAccess);
        schemaTbl = new AlfaTableSchema(reader.GetSchemaTable());
    }

    /// <summary>
    /// Выполнить запрос на выборку (select) поготовленный заранее.
    /// </summary>
    /// <param name="command"></param>
    /// 
    public virtual void Execute(IDbCommand command)
    {
        this.StartReadTransaction();
        cmd = command;
        // The prepared command is always bound to the database's current connection, replacing any
        // connection it already had.
        cmd.Connection = db.Connection;
        reader = cmd.ExecuteReader(CommandBehavior.SequentialAccess);
        schemaTbl = new AlfaTableSchema(reader.GetSchemaTable());
    }

    protected abstract void StartReadTransaction();

    public virtual void Run_SelectWithDataTableInput(string selectText, string tmpTableParamName, string typeName, DataTable tmpTable)
    {
    }


    public virtual void ExecuteSelectStoredProcedure(string aStoredProcedure, NativeSqlParamArray aParams)
    {
        cmd = db.CreateCommandObject(aStoredProcedure);
        cmd.CommandType = CommandType.StoredProcedure;

        for (int i = 0; i < aParams.Count; i++)
        {
            IDbDataParameter param = db.CreateParameterObject();
            param.ParameterName = aParams[i].Name;

            // An empty or null parameter value is sent as SQL NULL, and every parameter is typed
            // as a string input.
            if (string.IsNullOrEmpty(aParams[i].Value))
                param.Value = DBNull.Value;
            else
                param.Value = aParams[i].Value;

            param.DbType = DbType.String;
            param.Direction = ParameterDirection.Input;
            cmd.Parameters.Add(param);
        }

        reader = db.ExecuteReader(cmd, CommandBehavior.SequentialAccess);

        // A null schema table means the procedure produced no result set, which is reported as an
        // error.
        DataTable resTable = reader.GetSchemaTable();
        if (resTable == null)
        {
            throw new AlfaCoreException(string.Format(Tr.Translate("Error in stored procedure: {0}. Stored procedure does not return data set."), aStoredProcedure));
        }

        schemaTbl = new AlfaTableSchema(resTable);
    }

    public virtual void ExecuteSelectStoredProcedure(IDbCommand aCmd)
    {
        cmd = aCmd;
        reader = db.ExecuteReader(cmd, CommandBehavior.SequentialAccess);

        DataTable resTable = reader.GetSchemaTable();
        if (resTable == null)
        {
            throw new AlfaCoreException(string.Format(Tr.Translate("Error in stored procedure: {0}. Stored procedure does not return data set."), cmd.CommandText));
        }

        schemaTbl = new AlfaTableSchema(resTable);
    }

    public void ReadTableSchema()
    {
        schemaTbl = new AlfaTableSchema(reader.GetSchemaTable());
    }

    public void ReadTableSchema(string aTableName)
    {
        schemaTbl = new AlfaTableSchema(reader.GetSchemaTable());
    }

    /// <summary>
    /// Возвращает имя поля по его порядковому номеру.
    /// </summary>
    /// <param name="iField">Порядковый номер поля.</param>
    /// 
    public string GetFieldName(int iField)
    {
        return schemaTbl.ColumnName(iField);
    }

    /// <summary>
    /// Возвращает номер поля по его имени.
    /// </summary>
    /// <param name="fldName">Имя поля, по которому требуется получить его номер.</param>
    /// <returns></returns>
    /// 
    public int GetFieldIndex(string fldName)
    {
        for (int i = 0; i < schemaTbl.ColCount; i++)
        {
            // Name matching ignores case using the invariant culture; -1 means no column has that
            // name.
            if (schemaTbl.ColumnName(i).Equals(fldName, StringComparison.InvariantCultureIgnoreCase))
            {
                return i;
            }
        }
        return -1;
    }

    /// <summary>
    /// Возвращает количество полей в датасете.
    /// </summary>
    /// 
    public int GetFieldsCount()
    {
        return schemaTbl.ColCount;
    }

    /// <summary>
    /// Возвращает тип поля по его номеру.
    /// </summary>
    /// <param name="iField">Порядковый номер поля.</param>
    /// 
    public Type GetFieldType(int iField)
    {
        return schemaTbl.SystemType(iField);
    }

    /// <summary>
    /// Возвращает десятичное смещение для NUMBER.
    /// </summary>
    /// <param name="iField"></param>
    /// <returns></returns>
    public int GetFieldNumericScale(int iField)
    {
        return schemaTbl.NumericScale(iField);
    }

    /// <summary>
    /// Возвращает код типа поля.
    /// </summary>
    /// <param name="iField">Порядковый номер поля.</param>
    /// 
    public int GetProviderType(int iField)
    {
        return schemaTbl.ProviderType(iField);
    }

    /// <summary>
    /// Возвращает размер поля.
    /// </summary>
    /// <param name="iField">Порядковый номер поля.</param>
    /// 
    public int GetFieldSize(int iField)
    {
        return schemaTbl.ColumnSize(iField);
    }

    /// <summary>
    /// Возвращает признак, возможно ли в текущем поле значение Null.
    /// </summary>
    /// <param name="iField">Порядковый номер поля.</param>
    ///
    public bool IsNullAllowed(int iField)
    {
        return schemaTbl.AllowDBNull(iField);
    }

    /// <summary>
    /// Открыть BLOB-поле для чтения.
    /// </summary>
    /// <param name="iField">Порядковый номер поля.</param>
    /// 
    public void OpenBlob(int iField)
    {

    }

    /// <summary>
    /// Закрыть BLOB-поле.
    /// </summary>
    /// <param name="iField">Порядковый номер поля.</param>
    /// 
    public void FreeBlob(int iField)
    {

    }

    /// <summary>
    /// Исполнить SQL-выражение.
    /// </summary>
    /// <param name="selectSql"></param>
    /// <param name="resMaxCount"></param>
    /// 
    public virtual void ExecuteWithLimit(string selectSql, int resMaxCount)
    {
        StartReadTransaction();

        selectSql = db.GetDriverSpecificSql(selectSql);
        
        string newSql = db.GetSqlWithLimit(selectSql, resMaxCount);
        cmd = db.CreateCommandObject(newSql);
        reader = db.ExecuteReader(cmd, CommandBehavior.SequentialAccess);
        schemaTbl = new AlfaTableSchema(reader.GetSchemaTable());
    }

    /// <summary>
    /// Перейти к следующей записи датасета.
    /// </summary>
    /// 
    public virtual bool NextRecord()
    {
        currRow++;
        return reader.Read();
    }

    /// <summary>
    /// Перейти в начало датасета.
    /// </summary>
    /// 
    public void Init()
    {
        // Only resets the counter; the underlying reader cannot move backward, so this does not
        // rewind the rows.
        currRow = -1;
    }

    /// <summary>
    /// Не используется.
    /// </summary>
    /// 
    public void Clear()
    {

    }

    /// <summary>
    /// Вернуть значение ссылочного поля.
    /// </summary>
    /// <param name="iField">Порядковый номер поля.</param>
    /// <param name="isBlank">Признак, NULL или нет.</param>
    /// 
    public virtual AlfaReference GetReferenceField(int iField, out bool isBlank)
    {
        try
        {
            if (reader.IsDBNull(iField))
            {
                isBlank = true;
                return AlfaReference.Empty;
            }

            isBlank = false;
            // A reference is built from the column's string value, so the column must hold text.
            return new AlfaReference(reader.GetString(iField));
        }
        catch (IndexOutOfRangeException e)
        {
            throw e;
        }
    }

    /// <summary>
    /// Вернуть значение строкового поля.
    /// </summary>
    /// <param name="iField">Порядковый номер поля.</param>
    /// <param name="isBlank">Признак, NULL или нет.</param>
    /// 
    public virtual string GetStringField(int iField, out bool isBlank)
    {
        try
        {
            if (reader.IsDBNull(iField))
            {
                isBlank = true;
                return "";
            }

            isBlank = false;

            // Invalid XML characters are stripped only when the database alias enables it, and
            // only for non-empty values.
            if (db.Alias != null && db.Alias.DBCleanInvalidChars)
            {
                string result = reader.GetString(iField);
                if (!string.IsNullOrEmpty(result))
                {
                    result = result.CleanInvalidXmlChars();
                }
                return result;
            }

            return reader.GetString(iField);
        }
        catch (IndexOutOfRangeException e)
        {
            throw e;
        }
    }

    /// <summary>
    /// Вернуть значение текстового поля.
    /// </summary>
    /// <param name="iField">Порядковый номер поля.</param>
    /// <param name="isBlank">Признак, NULL или нет.</param>
    /// 
    public virtual string GetTextField(int iField, out bool isBlank)
    {
        return GetStringField(iField, out isBlank);
    }

    /// <summary>
    /// Вернуть значение текстового поля.
    /// </summary>
    /// <param name="iField">Порядковый номер поля.</param>
    /// <param name="isBlank">Признак, NULL или нет.</param>
    /// <param name="aStr">Получаемое значение.</param>
    /// 
    public virtual void GetTextField(int iField, out bool isBlank, ref string aStr)
    {
        aStr = GetStringField(iField, out isBlank);
    }

    /// <summary>
    /// Вернуть значение целочисленного поля.
    /// </summary>
    /// <param name="iField">Порядковый номер поля.</param>
    /// <param name="isBlank">Признак, NULL или нет.</param>
    /// 
    public virtual int GetIntField(int iField, out bool isBlank)
    {
        try
        {
            if (reader.IsDBNull(iField))
            {
                isBlank = true;
                // NULL returns the type's minimum value as a sentinel, so callers must test
                // isBlank rather than the returned number.
                return int.MinValue;
            }

            isBlank = false;
            return reader.GetInt32(iField);
        }
        catch (IndexOutOfRangeException e)
        {
            throw e;
        }
    }

    /// <summary>
    /// Вернуть значение целочисленного поля.
    /// </summary>
    /// <param name="iField">Порядковый номер поля.</param>
    /// <param name="isBlank">Признак, NULL или нет.</param>
    /// 
    public virtual long GetInt64Field(int iField, out bool isBlank)
    {
        try
        {
            if (reader.IsDBNull(iField))
            {
                isBlank = true;
                return long.MinValue;
            }

            isBlank = false;
            return reader.GetInt64(iField);
        }
        catch (IndexOutOfRangeException e)
        {
            throw e;
        }
    }

    public virtual long GetLongField(int iField, out bool isBlank)
    {
        try
        {
            if (reader.IsDBNull(iField))
            {
                isBlank = true;
                return long.MinValue;
            }

            isBlank = false;
            return reader.GetInt64(iField);
        }
        catch (IndexOutOfRangeException e)
        {
            throw e;
        }
    }

    /// <summary>
    /// Вернуть значение datetime-поля.
    /// </summary>
    /// <param name="iField">Порядковый номер поля.</param>
    /// <param name="isBlank">Признак, NULL или нет.</param>
    /// 
    public virtual DateTime GetDateTimeField(int iField, out bool isBlank)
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
        catch (IndexOutOfRangeException e)
        {
            throw e;
        }
    }

    /// <summary>
    /// Вернуть значение поля single.
    /// </summary>
    /// <param name="iField">Порядковый номер поля.</param>
    /// <param name="isBlank">Признак, NULL или нет.</param>
    /// 
    public virtual float GetSingleField(int iField, out bool isBlank)
    {
        try
        {
            if (reader.IsDBNull(iField))
            {
                isBlank = true;
                return float.MinValue;
            }

            isBlank = false;
            return reader.GetFloat(iField);
        }
        catch (IndexOutOfRangeException e)
        {
            throw e;
        }

    }

    /// <summary>
    /// Вернуть значение числового поля с плавающей точкой.
    /// </summary>
    /// <param name="iField">Порядковый номер поля.</param>
    /// <param name="isBlank">Признак, NULL или нет.</param>
    /// 
    public virtual float GetFloatField(int iField, out bool isBlank)
    {
        try
        {
            if (reader.IsDBNull(iField))
            {
                isBlank = true;
                return float.MinValue;
            }

            isBlank = false;
            // The column is read as a double and narrowed, so precision beyond float is lost.
            return Convert.ToSingle(reader.GetDouble(iField));
        }
        catch (IndexOutOfRangeException e)
        {
            throw e;
        }
    }

    /// <summary>
    /// Вернуть значение поля double.
    /// </summary>
    /// <param name="iField">Порядковый номер поля.</param>
    /// <param name="isBlank">Признак, NULL или нет.</param>
    /// 
    public virtual double GetDoubleField(int iField, out bool isBlank)
    {
        try
        {
            if (reader.IsDBNull(iField))
            {
                isBlank = true;
                return double.MinValue;
            }

            isBlank = false;

            // Only double and decimal columns are accepted; any other type falls through to the
            // error below.
            switch (Type.GetTypeCode(reader.GetFieldType(iField)))
            {
                case TypeCode.Double: return reader.GetDouble(iField);
                case TypeCode.Decimal: return Convert.ToDouble(reader.GetDecimal(iField));
            }
        }
        catch (IndexOutOfRangeException e)
        {
            throw e;
        }
        throw new AlfaCoreException(errMessage);
    }

    /// <summary>
    /// Вернуть значение поля bool.
    /// </summary>
    /// <param name="iField">Порядковый номер поля.</param>
    /// <param name="isBlank">Признак, NULL или нет.</param>
    /// 
    public virtual bool GetBoolField(int iField, out bool isBlank)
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
        catch (IndexOutOfRangeException e)
        {
            throw e;
        }
    }

    /// <summary>
    /// Вернуть вначение поля byte.
    /// </summary>
    /// <param name="iField">Порядковый номер поля.</param>
    /// <param name="isBlank">Признак, NULL или нет.</param>
    public virtual byte GetByteField(int iField, out bool isBlank)
    {
        try
        {
            if (reader.IsDBNull(iField))
            {
                isBlank = true;
                return 0;
            }
            isBlank = false;

            byte[] buf = new byte[1];

            // Reads only the first byte of a binary column.
            reader.GetBytes(iField, 0L, buf, 0, 1);

            return buf[0];
        }
        catch (IndexOutOfRangeException e)
        {
            throw e;
        }
    }

    /// <summary>
    /// Вернуть значение поля byte.
    /// </summary>
    /// <param name="iField">Порядковый номер поля.</param>
    /// <param name="isBlank">Признак, NULL или нет.</param>
    public virtual byte[] GetBytesField(int iField, out bool isBlank)
    {
        try
        {
            if (reader.IsDBNull(iField))
            {
                isBlank = true;
                return null;
            }
            isBlank = false;
            // The array is sized from the schema's column size, not from the actual length of the
            // value in this row.
            byte[] buf = new byte[GetFieldSize(iField)];

            reader.GetBytes(iField, 0L, buf, 0, buf.Length);

            return buf;
        }
        catch (IndexOutOfRangeException e)
        {
            throw e;
        }
    }

    /// <summary>
    /// Порционное чтение бинарных данных. Например, чтение фотографии из таблицы.
    /// </summary>
    /// <param name="iField">Порядковый номер поля.</param>
    /// <param name="isBlank">Признак, NULL или нет.</param>
    /// <param name="anOffset">Смещение от начала прочитанного буфера.</param>
    /// <param name="aBuffer">Буфер, в который складываем результат.</param>
    /// <param name="aStartIndex">Индекс в буфере, с которого начинается складывание результата.</param>
    /// <param name="aCount">Размер блока данных для чтения.</param>
    /// 
    public virtual int GetBinaryFieldPart(int iField, out bool isBlank, long anOffset, byte[] aBuffer, int aStartIndex, int aCount)
    {
        if (reader.IsDBNull(iField))
        {
            isBlank = true;
            return 0;
        }

        isBlank = false;
        // Returns the number of bytes actually copied, which can be less than aCount at the end of
        // the data.
        return Convert.ToInt32(reader.GetBytes(iField, anOffset, aBuffer, aStartIndex, aCount));
    }

    /// <summary>
    /// Вернуть значение blob-поля.
    /// </summary>
    /// <param name="iField">Порядковый номер поля.</param>
    /// <param name="aBuffer">Буфер, в который читается значение поля.</param>
    /// <param name="isBlank">Признак, NULL или нет.</param>
    /// 
    public virtual int GetBlobField(int iField, AlfaBuffer aBuffer, out bool isBlank)
    {
        try
        {
            if (reader.IsDBNull(iField))
            {
                isBlank = true;
                return 0;
            }
            isBlank = false;

            int totalSize = 0;
            int currSize = BlobReadChunk;

            while (currSize == BlobReadChunk)
            {
                // Each chunk is appended to the buffer, and the loop ends on the first short read.
                // For example, 150000 bytes are read as 65536, 65536 and 18928.
                currSize = (int)reader.GetBytes(iField, totalSize, blobBuffer, 0, BlobReadChunk);
                aBuffer.Put(blobBuffer, currSize);
                totalSize += currSize;

            }
            // The buffer position is rewound so that callers read it from the start.
            aBuffer.Reset();
            return totalSize;
        }
        catch (IndexOutOfRangeException e)
        {
            throw e;
        }
    }

    /// <summary>
    /// Вернуть значение blob-поля.
    /// </summary>
    /// <param name="iField">Порядковый номер поля.</param>
    /// <param name="aStream">Поток, в который читается значение поля.</param>
    /// <param name="isBlank">Признак, NULL или нет.</param>
    /// 
    public virtual int GetBlobField(int iField, Stream aStream, out bool isBlank)
    {
        try
        {
            if (reader.IsDBNull(iField))
            {
                isBlank = true;
                return 0;
            }
            isBlank = false;

            int offset = 0;
            int blobBufferOffset = 0;
            int totalSize = 0;
            int currSize = BlobReadChunk;

            while (currSize == BlobReadChunk)
            {
                currSize = (int)reader.GetBytes(iField, offset, blobBuffer, blobBufferOffset, BlobReadChunk);
                totalSize += currSize;
                offset += currSize;

                aStream.Write(blobBuffer, 0, currSize);
            }

            return totalSize;
        }
        catch (IndexOutOfRangeException e)
        {
            throw e;
        }
    }

    /// <summary>
    /// Вернуть размер данных в поле.
    /// </summary>
    /// <param name="iField">Порядковый номер поля.</param>
    /// 
    public virtual int GetBlobSize(int iField)
    {
        try
        {
            if (reader.IsDBNull(iField))
            {
                return 0;
            }

            int totalSize = 0;
            int blobSize = 0;
            int currSize = BlobReadChunk;

            while (currSize == BlobReadChunk)
            {
                // Reads the whole value only to count its length. With sequential access the bytes
                // cannot be read again afterward.
                currSize = (int)reader.GetBytes(iField, totalSize, blobBuffer, blobSize, BlobReadChunk);
                totalSize += currSize;
            }
            return totalSize;
        }
        catch (IndexOutOfRangeException e)
        {
            throw e;
        }
    }

    public int ReadBlob(int iField, AlfaBuffer aBuffer, int offset, int size)
    {
        if (reader.IsDBNull(iField))
        {
            return 0;
        }
        // Allocates a new array on every call. The offset counts from the start of the field, and
        // nothing is appended when 0 bytes are read.
        byte[] buff = new byte[size];
        int bytesRead = (int)reader.GetBytes(iField, offset, buff, 0, size);
        if (bytesRead != 0)
            aBuffer.Put(buff, bytesRead);

        return bytesRead;
    }

    public byte[] ReadBlob(int iField)
    {
        if (reader.IsDBNull(iField))
            return null;

        // Loads the whole value at once and assumes the column holds binary data.
        return (byte[])reader.GetValue(iField);
    }

    /// <summary>
    /// Признак, пустое поле или нет.
    /// </summary>
    /// 
    public virtual bool IsFieldBlank(int iField)
    {
        // Always returns false; use the isBlank output of the getters to test for NULL.
        return false;
    }

    /// <summary>
    /// Получить массив значений.
    /// </summary>
    /// 
    public virtual AlfaValArray GetAllValues()
    {
        AlfaValArray values = new AlfaValArray(GetFieldsCount());
        GetAllValues(values);
        return values;
    }

    /// <summary>
    /// Получить все значения.
    /// </summary>
    /// 
    /// <param name="values"></param>
    public virtual void GetAllValues(AlfaValArray values)
    {
        // Values are appended in column order and in one forward pass, which is the order
        // sequential access requires.
        values.Clear();

        int fieldsCount = GetFieldsCount();

        for (int i = 0; i < fieldsCount; i++)
        {
            bool b;
            Type type = GetFieldType(i);
            TypeCode tType = Type.GetTypeCode(type);
            switch (tType)
            {
                case TypeCode.String:
                    string strTmp = GetStringField(i, out b);
                    AlfaStrValue val = new AlfaStrValue();
                    if (!b)
                        val.Set(strTmp);
                    // NULL columns still add a value object that is left unset, so the array has
                    // exactly one entry per column.
                    values.Add(val); continue;

                case TypeCode.Int32:
                    int intTmp = GetIntField(i, out b);
                    AlfaIntValue val1 = new AlfaIntValue();
                    if (!b)
                        val1.Set(intTmp);
                    values.Add(val1); continue;

                case TypeCode.Double:
                case TypeCode.Decimal:
                    double doubleTmp = GetDoubleField(i, out b);
                    AlfaRealValue val2 = new AlfaRealValue();
                    if (!b)
                        val2.Set(doubleTmp);
                    values.Add(val2);
                    continue;

                case TypeCode.DateTime:
                    DateTime dateTimeTmp = GetDateTimeField(i, out b);
                    AlfaDateTimeValue val3 = new AlfaDateTimeValue();
                    if (!b)
                        val3.Set(dateTimeTmp);
                    values.Add(val3);
                    continue;

                case TypeCode.Boolean:
                    bool boolTmp = GetBoolField(i, out b);
                    AlfaBoolValue val4 = new AlfaBoolValue();
                    if (!b)
                        val4.Set(boolTmp);
                    values.Add(val4);
                    continue;
            }

            // Types not handled by the switch are compared by exact type. Columns of any other
            // type add no entry, which shifts the positions of all later values.
            if (type == System.Type.GetType("System.Byte[]"))
            {
                using AlfaBuffer aBuf = new AlfaBuffer();

                AlfaBufferValue val5 = null;

                GetBlobField(i, aBuf, out b);
                // A buffer value is added only in the non-NULL case, because the Add call shares a
                // line with the else branch. A NULL blob therefore adds no entry.
                if (b) val5 = new AlfaBufferValue();
                else val5 = new AlfaBufferValue(aBuf); values.Add(val5);

            }
            else if (type == System.Type.GetType("System.Single"))
            {
                // Single columns go through GetDoubleField, whose type switch accepts only Double
                // and Decimal.
                double floatTmp = GetDoubleField(i, out b);
                AlfaRealValue val6 = new AlfaRealValue();
                if (!b)
                    val6.Set(floatTmp);
                values.Add(val6);
            }
            else if (type == System.Type.GetType("System.Int64"))
            {
                long longTmp = GetInt64Field(i, out b);
                AlfaIntValue val7 = new AlfaIntValue();
                if (!b)
                    val7.Set(longTmp);
                values.Add(val7);
            }
        }
    }

    #region IDisposable
    private bool _disposed = false;

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    protected static readonly object LockObject = new object();

    private void Dispose(bool disposing)
    {
        if (_disposed)
            return;

        if (disposing)
        {
            // Close may already have run; disposing the reader and command again and then clearing
            // them leaves this instance unusable.
            Close();

            reader?.Dispose();
            cmd?.Dispose();

            reader = null;
            cmd = null;
        }
        _disposed = true;
    }
    #endregion
}
