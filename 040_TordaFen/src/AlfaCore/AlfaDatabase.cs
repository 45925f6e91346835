/*
 * Abstract base for the database drivers. It holds the shared connection, transaction, command
 * timeout, statement counters and model source, and declares the driver-specific operations each
 * subclass supplies, such as SQL type names, connections, commands, writers and triggers. On top
 * of those it builds four metamodel tables from the model source, times a bulk-insert benchmark,
 * and creates the audit transaction table. It also wraps scalar and reader execution so that every
 * statement is counted, logged and, on failure, recorded in LastException before being rethrown.
 * CreateMMTables and CreateBenchmarkTable rely on StartTransactionInternal being paired with
 * EndTransactionInternal in a finally block.
 */
using MibeNor.Model.Response;
using System;
using System.Data;
using System.Threading;
using System.Xml.Serialization;

using QuanoLix;


using AlfaCore.SystemDiagnostic;
using AlfaCore.ModelSource.ModelSourceServices;

using FlexCel.Core;

using System.Net.Mail;



using System.Net.Http;
using System.Net.Http.Headers;
using System.Data.Common;

namespace AlfaCore
{
  public abstract partial class AlfaDatabase : IAlfaDatabaseQueryService, IDisposable
  {
    #region Public Constants

    public const string MM_INFO_TABLENAME = "ALFA_MMINFO";
    public const string MM_CHANGES_TABLENAME = "ALFA_MMCHANGES_LOG";
    public const string USER_LOGINTRACKING_TABLENAME = "ALFA_USERLOGIN_TRACKING";
    public const string USER_SESSION_TABLENAME = "ALFA_USER_SESSION";
    public const string TYPE_TEMPTABLEREFS = "dbo.TempTableRefsType";

    #endregion

    #region Protected Constants

    protected const string SP_REBUILDINDICES = "spRebuildIndices";
    public const string SP_CLOSEALLCONNECTIONS = "spCloseAllConnections";
    public const string SP_READMMINFO = "spReadMMInfo";
    protected const string SP_READPENDINGEVENTS = "spReadPendingEvents";
    protected const string SP_READFAILEDEVENTS = "spReadFailedEvents";
    protected const string SP_READPENDINGEMAILS = "SP_READPENDINGEMAILS";
    protected const string SP_READVISIBLERESPONSEEVENTS = "SP_READVISIBLERESPONSEEVENTS";
    protected const string SP_CHECKCOMPUTATIONRULES = "SP_CHECKCOMPUTATIONRULES";

    public const string CONNID_PREFIX = "alfaConn_";
    public const string LOCK_CONNID_PREFIX = "alfaLock_";
    public const int MIN_CONNECTION_COUNT = 50;
    public const int FRAGMENTATION_THRESHOLD = 20;

    public const string SF_VALIDATEEMAILDBFUNCTION = "sfBriritorValidateEmail";
    #endregion


    protected AlfaModelSource modelSource;

    protected AlfaMSAlias alias;
    protected AlfaDbDriverType driverType;

    protected AlfaDbInfo dbInfo;
    protected long userId;
    protected long iProfile;

    /// <summary>
    /// Besides any In() use, CreateBenchmarkTable uses this value as its batch size, calling
    /// ApplyChanges once every 100 pending records.
    /// </summary>
    protected const int SqlInLimit = 100;
    /// <summary>
    /// Returned by the base MaxNumberElementsInInExpression, and also used as the number of rows
    /// CreateBenchmarkTable writes.
    /// </summary>
    private const int DEFAULT_MAX_IN_ELEMENTS = 1000;
    /// <summary>
    /// Effective maximum number of elements to use in a SQL In(). It depends on the RunTime configuration
    /// </summary>
    public virtual int MaxNumberElementsInInExpression
    {
      get
      {// Default value for SQLServer that but other databases will override this value
        return DEFAULT_MAX_IN_ELEMENTS;
      }
    }

    public DatabaseAccessMode AccessMode { get; protected set; }

    public bool IsAzure { get; protected set; }

    protected const string dbSchemaFileName = "AlfaDatabase.xml";

    /// <summary>
    /// Current transaction and connection, exposed through the virtual Transaction and Connection
    /// properties.
    /// </summary>
    protected IDbTransaction trans;
    protected IDbConnection conn;
    /// <summary>
    /// Command timeout in whole seconds; null means none has been set here. savedCommandTimeout
    /// holds the value displaced by the last ReplaceCommandTimeout so RestoreCommandTimeout can put
    /// it back.
    /// </summary>
    protected int? commandTimeOut;
    protected TimeSpan? savedCommandTimeout;

    protected string id;
    protected int reopenCount;

    protected DBAuditManager auditMngr;

    protected int lobSegID;

    protected bool bTransaction = false;
    protected bool bPrimKey = false;
    protected Int16 bIndexing = QuanoLix.IndexMode.noIndex;
    /// <summary>
    /// Set by the ExecuteScalar and ExecuteReader wrappers just before they rethrow, so callers can
    /// inspect the last failure after catching.
    /// </summary>
    protected Exception lastException = null;
    /// <summary>
    /// Exposed as SqlCount and incremented before each ExecuteScalar or ExecuteReader attempt, so
    /// it includes statements that later fail. failedSQLStatements counts only the failures.
    /// </summary>
    protected int drabeDexCount = 0;
    protected int failedSQLStatements = 0;

    protected int iVersion = 0;

    private bool _disposed;

    protected AlfaDatabase _systemDB;

    public AlfaDbReader DbReader;
    public bool IsRestricted = false;

    #region Abstract Methods

    // The drivers (041, 042, 043, 050, 056, 057) were written against several versions of this base:
    // a member that not every driver overrides is virtual, and a driver without it answers
    // NotSupportedException, the form the drivers themselves give for an operation they lack.
    public abstract void PrepareDatabaseForBriritorOperations();
    public virtual int ExecuteArray(IDbCommand cmd, int aCount) { throw new NotSupportedException(); }
    public abstract string GetConnectionDbUser(IDbConnection connection);
    public abstract DBAuditManager CreateAuditManager();
    public abstract void SetDataFormat();
    public abstract void EnableTrigger(string aTableName, string aTriggerName, bool bFlag);
    public abstract AlfaDbSystemInfo GetGlobalIdSystemPart();
    public abstract void CheckDatabaseAccess();
    public abstract void SetRestrictedMode();
    public abstract void SetDBLock();
    public abstract void ReleaseDBLock(string newGuid);
    public virtual void UpdateMetamodelID(string newGuid) { throw new NotSupportedException(); }
    public abstract void ReleaseRestrictedMode();
    public abstract void WriteUserLoginTracking(string anUsername, string aProfile, string aProfileType);
    protected abstract void InitConnectionSettings();
    public abstract AlfaDbExceptionType GetExceptionType(Exception ex);
    public abstract void BeforeRestoreDatabase();
    public abstract void CreateDriverSpecificObjects();
    public abstract void CreateSP_ReserveInstanceID();
    public abstract void CreateSF_ValidateEmail();
    public abstract bool IsOpen();
    public abstract void PrepareForBatchOperations();
    public abstract void StartTransactionInternal();
    public abstract void StartTransactionInternal(IsolationLevel anIsolationLevel);
    public abstract int ExecuteSqlWithParams(string anSql, AlfaNameObjectCollection aParams);
    public abstract string GetConnectionString(AlfaMSAlias anAlias);
    public abstract string GetSqlWithLimit(string selectSql, int resMaxCount);
    protected abstract IDbConnection CreateConnectionObject(string aConnString);
    public abstract IDbDataAdapter CreateAdapterObject();
    public abstract IDbDataParameter CreateParameterObject(string parName, string srcColumnName, int providerDataType, int aSize, bool isNullable);
    public abstract IDbDataParameter CreateParameterObject();
    protected abstract IDbCommand CreateCommandObject();
    protected abstract IDbCommand CreateCommandObject(IDbConnection dbConnection);
    public abstract string GetColumnTypeSqlName(AlfaDbColumnType aType, int aLength, bool bAllowNulls);
    public virtual string ConvertColumnTypeToSqlDataTypeName(AlfaDbColumnType aType, int aLength) { throw new NotSupportedException(); }
    public abstract void AddKey(AlfaClass aClass, AlfaClassKey aKey);
    public abstract void DeleteKey(AlfaClass aClass, AlfaClassKey aKey);
    public virtual string GetAllViewNamesSql() { throw new NotSupportedException(); }
    public abstract string GetInvalidEmailValidation(string dbColName);
    public virtual int DeleteView(string aView) { throw new NotSupportedException(); }
    public abstract AlfaDbCursor CreateCursor();
    public abstract AlfaDbReader CreateReader();
    public abstract AlfaDbWriter CreateWriter(DbWriteOperation anOperation);
    public abstract string GetDriverSpecificSql(string sql);
    public abstract void RenameTable(string anOldName, string aNewName);
    public abstract void RenameColumn(string aTableName, string anOldName, string aNewName);
    public abstract void CreateClassIntegrityTrigger(AlfaClass aClass);
    public abstract void CreateIDocumentIntegrityTrigger(AlfaClass aClass);
    public abstract void CreateRelationsIntegrityTrigger();
    public abstract int GetTableRowMaxLength(string dbTableName);

    #endregion

    /// <summary>
    /// Not virtual and always true, so no driver can report chunked blobs as unsupported through
    /// this property.
    /// </summary>
    public bool SupportsChunkBlobs
    {
      get
      {
        return true;
      }
    }

    public int ReopenCount
    {
      get { return reopenCount; }
    }

    public Exception LastException
    {
      get { return lastException; }
      set { lastException = value; }
    }

    #region UsageMode Property

    public AlfaDatabase.UsageModes UsageMode
    {
      get { return usageMode; }
    }

    #endregion

    #region CancelToken Property

    /// <summary>
    /// Takes the token from the ModelSource property and falls back to CancellationToken.None when
    /// no model source is assigned, so callers never receive a null source.
    /// </summary>
    public CancellationToken OperationCanellationToken
    {
      get
      {
        return ModelSource?.CancelToken ?? CancellationToken.None;
      }
    }
    #endregion

    #region SqlCount Property

    /// <summary>
    /// Getter and setter work directly on the execution counter, so setting it to 0 starts a fresh
    /// count.
    /// </summary>
    public int SqlCount
    {
      get { return drabeDexCount; }
      set { drabeDexCount = value; }
    }
    #endregion

    #region TransactionID Property

    public string TransactionID
    {
      get { return transactionID; }
    }

    #endregion

    #region FailedSQLStatements Property

    public int FailedSQLStatements
    {
      get { return failedSQLStatements; }
      set { failedSQLStatements = value; }
    }

    #endregion

    #region Id Property

    public string Id
    {
      get { return id; }
      set { id = value; }
    }
    #endregion

    #region UserName Property

    /// <summary>
    /// The setter replaces every single quote with an underscore, so "a'b" is stored as "a_b".
    /// Assigning null throws a NullReferenceException from Replace.
    /// </summary>
    public string UserName
    {
      get { return userName; }
      set { userName = value.Replace('\'', '_'); }
    }

    #endregion

    #region DbInfo Property

    public AlfaDbInfo DbInfo
    {
      get { return dbInfo; }
    }

    #endregion

    #region MMGuid Property

    public string MMGuid
    {
      get { return mmGuid; }
      set { mmGuid = value; }
    }
    #endregion

    #region Guid Property

    public string Guid
    {
      get { return guid; }
      set { guid = value; }
    }
    #endregion

    #region Version Property

    public int Version
    {
      get { return version; }
      set { version = value; }
    }

    #endregion

    #region UsageInfo Property

    public string UsageInfo
    {
      get { return usageInfo; }
      set { usageInfo = value; }
    }
    #endregion

    #region Alias Property

    public AlfaMSAlias Alias
    {
      get { return alias; }
      set { alias = value; }
    }

    #endregion

    #region DriverType Property

    public AlfaDbDriverType DriverType
    {
      get { return driverType; }
      private set { driverType = value; }
    }

    #endregion

    #region DriverSubType Property

    public AlfaDbDriverSubType DriverSubType
    {
      get { return driverSubType; }
      set { driverSubType = value; }
    }

    #endregion

    #region MsgResources Property

    /// <summary>
    /// Assigning a non-null model source also copies its CheckDbCompatibility into
    /// IsDatabaseCompatibilityCheckRequired. Assigning null leaves that flag unchanged.
    /// </summary>
    public AlfaModelSource ModelSource
    {
      get { return modelSource; }
      set
      {
        modelSource = value;
        if (modelSource != null)
        {
          IsDatabaseCompatibilityCheckRequired = modelSource.CheckDbCompatibility;
        }
      }
    }

    /// <summary>
    /// Swaps the model source without touching the compatibility flag and returns the previous one,
    /// so a caller can temporarily switch sources and then restore the original with a second call.
    /// </summary>
    public AlfaModelSource SetModelSource(AlfaModelSource aMS)
    {
      AlfaModelSource original = modelSource;
      modelSource = aMS;
      return original;
    }

    #endregion

    #region Audit Property

    public DBAuditManager AuditManager
    {
      get { return auditMngr; }
      set { auditMngr = value; }
    }

    #endregion

    #region Transaction Property

    public virtual IDbTransaction Transaction
    {
      get
      {
        return trans;
      }
      set
      {
        trans = value;
      }
    }

    #endregion

    #region Connection Property

    public virtual IDbConnection Connection
    {
      get { return conn; }
    }

    #endregion

    #region LastConnectionString Property

    public string LastConnectionString
    {
      get { return lastConnectionString; }
    }
    #endregion

    #region IsBlobManageable Property

    public virtual bool IsBlobManageable
    {
      get { return true; }
    }

    #endregion

    #region CommandTimeout Property

    /// <summary>
    /// Value in seconds. ReplaceCommandTimeout and RestoreCommandTimeout change it as a saved pair.
    /// </summary>
    public int? CommandTimeout
    {
      get { return commandTimeOut; }
      set { commandTimeOut = value; }
    }

    /// <summary>
    /// replace the command timeout and save the current value
    /// </summary>
    /// <param name="aNewTimetout"></param>
    /// <returns>the original value</returns>
    public TimeSpan? ReplaceCommandTimeout(TimeSpan aNewTimetout)
    {
      // Any earlier saved value is discarded, so two Replace calls in a row keep only the value
      // that was in effect before the second call.
      savedCommandTimeout = null;
      if (commandTimeOut.HasValue)
        savedCommandTimeout = TimeSpan.FromSeconds(commandTimeOut.Value);
      // Rounds to whole seconds with midpoint away from zero: 2.5 s becomes 3, 2.4 s becomes 2.
      commandTimeOut = (int)Math.Round(aNewTimetout.TotalSeconds, MidpointRounding.AwayFromZero);

      return savedCommandTimeout;
    }

    public void RestoreCommandTimeout()
    {
      // ReplaceCommandTimeout stores the current value in savedCommandTimeout again. The following
      // line clears it afterwards, so a second Restore does nothing.
      if (savedCommandTimeout.HasValue)
        ReplaceCommandTimeout(savedCommandTimeout.Value);
      savedCommandTimeout = null;
    }

    #endregion

    #region IsDatabaseLockCheckRequired Property

    public bool IsDatabaseLockCheckRequired
    {
      get { return bCheckDBLock; }
      set { bCheckDBLock = value; }
    }
    #endregion

    #region IsDatabaseCompatibilityCheckRequired Property

    public virtual bool IsDatabaseCompatibilityCheckRequired
    {
      get { return bCheckDbCompatibility; }
      set { bCheckDbCompatibility = value; }
    }

    #endregion

    #region ParamPrefix Property

    /// <summary>
    /// Default named-parameter prefix. Drivers override this virtual property where their syntax
    /// differs.
    /// </summary>
    public virtual char ParamPrefix
    {
      get { return '@'; }
    }

    #endregion

    #region Platform Property

    public QuanoLix.SqlStandards Platform
    {
      get
      {
        // Only SqlServer maps to its own SQL standard. Every other driver type, Oracle included,
        // gets SqlStandards.Common.
        switch (driverType)
        {
          case AlfaDbDriverType.SqlServer:
            {
              return SqlStandards.SqlServer;
            }
          default:
            {
              return SqlStandards.Common;
            }
        }
      }
    }

    #endregion Platform Property

    /// <summary>
    /// Drops the MM tables if they exist, recreates them and fills them from the metamodel.
    /// </summary>
    public void CreateMMTables()
    {
      string sMetaClassTable = "ALFA_MM_CLASS";
      string sMetaAttrTable = "ALFA_MM_ATTRIBUTE";
      string sMetaEnumTable = "ALFA_MM_ENUM";
      string sMetaRelationTable = "ALFA_MM_RELATION";

      // All four tables are dropped and created with plain ExecuteSql before the transaction below
      // starts, so the DDL is outside the transaction. An exception during creation leaves
      // whichever tables were already built.
      DeleteTableIfExists(sMetaClassTable);
      DeleteTableIfExists(sMetaAttrTable);
      DeleteTableIfExists(sMetaEnumTable);
      DeleteTableIfExists(sMetaRelationTable);

      // Create ALFA_MM_CLASS table
      string command = "CREATE TABLE ALFA_MM_CLASS (";
      command += "TECH_NAME " + this.GetColumnTypeSqlName(AlfaDbColumnType.UnicodeString, 256, false) + ",";
      command += "TABLE_NAME " + this.GetColumnTypeSqlName(AlfaDbColumnType.UnicodeString, 256, false) + ",";
      command += "CAPTION " + this.GetColumnTypeSqlName(AlfaDbColumnType.UnicodeString, 256, true) + ",";
      command += "DESCR " + this.GetColumnTypeSqlName(AlfaDbColumnType.Text, 0, true) + ",";
      command += "PARENT " + this.GetColumnTypeSqlName(AlfaDbColumnType.UnicodeString, 256, true) + ",";
      command += "HASTABLE " + this.GetColumnTypeSqlName(AlfaDbColumnType.Bool, 0, true) + ",";
      command += "HASMANDATES " + this.GetColumnTypeSqlName(AlfaDbColumnType.Bool, 0, true) + ",";
      command += "HASAUDIT " + this.GetColumnTypeSqlName(AlfaDbColumnType.Bool, 0, true) + ",";
      command += "STEREOTYPES " + this.GetColumnTypeSqlName(AlfaDbColumnType.Text, 0, true) + ",";
      command += "CLASSID " + this.GetColumnTypeSqlName(AlfaDbColumnType.Integer, 0, true) + ",";
      // TECH_NAME is the primary key, so two rows with the same value in field 0 would make the
      // insert fail.
      command += "CONSTRAINT ALFA_MM_CLASS_PK PRIMARY KEY(TECH_NAME)";
      command += ")";
      this.ExecuteSql(command);

      // Create ALFA_MM_ATTRIBUTE table
      command = "CREATE TABLE ALFA_MM_ATTRIBUTE (";
      command += "CLASS_NAME " + this.GetColumnTypeSqlName(AlfaDbColumnType.UnicodeString, 256, true) + ",";
      command += "NAME " + this.GetColumnTypeSqlName(AlfaDbColumnType.UnicodeString, 256, false) + ",";
      command += "COL_NAME " + this.GetColumnTypeSqlName(AlfaDbColumnType.UnicodeString, 256, false) + ",";
      command += "CAPTION " + this.GetColumnTypeSqlName(AlfaDbColumnType.UnicodeString, 256, true) + ",";
      command += "DESCR " + this.GetColumnTypeSqlName(AlfaDbColumnType.Text, 0, true) + ",";
      command += "HINT " + this.GetColumnTypeSqlName(AlfaDbColumnType.Text, 0, true) + ",";
      command += "ATTR_TYPE " + this.GetColumnTypeSqlName(AlfaDbColumnType.UnicodeString, 256, true) + ",";
      command += "REF_CLASS " + this.GetColumnTypeSqlName(AlfaDbColumnType.Text, 0, true) + ",";
      command += "ATTR_SIZE " + this.GetColumnTypeSqlName(AlfaDbColumnType.Integer, 0, true) + ",";
      command += "ATTR_ENUM " + this.GetColumnTypeSqlName(AlfaDbColumnType.UnicodeString, 256, true) + ",";
      command += "ATTR_MANDATORY " + this.GetColumnTypeSqlName(AlfaDbColumnType.Bool, 0, true) + ",";
      command += "DEF_VALUE " + this.GetColumnTypeSqlName(AlfaDbColumnType.UnicodeString, 256, true) + ",";
      command += "TRANSLATABLE " + this.GetColumnTypeSqlName(AlfaDbColumnType.Bool, 0, true) + ",";
      command += "VALIDATOR_MESSAGE " + this.GetColumnTypeSqlName(AlfaDbColumnType.Text, 0, true);
      command += ")";
      this.ExecuteSql(command);

      // Create ALFA_MM_ENUM table
      command = "CREATE TABLE ALFA_MM_ENUM (";
      command += "ENUM_NAME " + this.GetColumnTypeSqlName(AlfaDbColumnType.UnicodeString, 256, true) + ",";
      command += "ENUM_DESCR " + this.GetColumnTypeSqlName(AlfaDbColumnType.Text, 0, true) + ",";
      command += "ITEM " + this.GetColumnTypeSqlName(AlfaDbColumnType.UnicodeString, 256, false) + ",";
      command += "ITEM_DESCR " + this.GetColumnTypeSqlName(AlfaDbColumnType.Text, 0, true);
      command += ")";
      this.ExecuteSql(command);

      // Create ALFA_MM_RELATION table
      command = "CREATE TABLE ALFA_MM_RELATION (";
      command += "TARGET " + this.GetColumnTypeSqlName(AlfaDbColumnType.UnicodeString, 256, true) + ",";
      command += "SOURCE " + this.GetColumnTypeSqlName(AlfaDbColumnType.UnicodeString, 256, true) + ",";
      command += "RELATION " + this.GetColumnTypeSqlName(AlfaDbColumnType.UnicodeString, 256, false) + ",";
      command += "CARDINALITY " + this.GetColumnTypeSqlName(AlfaDbColumnType.UnicodeString, 4, true) + ",";
      command += "DESCR " + this.GetColumnTypeSqlName(AlfaDbColumnType.Text, 0, true);
      command += ")";
      this.ExecuteSql(command);

      // This transaction covers only the four insert passes. The finally block always ends it,
      // passing bOk.
      this.StartTransactionInternal();

      bool bOk = false;
      AlfaDbWriter writer = null;
      try
      {
        // fill with data
        AlfaClass baseClass = this.modelSource.FindClassByName("SEMANTICCLASS");
        // Returning here still runs the finally block, which ends the transaction with bOk still
        // false and leaves the new tables empty.
        if (baseClass == null)
          return;
        AlfaClassArray classes = new AlfaClassArray();
        baseClass.GetAllChildren((AlfaClassArray)classes);
        // Classes are sorted by name, so every table below is filled in alphabetical class order.
        classes.SortByName();

        writer = this.CreateWriter(DbWriteOperation.Insert);
        writer.Open(sMetaClassTable);

        for (int i = 0; i < classes.Count; i++)
        {
          AlfaClass currClass = classes[i];
          writer.AddRecord();

          // Field indices 0 to 9 match, in count and order, the ten columns declared for
          // ALFA_MM_CLASS.
          writer.PutStringField(0, currClass.Name, true);
          writer.PutStringField(1, currClass.TechName, true);
          writer.PutStringField(2, currClass.Caption, true);
          writer.PutStringField(3, currClass.Comment, false);
          // Only the first parent is recorded. A class without parents leaves PARENT unset.
          if (currClass.Parents.Count > 0)
            writer.PutStringField(4, currClass.Parents[0].Name, true);
          writer.PutBoolField(5, currClass.HasTable);
          writer.PutBoolField(6, currClass.HasMandates);
          writer.PutBoolField(7, currClass.Audit);
          // Stereotype names are joined with commas, for example "A,B". A class without
          // stereotypes gets an empty string.
          string stereotypes = "";
          for (int j = 0; j < currClass.Stereotypes.Count; j++)
          {
            if (stereotypes != "")
              stereotypes += ",";
            stereotypes += currClass.Stereotypes[j].Name;
          }
          writer.PutStringField(8, stereotypes, false);
          writer.PutIntField(9, currClass.Id);
        }
        // Each writer applies its records and is closed before the variable is reassigned, because
        // the finally block can only reach the most recent writer.
        writer.ApplyChanges();
        writer.Close();

        writer = CreateWriter(DbWriteOperation.Insert);
        writer.Open(sMetaAttrTable);
        for (int i = 0; i < classes.Count; i++)
        {
          AlfaClass currClass = classes[i];
          // One ALFA_MM_ATTRIBUTE row is written per global property of each class, with indices 0
          // to 13 matching the fourteen declared columns.
          AlfaPropertyArray props = currClass.GlobalProperties;
          for (int j = 0; j < props.Count; j++)
          {
            AlfaProperty prop = props[j];
            writer.AddRecord();
            writer.PutStringField(0, currClass.Name, true);
            writer.PutStringField(1, prop.Name, true);
            writer.PutStringField(2, currClass.DBFieldName(prop), true);
            writer.PutStringField(3, currClass.GetPropertyCaption(prop, true), false);
            writer.PutStringField(4, prop.Comment, false);
            writer.PutStringField(5, currClass.GetPropertyHint(prop), false);
            writer.PutStringField(6, AlfaValue.GetTypePrintName(prop.Type), true);
            writer.PutStringField(7, prop.TypeInfo.ToString(","), true);
            // ATTR_SIZE is filled only for string properties. Other types leave it unset.
            if (prop.Type == AlfaValueType.String)
              writer.PutIntField(8, prop.Size);
            if (!String.IsNullOrEmpty(prop.EnumInfo)) writer.PutStringField(9, prop.EnumInfo, true);
            writer.PutBoolField(10, prop.Mandatory);
            if (!AlfaValue.IsNullOrEmpty(prop.DefaultValue)) writer.PutStringField(11, prop.DefaultValue.ToString());
            // TRANSLATABLE is true for any DataTranslation option other than None.
            writer.PutBoolField(12, prop.DataTranslation != AlfaProperty.DataTranslatableOption.None);
            writer.PutStringField(13, prop.ValidatorMessage, false);
          }
        }
        writer.ApplyChanges();
        writer.Close();

        writer = CreateWriter(DbWriteOperation.Insert);
        writer.Open(sMetaRelationTable);
        for (int i = 0; i < classes.Count; i++)
        {
          AlfaClass currClass = classes[i];
          AlfaPropertyArray props = currClass.GlobalProperties;
          for (int j = 0; j < props.Count; j++)
          {
            AlfaProperty prop = props[j];
            // Only reference properties that name at least one target class produce relation rows,
            // and each target produces its own row.
            if (prop.IsReference() && prop.TypeInfo.Count > 0)
            {
              for (int k = 0; k < prop.TypeInfo.Count; k++)
              {
                AlfaClass destClass = this.modelSource.FindClassByName((string)prop.TypeInfo[k]);
                // Target names that the model source cannot resolve are skipped silently, with no
                // row written.
                if (destClass == null)
                  continue;
                writer.AddRecord();
                writer.PutStringField(0, currClass.Name, true);
                writer.PutStringField(1, destClass.Name, false);
                writer.PutStringField(2, prop.Name, true);
                // Cardinality is "source/target". A Reference property gives source "1" and a
                // ReferenceArray gives "N". The target side defaults to "N" and becomes "1" only
                // when the named back reference exists and is a Reference. For example, a
                // Reference whose back property is a ReferenceArray gives "1/N", and a
                // ReferenceArray without a back reference gives "N/N".
                string destCardinality = "N";
                string sourceCardinality = (prop.Type == AlfaValueType.Reference ? "1" : "N");
                if (!String.IsNullOrEmpty(prop.BackReference))
                {
                  AlfaProperty backProp = destClass.GetProperty(prop.BackReference);
                  if (backProp != null)
                  {
                    if (backProp.Type == AlfaValueType.Reference)
                      destCardinality = "1";
                    if (backProp.Type == AlfaValueType.ReferenceArray)
                      destCardinality = "N";
                  }
                }
                writer.PutStringField(3, sourceCardinality + "/" + destCardinality, true);
                writer.PutStringField(4, prop.Comment, false);
              }
            }
          }
        }
        writer.ApplyChanges();
        writer.Close();

        writer = CreateWriter(DbWriteOperation.Insert);
        writer.Open(sMetaEnumTable);
        AlfaEnum definition;
        // One row is written per enum item, repeating the enum name and hint. Enums with no items
        // produce no rows.
        for (int i = 0; i < this.modelSource.EnumManager.Enums.Count; i++)
        {
          definition = this.modelSource.EnumManager.Enums[i];
          for (int j = 0; j < definition.Items.Count; j++)
          {
            writer.AddRecord();
            writer.PutStringField(0, definition.Name, true);
            writer.PutStringField(1, definition.Hint, false);
            writer.PutStringField(2, definition.Items[j].NativeValue, true);
            writer.PutStringField(3, definition.Items[j].Hint, true);
          }
        }
        writer.ApplyChanges();
        writer.Close();
        // Set only after all four tables have been written, so any exception ends the transaction
        // with bOk false.
        bOk = true;
      }
      finally
      {
        if (writer != null)
          writer.Close();
        this.EndTransactionInternal(bOk);
      }
    }

    /// <summary>
    /// Benchmarks are used when bulk record insert operations are performed.
    /// </summary>
    /// <param name="anObj">performance trace object which contains begin and end times for table creation and insert operations</param>
    public void CreateBenchmarkTable(ref PerformanceObject anObj)
    {
      // Holds the process-wide mutex for both phases. The outer finally releases it even when
      // either phase throws.
      SetGlobalLock();
      // Timestamps are DateTime.Now.Ticks, in 100-nanosecond units, so a duration is the end value
      // minus the start value divided by 10,000 to give milliseconds.
      anObj.DbCreateTableStartTime = System.DateTime.Now.Ticks;
      try
      {
        bool bOk = false;
        try
        {
          // Dropping and creating the table runs in its own transaction, which ends before the
          // timed write phase starts.
          StartTransactionInternal();
          DeleteTableIfExists("ALFA_BENCHMARK");
          string sCommand = "CREATE TABLE ALFA_BENCHMARK (";
          sCommand += "ALFA_ID " + GetColumnTypeSqlName(AlfaDbColumnType.String, 32, false) + ",";
          sCommand += "ALFA_CONTENT " + GetColumnTypeSqlName(AlfaDbColumnType.Text, 0, true);
          sCommand += ")";
          ExecuteSql(sCommand);
          bOk = true;
        }
        finally
        {
          EndTransactionInternal(bOk);
          // Recorded in the finally block, so the end time is set even when creation fails.
          anObj.DbCreateTableEndTime = System.DateTime.Now.Ticks;
        }
        // Reset so the write transaction reports success only if its own loop completes.
        bOk = false;
        anObj.DbWriteToTableStartTime = System.DateTime.Now.Ticks;
        StartTransactionInternal();
        AlfaDbWriter dbWriter = null;
        int limit = AlfaDatabase.SqlInLimit;

        try
        {
          dbWriter = CreateWriter(DbWriteOperation.Insert);
          dbWriter.Open("ALFA_BENCHMARK");
          int NumOfElements = 0;

          // Writes 1000 rows, each a new GUID followed by 300 spaces, and applies them every 100
          // rows. That gives ten ApplyChanges calls and leaves a remainder of 0.
          for (int i = 0; i < DEFAULT_MAX_IN_ELEMENTS; i++)
          {
            string strGuid = QuanoLix.AlfaGuid.New();
            string strContent = strGuid + new string(' ', 300);
            dbWriter.AddRecord();
            dbWriter.PutStringField(0, strGuid, false);
            dbWriter.PutStringField(1, strContent, false);
            ++NumOfElements;
            if (NumOfElements >= limit)
            {
              dbWriter.ApplyChanges();
              NumOfElements = 0;
            }
          }

          // Catches a final partial batch. With 1000 rows and batches of 100, it is skipped.
          if (NumOfElements > 0)
          {
            dbWriter.ApplyChanges();
          }
          bOk = true;
        }
        finally
        {
          if (dbWriter != null)
          {
            dbWriter.Close();
          }
          EndTransactionInternal(bOk);
          anObj.DbWriteToTableEndTime = System.DateTime.Now.Ticks;
        }
      }
      finally
      {
        ReleaseGlobalLock();
      }
    }

    /// <summary>
    /// Returns a new column definition on each call: a non-null string named ALFA_WSID with size
    /// 128.
    /// </summary>
    public AlfaDbColumn Get_ALFA_WSID_Column()
    {
      return new AlfaDbColumn { Name = "ALFA_WSID", Size = 128, DbType = AlfaDbColumnType.String, AllowNulls = false };
    }

    public void CreateAuditTransactionTable()
    {
      // The drop, the create and both indexes run in one transaction. bOk stays false if any
      // statement throws.
      bool bOk = false;
      try
      {
        StartTransactionInternal();
        DeleteTableIfExists(auditTrTable);
        string sCommand = "CREATE TABLE " + auditTrTable + " (";
        AlfaDbColumn alfaWsidColumn = Get_ALFA_WSID_Column();
        // Uses the shared ALFA_WSID definition, so this column's name and type come from
        // Get_ALFA_WSID_Column.
        sCommand += alfaWsidColumn.Name + " " + GetColumnTypeSqlName(alfaWsidColumn) + ",";
        sCommand += "ALFA_USER " + GetColumnTypeSqlName(AlfaDbColumnType.UnicodeString, 64, false) + ",";
        sCommand += "ALFA_TR " + GetColumnTypeSqlName(AlfaDbColumnType.String, 33, false) + ",";
        sCommand += "CREATION_DATE " + GetColumnTypeSqlName(AlfaDbColumnType.Timestamp, 0, false) + ",";
        sCommand += "RP_COUNT " + GetColumnTypeSqlName(AlfaDbColumnType.Integer, 0, true);
        sCommand += ")";
        ExecuteSql(sCommand);
        string nom = "AUDIT_WSID_KEY";
        // Both index names are fixed, so they do not depend on the audit table name.
        sCommand = $"CREATE INDEX {nom} ON {auditTrTable} (ALFA_WSID)";
        ExecuteSql(sCommand);
        nom = "AUDIT_TRAN_KEY";
        sCommand = $"CREATE INDEX {nom} ON {auditTrTable} (ALFA_TR)";
        ExecuteSql(sCommand);

        bOk = true;
      }
      finally
      {
        EndTransactionInternal(bOk);
      }
    }

    #region AuditTransactionTable Property

    public string AuditTransactionTable
    {
      get
      {
        return auditTrTable;
      }
    }

    #endregion AuditTransactionTable Property

    public string TransactionLogTableTable
    {
      get
      {
        return transLogTable;
      }
    }

    public string LockGuid
    {
      get { return lockGuid; }
      set { lockGuid = value; }
    }

    /// <summary>
    /// Static, so every instance waits on the same TransactionMutex. WaitOne blocks until it is
    /// free. Each call must be matched by ReleaseGlobalLock on the same thread, because
    /// ReleaseMutex throws when called by a thread that does not own the mutex.
    /// </summary>
    public static void SetGlobalLock()
    {
      TransactionMutex.WaitOne();
    }

    public static void ReleaseGlobalLock()
    {
      TransactionMutex.ReleaseMutex();
    }

    public static AlfaDbDriverType GetDatabaseDriver(string aDriverName)
    {
      try
      {
        // Parses the driver name against AlfaDbDriverType case-sensitively. "Oracle" yields
        // Oracle, but "oracle", an unknown name or null throws. The exception is logged and
        // SqlServer is returned.
        Type type = Type.GetType("AlfaCore.AlfaDbDriverType");
        if (type != null)
        {
          return (AlfaDbDriverType)Enum.Parse(type, aDriverName);
        }
      }
      catch (Exception aE)
      {
        LogHelper.WriteDebug(LogSubjects.Database, aE.Message, error: aE);
      }
      return AlfaDbDriverType.SqlServer; // default case
    }

    public static string GetDbParameterName(string original)
    {
      // Chooses the prefix from the runtime alias's driver, not from this instance's driverType.
      // For example, "ID" becomes ":ID" under Oracle and "@ID" under every other driver.
      switch (AlfaRunTimeEnv.Alias.DatabaseDriver)
      {
        case AlfaDbDriverType.Oracle:
          return ":" + original;
        default:
          return "@" + original;
      }
    }

    /// <summary>
    /// Fixed-prefix variants that ignore the configured driver.
    /// </summary>
    public static string GetMsSqlDbParameterName(string original)
    {
      return "@" + original;
    }

    public static string GetOracleDbParameterName(string original)
    {
      return ":" + original;
    }

    /// <summary>
    /// Builds a text command for the string and delegates to ExecuteScalar(IDbCommand). That call
    /// has already counted, logged and recorded any failure before this catch logs it again. The
    /// finally block disposes the command whether or not execution succeeded.
    /// </summary>
    public object ExecuteScalar(string aStr)
    {
      IDbCommand cmd = null;
      try
      {
        cmd = CreateCommandObject(aStr);
        cmd.CommandType = CommandType.Text;
        return ExecuteScalar(cmd);
      }
      catch (Exception any)
      {
        const LogSubjects ls = LogSubjects.Database;
        LogHelper.WriteDebug(ls, $"Exception: {any.Message}{Environment.NewLine}while executing: {cmd?.CommandText}", any);
        // If the connection is closed, the original exception is replaced by a
        // FATAL_ERROR_DATABASE_CONNECTION_CLOSED error. Otherwise the original is rethrown with
        // its stack intact.
        if (!IsConnectionOpen())
        {
          lastException = new AlfaDBException(AlfaError.FATAL_ERROR_DATABASE_CONNECTION_CLOSED);
          throw lastException;
        }
        else
        {
          lastException = any;
          throw;
        }
      }
      finally
      {
        cmd?.Dispose();
      }
    }

    public object ExecuteScalar(IDbCommand cmd)
    {
      try
      {
        // Counted before execution, so SqlCount includes attempts that fail.
        drabeDexCount++;
        // Logs the database user of the command's own connection and the SQL text at info level
        // before running it through the overridable ExecuteScalarImpl.
        String sUser = GetConnectionDbUser(cmd.Connection);
        const LogSubjects ls = LogSubjects.Database;
        LogHelper.WriteInfo(ls, $"ExecuteScalar Running with DB User : {sUser}{Environment.NewLine}" +
          $"Executing SQL : {cmd.CommandText}");
        return ExecuteScalarImpl(cmd);
      }
      catch (Exception any)
      {
        failedSQLStatements++;
        const LogSubjects ls = LogSubjects.Database;
        LogHelper.WriteDebug(ls, $"Exception: {any.Message}{Environment.NewLine}while executing: {cmd?.CommandText}", any);
        if (!IsConnectionOpen())
        {
          lastException = new AlfaDBException(AlfaError.FATAL_ERROR_DATABASE_CONNECTION_CLOSED);
          throw lastException;
        }
        else
        {
          lastException = any;
          throw;
        }
      }
    }

    /// <summary>
    /// Overridable hook so a driver can change how a scalar is actually fetched. The wrapper above
    /// keeps the counting and error handling.
    /// </summary>
    protected virtual object ExecuteScalarImpl(IDbCommand cmd)
    {
      return cmd.ExecuteScalar();
    }

    public IDataReader ExecuteReader(IDbCommand cmd, CommandBehavior aBeh)
    {
      try
      {
        drabeDexCount++;
        // The user is read from the command's original connection, before it is rebound on the
        // next line, so the log shows that connection's user.
        String sUser = GetConnectionDbUser(cmd.Connection);
        const LogSubjects ls = LogSubjects.Database;
        LogHelper.WriteInfo(ls, $"ExecuteReader 2 Running for connection {GetConnectionID(Connection)} with DB User : {sUser} in" +
        $" Mode: {UsageMode}, CMD Timeout: {cmd.CommandTimeout} seconds. {Environment.NewLine} Executing SQL : {cmd.CommandText}");
        // Rebinds the command to this instance's current connection before Prepare, so a command
        // built on another connection runs on this one.
        cmd.Connection = Connection;
        cmd.Prepare();
        return ExecuteReaderImpl(cmd, aBeh);
      }
      catch (Exception any)
      {
        failedSQLStatements++;
        const LogSubjects ls = LogSubjects.Database;
        LogHelper.WriteDebug(ls, $"Exception for connection {GetConnectionID(Connection)}: {any.Message}{Environment.NewLine}" +
          $"while executing: {cmd?.CommandText}", any);
        if (!IsConnectionOpen())
        {
          lastException = new AlfaDBException(AlfaError.FATAL_ERROR_DATABASE_CONNECTION_CLOSED);
          throw lastException;
        }
        else
        {
          // With the connection still open, Oracle failures are converted through GetDatabaseError
          // before rethrowing. Other drivers rethrow the original exception unchanged.
          if (driverType == AlfaDbDriverType.Oracle)
          {
            lastException = GetDatabaseError(any);
            throw lastException;
          }
          else
          {
            lastException = any;
            throw;
          }
        }
      }
    }

    /// <summary>
    /// Same as ExecuteReader(cmd, aBeh) with CommandBehavior.Default. The caller owns and must
    /// dispose the returned reader.
    /// </summary>
    public IDataReader ExecuteReader(IDbCommand cmd)
    {
      return this.ExecuteReader(cmd, CommandBehavior.Default);
    }

    /// <summary>
    /// Overridable hook for the actual reader call. Counting, logging and error mapping stay in
    /// ExecuteReader.
    /// </summary>
    protected virtual IDataReader ExecuteReaderImpl(IDbCommand cmd, CommandBehavior commandBehavior)
    {
      return cmd.ExecuteReader(commandBehavior);
    }

    /// <summary>
    /// Overridable hook returning IDbCommand.ExecuteNonQuery's count of affected rows.
    /// </summary>
    protected virtual int ExecuteNonQueryImpl(IDbCommand cmd)
    {
      return cmd.ExecuteNonQuery();
    }
  }
}
