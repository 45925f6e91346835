/*
 * Adapts the shared AlfaDatabase contract to an ODBC connection. The constructor and
 * CreateConnectionObject supply OdbcConnection instances, and the command and parameter factories
 * bind ODBC objects to that connection. CreateCursor, CreateReader and CreateWriter pass this
 * instance to the backend's own result-set classes. Most DDL, locking, security and maintenance
 * overrides either do nothing or throw NotSupportedException, so plain reads, parameterized writes
 * and column type mapping are what this class actually serves.
 */
using System;
using System.Data;
using AlfaCore;
using QuanoLix;
using System.Data.Odbc;

namespace BraraVio
{
  public class AlfaHadoopDatabase : AlfaDatabase
  {
    #region Construction
    
    public AlfaHadoopDatabase()
    {
      // Creates an unconfigured ODBC connection so conn is non-null and IsOpen can read its State;
      // CreateConnectionObject builds configured connections from a connection string.
      conn = new OdbcConnection();
    } 

    #endregion
    #region Common properties

    public override bool IsBlobManageable
    {
      get { return true; }
    }

    public override char ParamPrefix
    {
      // Prefixed to parameter names in CreateParameterObject and appended after "column=" in the
      // writer's UPDATE text, where it acts as the ODBC positional placeholder.
      get { return '?'; }
    }

    #endregion
    #region Prepare
    /// <summary>
    /// Nothing needs preparing, so this returns immediately.
    /// </summary>
    public override void PrepareDatabaseForBriritorOperations()
    {
    }

    #endregion

    #region ADO.NET wrapper methods

    public override int ExecuteArray(IDbCommand cmd, int aCount)
    {
      // Any request for array execution fails with NotSupportedException.
      throw new NotSupportedException();
    }

    #endregion
    #region Query language

    public override string GetDriverSpecificSql(string sql)
    {
      // SQL passes through unchanged; no dialect rewriting is applied.
      return sql;
    }

    #endregion

    #region DDL

    public override void RenameTable(string anOldName, string aNewName)
    {
      throw new NotSupportedException();
    }

    public override void RenameColumn(string aTableName, string anOldName, string aNewName)
    {
      throw new NotSupportedException();
    }

    #endregion
    #region Security management

    public override string GetConnectionDbUser(IDbConnection connection)
    {
      throw new NotSupportedException();
    }
    #endregion
    #region Auditing related methods

    public override DBAuditManager CreateAuditManager()
    {
      // Returns null rather than a manager, so callers get no audit manager for this backend.
      return null;
    }
    #endregion
    #region Dynamic methods

    public override void SetDataFormat()
    {
    }
    #endregion
    #region Триггери 
    /// <summary>
    /// Integrity triggers cannot be created here, while EnableTrigger and
    /// CreateRelationsIntegrityTrigger below do nothing.
    /// </summary>
    public override void CreateClassIntegrityTrigger(AlfaClass aClass)
    {
      throw new NotSupportedException();
    }
    public override void CreateIDocumentIntegrityTrigger(AlfaClass aClass)
    {
      throw new NotSupportedException();
    }
    public override void EnableTrigger(string aTableName, string aTriggerName, bool bFlag)
    {
    }

    public override void CreateRelationsIntegrityTrigger()
    {
    }
    #endregion

    public override AlfaDbSystemInfo GetGlobalIdSystemPart()
    {
      throw new NotSupportedException();
    }
    #region Current user DB level methods

    /// <summary>
    /// The access check is empty, so it never rejects a user.
    /// </summary>
    public override void CheckDatabaseAccess()
    {
    }
    #endregion
    #region Концурентно добавяне 1. Restricted mode на  базата и лоцване на TORLAFEN_OBJREFS

    /// <summary>
    /// Restricted mode and the database lock are unavailable; each of these four calls throws
    /// NotSupportedException.
    /// </summary>
    public override void SetRestrictedMode()
    {
      throw new NotSupportedException();
    }

    public override void SetDBLock()
    {
      throw new NotSupportedException();
    }

    public override void ReleaseDBLock(string newGuid)
    {
      throw new NotSupportedException();
    }

    public override void ReleaseRestrictedMode()
    {
      throw new NotSupportedException();
    }
    #endregion

    public override void WriteUserLoginTracking(string anUsername, string aProfile, string aProfileType)
    {
      throw new NotSupportedException();
    }

    protected override void InitConnectionSettings()
    {
    }
    #region Backup & Restore
    public override AlfaDbExceptionType GetExceptionType(Exception ex)
    {
      // Every exception is classified as Unknown, whatever its actual type.
      return AlfaDbExceptionType.Unknown;
    }

    public override void BeforeRestoreDatabase()
    {
      throw new NotSupportedException();
    }
    #endregion

    #region Driver specific objects

    public override void CreateDriverSpecificObjects()
    {
    }

    public override void CreateSP_ReserveInstanceID()
    {
    }

    public override void CreateSP_Licensing()
    {
    }

    #endregion

    #region Open/Close/Transaction
    public override bool IsOpen()
    {
      // Reports open only when State equals Open; Closed or Broken give false.
      return (conn.State == ConnectionState.Open);
    }

    public override void PrepareForBatchOperations()
    {
    }

    /// <summary>
    /// Both overloads start no transaction, and the isolation level is ignored.
    /// </summary>
    public override void StartTransactionInternal()
    {
    }

    public override void StartTransactionInternal(IsolationLevel anIsolationLevel)
    {
    }
    #endregion

    public override int ExecuteSqlWithParams(string anSql, AlfaNameObjectCollection aParams)
    {
      throw new NotSupportedException();
    }

    #region Connection string

    public override string GetConnectionString(AlfaMSAlias anAlias)
    {
      throw new NotSupportedException();
    }
    #endregion

    #region Abstract methods implementation

    public override string GetSqlWithLimit(string selectSql, int resMaxCount)
    {
      // The row limit is ignored: the SELECT comes back unchanged, so resMaxCount does not
      // restrict results.
      return selectSql;
    }

    #region DB specific object creation

    protected override IDbConnection CreateConnectionObject(string aConnString)
    {
      // Clears trans before returning a new connection, so no transaction from an earlier
      // connection stays attached.
      trans = null;
      return new OdbcConnection(aConnString);
    }

    public override IDbDataAdapter CreateAdapterObject()
    {
      throw new NotSupportedException();
    }

    public override IDbDataParameter CreateParameterObject(string parName, string srcColumnName, int providerDataType,
                                                           int aSize, bool isNullable)
    {
      // ParameterName becomes the prefix plus parName, so "id" gives "?id"; providerDataType is
      // cast directly to OdbcType and so must hold an OdbcType value.
      OdbcParameter odbcPar = new OdbcParameter()
      {
        IsNullable = isNullable,
        ParameterName = ParamPrefix + parName,
        SourceColumn = srcColumnName,
        OdbcType = (OdbcType)providerDataType,
      };

      // Size is set only when aSize is positive; zero or negative leaves the provider default.
      if (aSize > 0)
        odbcPar.Size = aSize;

      return odbcPar;
    }

    public override IDbDataParameter CreateParameterObject()
    {
      throw new NotSupportedException();
    }

    protected override IDbCommand CreateCommandObject()
    {
      // Binds the command to Connection, cast to OdbcConnection; a connection of another type
      // would raise InvalidCastException.
      OdbcCommand command = new OdbcCommand
      {
        Connection = (OdbcConnection)Connection
      };

      return command;
    }

    protected override IDbCommand CreateCommandObject(IDbConnection dbConnection)
    {
      // Like the parameterless overload, but binds the supplied connection, which must be an
      // OdbcConnection.
      OdbcCommand command = new OdbcCommand
      {
        Connection = (OdbcConnection)dbConnection
      };

      return command;
    }

    #endregion
    #region Sql data types

    /// <summary>
    /// Maps the abstract column type to a SQL type name; aLength affects only Binary, String and
    /// UnicodeString, and bAllowNulls is not used.
    /// </summary>
    public override string GetColumnTypeSqlName(AlfaDbColumnType aType, int aLength, bool bAllowNulls)
    {
      switch (aType)
      {
        case AlfaDbColumnType.Short:
          return "SHORT";
        case AlfaDbColumnType.Integer:
          return "INTEGER";
        case AlfaDbColumnType.Long:
          return "LONG";
        case AlfaDbColumnType.Double:
          return "DOUBLE";
        case AlfaDbColumnType.Bool:
          return "YESNO";            
        case AlfaDbColumnType.Date:
        case AlfaDbColumnType.Timestamp:
          return "DATETIME";
        case AlfaDbColumnType.Money:
          return "CURRENCY";
        case AlfaDbColumnType.Blob:
          return "LONGBINARY";
        case AlfaDbColumnType.Binary:
          // A positive length such as 16 gives VARBINARY(16); zero or negative gives plain
          // VARBINARY.
          if (aLength > 0)
          {
            return "VARBINARY" + "(" + aLength.ToString() + ")";
          }
          return "VARBINARY";
        case AlfaDbColumnType.String:
          // Lengths above 255 switch to MEMO: 100 gives VARCHAR(100), 300 gives MEMO, and 0 gives
          // VARCHAR.
          if (aLength > 255)
          {
            return "MEMO";
          }
          else if (aLength > 0)
          {
            return "VARCHAR(" + aLength.ToString() + ")";
          }
          return "VARCHAR";
        case AlfaDbColumnType.UnicodeString:
          // Same thresholds as String, but lengths from 1 to 255 give NVARCHAR(n).
          if (aLength > 255) return "MEMO";
          else if (aLength > 0) return "NVARCHAR(" + aLength.ToString() + ")";
          return "NVARCHAR";
        default:
          // Unmapped types fall back to the enum member's name as the SQL type text.
          return aType.ToString();
      }
    }

    #endregion

    #region Ключове - Primary, Foreign and Candidate keys

    public override void AddKey(AlfaClass aClass, AlfaClassKey aKey)
    {
    }

    public override void DeleteKey(AlfaClass aClass, AlfaClassKey aKey)
    {
    } 

    #endregion
    #region Изгледи - Views
    public override string GetAllViewNamesSql()
    {
      throw new NotSupportedException();
    }
    public override int DeleteView(string aView)
    {
      throw new NotSupportedException();
    }
    #endregion
    #region Резултатни множества - Cursor, Reader, Writer
    public override AlfaDbCursor CreateCursor()
    {
      // Each factory passes this database in; the reader, for example, builds and runs its
      // commands through db.
      return new AlfaHadoopCursor(this);
    }

    public override AlfaDbReader CreateReader()
    {
      return new AlfaHadoopReader(this);
    }

    public override AlfaDbWriter CreateWriter(DbWriteOperation anOperation)
    {
      return new AlfaHadoopWriter(this, anOperation);
    }
    #endregion

    #endregion

    public override int GetTableRowMaxLength(string dbTableName)
    {
      throw new NotSupportedException();
    }

    public override string GetInvalidEmailValidation(string dbColName)
    {
      throw new NotSupportedException();
    }

    public override void CreateSF_ValidateEmail()
    {
      throw new NotSupportedException();
    }
  }
}
