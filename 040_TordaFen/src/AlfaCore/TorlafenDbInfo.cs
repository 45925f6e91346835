/*
 * Stores and loads one descriptor record for a database in the table ALFADBSYS. CreateTable builds
 * that table with its columns in the order of the COL_ indices; Write empties it and inserts one
 * row from the fields; Read loads the first row back. Which optional columns Write fills depends
 * on the running AdbVersion, while which ones Read loads depends on the version string stored in
 * the row. ReadCultureManagerContent fetches only the multiculture XML column, and PutIntoStream
 * and GetFromStream carry the same descriptor through a binary stream in a fixed field sequence.
 */
using System;
using System.Reflection.Metadata;
using System.Text;

using QuanoLix;
using System.IO;

namespace AlfaCore;

/// <summary>
/// Описатель базы данных.
/// </summary>

public sealed class AlfaDbInfo
{
    /// <summary>
    /// Name of the system table used by every table operation in this class.
    /// </summary>
    public const string DBTableName = "ALFADBSYS";

    /// <summary>
    /// Database whose connection, readers, writers and model source every method except EmptyTable
    /// works through.
    /// </summary>
    private AlfaDatabase db;
    private string name = "";
    private DateTime creationDate = DateTime.MinValue;
    private string dbVer = "";
    private string progVer = "";
    private string companyId = "";
    private string build = "";
    private string comments = "";
    private DateTime lastAccess = DateTime.MinValue;
    /// <summary>
    /// Fallback rights-array size, used when the stored or assigned size is zero, negative or NULL.
    /// </summary>
    private int defUsrRightsSize = 128;
    private int usrRightsSize = 128;
    public string Configuration { get; set; } = "";
    /// <summary>
    /// State and LastOperation are fields rather than properties, so Read and GetFromStream can
    /// pass them straight to Enum.TryParse as out arguments.
    /// </summary>
    public DatabaseStates State;
    public DatabaseOperations LastOperation;
    public string LastError = "";
    public string RepositoryInfo = "";    
    public string System1 = "";

    public AlfaDbInfo(AlfaDatabase aDb)
    {
        db = aDb;
    }

    /// <summary>
    /// Размер массива прав пользователя.
    /// </summary>
    /// 
    public int UserRightsSize
    {
        get
        {
            return usrRightsSize;
        }
        set
        {
            usrRightsSize = value;
        }
    }

    /// <summary>
    /// Версия программы.
    /// </summary>
    /// 
    public string ProgramVersion
    {
        get
        {
            return progVer;
        }
        set
        {
            progVer = value;
        }
    }

    /// <summary>
    /// Идентификатор компании, владеющей данной базой.
    /// </summary>
    /// 
    public string CompanyID
    {
        get
        {
            return companyId;
        }
        set
        {
            companyId = value;
        }
    }

    /// <summary>
    /// Номер сборки основной программы.
    /// </summary>
    /// 
    public string Build
    {
        get
        {
            return build;
        }
        set
        {
            build = value;
        }
    }

    /// <summary>
    /// Дата и время последнего обращения в базу.
    /// </summary>
    /// 
    public DateTime LastAccess
    {
        get
        {
            return lastAccess;
        }
        set
        {
            lastAccess = value;
        }
    }

    /// <summary>
    /// Дата создания базы.
    /// </summary>
    /// 
    public DateTime CreationDate
    {
        get
        {
            return creationDate;
        }
        set
        {
            creationDate = value;
        }
    }

    /// <summary>
    /// Версия СУБД.
    /// </summary>
    /// 
    public string DbVersion
    {
        get
        {
            return dbVer;
        }
        set
        {
            dbVer = value;
        }
    }


    /// <summary>
    /// Комментарии.
    /// </summary>
    /// 
    public string Comments
    {
        get
        {
            return comments;
        }
        set
        {
            comments = value;
        }
    }

    /// <summary>
    /// Создать системную таблицу базы.
    /// </summary>
    /// <returns></returns>
    /// 
    public bool CreateTable()
    {
        // Columns are added in the same order as the COL_ constants, so index 0 is DBNAME and
        // index 13 is MMREPO_INFO; inserting or reordering a column here shifts every index used
        // by Write and Read.
        AlfaDbTable table = new AlfaDbTable(DBTableName);
        table.AddColumn(new AlfaDbColumn("DBNAME", AlfaDbColumnType.String, 32));
        table.AddColumn(new AlfaDbColumn("CREATIONDATE", AlfaDbColumnType.Date));
        table.AddColumn(new AlfaDbColumn("DBVERSION", AlfaDbColumnType.String, 32));
        table.AddColumn(new AlfaDbColumn("PROGVER", AlfaDbColumnType.String, 32));
        table.AddColumn(new AlfaDbColumn("BUILD", AlfaDbColumnType.String, 32));
        table.AddColumn(new AlfaDbColumn("LASTACCESS", AlfaDbColumnType.Date));
        table.AddColumn(new AlfaDbColumn("USERRIGHTSSIZE", AlfaDbColumnType.Integer));
        table.AddColumn(new AlfaDbColumn("COMMENTS", AlfaDbColumnType.String, 255));
        table.AddColumn(new AlfaDbColumn("MULTICULTURE", AlfaDbColumnType.Text));
        table.AddColumn(new AlfaDbColumn("DBSTATE", AlfaDbColumnType.String, 64));
        table.AddColumn(new AlfaDbColumn("LAST_OPERATION", AlfaDbColumnType.String, 64));
        table.AddColumn(new AlfaDbColumn("LAST_ERROR", AlfaDbColumnType.Text));
        table.AddColumn(new AlfaDbColumn("CONFIGURATION", AlfaDbColumnType.String, 512));
        table.AddColumn(new AlfaDbColumn("MMREPO_INFO", AlfaDbColumnType.Text));
        db.ExecuteSql(db.GetTableCreateSqlQuery(table));
        // Returns true whenever ExecuteSql returns; there is no other result path.
        return true;
    }

    /// <summary>
    /// Удалить системную таблицу базы.
    /// </summary>
    /// 
    public void DeleteTable()
    {
        db.DeleteTable(DBTableName);
    }

    /// <summary>
    /// Очистить системную таблицу базы.
    /// </summary>
    /// <param name="aDb"></param>
	public void EmptyTable(AlfaDatabase aDb)
    {
        // Works on the database passed in, not on the one given to the constructor.
        aDb.EmptyTable(DBTableName);
    }

    /// <summary>
    /// Записать основную запись в системную таблицу базы.
    /// </summary>
    /// 
    public void Write()
    {
        // Clearing first keeps the table at a single descriptor row, which is the row Read takes
        // as its first record.
        db.EmptyTable(DBTableName);
        AlfaDbWriter wr = null;
        try
        {
            // The writer starts as null so the finally block can tell whether CreateWriter
            // succeeded before closing it.
            wr = db.CreateWriter(DbWriteOperation.Insert);
            wr.Open(DBTableName);
            wr.AddRecord();

            if (name != "")
                wr.PutStringField(0, name);
            else
                wr.PutEmptyField(0);

            if (creationDate != DateTime.MinValue)
                wr.PutDateTimeField(1, creationDate);
            else
                wr.PutEmptyField(1);

            // An empty version is replaced by the running AdbVersion as text, because Read later
            // parses this column as an integer to decide which later columns exist.
            if (dbVer != "")
                wr.PutStringField(2, dbVer);
            else
                wr.PutStringField(2, AlfaRunTimeEnv.AdbVersion.ToString());

            if (progVer != "")
                wr.PutStringField(3, progVer);
            else
                wr.PutEmptyField(3);

            if (build != "")
                wr.PutStringField(4, build);
            else
                wr.PutEmptyField(4);

            if (lastAccess != DateTime.MinValue)
                wr.PutDateTimeField(5, lastAccess);
            else
                wr.PutEmptyField(5);

            // A size of 0 or less is stored as 128 instead, matching the fallback Read applies.
            if (usrRightsSize > 0)
                wr.PutIntField(6, usrRightsSize);
            else
                wr.PutIntField(6, defUsrRightsSize);

            if (comments != "")
                wr.PutStringField(COL_COMMENTS, comments);
            else
                wr.PutEmptyField(COL_COMMENTS);

            // The multiculture XML is written on every call, whatever the version.
            string buf = db.ModelSource.MultiCultureManager.WriteXml();
            wr.PutStringField(COL_MULTICULTURE, buf);

            // State columns are written only when the running AdbVersion is at least 10060001; on
            // lower versions those columns are left unset by this writer.
            if (AlfaRunTimeEnv.AdbVersion >= 10060001)
            {
                // The enum name is stored as text, and Read turns it back with Enum.TryParse.
                wr.PutStringField(COL_DBSTATE, State.ToString());
                if (LastOperation != DatabaseOperations.None)
                    wr.PutStringField(COL_LASTOPERATION, LastOperation.ToString());
                else
                    wr.PutEmptyField(COL_LASTOPERATION);

                if (!string.IsNullOrWhiteSpace(LastError))
                    wr.PutStringField(COL_LASTERROR, LastError);
                else
                    wr.PutEmptyField(COL_LASTERROR);

                if (!string.IsNullOrWhiteSpace(Configuration))
                    wr.PutStringField(COL_CONFIG, Configuration);
                else
                    wr.PutEmptyField(COL_CONFIG);
            }

            if (AlfaRunTimeEnv.AdbVersion >= 10070001)
            {
                // RepositoryInfo is stored encrypted as a string; Read decrypts the same column
                // with the matching manager call.
                string encryptedString = QuanoLix.Cryptography.AlfaSymmetricCryptographyManager.EncryptDataToString(RepositoryInfo);
                wr.PutStringField(COL_MMREPO, encryptedString);
            }

            // Changes are applied before the finally block closes the writer.
            wr.ApplyChanges();
        }
        finally
        {
            wr?.Close();
        }
    }

    /// <summary>
    /// Прочитать основную запись из системной таблицы базы.
    /// </summary>
    /// 
    public bool Read()
    {
        AlfaDbReader rd = null;
        rd = db.CreateReader();
        rd.Open(DBTableName);
        try
        {
            // Resets the row counter to -1 before stepping to the first record.
            rd.Init();
            // Only the first record is used; with an empty table all fields keep their previous
            // values and the method still returns true.
            if (rd.NextRecord())
            {
                bool b = false;
                name = rd.GetStringField(COL_NAME, out b);
                creationDate = rd.GetDateTimeField(COL_CREATIONDATE, out b);
                dbVer = rd.GetStringField(COL_DBVERSION, out b);
                progVer = rd.GetStringField(COL_PROGVERSION, out b);
                build = rd.GetStringField(COL_BUILD, out b);
                lastAccess = rd.GetDateTimeField(COL_LASTACCESS, out b);
                // A NULL column returns int.MinValue with b set, so both NULL and values like 0 or
                // -5 end up as 128.
                usrRightsSize = rd.GetIntField(COL_USERRIGHTSSIZE, out b);
                if (b || usrRightsSize <= 0)
                    usrRightsSize = defUsrRightsSize;

                comments = rd.GetStringField(COL_COMMENTS, out b);

                int adbVersion;
                // The stored version text decides the layout; for example "10060005" gives
                // 10060005 and loads the state columns, while "1.0" or "" fails to parse and gives
                // 0, skipping both optional blocks.
                if (!int.TryParse(dbVer, out adbVersion))
                    adbVersion = 0;

                if (adbVersion >= 10060001)
                {
                    // A blank or unknown state name falls back to Empty, and an unknown operation
                    // name falls back to None.
                    if (!Enum.TryParse<DatabaseStates>(rd.GetStringField(COL_DBSTATE, out b), out State))
                        State = DatabaseStates.Empty;

                    if (!Enum.TryParse<DatabaseOperations>(rd.GetStringField(COL_LASTOPERATION, out b), out LastOperation))
                        LastOperation = DatabaseOperations.None;

                    LastError = rd.GetStringField(COL_LASTERROR, out b);
                    Configuration = rd.GetStringField(COL_CONFIG, out b);
                }

                if (adbVersion >= 10070001)
                {
                    string encryptedString = rd.GetStringField(COL_MMREPO, out b);
                    RepositoryInfo = QuanoLix.Cryptography.AlfaSymmetricCryptographyManager.DecryptDataFromString(encryptedString);
                }
            }

            // The stored value "1.0" becomes "500" after reading; adbVersion was already computed
            // as 0 from "1.0", so the rewrite does not change which columns this call loaded.
            if (dbVer.Equals("1.0"))
            {
                dbVer = "500";
            }

        }
        finally
        {
            rd.Close();
        }
        return true;
    }

    /// <summary>
    /// Прочитать только информацию для Multiclture Manager.
    /// </summary>
    /// 
    public string ReadCultureManagerContent()
    {
        // Stays empty when there is no record, no model source or multiculture manager, or a NULL
        // value in the column.
        string ret = "";
        AlfaDbReader rd = null;
        rd = db.CreateReader();
        rd.Open(DBTableName);
        try
        {
            rd.Init();
            if (rd.NextRecord())
            {
                bool b = false;
                int colIndex = COL_MULTICULTURE;

                if (db.ModelSource != null && db.ModelSource.MultiCultureManager != null)
                {
                    // The column type reported by the reader's schema decides the path: a string
                    // column is read directly, and any other type is read as a blob into a buffer
                    // and converted to a string.
                    if (rd.GetFieldType(colIndex) == typeof(string))
                    {
                        ret = rd.GetStringField(colIndex, out b);
                    }
                    else
                    {
                        using AlfaBuffer bf = new AlfaBuffer();
                        rd.OpenBlob(colIndex);
                        rd.GetBlobField(colIndex, bf, out b);
                        // b is true when the blob is NULL, and in that case ret keeps its empty
                        // value.
                        if (!b)
                        {
                            ret = bf.GetString();
                        }
                        rd.FreeBlob(colIndex);
                    }
                }
            }
        }
        finally
        {
            rd.Close();
        }
        return ret;
    }

    /// <summary>
    /// Записать описатель в поток.
    /// </summary>
    /// 
    /// <param name="aWriter"></param>
    public void PutIntoStream(BinaryWriter aWriter)
    {
        // The field sequence here must match the one GetFromStream reads; adding or moving a field
        // on one side shifts every later value read on the other.
        aWriter.Write(name);
        // Only the tick count is written, so GetFromStream rebuilds the date from ticks alone and
        // does not carry its DateTimeKind.
        aWriter.Write(creationDate.Ticks);
        aWriter.Write(dbVer);
        aWriter.Write(progVer);
        aWriter.Write(companyId);
        aWriter.Write(lastAccess.Ticks);
        aWriter.Write(usrRightsSize);
        aWriter.Write(comments);
        // The XML string is present in the stream only when AdbVersion is at least 505 and a
        // multiculture manager exists.
        if (AlfaRunTimeEnv.AdbVersion >= 505 && db.ModelSource != null && db.ModelSource.MultiCultureManager != null)
            aWriter.Write(db.ModelSource.MultiCultureManager.WriteXml());

        aWriter.Write(Configuration);
        aWriter.Write(State.ToString());
        aWriter.Write(LastError);
        aWriter.Write(LastOperation.ToString());
    }

    public void GetFromStream(BinaryReader aReader)
    {
        name = aReader.ReadString();
        creationDate = new DateTime(aReader.ReadInt64());
        dbVer = aReader.ReadString();
        progVer = aReader.ReadString();
        companyId = aReader.ReadString();
        lastAccess = new DateTime(aReader.ReadInt64());
        usrRightsSize = aReader.ReadInt32();
        comments = aReader.ReadString();
        // The manager is cleared before reading, so on versions below 505 it stays empty after
        // this call.
        if (db.ModelSource != null && db.ModelSource.MultiCultureManager != null)
        {
            db.ModelSource.MultiCultureManager.Clear();
            if (AlfaRunTimeEnv.AdbVersion >= 505)
                db.ModelSource.MultiCultureManager.ReadXml(aReader.ReadString());
        }

        // The four trailing values are read only when AdbVersion is at least 10060001; unparsable
        // names fall back to Empty and None as in Read.
        if (AlfaRunTimeEnv.AdbVersion >= 10060001)
        {
            Configuration = aReader.ReadString();
            if (!Enum.TryParse<DatabaseStates>(aReader.ReadString(), out State))
                State = DatabaseStates.Empty;
            LastError = aReader.ReadString();
            if (!Enum.TryParse<DatabaseOperations>(aReader.ReadString(), out LastOperation))
                LastOperation = DatabaseOperations.None;
        }
    }
    #region TableColumns

    /// <summary>
    /// Column indices of the system table in the order CreateTable adds its columns; both Write and
    /// Read address columns by these numbers.
    /// </summary>
    public const int COL_NAME = 0;
    public const int COL_CREATIONDATE = 1;
    public const int COL_DBVERSION = 2;
    public const int COL_PROGVERSION = 3;
    public const int COL_BUILD = 4;
    public const int COL_LASTACCESS = 5;
    public const int COL_USERRIGHTSSIZE = 6;
    public const int COL_COMMENTS = 7;
    public const int COL_MULTICULTURE = 8;
    public const int COL_DBSTATE = 9;
    public const int COL_LASTOPERATION = 10;
    public const int COL_LASTERROR = 11;
    public const int COL_CONFIG = 12;
    public const int COL_MMREPO = 13;

    #endregion
}
